namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An FAQ category (GET /FAQ/FAQCategory).
    /// </summary>
    public class CategoryQuestions
    {
        public int FaqId { get; set; }
        public string Description { get; set; }
    }
}
