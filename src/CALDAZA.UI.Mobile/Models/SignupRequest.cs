namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The e-mail, verification code and password entered to complete a registration.
    /// </summary>
    public class SignupRequest
    {
        public string Email { get; set; }
        public string VerificationCode { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
