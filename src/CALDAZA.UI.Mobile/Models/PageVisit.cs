namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A page visit audit entry (POST /Account/AuditPageVisit).
    /// </summary>
    public class PageVisit
    {
        public string VisitType { get; set; }
    }
}
