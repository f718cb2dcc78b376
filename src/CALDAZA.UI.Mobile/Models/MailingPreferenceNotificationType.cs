namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A kind of mailed document (GET /Configuration/MailingPreferenceNotificationTypes).
    /// </summary>
    public class MailingPreferenceNotificationType
    {
        public int NotificationTypeId { get; set; }
        public string NotificationTypeCode { get; set; }
        public bool IsActive { get; set; }
    }
}
