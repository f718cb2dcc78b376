namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The passwords entered on the settings change-password page, carried through the one-time-code pages.
    /// </summary>
    public class ChangeUserPasswordModel
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
