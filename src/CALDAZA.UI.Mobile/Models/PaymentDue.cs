/*
 * Holds an open premium statement with its dates, amounts and payment status. The nullable amounts
 * let a missing value stay distinct from zero, and two read-only properties format the statement
 * and due dates for display.
 */
using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The open premium statement and its payment (GET /Payment/PaymentDues/oneTimePayment, /Payment/PaymentDues/{StatementNumber}).
    /// </summary>
    public class PaymentDue
    {
        public string StatementNumber { get; set; }
        public DateTime StatementDate { get; set; }
        public DateTime PaymentDueDate { get; set; }
        public string PaymentStatus { get; set; }
        public DateTime PaymentDate { get; set; }
        public DateTime ScheduledDate { get; set; }
        public DateTime OneTimeScheduledDate { get; set; }
        public int PaymentMethodID { get; set; }
        public double? AmountDue { get; set; }
        public double? MinimumPaymentDue { get; set; }
        public double? AnnualPayment { get; set; }
        public bool IsDuplicatePaymentDueDate { get; set; }

        public string FormattedStatementDate
        {
            // The quoted slashes keep '/' literal instead of using the culture's date separator,
            // so single-digit months and days get a leading zero and the output reads MM/dd/yyyy
            // under any culture.
            get { return this.StatementDate.ToString("MM'/'dd'/'yyyy"); }
        }

        public string FormattedPaymentDueDate
        {
            get { return this.PaymentDueDate.ToString("MM'/'dd'/'yyyy"); }
        }
    }
}
