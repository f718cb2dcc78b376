using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A one-time payment or a change to a scheduled one (POST /Payment/OneTimePayment, /Payment/UpdatePaymentActivity).
    /// </summary>
    public class SubmitPayment
    {
        public string AccountNumber { get; set; }
        public decimal AmountPaid { get; set; }
        public string FormattedPaymentDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public DateTime ScheduledDate { get; set; }
        public int PaymentMethodID { get; set; }
        public string PaymentType { get; set; }
        public DateTime StatementDate { get; set; }
        public string StatementNumber { get; set; }
    }
}
