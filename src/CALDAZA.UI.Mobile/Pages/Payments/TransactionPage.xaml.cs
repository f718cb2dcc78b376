/*
 * Code-behind for a Xamarin.Forms transactions page. The constructor creates the page model and
 * binds the page to it, and the page lifecycle events drive all later refreshes. Each time the
 * page appears, the model subscribes to mailbox and announcement messages. When the model's Loaded
 * flag is set, the page loads mail and "Premiums" announcements on a background task, then
 * rebuilds the announcement carousel on the main thread. When the page disappears, the same two
 * subscriptions are removed.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Payments;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    public partial class TransactionPage : ContentPage
    {
        /// <summary>
        /// Page model used as the binding context. It is assigned only in the constructor, and
        /// every lifecycle handler below uses it.
        /// </summary>
        private TransactionsPageModel _localViewModal;

        public TransactionPage()
        {
            InitializeComponent();

            // IOS feature - Setting the TopSafeAreaPadding and BottomSafeAreaPadding
            this.On<iOS>().SetUseSafeArea(true);

            // Nothing has set the field yet at this point in the constructor, so each page
            // instance builds its own model from the page's Navigation.
            if (_localViewModal == null)
            {
                _localViewModal = new TransactionsPageModel(Navigation);
            }

            this.BindingContext = _localViewModal;
        }

        #region Transaction Page Events
        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (Xamarin.Forms.ListView)sender;
            // Clearing the selection leaves no row highlighted, so tapping the same row again
            // raises ItemSelected again.
            listView.SelectedItem = null;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // required to subscribe on appearing to make the transaction page to refresh
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (_localViewModal.Loaded)
            {
                // This task is not awaited, so OnAppearing returns at once. Loaded is reset to
                // false before the loads finish, which keeps the next appearance from starting
                // them again.
                Task.Run(async () =>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");

                    // The task does not run on the MainThread
                    // BeginInvokeOnMainThread is used to fix disoriented BoxView of the Carousel (refreshing also disoriented BoxView)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            // The carousel view is constructed with the number of loaded
                            // announcements.
                            int announcementCount = _localViewModal.AnnouncementDetails.Count;
                            // The container is emptied first, so only one carousel exists after
                            // repeated loads.
                            AnnouncementCarouselContainer.Children.Clear();
                            AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(announcementCount));

                            // Check if User Expanded or Collabsed the carousel.
                            // To try to resolve disoriented boxview of the carousel
                            if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                            {
                                // Expanded state uses a layout height of 60 and the down arrow,
                                // and the start message carries true.
                                _localViewModal.AnnouncementIsExpanded = true;
                                _localViewModal.AnnouncementLayoutHeight = 60;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;

                                MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                            }
                            else
                            {
                                // Collapsed state uses a height of 21 and the up arrow, and the
                                // start message carries false.
                                _localViewModal.AnnouncementIsExpanded = false;
                                _localViewModal.AnnouncementLayoutHeight = 21;
                                _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;

                                MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                            }
                        }
                    });
                });

                // Set the Loaded back to false
                _localViewModal.Loaded = false;
            }

            // using on refresh the list
            if (App.IsRefreshTranscationList)
            {
                // This reload runs only while App.IsRefreshTranscationList is true, and the flag
                // is not cleared here.
                _localViewModal.GetPaymentActivityDetails();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // These two calls pair with the two subscribe calls in OnAppearing.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
        #endregion
    }
}
