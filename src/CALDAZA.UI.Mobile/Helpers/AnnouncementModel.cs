namespace CALDAZA.UI.Mobile.Helpers
{
    /// <summary>
    /// An announcement or a pop-up notice of an area of the app (GET /Announcement/Announcements, /Announcement/DynamicNotifications).
    /// </summary>
    public class AnnouncementModel
    {
        public int Id { get; set; }
        public string Area { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
