/*
 * Drives the last step of a password reset, where the user enters a verification code, a new
 * password twice, SSN and DOB for an email carried over from the previous step.
 * ResetPasswordCommand starts Reset on a background task. Reset runs IsInputValid and, only if it
 * passes, posts a normalised ResetPasswordCodeVerification to /Account/ResetPasswordByUserInfo. A
 * Bad Request reply becomes an alert with the server's first error description; otherwise a
 * success alert is sent and the app root becomes the Login page. The bound fields live in
 * ObjSignupCompleteRequest, which both validation and the post read.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    internal class ForgotPasswordVerifyCodePageModel : BasePageModel
    {
        /// <summary>
        /// Gets or sets the password reset request for which the user will provide additional details.
        /// </summary>
        /// <value>The obj signup complete request.</value>
        public ResetPasswordCodeVerification ObjSignupCompleteRequest { get; set; }
        /// <summary>
        /// Only the constructor that takes a ForgotPasswordRequest fills this, and it copies just
        /// the Email; Reset builds its request from ObjSignupCompleteRequest instead.
        /// </summary>
        public ForgotPasswordRequest ObjPasswordRequest { get; set; }

        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Gets or sets the Reset Password command for the ViewModel
        /// </summary>
        /// <value>The Reset Password command.</value>
        public ICommand ResetPasswordCommand { get; set; }

        /// <summary>
        /// Leaves ObjSignupCompleteRequest.Email null, so unless the bound view fills it,
        /// IsInputValid stops at the empty-email alert.
        /// </summary>
        public ForgotPasswordVerifyCodePageModel()
        {
            this.ObjSignupCompleteRequest = new ResetPasswordCodeVerification();
            ResetPasswordCommand = new Command(ResetPassword);
            CancelCommand = new Command(OnCancel);
        }

        /// <summary>
        /// Carries the email from the previous step into both requests; passwordRequest must be
        /// non-null, since its Email is read directly.
        /// </summary>
        public ForgotPasswordVerifyCodePageModel(ForgotPasswordRequest passwordRequest)
        {

            this.ObjSignupCompleteRequest = new ResetPasswordCodeVerification
            {
                Email = passwordRequest.Email
            };
            ObjPasswordRequest = new ForgotPasswordRequest
            {
                Email = passwordRequest.Email
            };


            ResetPasswordCommand = new Command(ResetPassword);
            CancelCommand = new Command(OnCancel);
        }
        /// <summary>
        /// Runs Reset on a thread-pool thread and returns at once, so the command does not block
        /// the UI; this is why the page change inside Reset goes through
        /// Device.BeginInvokeOnMainThread.
        /// </summary>
        private void ResetPassword()
        {
            Task.Run(async () => { await Reset(); });
        }
        private async Task Reset()
        {
            if (IsInputValid())
            {
                // The busy flag is raised only after validation passes, and it is lowered again on
                // every branch that follows the post.
                IsBusy = true;


                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(new ResetPasswordCodeVerification
                {
                    VerificationCode = ObjSignupCompleteRequest.VerificationCode,
                    Email = ObjSignupCompleteRequest.Email.ToLower().Trim(),
                    UserName = ObjSignupCompleteRequest.Email.ToLower().Trim(),
                    Password = ObjSignupCompleteRequest.Password,
                    ConfirmPassword = ObjSignupCompleteRequest.ConfirmPassword,
                    SSN = ObjSignupCompleteRequest.SSN.Replace("-", ""),
                    DOB = ObjSignupCompleteRequest.DOB
                }),


                    "/Account/ResetPasswordByUserInfo", StringResources.ALERT_TITLE_FORGOTPASSWORD, false);
                // A null response gets no alert here; only the busy flag is cleared.
                if (response != null)
                {

                    // A 400 is detected by its reason phrase text, and the body is read as a
                    // BadRequestError whose first entry's err_desc becomes the alert message.
                    if (response.HttpResponseMessage.ReasonPhrase == "Bad Request")
                    {
                        IsBusy = false;

                        var badrequestResult = await response.HttpResponseMessage.Content.ReadAsStringAsync();

                        var error = JsonConvert.DeserializeObject<BadRequestError>(badrequestResult).Errors[0];

                        AlertHandler.Instance.SendMessage(new AlertModel
                        {
                            Title = StringResources.ALERT_TITLE_FORGOTPASSWORD,
                            Message = error.err_desc
                        });
                    }
                    else
                    {
                        IsBusy = false;
                        //show message goes here

                        AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_PASSWORD_RESET_SUCCESSFUL));

                        // Swapping MainPage has to run on the UI thread because Reset runs on a
                        // background thread; the new Login root also drops this page.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage = new Login(null);
                        });
                    }

                    IsBusy = false;
                }
                else
                {

                    IsBusy = false;

                }

            }



        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so the user sees one alert
        /// per attempt; with an empty code and mismatched passwords, for example, only the
        /// empty-code alert appears.
        /// </summary>
        private bool IsInputValid()
        {
            if (string.IsNullOrEmpty(ObjSignupCompleteRequest.Email))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_EMAIL));
                return false;
            }

            // The email is trimmed before the format check, which matches the trimmed value Reset
            // sends.
            if (!Validator.isValidEmail(ObjSignupCompleteRequest.Email.Trim()))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }

            if (string.IsNullOrEmpty(ObjSignupCompleteRequest.VerificationCode))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_VERIFICATIONCODE));
                return false;
            }

            if (string.IsNullOrEmpty(ObjSignupCompleteRequest.Password))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_PASSWORD));
                return false;
            }


            var passwordStrenth = Validator.isValidPassword(ObjSignupCompleteRequest.Password);

            // Only a VeryStrong rating passes; any weaker PasswordStrength value from Validator
            // rejects the password.
            if (passwordStrenth != PasswordStrength.VeryStrong)
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_PASSWORD));
                return false;
            }

            if (string.IsNullOrEmpty(ObjSignupCompleteRequest.ConfirmPassword))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_CONFIRMPASSWORD));
                return false;
            }

            // This is an ordinal string comparison, so a difference in case or a trailing space
            // counts as a mismatch.
            if (ObjSignupCompleteRequest.Password != ObjSignupCompleteRequest.ConfirmPassword)
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_PASSWORDS_NOTMATCHING));
                return false;
            }

            if (string.IsNullOrEmpty(ObjSignupCompleteRequest.SSN))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_REQUIRED_FIELDS_REGISTER));
                return false;
            }

            // The SSN is validated as entered, dashes included; they are stripped only when the
            // request is built.
            if (!Validator.isValidSSN(ObjSignupCompleteRequest.SSN))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_SSN));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes back one page when this model has a Navigation stack, and otherwise resets the root
        /// to Login; both paths run on the UI thread.
        /// </summary>
        private void OnCancel()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (this.Navigation != null)
                {
                    this.Navigation.PopAsync();
                }
                else
                {
                    Application.Current.MainPage = new Login(null);
                }
            });
        }
    }

}
