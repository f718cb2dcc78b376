/*
 * Holds one referral from the member's referral list: its code and status, the providers it goes
 * to and comes from, the patient, an employee id and the referral date.
 */
using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A referral of the member (GET /Referral/GetReferrals).
    /// </summary>
    public class ReferralsModel
    {
        public string ReferralCode { get; set; }
        public string Status { get; set; }
        public string ProviderTo { get; set; }
        public string ProviderFrom { get; set; }
        public string PatientName { get; set; }
        public string EmpID { get; set; }
        public DateTime DateReferred { get; set; }
        /// <summary>
        /// LeftArrow and RightArrow are plain flags with no change notification, so a view bound to
        /// them is not refreshed if they change after binding.
        /// </summary>
        public bool LeftArrow { get; set; }
        public bool RightArrow { get; set; }
    }
}
