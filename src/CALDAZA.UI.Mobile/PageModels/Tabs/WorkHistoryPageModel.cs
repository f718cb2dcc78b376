/*
 * Loads the member's reported work periods, keeps the full list in a private field and exposes a
 * filtered, newest-first copy with its summed hours. GetWorkHistory sets MinDate to the earliest
 * period's start, then resets the range to MinDate through today and applies it. FilterCommand
 * toggles the filter panel, resets the range, or re-filters after checking that the dates are in
 * order. MinDate, FromDate and ToDate are shared by the load and the filter, so clearing always
 * returns to MinDate through today. PageVisit separately records the visit with the audit service
 * and, when it gets a response, stores a local flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    /// The member's work history: the reported hours by period, filtered by date, with their total.
    /// </summary>
    public class WorkHistoryPageModel : BasePageModel
    {
        private bool _loaded;
        /// <summary>
        /// Starts empty so ApplyFilter works before any load; each load replaces it as a whole.
        /// </summary>
        private List<WorkHistoryModel> _workHistoryDetails = new List<WorkHistoryModel>();
        private ObservableCollection<WorkHistoryModel> _filterWorkHistoryDetails;
        private WorkHistoryModel _selectedWorkHistory;
        private bool _noWorkHistoryInfoVisible;
        private string _noWorkHistoryInfo;
        private bool _isVisibleNoFilterData;
        private bool _isShowFilterOption;
        private ImageSource _filterDropImg;
        private DateTime _fromDate;
        private DateTime _toDate;
        private DateTime _minDate;
        private decimal _totalHours;

        /// <summary>
        /// Local key/value store; only PageVisit writes to it here.
        /// </summary>
        public DataStorageService storageService;

        public WorkHistoryPageModel()
        {
            this.SetTabIcons("Work History");
            this.storageService = new DataStorageService();
            this.MenuCommand = new Command(this.OnMenuTap);
            this.FilterCommand = new Command(this.OnFilter);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            this.FilterDropImg = ImageConstants.IcFilterArrowDown;
            // Until data arrives the range covers the past year up to today; a non-empty load
            // replaces MinDate with the earliest period's start.
            this.MinDate = DateTime.Today.AddYears(-1);
            this.FromDate = this.MinDate;
            this.ToDate = DateTime.Today;
            // Empty rather than null so the list binding has a collection before the first load.
            this.FilterWorkHistoryDetails = new ObservableCollection<WorkHistoryModel>();
            this.Loaded = true;
        }

        #region Properties
        public bool Loaded { get => this._loaded; set { this._loaded = value; this.OnPropertyChanged("Loaded"); } }

        public ObservableCollection<WorkHistoryModel> FilterWorkHistoryDetails { get => this._filterWorkHistoryDetails; set { this._filterWorkHistoryDetails = value; this.OnPropertyChanged("FilterWorkHistoryDetails"); } }

        /// <summary>
        /// The tapped period: shows or hides its employer and union.
        /// </summary>
        public WorkHistoryModel SelectedWorkHistory
        {
            get => this._selectedWorkHistory;
            set
            {
                this._selectedWorkHistory = value;
                this.OnPropertyChanged("SelectedWorkHistory");
                // Each non-null assignment flips that item's IsExpand; a null assignment changes
                // nothing, and other items keep their state.
                if (value != null)
                {
                    value.IsExpand = !value.IsExpand;
                }
            }
        }

        public bool NoWorkHistoryInfoVisible { get => this._noWorkHistoryInfoVisible; set { this._noWorkHistoryInfoVisible = value; this.OnPropertyChanged("NoWorkHistoryInfoVisible"); } }

        public string NoWorkHistoryInfo { get => this._noWorkHistoryInfo; set { this._noWorkHistoryInfo = value; this.OnPropertyChanged("NoWorkHistoryInfo"); } }

        public bool IsVisibleNoFilterData { get => this._isVisibleNoFilterData; set { this._isVisibleNoFilterData = value; this.OnPropertyChanged("IsVisibleNoFilterData"); } }

        public bool IsShowFilterOption { get => this._isShowFilterOption; set { this._isShowFilterOption = value; this.OnPropertyChanged("IsShowFilterOption"); } }

        public ImageSource FilterDropImg { get => this._filterDropImg; set { this._filterDropImg = value; this.OnPropertyChanged("FilterDropImg"); } }

        public DateTime FromDate { get => this._fromDate; set { this._fromDate = value; this.OnPropertyChanged("FromDate"); } }

        public DateTime ToDate { get => this._toDate; set { this._toDate = value; this.OnPropertyChanged("ToDate"); } }

        /// <summary>
        /// Start of the earliest reported period: the first date the pickers offer.
        /// </summary>
        public DateTime MinDate { get => this._minDate; set { this._minDate = value; this.OnPropertyChanged("MinDate"); } }

        public decimal TotalHours { get => this._totalHours; set { this._totalHours = value; this.OnPropertyChanged("TotalHours"); } }

        public ICommand MenuCommand { get; set; }
        public ICommand FilterCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        /// <summary>
        /// Loads the member's work history and shows all of it.
        /// </summary>
        public async void GetWorkHistory()
        {
            this.IsBusy = true;
            // The query takes the session's empId; the menu title goes with the request as
            // context.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/WorkHistory/Employee?empId=" + this.ObjSessionModel.empId, StringResources.MENU_WORK_HISTORY_TEXT);
            if (response != null)
            {
                // A body of JSON null deserializes to null, so it falls back to an empty list.
                this._workHistoryDetails = JsonConvert.DeserializeObject<List<WorkHistoryModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new List<WorkHistoryModel>();
                // An empty result shows the no-data message and leaves MinDate as it was.
                this.NoWorkHistoryInfoVisible = this._workHistoryDetails.Count == 0;
                if (this.NoWorkHistoryInfoVisible)
                {
                    this.NoWorkHistoryInfo = StringResources.WORK_HISTORY_NO_DATA;
                }
                else
                {
                    // Date drops the time of day so the pickers and the filter compare whole days.
                    this.MinDate = this._workHistoryDetails.Min((period) => period.FromDate).Date;
                }
                // Both resets the range and fills FilterWorkHistoryDetails, so the list appears
                // right after loading.
                this.ClearFilter();
            }
            this.IsBusy = false;
        }

        public async Task PageVisit()
        {
            this.IsBusy = true;
            var pageVisit = new PageVisit
            {
                VisitType = "WORK HISTORY"
            };
            // The flag is written only when the audit call returns a response; deleting before
            // saving replaces any earlier value.
            if (await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(pageVisit), "/Account/AuditPageVisit", "Audit Page Visit", false) != null)
            {
                await this.storageService.Delete_Value("workHistoryVisit");
                await this.storageService.Save_Value("workHistoryVisit", "true");
            }
            this.IsBusy = false;
        }

        private void OnFilter(object action)
        {
            // A null parameter becomes an empty string and matches no case.
            switch (Convert.ToString(action))
            {
                case "ShowFilter":
                    this.IsShowFilterOption = !this.IsShowFilterOption;
                    this.FilterDropImg = this.IsShowFilterOption ? ImageConstants.IcFilterArrowUp : ImageConstants.IcFilterArrowDown;
                    break;
                case "Clear":
                    this.ClearFilter();
                    break;
                case "Search":
                    // Equal dates are allowed and select a single day.
                    if (this.FromDate > this.ToDate)
                    {
                        AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_CHANGE_DATE));
                        // Returns without touching the list, so the previous result stays on
                        // screen.
                        return;
                    }
                    this.ApplyFilter();
                    break;
            }
        }

        private void ClearFilter()
        {
            this.FromDate = this.MinDate;
            this.ToDate = DateTime.Today;
            this.ApplyFilter();
        }

        /// <summary>
        /// Shows the periods that overlap the chosen dates, newest first, and their total hours.
        /// </summary>
        private void ApplyFilter()
        {
            // Keeps a period that ends on or after FromDate and starts on or before ToDate,
            // comparing dates only; for a range of the 10th to the 20th, periods 5th–12th and
            // 18th–25th stay and 1st–9th is dropped.
            this.FilterWorkHistoryDetails = new ObservableCollection<WorkHistoryModel>(this._workHistoryDetails
                .Where((period) => period.ToDate.Date >= this.FromDate.Date && period.FromDate.Date <= this.ToDate.Date)
                .OrderByDescending((period) => period.FromDate));
            // The sum over an empty list is 0.
            this.TotalHours = this.FilterWorkHistoryDetails.Sum((period) => period.Hours);
            this.IsVisibleNoFilterData = this.FilterWorkHistoryDetails.Count == 0;
            // Switches to the filter message only when the member has data; otherwise the no-data
            // message set at load stays.
            if (!this.NoWorkHistoryInfoVisible)
            {
                this.NoWorkHistoryInfo = StringResources.WORK_HISTORY_NO_FILTER_DATA;
            }
        }
    }
}
