namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The user name whose password is to be reset (POST /Account/ForgotPassword).
    /// </summary>
    public class ForgotPasswordRequest
    {
        public string Email { get; set; }
    }
}
