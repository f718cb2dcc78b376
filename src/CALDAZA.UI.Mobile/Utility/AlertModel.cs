namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// An alert to show on the current page.
    /// </summary>
    public class AlertModel
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
