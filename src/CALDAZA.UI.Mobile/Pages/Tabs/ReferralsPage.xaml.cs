/*
 * Builds the Referrals tab, binding it to a ReferralsPageModel created with the page's Navigation.
 * OnAppearing registers the model's message subscriptions and, only while the model's Loaded flag
 * is true, starts one background task that fetches the dynamic message, referral details and
 * announcements in that order. After each fetch, it fills the matching UI container on the main
 * thread. OnDisappearing removes subscriptions, and two tap handlers show an info alert or open
 * the notification settings page.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferralsPage : BaseContentPage
    {
        private readonly ReferralsPageModel _localViewModal;
        public bool IsReadytoLoadCarousel;
        public bool IsReadytoLoadMessageNotification;
        private const string referralDescription =
            "A referral is a formal request from your doctor to a specialist or other health professional, asking for a diagnosis, treatment and/or management of a medical condition.";
        /// <summary>
        /// Passed to GetReferralDetails when the page loads; the parameterless constructor leaves
        /// it empty.
        /// </summary>
        public string ReferralCode = string.Empty;
        public ReferralsPage()
        {
            InitializeComponent();
            _localViewModal = new ReferralsPageModel(Navigation);
            BindingContext = _localViewModal;
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Referrals");
            };
        }
        /// <summary>
        /// Same setup as the default constructor, but stores the referral code so the first load
        /// fetches details for it.
        /// </summary>
        public ReferralsPage(string referralCode)
        {
            InitializeComponent();
            _localViewModal = new ReferralsPageModel(Navigation);
            ReferralCode = referralCode;
            BindingContext = _localViewModal;
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Referrals");
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            _localViewModal.SubscribeMessage();
            // The fetch below runs only while Loaded is true, and Loaded is cleared at the end of
            // this method, so later appearances skip it until Loaded is set true again.
            if (!_localViewModal.Loaded) return;

            // The awaits run off the UI thread, so every change to a container is marshalled back
            // through Device.BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                //Get Dynamic Message
                var result = await _localViewModal.GetDynamicMessageNotificationByArea("Referrals");
                IsReadytoLoadMessageNotification = result;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!IsReadytoLoadMessageNotification) return;
                    // Clearing before adding makes a repeat load replace the view instead of
                    // stacking a second one.
                    DynamicMessageContainer.Children.Clear();
                    DynamicMessageContainer.Children.Add(new DynamicNotificationView());
                });

                //Get Carousel Item
                result = await _localViewModal.GetReferralDetails(ReferralCode);
                IsReadytoLoadCarousel = result;
                var pageVisitResult = await _localViewModal.storageService.Get_Value("referralsVisit");
                // PageVisit runs only when the stored value is exactly "false"; a missing or empty
                // value skips it.
                if (!string.IsNullOrEmpty(pageVisitResult) && pageVisitResult == "false")
                {
                    await _localViewModal.PageVisit();
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!IsReadytoLoadCarousel) return;
                    CarouselContainer.Children.Clear();
                    CarouselContainer.Children.Add(new ReferralsCarouselView());
                });

                //Get Announcement Popup Message
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Referrals");

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel) return;
                    var announcements = _localViewModal.AnnouncementDetails;
                    AnnouncementCarouselContainer.Children.Clear();
                    // The announcement count is passed to the carousel view when it is
                    // constructed.
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                    // When the session is not collapsed, the panel shows expanded: height 60, a
                    // down arrow, and a true start message to the carousel. When collapsed, it
                    // uses height 21, an up arrow, and sends false.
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
                });
            });
             // This runs as soon as the task is queued, not after the background fetches finish.
             _localViewModal.Loaded = false;
            _localViewModal.RefetchSessionModel();
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
        protected override void OnDisappearing()
        {
            // Removes the mailbox and announcement subscriptions added in OnAppearing, along with
            // the AlertReferralPage error and no-app messages, so that subscriptions do not pile
            // up across repeated appearances.
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
            MessagingCenter.Unsubscribe<string>("AlertReferralPage", "AlertReferralPageError");
            MessagingCenter.Unsubscribe<string>("AlertReferralPage", "AlertReferralPageNoApp");
        }
        private void InfoReferral_Tapped(object sender, EventArgs e)
        {
            // Shows the fixed referral definition through the shared AlertHandler.
            AlertHandler.Instance.SendMessage(new AlertModel() { Title = "What is a referral?", Message = referralDescription });
        }
        private void ReferralNotificationSettings_Tapped(object sender, EventArgs e)
        {
            EmailNotificationAlert emailNotificationAlert = new EmailNotificationAlert();
            // The settings page is pushed without a navigation bar.
            NavigationPage.SetHasNavigationBar(emailNotificationAlert, false);
            Navigation.PushAsync(emailNotificationAlert);
        }
    }
}
