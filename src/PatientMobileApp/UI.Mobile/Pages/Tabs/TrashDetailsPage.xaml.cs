/*
 * Shows one trashed mail message on a details page. The constructor fills the date, subject,
 * importance marker and HTML body from the passed message, and binds the page to a new
 * MailboxDetailPageModel. On appearing, the page subscribes to the model's notifications; while
 * the model's Loaded flag is set, it loads announcements on a background task and then builds the
 * carousel on the main thread. Links tapped in the body are matched against the list page model's
 * site links, which either route to an app page or open outside the app. The back button rebuilds
 * the trash list page below this one before popping.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrashDetailsPage : ContentPage
    {
        public CALDAZAMailMessage mailMessage;
        bool isNavigated = false;
        MailboxPageModel _localViewModel = null;
        readonly MailboxDetailPageModel detailPageModel;

        public TrashDetailsPage(CALDAZAMailMessage _mailMessage,MailboxPageModel localViewModel)
        {
            InitializeComponent();
            detailPageModel = new MailboxDetailPageModel(Navigation);
            // On Android, link interception is armed at once. Elsewhere it waits for the body's
            // first Navigated event, so WebView_Navigating does not cancel the initial HTML load.
            if (Device.RuntimePlatform == Device.Android)
            {
                isNavigated = true;
            }
            mailMessage = _mailMessage;
            lblMailDate.Text = string.Format("{0:dd-MMM-yyyy h:mm tt}", _mailMessage.MailDate);
            lblMailSubject.Text = _mailMessage.MailSubject.ToString();
            isHighImportance.IsVisible = _mailMessage.IsHighImportance;
            htmlMailBody.Html = _mailMessage.MailBody;
            _localViewModel = localViewModel;
            Appearing += (sender, e) => {
                Services.GASConnect.TrackAppPage("Mailbox");
            };
            BindingContext = detailPageModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            detailPageModel.SubscribeMailNotification();
            detailPageModel.SubscribeAnnouncementPopupMessage();
            if (!detailPageModel.Loaded) return;

            Task.Run(async () =>
            {
                detailPageModel.IsAnnouncementReadyToLoadCarousel = await detailPageModel.LoadAnnouncements();// Load the announcements to use

                /*
                 * Intialize all controls and activities to display the Announcement carousal well
                 */
                Device.BeginInvokeOnMainThread(() =>
                {
                    // To make sure the carousal is ready
                    if (!detailPageModel.IsAnnouncementReadyToLoadCarousel) return;

                    if (detailPageModel.AnnouncementDetails != null)
                    {
                        // Clearing the container first keeps a single carousel in it when this
                        // block runs again.
                        AnnouncementCarouselContainer.Children.Clear();
                        var carouselView = new AnnouncementCarouselView(detailPageModel.AnnouncementDetails.Count);
                        AnnouncementCarouselContainer.Children.Add(carouselView);

                        // The expanded state uses height 60 and a down arrow, and the collapsed
                        // state uses height 21 and an up arrow. The boolean sent tells subscribers
                        // whether the carousel should start.
                        if (!detailPageModel.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            detailPageModel.AnnouncementIsExpanded = true;
                            detailPageModel.AnnouncementLayoutHeight = 60;
                            detailPageModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            detailPageModel.AnnouncementIsExpanded = false;
                            detailPageModel.AnnouncementLayoutHeight = 21;
                            detailPageModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });
            detailPageModel.Loaded = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            detailPageModel.UnsubscribeMailboxNotification();
            detailPageModel.UnsubscribeAnnouncementPopupMessage();
        }
        async void BackButton_Tapped(object sender, EventArgs e)
        {
            _localViewModel.FromDetailsPage = true;
            // Drops the string/bool subscriptions to the carousel message before the page leaves
            // the stack.
            MessagingCenter.Unsubscribe<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel");
            // This needs at least two pages below the top. For example, the stack [A, List,
            // Details] becomes [A, NewList, List, Details] after the insert. Count - 2 then points
            // at the old List, which is removed, and PopAsync reveals NewList.
            Navigation.InsertPageBefore(new TrashMailboxPage(_localViewModel), Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            await Navigation.PopAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so BackButton_Tapped is the only
            // way out of this page.
            return true;
        }

        public void WebView_Navigating(object sender, WebNavigatingEventArgs args)
        {
            // While interception is not armed, navigation goes ahead untouched.
            if (isNavigated)
            {
                Uri myUri = new Uri(args.Url);
                // Only the URL path is compared with LinkURL, not the host or the query.
                // SingleOrDefault throws if two site links share that path.
                string myScheme = myUri.AbsolutePath;
                var objSiteLink = _localViewModel.SiteLinks.Where(p => p.LinkURL == myScheme).SingleOrDefault();
                if (objSiteLink != null)
                {
                    if (!String.IsNullOrEmpty(objSiteLink.MobileAppPageName))
                    {
                        if (objSiteLink.MobileAppPageName == "Referrals")
                        {
                            string query = new Uri(args.Url).Query;
                            if (!string.IsNullOrEmpty(query))
                            {
                                // The referral value is the text between the first and second '='
                                // in the query. For example, "?id=42" gives "42".
                                var referralsPage = new ReferralsPage(query.Split('=')[1].ToString());
                                NavigationPage.SetHasNavigationBar(referralsPage, false);
                                // Replacing MainPage discards this whole navigation stack.
                                Application.Current.MainPage = new NavigationPage(referralsPage);
                            }
                            else
                                _localViewModel.OnMenuTap(objSiteLink.MobileAppPageName);
                        }
                        else if (objSiteLink.MobileAppPageName == "Claims")
                        {
                            ClaimsPage claimsPage = new ClaimsPage();
                            NavigationPage.SetHasNavigationBar(claimsPage, false);
                            Application.Current.MainPage = new NavigationPage(claimsPage);
                            Application.Current.Properties["SelectedMenu"] = "Health";
                        }
                        else
                        {
                            _localViewModel.OnMenuTap(objSiteLink.MobileAppPageName);
                        }
                    }
                    else
                    {
                        // A site link with no app page name opens in the external browser.
                        Device.OpenUri(new Uri(args.Url));
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(args.Url));
                }
                // Every armed navigation is cancelled, so the body's web view never leaves the
                // mail content itself.
                args.Cancel = true;
            }
        }
        private void viewMailBody_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Arms link interception once the first body load has completed.
            isNavigated = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // If the orientation is neither portrait nor landscape, the width request is left
            // unchanged.
            bool isPortrait = DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Portrait;
            bool isLandscape = DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape;
            if (isPortrait)
            {
                viewMailBody.WidthRequest = 420;
            }
            else if (isLandscape)
            {
                viewMailBody.WidthRequest = 820;
            }
        }
    }
}
