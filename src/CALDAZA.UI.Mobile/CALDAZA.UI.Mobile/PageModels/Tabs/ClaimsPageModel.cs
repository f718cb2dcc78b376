/*
 * Backs the claims tab: it loads the employee's claims, filters them by service date into a
 * carousel list, and reads server configuration that decides EOB visibility and maintenance mode.
 * After construction, GetClaimDetails fills AllClaimsDetails and calls OnClear, which resets the
 * date window and runs OnSearch. OnSearch narrows the list into ClaimsDetails, whose setter
 * recomputes each item's carousel arrows. OnEobClicked posts an EOB request for the selected claim
 * and then either shows an alert or hands a file location to the platform download manager.
 * SubscribeMessage registers the MessagingCenter handlers that show alerts and toggle IsBusy, the
 * busy flag that every request method sets and clears.
 */
using System;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Windows.Input;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.PageModels.Common;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using System.Linq;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    class ClaimsPageModel : BasePageModel
    {
        private int _position;
        private bool _loaded;
        private bool _isCHCEnabled = false;
        /// <summary>
        /// The default search window runs from the same calendar day one year ago through today,
        /// and OnClear restores these same values.
        /// </summary>
        private DateTime _fromDate = DateTime.Today.AddYears(-1);
        private DateTime _toDate = DateTime.Today;
        private bool _pageEnabled=  false;
        private bool _pageDisabled = false;
        private string _pageMaintenanceMessage;
        private bool _isShowEOBMenu = false;
        private bool _isShowEOBSection = false;
        /// <summary>
        /// Set to true only after a non-null claims response and returned by GetClaimDetails.
        /// Nothing here resets it, so once a load succeeds it stays true.
        /// </summary>
        public bool IsReadyToLoadCarousel { get; set; }
        /// <summary>
        /// Used only by PageVisit, to store the "claimsVisit" flag.
        /// </summary>
        public DataStorageService storageService;
        public int Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }
        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                _loaded = value;
                OnPropertyChanged("Loaded");
            }
        }   

        public bool IsCHCEnabled
        {
            get { return _isCHCEnabled; }
            set
            {
                _isCHCEnabled = value;
                OnPropertyChanged("IsCHCEnabled");
            }
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                _fromDate = value;
                OnPropertyChanged("FromDate");
            }
        }

        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                _toDate = value;
                OnPropertyChanged("ToDate");
            }
        }

        public bool PageEnabled
        {
            get { return _pageEnabled; }
            set
            {
                _pageEnabled = value;
                OnPropertyChanged("PageEnabled");
            }
        }

        public bool PageDisabled
        {
            get { return _pageDisabled; }
            set
            {
                _pageDisabled = value;
                OnPropertyChanged("PageDisabled");
            }
        }

        public string PageMaintenanceMessage
        {
            get { return _pageMaintenanceMessage; }
            set
            {
                _pageMaintenanceMessage = value;
                OnPropertyChanged("PageMaintenanceMessage");
            }
        }

        public bool IsShowEOBMenu
        {
            get { return _isShowEOBMenu; }
            set
            {
                _isShowEOBMenu = value;
                OnPropertyChanged("IsShowEOBMenu");
            }
        }

        public bool IsShowEOBSection
        {
            get { return _isShowEOBSection; }
            set
            {
                _isShowEOBSection = value;
                OnPropertyChanged("IsShowEOBSection");
            }
        }

        /// <summary>
        /// Backing store for ClaimsDetails. Only an assignment through the public setter recomputes
        /// the arrows, so adding items to the collection in place leaves them stale.
        /// </summary>
        ObservableCollection<ClaimsModel> _claimsDetails { get; set; }
        /// <summary>
        /// AllClaimsDetails holds the full unfiltered server list. FilteredClaimsDetails holds the
        /// latest search result, which OnSearch also assigns to ClaimsDetails.
        /// </summary>
        public ObservableCollection<ClaimsModel> AllClaimsDetails {get;set; }
        public ObservableCollection<ClaimsModel> FilteredClaimsDetails { get; set; }
        /// <summary>
        /// UpdateClaimDetails runs before the change notification, so bound views see the arrows
        /// already set. Assigning null throws, because UpdateClaimDetails reads Count.
        /// </summary>
        public ObservableCollection<ClaimsModel> ClaimsDetails
        {
            get { return _claimsDetails; }
            set
            {
                _claimsDetails = value;
                UpdateClaimDetails();
                OnPropertyChanged("ClaimsDetails");
            }
        }

        bool _noResultFound;
        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public bool NoResultFound
        {
            get
            {
                return _noResultFound;
            }
            set
            {
                if (_noResultFound != value)
                {
                    _noResultFound = value;
                    OnPropertyChanged(nameof(NoResultFound));
                }
            }
        }

        /// <summary>
        /// Sets each claim's arrows from its position so the carousel shows only moves that are
        /// possible. For three items the pairs (left, right) are index 0 (false, true), index 1
        /// (true, true) and index 2 (true, false). An empty list is skipped.
        /// </summary>
        public void UpdateClaimDetails()
        {
            if (_claimsDetails.Count != 0)
            {
                for (int index = 0; index < _claimsDetails.Count; index++)
                {
                    // The single-item case is tested first so the lone item, which is also the
                    // last, does not get a left arrow from the next branch.
                    if (index == 0 && index == _claimsDetails.Count - 1)
                    {
                        _claimsDetails[index].LeftArrow = false;
                        _claimsDetails[index].RightArrow = false;
                    }
                    else if (index == _claimsDetails.Count - 1)
                    {
                        _claimsDetails[index].LeftArrow = true;
                        _claimsDetails[index].RightArrow = false;
                    }
                    else if (index == 0)
                    {
                        _claimsDetails[index].LeftArrow = false;
                        _claimsDetails[index].RightArrow = true;

                    }
                    else
                    {
                        _claimsDetails[index].LeftArrow = true;
                        _claimsDetails[index].RightArrow = true;
                    }
                }
            }
        }
        public ICommand TapSearchCommand { get; set; }
        public ICommand TapCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand TapClearCommand { get; set; }
        public ICommand OnEobClickCommand { get; set; }
        public ICommand ArrowClickCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }

        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        /// <summary>
        /// Assigning ClaimsDetails here runs UpdateClaimDetails on an empty list, which does
        /// nothing. The page starts enabled until getPageMaintenanceConfigSettings says otherwise,
        /// and the tab also records itself as "SelectedMenu" in Application.Current.Properties.
        /// </summary>
        public ClaimsPageModel(INavigation navigation)
        {
            NavigationPageTitle = "Claims";
            Navigation = navigation;
            SetTabIcons("Claims");
            Application.Current.Properties["SelectedMenu"] = "Claims";
            AllClaimsDetails = new ObservableCollection<ClaimsModel>();
            ClaimsDetails = new ObservableCollection<ClaimsModel>();
            storageService = new DataStorageService();
            TapCommand = new Command(OnTapped_MoreInfo);
            TapClearCommand = new Command(OnClear);
            TapSearchCommand = new Command(OnSearch);
            MenuCommand = new Command(OnMenuTap);
            OnEobClickCommand = new Command(OnEobClicked);
            ArrowClickCommand = new Command(OnArrowClicked);
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);
            NoResultFound = false;
            PageEnabled = true;
            PageDisabled = false;
            PageMaintenanceMessage = string.Empty;
            Loaded = true;
        }

        /// <summary>
        /// Fetches the configuration list and uses the first entry whose Code is "EOB_VENDOR". That
        /// entry's CurrentSetting is itself JSON, which is parsed into EOBSetting: chc sets
        /// IsCHCEnabled and accessTo picks IsShowEOBMenu. The method returns IsCHCEnabled for
        /// callers.
        /// </summary>
        public async Task<bool> IsCHCEOBSettingEnabled()
        {
            IsBusy = true;
            // IsCHCEnabled starts as true, so when the request returns null none of the branches
            // below run and the method returns true.
            IsCHCEnabled = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration", StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                var allSettings = JsonConvert.DeserializeObject<ObservableCollection<ConfigurationModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                var enabledSetting = allSettings.Where(setting => setting.Code == "EOB_VENDOR").ToArray();
                if (enabledSetting.Length != 0 && !string.IsNullOrEmpty(enabledSetting[0].CurrentSetting))
                {
                    // Where CHC is Enabled or NOt
                    var eobSettings = JsonConvert.DeserializeObject<EOBSetting>(enabledSetting[0].CurrentSetting.Trim());
                    if (eobSettings != null)
                    {
                        IsCHCEnabled = eobSettings.chc;
                        // Enum.Parse matches member names case-sensitively and throws on a name
                        // that is not in EOBAccessTo or on a null name.
                        switch ((EOBAccessTo)System.Enum.Parse(typeof(EOBAccessTo), eobSettings.accessTo))
                        {
                            case EOBAccessTo.None:
                                IsShowEOBMenu = false;
                                break;
                            case EOBAccessTo.All:
                                IsShowEOBMenu = true;
                                break;
                            case EOBAccessTo.VIPOnly:
                                // The session's vip flag is compared without regard to case, so
                                // "Y" and "y" both show the menu and any other value hides it.
                                if (ObjSessionModel.vip.ToLower() == "y")
                                    IsShowEOBMenu = true;
                                else
                                    IsShowEOBMenu = false;
                                break;
                            default:
                                IsShowEOBMenu = false;
                                break;
                        }
                    }
                    else
                    {
                        IsCHCEnabled = false;
                        IsShowEOBMenu = false;
                    }
                    IsBusy = false;
                }
                else
                {
                    IsCHCEnabled = false;
                    IsShowEOBMenu = false;
                }

                // The EOB section needs both a participant or dependent role and a visible menu.
                // For example, a participant with accessTo None gets no section.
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

                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }

            return IsCHCEnabled;
        }

        //page maintenance message.
        public async Task getPageMaintenanceConfigSettings()
        {
            IsBusy = true;
            CaldazaResponseMessage pageMaintenanceResponse = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration/PageMaintenanceConfig", StringResources.ALERT_TITLE_FAQ);
            if (pageMaintenanceResponse != null)
            {
                var pageMaintenanceList = JsonConvert.DeserializeObject<MaintenanceConfigv2>(await pageMaintenanceResponse.HttpResponseMessage.Content.ReadAsStringAsync());
                if (pageMaintenanceList.PageMaintenance != null)
                {
                    foreach (var page in pageMaintenanceList.PageMaintenance.PageList)
                    {
                        if (!string.IsNullOrEmpty(page.PageName))
                        {
                            if (page.PageName.ToLower() == "claims")
                            {
                                if (page.Status == true)
                                {
                                    PageMaintenanceMessage = pageMaintenanceList.PageMaintenance.Message;
                                    PageDisabled = true;
                                    PageEnabled = false;
                                }
                                else
                                {
                                    PageMaintenanceMessage = string.Empty;
                                    PageEnabled = true;
                                    PageDisabled = false;
                                }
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

        /// <summary>
        /// Requests the claims for the session's empId and replaces AllClaimsDetails with the
        /// response. The carousel then shows last year's claims starting at Position 0.
        /// </summary>
        public async Task<bool> GetClaimDetails()
        {
            IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync("/Claims/Employee?empId=" + ObjSessionModel.empId.ToString(), StringResources.ALERT_TITLE_FAQ);
            if (response != null)
            {
                AllClaimsDetails = JsonConvert.DeserializeObject<ObservableCollection<ClaimsModel>>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                // Must run after AllClaimsDetails is assigned, because OnSearch filters that list.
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

        /// <summary>
        /// Ignores its argument and opens the configured web home URL through the platform.
        /// </summary>
        static void OnTapped_MoreInfo(object sender)
        {
            Device.OpenUri(new System.Uri(ApplicationConfig.WebHomeUrl));
        }
        /// <summary>
        /// The command parameter is the claim's index in the currently filtered ClaimsDetails. The
        /// request carries the session mpid, vip flag and the CHC setting loaded earlier. The
        /// "Email" case adds the session email and then falls through to the same post as
        /// "Download".
        /// </summary>
        private async void OnEobClicked(object sender)
        {
            var index = (int)sender;
            var claim = ClaimsDetails[index];
            var eventAction = "Download";

            var objEobAction = new EobActionModel()
            {
                Mpid = ObjSessionModel.mpid,
                ClaimNumber = claim.ClaimId,
                IsVip = ObjSessionModel.vip,
                IsCHCEnabled = IsCHCEnabled

            };

            switch (eventAction)
            {
                case "Email":
                    objEobAction.Email = ObjSessionModel.Email;
                    goto case "Download";
                case "Download":
                    IsBusy = true;
                    CaldazaResponseMessage httpClientResult = await CaldazaServiceHandler.HttpClientJsonBodyPostForEOBAsync(JsonConvert.SerializeObject(objEobAction), IsCHCEnabled, "/Claims/EOB", PageTitle, false);
                    if (httpClientResult != null)
                    {
                        string result = await httpClientResult.HttpResponseMessage.Content.ReadAsStringAsync();
                        // All spaces and double quotes are stripped, so a JSON string response
                        // "Success" compares equal. Any other text is treated as a file location
                        // and downloaded as the claim id plus ".pdf", for example "12345.pdf".
                        result = result.Replace(" ", "").Replace("\"", "").Trim();
                        IsBusy = false;
                        if (result == "Success")
                        {
                            AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_CLAIMS_EMAIL_SENT));
                        }
                        else
                        {
                            try
                            {
                                var downloadFile = DependencyService.Get<IDownloadManager>();
                                // The "AlertClaimPage" tag matches the subscriber key used in
                                // SubscribeMessage, whose handlers show alerts and set IsBusy.
                                downloadFile.DownloadFile(result, claim.ClaimId + ".pdf", "AlertClaimPage");
                            }
                            catch
                            {
                            }

                        }
                    }
                    else
                        IsBusy = false;
                    return;
                default:
                    return;
            }
        }
       


        /// <summary>
        /// Keeps Position within 0 to Count - 1. For example, with three claims at Position 2,
        /// "Increment" does nothing. Any other parameter is ignored.
        /// </summary>
        void OnArrowClicked(object obj)
        {
            switch (obj.ToString())
            {
                case "Increment":
                    if (Position + 1 <= ClaimsDetails.Count - 1)
                        Position = Position + 1;
                    break;
                case "Decrement":
                    if ((Position - 1) >= 0)
                        Position = Position - 1;

                    break;
                default: break;
            }
        }

        //SearchButton_Clicked
        void OnSearch()
        {
            var startDate = FromDate;
            var endDate = ToDate;
            if (startDate <= endDate)
            {
                // Position is reset before the list is replaced so the carousel cannot point past
                // the end of a shorter result.
                Position = 0;
                FilteredClaimsDetails = new ObservableCollection<ClaimsModel>(AllClaimsDetails.Where(x => x.FormattedServiceDate.CompareTo(startDate) >= 0 && x.FormattedServiceDate.CompareTo(endDate) <= 0));
                ClaimsDetails = FilteredClaimsDetails;
                // Drives the empty-state view whenever the filtered result has no claims.
                NoResultFound = ClaimsDetails == null || ClaimsDetails.Count == 0;
            }
            else
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_CHANGE_DATE));
            }
        }

        /// <summary>
        /// Restores the default one-year window and re-runs the search over the cached list without
        /// contacting the server.
        /// </summary>
        void OnClear()
        {
            FromDate = DateTime.Today.AddYears(-1);
            ToDate = DateTime.Today;
            OnSearch();
        }

        /// <summary>
        /// Registers handlers under the subscriber key "AlertClaimPage". They show a no-app alert
        /// on Android only, show an error alert on all platforms, and set IsBusy on or off.
        /// </summary>
        public void SubscribeMessage()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                MessagingCenter.Subscribe<string>("AlertClaimPage", "AlertClaimPageNoApp", (sender) =>
                {
                    AlertHandler.Instance.SendMessage(new AlertModel()
                    {
                        Title = StringResources.ALERT_TITLE_FORMDOCUMENT,
                        Message = StringResources.ALERT_FORM_NO_APP_DOCUMENT
                    });

                });
            }
            MessagingCenter.Subscribe<string>("AlertClaimPage", "AlertClaimPageError", (sender) =>
            {
                AlertHandler.Instance.SendMessage(new AlertModel()
                {
                    Title = StringResources.ALERT_TITLE_FORMDOCUMENT,
                    Message = StringResources.ALERT_WENT_WRONG
                });

            });

            MessagingCenter.Subscribe<string>("AlertClaimPage", "SetBusyTrue", (sender) =>
            {
                IsBusy = true;
            });

            MessagingCenter.Subscribe<string>("AlertClaimPage", "SetBusyFalse", (sender) =>
            {
                IsBusy = false;
            });
        }
        
        /// <summary>
        /// Posts a CLAIMS page-visit audit. On a non-null response it deletes and then re-saves the
        /// "claimsVisit" value as "true".
        /// </summary>
        public async Task PageVisit()
        {
            IsBusy = true;
            var visitModelRequest = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(new PageVisit { VisitType = "CLAIMS" }), "/Account/AuditPageVisit", "Audit Page Visit", false);
            if (visitModelRequest != null)
            {
                await storageService.Delete_Value("claimsVisit");
                await storageService.Save_Value("claimsVisit", "true");
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }          
        }
    }
}
