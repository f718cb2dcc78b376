namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The EOB_VENDOR configuration value.
    /// </summary>
    public class EOBSetting
    {
        public bool chc { get; set; }
        public string accessTo { get; set; }
    }
}
