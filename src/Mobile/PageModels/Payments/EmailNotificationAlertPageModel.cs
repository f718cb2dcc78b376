using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Utility;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    /// <summary>
    /// Email Notification Alert Page Model
    /// </summary>
    public class EmailNotificationAlertPageModel : BasePageModel
    {
        /// <summary>
        /// Set true at the end of the constructor, right after the data loads are started, so a
        /// true value does not mean the service responses have arrived.
        /// </summary>
        private bool _loaded;
        private const string PAGETITLE = "Communication Preferences";

        /// <summary>
        /// Api Endpoints
        /// </summary>
        private const string API_EMAILNOTIFICATIONS = "/Payment/EmailNotifications";
        private const string API_EMAIL_PREFERENCE_TYPES = "/Configuration/GetEmailPreferenceTypes";
        /// <summary>
        /// Receives one record per preference type, with IsActive taken from that type's toggle,
        /// rather than only the types that changed.
        /// </summary>
        private const string API_UPDATE_EMAIL_PREFERENCEs = "/Configuration/UpdateUserEmailPreferences";
        private const string API_EMAIL_PREFERENCES = "/Configuration/GetUserEmailPreferences";
        private const string API_EMAIL_PREFERENCE_NOTIFICATION_TYPES = "/Configuration/MailingPreferenceNotificationTypes";
        /// <summary>
        /// The same path is read with GET in GetMailingDeliveryPreferences and posted to in
        /// UpdateMailingDeliveryPreference.
        /// </summary>
        private const string API_EMAIL_DELIVERY_PREFERENCE = "/Configuration/MailingDeliveryPreferences";

        /// <summary>
        /// Alert messages
        /// </summary>
        private const string ALERT_MSG_ATLEASTONEOPTION = "Select atleast one option";
        private const string ALERT_MSG_NOOF_DAYS_REQUIRED = "\"Number of days until my payment is due\" is required";
        private const string ALERT_MSG_NOOF_REMINDER_DUE_DAYS_REQUIRED = "\"Number of days until my recurring payment will be processed\" is required";
        private const string ALERT_MSG_UPDATEDSUCCESS = "Updated successfully";
        /// <summary>
        /// Range checked in UpdateEmailNotificationList for the entry with NotificationId 3: a
        /// whole number from 1 to 75.
        /// </summary>
        private const string ALERT_MSG_NUMBERBETWEEN75 = "Enter \"Number of days until my payment is due\" between 1 to 75 days";
        /// <summary>
        /// Range checked in UpdateEmailNotificationList for the entry with NotificationId 7: a
        /// whole number from 1 to 30.
        /// </summary>
        private const string ALERT_MSG_RECURRING_REMINDER_BETWEEN30 = "Enter \"Number of days until my recurring payment will be processed\" between 1 to 30 days";
        private const string ALERT_PREFERENCE_TYPE_REQ = "Document mailing preference is required";
        private const string API_UPDATE_MAILING_DELIVERY_PREFERENCE = "/Configuration/MailingDeliveryPreferences";
        private const string ALERT_TITLE_DOCUMENT_ACCESS = "Document Access";
        private const string ALERT_MSG_MEDICAL_CLAIMS_EOB_UPDATE_SUCCESS_DESC = "Medical claims - explanation of benefits saved successfully";

        private bool _isParticipantVisibile;
        private bool _isDependentVisibile;
        private bool _isShowReferralMenu;
        private bool _isShowEmailPreferenceSection;
        private bool _isShowEOBSection;
        private bool _isShowEOBMenu;
        /// <summary>
        /// Id of the active EOB_NOTIFICATION mailing type. It stays 0 until
        /// GetMailingPreferenceNotificationType finds that type, and it is the key used both to
        /// pick and to save the delivery preference.
        /// </summary>
        private int _eobNotificationTypeId;
        /// <summary>
        /// 0 means no delivery choice, 1 means electronic delivery and 2 means US mail; set by
        /// RadioBtnChange or from the saved preference.
        /// </summary>
        private int _SelectedPreferenceId;
        private CustomObservableCollection<EmailNotificationMode> _EmailNotificationList;
        private CustomObservableCollection<EmailPreferenceTypeModel> _PreferenceNotificationList;
        private CustomObservableCollection<EmailPreferenceModel> _EmailPreferenceNotificationList;
        /// <summary>
        /// SelectedDays and RecurringReminderDays are filled from entries 3 and 7 when
        /// notifications load; checking and saving read the entries' own Days values instead.
        /// </summary>
        private string _SelectedDays;
        private string _RecurringReminderDays;
        private List<string> _Days;
        private bool _IsVisibleSelectNumber;
        /// <summary>
        /// Set from the delivery choice that was just saved; GetPreferenceNotification in "update"
        /// mode uses it to switch on every preference type (true) or only referrals (false).
        /// </summary>
        private bool _IsSelectAllEmailOption;
        private bool _IsVisibleRecurringReminderDays;
        /// <summary>
        /// Starts at 1 and is replaced by 185, 90 or 0 in ShowEmailPreferenceMenu, depending on how
        /// many preference menus are shown.
        /// </summary>
        private int _emailPreferenceLayoutHeight = 1;
        private ImageSource _ElectronicRadioButton;
        private ImageSource _PaperRadioButton;

        /// <summary>
        /// IsParticipantVisible
        /// </summary>
        public bool IsParticipantVisible
        {
            get { return _isParticipantVisibile; }
            set
            {
                _isParticipantVisibile = value;
                OnPropertyChanged(nameof(IsParticipantVisible));
            }
        }

        /// <summary>
        /// IsDependentVisibile
        /// </summary>
        public bool IsDependentVisibile
        {
            get { return _isDependentVisibile; }
            set
            {
                _isDependentVisibile = value;
                OnPropertyChanged(nameof(IsDependentVisibile));
            }
        }

        /// <summary>
        /// IsShowReferralMenu
        /// </summary>
        public bool IsShowReferralMenu
        {
            get { return _isShowReferralMenu; }
            set
            {
                _isShowReferralMenu = value;
                OnPropertyChanged(nameof(IsShowReferralMenu));
            }
        }

        /// <summary>
        /// Is Loaded
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                _loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }
        /// <summary>
        /// IsShowEmailPreferenceSection
        /// </summary>
        public bool IsShowEmailPreferenceSection
        {
            get { return _isShowEmailPreferenceSection; }
            set
            {
                _isShowEmailPreferenceSection = value;
                OnPropertyChanged(nameof(IsShowEmailPreferenceSection));
            }
        }
        public bool IsShowEOBSection
        {
            get { return _isShowEOBSection; }
            set
            {
                _isShowEOBSection = value;
                OnPropertyChanged(nameof(IsShowEOBSection));
            }
        }

        /// <summary>
        /// IsShowEOBMenu
        /// </summary>
        public bool IsShowEOBMenu
        {
            get { return _isShowEOBMenu; }
            set
            {
                _isShowEOBMenu = value;
                OnPropertyChanged(nameof(IsShowEOBMenu));
            }
        }

        /// <summary>
        /// EmailPreferenceLayoutHeight
        /// </summary>
        public int EmailPreferenceLayoutHeight
        {
            get { return _emailPreferenceLayoutHeight; }
            set
            {
                _emailPreferenceLayoutHeight = value;
                OnPropertyChanged(nameof(EmailPreferenceLayoutHeight));
            }
        }

        public int EOBNotificationTypeId
        {
            get { return _eobNotificationTypeId; }
            set
            {
                _eobNotificationTypeId = value;
                OnPropertyChanged(nameof(EOBNotificationTypeId));
            }
        }

        public int SelectedPreferenceId
        {
            get { return _SelectedPreferenceId; }
            set
            {
                _SelectedPreferenceId = value;
                OnPropertyChanged(nameof(SelectedPreferenceId));
            }
        }

        public CustomObservableCollection<EmailNotificationMode> EmailNotificationList
        {
            get { return _EmailNotificationList; }
            set
            {
                _EmailNotificationList = value;
                OnPropertyChanged(nameof(EmailNotificationList));
            }
        }
        public CustomObservableCollection<EmailPreferenceTypeModel> PreferenceNotificationList
        {
            get { return _PreferenceNotificationList; }
            set
            {
                _PreferenceNotificationList = value;
                OnPropertyChanged(nameof(PreferenceNotificationList));
            }
        }

        public CustomObservableCollection<EmailPreferenceModel> EmailPreferenceNotificationList
        {
            get { return _EmailPreferenceNotificationList; }
            set
            {
                // Unlike the other properties, this setter raises no change notification; the list
                // serves as the request body and as the saved records matched against preference
                // types.
                _EmailPreferenceNotificationList = value;
            }
        }
        public string SelectedDays
        {
            get { return _SelectedDays; }
            set
            {
                _SelectedDays = value;
                OnPropertyChanged(nameof(SelectedDays));
            }
        }
        public string RecurringReminderDays
        {
            get { return _RecurringReminderDays; }
            set
            {
                _RecurringReminderDays = value;
                OnPropertyChanged(nameof(RecurringReminderDays));
            }
        }
        public List<string> Days
        {
            get { return _Days; }
            set
            {
                _Days = value;
                OnPropertyChanged(nameof(Days));
            }
        }
        public bool IsVisibleSelectNumber
        {
            get { return _IsVisibleSelectNumber; }
            set
            {
                _IsVisibleSelectNumber = value;
                OnPropertyChanged(nameof(IsVisibleSelectNumber));
            }
        }
        public bool IsSelectAllEmailOption
        {
            get { return _IsSelectAllEmailOption; }
            set
            {
                _IsSelectAllEmailOption = value;
                OnPropertyChanged(nameof(IsSelectAllEmailOption));
            }
        }
        public bool IsVisibleRecurringReminderDays
        {
            get { return _IsVisibleRecurringReminderDays; }
            set
            {
                _IsVisibleRecurringReminderDays = value;
                OnPropertyChanged(nameof(IsVisibleRecurringReminderDays));
            }
        }
        public ImageSource ElectronicEmailRadioButton
        {
            get
            {
                return _ElectronicRadioButton;
            }
            set
            {
                // Raises a notification only when a different image is assigned, so setting the
                // same radio state twice does not refresh the binding.
                if (_ElectronicRadioButton != value)
                {
                    _ElectronicRadioButton = value;
                    OnPropertyChanged(nameof(ElectronicEmailRadioButton));
                }
            }
        }
        public ImageSource PaperRadioButton
        {
            get
            {
                return _PaperRadioButton;
            }
            set
            {
                if (_PaperRadioButton != value)
                {
                    _PaperRadioButton = value;
                    OnPropertyChanged(nameof(PaperRadioButton));
                }
            }
        }

        /// <summary>
        /// Email Notification Command
        /// </summary>
        public ICommand EmailNotificationCommand { get; set; }

        /// <summary>
        /// Mailing Preference Command
        /// </summary>
        public ICommand MailingPreferenceCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        /// <summary>
        /// Announcement NextPrevious Command
        /// </summary>
        public ICommand AnnouncementNextPreviousCommand { get; set; }

        /// <summary>
        /// Show Announcement Command
        /// </summary>
        public ICommand ShowAnnouncementCommand { get; set; }

        /// <summary>
        /// Announcement Message ContentCommand
        /// </summary>
        public ICommand AnnouncementMessageContentCommand { get; set; }
        public ICommand RadiobtnCommand { get; set; }

        //Constructor
        public EmailNotificationAlertPageModel(INavigation navigation)
        {
            Navigation = navigation;
            NavigationPageTitle = PAGETITLE;
            IsVisibleSelectNumber = false;
            IsVisibleRecurringReminderDays = false;
            // Stores the page title under "SelectedMenu" in the application-wide Properties
            // dictionary.
            Application.Current.Properties["SelectedMenu"] = PAGETITLE;
            this.ElectronicEmailRadioButton = ImageConstants.RadioButtonUnSelected;
            this.PaperRadioButton = ImageConstants.RadioButtonUnSelected;
            // Participant visibility comes from the session's person types; the dependent flag
            // below is its negation, so exactly one of the two is true.
            IsParticipantVisible = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant));
            IsDependentVisibile = !IsParticipantVisible;
            EmailNotificationCommand = new Command(OnEmailNotificationCommand);
            MailingPreferenceCommand = new Command(OnMailingPreferenceCommand);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            RadiobtnCommand = new Command(RadioBtnChange);
            MenuCommand = new Command(OnMenuTap);
            EmailNotificationList = new CustomObservableCollection<EmailNotificationMode>();
            PreferenceNotificationList = new CustomObservableCollection<EmailPreferenceTypeModel>();
            EmailPreferenceNotificationList = new CustomObservableCollection<EmailPreferenceModel>();
            Days = new List<string>();

            // Fire-and-forget: the constructor does not wait for this chain, which sets
            // EOBNotificationTypeId and then the radio selection, and exceptions inside it are not
            // seen here.
            Task.Run(async () =>
            {
                await GetMailingPreferenceNotificationType();
            });
            // Being async void, this returns at its first await, so Loaded below is set before any
            // notification data arrives.
            GetEmailNotification();
            Loaded = true;
        }
        /// <summary>
        /// On Notification Command
        /// </summary>
        /// <param name="obj"></param>
        private void OnEmailNotificationCommand(object obj)
        {
            // The command parameter must be non-null because ToString is called on it; any value
            // other than "Save" or "Go Back" is ignored.
            switch (obj.ToString())
            {
                case "Save":
                    {
                        UpdatePreferenceNotificationList();
                        break;
                    }
                case "Go Back":
                    {
                        Navigation.PopAsync();
                        break;
                    }
            }
        }

        private void OnMailingPreferenceCommand(object obj)
        {
            // Same dispatch as the email command, but "Save" stores the document mailing choice
            // instead of the email settings.
            switch (obj.ToString())
            {
                case "Save":
                    {
                        UpdateMailingDeliveryPreference();
                        break;
                    }
                case "Go Back":
                    {
                        Navigation.PopAsync();
                        break;
                    }
            }
        }
        /// <summary>
        /// Update Preference Notification List
        /// </summary>
        private async void UpdatePreferenceNotificationList()
        {
            // IsBusy stays true across the nested awaits and is cleared on every branch below.
            IsBusy = true;
            // Only participants or dependents save anything; for anyone else the method just
            // clears the busy flag.
            if (IsParticipant || IsDependent)
            {
                if (IsShowEmailPreferenceSection)
                {
                    // A fresh list replaces the records loaded from the server, so the post
                    // carries only the current toggle states.
                    EmailPreferenceNotificationList = new CustomObservableCollection<EmailPreferenceModel>();
                    // The fallback is needed because GetPreferenceNotification sets the list to
                    // null when the service returns a "null" body.
                    foreach (var item in PreferenceNotificationList ?? Enumerable.Empty<EmailPreferenceTypeModel>())
                    {
                        var prefItem = new EmailPreferenceModel();
                        // The two branches differ only in IsActive; for example, type 5 toggled on
                        // and type 3 toggled off produce two records with IsActive true and false.
                        if (item.IsToggled)
                        {
                            prefItem.EmailPreferenceTypeId = item.EmailPreferenceTypeId;
                            prefItem.IsActive = true;
                            prefItem.EmpId = base.ObjSessionModel.empId;
                            prefItem.CreatedDate = DateTime.Now;
                            prefItem.LastModifiedDate = DateTime.Now;
                        }
                        else
                        {
                            prefItem.EmailPreferenceTypeId = item.EmailPreferenceTypeId;
                            prefItem.IsActive = false;
                            prefItem.EmpId = base.ObjSessionModel.empId;
                            prefItem.CreatedDate = DateTime.Now;
                            prefItem.LastModifiedDate = DateTime.Now;
                        }
                        EmailPreferenceNotificationList.Add(prefItem);
                    }
                    var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(EmailPreferenceNotificationList), API_UPDATE_EMAIL_PREFERENCEs, string.Empty, true).ConfigureAwait(true);
                    // A null response shows no alert from here and only clears the busy flag.
                    if (response != null)
                    {
                        // For participants the email notification save runs next and shows its own
                        // success or validation alert, so the preferences are already posted even
                        // if that validation then stops.
                        if (IsParticipantVisible)
                        {
                            await UpdateEmailNotificationList();
                        }
                        else
                        {
                            AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_UPDATEDSUCCESS });
                        }
                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                else if (IsParticipantVisible)
                {
                    await UpdateEmailNotificationList();
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Update Mailing Delivery Preference
        /// </summary>
        private async void UpdateMailingDeliveryPreference()
        {
            IsBusy = true;
            // 0 means neither radio button has been picked, either by the user or from the saved
            // preference.
            if (SelectedPreferenceId == 0)
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_PREFERENCE_TYPE_REQ });
                IsBusy = false;
            }
            else
            {
                var mailingDeliveryPreferenceList = new CustomObservableCollection<MailingDeliveryPreference>();
                MailingDeliveryPreference eobMailingPreference = new MailingDeliveryPreference();
                eobMailingPreference.NotificationTypeId = EOBNotificationTypeId;
                // 1 is electronic and any other nonzero value is treated as US mail; for example,
                // 2 gives IsElectronicDelivery false and IsUSMail true.
                if (SelectedPreferenceId == 1)
                {
                    eobMailingPreference.IsElectronicDelivery = true;
                    eobMailingPreference.IsUSMail = false;
                }
                else
                {
                    eobMailingPreference.IsElectronicDelivery = false;
                    eobMailingPreference.IsUSMail = true;
                }
                // The endpoint takes a collection, so the single EOB preference is wrapped in a
                // one-item list.
                mailingDeliveryPreferenceList.Add(eobMailingPreference);
                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(mailingDeliveryPreferenceList), API_EMAIL_DELIVERY_PREFERENCE, string.Empty, false).ConfigureAwait(true);
                if (response != null)
                {
                    // IsSelectAllEmailOption has to be set before
                    // GetPreferenceNotification("update") reads it below.
                    if (eobMailingPreference.IsElectronicDelivery)
                    {
                        IsSelectAllEmailOption = true;
                    }
                    else
                    {
                        IsSelectAllEmailOption = false;
                    }
                    // Re-fetches the types and saved records and then overrides the toggles:
                    // electronic turns every type on, paper leaves only referrals on. That call
                    // clears IsBusy before the success alert is shown.
                    await GetPreferenceNotification("update");
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = ALERT_TITLE_DOCUMENT_ACCESS, Message = ALERT_MSG_MEDICAL_CLAIMS_EOB_UPDATE_SUCCESS_DESC });
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Update Email Notification List
        /// </summary>
        private async Task UpdateEmailNotificationList()
        {
            // Stops when no notification is enabled; IsBusy is left as the caller set it, and
            // UpdatePreferenceNotificationList clears it after the await.
            if (EmailNotificationList.Where(x => x.IsEnabled).ToList().Count() == 0)
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_ATLEASTONEOPTION });
                return;
            }


            // NotificationId 3 is the entry whose day count is limited to 1 through 75.
            var previousDueAmountReminder = EmailNotificationList.Where(x => x.NotificationId == 3 && x.IsEnabled == true).FirstOrDefault();
            if (previousDueAmountReminder != null && string.IsNullOrEmpty(previousDueAmountReminder.Days))
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_NOOF_DAYS_REQUIRED });
                return;
            }

            if (previousDueAmountReminder != null)
            {
                // Example: Days "10" gives NotificationValue 10; "0", "76" or "ten" clear Days,
                // show the range alert and return without posting.
                if (int.TryParse(previousDueAmountReminder.Days, out int dueDays) && dueDays > 0 && dueDays <= 75)
                {
                    EmailNotificationList.Where(x => x.NotificationId == 3 && x.IsEnabled == true).FirstOrDefault().NotificationValue = Convert.ToInt32(previousDueAmountReminder.Days);
                }
                else
                {
                    EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().Days = "";
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_NUMBERBETWEEN75 });
                    return;
                }
            }
            else
            {
                // A disabled entry has its Days cleared while NotificationValue keeps its old
                // value; this assumes the list holds an entry with NotificationId 3, otherwise the
                // dereference throws NullReferenceException.
                EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().Days = "";
            }

            // NotificationId 7 is checked the same way with a 1 to 30 limit, and is only reached
            // once entry 3 has passed.
            var recurringDueAmountReminder = EmailNotificationList.Where(x => x.NotificationId == 7 && x.IsEnabled == true).FirstOrDefault();
            if (recurringDueAmountReminder != null && string.IsNullOrEmpty(recurringDueAmountReminder.Days))
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_NOOF_REMINDER_DUE_DAYS_REQUIRED });
                return;
            }

            if (recurringDueAmountReminder != null)
            {
                // Example: "30" is accepted and stored as NotificationValue 30; "31" or an empty
                // value is rejected.
                if (int.TryParse(recurringDueAmountReminder.Days, out int recurringDays) && recurringDays > 0 && recurringDays <= 30)
                {
                    EmailNotificationList.Where(x => x.NotificationId == 7 && x.IsEnabled == true).FirstOrDefault().NotificationValue = Convert.ToInt32(recurringDueAmountReminder.Days);
                }
                else
                {
                    EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().Days = "";
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_RECURRING_REMINDER_BETWEEN30 });
                    return;
                }
            }
            else
            {
                // Same rule as entry 3: assumes an entry with NotificationId 7 exists and clears
                // its Days when it is disabled.
                EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().Days = "";
            }


            // Busy is raised only after every check has passed.
            IsBusy = true;

            // Posts the whole list, disabled entries included, with NotificationValue set for the
            // checked entries 3 and 7.
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(EmailNotificationList), "/Payment/UpdateEmailNotifications", string.Empty, false).ConfigureAwait(true);
            if (response != null)
            {
                AlertHandler.Instance.SendMessage(new AlertModel() { Title = string.Empty, Message = ALERT_MSG_UPDATEDSUCCESS });
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Changes only the local selection and radio images; nothing is saved until
        /// MailingPreferenceCommand receives "Save". Unknown parameters are ignored.
        /// </summary>
        private void RadioBtnChange(object obj)
        {
            switch (obj.ToString())
            {
                case "electronic":
                    {
                        SelectedPreferenceId = 1;
                        ElectronicEmailRadioButton = ImageConstants.RadioButtonSelected;
                        PaperRadioButton = ImageConstants.RadioButtonUnSelected;
                        break;
                    }
                case "paper":
                    {
                        SelectedPreferenceId = 2;
                        PaperRadioButton = ImageConstants.RadioButtonSelected;
                        ElectronicEmailRadioButton = ImageConstants.RadioButtonUnSelected;
                        break;
                    }
                default:
                    { break; }

            }
        }

        /// <summary>
        /// Get Preference Notification
        /// </summary>
        public async Task GetPreferenceNotification(string action)
        {
            IsBusy = true;
            // Loads the full catalogue of email preference types; the user's saved choices are
            // fetched separately by GetPreferenceNotificationDetails.
            var response = await CaldazaServiceHandler.HttpClientGetAsync(API_EMAIL_PREFERENCE_TYPES, PageTitle).ConfigureAwait(true);
            if (response != null)
            {
                string responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                if (responseString != null && responseString != "null")
                {
                    // Types are sorted by EmailPreferenceTypeId in descending order, for example
                    // ids 1, 4, 2 become 4, 2, 1.
                    PreferenceNotificationList = new CustomObservableCollection<EmailPreferenceTypeModel>(JsonConvert.DeserializeObject<List<EmailPreferenceTypeModel>>(responseString).OrderByDescending(code => code.EmailPreferenceTypeId));
                    // Reads the flag set by ShowEmailPreferenceMenu; that method resets it to
                    // false first, so the referral type is removed unless the menu settings turned
                    // it on.
                    if (!IsShowReferralMenu)
                    {
                        var item = PreferenceNotificationList.Where(refItem => refItem.EmailPreferenceTypeCode == "REFERRALS_EMAIL_NOTIFICATION").FirstOrDefault();
                        if (item != null)
                            PreferenceNotificationList.Remove(item);

                    }

                    if (!IsShowEOBMenu)
                    {
                        var item1 = PreferenceNotificationList.Where(refItem => refItem.EmailPreferenceTypeCode == "EOB_EMAIL_NOTIFICATION").FirstOrDefault();
                        if (item1 != null)
                            PreferenceNotificationList.Remove(item1);
                    }
                    // Replaces EmailPreferenceNotificationList with the saved records; if that
                    // call gets a "null" body the list becomes null and the loop below does
                    // nothing, leaving every type off.
                    await GetPreferenceNotificationDetails();

                    foreach (var item in EmailPreferenceNotificationList ?? Enumerable.Empty<EmailPreferenceModel>())
                    {
                        // Each saved record whose type is still listed switches that type on and
                        // enables it; records for removed types are skipped.
                        var result = PreferenceNotificationList.FirstOrDefault(d => d.EmailPreferenceTypeId == item.EmailPreferenceTypeId);
                        if (result != null)
                        {
                            result.IsToggled = true;
                            result.IsEnabled = true;
                        }
                    }
                    // "load" only enables types and never changes toggles. SelectedPreferenceId 0
                    // or 1 enables all types; 2 enables referrals, while a saved EOB record still
                    // leaves EOB enabled from the loop above.
                    if (action == "load")
                    {
                        foreach (var preferences in PreferenceNotificationList)
                        {
                            if (SelectedPreferenceId == 1 || SelectedPreferenceId == 0)
                            {
                                preferences.IsEnabled = true;
                            }
                            else if (SelectedPreferenceId == 2 && preferences.EmailPreferenceTypeCode == "REFERRALS_EMAIL_NOTIFICATION")
                            {
                                preferences.IsEnabled = true;
                            }
                        }
                    }
                    // "update" ignores the saved records: every type is on when the email option
                    // is selected, otherwise only referrals stay on and every other type is
                    // switched off and disabled.
                    if (action == "update")
                    {
                        foreach (var preferences in PreferenceNotificationList)
                        {
                            if (IsSelectAllEmailOption)
                            {
                                preferences.IsToggled = true;
                                preferences.IsEnabled = true;
                            }
                            else if (preferences.EmailPreferenceTypeCode == "REFERRALS_EMAIL_NOTIFICATION")
                            {
                                preferences.IsToggled = true;
                                preferences.IsEnabled = true;
                            }
                            else
                            {
                                preferences.IsToggled = false;
                                preferences.IsEnabled = false;
                            }
                        }
                    }
                }
                else
                {
                    // A "null" body empties the binding to null, which
                    // UpdatePreferenceNotificationList tolerates through its empty fallback.
                    PreferenceNotificationList = null;
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        public async Task GetMailingPreferenceNotificationType()
        {
            IsBusy = true;
            // Looks up the mailing notification types to find the id used to key the EOB delivery
            // preference.
            var response = await CaldazaServiceHandler.HttpClientGetAsync(API_EMAIL_PREFERENCE_NOTIFICATION_TYPES, PageTitle).ConfigureAwait(true);
            if (response != null)
            {
                string responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                if (responseString != null && responseString != "null")
                {
                    var mailingPreferenceNotificationType = new CustomObservableCollection<MailingPreferenceNotificationType>(JsonConvert.DeserializeObject<List<MailingPreferenceNotificationType>>(responseString));
                    if (mailingPreferenceNotificationType != null)
                    {
                        // Only active types are considered, and the first one coded
                        // EOB_NOTIFICATION is used.
                        var activeType = mailingPreferenceNotificationType.Where(preferenceType => preferenceType.IsActive);
                        if (activeType != null)
                        {
                            var notificationType = activeType.Where(preferenceType => preferenceType.NotificationTypeCode == "EOB_NOTIFICATION").FirstOrDefault();
                            if (notificationType != null)
                            {
                                EOBNotificationTypeId = notificationType.NotificationTypeId;
                                // The delivery lookup matches on EOBNotificationTypeId, so it runs
                                // only after the id is known; with no active EOB type the id stays
                                // 0 and both radios stay unselected.
                                await GetMailingDeliveryPreferences();
                            }
                        }
                    }
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        public async Task GetMailingDeliveryPreferences()
        {
            IsBusy = true;
            // Reads the saved delivery preferences from the same path that
            // UpdateMailingDeliveryPreference posts to.
            var response = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration/MailingDeliveryPreferences", PageTitle).ConfigureAwait(true);
            if (response != null)
            {
                string responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                if (responseString != null && responseString != "null")
                {
                    var mailingDeliveryPreferenceList = new CustomObservableCollection<MailingDeliveryPreference>(JsonConvert.DeserializeObject<List<MailingDeliveryPreference>>(responseString));
                    if (mailingDeliveryPreferenceList != null)
                    {
                        // Picks the record for the EOB type; with no matching record the current
                        // selection and images are left unchanged.
                        var mailingPreference = mailingDeliveryPreferenceList.Where(preference => preference.NotificationTypeId == EOBNotificationTypeId).FirstOrDefault();
                        if (mailingPreference != null)
                        {
                            // Electronic is checked first, so a record with both flags true is
                            // shown as electronic (1).
                            if (mailingPreference.IsElectronicDelivery)
                            {
                                SelectedPreferenceId = 1;
                                ElectronicEmailRadioButton = ImageConstants.RadioButtonSelected;
                                PaperRadioButton = ImageConstants.RadioButtonUnSelected;
                            }
                            else if (mailingPreference.IsUSMail)
                            {
                                SelectedPreferenceId = 2;
                                PaperRadioButton = ImageConstants.RadioButtonSelected;
                                ElectronicEmailRadioButton = ImageConstants.RadioButtonUnSelected;
                            }
                            else
                            {
                                // Neither flag set gives 0 with both radios unselected, which
                                // UpdateMailingDeliveryPreference rejects until the user picks
                                // one.
                                SelectedPreferenceId = 0;
                                PaperRadioButton = ImageConstants.RadioButtonUnSelected;
                                ElectronicEmailRadioButton = ImageConstants.RadioButtonUnSelected;
                            }
                        }

                    }
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }

        public async Task GetPreferenceNotificationDetails()
        {
            IsBusy = true;
            // Fetches the user's saved email preference records, which GetPreferenceNotification
            // matches against the type list.
            var response = await CaldazaServiceHandler.HttpClientGetAsync(API_EMAIL_PREFERENCES, PageTitle).ConfigureAwait(true);
            if (response != null)
            {
                string responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                if (responseString != null && responseString != "null")
                {
                    // Replaces the list outright; a null response instead leaves the previous list
                    // in place.
                    EmailPreferenceNotificationList = new CustomObservableCollection<EmailPreferenceModel>(JsonConvert.DeserializeObject<List<EmailPreferenceModel>>(responseString));
                }
                else
                {
                    EmailPreferenceNotificationList = null;
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Get Email Notification
        /// </summary>
        public async void GetEmailNotification()
        {
            // Async void, so callers cannot await it; the constructor calls it and moves on
            // straight away.
            IsBusy = true;
            var response = await CaldazaServiceHandler.HttpClientGetAsync(API_EMAILNOTIFICATIONS, PageTitle).ConfigureAwait(true);
            if (response != null)
            {
                string responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                if (responseString != null && responseString != "null")
                {
                    // Entries are shown in ascending DisplayOrder.
                    EmailNotificationList = new CustomObservableCollection<EmailNotificationMode>(JsonConvert.DeserializeObject<List<EmailNotificationMode>>(responseString).OrderBy(x => x.DisplayOrder));
                    var dueAmountReminder = EmailNotificationList.Where(x => x.NotificationId == 3 && x.IsEnabled == true).FirstOrDefault();
                    if (dueAmountReminder != null)
                    {
                        // A stored value of 0 is shown as empty; for example, 15 is shown as "15".
                        SelectedDays = dueAmountReminder.NotificationValue == 0 ? string.Empty : Convert.ToString(dueAmountReminder.NotificationValue);
                        // The value is copied into the entry's own Days, which
                        // UpdateEmailNotificationList later reads and checks, and the input field
                        // is shown only for the enabled entry.
                        EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().Days = SelectedDays;
                        EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().IsInputVisible = true;
                    }
                    else
                    {
                        SelectedDays = string.Empty;
                        // Assumes an entry with NotificationId 3 exists; for a disabled entry the
                        // days are cleared and its input is hidden.
                        EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().Days = SelectedDays;
                        EmailNotificationList.Where(x => x.NotificationId == 3).FirstOrDefault().IsInputVisible = false;
                    }

                    // Same handling for the recurring reminder entry, NotificationId 7, which also
                    // must exist in the response.
                    var recurringReminderNumberDays = EmailNotificationList.Where(x => x.NotificationId == 7 && x.IsEnabled == true).FirstOrDefault();
                    if (recurringReminderNumberDays != null)
                    {
                        RecurringReminderDays = recurringReminderNumberDays.NotificationValue == 0 ? string.Empty : Convert.ToString(recurringReminderNumberDays.NotificationValue);
                        EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().Days = RecurringReminderDays;
                        EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().IsInputVisible = true;
                    }
                    else
                    {
                        RecurringReminderDays = string.Empty;
                        EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().Days = RecurringReminderDays;
                        EmailNotificationList.Where(x => x.NotificationId == 7).FirstOrDefault().IsInputVisible = false;
                    }
                }
                else
                {
                    // A "null" body leaves no list, and UpdateEmailNotificationList would then
                    // fail on its first query.
                    EmailNotificationList = null;
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }

        public async Task ShowEmailPreferenceMenu()
        {
            IsBusy = true;
            // Both menu flags are reset first, so a failed or incomplete load leaves both menus
            // hidden.
            IsShowReferralMenu = false;
            IsShowEOBMenu = false;
            var response = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration", "Email Notification Settings");
            if (response != null)
            {
                string responseString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                // The SHOW_MP3_MENU setting carries its own JSON in CurrentSetting, which is
                // parsed into MP3MenuSetting; its referral flag controls the referral menu.
                var mp3MenuSettings = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(responseString).Where(setting => setting.Code == "SHOW_MP3_MENU").ToArray();
                if (mp3MenuSettings.Length > 0 && !string.IsNullOrEmpty(mp3MenuSettings[0].CurrentSetting))
                {
                    var settingdata = JsonConvert.DeserializeObject<MP3MenuSetting>(mp3MenuSettings[0].CurrentSetting.Trim());
                    if (settingdata != null)
                    {
                        IsShowReferralMenu = settingdata.referral;
                    }
                    else
                    {
                        IsShowReferralMenu = false;
                    }
                    IsBusy = false;
                }
                else
                {
                    IsShowReferralMenu = false;
                }

                // The response is deserialized again to find the EOB_VENDOR setting, whose
                // CurrentSetting is parsed into EOBSetting.
                var eobMenuSettings = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(responseString).Where(setting => setting.Code == "EOB_VENDOR").ToArray();
                if (eobMenuSettings.Length > 0 && !string.IsNullOrEmpty(eobMenuSettings[0].CurrentSetting))
                {
                    var eobSettingData = JsonConvert.DeserializeObject<EOBSetting>(eobMenuSettings[0].CurrentSetting.Trim());
                    if (eobSettingData != null)
                    {
                        // accessTo is parsed as an EOBAccessTo name; Enum.Parse throws
                        // ArgumentException for a name that is not defined, while a numeric string
                        // outside the listed members reaches the default branch.
                        switch ((EOBAccessTo)Enum.Parse(typeof(EOBAccessTo), eobSettingData.accessTo))
                        {
                            case EOBAccessTo.None:
                                {
                                    IsShowEOBMenu = false;
                                    break;

                                }
                            case EOBAccessTo.All:
                                {
                                    IsShowEOBMenu = true;
                                    break;
                                }
                            case EOBAccessTo.VIPOnly:
                                {
                                    // The VIP flag is compared without regard to case against "y";
                                    // a null vip value would throw here.
                                    if (ObjSessionModel.vip.ToLower() == "y")
                                    {
                                        IsShowEOBMenu = true;
                                    }
                                    else
                                    {
                                        IsShowEOBMenu = false;
                                    }
                                    break;
                                }
                            default:
                                {
                                    IsShowEOBMenu = false;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        IsShowEOBMenu = false;
                    }
                    IsBusy = false;
                }
                else
                {
                    IsShowEOBMenu = false;
                }

                // The preference section is shown when at least one of the two menus is on.
                if (IsShowReferralMenu || IsShowEOBMenu)
                {
                    IsShowEmailPreferenceSection = true;
                }
                else
                {
                    IsShowEmailPreferenceSection = false;
                }

                // The EOB mailing section is shown only to participants or dependents, and only
                // when the EOB menu is on.
                if (IsParticipant || IsDependent)
                {
                    if (IsShowEOBMenu)
                    {
                        IsShowEOBSection = true;
                    }
                    else
                    {
                        IsShowEOBSection = false;
                    }
                }
                else
                {
                    IsShowEOBSection = false;
                }

                // Layout height follows the menu count: both menus give 185, one gives 90, none
                // gives 0.
                if (IsShowReferralMenu && IsShowEOBMenu)
                {
                    EmailPreferenceLayoutHeight = 185;
                }
                else if (IsShowReferralMenu || IsShowEOBMenu)
                {
                    EmailPreferenceLayoutHeight = 90;
                }
                else
                {
                    EmailPreferenceLayoutHeight = 0;
                }

                IsBusy = false;
            }
            else
            {
                // A failed request hides both menus and the EOB section and collapses the layout
                // height to 0.
                IsShowReferralMenu = false;
                IsShowEOBSection = false;
                IsShowEOBMenu = false;
                EmailPreferenceLayoutHeight = 0;
                IsBusy = false;
            }
        }
    }
}
