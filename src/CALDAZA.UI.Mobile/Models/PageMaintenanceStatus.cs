namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// Whether one page is under maintenance.
    /// </summary>
    public class PageMaintenanceStatus
    {
        public string PageName { get; set; }
        public bool Status { get; set; }
    }
}
