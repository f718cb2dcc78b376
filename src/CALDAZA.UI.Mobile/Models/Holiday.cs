namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An office closure day (GET /Holiday/Holidays).
    /// </summary>
    public class Holiday
    {
        public string Description { get; set; }
        public string FormattedDate { get; set; }
        public string FormattedHolidayYear { get; set; }
        public bool IsActive { get; set; }
    }
}
