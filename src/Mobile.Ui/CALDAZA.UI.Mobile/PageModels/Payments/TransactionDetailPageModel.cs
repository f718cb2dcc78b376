/*
 * Backs the detail view for a single Transaction. The two-argument constructor sorts the
 * transaction into one of two kinds. A scheduled one-time payment sets IsScheduledActivity and
 * starts a background fetch of its statement's PaymentDue; anything else sets IsPaidActivity and
 * shows the transaction ID when there is one. Button presses arrive as text through
 * PaymentActivityDetailCommand and lead to printing, editing, cancelling or leaving the page.
 * Editing needs the PaymentDue fetch to have finished, and a successful cancel or an edit raises
 * the app-wide flag that marks the transaction list as stale.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    /// <summary>
    /// TransactionDetailPageModel contain methods for TransactionDetailPage.
    /// </summary>
    public class TransactionDetailPageModel : BasePageModel
    {
        private const string PAGETITLE = "Details";
        #region Constants Values
        private const string STATUSSCHEDULED = "Scheduled";
        private const string CANCELCONFIRMATIONTEXT = "The scheduled payment will be cancelled and you still have a open statement to pay. \nAre you sure you want to cancel your scheduled payment?";
        private const string API_UPDATEPAYMENTACTIVITY = "/Payment/UpdatePaymentActivity";
        /// <summary>
        /// Filled in by DownloadPaymentActivity with the statement number and then the premium
        /// payment ID, e.g. "S1" and 7 give "/Payment/ActivityPaymentStatement/S1/7".
        /// </summary>
        private const string API_DOWN_ACTIVITYPAYMENTSTATEMENT = "/Payment/ActivityPaymentStatement/{0}/{1}";
        /// <summary>
        /// The statement number is appended directly after the trailing slash, with no encoding, by
        /// GetPaymentDues.
        /// </summary>
        private const string API_PAYMENTDUES = "/Payment/PaymentDues/";
        private const string ALERT_MSG_PAYMENTCANCELLED = "Payment Cancelled!";
        private const string ALERT_FLAG_CALLFROMPAGE = "PaymentActivityConfirmation";
        private bool _loaded;
        private bool _IsPaidActivity;
        private bool _IsScheduledActivity;
        private Transaction _SelectedActivity;
        private PaymentDue _PaymentDue;
        private bool _IsShowTransactionID;
        private bool _IsStatusFailed;
        /// <summary>
        /// Together with STATUSSCHEDULED, marks a transaction as a scheduled one-time payment;
        /// EditPaymentSetup also checks it before allowing an edit.
        /// </summary>
        private const string FLAG_SOURCE = "One-Time";
        private const string STATUSFAILED = "Failed";

        #endregion
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionDetailPageModel"/> is loaded.
        /// </summary>
        /// <value><c>true</c> if loaded; otherwise, <c>false</c>.</value>

        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionDetailPageModel"/> is paid activity.
        /// </summary>
        /// <value><c>true</c> if is paid activity; otherwise, <c>false</c>.</value>
        public bool IsPaidActivity
        {
            get { return _IsPaidActivity; }
            set
            {
                _IsPaidActivity = value;
                OnPropertyChanged("IsPaidActivity");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionDetailPageModel"/> is scheduled activity.
        /// </summary>
        /// <value><c>true</c> if is scheduled activity; otherwise, <c>false</c>.</value>
        public bool IsScheduledActivity
        {
            get { return _IsScheduledActivity; }
            set
            {
                _IsScheduledActivity = value;
                OnPropertyChanged("IsScheduledActivity");
            }
        }
        /// <summary>
        /// Gets or sets the selected activity.
        /// </summary>
        /// <value>The selected activity.</value>
        public Transaction SelectedActivity
        {
            get { return _SelectedActivity; }
            set
            {
                _SelectedActivity = value;
                OnPropertyChanged("SelectedActivity");
            }
        }
        /// <summary>
        /// Gets or sets the payment due.
        /// </summary>
        /// <value>The payment due.</value>
        public PaymentDue PaymentDue
        {
            get { return _PaymentDue; }
            set
            {
                _PaymentDue = value;
                OnPropertyChanged("PaymentDue");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionDetailPageModel"/> is show transaction identifier.
        /// </summary>
        /// <value><c>true</c> if is show transaction identifier; otherwise, <c>false</c>.</value>
        public bool IsShowTransactionID
        {
            get { return _IsShowTransactionID; }
            set
            {
                _IsShowTransactionID = value;
                OnPropertyChanged("IsShowTransactionID");
            }
        }
        /// <summary>
        /// Gets or sets the payment activity detail command.
        /// </summary>
        /// <value>The payment activity detail command.</value>
        public System.Windows.Input.ICommand PaymentActivityDetailCommand { get; set; }
        /// <summary>
        /// Gets or sets MenuCommand to show side menu
        /// </summary>
        /// <value>The menu command.</value>
        public System.Windows.Input.ICommand MenuCommand { get; set; }
        /// <summary>
        /// Gets or sets the announcement next previous command.
        /// </summary>
        /// <value>The announcement next previous command.</value>
        public System.Windows.Input.ICommand AnnouncementNextPreviousCommand { set; get; }
        /// <summary>
        /// Gets or sets the show announcement command.
        /// </summary>
        /// <value>The show announcement command.</value>
        public System.Windows.Input.ICommand ShowAnnouncementCommand { set; get; }
        /// <summary>
        /// Gets or sets the announcement message content command.
        /// </summary>
        /// <value>The announcement message content command.</value>
        public System.Windows.Input.ICommand AnnouncementMessageContentCommand { set; get; }

        /// <summary>
        /// True only when the status is "Failed" and a transaction ID is shown; it is set once, in
        /// the two-argument constructor.
        /// </summary>
        public bool IsStatusFailed
        {
            get { return _IsStatusFailed; }
            set
            {
                _IsStatusFailed = value;
                OnPropertyChanged("IsStatusFailed");
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionDetailPageModel"/> class.
        /// </summary>
        /// <param name="navigation">Navigation.</param>
        public TransactionDetailPageModel(INavigation navigation)
        {
            // This constructor leaves PaymentActivityDetailCommand and SelectedActivity null and
            // sets none of the activity flags.
            Navigation = navigation;
            NavigationPageTitle = PAGETITLE;
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            Loaded = true;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionDetailPageModel"/> class.
        /// </summary>
        /// <param name="navigation">Navigation.</param>
        /// <param name="selectedTransaction">Selected transaction.</param>
        public TransactionDetailPageModel(INavigation navigation, Transaction selectedTransaction)
        {
            Navigation = navigation;
            NavigationPageTitle = PAGETITLE;
            PaymentActivityDetailCommand = new Command(OnPaymentActivityDetailCommand);
            MenuCommand = new Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            SelectedActivity = selectedTransaction;
            // Both flags are cleared first, so exactly one of them ends up true after the branch
            // below.
            IsPaidActivity = IsScheduledActivity = false;
            IsStatusFailed = false;
            // Both conditions must match: status "Scheduled" with source "One-Time" is treated as
            // scheduled, but "Scheduled" with any other source falls into the paid branch. A null
            // selectedTransaction throws here.
            if (selectedTransaction.PaymentStatus == STATUSSCHEDULED && selectedTransaction.Source == FLAG_SOURCE)
            {
                IsScheduledActivity = true;
                // GetOneTimePaymentDue is async void, so the constructor returns and sets Loaded
                // before PaymentDue arrives; PaymentDue stays null until then, or stays null for
                // good if the fetch fails.
                GetOneTimePaymentDue();
            }
            else
            {
                IsPaidActivity = true;
                // A null or empty TransactionID hides the ID row.
                IsShowTransactionID = string.IsNullOrEmpty(selectedTransaction.TransactionID) ? false : true;
            }

            // IsShowTransactionID is only set in the paid branch, so a failed transaction with no
            // ID keeps IsStatusFailed false.
            if(selectedTransaction.PaymentStatus == STATUSFAILED && IsShowTransactionID)
            {
                IsStatusFailed = true;
            }
            Loaded = true;
        }
        /// <summary>
        /// Raises the payment activity detail command event.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void OnPaymentActivityDetailCommand(object obj)
        {
            // The parameter is the button's text. Values that match no case are ignored, and a
            // null parameter throws on ToString.
            switch (obj.ToString())
            {
                case "Print":

                    // Not awaited, so the switch ends while the download is still running; busy
                    // state is handled inside.
                    DownloadPaymentActivity();
                    break;

                case "No Changes":
                    await Navigation.PopAsync();
                    break;

                case "Edit":

                    EditPaymentSetup();
                    break;

                case "Cancel Payment":

                    // The callback runs only when the user chooses YES.
                    await ConfirmMessage(string.Empty, CANCELCONFIRMATIONTEXT, StringResources.YES, StringResources.NO, async () =>
                    {
                        IsBusy = true;
                        // The status is changed on the in-memory transaction before posting, so it
                        // reads "Cancelled" even if the request then fails.
                        SelectedActivity.PaymentStatus = "Cancelled";
                        var mpiresponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(SelectedActivity), API_UPDATEPAYMENTACTIVITY, PageTitle);
                        if (mpiresponse != null)
                        {
                            string response = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();

                            // A body of the literal text "null" counts as no result. Only a real
                            // result shows the alert, flags the list and pops the page; otherwise
                            // the page stays and only busy is cleared.
                            if (response != null && response != "null")
                            {
                                AlertHandler.Instance.SendMessage(new AlertModel()
                                {
                                    Message = ALERT_MSG_PAYMENTCANCELLED
                                });
                                // TransactionsPageModel clears this flag after it loads the list
                                // successfully, so setting it marks the list as stale.
                                CALDAZA.UI.Mobile.App.IsRefreshTranscationList = true;
                                await Navigation.PopAsync();
                            }
                            IsBusy = false;
                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }, null);
                    break;

                case "Go Back":
                    await Navigation.PopAsync();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Downloads the payment activity.
        /// </summary>
        private async void DownloadPaymentActivity()
        {
            IsBusy = true;

            // Whatever follows a null response, busy is cleared on every path below.
            var mpiresponse = await CaldazaServiceHandler.HttpClientPostAsync(string.Format(API_DOWN_ACTIVITYPAYMENTSTATEMENT, SelectedActivity.StatementNumber, SelectedActivity.PremiumPaymentID));
            if (mpiresponse != null)
            {
                IsBusy = true;
                var filebytes = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();

                // An empty body shows the cannot-open alert instead of saving an empty file.
                if (filebytes.Length != 0)
                {
                    // When the Content-Disposition header is missing the name is null, and the
                    // fallback becomes "Statement_" plus the statement number plus ".pdf".
                    var filename = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();
                    DependencyService.Get<IDownloadManager>().Download(filebytes, string.IsNullOrEmpty(filename) ? "Statement_" + SelectedActivity.StatementNumber + ".pdf" : filename, "AlertMorePage");
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(new AlertModel()
                    {
                        Title = string.Empty,
                        Message = StringResources.ALERT_FORM_UNABLE_OPEN_DOCUMENT,
                    });
                }
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Edits the payment setup.
        /// </summary>
        private async void EditPaymentSetup()
        {
            // Editing needs a one-time source and a PaymentDue that has already loaded. If either
            // is missing, the tap does nothing and gives no message.
            if (SelectedActivity.Source == FLAG_SOURCE && PaymentDue != null)
            {
                IsBusy = true;
                // Copies the existing scheduled date into the shared PaymentDue, so the payment
                // page opens with that date already set.
                PaymentDue.ScheduledDate = SelectedActivity.ScheduledDate;

                var PaymentObj = new OneTimePaymentBaseModel(Navigation, PaymentDue)
                {
                    CallFromPage = ALERT_FLAG_CALLFROMPAGE,
                    SelectedPaymentAmount = double.Parse(SelectedActivity.AmountPaid.ToString())
                };

                // PushAsync finishes once the page is shown, not when the user is done, so the
                // refresh flag below is set even if the edit is never saved.
                await Navigation.PushAsync(new PaymentPage(PaymentObj));
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged("SchedulePaymentDate");
                });
                CALDAZA.UI.Mobile.App.IsRefreshTranscationList = true;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Gets the one time payment due.
        /// </summary>
        private async void GetOneTimePaymentDue()
        {
            // Errors are caught inside GetPaymentDues and come back as null, which keeps editing
            // disabled.
            PaymentDue = await GetPaymentDues(SelectedActivity.StatementNumber);
        }
        /// <summary>
        /// Gets the payment dues.
        /// </summary>
        /// <returns>The payment dues.</returns>
        /// <param name="StatementNumber">Statement number.</param>
        private async Task<PaymentDue> GetPaymentDues(string StatementNumber)
        {
            // IsBusy is shared with the other requests, so any of them can clear it.
            IsBusy = true;

            try
            {
                var mpiresponse = await CaldazaServiceHandler.HttpClientGetAsync(API_PAYMENTDUES + StatementNumber, PageTitle);
                if (mpiresponse != null)
                {
                    string response = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();

                    // The literal "null" body is treated the same as no response.
                    if (response != null && response != "null")
                    {
                        IsBusy = false;
                        var result = JsonConvert.DeserializeObject<PaymentDue>(response);
                        // Puts the requested statement number on the result, whatever the body
                        // contained.
                        result.StatementNumber = StatementNumber;
                        return result;
                    }
                }
                IsBusy = false;
                return null;
            }
            catch
            {
                // Any exception, such as a network or JSON error, clears busy and returns null
                // instead of being passed up to the async void caller.
                IsBusy = false;
                return null;
            }
        }
    }
}
