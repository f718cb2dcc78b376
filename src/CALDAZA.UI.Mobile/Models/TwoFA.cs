namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// Email is the default (0), so an unset method reads as Email.
    /// </summary>
    public enum TwoFAMethodEnum
    {
        /// <summary>
        /// Email
        /// </summary>
        Email,

        /// <summary>
        /// Phone
        /// </summary>
        Phone
    }
}
