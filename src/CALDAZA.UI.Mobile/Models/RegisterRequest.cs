using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A new registration: the member's details, the e-mail that becomes the username, and how the fund's records e-mail is treated (POST /Account/Register).
    /// </summary>
    public class RegisterRequest
    {
        public string LastName { get; set; }
        public DateTime DOB_DateTime { get; set; }
        public string SSN { get; set; }
        public string Email { get; set; }
        public bool UpdateEmailInOPUS { get; set; }
        public string OPUSEmailId { get; set; }
        public string AppVersion { get; set; }
        public string AccessType { get; set; }
    }
}
