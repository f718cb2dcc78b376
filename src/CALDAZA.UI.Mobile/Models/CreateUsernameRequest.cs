namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A new username (POST /Account/AddVerificationEmail, /Account/EmailVerifyFromOPUSForChangeUserName).
    /// </summary>
    public class CreateUsernameRequest
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public bool UpdateEmailInOPUS { get; set; }
        public string OPUSEmailId { get; set; }
    }
}
