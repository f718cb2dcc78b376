/*
 * Shows a payment confirmation page bound to the one-time payment model passed in. Each time the
 * page appears it subscribes the model to mailbox and announcement popup messages, and each time
 * it disappears it unsubscribes them. Only while the model's Loaded flag is true does appearing
 * also load mail notifications and "Premiums" announcements off the UI thread and then build the
 * announcement carousel. Loaded is then cleared, so later appearances skip that load.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Payments;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages\\Payments\\PaymentConfirmationPage.xaml")]
    public partial class PaymentConfirmationPage : ContentPage
    {
        private OneTimePaymentBaseModel _localViewModal;
        public PaymentConfirmationPage(OneTimePaymentBaseModel oneTimePaymentBaseModel)
        {
            InitializeComponent();
            // Platform-specific call that keeps content inside the iOS safe area; other platforms
            // ignore it.
            On<iOS>().SetUseSafeArea(true);
            _localViewModal = oneTimePaymentBaseModel;
            BindingContext = oneTimePaymentBaseModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (!_localViewModal.Loaded)
                return;
           
            // The task is not awaited, so Loaded is cleared at the end of this method even before
            // the loads finish.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // The loads run on a thread-pool thread, so the view and bound properties are
                // changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var announcements = _localViewModal.AnnouncementDetails;
                        // Clearing first keeps at most one carousel view in the container.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                        // Not collapsed gives the expanded state (height 60, down arrow);
                        // collapsed gives height 21 and an up arrow. The matching bool is sent on
                        // the carousel message.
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

            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscriptions in OnAppearing so a later appearance does not subscribe
            // twice.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
