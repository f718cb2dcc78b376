/*
 * Holds the state behind the multi-factor authentication settings page and moves it to and from
 * the service. The constructor sets defaults (radio on "disabled", empty email and phone
 * preferences, Loaded true) and then starts GetTwoFASettings without waiting, so the bound
 * properties fill in when the GET finishes and Loaded drops to false. OnSave posts the on/off
 * choice with each channel's Enabled flag and, on any response other than 400, shows a
 * confirmation and reloads. OnVerify pushes the one-time-code page and reloads the settings when
 * that page disappears, so a channel verified there shows up here. The load and the save both set
 * IsBusy for their duration.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Settings;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Tabs
{
    /// <summary>
    /// The member's multi-factor authentication preferences: on or off, and by email and/or mobile phone.
    /// </summary>
    public class MultiFactorAuthenticationPageModel : BasePageModel
    {
        /// <summary>
        /// Relative paths handed to CaldazaServiceHandler for the load and the save.
        /// </summary>
        private const string API_GET_2FA_SETTINGS = "/TwoFA/Get2FASettings";
        private const string API_SAVE_2FA_SETTINGS = "/TwoFA/Save2FASettings";
        /// <summary>
        /// Used for both titles and as the context passed with every service call, error and alert
        /// from this page.
        /// </summary>
        private const string PAGE_TITLE = "Multi-Factor Authentication";

        private bool _loaded;
        private bool _aboutIsExpanded;
        private bool _aboutIsExpanding;
        private ImageSource _aboutStateIcon;
        private TwoFAUserPreference _emailUserPreferenceModel;
        private TwoFAUserPreference _phoneUserPreferenceModel;
        private bool _selectedTwoFAPreference;
        private ImageSource _enableRadioImage;
        private ImageSource _disableRadioImage;
        private string _email;
        private string _cellPhoneNo;
        private bool _isPhoneAvailable;

        public MultiFactorAuthenticationPageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.NavigationPageTitle = PAGE_TITLE;
            this.PageTitle = PAGE_TITLE;
            this.AboutStateIcon = ImageConstants.IcFilterArrowDown;
            this.EmailUserPreferenceModel = new TwoFAUserPreference();
            this.PhoneUserPreferenceModel = new TwoFAUserPreference();
            this.MenuCommand = new Command(this.OnMenuTap);
            this.SaveCommand = new Command(this.OnSave);
            this.VerifyCommand = new Command(this.OnVerify);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            // Sets the radio images before the server answers, so neither image is null while the
            // load runs.
            this.RadioBtnChange("disabled");
            // Raised before the load starts so the first display of the settings counts as
            // loading, not as a choice.
            this.Loaded = true;
            // Not awaited: the constructor returns at once and the properties change later, when
            // the GET completes.
            this.GetTwoFASettings();
        }

        #region Properties
        /// <summary>
        /// True until the member's settings are loaded: the page's first appearing and the settings' first display are not user choices.
        /// </summary>
        public bool Loaded { get => this._loaded; set { this._loaded = value; this.OnPropertyChanged("Loaded"); } }

        public bool AboutIsExpanded { get => this._aboutIsExpanded; set { this._aboutIsExpanded = value; this.OnPropertyChanged("AboutIsExpanded"); } }

        public bool AboutIsExpanding { get => this._aboutIsExpanding; set { this._aboutIsExpanding = value; this.OnPropertyChanged("AboutIsExpanding"); } }

        public ImageSource AboutStateIcon { get => this._aboutStateIcon; set { this._aboutStateIcon = value; this.OnPropertyChanged("AboutStateIcon"); } }

        public TwoFAUserPreference EmailUserPreferenceModel { get => this._emailUserPreferenceModel; set { this._emailUserPreferenceModel = value; this.OnPropertyChanged("EmailUserPreferenceModel"); } }

        public TwoFAUserPreference PhoneUserPreferenceModel { get => this._phoneUserPreferenceModel; set { this._phoneUserPreferenceModel = value; this.OnPropertyChanged("PhoneUserPreferenceModel"); } }

        /// <summary>
        /// Multi-factor authentication on (the "Enable" radio button) or off.
        /// </summary>
        public bool SelectedTwoFAPreference { get => this._selectedTwoFAPreference; set { this._selectedTwoFAPreference = value; this.OnPropertyChanged("SelectedTwoFAPreference"); } }

        public ImageSource EnableRadioImage { get => this._enableRadioImage; set { this._enableRadioImage = value; this.OnPropertyChanged("EnableRadioImage"); } }

        public ImageSource DisableRadioImage { get => this._disableRadioImage; set { this._disableRadioImage = value; this.OnPropertyChanged("DisableRadioImage"); } }

        public string Email { get => this._email; set { this._email = value; this.OnPropertyChanged("Email"); } }

        public string CellPhoneNo { get => this._cellPhoneNo; set { this._cellPhoneNo = value; this.OnPropertyChanged("CellPhoneNo"); } }

        /// <summary>
        /// A mobile phone number is on record.
        /// </summary>
        public bool IsPhoneAvailable { get => this._isPhoneAvailable; set { this._isPhoneAvailable = value; this.OnPropertyChanged("IsPhoneAvailable"); this.OnPropertyChanged("IsPhoneNotAvailable"); } }

        /// <summary>
        /// Has no setter of its own, so the IsPhoneAvailable setter raises this property's change
        /// notification too.
        /// </summary>
        public bool IsPhoneNotAvailable => !this._isPhoneAvailable;

        /// <summary>
        /// The member may not turn multi-factor authentication off.
        /// </summary>
        public bool IsUserRegisteredAfterMFALaunch { get; set; }

        public bool Is2FAPreferenceDisabled { get; set; }
        public bool IsEmailUserPreferenceModified { get; set; }
        public bool IsEmailUserPreferenceSelected { get; set; }
        public bool IsPhoneUserPreferenceModified { get; set; }
        public bool IsPhoneUserPreferenceSelected { get; set; }

        public ICommand MenuCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand VerifyCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }
        #endregion

        /// <summary>
        /// Selects the "enabled" or "disabled" radio button.
        /// </summary>
        public void RadioBtnChange(string value)
        {
            // Only the exact, case-sensitive string "enabled" turns it on; anything else, null
            // included, turns it off.
            this.SelectedTwoFAPreference = value == "enabled";
            // The two images are always opposite, so exactly one button shows as checked.
            this.EnableRadioImage = this.SelectedTwoFAPreference ? ImageConstants.RadioButtonChecked : ImageConstants.RadioButtonUnChecked;
            this.DisableRadioImage = this.SelectedTwoFAPreference ? ImageConstants.RadioButtonUnChecked : ImageConstants.RadioButtonChecked;
        }

        /// <summary>
        /// Loads the member's multi-factor authentication settings.
        /// </summary>
        public async Task GetTwoFASettings()
        {
            this.IsBusy = true;
            // On a null response the properties keep their previous values, but Loaded and IsBusy
            // are still cleared below.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_GET_2FA_SETTINGS, PAGE_TITLE);
            if (response != null)
            {
                TwoFASetting setting = JsonConvert.DeserializeObject<TwoFASetting>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
                this.IsUserRegisteredAfterMFALaunch = setting.IsUserRegisteredAfterMFALaunch;
                this.Email = setting.Email;
                this.CellPhoneNo = setting.CellPhoneNo;
                // Availability follows whether the server sent a phone preference, not whether
                // CellPhoneNo has a value.
                this.IsPhoneAvailable = setting.PhonePreference != null;
                // Missing preferences become empty objects so the bindings and OnSave can read
                // Enabled without a null check.
                this.EmailUserPreferenceModel = setting.EmailPreference ?? new TwoFAUserPreference();
                this.PhoneUserPreferenceModel = setting.PhonePreference ?? new TwoFAUserPreference();
                // Routed through RadioBtnChange so the radio images stay in step with
                // SelectedTwoFAPreference.
                this.RadioBtnChange(setting.IsMfaEnabled ? "enabled" : "disabled");
            }
            // Cleared after the first load attempt whether or not it succeeded; later reloads set
            // it false again with no change.
            this.Loaded = false;
            this.IsBusy = false;
        }

        private async void OnSave(object sender)
        {
            this.IsBusy = true;
            // When the switch is off, both channel flags go as false whatever the preferences
            // hold; for example, off with email Enabled true sends IsMfaEnabled false,
            // EmailEnabled false, PhoneEnabled false.
            var request = new
            {
                IsMfaEnabled = this.SelectedTwoFAPreference,
                EmailEnabled = this.SelectedTwoFAPreference && this.EmailUserPreferenceModel.Enabled,
                PhoneEnabled = this.SelectedTwoFAPreference && this.PhoneUserPreferenceModel.Enabled
            };
            // The anonymous object serializes with its property names as written.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), API_SAVE_2FA_SETTINGS, PAGE_TITLE);
            if (response != null)
            {
                // Only a 400 goes to the error handler; any other status that comes back here is
                // treated as saved.
                if (response.HttpResponseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    ErrorHandler.HandleBadRequest(response.HttpResponseMessage, PAGE_TITLE);
                }
                else
                {
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = PAGE_TITLE, Message = StringResources.ALERT_MFA_PREFERENCES_SAVED });
                    // Reloads so the page shows what the server stored; this sets IsBusy false
                    // before the line below does.
                    await this.GetTwoFASettings();
                }
            }
            this.IsBusy = false;
        }

        /// <summary>
        /// Opens the verification of the member's email ("Email") or mobile phone ("Phone"); the settings are read again when it closes.
        /// </summary>
        private async void OnVerify(object method)
        {
            // Convert.ToString turns a null parameter into an empty string, so anything but
            // "Email" selects the phone.
            bool isEmail = Convert.ToString(method) == "Email";
            // The method goes to the page as the enum's integer value, together with the matching
            // address or number.
            var verifyPage = new MFAVerifyOTPPage((int)(isEmail ? TwoFAMethodEnum.Email : TwoFAMethodEnum.Phone), isEmail ? this.Email : this.CellPhoneNo);
            NavigationPage.SetHasNavigationBar(verifyPage, false);
            // Subscribed before the push; the reload runs each time that page raises Disappearing.
            verifyPage.Disappearing += async (sender, e) => await this.GetTwoFASettings();
            await this.Navigation.PushAsync(verifyPage, false);
        }
    }
}
