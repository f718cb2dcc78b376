namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An FAQ sub-category (GET /FAQ/FAQSubCategory/{id}).
    /// </summary>
    public class SubCategoryQuestions
    {
        public int FaqId { get; set; }
        public string Description { get; set; }
    }
}
