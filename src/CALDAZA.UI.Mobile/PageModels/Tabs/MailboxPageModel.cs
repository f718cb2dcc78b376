/*
 * Loads the member's inbox or trash from the server and shows it grouped by date, importance or
 * read state, with actions on single or checked messages. LoadMessages fetches the list named by
 * _listApi into _messages and groups it. Each action posts message ids, and on success Reload
 * fetches again, rebuilds the shown groups with collapsed ones emptied, and refreshes the mailbox
 * badge. _messages is the flat list that Select All and the checked-id collection read, while
 * _allGroups remembers each group's expanded state between reloads. The trash page gets this same
 * instance, so both views share this state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;
using CheckBox = CALDAZA.UI.Mobile.Models.CheckBox;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    /// The member's mailbox: the inbox or the trash, grouped by date, importance or read state, and the actions on its messages.
    /// </summary>
    public class MailboxPageModel : BasePageModel
    {
        private const string API_INBOX = "/Mailbox/Inbox";
        private const string API_TRASH = "/Mailbox/Trash";
        private const string API_UPDATE_READ_STATUS = "/Mailbox/UpdateReadStatus";
        private const string API_DELETE = "/Mailbox/Delete";
        private const string API_RESTORE = "/Mailbox/Restore";
        private const string API_DELETE_FOREVER = "/Mailbox/DeleteForever";
        private const string API_SITE_LINKS = "/Mailbox/SiteLinks";
        /// <summary>
        /// Picker values; GroupMessages switches on them, and Date is also its fallback for any
        /// other value.
        /// </summary>
        private const string ARRANGE_BY_DATE = "Date";
        private const string ARRANGE_BY_IMPORTANCE = "Importance";
        private const string ARRANGE_BY_READ_STATUS = "Read Status";

        private bool _loaded;
        private bool _fromDetailsPage;
        private bool _resultFound;
        private bool _noResultFound;
        /// <summary>
        /// Current picker value, read at each grouping, so a change shows on the next load.
        /// </summary>
        private string _arrangebyDefaultValue;
        /// <summary>
        /// Set by GetMailboxList or GetTrashMailboxList and reused by Reload, so actions taken in
        /// the trash reload the trash.
        /// </summary>
        private string _listApi = API_INBOX;
        private ObservableCollection<MailMessageGroup> _groupedMessage;
        private CheckBox _selectAllCheckBox;
        /// <summary>
        /// Flat list of the last loaded messages, replaced rather than merged on each successful
        /// load.
        /// </summary>
        private List<CALDAZAMailMessage> _messages = new List<CALDAZAMailMessage>();

        /// <summary>
        /// Every group of the list with its messages; _expandedGroups holds what is shown (collapsed groups without their messages).
        /// </summary>
        public ObservableCollection<MailMessageGroup> _allGroups = new ObservableCollection<MailMessageGroup>();
        /// <summary>
        /// Built by Reload: one copy per group, with collapsed copies holding no messages.
        /// </summary>
        public ObservableCollection<MailMessageGroup> _expandedGroups = new ObservableCollection<MailMessageGroup>();

        public MailboxPageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.NavigationPageTitle = "Mailbox";
            this.SetTabIcons("Mailbox");
            // The order here is the order the picker lists them.
            this._arrangeByOptions = new List<string> { ARRANGE_BY_DATE, ARRANGE_BY_IMPORTANCE, ARRANGE_BY_READ_STATUS };
            this.ArrangebyDefaultValue = ARRANGE_BY_DATE;
            this.SelectAllCheckBox = new CheckBox();
            // Empty until GetSiteLinks gets a response.
            this.SiteLinks = new List<SiteLink>();

            this.MenuCommand = new Command(this.OnMenuTap);
            this.TapMailboxCommand = new Command(this.OnTapMailbox);
            this.SelectAllCommand = new Command(this.OnSelectAll);
            this.MailReadUnReadCommand = new Command(this.OnMailReadUnRead);
            this.MailDeleteCommand = new Command(this.OnMailDelete);
            // Footer actions on checked messages go through UpdateCheckedMails; the flag picks
            // read, unread or no read state.
            this.MailReadAllCommand = new Command(() => this.UpdateCheckedMails(API_UPDATE_READ_STATUS, true));
            this.MailUnReadAllCommand = new Command(() => this.UpdateCheckedMails(API_UPDATE_READ_STATUS, false));
            this.MailDeleteAllCommand = new Command(() => this.UpdateCheckedMails(API_DELETE, null));
            this.MailRestoreCommand = new Command(this.OnMailRestore);
            this.MailRestoreAllCommand = new Command(() => this.UpdateCheckedMails(API_RESTORE, null));
            this.MailDeleteForeverCommand = new Command(this.OnMailDeleteForever);
            // Deleting checked messages forever asks for confirmation first.
            this.MailDeleteForeverAllCommand = new Command(this.OnMailDeleteForeverAll);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            this.Loaded = true;
        }

        #region Properties
        public bool Loaded { get => this._loaded; set { this._loaded = value; this.OnPropertyChanged("Loaded"); } }

        /// <summary>
        /// Set by the detail pages: the next change of the "arrange by" picker comes from the page being rebuilt, not from the user.
        /// </summary>
        public bool FromDetailsPage { get => this._fromDetailsPage; set { this._fromDetailsPage = value; this.OnPropertyChanged("FromDetailsPage"); } }

        public bool ResultFound { get => this._resultFound; set { this._resultFound = value; this.OnPropertyChanged("ResultFound"); } }

        public bool NoResultFound { get => this._noResultFound; set { this._noResultFound = value; this.OnPropertyChanged("NoResultFound"); } }

        /// <summary>
        /// The ways the list can be arranged (the "Arrange by" picker).
        /// </summary>
        public List<string> _arrangeByOptions { get; }

        public string ArrangebyDefaultValue { get => this._arrangebyDefaultValue; set { this._arrangebyDefaultValue = value; this.OnPropertyChanged("ArrangebyDefaultValue"); } }

        public ObservableCollection<MailMessageGroup> GroupedMessage { get => this._groupedMessage; set { this._groupedMessage = value; this.OnPropertyChanged("GroupedMessage"); } }

        public CheckBox SelectAllCheckBox { get => this._selectAllCheckBox; set { this._selectAllCheckBox = value; this.OnPropertyChanged("SelectAllCheckBox"); } }

        /// <summary>
        /// Ids of the checked messages the last footer action was applied to.
        /// </summary>
        public List<int> SelectedMailIds { get; set; }

        /// <summary>
        /// The highlighted row of the list.
        /// </summary>
        public ViewCell LastViewCell { get; set; }

        /// <summary>
        /// Web site links that open one of the app's pages when tapped in a message.
        /// </summary>
        public List<SiteLink> SiteLinks { get; set; }

        public ICommand MenuCommand { get; set; }
        public ICommand TapMailboxCommand { get; set; }
        public ICommand SelectAllCommand { get; set; }
        public ICommand MailReadUnReadCommand { get; set; }
        public ICommand MailDeleteCommand { get; set; }
        public ICommand MailReadAllCommand { get; set; }
        public ICommand MailUnReadAllCommand { get; set; }
        public ICommand MailDeleteAllCommand { get; set; }
        public ICommand MailRestoreCommand { get; set; }
        public ICommand MailRestoreAllCommand { get; set; }
        public ICommand MailDeleteForeverCommand { get; set; }
        public ICommand MailDeleteForeverAllCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        /// <summary>
        /// Keeps the mailbox badge and the "Select All" box up to date while the page is shown.
        /// </summary>
        public void SubscribeMailNotification()
        {
            this.SubscribeMailboxNotification();
            // Unsubscribing first keeps repeated calls from registering the handler twice.
            MessagingCenter.Unsubscribe<string>(this, "IsChecked");
            MessagingCenter.Subscribe<string>(this, "IsChecked", (sender) =>
            {
                // Checked only with at least one message and all of them checked: 3 messages with
                // 2 checked clear it, and an empty list clears it.
                this.SelectAllCheckBox.IsChecked = this._messages.Count > 0 && this._messages.All((mail) => mail.Checkbox.IsChecked);
            });
        }

        /// <summary>
        /// Loads the inbox.
        /// </summary>
        public Task GetMailboxList()
        {
            // Set before loading so later Reload calls keep fetching the inbox.
            this._listApi = API_INBOX;
            return this.LoadMessages();
        }

        /// <summary>
        /// Loads the trash.
        /// </summary>
        public Task GetTrashMailboxList()
        {
            this._listApi = API_TRASH;
            return this.LoadMessages();
        }

        public async Task GetSiteLinks()
        {
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_SITE_LINKS, StringResources.ALERT_TITLE_MAILMESSAGE);
            if (response != null)
            {
                // A null body gives an empty list; with no response the previous links stay.
                this.SiteLinks = JsonConvert.DeserializeObject<List<SiteLink>>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new List<SiteLink>();
            }
        }

        /// <summary>
        /// Marks an opened unread message as read; opened from the inbox, the mailbox badge follows.
        /// </summary>
        public async Task UpdateReadUnreadSelectedMail(CALDAZAMailMessage mailMessage, bool isInbox)
        {
            this.IsBusy = true;
            // Posts read = true for this single id.
            if (await this.PostMailAction(API_UPDATE_READ_STATUS, new List<int> { mailMessage.MailId }, true))
            {
                // Updated locally without reloading the list.
                mailMessage.IsRead = true;
                if (isInbox)
                {
                    // Only inbox messages affect the badge, so it is refreshed only then.
                    await this.LoadMailNotification();
                }
            }
            this.IsBusy = false;
        }

        private async Task LoadMessages()
        {
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(this._listApi, StringResources.ALERT_TITLE_MAILMESSAGE);
            if (response != null)
            {
                // A null body becomes an empty list, which shows the no-result state.
                this._messages = JsonConvert.DeserializeObject<List<CALDAZAMailMessage>>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new List<CALDAZAMailMessage>();
                this.GroupedMessage = this.GroupMessages();
                // After a load exactly one of the two flags is true; with no response both keep
                // their previous values.
                this.ResultFound = this._messages.Count > 0;
                this.NoResultFound = !this.ResultFound;
            }
            this.IsBusy = false;
        }

        /// <summary>
        /// Groups the messages, newest first, as the "arrange by" picker says; a group keeps its expanded state across reloads.
        /// </summary>
        private ObservableCollection<MailMessageGroup> GroupMessages()
        {
            // Read once so every message is compared with the same day.
            DateTime today = DateTime.Today;
            Func<CALDAZAMailMessage, string> groupOf;
            switch (this.ArrangebyDefaultValue)
            {
                case ARRANGE_BY_IMPORTANCE:
                    groupOf = (mail) => mail.IsHighImportance ? "High Importance" : "Normal Importance";
                    break;
                case ARRANGE_BY_READ_STATUS:
                    groupOf = (mail) => mail.IsRead ? "Read" : "Unread";
                    break;
                default:
                    // Buckets by calendar date: with today the 10th, the 10th is Today, the 9th
                    // Yesterday, the 4th Last 7 Days (later than the 3rd), the 3rd Last 30 Days,
                    // and a date 30 or more days back Older.
                    groupOf = (mail) => mail.MailDate.Date == today ? "Today"
                        : mail.MailDate.Date == today.AddDays(-1) ? "Yesterday"
                        : mail.MailDate.Date > today.AddDays(-7) ? "Last 7 Days"
                        : mail.MailDate.Date > today.AddDays(-30) ? "Last 30 Days"
                        : "Older";
                    break;
            }
            var groups = new ObservableCollection<MailMessageGroup>();
            // Sorting before GroupBy keeps each group newest first and orders the groups by their
            // newest message, since GroupBy keeps the order in which keys first appear.
            foreach (var messages in this._messages.OrderByDescending((mail) => mail.MailDate).GroupBy(groupOf))
            {
                // Expanded state is looked up by title in _allGroups; a title not seen before
                // starts expanded.
                MailMessageGroup previous = this._allGroups.FirstOrDefault((group) => group.Title == messages.Key);
                var group = new MailMessageGroup(messages.Key, previous == null || previous.Expanded);
                foreach (CALDAZAMailMessage mail in messages)
                {
                    group.Add(mail);
                }
                // Count stored after filling; Reload copies it onto emptied collapsed groups so
                // their headers still show how many they hold.
                group.MailMessageCount = group.Count;
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// Loads the list again after a change and shows it with the collapsed groups closed.
        /// </summary>
        private async Task Reload()
        {
            // Cleared before reloading; the SubscribeMailNotification handler sets it again only
            // when every message is checked.
            this.SelectAllCheckBox.IsChecked = false;
            await this.LoadMessages();
            // The full grouping becomes the record of expanded state that the next GroupMessages
            // reads.
            this._allGroups = this.GroupedMessage;
            this._expandedGroups = new ObservableCollection<MailMessageGroup>();
            foreach (MailMessageGroup group in this._allGroups)
            {
                // MailMessageCount comes from the full group, so a collapsed group of 4 messages
                // shows 4 while holding none.
                var shown = new MailMessageGroup(group.Title, group.Expanded) { MailMessageCount = group.Count };
                if (group.Expanded)
                {
                    foreach (CALDAZAMailMessage mail in group)
                    {
                        shown.Add(mail);
                    }
                }
                this._expandedGroups.Add(shown);
            }
            // The view gets the copies; LoadMessages on its own shows every group with its
            // messages.
            this.GroupedMessage = this._expandedGroups;
            await this.LoadMailNotification();
        }

        private async Task<bool> PostMailAction(string apiMethod, List<int> mailIds, bool? isRead)
        {
            // Cast to object because the two anonymous types differ; the body is either MailIds
            // alone or MailIds with IsRead.
            object request = isRead.HasValue ? (object)new { MailIds = mailIds, IsRead = isRead.Value } : new { MailIds = mailIds };
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), apiMethod, StringResources.ALERT_TITLE_MAILMESSAGE);
            if (response == null)
            {
                return false;
            }
            // Only a 400 status counts as failure here; any other response returns true.
            if (response.HttpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                ErrorHandler.HandleBadRequest(response.HttpResponseMessage, StringResources.ALERT_TITLE_MAILMESSAGE);
                return false;
            }
            return true;
        }

        private async Task ApplyMailAction(string apiMethod, List<int> mailIds, bool? isRead)
        {
            this.IsBusy = true;
            if (await this.PostMailAction(apiMethod, mailIds, isRead))
            {
                // Reloads only on success, so a failed action leaves the list as it was.
                await this.Reload();
            }
            this.IsBusy = false;
        }

        private async void OnTapMailbox(object mailbox)
        {
            // The trash is detected by the page on top of the navigation stack.
            bool onTrash = this.Navigation.NavigationStack.LastOrDefault() is TrashMailboxPage;
            if (Convert.ToString(mailbox) == "Trash")
            {
                if (!onTrash)
                {
                    // The trash page is given this same model, so it shares its messages and
                    // commands.
                    this.Navigation.PushAsync(new TrashMailboxPage(this), false);
                }
            }
            else if (onTrash)
            {
                // Any other tap while on the trash goes back to the mailbox through OnMenuTap.
                this.OnMenuTap("Mailbox");
            }
            else
            {
                // On the inbox, tapping it reloads the current list.
                await this.Reload();
            }
        }

        private void OnSelectAll(object isChecked)
        {
            // Toggles the box itself; the command's parameter is not read.
            this.SelectAllCheckBox.IsChecked = !this.SelectAllCheckBox.IsChecked;
            foreach (CALDAZAMailMessage mail in this._messages)
            {
                // Applies to every loaded message, including those in collapsed groups.
                mail.Checkbox.IsChecked = this.SelectAllCheckBox.IsChecked;
            }
        }

        private async void OnMailReadUnRead(object mailMessage)
        {
            var mail = (CALDAZAMailMessage)mailMessage;
            // Sends the opposite of the current state: a read message is marked unread.
            await this.ApplyMailAction(API_UPDATE_READ_STATUS, new List<int> { mail.MailId }, !mail.IsRead);
        }

        private async void OnMailDelete(object mailMessage)
        {
            await this.ApplyMailAction(API_DELETE, new List<int> { ((CALDAZAMailMessage)mailMessage).MailId }, null);
        }

        private async void OnMailRestore(object mailMessage)
        {
            await this.ApplyMailAction(API_RESTORE, new List<int> { ((CALDAZAMailMessage)mailMessage).MailId }, null);
        }

        private async void OnMailDeleteForever(object mailMessage)
        {
            // Ids are captured before the dialog opens.
            var mailIds = new List<int> { ((CALDAZAMailMessage)mailMessage).MailId };
            // The deletion is handed to ConfirmMessage as its action rather than run here.
            await this.ConfirmMessage(StringResources.ALERT_TITLE_MAILMESSAGE, StringResources.ALERT_MAIL_DELETE_FOREVER, StringResources.YES, StringResources.NO,
                async () => await this.ApplyMailAction(API_DELETE_FOREVER, mailIds, null));
        }

        private async void OnMailDeleteForeverAll(object sender)
        {
            // With nothing checked, the select-mail alert shows and no dialog opens.
            if (this.CheckedMailIds())
            {
                // SelectedMailIds is read when the action runs, not when the dialog opens.
                await this.ConfirmMessage(StringResources.ALERT_TITLE_MAILMESSAGE, StringResources.ALERT_MAIL_DELETE_FOREVER, StringResources.YES, StringResources.NO,
                    async () => await this.ApplyMailAction(API_DELETE_FOREVER, this.SelectedMailIds, null));
            }
        }

        /// <summary>
        /// Applies a footer action to the checked messages.
        /// </summary>
        private async void UpdateCheckedMails(string apiMethod, bool? isRead)
        {
            if (this.CheckedMailIds())
            {
                await this.ApplyMailAction(apiMethod, this.SelectedMailIds, isRead);
            }
        }

        private bool CheckedMailIds()
        {
            // Read from _messages, so checked messages in collapsed groups count; stored for the
            // caller to send.
            this.SelectedMailIds = this._messages.Where((mail) => mail.Checkbox.IsChecked).Select((mail) => mail.MailId).ToList();
            if (this.SelectedMailIds.Count == 0)
            {
                // With none checked the member is alerted and the caller sends nothing.
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_MAILMESSAGE, Message = StringResources.ALERT_SELECT_MAIL });
                return false;
            }
            return true;
        }
    }
}
