/*
 * Second step of the username flow. It takes the user id found by the previous step, collects an
 * email address, and posts both to the account service to add a verification email. On a success
 * status the user is told and the root page returns to login; Cancel goes straight to login.
 * OnVerify is async void, so it runs synchronously up to its first await and nothing awaits its
 * completion.
 */
using System;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    public class CreateUsernamePageModel : BasePageModel
    {
        public CreateUsernameRequest ObjCreateUsernameRequest { set; get; }
        public ICommand CancelCommand { set; get; }
        public ICommand VerifyCommand { set; get; }
        public CreateUsernamePageModel()
        {
            IsBusy = false;
            ObjCreateUsernameRequest = new CreateUsernameRequest();
            CancelCommand = new Command(OnCancel);
            VerifyCommand = new Command(OnVerify);
        }
        /// <summary>
        /// Copies only UserId; the email is entered on this page.
        /// </summary>
        public CreateUsernamePageModel(CreateUsernameRequest usernameRequest)
        {
            ObjCreateUsernameRequest = new CreateUsernameRequest();
            this.ObjCreateUsernameRequest.UserId = usernameRequest.UserId;
            IsBusy = false;
            CancelCommand = new Command(OnCancel);
            VerifyCommand = new Command(OnVerify);
        }
        void OnCancel()
        {
            Xamarin.Forms.Application.Current.MainPage = new Login();
        }
        async void OnVerify()
        {
            if (isInputValid())
            {
                IsBusy = true;
                CreateUsernameRequest request = new CreateUsernameRequest();
                request.UserId = ObjCreateUsernameRequest.UserId;
                request.Email = ObjCreateUsernameRequest.Email.ToLower().Trim();

                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), "/Account/AddVerificationEmail",
                    StringResources.ALERT_TITLE_CHANGE_USERNAME, false);
                // Here a non-null response must also carry a success status code; any other result
                // just clears IsBusy.
                if (response != null && response.HttpResponseMessage.IsSuccessStatusCode)
                {
                    AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_TITLE_CHANGE_USERNAME, Message = StringResources.ALERT_CHANGE_USERNAME_SUCCESSFUL });
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.Application.Current.MainPage = new Login();
                    });
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                }
            }
        }
        #region input validation
        /// <summary>
        /// Empty and malformed addresses both raise the same invalid-email alert.
        /// </summary>
        bool isInputValid()
        {

            if (string.IsNullOrEmpty(ObjCreateUsernameRequest.Email))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }
            if (!Validator.isValidEmail(ObjCreateUsernameRequest.Email.Trim()))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }
            return true;
        }

        #endregion

    }
}
