using System.Collections.Generic;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The pages under maintenance and the message shown on them.
    /// </summary>
    public class PageMaintenance
    {
        public string Message { get; set; }
        public List<PageMaintenanceStatus> PageList { get; set; }
    }
}
