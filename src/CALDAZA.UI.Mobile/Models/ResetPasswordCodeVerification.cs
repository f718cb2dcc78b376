using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A password reset with the e-mailed code (POST /Account/ResetPasswordByUserInfo).
    /// </summary>
    public class ResetPasswordCodeVerification
    {
        public string VerificationCode { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string SSN { get; set; }
        public DateTime DOB { get; set; }
    }
}
