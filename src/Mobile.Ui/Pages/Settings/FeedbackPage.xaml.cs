/*
 * Shows the feedback settings page and wires it to a FeedbackPageModel that serves as its
 * BindingContext, logging a page view each time the page appears. On every appearance it
 * subscribes the model to mailbox and announcement popup messages, and OnDisappearing unsubscribes
 * them again. The first appearance while the model's Loaded flag is set also starts background
 * work that loads feedback types and announcements, then rebuilds the announcement carousel on the
 * main thread.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Services;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : Common.BaseContentPage
    {
        private readonly FeedbackPageModel _localViewModal;

        public FeedbackPage()
        {
            // Required construction for loading the XAML file.
            InitializeComponent();
            _localViewModal = new FeedbackPageModel(Navigation);

            // We just set the BindingContext to our local private property, so we can use it even after the NavigationContext are changed.
            BindingContext = _localViewModal;

            // Google analytics notification.
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Feedback");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loaded works as a one-shot gate: it is cleared just below, so later appearances only
            // resubscribe and do not reload.
            if (_localViewModal.Loaded)
            {
                Task.Run(async () =>
                {
                    // Feedback types are fetched only when the list is null or empty, so a list
                    // that is already filled is kept.
                    if (_localViewModal.FeedbackTypes == null || _localViewModal.FeedbackTypes.Count <= 0)
                    {
                        await _localViewModal.GetFeedbackTypes();
                    }

                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
    
                    // The carousel is a UI element, so the rebuild is sent back to the main thread
                    // from the background task.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!_localViewModal.IsAnnouncementReadyToLoadCarousel) return;
                        var announcementDetails = _localViewModal.AnnouncementDetails;

                        // Clearing first keeps a single carousel in the container each time this
                        // runs.
                        AnnouncementCarouselContainer.Children.Clear();

                        AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // When the session flag is not collapsed, the layout is 60 high with a
                        // down arrow and a true start message; when collapsed, it is 21 high with
                        // an up arrow and false.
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
                // This is set right after the task starts, not when it ends, so the gate closes
                // while loading may still be running.
                _localViewModal.Loaded = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Undoes the two subscriptions made in OnAppearing.
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
