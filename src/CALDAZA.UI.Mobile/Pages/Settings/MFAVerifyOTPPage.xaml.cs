/*
 * Hosts the OTP verification step of two-factor setup, binding the page to a page model built from
 * the chosen method type, the email or phone, a fixed "TwoFactorSetup" context string and this
 * page's Navigation. Mailbox and announcement subscriptions are added on appearing and removed on
 * disappearing, so they stay active only while the page is visible. While the model's Loaded flag
 * is set, mail notifications and announcements load on a background task, and the carousel is then
 * rebuilt on the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MFAVerifyOTPPage : ContentPage
    {
        readonly MFAVerifyOTPPageModel _localViewModal;

        public MFAVerifyOTPPage(int SelectedMFAMethodType, string emailOrPhone)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // The page model gets this page's Navigation, so it can move between pages itself.
            _localViewModal = new MFAVerifyOTPPageModel(SelectedMFAMethodType,"TwoFactorSetup",emailOrPhone, Navigation);
            BindingContext = _localViewModal;
            // This runs on every appearance, not only the first, so each visit is tracked.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("MFA Verify Page");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (_localViewModal.Loaded)
            {
                // Loaded is cleared right after this task is queued, not when it finishes, so a
                // quick reappearance skips reloading even while the first load is still running.
                Task.Run(async ()=>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                    // The container and bound properties are UI state, so they are changed on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(() => {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            var announcements = _localViewModal.AnnouncementDetails;
                            // Clearing first keeps exactly one carousel in the container if this
                            // runs again.
                            AnnouncementCarouselContainer.Children.Clear();
                            AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                            // Collapsed gives a 21-high bar, an up arrow and a stopped carousel;
                            // expanded gives 60, a down arrow and a running carousel.
                            if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                            {
                                _localViewModal.AnnouncementIsExpanded = false;
                                _localViewModal.AnnouncementLayoutHeight = 21;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                                MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                            }
                            else
                            {
                                _localViewModal.AnnouncementIsExpanded = true;
                                _localViewModal.AnnouncementLayoutHeight = 60;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                                MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                            }
                        }
                    });
                });
                _localViewModal.Loaded = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing these pairs with the subscriptions in OnAppearing, so handlers don't pile
            // up on return visits.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so this step can't be left that
            // way.
            return true;
        }
    }
}
