/*
 * Shows a page bound to a view model built from the passed ChangeUserPasswordModel and this page's
 * Navigation. Each time the page appears, it subscribes the view model to mailbox and announcement
 * popup messages, and each time it disappears, it unsubscribes them. While the view model's Loaded
 * flag is set, appearing also loads mail notifications and announcements on a background task and
 * then rebuilds the announcement carousel on the main thread. The back button press is consumed.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordSendOTPPage : ContentPage
    {
        readonly ChangePasswordSendOTPPageModel _localViewModal;
        public System.Windows.Input.ICommand RadiobtnCommand { get; set; }
        public ChangePasswordSendOTPPage(ChangeUserPasswordModel changeUserPasswordModel)
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // Navigation is handed to the view model so it can push or pop pages itself.
            this._localViewModal = new ChangePasswordSendOTPPageModel(changeUserPasswordModel, this.Navigation);
            this.BindingContext = this._localViewModal;

            this.Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("change User Password Send OTP page");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this._localViewModal.SubscribeMailboxNotification();

            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Loaded gates the data load, so later appearances skip it unless Loaded is set true
            // again elsewhere.
            if (!_localViewModal.Loaded)
                return;

            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                //Load announcements Carousel
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                // The carousel container's children are changed here, and UI elements must be
                // touched on the main thread, not the Task.Run thread-pool thread.
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var _isAnnouncementExpanded = this._localViewModal.AnnouncementDetails;
                        this.AnnouncementCarouselContainer.Children.Clear();
                        this.AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(this._localViewModal.AnnouncementDetails.Count));
                        // The session's collapsed flag picks the layout: not collapsed gives
                        // height 60, a down arrow and a carousel start message of true; collapsed
                        // gives height 21, an up arrow and false.
                        if (this._localViewModal.ObjSessionModel.IsAnnouncementCollabsed == false)
                        {
                            this._localViewModal.AnnouncementIsExpanded = true;
                            this._localViewModal.AnnouncementLayoutHeight = 60;
                            this._localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            this._localViewModal.AnnouncementIsExpanded = false;
                            this._localViewModal.AnnouncementLayoutHeight = 21;
                            this._localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                }));
            });
            // This runs as soon as the task is queued, before loading finishes.
            _localViewModal.Loaded = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the default back navigation does not
            // happen.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this._localViewModal.UnsubscribeMailboxNotification();
            this._localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
