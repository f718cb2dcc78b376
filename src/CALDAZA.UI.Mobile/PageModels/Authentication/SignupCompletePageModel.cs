/*
 * Collects the verification code and the new password for the e-mail carried over from the
 * previous step, checks them locally, and posts them to /Account/CompleteRegistration. A Bad
 * Request shows the server's first error; otherwise the success alert is shown and Login replaces
 * the main page. Cancel goes back to Login at once. IsInputValid stops at the first failing check,
 * so the member sees only one alert at a time.
 */
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    /// <summary>
    /// Sign Up, step 3 of 3: the e-mailed verification code and the new password complete the registration.
    /// </summary>
    public class SignupCompletePageModel : BasePageModel
    {
        public SignupRequest ObjSignupCompleteRequest { get; set; }

        public ICommand RegisterCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// The parameterless form starts from an empty SignupRequest, so Email is null and
        /// IsInputValid refuses every attempt until an e-mail is entered.
        /// </summary>
        public SignupCompletePageModel() : this(new SignupRequest())
        {
        }

        public SignupCompletePageModel(SignupRequest completeRequest)
        {
            this.PageTitle = StringResources.ALERT_TITLE_SIGNUP;
            // Only the e-mail is copied into a new request, so the code and the passwords start
            // empty and edits on this page never change the caller's object.
            this.ObjSignupCompleteRequest = new SignupRequest { Email = completeRequest.Email };
            this.RegisterCommand = new Command(this.OnRegister);
            this.CancelCommand = new Command(this.OnCancel);
            this.IsBusy = false;
        }

        private void OnCancel()
        {
            Application.Current.MainPage = new Login(null);
        }

        private async void OnRegister()
        {
            if (!this.IsInputValid())
            {
                return;
            }
            this.IsBusy = true;
            // A new request is built from the bound one: the e-mail is lower-cased and trimmed and
            // the code is trimmed, while the passwords are sent exactly as typed. IsInputValid has
            // already made sure that Email and VerificationCode are not null, which these Trim
            // calls need.
            var request = new SignupRequest
            {
                Email = this.ObjSignupCompleteRequest.Email.ToLower().Trim(),
                VerificationCode = this.ObjSignupCompleteRequest.VerificationCode.Trim(),
                Password = this.ObjSignupCompleteRequest.Password,
                ConfirmPassword = this.ObjSignupCompleteRequest.ConfirmPassword
            };
            var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), "/Account/CompleteRegistration", StringResources.ALERT_TITLE_SIGNUP, false);
            // IsBusy is cleared before the outcome is checked, so the page is usable again whether
            // the call returned nothing, was refused or succeeded.
            this.IsBusy = false;
            // A null response ends the attempt without any message from this method.
            if (response == null)
            {
                return;
            }
            // A refusal is recognized by its reason phrase text, not by its status code, and only
            // the first entry of the error list is shown.
            if (response.HttpResponseMessage.ReasonPhrase == "Bad Request")
            {
                var error = JsonConvert.DeserializeObject<BadRequestError>(await response.HttpResponseMessage.Content.ReadAsStringAsync()).Errors[0];
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_SIGNUP, Message = error.err_desc });
                return;
            }
            AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_SIGN_UP_SUCCESSFUL));
            // The page swap is posted to the main thread, so it runs there whatever thread the
            // await resumed on.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new Login(null);
            });
        }

        private bool IsInputValid()
        {
            if (string.IsNullOrEmpty(this.ObjSignupCompleteRequest.Email))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_EMAIL));
                return false;
            }
            // The address is trimmed for the format check, which matches the trim applied before
            // posting.
            if (!Validator.isValidEmail(this.ObjSignupCompleteRequest.Email.Trim()))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.ObjSignupCompleteRequest.VerificationCode))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_VERIFICATIONCODE));
                return false;
            }
            if (string.IsNullOrEmpty(this.ObjSignupCompleteRequest.Password))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_PASSWORD));
                return false;
            }
            // Only a password rated VeryStrong passes; any weaker rating is refused.
            if (Validator.isValidPassword(this.ObjSignupCompleteRequest.Password) != PasswordStrength.VeryStrong)
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_INVALID_PASSWORD));
                return false;
            }
            if (string.IsNullOrEmpty(this.ObjSignupCompleteRequest.ConfirmPassword))
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_EMPTY_CONFIRMPASSWORD));
                return false;
            }
            // The comparison is exact and case-sensitive, since neither password is trimmed.
            if (this.ObjSignupCompleteRequest.Password != this.ObjSignupCompleteRequest.ConfirmPassword)
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(StringResources.ALERT_PASSWORDS_NOTMATCHING));
                return false;
            }
            return true;
        }
    }
}
