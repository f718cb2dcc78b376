using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The payment activity filter sent with the activity statement download.
    /// </summary>
    public class PaymentActivityFilter
    {
        public string SearchBy { get; set; }
        public string SearchValue { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
