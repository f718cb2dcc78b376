/*
 * Holds one claim row for display. Billed and paid amounts are kept as strings, and LeftArrow and
 * RightArrow are plain flags with no logic here.
 */
using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A medical claim of the member (GET /Claims/Employee).
    /// </summary>
    public class ClaimsModel
    {
        public string ClaimId { get; set; }
        public DateTime FormattedServiceDate { get; set; }
        public string PatientName { get; set; }
        public string ProviderName { get; set; }
        public string ClaimStatus { get; set; }
        public string BilledAmount { get; set; }
        public string PaidAmount { get; set; }
        public bool LeftArrow { get; set; }
        public bool RightArrow { get; set; }
    }
}
