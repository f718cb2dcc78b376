/*
 * Carries one payment's amount and dates; the scheduled date reads back as month/day/year text, or
 * as empty while it still holds DateTime's default.
 */
using System;
namespace CALDAZA.UI.Mobile.BusinessObjects.Payments
{
    public class PaymentInfo
    {
        public PaymentInfo()
        {
        }

        public decimal PaymentAmount { get; set; } = 0.00M;

        public string PaymentDate { get; set; } = string.Empty;

        public DateTime ScheduledDate { get; set; }

        public string FormattedScheduledDate => this.ScheduledDate == default(DateTime) ? "" : this.ScheduledDate.ToString("MM/dd/yyyy");

    }
}
