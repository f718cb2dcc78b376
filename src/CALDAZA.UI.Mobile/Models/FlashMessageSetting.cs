namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A flash message setting (GET /Configuration/MobileAppFlashPageSetting).
    /// </summary>
    public class FlashMessageSetting
    {
        public string Key { get; set; }
        public string value { get; set; }
    }
}
