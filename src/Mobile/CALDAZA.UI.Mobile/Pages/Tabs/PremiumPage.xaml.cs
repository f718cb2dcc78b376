/*
 * Runs the premiums tab page and binds it to a page model built with the page's navigation. Each
 * time the page appears it subscribes the model to mailbox and announcement-popup messages. While
 * the model's Loaded flag is set, it loads mail notifications and "Premiums" announcements on a
 * background task, then rebuilds the announcement carousel on the main thread. Subscriptions are
 * removed when the page disappears.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PremiumPage : ContentPage
	{
        internal readonly PremiumPageModel _localViewModal;
        public PremiumPage()
        {
            InitializeComponent();
            _localViewModal = new PremiumPageModel(Navigation);
            BindingContext = _localViewModal;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Later appearances skip loading once the flag is cleared below, though they still
            // subscribe above.
            if (!_localViewModal.Loaded) { return; }

            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();

                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncementsByArea("Premiums");
                // The loads run on a pool thread, so view and binding changes are sent to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if(!_localViewModal.IsAnnouncementReadyToLoadCarousel) { return; }
                    var announcementDetails = _localViewModal.AnnouncementDetails;
                    // Clearing first keeps repeated loads from stacking carousels; the new view
                    // takes the announcement count.
                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                    // The session's collapsed flag sets the layout to height 60 with a down arrow,
                    // or 21 with an up arrow. It also tells the carousel whether to start.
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
                });
            });
            // Cleared as soon as the task is queued, not when it finishes.
            _localViewModal.Loaded = false;
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                // Clearing the selection lets the same row raise ItemSelected again when it is
                // tapped next.
                listView.SelectedItem = null;
            }          
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true handles the hardware back press, so this page is not popped.
            return true;
        }
    }
}
