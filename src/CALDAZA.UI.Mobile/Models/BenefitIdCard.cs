namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A benefit ID card of the member or a dependant (GET /Benefits/BenefitIDCardHtmlV2), posted back when checked.
    /// </summary>
    public class BenefitIdCard
    {
        public int BenefitIdCardId { get; set; }
        public bool IsEnrolledInMA { get; set; }
        public bool IsChecked { get; set; }
    }
}
