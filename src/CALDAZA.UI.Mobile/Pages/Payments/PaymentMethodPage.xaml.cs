/*
 * Shows the payment method screen, or the delete-payment-account screen, bound to a
 * PaymentBaseModel passed in by the caller. The constructor sets the model's Loaded flag so that
 * the first OnAppearing does the full setup: title, account details and announcements. It then
 * clears the flag, so later appearances only renew the mailbox and announcement subscriptions.
 * OnDisappearing undoes those subscriptions after storing the selected account.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels;
using CALDAZA.UI.Mobile.PageModels.Payments;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentMethodPage : ContentPage
    {
        /// <summary>
        /// Assigned only by the model-taking constructor, which also makes it the page's
        /// BindingContext.
        /// </summary>
        PaymentBaseModel viewModel;

        public PaymentMethodPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);            
        }

        public PaymentMethodPage(PaymentBaseModel paymentBaseModel, AccountDetail seletedAsDeletePaymentAccount, bool isFromDeletePaymentAccount = false)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // Marks the model for one full setup pass in the next OnAppearing.
            paymentBaseModel.Loaded = true;
            BindingContext = viewModel = paymentBaseModel;
            viewModel.SetSeletedAsDeletePaymentAccount(seletedAsDeletePaymentAccount, isFromDeletePaymentAccount);
        }

        protected override void OnAppearing()
        {
            viewModel.SubscribeMailboxNotification();
            viewModel.SubscribeAnnouncementPopupMessage();
            // The subscriptions come before this check, so they are renewed on every appearance
            // and stay paired with the unsubscribes in OnDisappearing.
            if (!viewModel.Loaded)
                return;

            if (viewModel.IsFromDeletePaymentAccount)
                viewModel.NavigationPageTitle = "Delete Payment Account";
            else
                viewModel.NavigationPageTitle = "Method";


            viewModel.GetAccountDetails(false);
            viewModel.IsShowPaymentMethod = false;
            base.OnAppearing();
            // Mail and announcement loading run off the UI thread. The carousel container is
            // changed only inside BeginInvokeOnMainThread, because UI elements must be changed on
            // the main thread.
            Task.Run(async () =>
            {
                await viewModel.LoadMailNotification();
                viewModel.IsAnnouncementReadyToLoadCarousel = await viewModel.LoadAnnouncementsByArea("Premiums");

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (viewModel.IsAnnouncementReadyToLoadCarousel)
                    {
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new CALDAZA.UI.Mobile.Controls.AnnouncementCarouselView(viewModel.AnnouncementDetails.Count));

                        // The collapsed state comes from the session model. Collapsed gives a
                        // 21-high bar and stops the carousel; expanded gives 60 and starts it.
                        if (viewModel.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            viewModel.AnnouncementIsExpanded = false;
                            viewModel.AnnouncementLayoutHeight = 21;
                            viewModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                        else
                        {
                            viewModel.AnnouncementIsExpanded = true;
                            viewModel.AnnouncementLayoutHeight = 60;
                            viewModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                    }
                });
            });
            // This runs as soon as the background task starts, without waiting for it.
            viewModel.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            // Stores the current account selection before the page's subscriptions are dropped.
            viewModel.SetSelectedAccount();
            base.OnDisappearing();
            viewModel.UnsubscribeMailboxNotification();
            viewModel.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
