/*
 * Code-behind for a payments page that shows mail notifications and an announcement carousel; the
 * two-account constructor builds the page model and binds it as the page's context. On appearing,
 * the model subscribes to mailbox and announcement messages, and while its Loaded flag is set a
 * background task loads mail notifications and "Premiums" announcements, then rebuilds the
 * carousel on the main thread. On disappearing the same subscriptions are removed, so each
 * appearance pairs with one unsubscribe.
 */
using CALDAZA.UI.Mobile.Helpers;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Payments;
using CALDAZA.UI.Mobile.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSettingDeletePage : ContentPage
    {
        PaymentSettingDeletePageModel _localViewModal;
        public PaymentSettingDeletePage()
        {
            InitializeComponent();
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public PaymentSettingDeletePage(AccountDetail selectedAccount, AccountDetail DeletePaymentAccount)
        {
            InitializeComponent();
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            _localViewModal = new PaymentSettingDeletePageModel(Navigation, selectedAccount, DeletePaymentAccount);
            BindingContext = _localViewModal;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Announcment subscribe
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loading runs only while Loaded is true; the flag is cleared below right after the
            // task starts, so later appearances skip the reload unless something sets it again.
            if (!_localViewModal.Loaded) return;

            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // The work above runs on a thread-pool thread, so the carousel container and
                // view-model UI values are changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        // Clearing first keeps repeated loads from stacking several carousels in
                        // the container.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                        // The session's collapsed state picks the layout: expanded uses height 60,
                        // a down arrow and starts the carousel; collapsed uses height 21, an up
                        // arrow and sends false.
                        if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            _localViewModal.AnnouncementIsExpanded = false;
                            _localViewModal.AnnouncementLayoutHeight = 21;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });
            _localViewModal.Loaded = false;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removes the subscriptions made in OnAppearing.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

    }
}
