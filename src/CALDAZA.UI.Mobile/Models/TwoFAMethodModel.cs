namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's multi-factor authentication contacts.
    /// </summary>
    public class TwoFAMethodModel
    {
        public string Email { get; set; }
        public string CellPhoneNo { get; set; }
    }
}
