/*
 * Shows the annual payment disclaimer page, bound to a payment page model passed in by the caller.
 * The constructor marks the model loaded. On the first appearance the page subscribes to mailbox
 * and announcement messages, then loads mail notifications and "Premiums" announcements on a
 * background task. Later appearances skip the load while Loaded stays false. Once announcements
 * are ready, the carousel is rebuilt on the main thread, and disappearing unsubscribes from both
 * kinds of message.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.PageModels.Payments;
using CALDAZA.UI.Mobile.PageModels.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnualPaymentDisclaimer : ContentPage
	{
		PaymentBaseModel viewModel;

		public AnnualPaymentDisclaimer (PaymentBaseModel paymentBaseModel)
		{
			InitializeComponent ();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.
                                         SetUseSafeArea(On < Xamarin.Forms.PlatformConfiguration.iOS >(), true);

            // Set before OnAppearing reads it, so the first appearance runs the background load.
            paymentBaseModel.Loaded = true;

			viewModel = paymentBaseModel;
			BindingContext = paymentBaseModel;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// These subscriptions run on every appearance, before the load guard, and pair with
			// the unsubscribes in OnDisappearing.
			viewModel.SubscribeMailboxNotification ();
			viewModel.SubscribeAnnouncementPopupMessage ();
			if (!viewModel.Loaded)
				return;

			Task.Run(async () => {

				await viewModel.LoadMailNotification();

				viewModel.IsAnnouncementReadyToLoadCarousel = await viewModel.LoadAnnouncementsByArea("Premiums");

				// The carousel and layout changes run on the main thread because the awaits above
				// complete on a worker thread.
				Device.BeginInvokeOnMainThread (() => {

					if (!viewModel.IsAnnouncementReadyToLoadCarousel)
						return;

					var dtailList = viewModel.AnnouncementDetails;

					AnnouncementCarouselContainer.Children.Clear();
					AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(viewModel.AnnouncementDetails.Count));

					// When expanded, the layout is 60 high with a down arrow and the carousel
					// starts; when collapsed, it is 21 high with an up arrow and false is sent.
					if(!viewModel.ObjSessionModel.IsAnnouncementCollabsed) {
						viewModel.AnnouncementIsExpanded = true;
						viewModel.AnnouncementLayoutHeight = 60;
						viewModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;

						MessagingCenter.Send<string,bool>("StartAnnouncementCarousel","isStartAnnouncementCarousel",true);
					}
					else{
						viewModel.AnnouncementIsExpanded = false;
						viewModel.AnnouncementLayoutHeight = 21;
						viewModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;

						MessagingCenter.Send<string,bool>("StartAnnouncementCarousel","isStartAnnouncementCarousel",false);
					}

				});
			});

            if (BindingContext != null)
            {
                (BindingContext as BasePageModel).NavigationPageTitle = "Disclaimer";
            }

			// Cleared right after the task starts, not after it finishes.
			viewModel.Loaded = false;
		}

		protected override void OnDisappearing ()
		{
			viewModel.UnsubscribeMailboxNotification ();
			viewModel.UnsubscribeAnnouncementPopupMessage ();

			base.OnDisappearing ();
		}
    }
}
