/*
 * Drives the referrals tab: it loads the user's referrals from the service, keeps the full list
 * and a date-filtered subset shown one item at a time, and can show an issued/denied banner for
 * one referral code. GetReferralDetails fetches AllReferralsDetails, then OnClear resets the range
 * to the last year and runs OnSearch. OnSearch filters into ReferralsDetails, whose setter
 * recomputes each item's arrow flags. Position indexes that subset, and letter downloads use
 * either the code-matched referral or the item at Position. The download result and busy changes
 * come back as MessagingCenter messages registered in SubscribeMessage. PageVisit records an audit
 * visit and stores a local flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.CompilerServices;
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
    /// ReferralsPageModel class inherits BasePageModel
    /// Class to perform all operations on the referrals page
    /// </summary>
    class ReferralsPageModel : BasePageModel
    {
        #region Private class variables
        /// <summary>
        /// private class variables
        /// </summary>
        private int _position;
        /// <summary>
        /// Backing field for Loaded, set to true at the end of the constructor.
        /// </summary>
        private bool _loaded;
        private bool _isIssuedReferral;
        private string _referralCodeTitle;
        private string _referralCodeMessage;
        private bool _showReferralCodeMessage;
        private bool _showIssuedlLetter;
        private bool _showDeniedlLetter;
        /// <summary>
        /// Referral matched by the code given to GetReferralDetails; once set, the letter commands
        /// download this one instead of the item at Position.
        /// </summary>
        private ReferralsModel _codeReferral;
        /// <summary>
        /// Local key/value store; PageVisit uses it to record that the referrals page was visited.
        /// </summary>
        public DataStorageService storageService;
       
        #endregion
        #region

        /// <summary>
        /// Set to true only after a successful fetch in GetReferralDetails, which also returns it;
        /// a failed fetch returns the previous value.
        /// </summary>
        public bool IsReadyToLoadCarousel { get; set; }
        /// <summary>
        /// Index into ReferralsDetails. OnArrowClicked keeps it between 0 and Count - 1, and
        /// OnSearch resets it to 0.
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }
        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }
        public bool IsIssueReferral
        {
            get
            {
                return _isIssuedReferral;
            }
            set
            {
                _isIssuedReferral = value;
                OnPropertyChanged("IsIssueReferral");
            }
        }
        public string ReferralCodeTitle
        {
            get
            {
                return _referralCodeTitle;
            }
            set
            {
                _referralCodeTitle = value;
                OnPropertyChanged("ReferralCodeTitle");
            }
        }
        public string ReferralCodeMessage
        {
            get
            {
                return _referralCodeMessage;
            }
            set
            {
                _referralCodeMessage = value;
                OnPropertyChanged("ReferralCodeMessage");
            }
        }
        /// <summary>
        /// Controls the code banner; it is turned off by an invalid code, by viewing all referrals
        /// and by opening a letter.
        /// </summary>
        public bool ShowReferralCodeMessage
        {
            get
            {
                return _showReferralCodeMessage;
            }
            set
            {
                _showReferralCodeMessage = value;
                OnPropertyChanged("ShowReferralCodeMessage");
            }
        }
        public bool ShowIssuedlLetter
        {
            get
            {
                return _showIssuedlLetter;
            }
            set
            {
                _showIssuedlLetter = value;
                OnPropertyChanged("ShowIssuedlLetter");
            }
        }
        public bool ShowDeniedlLetter
        {
            get
            {
                return _showDeniedlLetter;
            }
            set
            {
                _showDeniedlLetter = value;
                OnPropertyChanged("ShowDeniedlLetter");
            }
        }
        #endregion


        #region public vars

        /// <summary>
        /// The default range runs from one year before today up to today; OnClear restores these
        /// same values.
        /// </summary>
        DateTime _fromDate = DateTime.Today.AddYears(-1);
        DateTime _toDate = DateTime.Today;
        public DateTime FromDate
        {
            get
            {
                return _fromDate;
            }
            set
            {
                _fromDate = value;
                OnPropertyChanged("FromDate");
            }
        }
        public DateTime ToDate
        {
            get
            {
                return _toDate;
            }
            set
            {
                _toDate = value;
                OnPropertyChanged("ToDate");
            }
        }
        /// <summary>
        /// Private backing store for ReferralsDetails; UpdateReferralDetails reads it directly.
        /// </summary>
        ObservableCollection<ReferralsModel> _referralsDetails { get; set; }
        /// <summary>
        /// Full list from the last fetch; OnSearch always filters from this and not from the
        /// currently shown subset.
        /// </summary>
        public ObservableCollection<ReferralsModel> AllReferralsDetails { get; set; }
        /// <summary>
        /// The same instance is assigned to ReferralsDetails in OnSearch, so both names refer to
        /// one collection.
        /// </summary>
        public ObservableCollection<ReferralsModel> FilteredReferralsDetails { get; set; }

        public ObservableCollection<ReferralsModel> ReferralsDetails
        {
            get
            {
                return _referralsDetails;
            }
            // Arrow flags are computed before the notification, so a bound view already sees them
            // set. The value must not be null, because UpdateReferralDetails reads its Count; the
            // constructor assigns an empty collection for this reason.
            set
            {
                _referralsDetails = value;
                UpdateReferralDetails();
                OnPropertyChanged("ReferralsDetails");
            }
        }

        bool _noResultFound;
        public bool NoResultFound
        {
            get { return _noResultFound; }
            set
            {
                // Notifies only on an actual change, so repeated searches with the same outcome
                // raise no events.
                if (_noResultFound != value)
                {
                    _noResultFound = value;
                    OnPropertyChanged("NoResultFound");
                }
            }
        }

        #region
        /// <summary>
        /// Sets each item's arrows by its place in the list. Example with 3 items: index 0 gets
        /// left false and right true; index 1 gets both true; index 2 gets left true and right
        /// false. A single item gets both false, and an empty list is left alone.
        /// </summary>
        public void UpdateReferralDetails()
        {
            if (_referralsDetails.Count > 0)
            {
                for (int i = 0; i < _referralsDetails.Count; i++)
                {
                    // The single-item test must come first, because that item is both index 0 and
                    // the last index.
                    if (i == 0 && i == _referralsDetails.Count - 1)
                    {
                        _referralsDetails[i].LeftArrow = false;
                        _referralsDetails[i].RightArrow = false;
                    }
                    else if (i == _referralsDetails.Count - 1)
                    {
                        _referralsDetails[i].LeftArrow = true;
                        _referralsDetails[i].RightArrow = false;
                    }
                    else if (i == 0)
                    {
                        _referralsDetails[i].LeftArrow = false;
                        _referralsDetails[i].RightArrow = true;
                    }
                    else
                    {
                        _referralsDetails[i].LeftArrow = true;
                        _referralsDetails[i].RightArrow = true;
                    }
                }

            }
        }

        #endregion

        #region Icommands
        public ICommand TapSearchCommand { get; set; }
        public ICommand TapCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand TapClearCommand { get; set; }
        public ICommand OnReferralLetterClickCommand { get; set; }
        public ICommand ArrowClickCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        public ICommand DynamicNotificationConfirmCommand { get; set; }

        public ICommand DynamicNotificationPagingCommand { get; set; }
        public ICommand DynamicNotifiationAcknowlegementCommand { get; set; }
        public ICommand DynamicNotifiationDisableCommand { get; set; }
        public ICommand ShowLetterCommand { get; set; }
        public ICommand ViewAllReferralCommand { get; set; }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to initialise all the objects of present class
        /// </summary>
        /// <param name="navigation">Navigation page</param>
        public ReferralsPageModel(INavigation navigation)
        {
            NavigationPageTitle = "Referrals";
            Navigation = navigation;
            Application.Current.Properties["SelectedMenu"] = "Referrals";
            AllReferralsDetails = new ObservableCollection<ReferralsModel>();
            ReferralsDetails = new ObservableCollection<ReferralsModel>();
            storageService = new DataStorageService();
            TapCommand = new Command(OnTapped_MoreInfo);
            TapClearCommand = new Command(OnClear);
            TapSearchCommand = new Command(OnSearch);
            MenuCommand = new Command(OnMenuTap);
            OnReferralLetterClickCommand = new Command(OnReferralLetterClicked);
            ArrowClickCommand = new Command(OnArrowClicked);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            DynamicNotificationConfirmCommand = new Command(OnDynamicNotificationConfirmCommand);
            DynamicNotificationPagingCommand = new Command(OnDynamicNotificationPagingCommand);
            DynamicNotifiationAcknowlegementCommand = new Command(OnDynamicNotifiationAcknowlegementCommand);
            DynamicNotifiationDisableCommand = new Command(OnDynamicNotifiationDisableCommand);
            ShowLetterCommand = new Command(OnShowLetterCommand);
            ViewAllReferralCommand = new Command(OnViewAllReferralCommand);
            NoResultFound = false;
            Loaded = true;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// To get referral Details  from CALDAZA-API-Service
        /// </summary>
        /// <param name="referralCode">Pass referral Code from Referral Letter</param>
        /// <returns>set IsReadyToLoadCarousel Property</returns>
        public async Task<bool> GetReferralDetails(string referralCode)
        {

            IsBusy = true;
            var apiResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Referral/GetReferrals", StringResources.ALERT_TITLE_FAQ);

            if (apiResponse != null)
            {
                var response = await apiResponse.HttpResponseMessage.Content.ReadAsStringAsync();
                // Replaces the whole list with the server's data; the banner lookup and the
                // refilter below both work on this new list.
                AllReferralsDetails = JsonConvert.DeserializeObject<ObservableCollection<ReferralsModel>>(response);
                // Only an empty code skips the banner logic. A null code is not equal to
                // string.Empty, so it enters the lookup and matches only referrals whose code is
                // null.
                if (referralCode != string.Empty)
                {
                    List<ReferralsModel> filteredReferrals = AllReferralsDetails.Where(item => item.ReferralCode == referralCode).ToList<ReferralsModel>();
                    if (filteredReferrals.Count > 0)
                    {
                        // With several matches for one code, only the first is used.
                        ReferralsModel item = filteredReferrals.ToArray()[0];
                        _codeReferral = item;
                        ShowReferralCodeMessage = true;
                        // Any status other than exactly "ISSUED" is shown as a denied referral
                        // with the denial-letter button.
                        if (item.Status == "ISSUED")
                        {
                            ShowIssuedlLetter = true;
                            ShowDeniedlLetter = false;
                            ReferralCodeTitle = "Issued Referral";
                            ReferralCodeMessage = "Your referral to Dr." + item.ProviderTo + " has been issued. Please click on 'View Refferal' button below to open the referral or click on 'View All Referrals' to view a list of all referral letters.";
                        }
                        else
                        {
                            ShowIssuedlLetter = false;
                            ShowDeniedlLetter = true;
                            ReferralCodeTitle = "Denied Referral";
                            ReferralCodeMessage = "Your referral to Dr." + item.ProviderTo + " has been denied. Please click on 'Denial Letter' button to open the denial letter or click on 'View All Referrals' to view a list of all referral letters.";
                        }
                    }
                    else 
                    {
                        // For an unknown code, the banner is hidden and an alert is sent;
                        // _codeReferral keeps whatever it held before.
                        ShowReferralCodeMessage = false;

                        AlertHandler.Instance.SendMessage(new AlertModel() { Title = "My Referrals", Message = "Referral code is invalid" });
                    }
                }
                // Resets the date range and refilters, which fills the list shown, recomputes the
                // arrows and moves Position to 0.
                OnClear();
                IsReadyToLoadCarousel = true;
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }
            return IsReadyToLoadCarousel;
        }
        #endregion



        #region Private methods
        /// <summary>
        /// Open URL
        /// </summary>
        /// <param name="sender">child Element Sender</param>
        private static void OnTapped_MoreInfo(object sender)
        {
            // Ignores the sender and opens the configured web home address in the device browser.
            Device.OpenUri(new Uri(ApplicationConfig.WebHomeUrl));
        }
        /// <summary>
        /// Download Letter
        /// </summary>
        /// <param name="sender">child Element Sender</param>
        private async void OnReferralLetterClicked(object sender)
        {
            // The sender is either a ReferralsModel (banner path) or a boxed int index into the
            // shown list. For example, sender 2 downloads ReferralsDetails[2].
            var referral = sender as ReferralsModel ?? ReferralsDetails[(int)sender];
            IsBusy = true;
            // The request path is built from the referral's code and EmpID.
            var data = await CaldazaServiceHandler.HttpClientGetAsync(string.Format("/Referral/ReferralPDF/{0}/{1}", referral.ReferralCode, referral.EmpID), PageTitle);
            if (data != null)
            {
                byte[] bytes = await data.HttpResponseMessage.Content.ReadAsByteArrayAsync();
                IsBusy = false;
                try
                {
                    // "AlertReferralPage" is the sender name that SubscribeMessage listens on for
                    // the no-app and error results. Exceptions from the download are caught with
                    // nothing done, and the busy flag has already been cleared.
                    DependencyService.Get<IDownloadManager>().Download(bytes, string.Format("Referral_{0}.pdf", referral.ReferralCode), "AlertReferralPage");
                }
                catch (Exception)
                {
                }
            }
            else
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// To manage Next/Previous Arrows
        /// </summary>
        /// <param name="obj">Object</param>
        private void OnArrowClicked(object obj)
        {
            // The command parameter's text selects the direction; any other value leaves Position
            // unchanged.
            switch (obj.ToString())
            {
                case "Increment":
                    {
                        // Stops at the last item. With 3 items and Position 2, 3 <= 2 is false, so
                        // Position stays at 2.
                        if (Position + 1 <= ReferralsDetails.Count - 1)
                        {
                            Position++;


                        }
                        break;
                    }
                case "Decrement":
                    {
                        if (Position - 1 >= 0)
                        {
                            Position--;
                        }
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Applay filter on Date
        /// </summary>
        private void OnSearch()
        {

            DateTime startDate = FromDate;
            DateTime endDate = ToDate;
            // When the start date is after the end date, an alert is sent and both the shown list
            // and Position are left unchanged.
            if (startDate > endDate)
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_CHANGE_DATE));
                return;
            }
            Position = 0;
            // Both ends of the range are inclusive, and the filter always runs over the full
            // fetched list.
            FilteredReferralsDetails = new ObservableCollection<ReferralsModel>(AllReferralsDetails.Where(x => (x.DateReferred.CompareTo(startDate) >= 0) 
                                        && (x.DateReferred.CompareTo(endDate) <= 0)));
            ReferralsDetails = FilteredReferralsDetails;
            // Drives the empty-state message: true when the filter matched nothing.
            NoResultFound = (ReferralsDetails == null || ReferralsDetails.Count == 0);
        }

        /// <summary>
        /// Reset filter on Date
        /// </summary>
        private void OnClear()
        {

            FromDate = DateTime.Today.AddYears(-1);
            ToDate = DateTime.Today;
            OnSearch();
        }

        /// <summary>
        /// Only hides the banner; the list shown was already filled by GetReferralDetails.
        /// </summary>
        public void OnViewAllReferralCommand(object obj)
        {
            ShowReferralCodeMessage = false;
        }

        public void OnShowLetterCommand(object obj)
        {
            // For either parameter value, this downloads the code-matched referral if one is set,
            // otherwise the item at Position, and then hides the banner.
            if ((string)obj == "Issued")
            {
                OnReferralLetterClicked((object)_codeReferral ?? Position);
                ShowReferralCodeMessage = false;
                return;
            }
            OnReferralLetterClicked((object)_codeReferral ?? Position);
            ShowReferralCodeMessage = false;
        }


        /// <summary>
        /// Registers listeners for messages sent back by the platform download code; each call adds
        /// these subscriptions again.
        /// </summary>
        public void SubscribeMessage()
        {
            // to subscribe if app is not available
            if (Device.RuntimePlatform == Device.Android)
            {
                // Android only: raised when no installed app can open the downloaded document.
                MessagingCenter.Subscribe<String>(
                    "AlertReferralPage",
                    "AlertReferralPageNoApp",
                    (sender) =>
                    {
                        AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_FORM_NO_APP_DOCUMENT });
                    });

            }
            // to subscribe if error
            MessagingCenter.Subscribe<String>(
               "AlertReferralPage",
               "AlertReferralPageError",
               (sender) =>
               {
                   // Raised on a download error; shows the generic failure alert.
                   AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_TITLE_FORMDOCUMENT, Message = StringResources.ALERT_WENT_WRONG });
               });
            // to set the busy property to true
            MessagingCenter.Subscribe<String>(
                    "AlertReferalPage",
                    "SetBusyTrue",
                    (sender) =>
                    {
                        // Lets the platform side turn the busy indicator on during a download.
                        IsBusy = true;

                    });
            // to set the busy property to false
            MessagingCenter.Subscribe<String>(
                    "AlertReferralPage",
                    "SetBusyFalse",
                    (sender) =>
                    {
                        // Lets the platform side turn the busy indicator off.
                        IsBusy = false;

                    });

        }
        public async Task PageVisit()
        {
            IsBusy = true;
            // Audit record sent as a JSON body with visit type "REFERRALS".
            var requestAudit = new PageVisit {
                VisitType = "REFERRALS"
            };
            var json = JsonConvert.SerializeObject(requestAudit);
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(json, "/Account/AuditPageVisit", "Audit Page Visit",false);
            if (response != null)
            {
                // Deleting before saving replaces any earlier value of "referralsVisit" with
                // "true"; this happens only after the post returns a non-null response.
                await storageService.Delete_Value("referralsVisit");
                await storageService.Save_Value("referralsVisit", "true");
                IsBusy = false;
            }
            else
            {
                // On a failed post nothing is stored locally, so the visit flag keeps its previous
                // state.
                IsBusy = false;
            }
        }
        #endregion
    }
}
