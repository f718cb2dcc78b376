/*
 * Code-behind for the home page: it builds a HomePageModel on the page's Navigation, binds it, and
 * logs a "Home" page view each time the page appears. Every appearance subscribes to mailbox and
 * announcement-popup messages, and every disappearance unsubscribes them. When the model's Loaded
 * flag is set, a background task fetches the "Eligibility" notification and then the
 * announcements. Each result is applied to the UI on the main thread, and Loaded is cleared so
 * later appearances skip the reload.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// One model instance, shared by every handler here and used as the BindingContext.
        /// </summary>
        private readonly HomePageModel _localViewModal;
        /// <summary>
        /// Written by the background task and read on the main thread.
        /// </summary>
        public bool IsReadytoLoadMessageNotification = false;

        public HomePage()
        {
            this.InitializeComponent();
            this._localViewModal = new HomePageModel(Navigation);
            this.BindingContext = this._localViewModal;

            // Fires on every appearance, so each return to this page is tracked.
            this.Appearing += (sender, e) => GASConnect.TrackAppPage("Home");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscriptions come before the Loaded check, so they happen even when nothing
            // reloads.
            _localViewModal.SubscribeMailboxNotification();

            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (!_localViewModal.Loaded)
            {
                System.Diagnostics.Debug.WriteLine("not loaded => return");
                return;
            }

            //hide home button
            _localViewModal.ShowHomeButton = false;

            //Load messageNotification
            //we use this code to indicate within this page (should not move this to homepagemodal, because it isn't firing refresh)
            Task.Run(async () =>
            {
                IsReadytoLoadMessageNotification = await _localViewModal.GetDynamicMessageNotificationByArea("Eligibility");

                // Child views may only be changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (IsReadytoLoadMessageNotification == true)
                    {
                        // Clearing first keeps repeated loads from stacking notification views.
                        this.DynamicMessageContainer.Children.Clear();
                        this.DynamicMessageContainer.Children.Add(new Controls.DynamicNotificationView());
                    }
                });

                // Runs only after the notification fetch finishes, so the two requests are
                // sequential.
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel == true)
                    {
                        // before load the views ensure the promise to get the Announcements is complete
                        var announcementDetails = _localViewModal.AnnouncementDetails;

                        this.AnnouncementCarouselContainer.Children.Clear();
                        this.AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                        // The session flag chooses between expanded (height 60, down arrow,
                        // carousel started) and collapsed (height 21, up arrow, carousel not
                        // started).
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
            // Cleared as soon as the task is queued, not when it finishes.
            _localViewModal.Loaded = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page stays.
            return true;
        }
        public void CallFlashMessage()
        {
            // The caller returns without waiting for the settings to load.
            Task.Run(async () =>
            {
                await _localViewModal.GetFlashMessagePageSettings();
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Matches the subscriptions made in OnAppearing.
            _localViewModal.UnsubscribeMailboxNotification();

            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
