/*
 * Reuses MFAVerifyOTPPageModel's code entry, resend and verify handling for a password change, but
 * posts the typed code together with the old, new and confirmed passwords to the change-password
 * endpoint. It calls the protected base constructor, which sends no first code, because the
 * sending page already sent one. The server's response is handed to
 * ChangePasswordPageModel.PasswordChanged instead of the base confirmation dialog.
 */
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.PageModels.Settings
{
    /// <summary>
    /// The last step of a password change: the code sent by SMS or email confirms it; the password is then
    /// changed and the member signed out.
    /// </summary>
    public class ChangePasswordVerifyOTPPageModel : MFAVerifyOTPPageModel
    {
        private readonly ChangeUserPasswordModel _changeUserPasswordModel;

        public ChangePasswordVerifyOTPPageModel(ChangeUserPasswordModel changeUserPasswordModel, bool IsEmailMethodSelected, string SelectedPhoneNumber, string SelectedEmail, int SelectedMFAMethodType, string feature, INavigation navigation)
            : base(SelectedMFAMethodType, feature, IsEmailMethodSelected, SelectedPhoneNumber, SelectedEmail, navigation)
        {
            this._changeUserPasswordModel = changeUserPasswordModel;
            this.NavigationPageTitle = "Change Password";
            this.PageTitle = StringResources.ALERT_TITLE_CHANGEPASSWORD;
        }

        protected override Task<CaldazaResponseMessage> SubmitVerificationCode()
        {
            // Unlike the base request, no Feature field is sent; the password fields keep their
            // model property names in the JSON.
            var request = new
            {
                this._changeUserPasswordModel.OldPassword,
                this._changeUserPasswordModel.NewPassword,
                this._changeUserPasswordModel.ConfirmPassword,
                VerificationCode = this.verificationCode,
                MethodType = this.SelectedMFAMethodType
            };
            return CaldazaServiceHandler.HttpClientJsonBodyPostAsync(JsonConvert.SerializeObject(request), ChangePasswordPageModel.API_CHANGE_USER_PASSWORD, this.PageTitle);
        }

        protected override Task OnCodeSubmitted(CaldazaResponseMessage response)
        {
            // The base OnVerify calls this only when a response came back.
            return ChangePasswordPageModel.PasswordChanged(this, response);
        }
    }
}
