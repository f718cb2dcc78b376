/*
 * Code-behind for a settings page: it binds a page model it creates itself, tracks a page view on
 * every appearance, and refreshes the announcement carousel when the page appears. The model's
 * Loaded flag gates the refresh. OnAppearing acts only while Loaded is true and then clears it.
 * OnDisappearing drops the subscriptions and sets Loaded again, so each subscribe in OnAppearing
 * is matched by an unsubscribe.
 */
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlFilePath("Pages\\Settings\\ChangeUserNamePage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUserNamePage : ContentPage
    {
        private ChangeUserNamePageModel vm;
        public ChangeUserNamePage()
        {
            InitializeComponent();
            vm = new ChangeUserNamePageModel();
            BindingContext = vm;
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Change Username");
            };

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!vm.Loaded)
            {
                return;
            }
            vm.SubscribeMailboxNotification();
            vm.SubscribeAnnouncementPopupMessage();
            // Announcements load off the UI thread, and the carousel and model properties are then
            // changed inside BeginInvokeOnMainThread, because controls must be touched on the main
            // thread.
            Task.Run(async () =>
            {
                vm.IsAnnouncementReadyToLoadCarousel = await vm.LoadAnnouncements();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (vm.IsAnnouncementReadyToLoadCarousel == true)
                    {
                        // Clearing first keeps repeated appearances from stacking several
                        // carousels in the container.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(vm.AnnouncementDetails.Count));

                        // The session's collapsed state picks the layout: height 60 with the
                        // carousel started, or height 21 with it stopped.
                        if (vm.ObjSessionModel.IsAnnouncementCollabsed == false)
                        {
                            vm.AnnouncementIsExpanded = true;
                            vm.AnnouncementLayoutHeight = 60;
                            vm.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            vm.AnnouncementIsExpanded = false;
                            vm.AnnouncementLayoutHeight = 21;
                            vm.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });
            // This runs at once, before the background load finishes.
            vm.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.UnsubscribeMailboxNotification();
            vm.UnsubscribeAnnouncementPopupMessage();
            // Re-arms the refresh for the next OnAppearing.
            vm.Loaded = true;
        }
    }
}
