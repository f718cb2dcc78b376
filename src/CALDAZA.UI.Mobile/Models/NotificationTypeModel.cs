namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A kind of notification (GET /Cached/NotificationTypes).
    /// </summary>
    public class NotificationTypeModel
    {
        public int NotificationId { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }
}
