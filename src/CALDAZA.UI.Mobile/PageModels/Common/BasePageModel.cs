using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Helpers;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Pages.Common;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Pages.Settings;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Common
{
    /// <summary>
    /// Base of every page model: busy and title state, the signed-in session, alerts, the menu router,
    /// the announcement carousel, the dynamic notification pop-up and the mailbox badge.
    /// </summary>
    public class BasePageModel : INotifyPropertyChanged
    {
        public const string API_PAYPALPAYMENTSETTINGS = "/Payment/PaypalPaymentSettings";
        private const string API_ANNOUNCEMENTS = "/Announcement/Announcements";
        private const string API_DYNAMICNOTIFICATIONS = "/Announcement/DynamicNotifications?area=";
        private const string API_ACKNOWLEDGENOTIFICATION = "/Announcement/AcknowledgeNotification/";
        private const string API_DISABLENOTIFICATION = "/Announcement/DisableNotification/";
        private const string API_UNREADMAILCOUNT = "/Mailbox/UnreadCount";
        private const string API_CONTENTLIBRARYDOCUMENT = "/ContentLibrary/Document/";
        private const string MAIL_NOTIFICATION_SENDER = "MailNotification";
        private const string MAIL_NOTIFICATION_MESSAGE = "UnreadMailCount";
        private static readonly TimeSpan MailNotificationInterval = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan AnnouncementInterval = TimeSpan.FromSeconds(10);
        private static int _lastUnreadMailCount = -1;
        private static int _mailNotificationJob;

        private bool _isBusy;
        private string _pageTitle;
        private string _navigationPageTitle;
        private SessionModel _objSessionModel;
        private bool _isParticipant;
        private bool _isDependent;
        private bool _isBeneficiary;
        private bool _showHomeButton = true;
        private ImageSource _homeIcon;
        private object _selectedMenu;
        private bool _isNotificationVisible;
        private bool _isEnablePaypalOption;
        private List<AnnouncementModel> _announcementDetails;
        private int _announcementIndex;
        private bool _isAnnouncementReadyToLoadCarousel;
        private bool _announcementIsExpanded;
        private double _announcementLayoutHeight;
        private ImageSource _announcementStateIcon;
        private string _announcementMessageContent;
        private bool _isShowAnnouncementMessageContent;
        private int _announcementRotation;
        private List<AnnouncementModel> _dynamicNotifications = new List<AnnouncementModel>();
        private int _dynamicNotificationIndex;
        private bool _isShowDynamicNotificationMessage;
        private int _unreadMailCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public BasePageModel()
        {
            this.RefetchSessionModel();
        }

        public void OnPropertyChanged(string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Page state
        public INavigation Navigation { get; set; }

        public bool IsBusy { get => this._isBusy; set { this._isBusy = value; this.OnPropertyChanged("IsBusy"); } }

        /// <summary>
        /// Title of the alerts the page shows.
        /// </summary>
        public string PageTitle { get => this._pageTitle; set { this._pageTitle = value; this.OnPropertyChanged("PageTitle"); } }

        /// <summary>
        /// Title shown in the page header.
        /// </summary>
        public string NavigationPageTitle { get => this._navigationPageTitle; set { this._navigationPageTitle = value; this.OnPropertyChanged("NavigationPageTitle"); } }

        public string DateFormat => "MM/dd/yyyy";

        public bool ShowHomeButton { get => this._showHomeButton; set { this._showHomeButton = value; this.OnPropertyChanged("ShowHomeButton"); } }

        public ImageSource HomeIcon { get => this._homeIcon; set { this._homeIcon = value; this.OnPropertyChanged("HomeIcon"); } }

        public object SelectedMenu { get => this._selectedMenu; set { this._selectedMenu = value; this.OnPropertyChanged("SelectedMenu"); } }

        public bool IsNotificationVisible { get => this._isNotificationVisible; set { this._isNotificationVisible = value; this.OnPropertyChanged("IsNotificationVisible"); } }

        public bool IsEnablePaypalOption { get => this._isEnablePaypalOption; set { this._isEnablePaypalOption = value; this.OnPropertyChanged("IsEnablePaypalOption"); } }

        /// <summary>
        /// The Premiums page the payment pages return to.
        /// </summary>
        protected PremiumPage _premiumPage;

        /// <summary>
        /// Names the area of the app the page belongs to: the header shows it when the page has no title of its own.
        /// </summary>
        public void SetTabIcons(string tabName)
        {
            if (string.IsNullOrEmpty(this.NavigationPageTitle))
            {
                this.NavigationPageTitle = tabName;
            }
            if (string.IsNullOrEmpty(this.PageTitle))
            {
                this.PageTitle = tabName;
            }
        }
        #endregion

        #region Session
        public SessionModel ObjSessionModel { get => this._objSessionModel; set { this._objSessionModel = value; this.OnPropertyChanged("ObjSessionModel"); } }

        public bool IsParticipant { get => this._isParticipant; set { this._isParticipant = value; this.OnPropertyChanged("IsParticipant"); } }

        public bool IsDependent { get => this._isDependent; set { this._isDependent = value; this.OnPropertyChanged("IsDependent"); } }

        public bool IsBeneficiary { get => this._isBeneficiary; set { this._isBeneficiary = value; this.OnPropertyChanged("IsBeneficiary"); } }

        /// <summary>
        /// Reads the signed-in member's session and person types again.
        /// </summary>
        public void RefetchSessionModel()
        {
            object session;
            this.ObjSessionModel = SessionManager.Instance.Properties.TryGetValue("SessionModel", out session) ? session as SessionModel : null;
            bool signedIn = this.ObjSessionModel != null;
            this.IsParticipant = signedIn && SessionManager.Instance.hasPersonType(PersonTypes.Participant.ToString());
            this.IsDependent = signedIn && SessionManager.Instance.hasPersonType(PersonTypes.Dependent.ToString());
            this.IsBeneficiary = signedIn && SessionManager.Instance.hasPersonType(PersonTypes.Beneficiary.ToString());
        }
        #endregion

        #region Alerts
        public AlertModel CreateAlertForMessage(string message)
        {
            return new AlertModel { Title = this.PageTitle, Message = message };
        }

        /// <summary>
        /// Asks the user to confirm; runs afterHideCallback on the first button, CancelHideCallback on the second.
        /// </summary>
        public async Task ConfirmMessage(string title, string message, string buttonText, string CancelbuttonText, Action afterHideCallback, Action CancelHideCallback = null)
        {
            bool isAccepted = await CurrentPage().DisplayAlert(title, message, buttonText, CancelbuttonText);
            if (isAccepted)
            {
                afterHideCallback?.Invoke();
            }
            else
            {
                CancelHideCallback?.Invoke();
            }
        }

        /// <summary>
        /// Shows a message with one button; runs afterHideCallback when the user closes it.
        /// </summary>
        public async Task ConfirmMessage(string title, string message, string buttonText, Action afterHideCallback)
        {
            await CurrentPage().DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }

        public void HandleNoInternet()
        {
            this.IsBusy = false;
            ErrorHandler.ShowNoInternet(this.PageTitle);
        }

        public void HandleServerUnavailable()
        {
            this.IsBusy = false;
            ErrorHandler.ShowServerUnavailable(this.PageTitle);
        }

        /// <summary>
        /// An administrator account may not use the member app.
        /// </summary>
        public void HandleAdminLogin()
        {
            this.IsBusy = false;
            AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_LOGIN, Message = StringResources.ALERT_ADMIN_LOGIN });
        }

        public void HandleUnsuccessfulLoginRequest(HttpResponseMessage response)
        {
            this.IsBusy = false;
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                ErrorHandler.HandleLoginBadRequest(response, StringResources.ALERT_TITLE_LOGIN);
            }
            else
            {
                ErrorHandler.HandleOtherUnsuccessfulRequest(StringResources.ALERT_TITLE_LOGIN);
            }
        }

        private static Page CurrentPage()
        {
            Page root = Application.Current.MainPage;
            return root.Navigation.ModalStack.LastOrDefault() ?? root.Navigation.NavigationStack.LastOrDefault() ?? root;
        }
        #endregion

        #region Menu
        /// <summary>
        /// Opens the page a menu entry, the header or a mailbox link names.
        /// </summary>
        public void OnMenuTap(object menu)
        {
            switch (Convert.ToString(menu))
            {
                case "Home":
                    this.ShowArea(new HomePage(), "Home");
                    break;
                case "Eligibility":
                    this.ShowArea(new EligibilityPage(), "Eligibility");
                    break;
                case "Claims":
                    this.ShowArea(new ClaimsPage(), "Claims");
                    break;
                case "Pension":
                    this.ShowArea(new PensionPage(), "Pension");
                    break;
                case "Work History":
                case "WorkHistory":
                    this.ShowArea(new WorkHistoryPage(), "Work History");
                    break;
                case "Health":
                    this.ShowArea(new HealthPage(), "Health");
                    break;
                case "Referrals":
                    this.ShowArea(new ReferralsPage(), "Health");
                    break;
                case "MP3 Network":
                case "MP3Network":
                    this.ShowArea(new MP3NetworkPage(), "Health");
                    break;
                case "Premiums":
                case "Premium":
                    this.ShowArea(new PremiumPage(), "Premiums");
                    break;
                case "Notifications":
                case "Notification":
                    this.ShowArea(new NotificationPage(), "Notification");
                    break;
                case "Mailbox":
                    this.ShowArea(new MailboxPage(), "Mailbox");
                    break;
                case "More":
                    this.ShowArea(new MorePage(), "More");
                    break;
                case "My Account":
                    this.PushPage(new MyAccountPage());
                    break;
                case "Communication Preferences":
                    this.PushPage(new EmailNotificationAlert());
                    break;
                case "Payment Activity":
                    this.PushPage(new TransactionPage());
                    break;
                case "Statement Summary":
                    this.PushPage(new StatementPage());
                    break;
                case "Payment Settings":
                    this.PushPage(new PaymentSettingPage());
                    break;
                case "Make One-Time Payment":
                    this.PushPage(new PaymentPage());
                    break;
                case "FAQ":
                    this.PushPage(new FaqPage());
                    break;
                case "Feedback":
                    this.PushPage(new FeedbackPage());
                    break;
                case "Contact Us":
                    this.PushPage(new ContactPage());
                    break;
                case "Disclaimer":
                    this.PushPage(new DisclaimerPage());
                    break;
                case "Forms":
                    this.PushPage(new FormsPage());
                    break;
                case "Logout":
                    SessionManager.Instance.Logout(false);
                    break;
            }
        }

        private void ShowArea(Page page, string selectedMenu)
        {
            NavigationPage.SetHasNavigationBar(page, false);
            Application.Current.MainPage = new NavigationPage(page);
            Application.Current.Properties["SelectedMenu"] = selectedMenu;
        }

        private void PushPage(Page page)
        {
            NavigationPage.SetHasNavigationBar(page, false);
            (this.Navigation ?? Application.Current.MainPage.Navigation).PushAsync(page, false);
        }
        #endregion

        #region Announcements
        public List<AnnouncementModel> AnnouncementDetails
        {
            get => this._announcementDetails;
            set
            {
                this._announcementDetails = value;
                this._announcementIndex = 0;
                this.OnPropertyChanged("AnnouncementDetails");
                this.OnPropertyChanged("CurrentAnnouncement");
            }
        }

        /// <summary>
        /// The announcement the carousel shows.
        /// </summary>
        public AnnouncementModel CurrentAnnouncement => this._announcementDetails != null && this._announcementDetails.Count > 0 ? this._announcementDetails[this._announcementIndex % this._announcementDetails.Count] : null;

        /// <summary>
        /// Position of the shown announcement, e.g. "2 of 3".
        /// </summary>
        public string AnnouncementPositionText => this._announcementDetails == null || this._announcementDetails.Count == 0 ? string.Empty : string.Format("{0} of {1}", (this._announcementIndex % this._announcementDetails.Count) + 1, this._announcementDetails.Count);

        public bool IsAnnouncementReadyToLoadCarousel { get => this._isAnnouncementReadyToLoadCarousel; set { this._isAnnouncementReadyToLoadCarousel = value; this.OnPropertyChanged("IsAnnouncementReadyToLoadCarousel"); } }

        public bool AnnouncementIsExpanded { get => this._announcementIsExpanded; set { this._announcementIsExpanded = value; this.OnPropertyChanged("AnnouncementIsExpanded"); } }

        public double AnnouncementLayoutHeight { get => this._announcementLayoutHeight; set { this._announcementLayoutHeight = value; this.OnPropertyChanged("AnnouncementLayoutHeight"); } }

        public ImageSource AnnouncementStateIcon { get => this._announcementStateIcon; set { this._announcementStateIcon = value; this.OnPropertyChanged("AnnouncementStateIcon"); } }

        /// <summary>
        /// HTML of the announcement shown in the pop-up.
        /// </summary>
        public string AnnouncementMessageContent { get => this._announcementMessageContent; set { this._announcementMessageContent = value; this.OnPropertyChanged("AnnouncementMessageContent"); } }

        public bool IsShowAnnouncementMessageContent { get => this._isShowAnnouncementMessageContent; set { this._isShowAnnouncementMessageContent = value; this.OnPropertyChanged("IsShowAnnouncementMessageContent"); } }

        /// <summary>
        /// Loads the announcements of every area; true when there is one to show.
        /// </summary>
        public Task<bool> LoadAnnouncements()
        {
            return this.LoadAnnouncementsFrom(API_ANNOUNCEMENTS);
        }

        /// <summary>
        /// Loads the announcements of one area of the app; true when there is one to show.
        /// </summary>
        public Task<bool> LoadAnnouncementsByArea(string area)
        {
            return this.LoadAnnouncementsFrom(API_ANNOUNCEMENTS + "?area=" + Uri.EscapeDataString(area));
        }

        private async Task<bool> LoadAnnouncementsFrom(string apiMethod)
        {
            if (this.ObjSessionModel == null)
            {
                return false;
            }
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(apiMethod, this.PageTitle);
            if (response == null)
            {
                return false;
            }
            this.AnnouncementDetails = JsonConvert.DeserializeObject<List<AnnouncementModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new List<AnnouncementModel>();
            return this.AnnouncementDetails.Count > 0;
        }

        /// <summary>
        /// Starts the announcement carousel's rotation when a page sends "StartAnnouncementCarousel" with true, stops it with false;
        /// a page shown again resumes the rotation of its expanded carousel.
        /// </summary>
        public void SubscribeAnnouncementPopupMessage()
        {
            MessagingCenter.Unsubscribe<string, bool>(this, "isStartAnnouncementCarousel");
            MessagingCenter.Subscribe<string, bool>(this, "isStartAnnouncementCarousel", (sender, start) => this.RotateAnnouncements(start));
            this.RotateAnnouncements(this.AnnouncementIsExpanded);
        }

        public void UnsubscribeAnnouncementPopupMessage()
        {
            MessagingCenter.Unsubscribe<string, bool>(this, "isStartAnnouncementCarousel");
            this.RotateAnnouncements(false);
            this.IsShowAnnouncementMessageContent = false;
        }

        private void RotateAnnouncements(bool start)
        {
            int rotation = ++this._announcementRotation;
            if (!start || this._announcementDetails == null || this._announcementDetails.Count < 2)
            {
                return;
            }
            Device.StartTimer(AnnouncementInterval, () =>
            {
                if (rotation != this._announcementRotation)
                {
                    return false;
                }
                this.ShowAnnouncementAt(this._announcementIndex + 1);
                return true;
            });
        }

        private void ShowAnnouncementAt(int index)
        {
            int count = this._announcementDetails?.Count ?? 0;
            if (count == 0)
            {
                return;
            }
            this._announcementIndex = ((index % count) + count) % count;
            this.OnPropertyChanged("CurrentAnnouncement");
            this.OnPropertyChanged("AnnouncementPositionText");
        }

        /// <summary>
        /// "Next" or "Previous" announcement in the carousel.
        /// </summary>
        public void OnAnnouncementNextPreviousCommand(object direction)
        {
            this.ShowAnnouncementAt(this._announcementIndex + (Convert.ToString(direction) == "Previous" ? -1 : 1));
            if (this.AnnouncementIsExpanded)
            {
                this.RotateAnnouncements(true);
            }
        }

        /// <summary>
        /// Expands or collapses the announcement bar; the choice is kept for the session.
        /// </summary>
        public void OnShowAnnouncementCommand(object sender)
        {
            this.AnnouncementIsExpanded = !this.AnnouncementIsExpanded;
            this.AnnouncementLayoutHeight = this.AnnouncementIsExpanded ? 60 : 21;
            this.AnnouncementStateIcon = this.AnnouncementIsExpanded ? ImageConstants.DownArrowWhite : ImageConstants.UpArrowWhite;
            if (this.ObjSessionModel != null)
            {
                this.ObjSessionModel.IsAnnouncementCollabsed = !this.AnnouncementIsExpanded;
            }
            this.RotateAnnouncements(this.AnnouncementIsExpanded);
        }

        /// <summary>
        /// Opens the pop-up with the shown announcement; "Cancel" closes it.
        /// </summary>
        public void OnAnnouncementMessageContentCommand(object action)
        {
            if (Convert.ToString(action) == "Cancel" || this.CurrentAnnouncement == null)
            {
                this.IsShowAnnouncementMessageContent = false;
                return;
            }
            this.AnnouncementMessageContent = this.CurrentAnnouncement.Message;
            this.IsShowAnnouncementMessageContent = true;
        }
        #endregion

        #region Dynamic notifications
        public bool IsShowDynamicNotificationMessage { get => this._isShowDynamicNotificationMessage; set { this._isShowDynamicNotificationMessage = value; this.OnPropertyChanged("IsShowDynamicNotificationMessage"); } }

        /// <summary>
        /// The notice the pop-up shows.
        /// </summary>
        public AnnouncementModel CurrentDynamicNotification => this._dynamicNotifications.Count > 0 ? this._dynamicNotifications[this._dynamicNotificationIndex] : null;

        /// <summary>
        /// Position of the shown notice, e.g. "Notice 1 of 2".
        /// </summary>
        public string DynamicNotificationPositionText => this._dynamicNotifications.Count == 0 ? string.Empty : string.Format("Notice {0} of {1}", this._dynamicNotificationIndex + 1, this._dynamicNotifications.Count);

        public bool IsDynamicNotificationPaging => this._dynamicNotifications.Count > 1;

        /// <summary>
        /// Loads the pop-up notices of an area that the member has not acknowledged or disabled; true when there is one to show.
        /// </summary>
        public async Task<bool> GetDynamicMessageNotificationByArea(string area)
        {
            if (this.ObjSessionModel == null)
            {
                return false;
            }
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_DYNAMICNOTIFICATIONS + Uri.EscapeDataString(area), this.PageTitle);
            if (response == null)
            {
                return false;
            }
            this._dynamicNotifications = JsonConvert.DeserializeObject<List<AnnouncementModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new List<AnnouncementModel>();
            this.ShowDynamicNotificationAt(0);
            return this._dynamicNotifications.Count > 0;
        }

        private void ShowDynamicNotificationAt(int index)
        {
            int count = this._dynamicNotifications.Count;
            this._dynamicNotificationIndex = count == 0 ? 0 : Math.Max(0, Math.Min(index, count - 1));
            this.OnPropertyChanged("CurrentDynamicNotification");
            this.OnPropertyChanged("DynamicNotificationPositionText");
            this.OnPropertyChanged("IsDynamicNotificationPaging");
            this.IsShowDynamicNotificationMessage = count > 0;
        }

        /// <summary>
        /// Closes the notice pop-up; the notices come back on the next visit.
        /// </summary>
        public void OnDynamicNotificationConfirmCommand(object sender)
        {
            this.IsShowDynamicNotificationMessage = false;
        }

        /// <summary>
        /// "Next" or "Previous" notice.
        /// </summary>
        public void OnDynamicNotificationPagingCommand(object direction)
        {
            this.ShowDynamicNotificationAt(this._dynamicNotificationIndex + (Convert.ToString(direction) == "Previous" ? -1 : 1));
        }

        /// <summary>
        /// The member acknowledges the shown notice: it is not shown to them again.
        /// </summary>
        public void OnDynamicNotifiationAcknowlegementCommand(object sender)
        {
            this.CloseDynamicNotification(API_ACKNOWLEDGENOTIFICATION);
        }

        /// <summary>
        /// "Do not show this message again" for the shown notice.
        /// </summary>
        public void OnDynamicNotifiationDisableCommand(object sender)
        {
            this.CloseDynamicNotification(API_DISABLENOTIFICATION);
        }

        private async void CloseDynamicNotification(string apiMethod)
        {
            AnnouncementModel notification = this.CurrentDynamicNotification;
            if (notification == null)
            {
                return;
            }
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientPostAsync(apiMethod + notification.Id, this.PageTitle);
            this.IsBusy = false;
            if (response != null)
            {
                this._dynamicNotifications.Remove(notification);
                this.ShowDynamicNotificationAt(this._dynamicNotificationIndex);
            }
        }
        #endregion

        #region Mailbox badge
        /// <summary>
        /// Unread messages in the member's mailbox, shown on the header's Mailbox link.
        /// </summary>
        public int UnreadMailCount { get => this._unreadMailCount; set { this._unreadMailCount = value; this.OnPropertyChanged("UnreadMailCount"); this.OnPropertyChanged("HasUnreadMail"); } }

        public bool HasUnreadMail => this._unreadMailCount > 0;

        /// <summary>
        /// Keeps the badge up to date while the page is shown, and starts the mail notification job of the session.
        /// </summary>
        public void SubscribeMailboxNotification()
        {
            if (_lastUnreadMailCount >= 0)
            {
                this.UnreadMailCount = _lastUnreadMailCount;
            }
            MessagingCenter.Unsubscribe<string, int>(this, MAIL_NOTIFICATION_MESSAGE);
            MessagingCenter.Subscribe<string, int>(this, MAIL_NOTIFICATION_MESSAGE, (sender, count) => this.UnreadMailCount = count);
            StartMailNotificationJob();
        }

        public void UnsubscribeMailboxNotification()
        {
            MessagingCenter.Unsubscribe<string, int>(this, MAIL_NOTIFICATION_MESSAGE);
        }

        /// <summary>
        /// Reads the unread mail count from the server and hands it to every shown page.
        /// </summary>
        public async Task LoadMailNotification()
        {
            int? count = await FetchUnreadMailCount(this.PageTitle);
            if (count.HasValue)
            {
                this.UnreadMailCount = count.Value;
                PublishUnreadMailCount(count.Value);
            }
        }

        private static async Task<int?> FetchUnreadMailCount(string caller)
        {
            object session;
            if (!SessionManager.Instance.Properties.TryGetValue("SessionModel", out session) || session == null)
            {
                return null;
            }
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_UNREADMAILCOUNT, caller);
            if (response == null)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<int>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
        }

        private static void PublishUnreadMailCount(int count)
        {
            _lastUnreadMailCount = count;
            MessagingCenter.Send(MAIL_NOTIFICATION_SENDER, MAIL_NOTIFICATION_MESSAGE, count);
        }

        /// <summary>
        /// Polls the unread mail count while the member is signed in and tells them when new mail arrives.
        /// </summary>
        private static void StartMailNotificationJob()
        {
            if (App.mailNotificationJobStarted)
            {
                return;
            }
            App.mailNotificationJobStarted = true;
            App.notificationTimer = true;
            _lastUnreadMailCount = -1;
            int job = ++_mailNotificationJob;
            Device.StartTimer(MailNotificationInterval, () =>
            {
                if (job != _mailNotificationJob)
                {
                    return false;
                }
                if (!App.notificationTimer || !SessionManager.Instance.Properties.ContainsKey("SessionModel"))
                {
                    App.mailNotificationJobStarted = false;
                    return false;
                }
                CheckNewMail();
                return true;
            });
            CheckNewMail();
        }

        private static async void CheckNewMail()
        {
            int previous = _lastUnreadMailCount;
            int? count = await FetchUnreadMailCount(StringResources.ALERT_TITLE_MAILMESSAGE);
            if (!count.HasValue)
            {
                return;
            }
            PublishUnreadMailCount(count.Value);
            if (previous >= 0 && count.Value > previous)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_MAILMESSAGE, Message = StringResources.ALERT_DESC_MAILMESSAGE });
            }
        }
        #endregion

        #region Documents
        /// <summary>
        /// Downloads a document of the fund's content library (e.g. the MP3 Network handbook) and opens it.
        /// </summary>
        public async void GetContentLibraryDocument(string documentCode)
        {
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_CONTENTLIBRARYDOCUMENT + Uri.EscapeDataString(documentCode), StringResources.ALERT_TITLE_FORMDOCUMENT);
            if (response == null)
            {
                this.IsBusy = false;
                return;
            }
            byte[] document = await response.HttpResponseMessage.Content.ReadAsByteArrayAsync();
            this.IsBusy = false;
            if (document.Length == 0)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT });
                return;
            }
            string fileName = response.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName;
            DependencyService.Get<IDownloadManager>().Download(document, string.IsNullOrEmpty(fileName) ? documentCode + ".pdf" : Extensions.PdfFileName(fileName), "AlertFormsPage");
        }
        #endregion
    }
}
