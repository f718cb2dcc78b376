/*
 * Hosts the payment screen and binds it to a one-time payment page model that is either created
 * here or passed in. Each time the page appears, it subscribes to mailbox and announcement-popup
 * messages. When the model's Loaded flag is true, it loads mail notifications and the Premiums
 * announcements on a background task, then clears the flag so this load does not repeat on later
 * appearances. OnDisappearing removes the subscriptions that OnAppearing adds.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Announcement;
using CALDAZA.UI.Mobile.PageModels.Payments;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        private OneTimePaymentBaseModel _localViewModal;

        public PaymentPage()
        {
            InitializeComponent();
            _ = On<iOS>().SetUseSafeArea(true);
            // Without a supplied model, one is built with this page's Navigation and a null second
            // argument.
            _localViewModal = new OneTimePaymentBaseModel(Navigation, null);
            BindingContext = _localViewModal;
        }

        public PaymentPage(OneTimePaymentBaseModel viewmodel)
        {
            InitializeComponent();
            _ = On<iOS>().SetUseSafeArea(true);
            _localViewModal = viewmodel;
            BindingContext = _localViewModal;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These subscriptions happen on every appearance, before the Loaded check, so they
            // always match the unsubscribes in OnDisappearing.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Returning here also skips setting the title and clearing Loaded.
            if (_localViewModal.Loaded == false) return;

            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea(AnnouncementArea.Premiums.ToString());

                // The task runs off the UI thread, so carousel and layout changes are sent back to
                // the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        // Clearing first stops carousels from stacking when the page is loaded
                        // again.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                        // The session's collapsed flag sets the layout: 60 high with a down arrow
                        // when expanded, or 21 high with an up arrow when collapsed. The message
                        // tells the carousel whether to start.
                        if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;

                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            _localViewModal.AnnouncementIsExpanded = false;
                            _localViewModal.AnnouncementLayoutHeight = 21;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;

                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });

            if (BindingContext != null)
            {
                (BindingContext as PageModels.Common.BasePageModel).NavigationPageTitle = "Payment";
            }

            // This runs right after the task starts, not after it finishes.
            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
