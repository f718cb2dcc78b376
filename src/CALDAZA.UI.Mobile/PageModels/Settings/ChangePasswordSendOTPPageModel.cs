/*
 * Lets the member pick SMS or email as the channel for a password-change verification code, then
 * opens the page where that code is entered. The constructor starts a request for the member's
 * two-factor settings, whose phone number and email decide which options are shown. RadioBtnChange
 * records the choice and swaps the two radio images. OnSendOTP needs a choice, asks the server to
 * send the code, and only on success pushes ChangePasswordVerifyOTPPage with the password model,
 * the method and both addresses. SendVerificationCode is static so MFAVerifyOTPPageModel can reuse
 * it for first sends and resends; it toggles IsBusy on whichever page model it is given.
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

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    /// <summary>
    /// The member chooses where the verification code of a password change is sent: their mobile phone (SMS) or email.
    /// </summary>
    public class ChangePasswordSendOTPPageModel : BasePageModel
    {
        /// <summary>
        /// Read once at construction; its JSON body is deserialized into TwoFAMethodModel.
        /// </summary>
        private const string API_2FA_SETTINGS = "/TwoFA/Get2FASettings";
        /// <summary>
        /// Used by SendVerificationCode for every code request, whichever page model calls it.
        /// </summary>
        public const string API_SEND_OTP = "/TwoFA/SendOTP";
        /// <summary>
        /// Feature name sent with the code request and handed on to the verify page.
        /// </summary>
        public const string FEATURE_CHANGE_PASSWORD = "ChangePassword";

        /// <summary>
        /// Only passed on to the verify page, which posts these passwords together with the code.
        /// </summary>
        private readonly ChangeUserPasswordModel _changeUserPasswordModel;
        private bool _loaded;
        /// <summary>
        /// Starts empty and stays empty when the settings request returns no response; its
        /// CellPhoneNo and Email decide which options show and are passed to the verify page.
        /// </summary>
        private TwoFAMethodModel _twoFAMethodModel;
        /// <summary>
        /// False until settings arrive with a non-empty phone number.
        /// </summary>
        private bool _showPhoneOption;
        /// <summary>
        /// False until settings arrive with a non-empty email.
        /// </summary>
        private bool _showEmailOption;
        private ImageSource _smsRadioButton;
        private ImageSource _emailRadioButton;
        /// <summary>
        /// Null until a valid radio option is tapped; OnSendOTP refuses to send while it has no
        /// value.
        /// </summary>
        private TwoFAMethodEnum? _selectedMethod;

        public bool Loaded
        {
            get { return this._loaded; }
            set
            {
                this._loaded = value;
                this.OnPropertyChanged("Loaded");
            }
        }

        public TwoFAMethodModel TwoFAMethodModel
        {
            get { return this._twoFAMethodModel; }
            set
            {
                this._twoFAMethodModel = value;
                this.OnPropertyChanged("TwoFAMethodModel");
            }
        }

        public bool ShowPhoneOption
        {
            get { return this._showPhoneOption; }
            set
            {
                this._showPhoneOption = value;
                this.OnPropertyChanged("ShowPhoneOption");
            }
        }

        public bool ShowEmailOption
        {
            get { return this._showEmailOption; }
            set
            {
                this._showEmailOption = value;
                this.OnPropertyChanged("ShowEmailOption");
            }
        }

        public ImageSource SMSRadioButton
        {
            get { return this._smsRadioButton; }
            set
            {
                this._smsRadioButton = value;
                this.OnPropertyChanged("SMSRadioButton");
            }
        }

        public ImageSource EmailRadioButton
        {
            get { return this._emailRadioButton; }
            set
            {
                this._emailRadioButton = value;
                this.OnPropertyChanged("EmailRadioButton");
            }
        }

        public ImageSource UnSelectedRadioButton => ImageConstants.RadioButtonUnChecked;

        public ICommand RadiobtnCommand { get; set; }
        public ICommand SendOTPCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        public ChangePasswordSendOTPPageModel(ChangeUserPasswordModel changeUserPasswordModel, INavigation navigation)
        {
            this._changeUserPasswordModel = changeUserPasswordModel;
            this.Navigation = navigation;
            this.NavigationPageTitle = "Change Password";
            this.PageTitle = StringResources.ALERT_TITLE_CHANGEPASSWORD;
            this.TwoFAMethodModel = new TwoFAMethodModel();
            this.SMSRadioButton = ImageConstants.RadioButtonUnChecked;
            this.EmailRadioButton = ImageConstants.RadioButtonUnChecked;
            this.RadiobtnCommand = new Command(this.RadioBtnChange);
            this.SendOTPCommand = new Command(this.OnSendOTP);
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            // Not awaited: the constructor returns and Loaded turns true while the settings
            // request is still running.
            this.GetTwoFAMethods();
            this.Loaded = true;
        }

        /// <summary>
        /// Reads the member's mobile phone number and email address; an option without one shows "N/A".
        /// </summary>
        private async void GetTwoFAMethods()
        {
            // Set before the first await, so OnSendOTP's IsBusy check ignores Save until the
            // settings request ends.
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_2FA_SETTINGS, this.PageTitle);
            if (response != null)
            {
                // A body that deserializes to null falls back to an empty model, so the two checks
                // below never read fields of a null model.
                this.TwoFAMethodModel = JsonConvert.DeserializeObject<TwoFAMethodModel>(await response.HttpResponseMessage.Content.ReadAsStringAsync()) ?? new TwoFAMethodModel();
                this.ShowPhoneOption = !string.IsNullOrEmpty(this.TwoFAMethodModel.CellPhoneNo);
                this.ShowEmailOption = !string.IsNullOrEmpty(this.TwoFAMethodModel.Email);
            }
            this.IsBusy = false;
        }

        private void RadioBtnChange(object obj)
        {
            // Convert.ToString turns a null parameter into an empty string, which falls to the
            // default case.
            switch (Convert.ToString(obj))
            {
                case "sms":
                    this._selectedMethod = TwoFAMethodEnum.Phone;
                    break;
                case "email":
                    this._selectedMethod = TwoFAMethodEnum.Email;
                    break;
                // Any other parameter returns before the images change, keeping the previous
                // choice and images.
                default:
                    return;
            }
            // Both images are recomputed from the single selected method, so after a valid tap
            // exactly one shows checked.
            this.SMSRadioButton = this._selectedMethod == TwoFAMethodEnum.Phone ? ImageConstants.RadioButtonChecked : ImageConstants.RadioButtonUnChecked;
            this.EmailRadioButton = this._selectedMethod == TwoFAMethodEnum.Email ? ImageConstants.RadioButtonChecked : ImageConstants.RadioButtonUnChecked;
        }

        private async void OnSendOTP(object obj)
        {
            // Any parameter other than "Save" acts as cancel and pops this page without animation.
            if (Convert.ToString(obj) != "Save")
            {
                await this.Navigation.PopAsync(false);
                return;
            }
            // Ignores Save while the settings load or an earlier send is still running.
            if (this.IsBusy)
            {
                return;
            }
            if (!this._selectedMethod.HasValue)
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_SELECT_VERIFICATION_METHOD));
                return;
            }
            // Copied into a local so the method handed to the verify page is the one that was
            // sent.
            TwoFAMethodEnum method = this._selectedMethod.Value;
            // A failed send has already been handled inside SendVerificationCode, so this page
            // stays open for another try.
            if (!await SendVerificationCode(this, method, FEATURE_CHANGE_PASSWORD))
            {
                return;
            }
            // The second argument is true only for email; the method goes on as the same integer
            // value SendVerificationCode posted.
            var page = new ChangePasswordVerifyOTPPage(this._changeUserPasswordModel, method == TwoFAMethodEnum.Email, this.TwoFAMethodModel.CellPhoneNo, this.TwoFAMethodModel.Email, (int)method, FEATURE_CHANGE_PASSWORD);
            // The verify page is shown without the navigation bar.
            NavigationPage.SetHasNavigationBar(page, false);
            await this.Navigation.PushAsync(page, false);
        }

        /// <summary>
        /// Asks the server to send a new verification code by SMS or email for a feature; true when it was sent.
        /// </summary>
        internal static async Task<bool> SendVerificationCode(BasePageModel pageModel, TwoFAMethodEnum method, string feature)
        {
            // The busy flag belongs to the page model passed in, so that caller's busy indicator
            // and its IsBusy guards follow this request.
            pageModel.IsBusy = true;
            // The body holds MethodType as the enum's integer value and the feature name, e.g.
            // Feature "ChangePassword" from this page.
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(new { MethodType = (int)method, Feature = feature }), API_SEND_OTP, pageModel.PageTitle);
            // Cleared before the result is examined, so it is off on the success and both failure
            // paths below.
            pageModel.IsBusy = false;
            // No response object leaves nothing to check, so the send counts as failed.
            if (response == null)
            {
                return false;
            }
            // Any non-success status, not only 400, goes to ErrorHandler.HandleBadRequest and
            // counts as failed.
            if (!response.HttpResponseMessage.IsSuccessStatusCode)
            {
                ErrorHandler.HandleBadRequest(response.HttpResponseMessage, pageModel.PageTitle);
                return false;
            }
            return true;
        }
    }
}
