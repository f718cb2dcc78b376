/*
 * Runs the Claims tab: the page builds its own view model from its navigation and binds to it,
 * then re-subscribes that model's messages each time it appears. While the model's Loaded flag is
 * set, it starts a background load of maintenance settings, visit tracking, claim details and
 * announcements. Results are applied to two carousel containers on the main thread, and the
 * announcement panel's expanded or collapsed state follows the session model. Leaving the page
 * undoes the mailbox, popup and claim alert subscriptions.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CALDAZA.UI.Mobile.Converter;
using CALDAZA.UI.Mobile.StyledViews;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Controls;
using UsingResxLocalization;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClaimsPage : BaseContentPage
    {
        /// <summary>
        /// Also the BindingContext, so the XAML bindings and this code-behind work on one shared
        /// view model instance.
        /// </summary>
        readonly ClaimsPageModel _localViewModal;

        /// <summary>
        /// Written from the background task and read inside the main-thread callback that decides
        /// whether to rebuild the claims carousel.
        /// </summary>
        public bool IsReadytoLoadCarousel;

        public ClaimsPage()
        {
            InitializeComponent();

            _localViewModal = new ClaimsPageModel(Navigation);
            BindingContext = _localViewModal;

            // Tracks the page on every appearance, independent of the Loaded check in OnAppearing.
            Appearing += (object sender, EventArgs e) => GASConnect.TrackAppPage("Claims");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These subscriptions are made on every appearance; OnDisappearing removes the mailbox
            // and announcement popup ones.
            _localViewModal.SubscribeMessage();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();

            // The load is not awaited, and Loaded is cleared right after it is started, so later
            // appearances skip it until the flag is set again.
            if (_localViewModal.Loaded)
            {
                Task.Run(async () => {

                    await _localViewModal.getPageMaintenanceConfigSettings();

                    var isPageVistied = await _localViewModal.storageService.Get_Value("claimsVisit");

                    // The visit is recorded only when the stored value is exactly "false"; a
                    // missing, empty or other value skips it.
                    if ((!string.IsNullOrEmpty(isPageVistied)) && (isPageVistied == "false"))
                    {
                        await _localViewModal.PageVisit();
                    }

                    // When the page is disabled, claims and announcements are not fetched, but the
                    // main-thread block below still runs using the previous
                    // IsAnnouncementReadyToLoadCarousel value.
                    if (_localViewModal.PageEnabled)
                    {
                        await _localViewModal.IsCHCEOBSettingEnabled();
                        var loadCarousal = await _localViewModal.GetClaimDetails();
                        IsReadytoLoadCarousel = loadCarousal;

                        // This code runs inside Task.Run, so changes to the view tree are
                        // marshalled to the main thread.
                        Device.BeginInvokeOnMainThread(() => {
                            if (IsReadytoLoadCarousel)
                            {
                                // Clearing first keeps a single carousel when the page loads
                                // again.
                                CarouselContainer.Children.Clear();
                                CarouselContainer.Children.Add(new ClaimsCarouselView());
                            }
                        });

                        var isAnnouncementLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Claims");
                        _localViewModal.IsAnnouncementReadyToLoadCarousel = isAnnouncementLoadCarousel;
                    }

                    Device.BeginInvokeOnMainThread(() => {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            var loadCarousal = _localViewModal.AnnouncementDetails;
                            AnnouncementCarouselContainer.Children.Clear();
                            AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                            // Expanded means a height of 60, a down arrow, and a message starting
                            // the carousel; collapsed means a height of 21, an up arrow, and
                            // false.
                            if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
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
                _localViewModal.RefetchSessionModel();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the tab page is never popped
            // this way.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();

            // Removes string messages sent under "AlertClaimPage" for the error and no-app keys.
            MessagingCenter.Unsubscribe<string>("AlertClaimPage", "AlertClaimPageError");
            MessagingCenter.Unsubscribe<string>("AlertClaimPage", "AlertClaimPageNoApp");
        }

        void EOBNotificationSettings_Tapped(Object sender, EventArgs e)
        {
            EmailNotificationAlert objEmailNotificationAlert = new EmailNotificationAlert();
            // The alert page is pushed without a navigation bar, with animation.
            NavigationPage.SetHasNavigationBar(objEmailNotificationAlert, false);
            Navigation.PushAsync(objEmailNotificationAlert, true);
        }

        void InfoEOB_Tapped(Object sender, EventArgs e)
        {
            // Shows the message through the shared AlertHandler with an empty title.
            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = "To change your EOB communication settings, click on this link." });
        }
    }
}
