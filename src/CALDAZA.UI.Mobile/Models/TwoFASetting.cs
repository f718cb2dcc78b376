/*
 * Groups the member's multi-factor flags and contacts with one TwoFAUserPreference each for email
 * and phone.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's multi-factor authentication settings (GET /TwoFA/Get2FASettings).
    /// </summary>
    public class TwoFASetting
    {
        public bool IsMfaEnabled { get; set; }
        public bool IsUserRegisteredAfterMFALaunch { get; set; }
        public string Email { get; set; }
        public string CellPhoneNo { get; set; }
        /// <summary>
        /// Both preferences are references and stay null until they are set.
        /// </summary>
        public TwoFAUserPreference EmailPreference { get; set; }
        public TwoFAUserPreference PhonePreference { get; set; }
    }
}
