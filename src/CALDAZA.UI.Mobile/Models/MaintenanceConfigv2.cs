namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The page maintenance state (GET /Configuration/PageMaintenanceConfig).
    /// </summary>
    public class MaintenanceConfigv2
    {
        public PageMaintenance PageMaintenance { get; set; }
    }
}
