namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A configuration setting (GET /Configuration).
    /// </summary>
    public class ConfigurationModel
    {
        public string Code { get; set; }
        public string CurrentSetting { get; set; }
        public bool IsActive { get; set; }
    }
}
