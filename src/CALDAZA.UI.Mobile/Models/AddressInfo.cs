namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The address section of My Account.
    /// </summary>
    public class AddressInfo
    {
    }
}
