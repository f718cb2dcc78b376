namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The health or dental plan enrollment of an <see cref="EligibilityModel"/>.
    /// </summary>
    public class EligibilityPlan
    {
        public string HCO { get; set; }
        public bool HasSubmittedDocuments { get; set; }
    }
}
