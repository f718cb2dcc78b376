/*
 * Code-behind for a tab page that binds a MorePageModel, reports a page view each time the page
 * appears, and manages message subscriptions across its lifetime. On appearing it subscribes to
 * the model's notifications, and also to the message center on Android. If the model's Loaded flag
 * is set, it reloads notification settings, mail notifications and announcements in the
 * background, then rebuilds the announcement carousel on the main thread. On disappearing it
 * removes the mailbox, announcement and alert subscriptions.
 */
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Services;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MorePage : ContentPage
    {
        internal readonly MorePageModel _localViewModal;

        public MorePage()
        {
            InitializeComponent();
            // The model gets this page's Navigation and lives as long as the page, so flags such
            // as Loaded keep their values between appearances.
            _localViewModal = new MorePageModel(Navigation);
            BindingContext = _localViewModal;
            this.Appearing += (sender, e) => {
                GASConnect.TrackAppPage("More");
            };

        }

        /// <summary>
        /// Clearing the selection as soon as it is set lets the same row be tapped again; the reset
        /// raises ItemSelected once more with a null item.
        /// </summary>
        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void listView__BenefitID_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
         
        }

       
        protected void OnItemClicked(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.Subscribe();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (Device.RuntimePlatform == "Android")
            {
                _localViewModal.SubscribeMessageCenter();
            }
            // The refresh runs only while Loaded is true, and Loaded is cleared at the end of this
            // method, so it stays off until something sets the flag again.
            if (!this._localViewModal.Loaded)
                return;
            _localViewModal.IsShowBenefitIDCard = false;
            // The task is not awaited, so RefetchSessionModel and the reset of Loaded run at once,
            // possibly before these loads finish.
            Task.Run(async () =>
            {
                await _localViewModal.ShowNotificationSettingsMenu();
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel =  await _localViewModal.LoadAnnouncements();

                // The container's Children are UI elements, so they are changed on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var details = _localViewModal.AnnouncementDetails;
                        AnnouncementCarouselContainer.Children.Clear();
                        // Clearing the container first leaves exactly one carousel, built for the
                        // current announcement count.
                        AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                        // Expanded uses height 60, the down arrow and true for the carousel start
                        // message; collapsed uses height 21, the up arrow and false.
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
            _localViewModal.RefetchSessionModel();
            _localViewModal.Loaded = false;
        }
       
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so back does nothing on this page.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
            // These removals match by the string sender type and the message name.
            MessagingCenter.Unsubscribe<string>("AlertMorePage", "AlertMorePageNoApp");
            MessagingCenter.Unsubscribe<String>("Errorhandler", "BenefitIdCardIneligible");
            MessagingCenter.Unsubscribe<String>("Errorhandler", "BenefitIdCardNotExist");
        }

    }
}
