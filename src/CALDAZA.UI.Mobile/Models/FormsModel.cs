namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A downloadable form of the fund's web site.
    /// </summary>
    public class FormsModel
    {
        public FormsModel(string title, string filePath, bool isOnline, bool allowDownload)
        {
            this.Title = title;
            this.FilePath = filePath;
        }

        public string Title { get; set; }
        public string FilePath { get; set; }
    }
}
