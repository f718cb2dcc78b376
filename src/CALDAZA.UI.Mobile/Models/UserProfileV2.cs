namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's details checked by POST /Account/ValidateUserForForgotUserName.
    /// </summary>
    public class UserProfileV2
    {
        public string LastName { get; set; }
        public string DOB { get; set; }
        public string SSN { get; set; }
        public string AppVersion { get; set; }
        public string AccessType { get; set; }
    }
}
