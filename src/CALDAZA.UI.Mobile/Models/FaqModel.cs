namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A question and its answer (GET /FAQ/FAQList).
    /// </summary>
    public class FaqModel
    {
        public int FaqId { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
