namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A link of the fund's web site that the app opens as one of its own pages.
    /// </summary>
    public class SiteLink
    {
        public string LinkURL { get; set; }
        public string MobileAppPageName { get; set; }
    }
}
