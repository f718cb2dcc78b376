namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The SHOW_MP3_MENU configuration value.
    /// </summary>
    public class MP3MenuSetting
    {
        public bool referral { get; set; }
        public bool mp3network { get; set; }
    }
}
