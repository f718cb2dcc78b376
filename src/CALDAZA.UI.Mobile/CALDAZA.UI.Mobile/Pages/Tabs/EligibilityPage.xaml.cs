/*
 * Binds the page to a new EligibilityPageModel and, each time the page appears, subscribes to
 * mailbox and announcement messages, which OnDisappearing unsubscribes again. While the model's
 * Loaded flag is set, a background task loads mail notifications, eligibility, visit status and
 * announcements, then switches to the main thread to build the announcement carousel and copy
 * notification state. The list's height is set either from the dependant count or from a measured
 * row. Back presses are swallowed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Services;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Essentials;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EligibilityPage : ContentPage
    {
        private readonly EligibilityPageModel _localViewModal;
        public bool IsReadytoLoadCarousel;

        public EligibilityPage()
        {
            InitializeComponent();
            listview.ItemTemplate = CreateEligibilityItemTemplate();
            _localViewModal = new EligibilityPageModel();
            BindingContext = _localViewModal;

            // Runs on every appearance, so the "Eligibility" page view is tracked each time the
            // page is shown, not only once.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Eligibility");
            };
        }
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Clearing the selection removes the row highlight and lets the same row be tapped
            // again.
            listView.SelectedItem = null;
        }

        public void CallFlashMessage()
        {
            // The task is not awaited, so this method returns before the flash message settings
            // have been fetched.
            Task.Run(async () =>
            {
                await _localViewModal.GetFlashMessagePageSettings();
            });
        }

        /// <summary>
        /// On Appearing...
        /// Subscribe - Make visible Mailbox Notification icon
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // The data load runs only while Loaded is true; otherwise only the subscriptions above
            // are renewed.
            if (!_localViewModal.Loaded)
                return;
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                var visitStatus = string.Empty;
                // IsReadytoLoadCarousel is assigned from the background thread.
                IsReadytoLoadCarousel = await _localViewModal.GetEligibility();
                visitStatus = await _localViewModal.storageService.Get_Value("eligibilityVisit");

                // PageVisit runs only when the stored value is exactly "false"; a missing, empty
                // or any other value skips it.
                if (!string.IsNullOrEmpty(visitStatus) && visitStatus == "false")
                    await _localViewModal.PageVisit();

                //Check for annoucenment Messages for the page
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Eligibility");
                //Load annoucements carousel for the page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel == true)
                    {
                        var announcementList = _localViewModal.AnnouncementDetails;
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // The session's collapsed flag picks the layout: expanded uses height 60
                        // and a down arrow and starts the carousel, while collapsed uses height 21
                        // and an up arrow and sends false.
                        if (_localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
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

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Notification visibility and text come from the shared user cache rather than
                    // from the eligibility call.
                    _localViewModal.IsNotificationVisible = UserCache.Instance.EligibilityNotificationState;
                    _localViewModal.NotificationMessage = UserCache.Instance.EligibilityNotificationMessage;
                });
            });
            // This runs as soon as the task is queued, not after it finishes, so a second
            // appearance during loading skips the load.
            _localViewModal.Loaded = false;
            _localViewModal.RefetchSessionModel();
        }

        /// <summary>
        /// On Back button pressed. Override the navigation/ back button click
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it does not navigate away from
            // the page.
            return true;
        }

        /// <summary>
        /// On List item row size changed
        /// </summary>
        public void ViewCell_SizeChanged(object sender, EventArgs e)
        {
        // With no eligibility data or no dependants, the list is shrunk to 20, enough for the
        // banner alone.
        if (_localViewModal != null)
        {
            if (_localViewModal.MainEligibility == null ||
                _localViewModal.MainEligibility.DependantsDisplay == null ||
                _localViewModal.MainEligibility.DependantsDisplay.Count == 0)
            {
                if (listview != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listview.HeightRequest = 20; // For only Banner
                    });
                }
            }
        }

        // This applies only while HeightRequest is still unset or zero, so the dependant-based
        // height is set once; for example, 3 dependants give 3 × 54.29 = 162.87.
        if (_localViewModal != null &&
                _localViewModal.MainEligibility != null &&
                _localViewModal.MainEligibility.DependantsDisplay != null &&
                _localViewModal.MainEligibility.DependantsDisplay.Count > 0 &&
                listview != null && listview.HeightRequest <= 0)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // For Banner plus Dependent List and 54.29 is height of one Dependent Item
                listview.HeightRequest = _localViewModal.MainEligibility.DependantsDisplay.Count * 54.29;
            });
        }

        }
        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            var viewCell = sender as ViewCell;
            UpdateListViewHeight(viewCell);
        }

        /// <summary>
        /// On Page destroying
        /// </summary>
        protected override void OnDisappearing()
        {
            // Removes the subscriptions made in OnAppearing, so messages are not handled while the
            // page is hidden.
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        /// <summary>
        /// Sizes the list as item count times the height of the appearing row plus its top and
        /// bottom margins; for example, 4 items with a 50-high row and margins of 2 and 3 give 4 ×
        /// 55 = 220.
        /// </summary>
        void UpdateListViewHeight(ViewCell viewCell)
        {
            // Any exception, such as a null ItemsSource, is ignored and leaves the current height
            // in place.
            try
            {
                var listHeight = 0.0;

                foreach (var listItem in listview.ItemsSource)
                {
                    listHeight += viewCell.View.Bounds.Height + viewCell.View.Margin.Top + viewCell.View.Margin.Bottom;
                }
                listview.HeightRequest = listHeight;
            }
            catch { }
        }
    }
}
