/*
 * Starts a password reset. The entered email is validated and posted, lower-cased and trimmed, to
 * the forgot-password endpoint. On success a confirmation is shown that includes a token-expiry
 * value returned by the service; confirming it opens the code-entry page. A bad request shows the
 * first error description from the response body instead. IsBusy is cleared on every path after
 * the call.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    public class ForgotPasswordPageModel : BasePageModel
    {
        public ForgotPasswordRequest ObjForgotPasswordRequest { set; get; }
        public ICommand CancelCommand { set; get; }
        public ICommand VerifyCommand { set; get; }
        public ForgotPasswordPageModel(INavigation navigation)
        {
            Navigation = navigation;
            IsBusy = false;
            ObjForgotPasswordRequest = new ForgotPasswordRequest();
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
                ForgotPasswordRequest request = new ForgotPasswordRequest();
                request.Email = ObjForgotPasswordRequest.Email.ToLower().Trim();
                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), "/Account/ForgotPassword", StringResources.ALERT_TITLE_FORGOTPASSWORD, false);
                if (response != null)
                {
                    // A bad request is recognised by its reason phrase text, not its status code.
                    // If the body or its error list is missing, the alert message is null.
                    if (response.HttpResponseMessage.ReasonPhrase == "Bad Request")
                    {
                        IsBusy = false;
                        var responseData = JsonConvert.DeserializeObject<BadRequestError>(await response.HttpResponseMessage.Content.ReadAsStringAsync())?.Errors?.FirstOrDefault();
                        Utility.AlertHandler.Instance.SendMessage(new AlertModel() { Title = StringResources.ALERT_TITLE_FORGOTPASSWORD, Message = responseData?.err_desc });
                    }
                    else
                    {
                        IsBusy = false;
                        var result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                        // The success body is a JSON string that is formatted into the
                        // verification-sent message.
                        var EmailTokenExpireMin = JsonConvert.DeserializeObject<string>(result);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Runs on the main thread because it shows a dialog. The page switch
                            // happens only in the OK callback and passes on the bound request,
                            // whose email is still as typed.
                            await ConfirmMessage(StringResources.ALERT_TITLE_FORGOTPASSWORD, string.Format(StringResources.ALERT_VERIFICATION_SENT, EmailTokenExpireMin), StringResources.ALERT_BUTTON_OK, () =>
                            {
                                Xamarin.Forms.Application.Current.MainPage = new ForgotPasswordVerifyCode(ObjForgotPasswordRequest);
                            });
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

        #region input validation
        /// <summary>
        /// Empty and malformed addresses both raise the invalid-email alert, and the check uses the
        /// trimmed address.
        /// </summary>
        bool isInputValid()
        {

            if (string.IsNullOrEmpty(ObjForgotPasswordRequest.Email))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }
            if (!Validator.isValidEmail(ObjForgotPasswordRequest.Email.Trim()))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_EMAIL));
                return false;
            }
            return true;
        }

        #endregion
    }
}
