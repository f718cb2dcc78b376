/*
 * Runs a verification-code page: a code is requested, the member types it, may ask for it again a
 * limited number of times, and submits it. The public constructor maps one address to phone or
 * email by method type and sends the first code; the protected one only sets state and commands,
 * for subclasses. OnVerify posts through the virtual SubmitVerificationCode and passes any
 * response to the virtual OnCodeSubmitted, so a subclass can change the endpoint and the follow-up
 * while keeping the guards. Sending goes through
 * ChangePasswordSendOTPPageModel.SendVerificationCode, which also drives IsBusy.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    /// <summary>
    /// Verifies the member's email address or mobile phone number for multi-factor authentication: a code is sent
    /// to it when the page opens, the member types it (and may have it sent again a few times) and verifies.
    /// </summary>
    public class MFAVerifyOTPPageModel : BasePageModel
    {
        private const string API_VERIFY_OTP = "/TwoFA/VerifyOTP";
        /// <summary>
        /// Verify stays disabled until the typed code has exactly this many characters.
        /// </summary>
        private const int CodeLength = 6;
        /// <summary>
        /// Resends allowed after the first code; a failed resend does not use one up.
        /// </summary>
        private const int MaxResendAttempts = 3;

        private bool _loaded;
        private bool _isEmailMethodSelected;
        private string _selectedEmail;
        private string _selectedPhoneNumber;
        private string _verificationCode;
        /// <summary>
        /// True at start, so Verify is disabled before anything is typed.
        /// </summary>
        private bool _disableSubmitVerifyCodeButton = true;
        /// <summary>
        /// Starts at the maximum and counts down only in OnResend.
        /// </summary>
        private int _attemptLeftForResend = MaxResendAttempts;
        /// <summary>
        /// True at start to match the full attempt count; afterwards the AttemptLeftForResend
        /// setter keeps it in step.
        /// </summary>
        private bool _showResendOption = true;

        /// <summary>
        /// Integer value of TwoFAMethodEnum, cast back to the enum for each send.
        /// </summary>
        protected int SelectedMFAMethodType { get; }
        /// <summary>
        /// Feature name sent with each code request and, in the base submit, with the code.
        /// </summary>
        protected string Feature { get; }

        public bool Loaded
        {
            get { return this._loaded; }
            set
            {
                this._loaded = value;
                this.OnPropertyChanged("Loaded");
            }
        }

        public bool IsEmailMethodSelected
        {
            get { return this._isEmailMethodSelected; }
            set
            {
                this._isEmailMethodSelected = value;
                this.OnPropertyChanged("IsEmailMethodSelected");
            }
        }

        public string SelectedEmail
        {
            get { return this._selectedEmail; }
            set
            {
                this._selectedEmail = value;
                this.OnPropertyChanged("SelectedEmail");
            }
        }

        public string SelectedPhoneNumber
        {
            get { return this._selectedPhoneNumber; }
            set
            {
                this._selectedPhoneNumber = value;
                this.OnPropertyChanged("SelectedPhoneNumber");
            }
        }

        /// <summary>
        /// The typed code; Verify is enabled once all its digits are typed.
        /// </summary>
        public string verificationCode
        {
            get { return this._verificationCode; }
            set
            {
                this._verificationCode = value;
                this.OnPropertyChanged("verificationCode");
                // Only the length is checked, and null counts as empty: "12345" keeps Verify
                // disabled, "123456" enables it, "1234567" disables it again.
                this.DisableSubmitVerifyCodeButton = (value ?? string.Empty).Length != CodeLength;
            }
        }

        public bool DisableSubmitVerifyCodeButton
        {
            get { return this._disableSubmitVerifyCodeButton; }
            set
            {
                this._disableSubmitVerifyCodeButton = value;
                this.OnPropertyChanged("DisableSubmitVerifyCodeButton");
            }
        }

        public int AttemptLeftForResend
        {
            get { return this._attemptLeftForResend; }
            set
            {
                this._attemptLeftForResend = value;
                this.OnPropertyChanged("AttemptLeftForResend");
                // Hides the resend option once the count reaches zero, e.g. 3, 2, 1, 0 after three
                // successful resends.
                this.ShowResendOption = value > 0;
            }
        }

        public bool ShowResendOption
        {
            get { return this._showResendOption; }
            set
            {
                this._showResendOption = value;
                this.OnPropertyChanged("ShowResendOption");
            }
        }

        public ICommand VerifyCommand { get; set; }
        public ICommand ResendCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        /// <summary>
        /// For the Phone method the one address becomes SelectedPhoneNumber, for Email it becomes
        /// SelectedEmail; for any other type both stay null and the email flag is false.
        /// </summary>
        public MFAVerifyOTPPageModel(int SelectedMFAMethodType, string feature, string emailOrPhone, INavigation navigation)
            : this(SelectedMFAMethodType, feature, SelectedMFAMethodType == (int)TwoFAMethodEnum.Email, SelectedMFAMethodType == (int)TwoFAMethodEnum.Phone ? emailOrPhone : null, SelectedMFAMethodType == (int)TwoFAMethodEnum.Email ? emailOrPhone : null, navigation)
        {
            this.NavigationPageTitle = "Multi-Factor Authentication";
            this.PageTitle = StringResources.ALERT_TITLE_VERIFY;
            // Sent only by this constructor, after the chained one has set the method and feature
            // the send reads.
            this.SendFirstCode();
        }

        /// <summary>
        /// Sets state and commands without sending a code, for subclasses whose code was already
        /// sent.
        /// </summary>
        protected MFAVerifyOTPPageModel(int SelectedMFAMethodType, string feature, bool IsEmailMethodSelected, string SelectedPhoneNumber, string SelectedEmail, INavigation navigation)
        {
            this.SelectedMFAMethodType = SelectedMFAMethodType;
            this.Feature = feature;
            this.IsEmailMethodSelected = IsEmailMethodSelected;
            this.SelectedPhoneNumber = SelectedPhoneNumber;
            this.SelectedEmail = SelectedEmail;
            this.Navigation = navigation;
            this.VerifyCommand = new Command(this.OnVerify);
            this.ResendCommand = new Command(this.OnResend);
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            this.Loaded = true;
        }

        private async void SendFirstCode()
        {
            // The result is ignored; a failed send is handled inside SendVerificationCode and uses
            // no resend attempt.
            await ChangePasswordSendOTPPageModel.SendVerificationCode(this, (TwoFAMethodEnum)this.SelectedMFAMethodType, this.Feature);
        }

        private async void OnResend()
        {
            // Refuses while a request runs or no attempts remain, so repeated taps cannot send in
            // parallel or past the limit.
            if (this.IsBusy || this.AttemptLeftForResend <= 0)
            {
                return;
            }
            if (await ChangePasswordSendOTPPageModel.SendVerificationCode(this, (TwoFAMethodEnum)this.SelectedMFAMethodType, this.Feature))
            {
                // Only a successful send counts; the setter hides the option when this reaches
                // zero.
                this.AttemptLeftForResend--;
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_VERIFICATION_CODE_RESENT));
            }
        }

        private async void OnVerify(object obj)
        {
            // Any parameter other than "Save" pops the page without verifying.
            if (Convert.ToString(obj) != "Save")
            {
                await this.Navigation.PopAsync(false);
                return;
            }
            // Blocked while a send or submit is running, and until the code has the required
            // length.
            if (this.IsBusy || this.DisableSubmitVerifyCodeButton)
            {
                return;
            }
            this.IsBusy = true;
            CaldazaResponseMessage response = await this.SubmitVerificationCode();
            // Cleared before the response is handled, so the follow-up dialog or navigation runs
            // with the page not busy.
            this.IsBusy = false;
            // A null response skips the follow-up entirely.
            if (response != null)
            {
                await this.OnCodeSubmitted(response);
            }
        }

        /// <summary>
        /// Sends the typed code to the server.
        /// </summary>
        protected virtual Task<CaldazaResponseMessage> SubmitVerificationCode()
        {
            // Body: MethodType as an integer, the Feature name and the VerificationCode as typed.
            return CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(new { MethodType = this.SelectedMFAMethodType, Feature = this.Feature, VerificationCode = this.verificationCode }), API_VERIFY_OTP, this.PageTitle);
        }

        /// <summary>
        /// A wrong or expired code (400) is shown; once verified the member is told and goes back.
        /// </summary>
        protected virtual async Task OnCodeSubmitted(CaldazaResponseMessage response)
        {
            // Every non-success status goes to ErrorHandler and the page stays for another try.
            if (!response.HttpResponseMessage.IsSuccessStatusCode)
            {
                ErrorHandler.HandleBadRequest(response.HttpResponseMessage, this.PageTitle);
                return;
            }
            // Shows the verified address chosen by the email flag; with the Phone or Email method
            // only the matching one is set.
            string verified = this.IsEmailMethodSelected ? this.SelectedEmail : this.SelectedPhoneNumber;
            // The page is popped from the OK action of the confirmation.
            await this.ConfirmMessage(this.PageTitle, string.Format(StringResources.ALERT_MFA_METHOD_VERIFIED, verified), StringResources.ALERT_BUTTON_OK, () => this.Navigation.PopAsync(false));
        }
    }
}
