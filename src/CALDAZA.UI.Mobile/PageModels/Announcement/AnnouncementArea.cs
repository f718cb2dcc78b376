namespace CALDAZA.UI.Mobile.PageModels.Announcement
{
    /// <summary>
    /// The areas of the app that show their own announcements.
    /// </summary>
    public enum AnnouncementArea
    {
        Premiums
    }
}
