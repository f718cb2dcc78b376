/*
 * Lets a user recover their username by giving last name, DOB and SSN. NextCommand starts
 * SendVerificationCode on a background task. After IsInputValid passes, it posts those values,
 * plus the app version and access type, to /Account/ValidateUserForForgotUserName. A Bad Request
 * reply becomes an alert with the server's first error description. Otherwise the returned
 * username is shown in an alert and written to local storage under the 'cache' key, and the app
 * root is reset to Login. CancelCommand returns straight to Login without sending a request.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Common;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.PageModels.Authentication
{
    /// <summary>
    /// This page allows a user to recover forgotton Username after providing full last name, dob and ssn.
    /// </summary>
    internal class ForgotUsernamePageModel : BasePageModel
    {
        /// <summary>
        /// Within this class it is used only after a successful lookup, to replace the value stored
        /// under the 'cache' key with the returned username.
        /// </summary>
        public DataStorageService storageService;
        /// <summary>
        /// Gets or sets the user profile details used to look up the username.
        /// </summary>
        /// <value>The obj User Profile.</value>
        public UserProfile ObjUserProfile { get; set; }

        /// <summary>
        /// Set once from DateTime.Now when the page model is constructed; it is not refreshed
        /// afterwards.
        /// </summary>
        public DateTime MaxDobDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Gets or sets the Cancel command for the ViewModel
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Gets or sets the Next command for the ViewModel
        /// </summary>
        /// <value>The next command.</value>
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Constructor to initialize Forgot Username view model
        /// </summary>
        /// <param name="navigation">Navigation variable which could be used to navigate between different pages.</param>
        public ForgotUsernamePageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            CancelCommand = new Command(OnCancel);
            NextCommand = new Command(OnNext);
            this.ObjUserProfile = new UserProfile();
            storageService = new DataStorageService();
        }

        /// <summary>
        /// Unlike the Next path, this replaces MainPage directly rather than through
        /// Device.BeginInvokeOnMainThread, so it depends on the command being invoked from the UI
        /// thread.
        /// </summary>
        private static void OnCancel()
        {
            Application.Current.MainPage = new Login(null);

        }

        /// <summary>
        /// Method: OnNext
        /// Invokes SendVerificationCode.
        /// </summary>
        public  void OnNext()
        {
             // Fire-and-forget on a thread-pool thread; SendVerificationCode hops back to the UI
             // thread only for the final page change.
             Task.Run(async () => { await SendVerificationCode(); });
        }
        private async Task SendVerificationCode()
        {
            if (IsInputValid())
            {
                IsBusy = true;

                // The app version comes from the platform's IAppHelper implementation registered
                // with DependencyService, and it is sent along with AccessType 'mobile'.
                var appVersion = DependencyService.Get<IAppHelper>().GetAppVersionName();
                // DOB is formatted with the invariant culture so the server receives
                // month/day/year whatever the device locale; 5 March 1990, for example, becomes
                // '03/05/1990'. SSN '123-45-6789' is sent as '123456789'. DOB itself is not
                // checked by IsInputValid.
                var response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(
                    new UserProfileV2
                    {
                        LastName = this.ObjUserProfile.LastName,
                        DOB = string.Format(this.ObjUserProfile.DOB_DateTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)),
                        SSN = this.ObjUserProfile.SSN.Replace("-", ""),
                        AppVersion = appVersion,
                        AccessType = "mobile"
                    }), "/Account/ValidateUserForForgotUserName", StringResources.ALERT_TITLE_FORGOTUSERNAME, false);
                if (response != null)
                {

                    // Same 400 handling as the other authentication page models: the first error's
                    // err_desc is shown under the forgot-username title.
                    if (response.HttpResponseMessage.ReasonPhrase == "Bad Request")
                    {
                        IsBusy = false;

                        var badrequestResult = await response.HttpResponseMessage.Content.ReadAsStringAsync();

                        var error = JsonConvert.DeserializeObject<BadRequestError>(badrequestResult).Errors[0];

                        AlertHandler.Instance.SendMessage(new AlertModel
                        {
                            Title = StringResources.ALERT_TITLE_FORGOTUSERNAME,
                            Message = error.err_desc
                        });
                    }
                    else
                    {
                        IsBusy = false;
                        var jsonString = await response.HttpResponseMessage.Content.ReadAsStringAsync();
                        var existingEmailAddress = JsonConvert.DeserializeObject<string>(jsonString); ;
                        AlertHandler.Instance.SendMessage(new AlertModel
                        {
                            Title = StringResources.ALERT_TITLE_FORGOTUSERNAME,
                            Message = "Your registered username is:  " + existingEmailAddress +"."+Environment.NewLine+ " A confirmation message has been sent to this email account.",
                        }) ;
                        // The old cached value is deleted before the new username is saved under
                        // the same key, and both steps are awaited so the cache is updated before
                        // the switch to Login.
                        await storageService.Delete_Value("cache");
                        await storageService.Save_Value("cache",existingEmailAddress);
                        Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new Login(null); });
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
        /// Only last name and SSN are required, checked in that order, and the first failure
        /// produces the single alert; both empty cases share the required-fields message.
        /// </summary>
        private bool IsInputValid()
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



        /// <summary>
        /// Awaits the alert on the current main page until the user dismisses it, then runs
        /// afterHideCallback if one was given.
        /// </summary>
        public async Task ShowMessage(string title, string message, string buttonText, Action afterHideCallback)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }

    }
}
