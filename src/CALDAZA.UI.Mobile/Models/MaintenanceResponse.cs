namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The maintenance state for a user (GET /Account/CheckMaintenanceActive).
    /// </summary>
    public class MaintenanceResponse
    {
        public bool IsMaintenanceActive { get; set; }
        public string MaintenanceMessage { get; set; }
    }
}
