namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The personal details section of My Account.
    /// </summary>
    public class PersonalInfo
    {
    }
}
