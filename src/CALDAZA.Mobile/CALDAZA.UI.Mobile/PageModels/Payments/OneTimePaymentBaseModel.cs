/*
 * View model for the one-time payment flow. It either loads the account's open payment due from
 * the server or takes one passed in when an existing scheduled payment is edited. It then sets the
 * schedule date and the window the date picker allows, and exposes string-parameter commands that
 * the payment pages bind to. The same instance is handed to every page it pushes (schedule,
 * amount, disclaimer, review, confirmation), so PaymentDue, SelectedPaymentAmount,
 * SchedulePaymentDate and the selected account are shared state across the whole flow. MakePayment
 * posts the result as JSON to one of two endpoints and then trims the navigation stack so Back
 * skips the finished steps.
 */
using System;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Controls;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    #region OneTimePaymentBaseModel

    /// <summary>
    /// Page name: OneTimePaymentBaseModel.cs
    /// Screen name: One Time Payment
    /// This is the base model to one time payment screen
    /// </summary>
    public class OneTimePaymentBaseModel : PaymentBaseModel
    {

        #region Members

        /// <summary>
        /// Backing field for PaymentDue property.
        /// </summary>
        private Models.PaymentDue paymentDue;

        /// <summary>
        /// Backing field for PaymentStatusInfoVisible property.
        /// </summary>
        private bool paymentStatusInfoVisible = true;

        /// <summary>
        /// Backing field for IsShowTransactionID property.
        /// </summary>
        private bool isShowTransactionID = true;

        /// <summary>
        /// The backing field for SelectedPaymentAmount
        /// </summary>
        private double? _SelectedPaymentAmount;

        /// <summary>
        /// Used as NavigationPageTitle by both constructors.
        /// </summary>
        private const string PAGETITLE = "Payment";
        /// <summary>
        /// Shown by ShowPreviewPage only when the flow was opened from payment activity and the
        /// chosen date is today.
        /// </summary>
        private const string CONFIRMDATECHANGEINFO = "You've chosen today's date as payment date which will make the payment right away. \nAre you sure you want to continue?";

        /// <summary>
        /// Minimum datetime that can be selected! default is Today.
        /// </summary>
        private DateTime minimumDate = DateTime.Today;
        /// <summary>
        /// Maximum datetime that can be selected! default is Today.
        /// </summary>
        private DateTime maximumDate = DateTime.Today;

        #endregion

        /// <summary>
        /// Gets or sets PaymentDue property.
        /// </summary>
        public Models.PaymentDue PaymentDue
        {
            get
            {
                return paymentDue;
            }
            set
            {
                paymentDue = value;
                // Raises the change on every assignment, even when the same object is set again.
                OnPropertyChanged("PaymentDue");

            }
        }

        /// <summary>
        /// Gets or sets SelectedPaymentAmount
        /// </summary>
        public double? SelectedPaymentAmount
        {
            get
            {
                return _SelectedPaymentAmount;
            }
            set
            {
                _SelectedPaymentAmount = value;
                // Refreshing the command first makes the Make Payment button re-query CanExecute
                // on every amount change, including a reset to null.
                OnEnableMakePayment();
                OnPropertyChanged("SelectedPaymentAmount");
            }
        }

        /// <summary>
        /// Holds Scheduled date in formatted accepted string
        /// </summary>
        private string formattedScheduledDate;

        /// <summary>
        /// Holds Scheduled date in formatted accepted string
        /// </summary>
        public string FormattedScheduledDate
        {
            get
            {
                return formattedScheduledDate;
            }
            set
            {
                // The guard skips the notification when the text is unchanged; the same pattern is
                // used by the other guarded setters below.
                if (formattedScheduledDate != value)
                {
                    formattedScheduledDate = value;
                    OnPropertyChanged("FormattedScheduledDate");
                }
            }
        }

        /// <summary>
        /// Holds the payment status information text
        /// </summary>
        private string paymentStatusInfo;

        /// <summary>
        /// Holds the payment status information text
        /// </summary>
        public string PaymentStatusInfo
        {
            get { return paymentStatusInfo; }
            set
            {
                if (paymentStatusInfo != value)
                {
                    paymentStatusInfo = value;
                    OnPropertyChanged("PaymentStatusInfo");
                }
            }
        }

        /// <summary>
        /// Visible binding for PaymentStatusInfo
        /// </summary>
        public bool PaymentStatusInfoVisible
        {
            get { return paymentStatusInfoVisible; }
            set
            {
                if (paymentStatusInfoVisible != value)
                {
                    paymentStatusInfoVisible = value;
                    OnPropertyChanged("PaymentStatusInfoVisible");
                }
            }
        }

        /// <summary>
        /// Visible binding for transaction ID
        /// </summary>
        public bool IsShowTransactionID
        {
            get
            {
                return isShowTransactionID;
            }
            set
            {
                isShowTransactionID = value;
                OnPropertyChanged("IsShowTransactionID");
            }
        }

        /// <summary>
        /// Holds Transaction ID
        /// </summary>
        private string transactionID;

        /// <summary>
        /// Holds Transaction ID
        /// </summary>
        public string TransactionID
        {
            get
            {
                return transactionID;
            }
            set
            {
                transactionID = value;
                OnPropertyChanged("TransactionID");
            }
        }

        /// <summary>
        /// Holds Scheduled Payment in datetime
        /// </summary>
        private DateTime schedulePaymentDate;

        /// <summary>
        /// Gets or sets DateTime property.
        /// </summary>
        public DateTime SchedulePaymentDate
        {
            get { return schedulePaymentDate; }

            set
            {
                schedulePaymentDate = value;
                // The quoted slashes are literal, so the text is two-digit month, two-digit day
                // and four-digit year whatever the device culture's date separator is. MakePayment
                // sends this string as FormattedPaymentDate.
                FormattedScheduledDate = schedulePaymentDate.ToString("MM'/'dd'/'yyyy");
                OnPropertyChanged("SchedulePaymentDate");
            }
        }

        /// <summary>
        /// Gets the Minimum Date that user can select on date picker
        /// </summary>
        public DateTime MinimumScheduleDate
        {
            get
            {
                return minimumDate;
            }
            set
            {
                if (minimumDate != value)
                {
                    this.minimumDate = value;
                    OnPropertyChanged("MinimumScheduleDate");
                }
            }
        }

        /// <summary>
        /// Gets the Maximum Date that user can select on date picker
        /// </summary>
        public DateTime MaximumScheduleDate
        {
            get
            {
                return maximumDate;
            }
            set
            {
                if (maximumDate != value)
                {
                    this.maximumDate = value;
                    OnPropertyChanged("MaximumScheduleDate");
                }
            }
        }

        /// <summary>
        /// Holds boolean value to show/hide e-mail alert text
        /// </summary>
        public bool IsShowMailAlertText
        {
            get
            {
                return isShowMailAlertText;
            }
            set
            {
                isShowMailAlertText = value;
                OnPropertyChanged("IsShowMailAlertText");
            }
        }

        private const string API_PAYMENTDUES_ONETIMEPAYMENT = "/Payment/PaymentDues/oneTimePayment";
        /// <summary>
        /// The first placeholder is the statement number; the second is "0" or "1", chosen by
        /// DownloadReceipt from IsDuplicatePaymentDueDate.
        /// </summary>
        private const string API_GET_SCHEDULECONFIRMATIONSTATEMENT = "/Payment/ScheduleConfirmationStatement/{0}/{1}";
        private const string API_UPDATEPAYMENTACTIVITY = "/Payment/UpdatePaymentActivity";
        private const string API_ONETIMEPAYMENT = "/Payment/OneTimePayment";

        /// <summary>
        /// Both status texts are shown by InitProperties, which then stops loading early.
        /// </summary>
        private const string ALERT_NOPENDINGDUE = "There is no pending due for this account.";
        private const string ALERT_PAYMENT_ALREADY_SCHEDULED = "Your payment was already scheduled, please visit Payment Activity page to view more information.";

        private const string ALERT_TITLE_UNABLE_CONFIRM_PAYMENT = "Unable to Confirm Payment";
        private const string ALERT_MSG_UNABLE_CONFIRM_PAYMENT = "Check payment settings or call CALDAZA.";

        /// <summary>
        /// These two texts are chosen by comparing SchedulePaymentDate with the due's recurring
        /// PaymentDate, in ShowPreviewPage and ValidateScheduleDate.
        /// </summary>
        private const string CONFIRM_ALERT_LESS_PAYMENTDATE = "The selected payment date is prior to your recurring settings payment date. Your one time payment will be made and recurring settings will apply to the next available unpaid statement";
        private const string CONFIRM_ALERT_GREATER_PAYMENTDATE = "As your recurring payment date is prior to selected payment date, recurring payment will be made.";


        /// <summary>
        /// Holds Cancel commmand for Pyment Preview page
        /// </summary>
        public Command OneTimePaymentCommand
        {
            get;
            set;
        }
        /// <summary>
        /// Holds minimum,due and annual due amount available for the selected payment Method
        /// </summary>
        public Command PaymentAmountCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Holds Annual Caption disclaimer text
        /// </summary>
        public Command PaymentDisclaimerCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Holds  Minimum datetime and Maximum datetime that user can select.
        /// </summary>
        public Command SchedulePaymentCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the logic for date picker save and close commad
        /// </summary>
        public Command PaymentScheduleCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for MenuCommand property.
        /// </summary>
        private ICommand menuCommand;

        /// <summary>
        /// Gets or sets MenuCommand
        /// </summary>
        public ICommand MenuCommand
        {
            get
            {
                return this.menuCommand;
            }

            set
            {
                this.menuCommand = value;
            }

        }
        /// <summary>
        /// Backing field for AnnouncementNextPreviousCommand property.
        /// </summary>
        private ICommand announcementNextPreviousCommand;
        /// <summary>
        /// Backing field for ShowAnnouncementCommand property.
        /// </summary>
        private ICommand showAnnouncementCommand;
        /// <summary>
        /// Backing field for AnnouncementMessageContentCommand property.
        /// </summary>
        private ICommand announcementMessageContentCommand;
        /// <summary>
        /// Gets or sets AnnouncementNextPreviousCommand
        /// </summary>
        public ICommand AnnouncementNextPreviousCommand
        {
            get
            {
                return this.announcementNextPreviousCommand;
            }

            set
            {
                this.announcementNextPreviousCommand = value;
            }
        }
        /// <summary>
        /// Gets or sets ShowAnnouncementCommand
        /// </summary>
        public ICommand ShowAnnouncementCommand
        {
            get
            {
                return this.showAnnouncementCommand;
            }

            set
            {
                this.showAnnouncementCommand = value;
            }
        }
        /// <summary>
        /// Gets or sets AnnouncementMessageContentCommand
        /// </summary>
        public ICommand AnnouncementMessageContentCommand
        {
            get
            {
                return this.announcementMessageContentCommand;
            }

            set
            {
                this.announcementMessageContentCommand = value;
            }
        }

        /// <summary>
        /// Backing field for isShowMailAlertText property.
        /// </summary>
        private bool isShowMailAlertText;

        /// <summary>
        /// Backing field for DuplicatePaymentDueDateInfoVisible property.
        /// </summary>
        private bool duplicatePaymentDueDateInfoVisible = true;

        /// <summary>
        /// Gets or sets DuplicatePaymentDueDateInfoVisible binding to MakePaymentReceipt.xaml
        /// </summary>
        public bool DuplicatePaymentDueDateInfoVisible
        {
            get
            {
                return duplicatePaymentDueDateInfoVisible;
            }
            set
            {
                if (duplicatePaymentDueDateInfoVisible != value)
                {
                    duplicatePaymentDueDateInfoVisible = value;
                    OnPropertyChanged("DuplicatePaymentDueDateInfoVisible");
                }
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        public OneTimePaymentBaseModel()
        {
            // This constructor sets up commands and the title only; it loads no due and never
            // calls InitProperties.
            NavigationPageTitle = PAGETITLE;
            InitCommand();
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            Loaded = true;
        }

        /// <summary>
        /// A non-null paymentDue means an existing scheduled payment is being edited. Null makes
        /// InitProperties fetch the open due from the server.
        /// </summary>
        public OneTimePaymentBaseModel(INavigation navigation, PaymentDue paymentDue = null)
        {
            PaymentDue = paymentDue;
            Navigation = navigation;
            // Must run before SelectedPaymentAmount is assigned below, because that setter calls
            // OneTimePaymentCommand.ChangeCanExecute and the command has to exist by then.
            InitCommand();
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            CheckIfPaypalisEnabled();
            NavigationPageTitle = PAGETITLE;
            SelectedPaymentAmount = null;
            IsMakePaymentEnable = false;
            DisclaimerText = StringResources.PAYMENTAMOUNTDISCLAIMER;
            this.InitProperties();
            // InitProperties is async void and returns at its first await, so Loaded becomes true
            // while the due and the account may still be loading.
            Loaded = true;
        }

        /// <summary>
        /// 
        /// Gets PaymentDue details,
        /// GetSelectedAccount,SchtedulePaymentdate,
        /// 
        /// </summary>
        private async void InitProperties()
        {
            // Busy stays set for the whole load; each early return below clears it itself.
            IsBusy = true;
            if (this.PaymentDue == null)
            {
                // A null response skips parsing entirely and falls through to the default setup
                // with today's date.
                var response = await CaldazaServiceHandler.HttpClientGetAsync(API_PAYMENTDUES_ONETIMEPAYMENT, this.PageTitle);
                if (response != null)
                {
                    var jsonValue = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                    // A body that is the JSON literal null is treated like no body, so
                    // deserializing is only tried on real content.
                    if (jsonValue != null && jsonValue != "null")
                    {
                        this.PaymentDue = JsonConvert.DeserializeObject<Models.PaymentDue>(jsonValue);
                        // There is no payable due when nothing deserializes, when the statement
                        // number is missing, or when the status is set to anything but
                        // "Scheduled". An empty status counts as an open due.
                        if (PaymentDue == null || string.IsNullOrEmpty(PaymentDue.StatementNumber) ||
                            (!string.IsNullOrEmpty(PaymentDue.PaymentStatus) && PaymentDue.PaymentStatus != "Scheduled"))
                        {
                            this.PaymentStatusInfo = ALERT_NOPENDINGDUE;
                            this.PaymentStatusInfoVisible = true;
                            this.IsBusy = false;
                            return;
                        }
                        else
                        {
                            if (PaymentDue.PaymentStatus == "Scheduled")
                            {
                                // Both early exits leave PaymentStatusInfoVisible on,
                                // SchedulePaymentDate unset and MaximumScheduleDate at today.
                                this.PaymentStatusInfo = ALERT_PAYMENT_ALREADY_SCHEDULED;
                                this.PaymentStatusInfoVisible = true;
                                this.IsBusy = false;
                                return;
                            }
                        }
                    }
                }
                // Reached for an open due and also after a null response or a null body, in which
                // case PaymentDue stays null.
                SchedulePaymentDate = DateTime.Today;
                PaymentStatusInfoVisible = false;
                await GetSelectedAccount();
            }
            else
            {
                // In the edit path the account used before is reselected by its payment method ID,
                // and the earlier scheduled date is restored.
                await GetSelectedAccount(PaymentDue.PaymentMethodID);
                SchedulePaymentDate = PaymentDue.ScheduledDate;
            }
            // PaymentDue can still be null here if the fetch failed, so the annual option and the
            // grace window are set only for a real due.
            if (PaymentDue != null)
            {
                // The annual choice is offered only when the annual amount is non-zero.
                this.IsVisibleAnnualPayment = PaymentDue.AnnualPayment == 0 ? false : true;
                PaymentStatusInfoVisible = false;
                MaximumScheduleDate = GetGraceDate();
               
            }
            IsBusy = false;
        }

        /// <summary>
        /// Grace date is calculated end date of next month for the payment due date
        /// </summary>
        private DateTime GetGraceDate()
        {
            // Expects a non-null PaymentDue; InitProperties calls it only after checking that.
            DateTime pdDate = PaymentDue.PaymentDueDate;
            int nextMonth = pdDate.AddMonths(1).Month;
            int nextMonthDays = DateTime.DaysInMonth(pdDate.Year, nextMonth);
            // Result is the last day of the month after the due date. Due in month 12 gives month
            // 1 of the next year, day 31; due in month 1 of a leap year gives day 29 of month 2 in
            // the same year.
            DateTime graceDate = new DateTime(pdDate.Month == 12 ? pdDate.Year + 1 : pdDate.Year, nextMonth, nextMonthDays);
            return graceDate;
        }

        /// <summary>
        /// 
        /// Init Command
        /// 
        /// </summary>
        private void InitCommand()
        {
            // The same Command object becomes both the base PaymentCommand and
            // OneTimePaymentCommand, so a single ChangeCanExecute refreshes every button bound to
            // either name.
            this.PaymentCommand = this.OneTimePaymentCommand = new Command(this.OnOneTimePaymentCommand, this.CanExecuteOneTimePayment);
            this.PaymentAmountCommand = new Command(this.OnPaymentAmountCommand);
            this.PaymentDisclaimerCommand = new Command(this.OnPaymentDisclaimerCommand);

            this.SchedulePaymentCommand = new Command(this.SetSchedulePaymentDate);
            this.PaymentScheduleCommand = new Command(this.OnPaymentScheduleCommand);
        }


        /// <summary>
        /// Called from the schedule page: "Done" validates the picked date and "Cancel" pops back
        /// without validating. Any other value is ignored.
        /// </summary>
        private void OnPaymentScheduleCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Done":
                    ValidateScheduleDate();
                    break;
                case "Cancel":
                    Navigation.PopAsync();
                    break;
            }
        }

        private void SetSchedulePaymentDate(object obj)
        {
            // The schedule page gets this instance, so its picker binds straight to
            // SchedulePaymentDate and the minimum and maximum dates.
            Navigation.PushAsync(new Pages.Payments.PaymentSchedulePage(this));

        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            // Setting opacity to 0 hides the picker again once it loses focus; the date-selected
            // handler below does the same after a pick.
            var picker = sender as CustomDatePicker;
            picker.Opacity = 0;
        }

        private void Picker_DateSelected(object sender, DateChangedEventArgs e)
        {
            var picker = sender as CustomDatePicker;
            picker.Opacity = 0;
        }

        /// <summary>
        /// Confirm button visibility based on Account selection and enter a valid amount to payment
        /// </summary>
        /// <param name="obj"></param>
        private bool CanExecuteOneTimePayment(object obj)
        {
            // Only the "Make Payment" parameter is gated; any other button parameter is always
            // executable. The button enables once an account and an amount are both present.
            if (obj != null && obj.ToString().Equals("Make Payment"))
            {
                if (SelectedAccount != null)
                {
                    if (SelectedPaymentAmount != null)
                    {
                        IsMakePaymentEnable = true;
                    }
                }
                return IsMakePaymentEnable;
            }
            return true;
        }

        /// <summary>
        /// All button click in Payment-Preview page
        /// </summary>
        /// <param name="obj"></param>
        private void OnOneTimePaymentCommand(object obj)
        {
            // Every button on these payment pages comes here with its label as parameter; a label
            // not listed does nothing.
            switch (obj.ToString())
            {
                case "PaymentMethod":
                    this.NavigatePaymentMethodsPage();
                    break;
                case "PaymentAmount":
                    this.Navigation.PushAsync(new Pages.Payments.PaymentAmountPage(this));
                    break;
                case "AddPayment":
                    this.ShowPaymentOpions();
                    break;
                case "Make Payment":
                    // Navigate to Payment Preview
                    this.ShowPreviewPage();
                    break;
                // The three method-type labels share one handler, which receives the label itself
                // to know what kind of method to add.
                case "Bank Account":
                case "Credit/Debit Card":
                case "PayPal":
                    this.NavigatetoAddPaymentMethod(obj.ToString());
                    break;
                case "Receipt":
                    this.DownloadReceipt();
                    break;
                // "Cancel" and "Edit" both pop one page, returning from the review page to the
                // form.
                case "Cancel":
                    this.Navigation.PopAsync();
                    break;
                case "Edit":
                    this.Navigation.PopAsync();
                    break;
                case "Confirm":
                    this.MakePayment();
                    break;
                case "PaymentMethodCancel":
                    this.IsShowPaymentMethod = false;
                    break;
                case "Go Back":
                    // Reuses the cached premiums page if one exists. It replaces the whole main
                    // page with a new navigation root, so the payment stack is dropped, and
                    // records the selected menu in the application properties.
                    this._premiumPage = this._premiumPage ?? new PremiumPage();
                    NavigationPage.SetHasNavigationBar(this._premiumPage, false);
                    Application.Current.MainPage = new NavigationPage(this._premiumPage);
                    Application.Current.Properties["SelectedMenu"] = "Premiums";
                    break;
            }
        }

        /// <summary>
        /// 
        /// Show either confirmation alert or Payment Review Page
        /// 
        /// </summary>
        private async void ShowPreviewPage()
        {
            var ConfirmAlertText = string.Empty;
            // When an existing payment is edited and the new date is today, the user must agree to
            // immediate payment. Yes opens the review page; either way the method returns here and
            // skips the recurring-date check below.
            if (this.CallFromPage == "PaymentActivityConfirmation")
            {
                if (SchedulePaymentDate.Date == DateTime.Now.Date)
                {
                    await ConfirmMessage(string.Empty, CONFIRMDATECHANGEINFO, StringResources.YES, StringResources.NO, () =>
                    {
                        this.Navigation.PushAsync(new Pages.Payments.PaymentReviewPage(this));
                    }, null);
                    return;
                }
            }
            // MinValue means the due has no recurring payment date, so the review page opens with
            // no alert.
            if (this.PaymentDue.PaymentDate != DateTime.MinValue)
            {
                // A date before the recurring date shows the "prior" text, and OK then opens the
                // review page. A date on or after it shows the other text, and OK does nothing, so
                // the user stays on the form. Example: recurring on the 15th, chosen the 10th,
                // gives the first case; chosen the 15th gives the second.
                if (this.SchedulePaymentDate < PaymentDue.PaymentDate)
                {
                    ConfirmAlertText = CONFIRM_ALERT_LESS_PAYMENTDATE;
                }
                else if (this.SchedulePaymentDate >= PaymentDue.PaymentDate)
                {
                    ConfirmAlertText = CONFIRM_ALERT_GREATER_PAYMENTDATE;
                }
                await ConfirmMessage(string.Empty, ConfirmAlertText, StringResources.ALERT_BUTTON_OK, StringResources.CANCEL, () =>
                {
                    if (ConfirmAlertText == CONFIRM_ALERT_LESS_PAYMENTDATE)
                    {
                        this.Navigation.PushAsync(new Pages.Payments.PaymentReviewPage(this));
                    }
                }, null);
            }
            else
            {
                await this.Navigation.PushAsync(new Pages.Payments.PaymentReviewPage(this));
            }
        }

        /// <summary>
        /// Method to Download Receipt
        /// </summary>
        private async void DownloadReceipt()
        {
            this.IsBusy = true;
            // The flag segment is "0" by default and is switched to "1" below when the due is
            // marked as a duplicate due date.
            string apiString = string.Format(API_GET_SCHEDULECONFIRMATIONSTATEMENT, this.PaymentDue.StatementNumber, "0");
            if (paymentDue.IsDuplicatePaymentDueDate == true)
            {
                apiString = string.Format(API_GET_SCHEDULECONFIRMATIONSTATEMENT, this.PaymentDue.StatementNumber, "1");
            }
            var mpiresponse = await CaldazaServiceHandler.HttpClientGetAsync(apiString, string.Empty);
            if (mpiresponse != null)
            {
                this.IsBusy = true;
                var data = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();
                // An empty body raises the unable-to-open-document alert instead of saving a file.
                if (data.Length > 0)
                {
                    // The name comes from the Content-Disposition header through PdfFileName. If
                    // there is none, the fallback is "OneTimeReceipt_" plus the statement number
                    // and ".pdf".
                    var fileName = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();
                    DependencyService.Get<IDownloadManager>().Download(data, string.IsNullOrEmpty(fileName) ? ("OneTimeReceipt_" + this.PaymentDue.StatementNumber + ".pdf") : fileName, "AlertMorePage");
                    this.IsBusy = false;
                }
                else
                {
                    this.IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel()
                    { Title = string.Empty, Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT });
                }
            }
            else
            {
                // On a null response the spinner is cleared with no message here.
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Submits the payment, either as an update of a scheduled payment activity
        /// or as a new one time payment, and shows the confirmation page.
        /// </summary>
        private async void MakePayment()
        {
            IsBusy = true;
            SubmitPayment submitPayment = new SubmitPayment();
            string url = string.Empty;
            // SpecifyKind only relabels the selected date as UTC without shifting its clock value;
            // despite the variable name it holds the chosen schedule date, not the current day.
            DateTime today = DateTime.SpecifyKind(SchedulePaymentDate, DateTimeKind.Utc);
            if (CallFromPage == "PaymentActivityConfirmation")
            {
                // The double amount is turned into decimal through its string form, formatted and
                // parsed with the same current culture.
                submitPayment.AmountPaid = Decimal.Parse(SelectedPaymentAmount.ToString());
                submitPayment.StatementNumber = PaymentDue.StatementNumber;
                submitPayment.StatementDate = PaymentDue.StatementDate;
                submitPayment.PaymentMethodID = SelectedAccount.PaymentMethodId;
                submitPayment.ScheduledDate = today;
                // An edit from payment activity sends the update shape: amount, statement, method
                // and ScheduledDate only.
                url = API_UPDATEPAYMENTACTIVITY;
            }
            else
            {
                submitPayment.AccountNumber = SelectedAccount.AccountNumber;
                submitPayment.AmountPaid = Decimal.Parse(SelectedPaymentAmount.ToString());
                submitPayment.FormattedPaymentDate = FormattedScheduledDate;
                submitPayment.PaymentDate = today;
                submitPayment.PaymentMethodID = SelectedAccount.PaymentMethodId;
                submitPayment.PaymentType = SelectedAccount.AccountType;
                submitPayment.StatementDate = PaymentDue.StatementDate;
                submitPayment.StatementNumber = PaymentDue.StatementNumber;
                // A new payment also sends account number, account type, PaymentDate and the
                // formatted date string to the one-time payment endpoint.
                url = API_ONETIMEPAYMENT;
            }
            CaldazaResponseMessage responseMsg = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(submitPayment), url, PageTitle, false);
            if (responseMsg != null)
            {
                var httpresponsecontent = await responseMsg.HttpResponseMessage.Content.ReadAsStringAsync();
                var responseObj = JsonConvert.DeserializeObject<ResponseOnetimePayment>(httpresponsecontent);
                // Pending, Scheduled and an empty status all count as accepted; any other status
                // goes to the failure alert.
                if (responseObj.PaymentStatus == "Pending" || responseObj.PaymentStatus == "Scheduled" || responseObj.PaymentStatus == string.Empty)
                {
                    IsBusy = false;
                    if (responseObj.PaymentStatus == "Pending")
                    {
                        // Only a pending result shows the e-mail notice and the returned
                        // transaction ID; the other accepted results hide both.
                        IsShowMailAlertText = true;
                        IsShowTransactionID = true;
                        TransactionID = responseObj.TransactionID;
                    }
                    else
                    {
                        IsShowMailAlertText = false;
                        IsShowTransactionID = false;
                    }
                    await Navigation.PushAsync(new Pages.Payments.PaymentConfirmationPage(this));
                    // Each removal takes the page just below the new confirmation page, re-read
                    // after the previous removal. So two pages, or three in the edit path, drop
                    // out and Back no longer returns to the review or the form.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    if (CallFromPage == "PaymentActivityConfirmation")
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }
                }
                else
                {
                    IsBusy = false;
                    // The answer is taken on the main thread. "Edit" pops one page back to the
                    // form. "Cancel Payment" removes the top page and then pops again, leaving the
                    // flow two levels back.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ALERT_TITLE_UNABLE_CONFIRM_PAYMENT, ALERT_MSG_UNABLE_CONFIRM_PAYMENT, "Edit", "Cancel Payment"))
                        {
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            var targetViewController = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                            Navigation.RemovePage(targetViewController);
                            await Navigation.PopAsync();
                        }
                    });

                }
            }
            else
            {
                // A null response only clears the spinner; the user stays on the review page.
                IsBusy = false;
            }
        }

        /// <summary>
        /// On Payment Amount Button click.
        /// So user can select any of the available type based on 
        /// the payment option.
        /// </summary>
        /// <param name="obj"></param>
        private void OnPaymentAmountCommand(object obj)
        {
            switch (obj.ToString())
            {
                // The minimum and full due amounts are applied at once and the amount page is
                // popped.
                case "Minimum":
                    SelectedPaymentAmount = PaymentDue.MinimumPaymentDue;
                    this.Navigation.PopAsync();
                    break;
                case "Due":
                    SelectedPaymentAmount = PaymentDue.AmountDue;
                    this.Navigation.PopAsync();
                    break;
                case "Annual":
                    // The annual amount is not set here; it is applied only when "Done" is chosen
                    // on the disclaimer page.
                    this.Navigation.PushAsync(new Pages.Payments.AnnualPaymentDisclaimer(this));
                    break;
            }
        }

        /// <summary>
        /// on click of cancel or done button on Annual Caption disclaimer text
        /// </summary>
        /// <param name="obj"></param>
        private void OnPaymentDisclaimerCommand(object obj)
        {
            switch (obj.ToString())
            {
                case "Cancel":
                    this.Navigation.PopAsync();
                    break;
                case "Done":
                    // After setting the annual amount, the amount page under the disclaimer is
                    // removed and the disclaimer is popped, so the user lands on the page that
                    // opened the amount page.
                    SelectedPaymentAmount = PaymentDue.AnnualPayment;
                    Page page = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                    Navigation.RemovePage(page);
                    this.Navigation.PopAsync();
                    break;
            }
        }

        /// <summary>
        /// If user selects amount , then only this button will be enable.
        /// </summary>
        protected override void OnEnableMakePayment()
        {
            // Called from the SelectedPaymentAmount setter, so CanExecuteOneTimePayment re-runs
            // each time the amount changes.
            OneTimePaymentCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Uses the same rule as ShowPreviewPage, but here OK on either text pops the schedule page
        /// and keeps the chosen date. Cancel leaves the picker open; without a recurring date the
        /// page pops at once.
        /// </summary>
        private async void ValidateScheduleDate()
        {
            if (this.PaymentDue.PaymentDate != DateTime.MinValue)
            {
                var ConfirmAlertText = string.Empty;
                if (this.SchedulePaymentDate < PaymentDue.PaymentDate)
                {
                    ConfirmAlertText = CONFIRM_ALERT_LESS_PAYMENTDATE;
                }
                else if (this.SchedulePaymentDate >= PaymentDue.PaymentDate)
                {
                    ConfirmAlertText = CONFIRM_ALERT_GREATER_PAYMENTDATE;
                }
                await ConfirmMessage(string.Empty, ConfirmAlertText, StringResources.ALERT_BUTTON_OK, StringResources.CANCEL, async () =>
                {
                    await this.Navigation.PopAsync();
                }, null);
            }
            else
            {
                await this.Navigation.PopAsync();
            }
        }
    }
    #endregion
}
