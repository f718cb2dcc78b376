/*
 * Checks the old, new and confirmed password, then either hands a copy of them to
 * ChangePasswordSendOTPPage or posts them at once to /Account/ChangeUserPassword. The path depends
 * on _isMFASettingsPageAccessible, which only GetMFASettingsPageAccessible sets; until that call
 * completes the flag is false and the direct post is used. PasswordChanged is static and takes any
 * BasePageModel, so it does not depend on this instance. It shows a non-success response through
 * ErrorHandler, or confirms success and then signs the member out.
 */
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
    /// The signed-in password change: the old, new and confirmed password. When the member has multi-factor
    /// authentication, a verification code confirms the change (ChangePasswordSendOTPPage); otherwise it is made at once.
    /// </summary>
    public class ChangePasswordPageModel : BasePageModel
    {
        private const string API_MFA_SETTINGS_PAGE_ACCESSIBLE = "/TwoFA/Get2FASettingsPageAccessible";
        public const string API_CHANGE_USER_PASSWORD = "/Account/ChangeUserPassword";

        private bool _loaded;
        private bool _isMFASettingsPageAccessible;

        public ChangeUserPasswordModel ChangePassword { get; set; }

        public bool Loaded
        {
            get { return this._loaded; }
            set
            {
                this._loaded = value;
                this.OnPropertyChanged("Loaded");
            }
        }

        public ICommand UpdateCommand { get; set; }
        public ICommand MenuCommand { get; set; }
        public ICommand AnnouncementNextPreviousCommand { get; set; }
        public ICommand ShowAnnouncementCommand { get; set; }
        public ICommand AnnouncementMessageContentCommand { get; set; }

        public ChangePasswordPageModel(INavigation navigation)
        {
            this.Navigation = navigation;
            this.ChangePassword = new ChangeUserPasswordModel();
            this.NavigationPageTitle = "Change Password";
            this.PageTitle = StringResources.ALERT_TITLE_CHANGEPASSWORD;
            this.UpdateCommand = new Command(this.OnUpdate);
            this.MenuCommand = new Command(this.OnMenuTap);
            this.AnnouncementNextPreviousCommand = new Command(this.OnAnnouncementNextPreviousCommand);
            this.ShowAnnouncementCommand = new Command(this.OnShowAnnouncementCommand);
            this.AnnouncementMessageContentCommand = new Command(this.OnAnnouncementMessageContentCommand);
            this.Loaded = true;
        }

        /// <summary>
        /// Whether the member has multi-factor authentication, so that the change needs a verification code.
        /// </summary>
        public async Task GetMFASettingsPageAccessible()
        {
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientGetAsync(API_MFA_SETTINGS_PAGE_ACCESSIBLE, this.PageTitle);
            // A null response or a JSON false body leads to the direct post; only a JSON true body
            // selects the verification-code path.
            this._isMFASettingsPageAccessible = response != null && JsonConvert.DeserializeObject<bool>(await response.HttpResponseMessage.Content.ReadAsStringAsync());
        }

        private async void OnUpdate()
        {
            // The IsBusy check drops taps while a post is in flight; because it comes first, no
            // validation alerts appear during that time.
            if (this.IsBusy || !this.IsInputValid())
            {
                return;
            }
            // A separate copy is passed on or posted, so later edits to the bound fields do not
            // change what is sent.
            var passwords = new ChangeUserPasswordModel
            {
                OldPassword = this.ChangePassword.OldPassword,
                NewPassword = this.ChangePassword.NewPassword,
                ConfirmPassword = this.ChangePassword.ConfirmPassword
            };
            // With multi-factor authentication nothing is posted here and IsBusy is never set; the
            // code page receives the passwords instead.
            if (this._isMFASettingsPageAccessible)
            {
                var page = new ChangePasswordSendOTPPage(passwords);
                // The pushed page is shown without a navigation bar, and the false argument turns
                // off the push animation.
                NavigationPage.SetHasNavigationBar(page, false);
                await this.Navigation.PushAsync(page, false);
                return;
            }
            this.IsBusy = true;
            CaldazaResponseMessage response = await CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(passwords), API_CHANGE_USER_PASSWORD, this.PageTitle);
            this.IsBusy = false;
            if (response != null)
            {
                // PasswordChanged is reached only with a non-null response, which it needs because
                // it reads HttpResponseMessage directly.
                await PasswordChanged(this, response);
            }
        }

        /// <summary>
        /// After the change request: a refusal (400) is shown; on success the member is told and signed out,
        /// to sign in again with the new password.
        /// </summary>
        internal static async Task PasswordChanged(BasePageModel pageModel, CaldazaResponseMessage response)
        {
            // Every non-success status goes to ErrorHandler.HandleBadRequest, not just 400.
            if (!response.HttpResponseMessage.IsSuccessStatusCode)
            {
                ErrorHandler.HandleBadRequest(response.HttpResponseMessage, pageModel.PageTitle);
                return;
            }
            // The sign-out steps run only in the OK callback: the two App flags are cleared before
            // the Logout message is sent.
            await pageModel.ConfirmMessage(pageModel.PageTitle, StringResources.ALERT_CHANGE_PASSWORD_SUCCESSFUL, StringResources.ALERT_BUTTON_OK, () =>
            {
                App.notificationTimer = false;
                App.mailNotificationJobStarted = false;
                MessagingCenter.Send("Logout", "Logout");
            });
        }

        private bool IsInputValid()
        {
            // The checks run in order and only the first failure is reported; for example, an
            // empty new password shows ALERT_EMPTY_NEW_PASSWORD even if the confirmation is also
            // empty. The old password is checked only for presence.
            string message = null;
            if (string.IsNullOrEmpty(this.ChangePassword.OldPassword))
            {
                message = StringResources.ALERT_EMPTY_OLD_PASSWORD;
            }
            else if (string.IsNullOrEmpty(this.ChangePassword.NewPassword))
            {
                message = StringResources.ALERT_EMPTY_NEW_PASSWORD;
            }
            else if (Validator.isValidPassword(this.ChangePassword.NewPassword) != PasswordStrength.VeryStrong)
            {
                message = StringResources.ALERT_INVALID_NEW_PASSWORD;
            }
            else if (string.IsNullOrEmpty(this.ChangePassword.ConfirmPassword))
            {
                message = StringResources.ALERT_EMPTY_CONFIRMPASSWORD;
            }
            else if (this.ChangePassword.NewPassword != this.ChangePassword.ConfirmPassword)
            {
                message = StringResources.ALERT_PASSWORDS_NOTMATCHING;
            }
            if (message != null)
            {
                AlertHandler.Instance.SendMessage(this.CreateAlertForMessage(message));
                return false;
            }
            return true;
        }
    }
}
