/*
 * Tab page that creates its page model with the page's navigation, binds to it and reports each
 * appearance as "Health". Each time it appears it subscribes the model to mailbox and
 * announcement-popup messages, and it unsubscribes them when it disappears. While the model's
 * Loaded flag is set, it loads the MP3 menu, mail notifications and announcements in the
 * background. It then rebuilds the announcement carousel on the main thread. Hardware back presses
 * are swallowed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthPage : ContentPage
    {
        internal readonly HealthPageModel _localViewModal;

        public HealthPage()
        {
            InitializeComponent();

            // The model gets this page's Navigation so it can navigate from the page's stack.
            this._localViewModal = new HealthPageModel(Navigation);
            BindingContext = this._localViewModal;

            this.Appearing += (s, e) =>
            {
                Services.GASConnect.TrackAppPage("Health");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this._localViewModal.SubscribeMailboxNotification();
            this._localViewModal.SubscribeAnnouncementPopupMessage();
            if (this._localViewModal.Loaded)
            {
                // Loading runs off the UI thread. Any change to visual children must be marshalled
                // back through BeginInvokeOnMainThread.
                Task.Run(async () =>
                {
                    await this._localViewModal.ShowMP3Menu();
                    await this._localViewModal.LoadMailNotification();
                    this._localViewModal.IsAnnouncementReadyToLoadCarousel = await this._localViewModal.LoadAnnouncements();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (this._localViewModal.IsAnnouncementReadyToLoadCarousel)
                        {

                            var announcementCarousel = this._localViewModal.AnnouncementDetails;
                            // Clearing first keeps a repeated load from stacking a second carousel
                            // in the container.
                            this.AnnouncementCarouselContainer.Children.Clear();
                            this.AnnouncementCarouselContainer.Children.Add(new Controls.AnnouncementCarouselView(this._localViewModal.AnnouncementDetails.Count));

                            // The session flag picks the state. Collapsed means height 21, an up
                            // arrow and false sent on isStartAnnouncementCarousel. Expanded means
                            // height 60, a down arrow and true.
                            if (this._localViewModal.ObjSessionModel.IsAnnouncementCollabsed == true)
                            {
                                // If session state is collbased

                                this._localViewModal.AnnouncementIsExpanded = false;
                                this._localViewModal.AnnouncementLayoutHeight = 21;
                                this._localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                                MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                            }
                            else
                            {
                                // If session state is expanded
                                this._localViewModal.AnnouncementIsExpanded = true;
                                this._localViewModal.AnnouncementLayoutHeight = 60;
                                this._localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                                MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                            }

                        }
                    });
                });
                // This is cleared as soon as the task is started, not after it finishes, so later
                // appearances skip the load.
                this._localViewModal.Loaded = false;

            }
        }
        

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listBox = (ListView)sender;
            // Resetting the selection lets the same row raise ItemSelected again on the next tap.
            listBox.SelectedItem = null;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }



        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // These pair with the subscriptions in OnAppearing, so they are active only while the
            // page is shown.
            this._localViewModal.UnsubscribeMailboxNotification();
            this._localViewModal.UnsubscribeAnnouncementPopupMessage();
        }
    }
}
