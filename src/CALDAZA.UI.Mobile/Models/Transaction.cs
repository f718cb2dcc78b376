/*
 * Holds one premium payment: its ids, status, type and source, its dates and amount as typed
 * values, and display strings for amount, type and date.
 */
using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A premium payment of the member (GET /Payment/PremiumPayments).
    /// </summary>
    public class Transaction
    {
        public int PremiumPaymentID { get; set; }
        public string TransactionID { get; set; }
        public string StatementNumber { get; set; }
        public string PaymentStatus { get; set; }
        public string PaymentType { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// PaymentDate is nullable, unlike ScheduledDate, so readers must handle a missing value,
        /// while ScheduledDate reads DateTime.MinValue when it was never set.
        /// </summary>
        public DateTime? PaymentDate { get; set; }
        public DateTime ScheduledDate { get; set; }
        public decimal AmountPaid { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Amount, TypeDate and Date are strings beside the typed values, and nothing here keeps
        /// the two forms in step.
        /// </summary>
        public string Amount { get; set; }
        public string TypeDate { get; set; }
        public string Date { get; set; }
    }
}
