/*
 * Runs the work-history tab and binds it to a page model that it creates and keeps. Each time the
 * page appears, it subscribes the model to mailbox and announcement-popup messages and logs a page
 * view. When the model's Loaded flag is true, it reloads the list if the app asks for that, then
 * loads announcements on a background task and rebuilds the carousel on the main thread. The flag
 * is then cleared, so that work needs Loaded set to true again.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkHistoryPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor; it is the binding context and the state every handler
        /// shares.
        /// </summary>
        readonly WorkHistoryPageModel _localViewModal;

        public WorkHistoryPage()
        {
            InitializeComponent();
            _localViewModal = new WorkHistoryPageModel();
            BindingContext = _localViewModal;
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("WorkHistory");
            };
        }

        /// <summary>
        /// Clears the selection so no row stays highlighted; this raises the event again with null,
        /// which only sets null again.
        /// </summary>
        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (_localViewModal.Loaded == false)
            {
                return;
            }

            if (App.IsRefreshWorkHistoryList)
            {
                _localViewModal.GetWorkHistory();
            }

            // This task is not awaited, so Loaded is set to false below before the task finishes.
            Task.Run(async () =>
            {
                var workHistoryVisit = await _localViewModal.storageService.Get_Value("workHistoryVisit");

                if (!string.IsNullOrEmpty(workHistoryVisit) && workHistoryVisit == "false")
                {
                    await _localViewModal.PageVisit();
                }

                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();

                // The carousel and bound values are changed from the UI thread, not from the
                // background task.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        return;
                    }

                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                    // When the session is not collapsed, the strip is 60 high, shows a down arrow
                    // and starts the carousel; otherwise it is 21 high, shows an up arrow and
                    // sends false.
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

            _localViewModal.Loaded = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true handles the back press, so the hardware back button does not leave
            // this page.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Matches the two subscriptions in OnAppearing, so they stay active only while the
            // page is shown.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
