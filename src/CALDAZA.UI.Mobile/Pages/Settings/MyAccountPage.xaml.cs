/*
 * Runs the account settings page. The constructor builds the page model around this page's
 * navigation stack, binds it, and reports a page view on each appearance. OnAppearing subscribes
 * the model's listeners. While the model's Loaded flag is set, it also prepares the menus and
 * starts a background load of mail and announcements, and that result configures the announcement
 * carousel on the UI thread. OnDisappearing removes the subscriptions so they don't pile up across
 * appearances.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;


namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccountPage : BaseContentPage
    {
        MyAccountPageModel MyAccountModel { get; }

        public MyAccountPage()
        {
            InitializeComponent();
            MyAccountModel = new MyAccountPageModel(Navigation);
            BindingContext = MyAccountModel;
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("My Account");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MyAccountModel.SubscribeMailboxNotification();
            MyAccountModel.SubscribeAnnouncementPopupMessage();
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
            {
                MyAccountModel.SubscribeMessageCenter();
            }
            // Loaded is cleared at the end of this method, so later appearances skip the reload
            // until the flag is set true again.
            if (!MyAccountModel.Loaded)
                return;

            MyAccountModel.ShowReferralMenu();
            MyAccountModel.ShowMFALink();

            // This work runs off the UI thread and is not awaited. Mail loads before
            // announcements, and Loaded is cleared before either finishes.
            Task.Run(async () => {
                await MyAccountModel.LoadMailNotification();
                MyAccountModel.IsAnnouncementReadyToLoadCarousel = await MyAccountModel.LoadAnnouncements();
                // The carousel and bound properties are touched here, so this part is sent back to
                // the main thread.
                Device.BeginInvokeOnMainThread(() => {

                    if (!MyAccountModel.IsAnnouncementReadyToLoadCarousel) return;

                    AnnouncementCarouselContainer.Children.Clear();
                    // Clearing first keeps repeated loads from stacking carousels. The new one is
                    // sized by the announcement count.
                    AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(MyAccountModel.AnnouncementDetails.Count));

                    // The expanded state uses height 60 and a down arrow and sends true to the
                    // carousel. The collapsed state uses height 21 and an up arrow and sends
                    // false.
                    if (!MyAccountModel.ObjSessionModel.IsAnnouncementCollabsed)
                    {
                        MyAccountModel.AnnouncementIsExpanded = true;
                        MyAccountModel.AnnouncementLayoutHeight = 60;
                        MyAccountModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                        MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                    }
                    else
                    {
                        MyAccountModel.AnnouncementIsExpanded = false;
                        MyAccountModel.AnnouncementLayoutHeight = 21;
                        MyAccountModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                        MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                    }
                    
                });
            });

            MyAccountModel.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MyAccountModel.UnsubscribeMailboxNotification();
            MyAccountModel.UnsubscribeAnnouncementPopupMessage();
            MessagingCenter.Unsubscribe<string>("AlertAddressForm", "AlertAddressFormNoApp");
            MessagingCenter.Unsubscribe<string>("AlertAddressForm", "AlertAddressFormError");
        }

        /// <summary>
        /// Resetting the selection stops the row from staying highlighted and lets the same row be
        /// chosen again.
        /// </summary>
        void ListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void NotificationSettings_Tapped(object sender, EventArgs e)
        {
            var page = new EmailNotificationAlert();
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }

        void MFA_Link_Tapped(object sender, EventArgs e)
        {
            var page = new MultiFactorAuthenticationPage();
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushAsync(page);
        }
    }
}
