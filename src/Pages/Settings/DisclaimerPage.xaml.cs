/*
 * Builds its own page model, binds to it and reports each appearance under the name "Disclaimer".
 * On appearing it subscribes to mailbox and announcement messages, then on the first load only
 * fetches the disclaimer and announcements in the background and rebuilds the announcement
 * carousel on the UI thread. The collapsed flag kept in the session chooses the strip height, the
 * arrow icon and whether the carousel starts.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisclaimerPage
    {
        //local Variable
        private readonly DisclaimerPageModel _localPageModel;

        public DisclaimerPage()
        {
            InitializeComponent();
            _localPageModel = new DisclaimerPageModel(Navigation);
            BindingContext = _localPageModel;
            Appearing += (sender, e) => GASConnect.TrackAppPage("Disclaimer");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localPageModel.SubscribeMailboxNotification();
            _localPageModel.SubscribeAnnouncementPopupMessage();
            // Loaded limits the fetch to one run; it is cleared below as soon as the task is
            // started, not when it finishes.
            if (!_localPageModel.Loaded) return;

            Task.Run(async () =>
            {
                await _localPageModel.GetDisclaimer();

                _localPageModel.IsAnnouncementReadyToLoadCarousel = await _localPageModel.LoadAnnouncements();
                // The fetch runs on a pool thread, so the view changes are marshalled back to the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localPageModel.IsAnnouncementReadyToLoadCarousel) return;

                    var announcements = _localPageModel.AnnouncementDetails;
                    // Clearing first leaves a single carousel in the container.
                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localPageModel.AnnouncementDetails.Count));

                    if (_localPageModel.ObjSessionModel.IsAnnouncementCollabsed)
                    {
                        _localPageModel.AnnouncementIsExpanded = false;
                        // Collapsed height is 21, against 60 when expanded.
                        _localPageModel.AnnouncementLayoutHeight = 21;
                        _localPageModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                        MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                    }
                    else
                    {
                        _localPageModel.AnnouncementIsExpanded = true;
                        _localPageModel.AnnouncementLayoutHeight = 60;
                        _localPageModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                        MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                    }
                });
            });
            _localPageModel.Loaded = false;
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Undoes both subscriptions made in OnAppearing.
            _localPageModel.UnsubscribeMailboxNotification();
            _localPageModel.UnsubscribeAnnouncementPopupMessage();
        }

    }
}
