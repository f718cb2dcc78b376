/*
 * Carries one payment method's fields as plain settable properties. Nothing here computes one
 * field from another, so the service data must keep them consistent.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A payment method of the member (GET /Payment/PaymentSettings).
    /// </summary>
    public class AccountDetail
    {
        public int PaymentMethodId { get; set; }
        public string PaymentType { get; set; }
        public string NickName { get; set; }
        /// <summary>
        /// IsDefault is a bool of the kind BooltoDefaultImageConverter turns into a mark.
        /// IsDefaultStatus is a separate text and is not derived from it here.
        /// </summary>
        public bool IsDefault { get; set; }
        public string IsDefaultStatus { get; set; }
        public string Status { get; set; }
        public string AccountNumber { get; set; }
        public string AccountType { get; set; }
        public string AccountHolderName { get; set; }
        /// <summary>
        /// ExpirationDate is kept as text, not a DateTime. IsExpired and IsExpireSoon are separate
        /// flags and are not computed from it.
        /// </summary>
        public string ExpirationDate { get; set; }
        public string Zipcode { get; set; }
        public string PaymentMethodToken { get; set; }
        public bool IsExpired { get; set; }
        public bool IsExpireSoon { get; set; }
    }
}
