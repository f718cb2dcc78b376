namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The contact section of My Account.
    /// </summary>
    public class ContactInfo
    {
    }
}
