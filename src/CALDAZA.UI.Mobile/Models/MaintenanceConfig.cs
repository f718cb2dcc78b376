namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The application maintenance state (GET /Configuration/MaintenanceConfig).
    /// </summary>
    public class MaintenanceConfig
    {
        public bool IsActive { get; set; }
        public bool IsPDBActive { get; set; }
        public string MaintenanceMessage { get; set; }
        public string AutoLogoutMessage { get; set; }
    }
}
