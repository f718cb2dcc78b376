/*
 * Drives the change-password screen that is reached with a verification code. LoadEmailAddress
 * turns the code into an email address by asking the service, then the change command validates
 * the bound fields and posts them. ObjChangePasswordRequest holds the typed passwords and the
 * code, while EmailAddress is kept apart and raises change notification, so the view updates once
 * the lookup finishes. A failed lookup and a successful change both replace the root page with
 * login. IsBusy is raised around each network call and lowered on both outcomes.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    class ChangePasswordPageModel : BasePageModel
    {
        string _emailAddress;
        public ChangePasswordRequest ObjChangePasswordRequest { set; get; }
        /// <summary>
        /// Filled by LoadEmailAddress. Submit sends this value, not anything in
        /// ObjChangePasswordRequest.Email.
        /// </summary>
        public string EmailAddress
        {
            get => _emailAddress; set
            {
                _emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }
        public ICommand CancelCommand { set; get; }
        public ICommand ChangePasswordCommand { set; get; }
        public ChangePasswordPageModel()
        {
            ObjChangePasswordRequest = new ChangePasswordRequest();
            ChangePasswordCommand = new Command(ChangePassword);
            CancelCommand = new Command(OnCancel);
        }
        /// <summary>
        /// Only Code is copied from the incoming request; the rest comes from this page's inputs.
        /// </summary>
        public ChangePasswordPageModel(ChangePasswordRequest passwordRequest)
        {
            ObjChangePasswordRequest = new ChangePasswordRequest();
            ObjChangePasswordRequest.Code = passwordRequest.Code;
            ChangePasswordCommand = new Command(ChangePassword);
            CancelCommand = new Command(OnCancel);
        }

        #region get email by verification code
        /// <summary>
        /// Needs the Code set first, as the second constructor does, because it is sent as the Code
        /// query value. The body is read as a JSON string holding the address. A null response
        /// sends the user back to login on the main thread.
        /// </summary>
        public async Task LoadEmailAddress()
        {
            IsBusy = true;
            var response = await CaldazaServiceHandler.HttpClientGetAsync(string.Format("/Account/EmailByVerificationCode?Code={0}", ObjChangePasswordRequest.Code), StringResources.ALERT_TITLE_CHANGEPASSWORD);
            if (response != null)
            {
                var result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                EmailAddress = JsonConvert.DeserializeObject<string>(result);
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new Login();
                });
            }
        }
        #endregion

        /// <summary>
        /// Runs Submit on a thread-pool thread and does not await the task, so the command returns
        /// at once. Property changes and alerts from Submit are raised from that thread.
        /// </summary>
        void ChangePassword()
        {
            Task.Run(async () =>
            {
                await Submit();
            });
        }

        #region updateUserDetails
        async Task Submit()
        {
            if (IsInputValid())
            {
                IsBusy = true;
                // A fresh request is assembled so that the email looked up from the code is the
                // one sent with the passwords.
                ChangePasswordRequest passwordRequest = new ChangePasswordRequest();
                passwordRequest.Email = this.EmailAddress;
                passwordRequest.OldPassword = this.ObjChangePasswordRequest.OldPassword;
                passwordRequest.NewPassword = this.ObjChangePasswordRequest.NewPassword;
                passwordRequest.ConfirmPassword = this.ObjChangePasswordRequest.ConfirmPassword;
                passwordRequest.Code = this.ObjChangePasswordRequest.Code;


                // Only a null response is handled as failure; any non-null response is treated as
                // success without checking its status code.
                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(passwordRequest), "/Account/ChangePassword", StringResources.ALERT_TITLE_CHANGEPASSWORD, false);
                if (response != null)
                {
                    AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_CHANGE_PASSWORD_SUCCESSFUL));
                    // The page swap is marshalled to the main thread because Submit runs on a
                    // background thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new Login();
                    });
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                }

            }
        }
        #endregion

        #region input validation
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so one alert is shown at a
        /// time. For example, an empty old password plus mismatched new passwords reports only the
        /// empty old password. The new password must rate VeryStrong, not merely above some
        /// minimum.
        /// </summary>
        bool IsInputValid()
        {
            if (string.IsNullOrEmpty(EmailAddress))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_EMAIL));
                return false;
            }

            // Trimmed only for this check; Submit sends the address untrimmed.
            if (!Validator.isValidEmail(EmailAddress.Trim()))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }
            if (string.IsNullOrEmpty(ObjChangePasswordRequest.OldPassword))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_TEMP_PASSWORD));
                return false;
            }
            if (string.IsNullOrEmpty(ObjChangePasswordRequest.NewPassword))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_NEW_PASSWORD));
                return false;
            }
            if (Validator.isValidPassword(ObjChangePasswordRequest.NewPassword) != PasswordStrength.VeryStrong)
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_NEW_PASSWORD));
                return false;
            }
            if (string.IsNullOrEmpty(ObjChangePasswordRequest.ConfirmPassword))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_CONFIRMPASSWORD));
                return false;
            }
            if (ObjChangePasswordRequest.NewPassword != ObjChangePasswordRequest.ConfirmPassword)
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_PASSWORDS_NOTMATCHING));
                return false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Neither constructor sets Navigation. When it is null, the root page is replaced with
        /// login instead of popping.
        /// </summary>
        void OnCancel()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Navigation != null)
                    Navigation.PopAsync();
                else
                    Application.Current.MainPage = new Login();
            });
        }
    }
}
