namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The app version sent to POST /Version/VerifyAppVersion.
    /// </summary>
    public class AppVersion
    {
        public string versionNumber { get; set; }
    }
}
