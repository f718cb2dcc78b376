/*
 * Carries the fields posted when a user replaces a temporary password; these are plain
 * auto-properties with no validation or behaviour of their own.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The temporary-password change (POST /Account/ChangePassword).
    /// </summary>
    public class ChangePasswordRequest
    {
        public string Email { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public string Code { get; set; }
    }
}
