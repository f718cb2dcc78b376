/*
 * Code-behind for a payment-setting edit page that builds its view model from a selected and a
 * default account and binds to it. Each appearance attaches view-model subscriptions and the
 * default-switch handler, and OnDisappearing detaches them again. While the view model's Loaded
 * flag is set, a background task loads mail notifications and "Premiums" announcements. It then
 * rebuilds the announcement carousel on the main thread and applies the session's collapsed or
 * expanded state. Turning the switch on broadcasts "SetDefaultMessage" through MessagingCenter.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Payments;
using CALDAZA.UI.Mobile.PageModels.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSettingEditPage : ContentPage
    {
        public PaymentSettingEditPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }

        PaymentSettingEditPageModel _localViewModal;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _localViewModal.SubscribeMailboxNotification();
            // Attached on every appearance and removed in OnDisappearing, so the handler is never
            // attached twice and one toggle sends one message.
            setDefault.Toggled += Default_Toggled;
            this._localViewModal.SubscribeMessageCenter();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Subscriptions above run on every appearance, but the announcement load below runs
            // only while Loaded is true.
            if (!_localViewModal.Loaded)
                return;

            _ = Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                // The loads run on a thread-pool thread, so the carousel and bound properties are
                // changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        return;

                    // Clearing first keeps a later load from stacking a second carousel in the
                    // container.
                    AnnouncementCarouselContainer.Children.Clear();

                    this.AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                    // A collapsed session gives a 21-high layout, an up arrow and a stopped
                    // carousel. Otherwise the layout is 60 high, with a down arrow and a running
                    // carousel.
                    if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                    {
                        _localViewModal.AnnouncementIsExpanded = false;
                        _localViewModal.AnnouncementLayoutHeight = 21;
                        _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;

                        MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                    }
                    else
                    {
                        _localViewModal.AnnouncementIsExpanded = true;
                        _localViewModal.AnnouncementLayoutHeight = 60;
                        _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;

                        MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                    }
                });

            });

            // Cleared as soon as the task starts, before it completes.
            _localViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _localViewModal.UnsubscribeMailboxNotification();

            _localViewModal.UnsubscribeAnnouncementPopupMessage();
            setDefault.Toggled -= Default_Toggled;
            MessagingCenter.Unsubscribe<string>("PaymentEdit", "SetDefaultMessage");
        }

        public PaymentSettingEditPage(AccountDetail selectedAccount, AccountDetail defaultAccountDetails)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);

            _localViewModal = new PaymentSettingEditPageModel(this.Navigation, selectedAccount, defaultAccountDetails);
            BindingContext = _localViewModal;
        }

        protected override bool OnBackButtonPressed()
        {
            // The back button also drops the "SetDefaultMessage" subscription.
            MessagingCenter.Unsubscribe<string>("PaymentEdit", "SetDefaultMessage");
            return base.OnBackButtonPressed();
        }

        private void Default_Toggled(object sender, ToggledEventArgs e)
        {
            // Only switching on sends the message. Switching off sends nothing.
            if (setDefault.IsToggled)
            {
                MessagingCenter.Send<string>("PaymentEdit", "SetDefaultMessage");
            }
        }
    }

}
