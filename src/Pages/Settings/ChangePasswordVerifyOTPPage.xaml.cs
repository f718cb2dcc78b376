/*
 * Shows the multi-factor authentication step of a password change, with its page model doing the
 * work and the page handling lifecycle and the announcement banner. The constructor builds the
 * page model from the password-change data, selected verification method and navigation, and binds
 * to it. Each appearance subscribes the model to mailbox and announcement popup messages, and each
 * disappearance unsubscribes them, so the two overrides must stay paired. While the model's Loaded
 * flag is set, an appearance reloads mail notifications and announcements in the background, then
 * rebuilds the carousel on the UI thread.
 */
using CALDAZA.UI.Mobile.PageModels.Settings;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
namespace CALDAZA.UI.Mobile.Pages.Settings
{
    using CALDAZA.UI.Mobile.Models;
    using CALDAZA.UI.Mobile.Services;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordVerifyOTPPage : ContentPage
    {
        
        private readonly ChangePasswordVerifyOTPPageModel _localViewModal;

        public ChangePasswordVerifyOTPPage(ChangeUserPasswordModel changeUserPasswordModel, bool IsEmailMethodSelected, string SelectedPhoneNumber,string SelectedEmail, int SelectedMFAMethodType, string feature)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
           
            _localViewModal = new ChangePasswordVerifyOTPPageModel(changeUserPasswordModel, IsEmailMethodSelected, SelectedPhoneNumber, SelectedEmail, SelectedMFAMethodType, feature, this.Navigation);
            BindingContext = _localViewModal;
            
            // The Appearing event fires on every appearance, so the page is tracked once per
            // visit, not once per construction.
            Appearing += (sender, e) => GASConnect.TrackAppPage("Multi-Factor Authentication Page");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _localViewModal.SubscribeMailboxNotification();

            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (_localViewModal.Loaded)
            {
                // The background task is not awaited, so OnAppearing returns, and Loaded is
                // cleared, before loading finishes.
                Task.Run(async () =>
                {
                    await _localViewModal.LoadMailNotification();
                    _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();


                    // Task.Run code runs off the UI thread, so changes to children and bound
                    // properties are marshalled back here.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            var test = _localViewModal.AnnouncementDetails;

                            // Clearing first keeps a repeat load from stacking a second carousel
                            // in the container.
                            AnnouncementCarouselContainer.Children.Clear();
                            this.AnnouncementCarouselContainer.Children.Add(new CALDAZA.UI.Mobile.Controls.AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                           
                            // The session's collapsed flag picks the layout: 60 height and running
                            // carousel when expanded, 21 height and a stopped carousel when
                            // collapsed.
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
                        }

                    });


                           });
            }
            _localViewModal.Loaded = false;
        }

        protected override bool OnBackButtonPressed()
        {

            // Returning true marks the hardware back press as handled, so it cannot pop this page.
            return true;
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
