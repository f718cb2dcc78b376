using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Payments
{
    /// <summary>
    /// Transactions page model.
    /// </summary>
    public class TransactionsPageModel : BasePageModel
    {
        /// <summary>
        /// The page title.
        /// </summary>
        private const string PAGETITLE = "Transactions";
        /// <summary>
        /// The no transaction available message.
        /// </summary>
        private const string NOTRANSACTIONAVAILABLE = "No transaction available";
        private const string API_PREMIUMPAYMENTS = "/Payment/PremiumPayments";
        /// <summary>
        /// The path segments are fixed. When a filter is applied it travels in the request body
        /// instead.
        /// </summary>
        private const string API_DOWN_ACTIVITYPAYMENTSTATEMENT = "/Payment/ActivityPaymentStatement/NA/0";
        private const string SEARCHTYPE_PAYMENTSTATUS = "Payment Status";
        private const string SEARCHTYPE_PAYMENTTYPE = "Payment Type";
        private const string SEARCHTYPE_PAYMENTDATE = "Payment Date";
        private const string ALERT_SELECTPAYMENTTYPE = "Select payment type";
        private const string ALERT_SELECTPAYMENTSTATUS = "Select payment status";
        private const string PTITLE_SEARCHVALUETITLESTATUS = "Select payment status";
        private const string PTITLE_SEARCHVALUETITLETYPE = "Select payment type";

        bool _NoTransactionInfoVisible = true;
        bool _IsVisibleFilterPicker = true;
        DateTime _FromDate = DateTime.Today;
        DateTime _ToDate = DateTime.Today;
        /// <summary>
        /// The earliest selectable date is five years before the day this model was created.
        /// </summary>
        DateTime _MinDate = DateTime.Today.AddYears(-5);

        ImageSource _FilterDropImg = ImageConstants.IcFilterArrowDown;
        bool _IsEnablePrint = true;
        bool _loaded;
        ObservableCollection<Transaction> _TransactionDetails;
        ObservableCollection<Transaction> _FilterTransactionDetails;
        Transaction _SelectedTransaction;
        string _NoTransactionInfo;
        List<string> _SearchTypeOptions;
        string _SelectedSearchType;
        List<string> _SearchValues;
        string _SelectedSearchValues;
        bool _IsShowFilterOption;
        string _SearchValueTitle;
        bool _IsVisibleNoFilterData;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/> is
        /// loaded.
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
        /// Gets or sets the transaction details.
        /// </summary>
        /// <value>The transaction details.</value>
        public ObservableCollection<Transaction> TransactionDetails
        {
            get
            {
                return _TransactionDetails;
            }
            set
            {
                _TransactionDetails = value;
                OnPropertyChanged("TransactionDetails");
            }
        }
        /// <summary>
        /// Gets or sets the filter transaction details.
        /// </summary>
        /// <value>The filter transaction details.</value>
        public ObservableCollection<Transaction> FilterTransactionDetails
        {
            get
            {
                return _FilterTransactionDetails;
            }
            set
            {
                _FilterTransactionDetails = value;
                OnPropertyChanged("FilterTransactionDetails");
            }
        }
        /// <summary>
        /// Gets or sets the selected transaction.
        /// </summary>
        /// <value>The selected transaction.</value>
        public Transaction SelectedTransaction
        {
            get
            {
                return _SelectedTransaction;
            }
            set
            {  
                _SelectedTransaction = value;
                // Any non-null assignment, including one from the list's selection binding, pushes
                // the detail page at once.
                if (_SelectedTransaction != null)
                {
                    ShowTransactionDetails(_SelectedTransaction);
                }
                OnPropertyChanged("SelectedTransaction");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/> no
        /// transaction info visible.
        /// </summary>
        /// <value><c>true</c> if no transaction info visible; otherwise, <c>false</c>.</value>
        public bool NoTransactionInfoVisible
        {
            get
            {
                return _NoTransactionInfoVisible;
            }
            set
            {
                if (_NoTransactionInfoVisible != value)
                {
                    _NoTransactionInfoVisible = value;
                    OnPropertyChanged("NoTransactionInfoVisible");
                }
            }
        }
        /// <summary>
        /// Gets or sets the no transaction info.
        /// </summary>
        /// <value>The no transaction info.</value>
        public string NoTransactionInfo
        {
            get
            {
                return _NoTransactionInfo;
            }
            set
            {
                if (_NoTransactionInfo != value)
                {
                    _NoTransactionInfo = value;
                    OnPropertyChanged("NoTransactionInfo");
                }
            }
        }
        /// <summary>
        /// Gets or sets the search type options.
        /// </summary>
        /// <value>The search type options.</value>
        public List<string> SearchTypeOptions
        {
            get
            {
                return _SearchTypeOptions;
            }
            set
            {
                if (_SearchTypeOptions != value)
                {
                    _SearchTypeOptions = value;
                    OnPropertyChanged("SearchTypeOptions");
                }
            }
        }
        /// <summary>
        /// Gets or sets the type of the selected search.
        /// </summary>
        /// <value>The type of the selected search.</value>
        public string SelectedSearchType
        {
            get
            {
                return _SelectedSearchType;
            }
            set
            {

                // A new search type reloads the value list from the current TransactionDetails
                // before the change is announced.
                if (_SelectedSearchType != value)
                {
                    _SelectedSearchType = value;
                    LoadSearchValues();
                    OnPropertyChanged("SelectedSearchType");
                }
            }
        }
        /// <summary>
        /// Gets or sets the search values.
        /// </summary>
        /// <value>The search values.</value>
        public List<string> SearchValues
        {
            get
            {
                return _SearchValues;
            }
            set
            {
                if (_SearchValues != value)
                {
                    _SearchValues = value;
                    OnPropertyChanged("SearchValues");
                }
            }
        }
        /// <summary>
        /// Gets or sets the selected search values.
        /// </summary>
        /// <value>The selected search values.</value>
        public string SelectedSearchValues
        {
            get
            {
                return _SelectedSearchValues;
            }
            set
            {
                if (_SelectedSearchValues != value)
                {
                    _SelectedSearchValues = value;
                    OnPropertyChanged("SelectedSearchValues");
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/>
        /// is visible filter picker.
        /// </summary>
        /// <value><c>true</c> if is visible filter picker; otherwise, <c>false</c>.</value>
        public bool IsVisibleFilterPicker
        {
            get
            {
                return _IsVisibleFilterPicker;
            }
            set
            {
                if (_IsVisibleFilterPicker != value)
                {
                    _IsVisibleFilterPicker = value;
                    OnPropertyChanged("IsVisibleFilterPicker");
                }
            }
        }
        /// <summary>
        /// Gets or sets from date.
        /// </summary>
        /// <value>From date.</value>
        public DateTime FromDate
        {
            get
            {
                return _FromDate;
            }
            set
            {
                if (_FromDate != value)
                {
                    _FromDate = value;
                    OnPropertyChanged("FromDate");
                }
            }
        }
        /// <summary>
        /// Gets or sets to date.
        /// </summary>
        /// <value>To date.</value>
        public DateTime ToDate
        {
            get
            {
                return _ToDate;
            }
            set
            {
                if (_ToDate != value)
                {
                    _ToDate = value;
                    OnPropertyChanged("ToDate");
                }
            }
        }
        /// <summary>
        /// Gets or sets the minimum date.
        /// </summary>
        /// <value>The minimum date.</value>
        public DateTime MinDate
        {
            get { return _MinDate; }
            set
            {
                if (_MinDate != value)
                {
                    _MinDate = value;
                    OnPropertyChanged("MinDate");
                }
            }
        }
        /// <summary>
        /// Gets or sets the filter drop image.
        /// </summary>
        /// <value>The filter drop image.</value>
        public ImageSource FilterDropImg
        {
            get
            {
                return _FilterDropImg;
            }
            set
            {
                if (_FilterDropImg != value)
                {
                    _FilterDropImg = value;
                    OnPropertyChanged("FilterDropImg");
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/>
        /// is show filter option.
        /// </summary>
        /// <value><c>true</c> if is show filter option; otherwise, <c>false</c>.</value>
        public bool IsShowFilterOption
        {
            get
            {
                return _IsShowFilterOption;
            }
            set
            {
                if (_IsShowFilterOption != value)
                {
                    _IsShowFilterOption = value;
                    OnPropertyChanged("IsShowFilterOption");
                }
            }
        }
        /// <summary>
        /// Gets or sets the search value title.
        /// </summary>
        /// <value>The search value title.</value>
        public string SearchValueTitle
        {
            get
            {
                return _SearchValueTitle;
            }
            set
            {
                if (_SearchValueTitle != value)
                {
                    _SearchValueTitle = value;
                    OnPropertyChanged("SearchValueTitle");
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/> is
        /// visible no filter data.
        /// </summary>
        /// <value><c>true</c> if is visible no filter data; otherwise, <c>false</c>.</value>
        public bool IsVisibleNoFilterData
        {
            get
            {
                return _IsVisibleNoFilterData;
            }
            set
            {
                if (_IsVisibleNoFilterData != value)
                {
                    _IsVisibleNoFilterData = value;
                    OnPropertyChanged("IsVisibleNoFilterData");
                }
            }
        }
        /// <summary>
        /// Gets or sets the payment activity command.
        /// </summary>
        /// <value>The payment activity command.</value>
        public Command PaymentActivityCommand
        {
            get;
            set;
        }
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
        /// Gets or sets a value indicating whether this
        /// <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/> is enable print.
        /// </summary>
        /// <value><c>true</c> if is enable print; otherwise, <c>false</c>.</value>
        public bool IsEnablePrint
        {
            get { return _IsEnablePrint; }
            set
            {
                if (_IsEnablePrint != value)
                {
                    _IsEnablePrint = value;
                    OnPropertyChanged("IsEnablePrint");
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/> is filter applied.
        /// </summary>
        /// <value><c>true</c> if is filter applied; otherwise, <c>false</c>.</value>
        public bool IsFilterApplied { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CALDAZA.UI.Mobile.PageModels.Payments.TransactionsPageModel"/> class.
        /// </summary>
        /// <param name="navigation">Navigation.</param>
        public TransactionsPageModel(INavigation navigation)
        {
			Navigation = navigation;
            MenuCommand = new Xamarin.Forms.Command(OnMenuTap);
            AnnouncementNextPreviousCommand = new Xamarin.Forms.Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Xamarin.Forms.Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Xamarin.Forms.Command(OnAnnouncementMessageContentCommand);
            NavigationPageTitle = PAGETITLE;
            // Both start as the same empty collection so the bindings have a list before the first
            // fetch.
            TransactionDetails = FilterTransactionDetails = new ObservableCollection<Transaction>();
            PaymentActivityCommand = new Command(OnPaymentActivityCommand, CanPaymentActivityPrint);
            // GetPaymentActivityDetails sets this back to false after a successful load.
            App.IsRefreshTranscationList = true;
            // Print starts disabled. CanPaymentActivityPrint recomputes it whenever
            // ChangeCanExecute is raised.
            IsEnablePrint = false;
            Loaded = true;
            InitProperties();
        }
        /// <summary>
        /// Determines whether this instance can payment activity print the specified obj.
        /// </summary>
        /// <returns><c>true</c> if this instance can payment activity print the specified obj; otherwise,
        /// <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        private bool CanPaymentActivityPrint(object obj)
        {            
            // Only the Print parameter is gated, on whether the filtered list has rows; every
            // other parameter can always execute. The check also updates IsEnablePrint as a side
            // effect.
            if (obj != null && obj.ToString().Equals("Print"))
            {
                if (FilterTransactionDetails != null && FilterTransactionDetails.Count > 0)
                {
                    IsEnablePrint = true;
                }
                else
                {
                    IsEnablePrint = false;
                }

                return IsEnablePrint;
            }
            return true;
        }
        /// <summary>
        /// Raises the enable print event.
        /// </summary>
        protected void OnEnablePrint()
        {
            // Re-queries CanExecute so that Print follows the current filtered list.
            if (PaymentActivityCommand != null)
            {
                PaymentActivityCommand.ChangeCanExecute();
            }            
        }
        /// <summary>
        /// Inits the properties.
        /// </summary>
		private void InitProperties()
		{
			// Setting SelectedSearchType runs LoadSearchValues, which reads TransactionDetails.
			// The collection must therefore exist before this is called.
			SearchTypeOptions = new List<string> { SEARCHTYPE_PAYMENTSTATUS, SEARCHTYPE_PAYMENTTYPE,  SEARCHTYPE_PAYMENTDATE };
			SelectedSearchType = SEARCHTYPE_PAYMENTSTATUS;
		}
        /// <summary>
        /// Raises the payment activity command event.
        /// </summary>
        /// <param name="obj">Object.</param>
		private void OnPaymentActivityCommand(object obj)
		{
			switch (obj.ToString())
			{
                case "Print":
                    DownloadPaymentActivity();
                    break;
				case "Search":
					// From and To are checked only for a date search. From after To raises an
					// alert and no filter runs.
					if (SelectedSearchType == SEARCHTYPE_PAYMENTDATE && FromDate > ToDate)
					{
						AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_CHANGE_DATE));
					}
					else
					{
						LoadSearchResult();
					}
					break;
				case "Clear":
					ClearSearchResult();
					break;
				case "ShowFilter":
					// Collapsing the filter panel also clears any filter that was applied.
					IsShowFilterOption = !IsShowFilterOption;
					if (IsShowFilterOption == false)
					{
						FilterDropImg = ImageConstants.IcFilterArrowDown;
						ClearSearchResult();
					}
					else
					{
						FilterDropImg = ImageConstants.IcFilterArrowUp;
					}
					break;
				case "Go Back":
					Navigation.PopAsync();
					break;
				default:
					break;
			}
		}
        /// <summary>
        /// Loads the search values.
        /// </summary>
		private void LoadSearchValues()
		{
            if (SelectedSearchType != null)
            {
                switch (SelectedSearchType)
                {
                    case SEARCHTYPE_PAYMENTSTATUS:

                        // The picker offers the distinct statuses of the loaded transactions. With
                        // no transactions the list is empty.
                        SearchValues = TransactionDetails.Select(l => l.PaymentStatus).Distinct().ToList();
                        SearchValueTitle = PTITLE_SEARCHVALUETITLESTATUS;
                        IsVisibleFilterPicker = true;
                        break;
                    case SEARCHTYPE_PAYMENTTYPE:

                        SearchValues = TransactionDetails.Select(l => l.PaymentType).Distinct().ToList();
                        SearchValueTitle = PTITLE_SEARCHVALUETITLETYPE;
                        IsVisibleFilterPicker = true;
                        break;
                    case SEARCHTYPE_PAYMENTDATE:
                        // A date search uses the From and To pickers in place of the value picker.
                        IsVisibleFilterPicker = false;
                        break;
                    default:
                        break;
                }
            }
            
		}
        /// <summary>
        /// Loads the search result.
        /// </summary>
		private void LoadSearchResult()
		{
            // For status and type searches, a picked value is required, and a missing one raises
            // the matching alert. A date search normally reaches the else branch, where the
            // default case sends nothing.
            if (SelectedSearchValues != null)
            {
                switch (SelectedSearchType)
                {
                    case SEARCHTYPE_PAYMENTSTATUS:
                        // Matches the picked value exactly; for example, picking "Failed" keeps
                        // only transactions whose status is exactly "Failed".
                        FilterTransactionDetails = new CustomObservableCollection<Transaction>(TransactionDetails.Where(x => x.PaymentStatus == SelectedSearchValues));
                        break;
                    case SEARCHTYPE_PAYMENTTYPE:
                        FilterTransactionDetails = new CustomObservableCollection<Transaction>(TransactionDetails.Where(x => x.PaymentType == SelectedSearchValues));
                        break;
					default:
						break;
                }
                // Marks the filter as applied so that Print sends the filter in the request body.
                IsFilterApplied = true;
            }
            else
            {
                switch (SelectedSearchType)
                {
                    case SEARCHTYPE_PAYMENTSTATUS:
                        AlertHandler.Instance.SendMessage(CreateAlertForMessage(PTITLE_SEARCHVALUETITLESTATUS));
                        break;
                    case SEARCHTYPE_PAYMENTTYPE:
                        AlertHandler.Instance.SendMessage(CreateAlertForMessage(PTITLE_SEARCHVALUETITLETYPE));
                        break;
                    default:
                        break;
                }
            }
			
			if (SelectedSearchType == SEARCHTYPE_PAYMENTDATE)
			{
				// The date filter is inclusive at both ends and compares the date part only.
				// Entries without a payment date are left out. For example, From = To = 3 March
				// keeps every payment made on 3 March, whatever its time.
				FilterTransactionDetails = new CustomObservableCollection<Transaction>(TransactionDetails.Where(x => x.PaymentDate.HasValue && FromDate <= x.PaymentDate.Value.Date && ToDate >= x.PaymentDate.Value.Date));
                if (FilterTransactionDetails != null && FilterTransactionDetails.Count == 0)
                {
                    NoTransactionInfo = NOTRANSACTIONAVAILABLE;
                    IsVisibleNoFilterData = true;
                }
                else
                {
                    IsVisibleNoFilterData = false;
                }
				IsFilterApplied = true;
                // Raised explicitly because the setter stays silent when the value has not
                // changed.
                OnPropertyChanged("IsVisibleNoFilterData");
			}
			else
			{
                IsVisibleNoFilterData = false;
			}
            OnEnablePrint();
		}
        /// <summary>
        /// Clears the search result.
        /// </summary>
		private void ClearSearchResult()
		{
			// Resetting the type goes through its setter, which reloads the status values before
			// the selection is cleared.
			SelectedSearchType = SEARCHTYPE_PAYMENTSTATUS;
			SelectedSearchValues = null;
			// The full collection itself becomes the filtered one; no copy is made.
			FilterTransactionDetails = TransactionDetails;
			// Clearing IsFilterApplied makes the next Print request the full, unfiltered document.
			IsVisibleNoFilterData = IsFilterApplied = false;
            FromDate = ToDate = DateTime.Today;
            OnEnablePrint();
		}
        /// <summary>
        /// Gets the payment activity details.
        /// </summary>
		public async void GetPaymentActivityDetails()
        {
			IsBusy = true;

			var mpiresponse = await CaldazaServiceHandler.HttpClientGetAsync(API_PREMIUMPAYMENTS, PageTitle);
            if (mpiresponse != null)
            {
                string response = await mpiresponse.HttpResponseMessage.Content.ReadAsStringAsync();

                // A body that is the literal text "null" is handled the same as no data.
                if (response != null && response != "null")
                {
                    // After a load, both properties point to the same collection, which drops any
                    // filter that was in effect. LoadSearchValues then rebuilds the picker values
                    // from the new data.
                    FilterTransactionDetails = TransactionDetails = new CustomObservableCollection<Transaction>(JsonConvert.DeserializeObject<List<Transaction>>(response));
                    CALDAZA.UI.Mobile.App.IsRefreshTranscationList = false;
                    LoadSearchValues();

                }
                else
                {
                    FilterTransactionDetails = TransactionDetails = new ObservableCollection<Transaction>();
                }
                // Print availability is re-evaluated on both branches once the list is known.
                if (TransactionDetails == null || TransactionDetails.Count <= 0)
				{
					NoTransactionInfo = NOTRANSACTIONAVAILABLE;
					NoTransactionInfoVisible = true;
                    OnEnablePrint();
				}
				else
				{
					NoTransactionInfoVisible = false;
                    OnEnablePrint();
				}
                IsBusy = false;
            }
            else
            {
                // On a null response, the lists already shown are kept unchanged.
                IsBusy = false;
            }

        }
        /// <summary>
        /// Shows the transaction details.
        /// </summary>
        /// <param name="SelectedTransaction">Selected transaction.</param>
        void ShowTransactionDetails(Transaction SelectedTransaction)
        {
            var detailPage = new TransactionDetailPage(SelectedTransaction);
            Navigation.PushAsync(detailPage);
        }
        /// <summary>
        /// Downloads the payment activity.
        /// </summary>
        private async void DownloadPaymentActivity()
        {
            IsBusy = true;

            CaldazaResponseMessage mpiresponse;
            if (IsFilterApplied)
            {
                PaymentActivityFilter filter = new PaymentActivityFilter();
                filter.SearchBy = SelectedSearchType;
                filter.SearchValue = SelectedSearchValues;
                filter.StartDate = FromDate;
                filter.EndDate = ToDate;

                // All filter fields are sent whatever the search type. A date search carries a
                // null SearchValue, and a status or type search still carries the current dates.
                mpiresponse = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(filter), API_DOWN_ACTIVITYPAYMENTSTATEMENT, string.Empty);
            }
            else
            {
                mpiresponse = await CaldazaServiceHandler.HttpClientPostAsync(API_DOWN_ACTIVITYPAYMENTSTATEMENT);
            }                        

            if (mpiresponse != null)
            {
                IsBusy = true;
                var filebytes = await mpiresponse.HttpResponseMessage.Content.ReadAsByteArrayAsync();

                if (filebytes.Length != 0)
                {
                    var filename = mpiresponse.HttpResponseMessage.Content.Headers.ContentDisposition?.FileName.PdfFileName();
                    // Falls back to Transaction.pdf when the server gives no file name.
                    DependencyService.Get<IDownloadManager>().Download(filebytes, string.IsNullOrEmpty(filename) ? "Transaction.pdf" : filename, string.Empty);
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
	}
}
