namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// How a kind of document is delivered (GET/POST /Configuration/MailingDeliveryPreferences).
    /// </summary>
    public class MailingDeliveryPreference
    {
        public int NotificationTypeId { get; set; }
        public bool IsElectronicDelivery { get; set; }
        public bool IsUSMail { get; set; }
    }
}
