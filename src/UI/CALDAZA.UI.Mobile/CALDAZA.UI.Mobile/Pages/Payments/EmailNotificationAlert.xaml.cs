/*
 * Code-behind for a page that shows email notification preferences and an announcement carousel,
 * bound to a page model built with this page's Navigation. Each time the page appears, the page
 * model subscribes to mailbox and announcement messages, and it unsubscribes when the page
 * disappears. While the page model's Loaded flag is true, an appearance loads the menu,
 * preferences, mail notifications and announcements on a background task, then builds the carousel
 * on the main thread. Switch handlers for notification ids 3 and 7 show or hide a days input.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using CALDAZA.UI.Mobile.Models;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Payments;
using CALDAZA.UI.Mobile.Services;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailNotificationAlert : ContentPage
    {
        /// <summary>
        /// Created once in the constructor; the lifecycle and event handlers all share this
        /// instance.
        /// </summary>
        private readonly EmailNotificationAlertPageModel _localViewModal;
        public EmailNotificationAlert()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            _localViewModal = new EmailNotificationAlertPageModel(Navigation);
            BindingContext = _localViewModal;
            Appearing += (sender, e) =>
            {
                // Hooked to the Appearing event, so it runs on every appearance, not only the
                // first load.
                GASConnect.TrackAppPage("Communication Preferences");
            };
        }
        /// <summary>
        /// Clearing the selection at once stops the row from staying highlighted; it also raises
        /// ItemSelected again with a null item.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing comes before the Loaded check, so it always pairs with the unsubscribes
            // in OnDisappearing, even when no reload happens.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            if (!_localViewModal.Loaded)
                return;

            // The four loads run off the UI thread, each awaited in turn.
            Task.Run(async () =>
            {
                await _localViewModal.ShowEmailPreferenceMenu();
                await _localViewModal.GetPreferenceNotification("load");
                await _localViewModal.LoadMailNotification();

                // Stored on the page model so the main-thread block below can decide whether to
                // build the carousel.
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                // Changes to layout children and bound values are made on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!_localViewModal.IsAnnouncementReadyToLoadCarousel)
                        return;

                    // Clearing first leaves at most one carousel in the container; it is sized by
                    // the announcement count.
                    AnnouncementCarouselContainer.Children.Clear();
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));

                    // Not collapsed gives height 60, a down arrow and a start message of true;
                    // collapsed gives height 21, an up arrow and false.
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
            _localViewModal.Loaded = false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // The switch's BindingContext is the EmailNotificationMode row it was toggled in.
            var objEmailNotificationMode = (sender as Switch).BindingContext as EmailNotificationMode;

            if (objEmailNotificationMode.NotificationId == 3)
            {
                // Turning the switch off hides the days input and empties Days, so no old value
                // stays behind. Turning it on only shows the input again.
                if (e.Value == false)
                {
                    _localViewModal.EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().IsInputVisible = false;
                    _localViewModal.EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().Days = string.Empty;
                }
                else
                {
                    _localViewModal.EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().IsInputVisible = true;
                }
            }

            // Id 7 follows the same show, hide and clear rule as id 3.
            if (objEmailNotificationMode.NotificationId == 7)
            {
                if (e.Value == false)
                {
                    _localViewModal.EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().IsInputVisible = false;
                    _localViewModal.EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().Days = string.Empty;
                }
                else
                {
                    _localViewModal.EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().IsInputVisible = true;
                }
            }
        }

        private void listviewGeneral_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void PreferenceSwitch_Toggled(object sender, ToggledEventArgs e)
        {
        }
        private void MyAccountNavigation_Tapped(object sender, EventArgs e)
        {
            // The account page is pushed without a navigation bar and without animation.
            var MyAccountsPage = new Settings.MyAccountPage();
            NavigationPage.SetHasNavigationBar(MyAccountsPage, false);
            Navigation.PushAsync(MyAccountsPage, false);
        }      
    }
}
