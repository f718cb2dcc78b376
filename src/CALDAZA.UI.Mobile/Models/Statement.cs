/*
 * Holds one premium statement as listed for the member: its identifiers, coverage, the people
 * covered, the amounts due and the payment status.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A premium statement (GET /Payment/PremiumStatements).
    /// </summary>
    public class Statement
    {
        public int PremiumStatementID { get; set; }
        public string StatementNumber { get; set; }
        public string StatementDateStatus { get; set; }
        public string MemberName { get; set; }
        public string MPID { get; set; }
        public string PremiumType { get; set; }
        public string CoveragePeriod { get; set; }
        public int IndividualsCovered { get; set; }
        public string EligibleStatus { get; set; }
        /// <summary>
        /// The three amounts are decimal, so sums and comparisons keep exact cents rather than
        /// binary fractions.
        /// </summary>
        public decimal AnnualPayment { get; set; }
        public decimal AmountDue { get; set; }
        public decimal MinimumPaymentDue { get; set; }
        /// <summary>
        /// The due date arrives as a preformatted string, so it can be shown as it is but cannot be
        /// compared or sorted as a date without parsing.
        /// </summary>
        public string FormattedPaymentDueDate { get; set; }
        public string PaymentStatus { get; set; }
    }
}
