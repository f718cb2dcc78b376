/*
 * Shows an account's payment settings, with a view model built by the two-argument constructor and
 * bound as the page's BindingContext. Each time the page appears, the view model subscribes to
 * mailbox and announcement messages, and it unsubscribes when the page disappears. While Loaded is
 * true, appearing also loads mail notifications and the "Premiums" announcements in the
 * background, then rebuilds the announcement carousel on the main thread.
 */
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Payments;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSettingDetailPage : ContentPage
    {
        private PaymentSettingDetailPageModel _localViewModal;

        /// <summary>
        /// Only the other constructor assigns _localViewModal; OnAppearing and OnDisappearing both
        /// use it.
        /// </summary>
        public PaymentSettingDetailPage()
        {
            InitializeComponent();

            // This is needed to preserve the safe area on ios (ignoring the status bar).
            On<iOS>().SetUseSafeArea(true);
        }

        public PaymentSettingDetailPage(AccountDetail selectedAccount, AccountDetail defaultAccountDetail)
        {
            InitializeComponent();

            // This is needed to preserve the safe area on ios (ignoring the status bar).
            On<iOS>().SetUseSafeArea(true);

            // The view model receives this page's Navigation together with both accounts.
            _localViewModal = new PaymentSettingDetailPageModel(Navigation, selectedAccount, defaultAccountDetail);
            
            BindingContext = _localViewModal;
        }

        protected override void OnAppearing()
        {
            //this will allow the base content page to do stuff 
            //on appearing since we are overriding it in here. 
            //It needs to be called first.
            base.OnAppearing();

            // These subscriptions run on every appearance, before the Loaded check, so they always
            // pair with the unsubscriptions in OnDisappearing.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (!_localViewModal.Loaded)
                return;

            // The task is not awaited, so OnAppearing returns and resets Loaded before the loading
            // finishes.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                // The container's children are changed here, which has to happen on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        return;

                    var _ = _localViewModal.AnnouncementDetails;
                    // Clearing first keeps a reload from stacking a second carousel.
                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                    // Expanded uses height 60, a down arrow and sends true; collapsed uses height
                    // 21, an up arrow and sends false.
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
                        _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite ;
                        MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                    }
                });
            });

            // Later appearances skip the reload unless Loaded is set to true again.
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
