using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's recurring payment enrollment (GET /Payment/RecurringEnrollment, POST /Payment/RecurringPaymentEnroll).
    /// </summary>
    public class RecurringEnrollment
    {
        public string EnrolledID { get; set; }
        public int PaymentMethodID { get; set; }
        public string AmountType { get; set; }
        public string PayInterval { get; set; }
        public int DayofPayInterval { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxNumPayments { get; set; }
        public bool IsAutoPayEnrolled { get; set; }
        public bool OneTimePaymentConfirmation { get; set; }
        public bool IsRecurringOverride { get; set; }

        /// <summary>
        /// A copy that keeps the enrollment as loaded while the member edits it.
        /// </summary>
        public RecurringEnrollment Clone()
        {
            return (RecurringEnrollment)this.MemberwiseClone();
        }
    }
}
