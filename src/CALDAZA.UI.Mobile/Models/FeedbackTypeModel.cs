namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A feedback topic (GET /Feedback/FeedBackTypeList).
    /// </summary>
    public class FeedbackTypeModel
    {
        public int FeedbackTypeID { get; set; }
        public string FeedbackType { get; set; }
        public string Description { get; set; }
    }
}
