namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A mobile application setting (GET /Configuration/MobileApplicationSetting).
    /// </summary>
    public class KeyValueObject
    {
        public string Key { get; set; }
        public string value { get; set; }
    }
}
