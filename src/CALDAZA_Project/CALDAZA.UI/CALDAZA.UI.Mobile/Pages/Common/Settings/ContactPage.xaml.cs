/*
 * Contact page that binds to its own page model and, while visible, holds the model's mailbox and
 * announcement-popup subscriptions. When the model reports Loaded on appearing, it fetches
 * holidays and announcements on a background task, then rebuilds the office-closure grid and the
 * announcement carousel on the main thread. Loaded is cleared after every appearance, so later
 * appearances skip the fetch unless it becomes true again.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : BaseContentPage
    {
        private readonly ContactPageModel _localViewModal;

        /// <summary>
        /// Only set when GetHolidays runs; if holidays are already held it keeps its earlier value,
        /// so a cached list is redrawn only after an earlier successful fetch.
        /// </summary>
        public bool IsReadyToLoadOfficeClosures = false;

        public ContactPage()
        {
            InitializeComponent();

            _localViewModal = new ContactPageModel();
            BindingContext = _localViewModal;
            // Tracks the page view on every Appearing event, whether or not data is reloaded.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Contact");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Subscribes mailbox notifications
            _localViewModal.SubscribeMailboxNotification();

            //announcement popup message
            _localViewModal.SubscribeAnnouncementPopupMessage();


            if (_localViewModal.Loaded)
            {
                // Runs the awaits off the UI thread; each view change is marshalled back through
                // BeginInvokeOnMainThread.
                Task.Run(async () =>
                {
                    if (_localViewModal.HolidaySource == null || _localViewModal.HolidaySource.Count == 0)
                        IsReadyToLoadOfficeClosures = await _localViewModal.GetHolidays();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (IsReadyToLoadOfficeClosures)
                        {
                            // Clearing first keeps repeated appearances from stacking duplicate
                            // closure views in cell 0,0.
                            OfficeClosures.Children.Clear();
                            OfficeClosures.Children.Add(_localViewModal.LoadOfficeClosure(), 0, 0);
                        }
                    });

                    // Starts once the closure update is queued, not once it has run.
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            AnnouncementCarouselContainer.Children.Clear();
                            // The stored collapse state then picks height 21, up arrow and false
                            // on the StartAnnouncementCarousel message, or height 60, down arrow
                            // and true.
                            AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                            //Checks the Announcement collapse and expand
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
                        }
                    });
                });
            }

            _localViewModal.Loaded = false;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Mirrors the subscriptions in OnAppearing so handlers neither fire while hidden nor
            // pile up across appearances.
            _localViewModal.UnsubscribeMailboxNotification();

            // announcement popup message
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
