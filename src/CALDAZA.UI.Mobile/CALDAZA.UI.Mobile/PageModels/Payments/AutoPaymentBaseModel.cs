/*
 * Drives the screens for creating, editing and cancelling a recurring payment enrollment, and for
 * downloading its receipts. A constructor builds the commands, and InitProperties turns a stored
 * enrollment's codes into display text, then loads the open one-time statement. Every sub-page
 * (interval, effective period, amount, review, confirmation) gets this same instance, so they all
 * share its state. Picker pages save the current values when they open, put them back on Cancel
 * and write them to RecurringEnrollment on Done. Changes to the interval, payment method, amount
 * or period start server checks, and the flags those checks set decide whether the Schedule
 * command can run.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    /// <summary>
    /// View model shared by the recurring payment pages. SelectedAccount, CallFromPage,
    /// ConfirmMessage, the Detail* properties and IsMakePaymentEnable are inherited from
    /// PaymentBaseModel.
    /// </summary>
    public class AutoPaymentBaseModel : PaymentBaseModel
    {
        /// <summary>
        /// Relative endpoint paths passed to CaldazaServiceHandler. The cancel path ends in a slash
        /// because the enrollment ID is appended to it.
        /// </summary>
        const string API_RECURRINGPAYMENTENROLL = "/Payment/RecurringPaymentEnroll";
        const string API_CANCELRECURRINGENROLLMENT = "/Payment/CancelRecurringEnrollment/";
        const string API_PAYMENTDUES_ONETIMEPAYMENT = "/Payment/PaymentDues/oneTimePayment";
        const string API_RECURRINGSUBSCRIPTIONS = "/Payment/RecurringSubscriptions";
        /// <summary>
        /// Format template filled by string.Format: {0} is the mode "Add" or "Edit" and {1} is the
        /// chosen number of days.
        /// </summary>
        const string API_CHECKISDATECONFLICTSINSCHEDULEPAYMENT = "/Payment/IsDateConflictsInScheduledPayment?mode={0}&&dayOfInterval={1}";
        const string ALERT_TITLE_CANCELRECURRING = "Cancel Recurring";
        const string ALERT_CANCELRECURRING_MSG = "The selected recurring setting and payments associated with it will be canceled. To make a payment, please either schedule a one time payment or a recurring payment setting. Are you sure you want to cancel this recurring enrollment?";
        const string ALERT_CANCELRECURRING_NOSTATEMENT_MSG = "Are you sure you want to cancel this recurring enrollment?";
        const string ALERT_EDITCANCELCONFIRMATION = "All the changes that you have updated will be lost.\nAre you sure you want to continue?";
        const string CONFIRM_ALERT_OVERWRITE_ONETIMESCHEDULE = "The selected recurring payment date is prior to an already scheduled one-time payment. The one time payment will be cancelled and the recurring payment will be applied";
        private const string ALERT_PAYMENT_ACKNOWLEDGE_CONTENT = "You have selected a recurring payment setting that will not pay your premium prior to its due date. Change your recurring payment settings or make a one-time payment to avoid losing coverage.";
        /// <summary>
        /// Template whose $-placeholders are replaced in ShowAcknowledgementAlert with values from
        /// the date-conflict response.
        /// </summary>
        private const string ALERT_SCHEDULE_PAYMENT_EDIT_ACKNOWLEDGE_CONTENT = "Your existing recurring payment settings were $numberofdaysbeforeduedatevalue days before due. Your next payment is due on $statementduedate, and there is a payment scheduled for $paymentdate. The number of days you selected is invalid for the statement currently due. The change you have made will take effect for future statements, and your current scheduled payment will be processed on $paymentdate. If you wish to cancel this scheduled payment, you must cancel your recurring settings.";
        /// <summary>
        /// Sentinel end date meaning "no end date". Paired with MaxPayments, it encodes "Until
        /// Cancelled", and SetEffectivePeriodFromAPI compares against it to decode the period.
        /// </summary>
        private DateTime MaxDate = new DateTime(3000, 1, 1);        
        /// <summary>
        /// Lightweight constructor that only wires up commands and titles. It leaves
        /// RecurringEnrollment, Navigation and the picker option lists unset.
        /// </summary>
        public AutoPaymentBaseModel()
        {
            this.NavigationPageTitle = "Payment";
            InitCommand();
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            // Loaded is set last, after the commands and title exist.
            this.Loaded = true;
        }
        /// <summary>
        /// Add/edit constructor. A null enrol starts a new enrollment; a non-null enrol is edited
        /// in place.
        /// </summary>
        public AutoPaymentBaseModel(INavigation navigation, RecurringEnrollment enrol = null)
        {
            // In edit mode RecurringEnrollment is the passed object itself and receives the user's
            // changes. EditRecurringEnrollment holds enrol.Clone() as the baseline that
            // CheckConflictsInSchedulePayment and
            // showIsDateConflictsWithUpdateRecurringSettingMessage compare against.
            this.RecurringEnrollment = enrol;
            if (enrol == null)
            {
                this.RecurringEnrollment = new RecurringEnrollment();
            }
            else
            {   
                this.EditRecurringEnrollment = enrol.Clone();
            }
            
            this.Navigation = navigation;
            // Commands are created before the option setters run, so the
            // RaisePaymentIntervalCommand calls triggered by SelectedIntervalOption refresh a real
            // command and are not skipped by their null guards.
            InitCommand();
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            CheckIfPaypalisEnabled();
            NavigationPageTitle = "Recurring";
            // Keeps Schedule disabled until CanExecuteAutoPayment finds every required field
            // filled.
            this.IsMakePaymentEnable = false;
            this.DisclaimerText = StringResources.PAYMENTAMOUNTDISCLAIMER;
            this.AnnualPaymentInfo = StringResources.RECUR_INFO_ANNUALPAYMENT;
            this.TotalAmountDueInfo = StringResources.RECUR_INFO_TOTALAMOUNTDUE;
            this.MinimumAmountDueInfo = StringResources.RECUR_INFO_MINIMUMAMOUNTDUE;
            // Defaults are set before InitProperties so that, for an edit,
            // SetIntervalOptionFromAPI and SetEffectivePeriodFromAPI overwrite them with the
            // stored values.
            SetPaymentIntervalOptions();
            SetEffectivePeriodOptions();
            // InitProperties is async void. It runs until its first await and the constructor then
            // continues, so Loaded becomes true before the account and statement loads finish.
            InitProperties(enrol);
            this.Loaded = true;

        }

        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        /// <summary>
        /// Fills the form from a stored enrollment, or sets defaults for a new one. PaymentInterval
        /// must be assigned before SetIntervalOptionFromAPI, which reads it to build the display
        /// text. When it is assigned, oneTimePaymentDue is still null, so the conflict check
        /// triggered by the setter makes no server call. In edit mode the value also equals the
        /// baseline, so IsFromChangeDayOfPayment stays false.
        /// </summary>
        private async void InitProperties(RecurringEnrollment enrol)
        {
            if (enrol != null)
            {
                await GetSelectedAccount(enrol.PaymentMethodID);
                PaymentInterval = enrol.DayofPayInterval;
                SetAmountFromAPI();
                SetIntervalOptionFromAPI();
                SetEffectivePeriodFromAPI();
            }
            else
            {
                await GetSelectedAccount(0);
                // A new enrollment starts today; ScheduleAutoPay later marks this date as UTC.
                RecurringEnrollment.StartDate = DateTime.Today;
            }
            // The statement is loaded last because GetOneTimeStatements tests it against the
            // interval option and day count already set above.
            await GetOneTimeStatements();
        }

        /// <summary>
        /// Display labels that the interval picker and the comparisons below use. Only
        /// IntervalBeforeDue is offered in PaymentIntervalOptions; IntervalMonth is reached only
        /// when a stored enrollment has a PayInterval other than before_due.
        /// </summary>
        const string IntervalSelect = "Select Payment Interval";
        const string IntervalBeforeDue = "Number of days before due date";
        const string IntervalMonth = "Day of the month";

        string _SelectedPaymentInterval;

        /// <summary>
        /// Human-readable interval written by DonePaymentInterval or SetIntervalOptionFromAPI. Each
        /// assignment refreshes Schedule's CanExecute and, in edit mode, reruns the subscription
        /// check through OnEnableMakePayment.
        /// </summary>
        public string SelectedPaymentInterval
        {
            set
            {
                _SelectedPaymentInterval = value;
                OnEnableMakePayment();
                OnPropertyChanged(nameof(SelectedPaymentInterval));
            }
            get { return _SelectedPaymentInterval; }
        }

        /// <summary>
        /// The previous* fields are snapshots taken when a picker page opens and after Done;
        /// ResetPaymentIntervalProperties restores them on Cancel.
        /// </summary>
        int previousPaymentInterval, paymentInterval;
        string previousselectedIntervalOption, selectedIntervalOption;
        bool isIntervalPickerVisible;

        bool isConfirmOneTimeVisible;

        bool isConfirmMakeOneTime;

        /// <summary>
        /// Each assignment recomputes IsConfirmOneTimeVisible and starts
        /// CheckConflictsInSchedulePayment without awaiting it, so the server check can finish
        /// after the property-changed event.
        /// </summary>
        public int PaymentInterval
        {
            set
            {
                paymentInterval = value;
                EnableMakeOneTimePayment();
                CheckConflictsInSchedulePayment();
                OnPropertyChanged(nameof(PaymentInterval));
            }
            get { return paymentInterval; }
        }

        public List<string> PaymentIntervalOptions { get; set; }

        /// <summary>
        /// Changing the option swaps the list of day values the picker offers and shows or hides
        /// the picker.
        /// </summary>
        public string SelectedIntervalOption
        {
            set
            {
                selectedIntervalOption = value;
                IntervalOptionChanged();
                OnPropertyChanged(nameof(SelectedIntervalOption));
            }
            get { return selectedIntervalOption; }
        }


        public bool IsIntervalPickerVisible
        {
            set
            {
                isIntervalPickerVisible = value;
                OnPropertyChanged(nameof(IsIntervalPickerVisible));
            }
            get { return isIntervalPickerVisible; }
        }

        public bool IsConfirmOneTimeVisible
        {
            set
            {
                isConfirmOneTimeVisible = value;
                OnPropertyChanged(nameof(IsConfirmOneTimeVisible));
            }
            get
            {
                return isConfirmOneTimeVisible;
            }
        }

        /// <summary>
        /// The Schedule command is refreshed only when the value actually changes, because
        /// CanExecuteAutoPayment reads this checkbox. PropertyChanged is raised on every
        /// assignment.
        /// </summary>
        public bool IsConfirmMakeOneTime
        {
            set
            {
                if (isConfirmMakeOneTime != value)
                {
                    isConfirmMakeOneTime = value;
                    RaiseAutoPaymentCommand();
                }
                OnPropertyChanged(nameof(IsConfirmMakeOneTime));
            }
            get
            {
                return isConfirmMakeOneTime;
            }
        }

        private bool isShowCurrentPreimumOneTime;

        /// <summary>
        /// A real change reruns IntervalOptionChanged, which resets the picker list and its
        /// visibility for the current option.
        /// </summary>
        public bool IsShowCurrentPreimumOneTime
        {
            get { return isShowCurrentPreimumOneTime; }
            set
            {
                if (isShowCurrentPreimumOneTime != value)
                {
                    isShowCurrentPreimumOneTime = value;
                    IntervalOptionChanged();
                }
                OnPropertyChanged(nameof(IsShowCurrentPreimumOneTime));
            }
        }


        bool isRecurringOverride;

        public bool IsRecurringOverride
        {
            set
            {
                isRecurringOverride = value;
                OnPropertyChanged(nameof(IsRecurringOverride));
            }
            get
            {
                return isRecurringOverride;
            }
        }

        List<int> paymentIntervals;


        /// <summary>
        /// Compares list references, so assigning the same list instance raises no notification.
        /// </summary>
        public List<int> PaymentIntervals
        {
            set
            {
                if (paymentIntervals != value)
                {
                    paymentIntervals = value;
                    OnPropertyChanged(nameof(PaymentIntervals));
                }
            }
            get { return paymentIntervals; }
        }

        /// <summary>
        /// Enumerable.Range(1, 30) gives days 1 through 30 for the day-of-month option.
        /// </summary>
        List<int> MonthDaysList = Enumerable.Range(1, 30).ToList();

        /// <summary>
        /// Enumerable.Range(0, 31) gives 0 through 30 days before the due date; 0 means paying on
        /// the due date itself.
        /// </summary>
        List<int> BeforeDuesList = Enumerable.Range(0, 31).ToList();

        /// <summary>
        /// The open one-time statement. GetOneTimeStatements assigns the backing field directly, so
        /// binding to OneTimePaymentDue is not notified of that load.
        /// </summary>
        PaymentDue oneTimePaymentDue;
        public PaymentDue OneTimePaymentDue
        {
            get { return oneTimePaymentDue; }
            set {
                oneTimePaymentDue = value;
                OnPropertyChanged(nameof(OneTimePaymentDue));
            }

        }

        /// <summary>
        /// Last response from the date-conflict endpoint. A "null" body leaves the previous value
        /// in place.
        /// </summary>
        DateConflictsScheduleRecurringSetting dateConflictsScheduleRecurringSetting;

        public DateConflictsScheduleRecurringSetting DateConflictsScheduleRecurringSetting
        {
            get { return dateConflictsScheduleRecurringSetting; }
            set
            {
                dateConflictsScheduleRecurringSetting = value;
                OnPropertyChanged(nameof(DateConflictsScheduleRecurringSetting));
            }

        }

        bool isShowRecurringDayOfPaymentIntervalMessage;

        public bool IsShowRecurringDayOfPaymentIntervalMessage
        {
            get { return isShowRecurringDayOfPaymentIntervalMessage; }
            set
            {
                isShowRecurringDayOfPaymentIntervalMessage = value;
                OnPropertyChanged(nameof(IsShowRecurringDayOfPaymentIntervalMessage));
            }
        }

        bool isUpdateRecurringSettings;

        /// <summary>
        /// Each assignment recomputes IsWillNotAffect and IsWillNotPay from the current flags.
        /// </summary>
        public bool IsUpdateRecurringSettings
        {
            get { return isUpdateRecurringSettings; }
            set
            {
                isUpdateRecurringSettings = value;
                OnPropertyChanged(nameof(IsUpdateRecurringSettings));
                RaiseIsUpdateRecurringSettingsProperties();
            }
        }

        bool isWillNotPay;

        public bool IsWillNotPay
        {
            get { return isWillNotPay; }
            set
            {
                isWillNotPay = value;
                OnPropertyChanged(nameof(IsWillNotPay));
            }
        }

        bool isWillNotAffect;

        public bool IsWillNotAffect
        {
            get { return isWillNotAffect; }
            set
            {
                isWillNotAffect = value;
                OnPropertyChanged(nameof(IsWillNotAffect));
            }
        }

        bool isChangeDayofPaymentInterval;

        public bool IsChangeDayofPaymentInterval
        {
            get { return isChangeDayofPaymentInterval; }
            set
            {
                isChangeDayofPaymentInterval = value;
                OnPropertyChanged(nameof(IsChangeDayofPaymentInterval));
            }
        }

        bool isFromChangeDayOfPayment;

        /// <summary>
        /// True only in edit mode when a positive interval differs from the baseline's
        /// DayofPayInterval; it is set in CheckConflictsInSchedulePayment.
        /// </summary>
        public bool IsFromChangeDayOfPayment
        {
            get { return isFromChangeDayOfPayment; }
            set
            {
                isFromChangeDayOfPayment = value;
                OnPropertyChanged(nameof(IsFromChangeDayOfPayment));
            }
        }

        List<string> _EffectivePeriodList;
        /// <summary>
        /// Picker labels. PeriodSelect is not put into EffectivePeriodList, and PeriodDate is
        /// reached only when a stored enrollment has a real end date.
        /// </summary>
        const string PeriodSelect = "Select Effective Period";
        const string PeriodUntilCancelled = "Until Cancelled";
        const string PeriodMaxPayments = "Total Number of Payments";
        const string PeriodDate = "Until Date";

        public List<string> EffectivePeriodList
        {
            set
            {
                _EffectivePeriodList = value;
                OnPropertyChanged(nameof(EffectivePeriodList));
            }
            get { return _EffectivePeriodList; }
        }

        string effectivePeriod;
        string previousSelectedEffectivePeriod;
        /// <summary>
        /// Summary text written on Done, for example "12 number of payments". Schedule stays
        /// disabled while it is empty. Each assignment also refreshes CanExecute and, in edit mode,
        /// the subscription check.
        /// </summary>
        public string EffectivePeriod
        {
            set
            {
                effectivePeriod = value;
                OnEnableMakePayment();
                OnPropertyChanged(nameof(EffectivePeriod));
            }
            get { return effectivePeriod; }
        }

        string _SelectedEffectivePeriod;

        /// <summary>
        /// The raw picker choice; EffectivePeriodOptionChanged shows the matching input for it.
        /// </summary>
        public string SelectedEffectivePeriod
        {
            set
            {
                _SelectedEffectivePeriod = value;
                EffectivePeriodOptionChanged();
                OnPropertyChanged(nameof(SelectedEffectivePeriod));
            }
            get { return _SelectedEffectivePeriod; }
        }

        DateTime untilDate = DateTime.Today;
        DateTime previousUntilDate;

        public DateTime UntilDate
        {
            set
            {
                untilDate = value;
                RaiseEffectivePeriodCommand();
                OnPropertyChanged(nameof(UntilDate));
            }
            get { return untilDate; }
        }
        int previousMaximumPayments;
        string maximumPayments;



        /// <summary>
        /// Raw text from the count entry. CanExecuteEffectivePeriod validates it with TryParse;
        /// Done and the snapshots convert it with Convert.ToInt32, which gives 0 for null.
        /// </summary>
        public string MaximumPayments
        {
            set
            {
                maximumPayments = value;
                RaiseEffectivePeriodCommand();
                OnPropertyChanged(nameof(MaximumPayments));
            }
            get
            {
                return maximumPayments;
            }
        }

        bool isDatePickerVisible;

        public bool IsDatePickerVisible
        {
            set
            {
                isDatePickerVisible = value;
                OnPropertyChanged(nameof(IsDatePickerVisible));
            }
            get { return isDatePickerVisible; }
        }

        bool isMaxPaymentsEntryVisible;

        public bool IsMaxPaymentsEntryVisible
        {
            set
            {
                isMaxPaymentsEntryVisible = value;
                OnPropertyChanged(nameof(IsMaxPaymentsEntryVisible));
            }
            get { return isMaxPaymentsEntryVisible; }
        }

        string _SelectedPaymentAmount;

        const string AnnualPay = "Annual Payment";
        const string TotalDue = "Total Amount Due";
        const string MinimumDue = "Minimum Amount Due";

        string _AnnualPaymentInfo;

        public string AnnualPaymentInfo
        {
            get { return _AnnualPaymentInfo; }
            set
            {
                _AnnualPaymentInfo = value;
                OnPropertyChanged(nameof(AnnualPaymentInfo));
            }
        }

        string _TotalAmountDueInfo;

        public string TotalAmountDueInfo
        {
            get { return _TotalAmountDueInfo; }
            set
            {
                _TotalAmountDueInfo = value;
                OnPropertyChanged(nameof(TotalAmountDueInfo));
            }
        }

        string _MinimumAmountDueInfo;

        public string MinimumAmountDueInfo
        {
            get { return _MinimumAmountDueInfo; }
            set
            {
                _MinimumAmountDueInfo = value;
                OnPropertyChanged(nameof(MinimumAmountDueInfo));
            }
        }

        /// <summary>
        /// Unlike the interval and the period, the amount is committed to
        /// RecurringEnrollment.AmountType at once, through SetAmountToAPI, on every assignment.
        /// </summary>
        public string SelectedPaymentAmount
        {
            set
            {
                _SelectedPaymentAmount = value;
                SetAmountToAPI();
                OnEnableMakePayment();
                OnPropertyChanged(nameof(SelectedPaymentAmount));
            }
            get { return _SelectedPaymentAmount; }
        }

        bool isAlertOpenState;

        /// <summary>
        /// Guards ShowAcknowledgementAlert so a second conflict response cannot open another alert
        /// while one is showing.
        /// </summary>
        public bool IsAlertOpenState
        {
            set
            {
                isAlertOpenState = value;
                OnPropertyChanged(nameof(IsAlertOpenState));
            }
            get { return isAlertOpenState; }
        }



        public RecurringEnrollment RecurringEnrollment { get; set; }
        public RecurringEnrollment EditRecurringEnrollment { get; set; }

        /// <summary>
        /// Fetches the current one-time statement. It sets IsShowCurrentPreimumOneTime when the
        /// chosen recurring date for that statement has already passed. This method only ever sets
        /// the flag to true and never clears it. A null response or a "null" body clears
        /// oneTimePaymentDue.
        /// </summary>
        private async Task GetOneTimeStatements()
        {
            IsBusy = true;

            CaldazaResponseMessage mpiresponse = null;

            mpiresponse = await CaldazaServiceHandler.HttpClientGetAsync(API_PAYMENTDUES_ONETIMEPAYMENT, PageTitle);

            if (mpiresponse != null)
            {
                var result = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();

                // A literal "null" body is the JSON null value, meaning there is no open
                // statement.
                if (result != null && result != "null")
                {
                    oneTimePaymentDue = JsonConvert.DeserializeObject<PaymentDue>(result);

                    // Only unpaid statements (empty PaymentStatus) that carry a statement number
                    // are tested.
                    if (string.IsNullOrEmpty(oneTimePaymentDue.PaymentStatus)
                        && oneTimePaymentDue.StatementNumber != null)
                    {
                        if (selectedIntervalOption == IntervalBeforeDue)
                        {
                            // Before-due case. With a due date on day 20 and an interval of 5, the
                            // recurring date is day 15. If today is day 17, then 15 < 17, so the
                            // recurring payment comes too late for this statement.
                            if (OneTimePaymentDue.PaymentDueDate.AddDays(PaymentInterval * -1) < DateTime.Today)
                            {
                                IsShowCurrentPreimumOneTime = true;
                            }
                        }
                        else if (selectedIntervalOption == IntervalMonth)
                        {
                            // Day-of-month case. The day is clamped to the month's length, so day
                            // 30 becomes day 28 in a 28-day February. The flag is set when this
                            // month's date has passed and the next month's date falls after the
                            // due date.
                            var PaymentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Math.Min(PaymentInterval, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)));
                            if (PaymentDate < DateTime.Today
                                && PaymentDate.AddMonths(1) > OneTimePaymentDue.PaymentDueDate)
                            {
                                IsShowCurrentPreimumOneTime = true;
                            }
                        }
                    }
                    IsBusy = false;

                }
                else
                {
                    oneTimePaymentDue = null;
                    IsBusy = false;
                }
            }
            else
            {
                oneTimePaymentDue = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks the server whether the chosen day conflicts with a scheduled payment. The parameter
        /// shadows the PaymentInterval property. Both message flags are cleared first, so they stay
        /// false when the check is skipped: interval 0, no statement, or no statement number.
        /// </summary>
        private async Task GetIsDateConflictsInScheduledPayment(string mode, int PaymentInterval)
        {
            IsConfirmOneTimeVisible = false;
            IsShowRecurringDayOfPaymentIntervalMessage = false;
            if (PaymentInterval > 0 && oneTimePaymentDue != null && oneTimePaymentDue.StatementNumber != null == true)
            {
                IsBusy = true;

                CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(
                    string.Format(API_CHECKISDATECONFLICTSINSCHEDULEPAYMENT, mode, PaymentInterval), PageTitle);

                if (response != null)
                {
                    var result = await response.HttpResponseMessage.Content.ReadAsStringAsync();

                    if (result != null && result != "null")
                    {
                        // When the body is "null", the earlier
                        // DateConflictsScheduleRecurringSetting stays in place and is tested
                        // below.
                        DateConflictsScheduleRecurringSetting = JsonConvert.DeserializeObject<DateConflictsScheduleRecurringSetting>(result);
                    }

                    if (DateConflictsScheduleRecurringSetting != null && DateConflictsScheduleRecurringSetting.ShowMessage)
                    {
                        IsConfirmOneTimeVisible = true;
                        // The backing field is written directly, so no PropertyChanged is raised
                        // for IsChangeDayofPaymentInterval; ShowAcknowledgementAlert still reads
                        // the new value.
                        if (mode == "Edit" && IsFromChangeDayOfPayment)
                        {
                            isChangeDayofPaymentInterval = true;
                        }
                        else
                        {
                            isChangeDayofPaymentInterval = false;
                        }
                        // A ScheduledDate other than null or "NA" means a payment is already
                        // scheduled. The day-of-interval message is shown and the update flag
                        // cleared before the alert computes its flags from them.
                        if (DateConflictsScheduleRecurringSetting.ScheduledDate != null && DateConflictsScheduleRecurringSetting.ScheduledDate != "NA")
                        {
                            IsShowRecurringDayOfPaymentIntervalMessage = true;
                            IsUpdateRecurringSettings = false;
                            ShowAcknowledgementAlert(mode, DateConflictsScheduleRecurringSetting);
                        }
                        else
                        {
                            ShowAcknowledgementAlert(mode, DateConflictsScheduleRecurringSetting);
                        }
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
        }


        /// <summary>
        /// Computes the two message flags and then, if no alert is open and NavigationPageTitle
        /// equals "Interval", shows a one-button acknowledgement. This class sets the title only to
        /// "Payment" or "Recurring", so the alert appears only after another page has set it to
        /// "Interval".
        /// </summary>
        private async void ShowAcknowledgementAlert(string mode, DateConflictsScheduleRecurringSetting response)
        {
            // IsWillNotAffect is true when not updating, the day was changed and the day message
            // is shown. IsWillNotPay is true when not updating and no day message is shown.
            IsWillNotAffect = (IsUpdateRecurringSettings == false && IsChangeDayofPaymentInterval == true && IsShowRecurringDayOfPaymentIntervalMessage == true) ? true : false;
            IsWillNotPay = (IsUpdateRecurringSettings == false && IsShowRecurringDayOfPaymentIntervalMessage == false) ? true : false;

            if (IsAlertOpenState == false && NavigationPageTitle == "Interval")
            {
                IsAlertOpenState = true;
                // The Replace chain binds only to the edit template, because member access binds
                // tighter than ?:. Add mode, or an empty ScheduledDate, gets the plain text.
                // Otherwise, a DayofPayInterval of 5 gives "were 5 days before due" and the dates
                // are filled from the response strings.
                await ConfirmMessage(
                    string.Empty,
                    mode == "Add" || response.ScheduledDate == "" ? ALERT_PAYMENT_ACKNOWLEDGE_CONTENT : ALERT_SCHEDULE_PAYMENT_EDIT_ACKNOWLEDGE_CONTENT
                        .Replace("$numberofdaysbeforeduedatevalue", response.DayofPayInterval.ToString())
                         .Replace("$statementduedate", response.PaymentDueDate)
                         .Replace("$paymentdate", response.ScheduledDate)
                         .Replace("$paymentdate", response.ScheduledDate),
                    StringResources.ALERT_BUTTON_OK, () =>
                    {
                        // Closing the alert clears the guard so a later conflict can show it
                        // again.
                        IsAlertOpenState = false;
                        return;
                    });
            }

        }


        #region commands

        /// <summary>
        /// Bound by the recurring pages. Each page passes a string parameter that selects the
        /// action in the matching handler.
        /// </summary>
        public Command AutoPaymentCommand { get; set; }
        public Command PaymentIntervalCommand { get; set; }
        public Command EffectivePeriodCommand { get; set; }
        public Command AutoPaymentAmountCommand { get; set; }
        public Command PaymentDisclaimerCommand { get; set; }


        private void InitCommand()
        {
            // PaymentCommand from the base class and AutoPaymentCommand are the same instance, so
            // shared base-page bindings reach OnAutoPaymentCommand.
            PaymentCommand = AutoPaymentCommand = new Command(OnAutoPaymentCommand, CanExecuteAutoPayment);
            PaymentIntervalCommand = new Command(OnPaymentIntervalCommand, CanExecutePaymentInterval);
            EffectivePeriodCommand = new Command(OnEffectivePeriodCommand, CanExecuteEffectivePeriod);
            AutoPaymentAmountCommand = new Command(OnAutoPaymentAmountCommand);
            PaymentDisclaimerCommand = new Command(OnPaymentDisclaimerCommand);
        }

        /// <summary>
        /// Called from the property setters. It refreshes Schedule's CanExecute and, for edits,
        /// starts the subscription check without awaiting its Task.
        /// </summary>
        protected override void OnEnableMakePayment()
        {
            if (AutoPaymentCommand != null)
            {
                AutoPaymentCommand.ChangeCanExecute();
            }
            if (EditRecurringEnrollment != null)
            {
                showIsDateConflictsWithUpdateRecurringSettingMessage();
            }
        }

        /// <summary>
        /// Handles the amount pages. "Info" and "Annual" push explanation pages. "Due" and
        /// "Minimum" store the choice, which updates AmountType, and return to the form.
        /// </summary>
        private void OnAutoPaymentAmountCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Info":
                    Navigation.PushAsync(new AutoPaymentTypeInfo(this));
                    break;
                case "Annual":
                    Navigation.PushAsync(new AnnualPaymentDisclaimer(this));
                    break;
                case "Due":
                    SelectedPaymentAmount = TotalDue;
                    Navigation.PopAsync();
                    break;
                case "Minimum":
                    SelectedPaymentAmount = MinimumDue;
                    Navigation.PopAsync();
                    break;

            }
        }

        /// <summary>
        /// Only the before-due option is offered. Selecting it here also fills PaymentIntervals
        /// with 0–30 through IntervalOptionChanged.
        /// </summary>
        private void SetPaymentIntervalOptions()
        {
            PaymentIntervalOptions = new List<string> { IntervalBeforeDue };
            SelectedIntervalOption = IntervalBeforeDue;
        }

        /// <summary>
        /// Shows the picker with the day list for the chosen option, or hides it for null or any
        /// other label, then refreshes the Done button.
        /// </summary>
        private void IntervalOptionChanged()
        {

            IsIntervalPickerVisible = true;
            if (selectedIntervalOption == IntervalBeforeDue) { PaymentIntervals = BeforeDuesList; }
            else if (selectedIntervalOption == IntervalMonth) { PaymentIntervals = MonthDaysList; }
            else { IsIntervalPickerVisible = false; };
            RaisePaymentIntervalCommand();
        }

        /// <summary>
        /// Shows the one-time confirmation when an unpaid statement (PaymentStatus null) would be
        /// missed by the before-due date. Example: due day 20, interval 10, today day 12 gives 10
        /// &lt; 12, so it is shown. The day-of-month option always hides it.
        /// </summary>
        private void EnableMakeOneTimePayment()
        {

            if (OneTimePaymentDue != null
                && oneTimePaymentDue.StatementNumber != null == true
                && oneTimePaymentDue.PaymentStatus == null)
            {
                if (selectedIntervalOption == IntervalBeforeDue)
                {
                    if (OneTimePaymentDue.PaymentDueDate.AddDays(PaymentInterval * -1) < DateTime.Today)
                    {
                        IsConfirmOneTimeVisible = true;
                    }
                    else
                    {
                        IsConfirmOneTimeVisible = false;
                    }
                }
                else
                {
                    IsConfirmOneTimeVisible = false;
                }
            }
            else
            {
                IsConfirmOneTimeVisible = false;
            }
            RaisePaymentIntervalCommand();
        }

        /// <summary>
        /// Only "Done" is gated; "Cancel" is always allowed. The before-due option accepts 0 or
        /// more days, and the day-of-month option needs at least 1.
        /// </summary>
        private bool CanExecutePaymentInterval(object obj)
        {
            if (obj.ToString() == "Done")
            {
                if (selectedIntervalOption == IntervalBeforeDue)
                {
                    if (SelectedIntervalOption == IntervalBeforeDue && PaymentInterval >= 0)
                    {
                        return true;
                    }
                    else if (SelectedIntervalOption == IntervalBeforeDue && PaymentInterval >= 0)
                    {
                        return true;
                    }
                    return false;
                }
                else if (selectedIntervalOption == IntervalMonth)
                {
                    if (SelectedIntervalOption == IntervalMonth && PaymentInterval > 0)
                    {
                        return true;
                    }
                    else if (SelectedIntervalOption == IntervalMonth && PaymentInterval > 0)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// "Cancel" restores the snapshot and "Done" commits it; both then close the interval page.
        /// </summary>
        private void OnPaymentIntervalCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Cancel":
                    ResetPaymentIntervalProperties();
                    Navigation.PopAsync();
                    break;
                case "Done":
                    DonePaymentInterval();
                    Navigation.PopAsync();
                    break;
            }
        }

        private void RaisePaymentIntervalCommand()
        {
            if (PaymentIntervalCommand != null)
            {
                PaymentIntervalCommand.ChangeCanExecute();
            }
        }
        private void RaiseAutoPaymentCommand()
        {
            if (AutoPaymentCommand != null)
            {
                AutoPaymentCommand.ChangeCanExecute();
            }
        }
        /// <summary>
        /// Restores the values saved when the page opened. The setters fire again, including a new
        /// conflict check for the restored day.
        /// </summary>
        public void ResetPaymentIntervalProperties()
        {
            SelectedIntervalOption = previousselectedIntervalOption;
            PaymentInterval = previousPaymentInterval;
        }
        /// <summary>
        /// Commits the picker to display text and the API fields. Examples: 0 gives "0 Day Before
        /// Due Date", 1 gives "1 Day Before Due Date", 3 gives "3 Days Before Due Date", and day 15
        /// monthly gives "Day 15 of the month". The snapshot is updated so a later Cancel returns
        /// to these committed values.
        /// </summary>
        private void DonePaymentInterval()
        {
            if (PaymentInterval >= 0)
            {
                if (SelectedIntervalOption == IntervalBeforeDue)
                {
                    if (PaymentInterval == 0 || PaymentInterval == 1)
                    {
                        SelectedPaymentInterval = string.Format("{0} Day Before Due Date", PaymentInterval);
                    }
                    else
                    {
                        SelectedPaymentInterval = string.Format("{0} Days Before Due Date", PaymentInterval);
                    }
                    RecurringEnrollment.PayInterval = apiIntervalBeforeDue;

                }
                else if (SelectedIntervalOption == IntervalMonth)
                {
                    SelectedPaymentInterval = string.Format("Day {0} of the month", PaymentInterval);
                    RecurringEnrollment.PayInterval = apiIntervalMonth;
                }


            }

            // DayofPayInterval and the snapshots are written after the if block, whatever branch
            // ran.
            RecurringEnrollment.DayofPayInterval = PaymentInterval;
            previousPaymentInterval = PaymentInterval;
            previousselectedIntervalOption = selectedIntervalOption;
        }

        /// <summary>
        /// Equals int.MaxValue. With MaxDate, it marks an enrollment with no payment limit ("Until
        /// Cancelled").
        /// </summary>
        private const int MaxPayments = 2147483647;

        /// <summary>
        /// Decides whether the chosen day needs a server conflict check. Add mode checks any
        /// positive day. Edit mode checks only a positive day that differs from the baseline:
        /// baseline 5 and new 7 triggers a check, while 5 or 0 does not.
        /// </summary>
        private async Task CheckConflictsInSchedulePayment()
        {
            // setup ui for add/edit
            string mode = EditRecurringEnrollment == null ? "Add" : "Edit";
            IsFromChangeDayOfPayment = mode == "Edit" && PaymentInterval > 0 && PaymentInterval != Convert.ToInt32(EditRecurringEnrollment.DayofPayInterval) ? true : false;
            if ((mode == "Add" && PaymentInterval > 0) || IsFromChangeDayOfPayment)
            {
                await GetIsDateConflictsInScheduledPayment(mode, PaymentInterval);
            }
        }

        /// <summary>
        /// Saves the current interval before opening the page so that Cancel can restore it.
        /// </summary>
        void NavigatePaymentIntervalPage()
        {

            previousPaymentInterval = PaymentInterval;
            previousselectedIntervalOption = selectedIntervalOption;
            Navigation.PushAsync(new AutoPaymentInterval(this));
        }

        #endregion

        #region Select Effective Period

        /// <summary>
        /// Offers only the unlimited and count options. The null selection leaves nothing chosen,
        /// so Done stays disabled.
        /// </summary>
        private void SetEffectivePeriodOptions()
        {
            EffectivePeriodList = new List<string> { PeriodUntilCancelled, PeriodMaxPayments };

            SelectedEffectivePeriod = null;  // setting default value of picker

        }

        /// <summary>
        /// Shows only the input for the chosen period type, refreshes Done, and in edit mode reruns
        /// the subscription check.
        /// </summary>
        private void EffectivePeriodOptionChanged()
        {
            IsDatePickerVisible = false;
            IsMaxPaymentsEntryVisible = false;
            if (SelectedEffectivePeriod == PeriodMaxPayments) { IsMaxPaymentsEntryVisible = true; }
            else if (SelectedEffectivePeriod == PeriodDate) { IsDatePickerVisible = true; }
            RaiseEffectivePeriodCommand();
            if (EditRecurringEnrollment != null)
            {
                showIsDateConflictsWithUpdateRecurringSettingMessage();
            }

        }


        /// <summary>
        /// Only "Done" is gated. "Until Cancelled" always passes. A count must parse as a positive
        /// int: "12" passes, while "0" and "abc" fail. A date may not be before today.
        /// </summary>
        private bool CanExecuteEffectivePeriod(object obj)
        {
            if (obj.ToString() == "Done")
            {
                if (SelectedEffectivePeriod == PeriodUntilCancelled) { return true; }
                else if (SelectedEffectivePeriod == PeriodMaxPayments && !String.IsNullOrEmpty(MaximumPayments) && int.TryParse(MaximumPayments, out var enteredMaxPayments) && enteredMaxPayments > 0) { return true; }
                else if (SelectedEffectivePeriod == PeriodDate && UntilDate >= DateTime.Today) { return true; }
                return false;
            }
            return true;
        }

        private void OnEffectivePeriodCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Cancel":
                    ResetEffectivePeriodProperties();
                    Navigation.PopAsync();
                    break;
                case "Done":
                    DoneEffectivePeriod();
                    Navigation.PopAsync();
                    break;
            }
        }

        private void RaiseEffectivePeriodCommand()
        {
            if (EffectivePeriodCommand != null)
            {
                EffectivePeriodCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Restores the snapshot. A saved count of 0 comes back as the text "0".
        /// </summary>
        public void ResetEffectivePeriodProperties()
        {
            SelectedEffectivePeriod = previousSelectedEffectivePeriod;
            UntilDate = previousUntilDate;
            MaximumPayments = Convert.ToString(previousMaximumPayments);

        }

        /// <summary>
        /// Encodes the choice into the enrollment. Unlimited sets int.MaxValue and MaxDate, a count
        /// sets that number and MaxDate, and a date sets int.MaxValue and that date.
        /// SetEffectivePeriodFromAPI relies on these sentinels to decode the period. The date uses
        /// quoted slashes, so they stay "/" under any culture.
        /// </summary>
        private void DoneEffectivePeriod()
        {
            if (SelectedEffectivePeriod == PeriodUntilCancelled)
            {
                EffectivePeriod = PeriodUntilCancelled;
                RecurringEnrollment.MaxNumPayments = MaxPayments;
                RecurringEnrollment.EndDate = MaxDate;
            }
            else if (SelectedEffectivePeriod == PeriodMaxPayments)
            {
                EffectivePeriod = string.Format("{0} number of payments", MaximumPayments);
                RecurringEnrollment.MaxNumPayments = Convert.ToInt32(MaximumPayments);
                RecurringEnrollment.EndDate = MaxDate;
            }
            else if (SelectedEffectivePeriod == PeriodDate)
            {
                EffectivePeriod = string.Format("Until Date: {0}", UntilDate.ToString("MM'/'dd'/'yyyy"));
                RecurringEnrollment.MaxNumPayments = MaxPayments;
                RecurringEnrollment.EndDate = UntilDate;
            }
            previousSelectedEffectivePeriod = SelectedEffectivePeriod;
            previousUntilDate = UntilDate;
            // Convert.ToInt32 of a null count gives 0, so the unlimited choice stores 0 here.
            previousMaximumPayments = Convert.ToInt32(MaximumPayments);
            if (EditRecurringEnrollment != null)
            {
                showIsDateConflictsWithUpdateRecurringSettingMessage();
            }
        }

        /// <summary>
        /// Recomputes the message flags with the same rules as ShowAcknowledgementAlert.
        /// </summary>
        public void RaiseIsUpdateRecurringSettingsProperties()
        {
            IsWillNotAffect = (IsUpdateRecurringSettings == false && IsChangeDayofPaymentInterval == true && IsShowRecurringDayOfPaymentIntervalMessage == true) ? true : false;
            IsWillNotPay = (IsUpdateRecurringSettings == false && IsShowRecurringDayOfPaymentIntervalMessage == false) ? true : false;
        }

        /// <summary>
        /// Saves the period values before pushing the page. A null count is saved as 0.
        /// </summary>
        protected async void NavigateEffectivePeriodPage()
        {
            previousSelectedEffectivePeriod = SelectedEffectivePeriod;
            previousUntilDate = UntilDate;
            previousMaximumPayments = Convert.ToInt32(MaximumPayments);
            await Navigation.PushAsync(new AutoEffectivePeriodPage(this));
        }

        #endregion

        /// <summary>
        /// Central dispatcher for the recurring pages; the string parameter names the button
        /// pressed.
        /// </summary>
        private void OnAutoPaymentCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "PaymentInterval":
                    NavigatePaymentIntervalPage();
                    break;
                case "PaymentMethod":
                    NavigatePaymentMethodsPage();
                    break;
                case "EffectivePeriod":
                    NavigateEffectivePeriodPage();
                    break;
                case "PaymentAmountType":
                    Navigation.PushAsync(new AutoPaymentAmountPage(this));
                    break;

                case "Schedule":
                    ConfirmSchedule();
                    break;

                case "Confirm":
                    ScheduleAutoPay();
                    break;

                case "Edit":
                case "No Changes":
                    Navigation.PopAsync();
                    break;
                case "Cancel":
                    // In the edit flow, Cancel asks before discarding changes; otherwise it simply
                    // goes back.
                    if (CallFromPage == "EditAutoPay")
                    {
                        ShowConfirmCancelEdit();
                    }
                    else
                    {
                        Navigation.PopAsync();
                    }
                    break;
                case "AddPayment":
                    ShowPaymentOpions();
                    break;
                case "EditAutoPay":
                    // Marks the edit flow, which changes the behaviour of Cancel, ConfirmSchedule
                    // and ScheduleAutoPay.
                    CallFromPage = "EditAutoPay";
                    Navigation.PushAsync(new AutoPaymentPage(this));
                    break;

                case "Cancel Payment":
                    CancelAutoPay();
                    break;
                case "Receipt":
                    DownloadReceipt();
                    break;

                case "CancelReceipt":
                    DownloadCancelReceipt();
                    break;

                // Replaces the whole navigation root with the premiums page, reusing an existing
                // instance, and records the selected menu in Application.Current.Properties.
                case "Go Back":
                    if (_premiumPage == null)
                    {
                        _premiumPage = new PremiumPage();
                    }
                    NavigationPage.SetHasNavigationBar(_premiumPage, false);
                    Application.Current.MainPage = new NavigationPage(_premiumPage);
                    Application.Current.Properties["SelectedMenu"] = "Premiums";
                    break;

                case "Credit/Debit Card":
                case "Bank Account":
                case "PayPal":
                    NavigatetoAddPaymentMethod(obj.ToString());
                    break;

                case "PaymentMethodCancel":
                    IsShowPaymentMethod = false;
                    break;
            }
        }

        /// <summary>
        /// Before review, checks whether the recurring date falls earlier than an already scheduled
        /// one-time payment. Example: due day 20 and interval 10 give day 10; a one-time payment on
        /// day 15 gives 10 &lt; 15, so the user is prompted, and OK sets IsRecurringOverride. The
        /// check is skipped in the edit flow, and Cancel stays on the form.
        /// </summary>
        async void ConfirmSchedule()
        {
            // new DateTime() equals DateTime.MinValue, the same "no date" value the conditions
            // below test for.
            DateTime OneTimeConfirmScheuledDate = new DateTime();
            if (OneTimePaymentDue != null && OneTimePaymentDue.PaymentDueDate != DateTime.MinValue)
            {
                OneTimeConfirmScheuledDate = OneTimePaymentDue.PaymentDueDate.AddDays(-1 * paymentInterval);
            }

            // Conflicting one time payment setting to recurring setting
            if (OneTimePaymentDue != null
                && OneTimePaymentDue.PaymentDueDate != DateTime.MinValue
                && CallFromPage.Equals("EditAutoPay") == false
                && OneTimePaymentDue.OneTimeScheduledDate != DateTime.MinValue
                && OneTimeConfirmScheuledDate < OneTimePaymentDue.OneTimeScheduledDate
                )
            {
                await ConfirmMessage(string.Empty, CONFIRM_ALERT_OVERWRITE_ONETIMESCHEDULE, StringResources.ALERT_BUTTON_OK, StringResources.CANCEL, async () =>
                 {
                     IsRecurringOverride = true;
                     await Navigation.PushAsync(new AutoPaymentReviewPage(this));
                 }, null);
            }
            else
            {
                IsRecurringOverride = false;
                await Navigation.PushAsync(new AutoPaymentReviewPage(this));
            }
        }

        /// <summary>
        /// Yes leaves the edit page, losing the edits; No does nothing.
        /// </summary>
        async void ShowConfirmCancelEdit()
        {
            await ConfirmMessage(string.Empty, AutoPaymentBaseModel.ALERT_EDITCANCELCONFIRMATION, StringResources.YES, StringResources.NO, () =>
            {
                Navigation.PopAsync();
            }, () =>
            {
                ;
            });
        }

        /// <summary>
        /// Posts a receipt request marked "cancelled" and saves the returned PDF bytes through the
        /// platform IDownloadManager. The file name comes from Content-Disposition through
        /// PdfFileName, or falls back to a default. An empty body shows the unable-to-open alert.
        /// </summary>
        async void DownloadCancelReceipt()
        {
            IsBusy = true;

            string canceldata = JsonConvert.SerializeObject(new AutoPayDocument
            {
                AmountType = SelectedPaymentAmount,
                DayofPayIntervalToDisplay = SelectedPaymentInterval,
                IsAutoPayEnrolledToDisplay = "Active",
                FormattedEndDateToDisplay = EffectivePeriod,
                CancelledAutoPay = "cancelled",
                PaymentMethodID = RecurringEnrollment.PaymentMethodID

            });

            CaldazaResponseMessage mpiresponse = null;

            mpiresponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(
               canceldata,
                "/Payment/AutoConfirmationStatement",
                PageTitle, false);

            if (mpiresponse != null)
            {
                var source = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();


                if (source.Length != 0)
                {
                    string getFileName = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();
                    var reportFileName = !string.IsNullOrEmpty(getFileName) ? getFileName : "AutoPayReceipt.pdf";

                    DependencyService.Get<IDownloadManager>().Download(source, reportFileName, "AlertMorePage");
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel()
                    {
                        Title = string.Empty,
                        Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT
                    });
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as DownloadCancelReceipt, but marked "scheduled" and sent without the payment
        /// method ID.
        /// </summary>
        async void DownloadReceipt()
        {
            IsBusy = true;

            string canceldata = JsonConvert.SerializeObject(new AutoPayDocument
            {
                AmountType = SelectedPaymentAmount,
                DayofPayIntervalToDisplay = SelectedPaymentInterval,
                IsAutoPayEnrolledToDisplay = "Active",
                FormattedEndDateToDisplay = EffectivePeriod,
                CancelledAutoPay = "scheduled"

            });

            CaldazaResponseMessage mpiresponse = null;

            mpiresponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(
               canceldata,
                "/Payment/AutoConfirmationStatement",
                PageTitle, false);

            if (mpiresponse != null)
            {
                var source = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();

                if (source.Length != 0)
                {
                    string getFileName = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();
                    var reportFileName = !string.IsNullOrEmpty(getFileName) ? getFileName : "AutoPayReceipt.pdf";

                    DependencyService.Get<IDownloadManager>().Download(source, reportFileName, "AlertMorePage");
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel()
                    {
                        Title = string.Empty,
                        Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT
                    });
                }
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// For edits where the day was not changed, checks whether changing the payment method,
        /// limit or amount affects a current subscription. For example, going from amount_due to
        /// minimum_due triggers the GET. A "true" body shows the confirmation checkbox unticked,
        /// which blocks Schedule until it is ticked. Any other body hides it, and a null response
        /// leaves the flags as they were.
        /// </summary>
        private async Task showIsDateConflictsWithUpdateRecurringSettingMessage()
        {
            if (EditRecurringEnrollment != null && IsChangeDayofPaymentInterval == false)
            {
                if (EditRecurringEnrollment.PaymentMethodID != SelectedAccount.PaymentMethodId ||
                (EditRecurringEnrollment.MaxNumPayments != MaxPayments && EffectivePeriod == PeriodUntilCancelled) ||
                (SelectedEffectivePeriod == PeriodMaxPayments && maximumPayments != null && EditRecurringEnrollment.MaxNumPayments != Convert.ToInt32(maximumPayments)) || EditRecurringEnrollment.AmountType != RecurringEnrollment.AmountType)
                {
                    IsBusy = true;

                    CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_RECURRINGSUBSCRIPTIONS, PageTitle);

                    if (response != null)
                    {

                        if (await response.HttpResponseMessage.Content.ReadAsStringAsync() == "true")
                        {
                            IsConfirmMakeOneTime = false;
                            IsConfirmOneTimeVisible = true;
                            IsUpdateRecurringSettings = true;
                            RaiseAutoPaymentCommand();
                        }
                        else
                        {
                            IsConfirmOneTimeVisible = false;
                            IsUpdateRecurringSettings = false;
                        }
                    }
                    IsBusy = false;
                }
                else
                {
                    IsConfirmOneTimeVisible = false;
                    IsUpdateRecurringSettings = false;
                }
            }
        }

        /// <summary>
        /// Chooses the warning text from the subscription check, then asks for confirmation. Yes
        /// posts an empty body to the cancel endpoint with the enrollment ID appended, for example
        /// ".../CancelRecurringEnrollment/42". IsBusy stays true while the dialog is open until
        /// either callback clears it.
        /// </summary>
        private async void CancelAutoPay()
        {
            IsBusy = true;
            var ConfirmAlterText = string.Empty;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_RECURRINGSUBSCRIPTIONS, PageTitle);

            if (response != null)
            {

                if (await response.HttpResponseMessage.Content.ReadAsStringAsync() == "true")
                {
                    ConfirmAlterText = ALERT_CANCELRECURRING_MSG;
                }
                else
                {
                    ConfirmAlterText = ALERT_CANCELRECURRING_NOSTATEMENT_MSG;
                }
            }
            await ConfirmMessage(ALERT_TITLE_CANCELRECURRING, ConfirmAlterText, StringResources.YES, StringResources.NO, async () =>
            {
                IsBusy = true;
                var cancelPayId = string.Format("{0}{1}", API_CANCELRECURRINGENROLLMENT, RecurringEnrollment.EnrolledID);
                var cancelResponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(string.Empty, cancelPayId, PageTitle, false);
                if (cancelResponse != null)
                {
                    IsBusy = false;
                    await Navigation.PushAsync(new AutoPaymentCancel(this));
                    // After the push, the item at Count - 2 is the page that was on top before, so
                    // removing it makes Back skip the cancelled enrollment's page.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
                IsBusy = false;
            }, () =>
            {
                IsBusy = false;
            });
        }


        /// <summary>
        /// Sends the enrollment to one endpoint for both add and edit. An existing enrollment
        /// (EnrolledID set) is posted as is. A new one is rebuilt as NewRecurringEnrollment with
        /// IsAutoPayEnrolled true. The account and confirmation flags are copied in first, so both
        /// payloads carry them.
        /// </summary>
        async void ScheduleAutoPay()
        {
            IsBusy = true;
            RecurringEnrollment.PaymentMethodID = SelectedAccount.PaymentMethodId;
            RecurringEnrollment.OneTimePaymentConfirmation = IsConfirmMakeOneTime;
            RecurringEnrollment.IsRecurringOverride = IsRecurringOverride;

            object data = RecurringEnrollment;
            // SpecifyKind marks the start date as UTC without shifting its clock value; only the
            // new-enrollment payload uses it.
            DateTime reStartDate = DateTime.SpecifyKind(RecurringEnrollment.StartDate, DateTimeKind.Utc);

            if (string.IsNullOrEmpty(RecurringEnrollment.EnrolledID))
            {
                data = new NewRecurringEnrollment()
                {
                    AmountType = RecurringEnrollment.AmountType,
                    DayofPayInterval = RecurringEnrollment.DayofPayInterval,
                    EndDate = RecurringEnrollment.EndDate,
                    MaxNumPayments = RecurringEnrollment.MaxNumPayments,
                    PayInterval = RecurringEnrollment.PayInterval,
                    PaymentMethodID = RecurringEnrollment.PaymentMethodID,
                    StartDate = reStartDate,
                    IsAutoPayEnrolled = true,
                    OneTimePaymentConfirmation = IsConfirmMakeOneTime,
                    IsRecurringOverride = IsRecurringOverride
                };
            }
            const string api = API_RECURRINGPAYMENTENROLL;
            // On any non-null response, the confirmation page is pushed and the pages beneath it
            // are removed one at a time from Count - 2. Two are removed normally and three in the
            // edit flow, so Back from confirmation does not return to the review or form pages.
            if (await CaldazaServiceHandler.HttpClientJsonBodyPostAsync
                    (JsonConvert.SerializeObject(data), api, PageTitle, false) != null)
            {
                IsBusy = false;
                await Navigation.PushAsync(new AutoPaymentConfirmationPage(this));
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                if (CallFromPage == "EditAutoPay")
                {
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                }
            }
            IsBusy = false;
        }

        #region Amount type 
        /// <summary>
        /// Server codes for the amount type and interval, translated to and from the display labels
        /// below.
        /// </summary>
        const string apiAnnualPay = "annual_due";
        const string apiTotalDue = "amount_due";
        const string apiMinimumDue = "minimum_due";

        const string apiIntervalBeforeDue = "before_due";
        const string apiIntervalMonth = "monthly";

        /// <summary>
        /// Maps the chosen label to its code. Any other value, including AnnualPay or null, becomes
        /// annual_due.
        /// </summary>
        void SetAmountToAPI()
        {
            switch (SelectedPaymentAmount)
            {
                case TotalDue:
                    RecurringEnrollment.AmountType = apiTotalDue;
                    break;
                case MinimumDue:
                    RecurringEnrollment.AmountType = apiMinimumDue;
                    break;
                default:
                    RecurringEnrollment.AmountType = apiAnnualPay;
                    break;
            }
        }

        /// <summary>
        /// Reverse mapping for a stored enrollment; unknown codes show as the annual label. Setting
        /// SelectedPaymentAmount writes the code back through SetAmountToAPI, and the result is
        /// copied to DetailPaymentAmount for the detail view.
        /// </summary>
        void SetAmountFromAPI()
        {
            switch (RecurringEnrollment.AmountType)
            {
                case apiTotalDue:
                    SelectedPaymentAmount = TotalDue;
                    break;
                case apiMinimumDue:
                    SelectedPaymentAmount = MinimumDue;
                    break;
                default:
                    SelectedPaymentAmount = AnnualPay;
                    break;
            }
            DetailPaymentAmount = SelectedPaymentAmount;
            OnPropertyChanged(nameof(DetailPaymentAmount));
        }
        /// <summary>
        /// Any PayInterval other than before_due is treated as monthly. The text uses the already
        /// assigned PaymentInterval, with the same singular rule as DonePaymentInterval for 0 and
        /// 1.
        /// </summary>
        void SetIntervalOptionFromAPI()
        {
            if (RecurringEnrollment.PayInterval == apiIntervalBeforeDue)
            {
                SelectedIntervalOption = IntervalBeforeDue;
                if (PaymentInterval == 0 || PaymentInterval == 1)
                {
                    DetailPaymentInterval = string.Format("{0} Day Before Due Date", PaymentInterval);
                }
                else
                {
                    DetailPaymentInterval = string.Format("{0} Days Before Due Date", PaymentInterval);
                }
            }
            else
            {
                SelectedIntervalOption = IntervalMonth;
                DetailPaymentInterval = string.Format("Day {0} of the month", PaymentInterval);
            }
            SelectedPaymentInterval = DetailPaymentInterval;
            OnPropertyChanged(nameof(DetailPaymentInterval));
        }

        /// <summary>
        /// Decodes the sentinels. MaxDate with int.MaxValue means unlimited, any real end date
        /// means "Until Date" even if a count is set, and otherwise the stored count is shown.
        /// </summary>
        void SetEffectivePeriodFromAPI()
        {
            if (RecurringEnrollment.EndDate == MaxDate && RecurringEnrollment.MaxNumPayments == MaxPayments)
            {
                EffectivePeriod = PeriodUntilCancelled;
                SelectedEffectivePeriod = PeriodUntilCancelled;
            }
            else if (RecurringEnrollment.EndDate != MaxDate)
            {
                SelectedEffectivePeriod = PeriodDate;
                UntilDate = RecurringEnrollment.EndDate;
                EffectivePeriod = string.Format("Until Date: {0}", UntilDate.ToString("MM'/'dd'/'yyyy"));
            }
            else
            {
                SelectedEffectivePeriod = PeriodMaxPayments;
                MaximumPayments = Convert.ToString(RecurringEnrollment.MaxNumPayments);
                EffectivePeriod = string.Format("{0} number of payments", MaximumPayments);
            }
            DetailEffectivePeriod = EffectivePeriod;
            OnPropertyChanged(nameof(DetailEffectivePeriod));
        }
        /// <summary>
        /// Only "Schedule" is gated. With all four fields set, it is enabled unless the one-time
        /// confirmation is visible and unticked. If a field is missing, IsMakePaymentEnable keeps
        /// its last value, which starts as false.
        /// </summary>
        bool CanExecuteAutoPayment(object obj)
        {
            if (obj != null && obj.ToString().Equals("Schedule"))
            {
                if (SelectedAccount != null && !String.IsNullOrEmpty(SelectedPaymentAmount) && !String.IsNullOrEmpty(EffectivePeriod) && !String.IsNullOrEmpty(SelectedPaymentInterval))
                {
                    IsMakePaymentEnable = true;
                    if (IsConfirmOneTimeVisible && IsConfirmMakeOneTime)
                    {
                        IsMakePaymentEnable = true;
                    }
                    else if (IsConfirmOneTimeVisible && !IsConfirmMakeOneTime)
                    {
                        IsMakePaymentEnable = false;
                    }
                    else if (!IsConfirmOneTimeVisible)
                    {
                        IsMakePaymentEnable = true;
                    }
                }
                return IsMakePaymentEnable;
            }
            return true;
        }

        /// <summary>
        /// On Done, the annual amount is chosen, the amount-type page under the disclaimer is
        /// removed, and the disclaimer is popped, returning straight to the form.
        /// </summary>
        private void OnPaymentDisclaimerCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Cancel":
                    Navigation.PopAsync();
                    break;
                case "Done":
                    SelectedPaymentAmount = AnnualPay;
                    Page previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]; 
                    Navigation.RemovePage(previousPage);
                    Navigation.PopAsync();
                    break;

            }
        }

        #endregion Amount type

        #region Edit Autopayment setter properties

        /// <summary>
        /// Overload used by the edit pages. It writes the backing field so SetAmountToAPI and
        /// OnEnableMakePayment do not run, copies the code directly, and then notifies the binding.
        /// </summary>
        public void SetAmountFromAPI(RecurringEnrollment reenrollment)
        {
            switch (reenrollment.AmountType)
            {
                case apiTotalDue:
                    _SelectedPaymentAmount = TotalDue;
                    break;
                case apiMinimumDue:
                    _SelectedPaymentAmount = MinimumDue;
                    break;
                default:
                    _SelectedPaymentAmount = AnnualPay;
                    break;
            }
            RecurringEnrollment.AmountType = reenrollment.AmountType;
            OnPropertyChanged(nameof(SelectedPaymentAmount));
        }

        /// <summary>
        /// Copies the limit and dates into RecurringEnrollment, but builds the display text from
        /// EditRecurringEnrollment, so it relies on the edit constructor having set that baseline.
        /// UntilDate and MaximumPayments go through their setters, while the other two fields are
        /// written directly.
        /// </summary>
        public void SetEffectivePeriodFromAPI(RecurringEnrollment reenrollment)
        {
            RecurringEnrollment.MaxNumPayments = reenrollment.MaxNumPayments;
            RecurringEnrollment.StartDate = reenrollment.StartDate;
            RecurringEnrollment.EndDate = reenrollment.EndDate;
            if (EditRecurringEnrollment.EndDate == MaxDate && EditRecurringEnrollment.MaxNumPayments == MaxPayments)
            {
                effectivePeriod = PeriodUntilCancelled;
                _SelectedEffectivePeriod = PeriodUntilCancelled;
            }
            else if (EditRecurringEnrollment.EndDate != MaxDate)
            {
                _SelectedEffectivePeriod = PeriodDate;
                UntilDate = EditRecurringEnrollment.EndDate;
                effectivePeriod = string.Format("Until Date: {0}", UntilDate.ToString("MM'/'dd'/'yyyy"));
            }
            else
            {
                _SelectedEffectivePeriod = PeriodMaxPayments;
                MaximumPayments = Convert.ToString(EditRecurringEnrollment.MaxNumPayments);
                effectivePeriod = string.Format("{0} number of payments", MaximumPayments);
            }
            OnPropertyChanged(nameof(EffectivePeriod));
        }

        /// <summary>
        /// Copies the interval fields and builds the text without running the interval setters. The
        /// text always uses the before-due wording, whatever PayInterval holds.
        /// </summary>
        public void SetPaymentInterval(RecurringEnrollment reenrollment)
        {
            RecurringEnrollment.DayofPayInterval = reenrollment.DayofPayInterval;
            RecurringEnrollment.PayInterval =  reenrollment.PayInterval;
            RecurringEnrollment.IsAutoPayEnrolled = reenrollment.IsAutoPayEnrolled;
            if (reenrollment.DayofPayInterval == 0 || reenrollment.DayofPayInterval == 1)
            {
                _SelectedPaymentInterval = string.Format("{0} Day Before Due Date", reenrollment.DayofPayInterval);
            }
            else
            {
                _SelectedPaymentInterval = string.Format("{0} Days Before Due Date", reenrollment.DayofPayInterval);
            }

            OnPropertyChanged(nameof(SelectedPaymentInterval));
        }

        #endregion Edit Autopayment setter properties
    }
}
