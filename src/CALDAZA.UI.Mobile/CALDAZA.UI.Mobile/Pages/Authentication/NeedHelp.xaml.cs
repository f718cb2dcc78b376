/*
 * Code-behind for a help page that shows a searchable list of questions with expandable answers
 * and, in one mode, an announcement carousel. The constructor's visibility flag is passed to the
 * page model and decides three things: whether mailbox notifications are subscribed, whether
 * announcements load, and where back navigation goes. On appearing, the page subscribes to
 * announcement popups, and the first load runs in the background and updates the carousel on the
 * main thread. Tap handling remembers the last tapped row so that opening a different answer
 * collapses the previous one.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Authentication;
using CALDAZA.UI.Mobile.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Pages.Tabs;
using System.Diagnostics;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    public partial class NeedHelp : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used as the BindingContext, so all bindings and
        /// loading go through this instance.
        /// </summary>
        private NeedHelpPageModel LocalViewModal { get; }

        /// <summary>
        /// The last tapped row's cell and grid. They are read before being overwritten on the next
        /// tap, so that row can be collapsed and resized.
        /// </summary>
        private ViewCell PreviousViewCell { get; set; }
        private Grid PreviousparentGrid { get; set; }
        private Label PlblQuestion { get; set; }
        private Label PlblAnswer { get; set; }
        private Image PimgExpand { get; set; }

        /// <summary>
        /// Created on the first back press that targets it and reused afterwards.
        /// </summary>
        private MorePage MorePage { get; set; }

        public NeedHelp(bool visibility)
        {
            InitializeComponent();
            this.Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Need Help");
            };

            LocalViewModal = new NeedHelpPageModel(visibility);
            // The mailbox subscription made here is undone in OnDisappearing, which unsubscribes
            // regardless of the flag.
            if (visibility)
            {
                LocalViewModal.SubscribeMailboxNotification();
            }

            BindingContext = LocalViewModal;
        }

        private void NeedHelpSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, including when the text is cleared.
            LocalViewModal.OnNeedHelpSearch();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance and is balanced by the unsubscribe in OnDisappearing.
            LocalViewModal.SubscribeAnnouncementPopupMessage();
            // Help and announcements load only while Loaded is true.
            if (!LocalViewModal.Loaded)
            {
                return;
            }

            // This task is not awaited, so Loaded becomes false before GetHelp finishes, and later
            // appearances skip the reload.
            Task.Run(async () =>
            {
                await LocalViewModal.GetHelp();
                //Announcement
                if (!LocalViewModal.HelpVisibility)
                {
                    LocalViewModal.IsAnnouncementReadyToLoadCarousel = await LocalViewModal.LoadAnnouncements();
                    // Carousel and layout changes must happen on the UI thread because this code
                    // runs inside Task.Run.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!LocalViewModal.IsAnnouncementReadyToLoadCarousel)
                        {
                            return;
                        }
                        Debug.WriteLine("Announcements Loaded");
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(LocalViewModal.AnnouncementDetails.Count));
                        // The session's collapsed flag picks the initial state. Expanded means
                        // height 60, a down arrow and the carousel started. Collapsed means height
                        // 21, an up arrow and the carousel told not to start.
                        if (!LocalViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            LocalViewModal.AnnouncementIsExpanded = true;
                            LocalViewModal.AnnouncementLayoutHeight = 60;
                            LocalViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            LocalViewModal.AnnouncementIsExpanded = false;
                            LocalViewModal.AnnouncementLayoutHeight = 21;
                            LocalViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    });
                }
            });

            LocalViewModal.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LocalViewModal.UnsubscribeMailboxNotification();
            LocalViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        private void OnParentStackLayoutTapped(object sender, EventArgs args)
        {
            // An empty previous answer means no row was tapped before. An answer whose text is
            // empty also falls into this case.
            string _previousAnswer = string.Empty;
            if (PreviousViewCell != null && PreviousparentGrid != null)
            {
                PlblQuestion = PreviousparentGrid.FindByName<Label>("lblQuestion");
                PlblAnswer = PreviousparentGrid.FindByName<Label>("lblAnswer");
                PimgExpand = PreviousparentGrid.FindByName<Image>("imgExpand");
                _previousAnswer = PlblAnswer.Text;
            }

            var parentGrid = sender as Grid;
            var viewCell = parentGrid?.Parent as ViewCell;
            PreviousViewCell = viewCell;
            PreviousparentGrid = parentGrid;

            var lblQuestion = parentGrid.FindByName<Label>("lblQuestion");
            var lblAnswer = parentGrid.FindByName<Label>("lblAnswer");
            var imgExpand = parentGrid.FindByName<Image>("imgExpand");

            // Example: tap row A first, which shows A. Tap A again, which toggles A through the
            // second branch. Tap B, which opens B and hides A through the third branch.
            if (string.IsNullOrEmpty(_previousAnswer))
            {
                lblAnswer.IsVisible = true;
                // The answer was just made visible, so this always picks the highlight colour and
                // the minus icon.
                lblQuestion.TextColor = lblAnswer.IsVisible ? Color.FromHex("326295") : Color.FromHex("000000");
                imgExpand.Source = lblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;
            }
            else if (_previousAnswer.Equals(lblAnswer.Text))
            {
                // Rows are matched by answer text, so two rows with identical answers count as the
                // same row.
                lblAnswer.IsVisible = !lblAnswer.IsVisible;
                lblQuestion.TextColor = lblAnswer.IsVisible ? Color.FromHex("326295") : Color.FromHex("000000");
                imgExpand.Source = lblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;
            }
            else
            {
                lblAnswer.IsVisible = !lblAnswer.IsVisible;
                lblQuestion.TextColor = lblAnswer.IsVisible ? Color.FromHex("326295") : Color.FromHex("000000");
                imgExpand.Source = lblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;

                // Collapses the previously tapped row. This is why the previous labels were
                // captured before PreviousparentGrid was replaced.
                PlblQuestion.TextColor = Color.FromHex("000000");
                PlblAnswer.IsVisible = false;
                PimgExpand.Source = PlblAnswer.IsVisible ? ImageConstants.FAQMinusIcon : ImageConstants.FAQPlusIcon;

                // The row height changes with the answer's visibility, so the grid and cell must
                // re-measure.
                PreviousparentGrid?.ForceLayout();
                PreviousViewCell?.ForceUpdateSize();
            }

            parentGrid?.ForceLayout();
            viewCell?.ForceUpdateSize();
        }

        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            //to remove highlight from selected list 
            ((ListView)sender).SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            OnCustomBackPressed();
            // Returning true consumes the hardware back button, so only OnCustomBackPressed
            // decides navigation.
            return true;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OnCustomBackPressed();
        }

        private void OnCustomBackPressed()
        {
            // In help mode, back always returns to a fresh Login page.
            if (LocalViewModal.HelpVisibility)
            {
                Application.Current.MainPage = new Login(null);
            }
            else
            {
                if (Application.Current.Properties.ContainsKey("SelectedMenu"))
                {
                    var menuTile = Convert.ToString(Application.Current.Properties["SelectedMenu"]);
                    // Navigation happens only when the stored menu is "More". Any other value, or
                    // no stored value, leaves the page in place.
                    if (menuTile == "More")
                    {
                        if (MorePage == null)
                        {
                            MorePage = new MorePage();
                        }
                        NavigationPage.SetHasNavigationBar(MorePage, false);
                        Application.Current.MainPage = new NavigationPage(MorePage);
                    }
                }
            }
        }
    }
}
