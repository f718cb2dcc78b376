/*
 * Groups the Contact Us page text: the hours, a year string, and four ServiceCenter entries for
 * the service centre and the addresses.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The Contact Us page content.
    /// </summary>
    public class ContactModel
    {
        public string HoursofOperation { get; set; }
        public string Year { get; set; }
        public ServiceCenter Service { get; set; }
        public ServiceCenter MailAddress { get; set; }
        public ServiceCenter OfficeAddress { get; set; }
        public ServiceCenter NewYorkAddress { get; set; }
    }
}
