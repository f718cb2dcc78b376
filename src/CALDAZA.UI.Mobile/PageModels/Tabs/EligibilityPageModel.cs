/*
 * Drives the eligibility tab. It fetches the signed-in person's eligibility record from an
 * endpoint chosen by person type, deserializes it, and turns its fields into the bindable flags,
 * colors and images the page shows. GetEligibility fills MainEligibility, derives the medical and
 * dental enrollment flags, and points QualifyingPeriod at the same record. For participants it
 * then calls QualifyingPeriodData, which replaces QualifyingPeriod with the record's current
 * qualifying period. Separately, GetFlashMessagePageSettings reads key/value settings for a flash
 * banner and then calls GetAddress, whose result the banner's Cancel handler inspects. Properties
 * with backing fields raise OnPropertyChanged so bound views refresh, and IsBusy is raised before
 * each network call and cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using Newtonsoft.Json;
using Xamarin.Essentials;

using CALDAZA.UI.Mobile.Utility;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    class EligibilityPageModel : BasePageModel
    {
        /// <summary>
        /// Deserialized eligibility record for the person. The info-tap handler reads its
        /// ineligibility reasons and indexes into its Dependants list.
        /// </summary>
        private EligibilityModel _displayModel;
        /// <summary>
        /// Starts as the same object as the main record. For participants it is replaced by that
        /// record's CurrentQualifyingPeriod.
        /// </summary>
        private EligibilityModel _qualifyingPeriodModel;

        private bool _loaded;
        private int _position;
        private string _notificationMessage;
        private ImageSource _CurrentRadioButton;
        private ImageSource _PreviuosRadioButton;
        private bool _isNotificationAlertVisible;
        private bool _isParticipantVisibile;
        private bool _isDependentVisibile;
        private bool _isInEligibleReasonVisible;
        private bool _isEnrolledMedicalVisible;
        private bool _isNotEnrolledMedicalVisible;
        private bool _isEnrolledDentalVisible;
        private bool _isNotEnrolledDentalVisible;
        /// <summary>
        /// Local key/value store that PageVisit uses to record the visit marker.
        /// </summary>
        public DataStorageService storageService;

        private bool _IsShowFlashMessage;
        private List<FlashMessageSetting> _flashMessage;
        private string _flashMessageText;
        private string _flashMessageTitle;
        private bool _IsCQEligible;
        private string _tapCommandText;
        private bool _showQualifyingPeriod;
        private bool _QualifyingPeriodDataNotAvailable;
        private bool _showForEligibilityPeriod;
        private bool _ForEligibilityPeriodDataNotAvailable;
        private bool _ShowForEligibilityPeriodBoxView;
        private bool _IsEligibleWithCOBRA;
        private bool _IsRetiree;
        private bool _IsNonRetiree;
        private bool _IsInEligible;
        private bool _IsEligibleWithoutCOBRA;        
        private Color _CQTextColor;
        private int _listViewHeight;
        private string _infoIcon;
        public EligibilityModel MainEligibility { get => _displayModel; set { _displayModel = value; OnPropertyChanged("MainEligibility"); } }
        public EligibilityModel QualifyingPeriod { get => _qualifyingPeriodModel; set { _qualifyingPeriodModel = value; OnPropertyChanged("QualifyingPeriod"); } }


        public bool Loaded { get => _loaded; set { _loaded = value; OnPropertyChanged("Loaded"); } }
        /// <summary>
        /// Plain auto-property with no change notification. GetEligibility sets it and also returns
        /// it, so the caller learns from the result whether there are dependants to show.
        /// </summary>
        public bool IsReadyToLoadCarousel { get; set; }
        public int Position { get => _position; set { _position = value; OnPropertyChanged("Position"); } }
        /// <summary>
        /// This setter and the three below raise a notification only when the value actually
        /// changes. Assigning the same message or image again is therefore silent.
        /// </summary>
        public string NotificationMessage { get => _notificationMessage; set { if (_notificationMessage != value) { _notificationMessage = value; OnPropertyChanged("NotificationMessage"); } } }
        public ImageSource CurrentRadioButton { get => _CurrentRadioButton; set { if (_CurrentRadioButton != value) { _CurrentRadioButton = value; OnPropertyChanged("CurrentRadioButton"); } } }
        public ImageSource PreviuosRadioButton { get => _PreviuosRadioButton; set { if (_PreviuosRadioButton != value) { _PreviuosRadioButton = value; OnPropertyChanged("PreviuosRadioButton"); } } }
        public bool IsNotificationAlertVisible { get => _isNotificationAlertVisible; set { if (_isNotificationAlertVisible != value) { _isNotificationAlertVisible = value; OnPropertyChanged("IsNotificationAlertVisible"); } } }
        public bool IsParticipantVisible { get => _isParticipantVisibile; set { _isParticipantVisibile = value; OnPropertyChanged("IsParticipantVisible"); } }
        public bool IsDependentVisibile { get => _isDependentVisibile; set { _isDependentVisibile = value; OnPropertyChanged("IsDependentVisibile"); } }
        public bool IsInEligibleReasonVisible { get => _isInEligibleReasonVisible; set { _isInEligibleReasonVisible = value; OnPropertyChanged("IsInEligibleReasonVisible"); } }
        public bool IsEnrolledMedicalVisible { get => _isEnrolledMedicalVisible; set { _isEnrolledMedicalVisible = value; OnPropertyChanged("IsEnrolledMedicalVisible"); } }
        public bool IsNotEnrolledMedicalVisible { get => _isNotEnrolledMedicalVisible; set { _isNotEnrolledMedicalVisible = value; OnPropertyChanged("IsNotEnrolledMedicalVisible"); } }
        public bool IsEnrolledDentalVisible { get => _isEnrolledDentalVisible; set { _isEnrolledDentalVisible = value; OnPropertyChanged("IsEnrolledDentalVisible"); } }
        public bool IsNotEnrolledDentalVisible { get => _isNotEnrolledDentalVisible; set { _isNotEnrolledDentalVisible = value; OnPropertyChanged("IsNotEnrolledDentalVisible"); } }

        public bool IsShowFlashMessage { get => _IsShowFlashMessage; set { _IsShowFlashMessage = value; OnPropertyChanged("IsShowFlashMessage"); } }
        public List<FlashMessageSetting> FlashMessageSettingList { get => _flashMessage; set { _flashMessage = value; OnPropertyChanged("FlashMessageSettingList"); } }
        public string FlashMessageText { get => _flashMessageText; set { _flashMessageText = value; OnPropertyChanged("FlashMessageText"); } }
        public string FlashMessageTitle { get => _flashMessageTitle; set { _flashMessageTitle = value; OnPropertyChanged("FlashMessageTitle"); } }
        /// <summary>
        /// No change notification. It starts as an empty Address from the constructor and is
        /// replaced by GetAddress, which can set it to null when the response body is JSON null.
        /// </summary>
        public Address addressDetails { get; set; }

        public bool IsCQEligible { get => _IsCQEligible; set { _IsCQEligible = value; OnPropertyChanged("IsCQEligible"); } }
        public string TapCommandText { get => _tapCommandText; set { _tapCommandText = value; OnPropertyChanged("TapCommandText"); } }
        public bool ShowQualifyingPeriod { get => _showQualifyingPeriod; set { _showQualifyingPeriod = value; OnPropertyChanged("ShowQualifyingPeriod"); } }
        public bool QualifyingPeriodDataNotAvailable { get => _QualifyingPeriodDataNotAvailable; set { _QualifyingPeriodDataNotAvailable = value; OnPropertyChanged("QualifyingPeriodDataNotAvailable"); } }
        public bool ShowForEligibilityPeriod { get => _showForEligibilityPeriod; set { _showForEligibilityPeriod = value; OnPropertyChanged("ShowForEligibilityPeriod"); } }
        public bool ForEligibilityPeriodDataNotAvailable { get => _ForEligibilityPeriodDataNotAvailable; set { _ForEligibilityPeriodDataNotAvailable = value; OnPropertyChanged("ForEligibilityPeriodDataNotAvailable"); } }
        public bool ShowForEligibilityPeriodBoxView { get => _ShowForEligibilityPeriodBoxView; set { _ShowForEligibilityPeriodBoxView = value; OnPropertyChanged("ShowForEligibilityPeriodBoxView"); } }
        public bool IsEligibleWithCOBRA { get => _IsEligibleWithCOBRA; set { _IsEligibleWithCOBRA = value; OnPropertyChanged("IsEligibleWithCOBRA"); } }
        public bool IsRetiree { get => _IsRetiree; set { _IsRetiree = value; OnPropertyChanged("IsRetiree"); } }
        public bool IsNonRetiree { get => _IsNonRetiree; set { _IsNonRetiree = value; OnPropertyChanged("IsNonRetiree"); } }
        public bool IsInEligible { get => _IsInEligible; set { _IsInEligible = value; OnPropertyChanged("IsInEligible"); } }
        public bool IsEligibleWithoutCOBRA { get => _IsEligibleWithoutCOBRA; set { _IsEligibleWithoutCOBRA = value; OnPropertyChanged("IsEligibleWithoutCOBRA"); } }        
        public Color CQTextColor { get => _CQTextColor; set { _CQTextColor = value; OnPropertyChanged("CQTextColor"); } }
        /// <summary>
        /// Derived as 25 per dependant row, so four dependants give a height of 100.
        /// </summary>
        public int ListViewHeight { get => _listViewHeight; set { _listViewHeight = value; OnPropertyChanged("ListViewHeight"); } }

        public string InfoIcon { get => _infoIcon; set { _infoIcon = value; OnPropertyChanged("InfoIcon"); } }

        #region Commands
        public ICommand MenuCommand { get; set; }
        /// <summary>
        /// Receives a string command parameter that OnTapped_Info uses to decide which alert to
        /// show.
        /// </summary>
        public ICommand TapCommand { get; set; }
        public ICommand CloseTapCommand { get; set; }
        public ICommand ArrowClickCommand { get; set; }
        public ICommand TapDependantsFullNameCommand { get; set; }
        public ICommand RadiobtnCommand { get; set; }
        public ICommand FlashMessageCommand { get; set; }

        //infotab implementation for dynamic announcement
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        /// <summary>
        /// Wires the commands, records this tab as the selected menu, and seeds visibility from the
        /// session. Network data is loaded later by the async methods, not here.
        /// </summary>
        public EligibilityPageModel()
        {
            // Strings start empty rather than null so bindings render blank before the flash
            // settings load.
            _flashMessageText = "";
            _flashMessageTitle = "";
            _tapCommandText = "";
            // Yellow is also the colour QualifyingPeriodData assigns when the current period is
            // not eligible.
            _CQTextColor = Color.Yellow;
            _infoIcon = String.Empty;

            // Set Tab Icons
            SetTabIcons("Eligibility");

            //Commands
            #region Commands
            MenuCommand = new Command(OnMenuTap);
            TapCommand = new Command(OnTapped_Info);
            TapDependantsFullNameCommand = new Command(OnTapped_DependantsFullName);

            #endregion

            // Menu Finder
            App.Current.Properties["SelectedMenu"] = "Eligibility";

            // Dismissing the notification only hides it. The message text and the cached state are
            // left unchanged.
            CloseTapCommand = new Command(() => this.IsNotificationAlertVisible = false);

            storageService = new DataStorageService();
            Loaded = true;                
            // Participant and dependent sections are exact complements here, so exactly one of
            // them starts visible.
            IsParticipantVisible = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant));
            IsDependentVisibile = !IsParticipantVisible;

            FlashMessageCommand = new Command(OnFlashMessageCommand);           

            //Dynamic Announcements
            AnnouncementNextPreviousCommand = new Command(OnAnnouncementNextPreviousCommand);
            ShowAnnouncementCommand = new Command(OnShowAnnouncementCommand);
            AnnouncementMessageContentCommand = new Command(OnAnnouncementMessageContentCommand);


            // Gives the Cancel handler a non-null address to inspect until GetAddress replaces it.
            // IsBadAddress on this empty instance holds its default value.
            addressDetails = new Address();
            AssignInfoIcon();
        }
        /// <summary>
        /// UWP looks for the image under an Assets folder, so "infoicon.png" becomes
        /// "Assets\infoicon.png" there. Every other platform uses the bare file name.
        /// </summary>
        public void AssignInfoIcon()
        {
            string iconFile = "infoicon.png";

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.Android:
                    InfoIcon = iconFile;
                    break;
                case Device.UWP:
                    InfoIcon = "Assets\\" + iconFile;
                    break;
                default:
                    InfoIcon = iconFile;
                    break;
            }
        }
        /// <summary>
        /// Fetch Eligibility data from api
        /// </summary>
        public async Task<bool> GetEligibility()
        {
            IsBusy = true;
            IsReadyToLoadCarousel = false;
            
            CaldazaResponseMessage returnResult = new CaldazaResponseMessage();

            // Participant is tested first, so a person holding both types is loaded from the
            // employee endpoint.
            bool isParticipant = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Participant));
            bool isDependent = SessionManager.Instance.hasPersonType(Enum.GetName(typeof(PersonTypes), PersonTypes.Dependent));

            //Get Participant File
            //check if its participant or dependent. retrieve accordingly
            if (isParticipant)
            {
                returnResult = await CaldazaServiceHandler.HttpClientGetAsync("/Eligibility/Employee?empId=" + ObjSessionModel.empId.ToString(), "");
            }
            else if (isDependent)
            {
                returnResult = await CaldazaServiceHandler.HttpClientGetAsync("/Eligibility/DependentEmployee?empId=" + ObjSessionModel.empId.ToString(), "");
            }

            // A null response skips all parsing. Only the busy flag is cleared, and the method
            // returns false.
            if (returnResult != null)
            {
                string result = await returnResult.HttpResponseMessage.Content.ReadAsStringAsync();

                // A body of the literal text "null" is handled like no data, and the carousel
                // stays not ready.
                if (result != null && result != "null")
                {
                    MainEligibility = JsonConvert.DeserializeObject<EligibilityModel>(result);

                    // Status code "RT" marks a retiree. IsNonRetiree is kept as its exact
                    // complement.
                    IsRetiree = MainEligibility.StatusCode == "RT";
                    IsNonRetiree = !IsRetiree;
                    IsInEligible = (!MainEligibility.IsEligible);
                    
                    // Overall status colour and label follow IsEligible. The hours text colour and
                    // the clapboard image follow IsEligibilityHours instead, with the closed bar
                    // shown when hours are met.
                    MainEligibility.EligibilityStatusTextColor = (MainEligibility.IsEligible) ? Color.Green : Color.Red;
                    MainEligibility.EligibilityTextColor = (MainEligibility.IsEligibilityHours) ? Color.Green : Color.Red;
                    MainEligibility.MainStatusName = (MainEligibility.IsEligible) ? "ELIGIBLE" : "INELIGIBLE";
                    MainEligibility.ClapBoardTopBar = (MainEligibility.IsEligibilityHours) ? ImageConstants.ClapBoardTopBarClosed : ImageConstants.ClapBoardTopBarOpened;

                    IsInEligibleReasonVisible = (!MainEligibility.IsEligible);

                    if (MainEligibility.DependantsDisplay != null)
                    {
                        // For example, three dependants give a list height of 75. When
                        // DependantsDisplay is null, the previous height is kept.
                        ListViewHeight = MainEligibility.DependantsDisplay.Count * 25;
                    }

                    // Enrolled medical is shown only when documents were submitted and HCO is not
                    // "NM". With submitted documents exactly one flag of the pair is true. On the
                    // other paths only the not-enrolled flag is set, and the enrolled flag keeps
                    // its earlier value.
                    if (MainEligibility.HealthPlan != null)
                    {
                        if (MainEligibility.HealthPlan.HasSubmittedDocuments)
                        {
                            IsEnrolledMedicalVisible = (MainEligibility.HealthPlan.HCO != "NM");
                            IsNotEnrolledMedicalVisible = (MainEligibility.HealthPlan.HCO == "NM");
                        }
                        else
                        {
                            IsNotEnrolledMedicalVisible = true;
                        }
                    }
                    else
                    {
                        IsNotEnrolledMedicalVisible = true;
                    }
                    // Same rule for dental, with "ND" marking not enrolled. A missing plan or
                    // unsubmitted documents shows not enrolled.
                    if (MainEligibility.DentalPlan != null)
                    {
                        if (MainEligibility.DentalPlan.HasSubmittedDocuments)
                        {
                            IsEnrolledDentalVisible = (MainEligibility.DentalPlan.HCO != "ND");
                            IsNotEnrolledDentalVisible = (MainEligibility.DentalPlan.HCO == "ND");
                        }
                        else
                        {
                            IsNotEnrolledDentalVisible = true;
                        }

                    }
                    else
                    {
                        IsNotEnrolledDentalVisible = true;
                    }

                    //assign to model for carousel display
                    QualifyingPeriod = MainEligibility;

                    // Visibility comes from the record's premium flag. The message text below is
                    // set on every successful load, whether or not the alert is shown.
                    IsNotificationAlertVisible = MainEligibility.ShowNotificationPremium;

                    NotificationMessage = "Missing Premium Payment";

                    // After Fetch Data from API. 
                    if (SessionManager.Instance.Properties.ContainsKey("SessionModel") && SessionManager.Instance.Properties["SessionModel"] != null)
                    {
                        ObjSessionModel = ((SessionModel)SessionManager.Instance.Properties["SessionModel"]);

                        SessionManager.Instance.Properties["SessionModel"] = ObjSessionModel;
                    }

                    // Cache Notification state
                    UserCache.Instance.EligibilityNotificationState = this.IsNotificationVisible;
                    UserCache.Instance.EligibilityNotificationMessage = this.NotificationMessage;

                    // A null Dependants list leaves the ready flag false, as set at the start of
                    // the method. So does an empty list.
                    if (MainEligibility.Dependants != null)
                    {
                        if (MainEligibility.Dependants.Count > 0)
                        {
                            IsReadyToLoadCarousel = true;
                        }
                        else
                        {
                            IsReadyToLoadCarousel = false;
                        }
                    }

                    // Only participants get the qualifying-period flags. This step reads
                    // CurrentQualifyingPeriod from the parsed record.
                    if(isParticipant)
                        QualifyingPeriodData();

                }
                else
                {
                    IsReadyToLoadCarousel = false;
                }
                IsBusy = false;

            }
            else
            {
                IsBusy = false;
            }
            return IsReadyToLoadCarousel;
        }

        /// <summary>
        /// The command parameter's text picks the alert. "MainInfo" shows the overall reason only
        /// when the person is ineligible, and "healthplan" or "dentalplan" show the coverage
        /// explanation. "adultdependents" shows the dental and vision disclaimer, and any other
        /// text is parsed as a zero-based dependant index.
        /// </summary>
        private void OnTapped_Info(object sender)
        {
            string caller = "";
            // A null parameter becomes an empty string, so ToString is never called on null.
            if (sender != null)
                caller = sender.ToString();

            if (caller == "MainInfo")
            {
                if (!MainEligibility.IsEligible)
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_REASON, Message = MainEligibility.InEligibilityReason });
            }
            else if (caller == "healthplan" || caller == "dentalplan")
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = string.Empty, Message = "Your status as Covered or Not-Covered is dependent upon your successful completion of all required enrollment forms, as well as having the minimum hours necessary to be entitled to coverage. If you have opted out of available coverage your status will reflect as Not Covered. Please note that eligibility status and enrollment are separate and distinct." });
            }
            else if(caller == "adultdependents")
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "Dental and Vision Plan Disclaimer", Message = "Please note, under the CALDAZA Health Plan for Active Participants, adult dependents who are between the ages of 19 and 23 are not entitled to dental and vision benefits unless they are currently enrolled as a full - time student and proper documentation has been provided to the CALDAZA Health Plan." });
            }
            else
            {
                // For example, "2" selects the third dependant. The alert appears only if that
                // dependant is not eligible.
                if (!MainEligibility.Dependants[int.Parse(caller)].IsEligible)
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_REASON, Message = MainEligibility.Dependants[int.Parse(caller)].InEligibilityReason });
            }
        }

        private void OnTapped_DependantsFullName(object sender)
        {
        }
        /// <summary>
        /// Derives the qualifying-period flags from the current period. Eligible periods split on
        /// status code: "CN" or "CC" means with COBRA, anything else means without it. Ineligible
        /// periods set both of those flags false. The eligibility-period flags apply only when the
        /// period is not eligible.
        /// </summary>
        private void QualifyingPeriodData()
        {

            QualifyingPeriod = MainEligibility.CurrentQualifyingPeriod;
            IsCQEligible = QualifyingPeriod.IsEligible;
            IsEligibleWithCOBRA = (QualifyingPeriod.IsEligible && (QualifyingPeriod.StatusCode == "CN" || QualifyingPeriod.StatusCode == "CC"));
            IsEligibleWithoutCOBRA = (QualifyingPeriod.IsEligible && (QualifyingPeriod.StatusCode != "CN" && QualifyingPeriod.StatusCode != "CC"));
            // Both dates must differ from "N/A" to show the period, and both must equal "N/A" to
            // show the no-data message. If only one is "N/A", both flags are false and neither
            // element shows.
            ShowQualifyingPeriod = QualifyingPeriod.NextQualifyingPeriodFromFormat != "N/A" && QualifyingPeriod.NextQualifyingPeriodToFormat != "N/A";
            QualifyingPeriodDataNotAvailable = QualifyingPeriod.NextQualifyingPeriodFromFormat == "N/A" && QualifyingPeriod.NextQualifyingPeriodToFormat == "N/A";
            ShowForEligibilityPeriod = IsCQEligible == false && QualifyingPeriod.NextQualifyingPeriodFromFormat != "N/A" && QualifyingPeriod.NextQualifyingPeriodToFormat != "N/A";
            ForEligibilityPeriodDataNotAvailable = IsCQEligible == false && (QualifyingPeriod.NextQualifyingPeriodFromFormat == "N/A" && QualifyingPeriod.NextQualifyingPeriodToFormat == "N/A");
            // The box view appears when either the ineligible period or its no-data message is
            // shown.
            ShowForEligibilityPeriodBoxView = ShowForEligibilityPeriod || ForEligibilityPeriodDataNotAvailable;
            // Green when eligible, yellow otherwise. This clapboard image follows IsEligible,
            // whereas the main record's image follows IsEligibilityHours.
            CQTextColor = QualifyingPeriod.IsEligible ? Color.FromHex("#26b60c") : Color.Yellow;
            QualifyingPeriod.ClapBoardTopBar = QualifyingPeriod.IsEligible ? ImageConstants.ClapBoardTopBarClosed : ImageConstants.ClapBoardTopBarOpened;

        }

        /// <summary>
        /// Posts an audit record with visit type "ELIGIBILITY". The local "eligibilityVisit" value
        /// is replaced with "true" only when the post returns a non-null response. A null response
        /// leaves any earlier stored value in place, and the busy flag is cleared on both paths.
        /// </summary>
        public async Task PageVisit()
        {
            this.IsBusy = true;
            var pageVisit = new PageVisit()
            {
                VisitType = "ELIGIBILITY"
            };
            if (await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(
                JsonConvert.SerializeObject(pageVisit), "/Account/AuditPageVisit", "Audit Page Visit", false) != null)
            {
                await storageService.Delete_Value("eligibilityVisit");
                await storageService.Save_Value("eligibilityVisit", "true");
                this.IsBusy = false;
            }
            else
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// The parameter "Cancel" hides the banner. For a participant whose loaded address is
        /// flagged bad, it also opens the platform incorrect-address dialog through
        /// DependencyService. Any other parameter shows the banner.
        /// </summary>
        void OnFlashMessageCommand(object obj)
        {
            if (obj.ToString() == "Cancel")
            {
                IsShowFlashMessage = false;
                if (IsParticipant && addressDetails!=null && addressDetails.IsBadAddress)
                {
                    DependencyService.Get<IIncorrectAddressDialog>().ShowDialog("Incorrect Address", "Your address has been flagged as ‘Incorrect’ in our system. Click ‘Ok’ to review your address.", "Ok", "");
                }
            }
            else
                IsShowFlashMessage = true;
        }

        /// <summary>
        /// Hides the banner first, so it stays hidden unless the enabled setting turns it on. The
        /// address is fetched only after the settings list was parsed, so a null response or a
        /// "null" body skips GetAddress.
        /// </summary>
        public async Task GetFlashMessagePageSettings()
        {
                IsShowFlashMessage = false;
                IsBusy = true;
                var returnResult = new CaldazaResponseMessage();
                returnResult = await CaldazaServiceHandler.HttpClientGetAsync("/Configuration/MobileAppFlashPageSetting", "");

                if (returnResult != null)
                {
                    var result = await returnResult.HttpResponseMessage.Content.ReadAsStringAsync();

                    if (result != null && result != "null")
                    {
                        try
                        {
                            // Each setting's key is trimmed before matching, and unknown keys are
                            // ignored. If a key appears more than once, the last value wins.
                            FlashMessageSettingList = JsonConvert.DeserializeObject<List<FlashMessageSetting>>(result);
                            foreach (var tempItem in FlashMessageSettingList)
                            {
                                switch (tempItem.Key.Trim())
                                {
                                    case "FLASH_MESSAGE_ENABLED":
                                        {
                                            // Convert.ToBoolean accepts "true" or "false" in any
                                            // letter case, so " True " after trimming enables the
                                            // banner. Other text throws a FormatException, which
                                            // the catch below rethrows, and GetAddress is then not
                                            // reached.
                                            IsShowFlashMessage = Convert.ToBoolean(tempItem.value.Trim());
                                            break;
                                        }
                                    case "FLASH_MESSAGE":
                                        {
                                            // Single quotes in the message are turned into double
                                            // quotes. For example, the text it's becomes it"s.
                                            FlashMessageText = tempItem.value.Trim().Replace("'", "\"");
                                            break;
                                        }
                                    case "FLASH_MESSAGE_TITLE":
                                        {
                                            FlashMessageTitle = tempItem.value.Trim();
                                            break;
                                        }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        await GetAddress();
                    }
                }
                IsBusy = false;
        }

        /// <summary>
        /// Passes the address alert title to the request helper. On any non-null response the body
        /// is deserialized into addressDetails, and a JSON null body sets it to null. The Cancel
        /// handler checks for that null.
        /// </summary>
        public async Task GetAddress()
        {
            IsBusy = true;
            var returnResult = new CaldazaResponseMessage();
            returnResult = await CaldazaServiceHandler.HttpClientGetAsync(String.Format("/Account/Address"), StringResources.ALERT_TITLE_ADDRESS);

            if (returnResult != null)
            {
                var result = await returnResult.HttpResponseMessage.Content.ReadAsStringAsync();
                addressDetails = JsonConvert.DeserializeObject<Address>(result);
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
            }

        }
    }
}
