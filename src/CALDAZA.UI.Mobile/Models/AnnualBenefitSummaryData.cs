namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// One year of the annual benefit summary (GET /Retirement/AnnualBenefitSummary).
    /// </summary>
    public class AnnualBenefitSummaryData
    {
        public decimal RetireeHealthYears { get; set; }
        public decimal RetireeHealthHours { get; set; }
    }
}
