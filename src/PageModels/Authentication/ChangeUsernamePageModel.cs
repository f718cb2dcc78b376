/*
 * Drives the first step of getting a new username. The user's last name, date of birth and SSN are
 * validated and posted to the account service to identify the account. The service answers with a
 * user id, which is handed to the CreateUsername page set as the root page. The request runs on a
 * background task, and any exception becomes an alert.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    class ChangeUsernamePageModel : BasePageModel
    {
        public UserProfile ObjUserProfile { get; set; }

        public ICommand CancelCommand { set; get; }
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Taken once at construction, so a page left open past midnight keeps the earlier date as
        /// its limit.
        /// </summary>
        public DateTime MaxDobDate { set; get; } = DateTime.Now;

        public ChangeUsernamePageModel(INavigation navigation)
        {
            Navigation = navigation;
            CancelCommand = new Command(OnCancel);
            NextCommand = new Command(OnNext);
            ObjUserProfile = new UserProfile();
        }

        static void OnCancel()
        {
            Application.Current.MainPage = new Login();
        }

        /// <summary>
        /// Any exception from the request is caught on the background task: IsBusy is cleared and
        /// the exception message is shown as an alert, so nothing is thrown back to the UI.
        /// </summary>
        public void OnNext()
        {
            Task.Run(async () =>
            {
                try
                {
                    await SendVerificationCode();
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    AlertHandler.Instance.SendMessage(CreateAlertForMessage(ex.Message));
                }
            });
        }


        #region OnNext Command
        async Task SendVerificationCode()
        {
            if (IsInputValid())
            {
                IsBusy = true;
                // The SSN is sent twice: DisplaySSN as typed, and SSN with dashes removed, so
                // 111-22-3333 becomes 111223333. The app version name and an access type of mobile
                // are added to the payload.
                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(new UserProfile() { LastName = ObjUserProfile.LastName, DOB_DateTime = ObjUserProfile.DOB_DateTime, DisplaySSN = ObjUserProfile.SSN, SSN = (ObjUserProfile.SSN.Replace("-", "")), AppVersion = DependencyService.Get<IAppHelper>().GetAppVersionName(), AccessType = "mobile" }), "/Account/ValidateUser", StringResources.ALERT_TITLE_CHANGE_USERNAME, false);
                if (response != null)
                {
                    var result = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                    // The body is a JSON string holding the user id. That id is the only field
                    // carried into the next request.
                    var userId = JsonConvert.DeserializeObject<string>(result);
                    IsBusy = false;
                    var changeUsernameRequest = new CreateUsernameRequest() { UserId = userId };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new CreateUsername(changeUsernameRequest);
                    });
                }
                else
                {
                    IsBusy = false;
                }
            }
        }
        #endregion

        #region input validations
        /// <summary>
        /// Only last name and SSN are checked. The date of birth is sent as set, and both
        /// empty-field cases share one alert.
        /// </summary>
        bool IsInputValid()
        {
            if (string.IsNullOrEmpty(ObjUserProfile.LastName))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_REQUIRED_FIELDS_REGISTER));
                return false;
            }

            if (string.IsNullOrEmpty(ObjUserProfile.SSN))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_EMPTY_REQUIRED_FIELDS_REGISTER));
                return false;
            }
            if (!Validator.isValidSSN(ObjUserProfile.SSN))
            {
                AlertHandler.Instance.SendMessage(CreateAlertForMessage(StringResources.ALERT_INVALID_SSN));
                return false;
            }

            return true;
        }
        #endregion
    }
}
