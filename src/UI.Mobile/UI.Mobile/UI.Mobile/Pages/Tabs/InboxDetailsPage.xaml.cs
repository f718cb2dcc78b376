/*
 * Shows one mail message and sends taps on links in its body to the right place. The constructor
 * fills the date, subject, importance flag and HTML body from the message, and binds the page to a
 * detail page model. Each time the page appears it subscribes to the model's notifications, and it
 * unsubscribes when the page disappears. While the model's Loaded flag is set, it also loads
 * announcements in the background and rebuilds the carousel on the main thread. Link taps are
 * matched against the mailbox model's site links and open in-app pages or the external browser.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxDetailsPage : ContentPage
    {
        public CALDAZAMailMessage mailMessage;
        /// <summary>
        /// Until this is true, WebView_Navigating lets every navigation through. Android sets it at
        /// construction; other platforms set it only after the body's first Navigated event.
        /// </summary>
        private bool isNavigated = false;
        private MailboxPageModel _localViewModel;

       
        private readonly MailboxDetailPageModel detailPageModel;
        public InboxDetailsPage(CALDAZAMailMessage _mailMessage, MailboxPageModel localViewModel)
        {
            InitializeComponent();
            detailPageModel = new MailboxDetailPageModel(Navigation);
            if (Device.RuntimePlatform == Device.Android)
            {
                isNavigated = true;
            }
            this.mailMessage = _mailMessage;
            // Gives a two-digit day, abbreviated month and four-digit year, then 12-hour time with
            // an AM/PM designator.
            lblMailDate.Text = string.Format("{0:dd-MMM-yyyy h:mm tt}", _mailMessage.MailDate);
            lblMailSubject.Text = _mailMessage.MailSubject.ToString();
            isHighImportance.IsVisible = _mailMessage.IsHighImportance;
            htmlMailBody.Html = _mailMessage.MailBody;
            _localViewModel = localViewModel;

            // Runs on every Appearing event, separately from the OnAppearing override below.
            this.Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Mailbox");
            };                      

            BindingContext = detailPageModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
         
            detailPageModel.SubscribeMailNotification();
            detailPageModel.SubscribeAnnouncementPopupMessage();
            // Announcements load only while the model reports Loaded, so later appearances skip
            // the reload until the model sets it again.
            if (!detailPageModel.Loaded)
                return;

            

            // The load runs off the UI thread, and every control change is sent back through
            // BeginInvokeOnMainThread. Loaded is reset below straight away, without waiting for
            // this task to finish.
            Task.Run(async () =>
            {
                detailPageModel.IsAnnouncementReadyToLoadCarousel = await detailPageModel.LoadAnnouncements();

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (detailPageModel.IsAnnouncementReadyToLoadCarousel)
                    {
                        var AnnouncementMessageContent = detailPageModel.AnnouncementDetails;

                        // Clears any earlier carousel so repeated loads never stack views; the new
                        // view is sized by the announcement count.
                        AnnouncementCarouselContainer.Children.Clear();

                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(detailPageModel.AnnouncementDetails.Count));

                        // The session's collapsed flag picks a height of 60 with a down arrow and
                        // starts the carousel, or a height of 21 with an up arrow and stops it.
                        if (!detailPageModel.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            this.detailPageModel.AnnouncementIsExpanded = true;
                            this.detailPageModel.AnnouncementLayoutHeight = 60;
                            this.detailPageModel.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                          MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            this.detailPageModel.AnnouncementIsExpanded = false;
                            this.detailPageModel.AnnouncementLayoutHeight = 21;
                            this.detailPageModel.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                           MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }

                        //End Carousel function 
                    }
                });

            });

            detailPageModel.Loaded = false;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();           
            // Matches the two subscriptions made in OnAppearing, so each show and hide pair stays
            // balanced.
            detailPageModel.UnsubscribeMailboxNotification();
            detailPageModel.UnsubscribeAnnouncementPopupMessage();

        }

        private async void BackButton_Tapped(object sender, EventArgs e)
        {
            // Requires at least two pages on the stack. For [Home, Mailbox, Details], Count is 3,
            // so index 1 is Mailbox and a new MailboxPage goes in before it. The old Mailbox, now
            // at index 2, is then removed, and the pop leaves [Home, NewMailbox].
            _localViewModel.FromDetailsPage = true;

            MessagingCenter.Unsubscribe<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel");

            Navigation.InsertPageBefore(new MailboxPage(_localViewModel), Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {           
            // Swallows the hardware back button, so the page can only be left through
            // BackButton_Tapped.
            return true;
        }

        public void WebView_Navigating(object sender, WebNavigatingEventArgs args)
        {
            if (isNavigated)
            {
                var uri = new Uri(args.Url);
                var absolutePath = uri.AbsolutePath;
                // Matches on the URL path only, ignoring host and query. SingleOrDefault throws if
                // two site links share the same path.
                var objPath = _localViewModel.SiteLinks.Where(p => p.LinkURL == absolutePath).SingleOrDefault();
                if (objPath != null)
                {
                    if (!string.IsNullOrEmpty(objPath.MobileAppPageName))
                    {
                        if (objPath.MobileAppPageName == "Referrals")
                        {
                            var query = new Uri(args.Url).Query;
                            if (!string.IsNullOrEmpty(query))
                            {
                                // Takes the text after the first '=' as the claim id; for
                                // "?id=42", claimId[1] is "42".
                                var claimId = query.Split('=');

                                ReferralsPage _pageReferral = new ReferralsPage(claimId[1]);
                                NavigationPage.SetHasNavigationBar(_pageReferral, false);
                                // Replaces the whole main page rather than pushing, and marks
                                // "Health" as the selected menu.
                                Application.Current.MainPage = new NavigationPage(_pageReferral);
                                Application.Current.Properties["SelectedMenu"] = "Health";
                            }
                            else
                            {
                                _localViewModel.OnMenuTap(objPath.MobileAppPageName);
                            }
                        }
                        else if (objPath.MobileAppPageName == "Claims")
                        {
                            ClaimsPage _pageClaims = new ClaimsPage();
                            NavigationPage.SetHasNavigationBar(_pageClaims, false);
                            Application.Current.MainPage = new NavigationPage(_pageClaims);
                            Application.Current.Properties["SelectedMenu"] = "Health";
                        }
                        else
                        {
                            _localViewModel.OnMenuTap(objPath.MobileAppPageName);                           
                        }
                        
                    }
                    else
                    {
                        // Known links with no mobile page name still open in the external browser.
                        Device.OpenUri(new Uri(args.Url));
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(args.Url));
                }
                // Every intercepted navigation is cancelled, so the web view stays on the message
                // body.
                args.Cancel = true;
            }
        }

        private void viewMailBody_Navigated(object sender, WebNavigatedEventArgs e)
        {
            isNavigated = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Reads the device display's orientation rather than the width and height passed in.
            // Landscape gives 820, portrait gives 420, and any other orientation leaves the width
            // unchanged.
            bool iPadLandscape = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
            bool iPadPortrait = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
            
            if (iPadLandscape)
            {
                viewMailBody.WidthRequest = 820;
            }
            else if (iPadPortrait)
            {
                viewMailBody.WidthRequest = 420;
            }
        }
    }
}
