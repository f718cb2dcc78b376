/*
 * Carries a recurring payment enrollment: the payment method, amount type, interval and day, start
 * and end dates, a cap on the number of payments, and three flags.
 */
using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A new recurring payment enrollment (POST /Payment/RecurringPaymentEnroll).
    /// </summary>
    public class NewRecurringEnrollment
    {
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
    }
}
