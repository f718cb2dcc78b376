namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The billing address of a new payment method.
    /// </summary>
    public class PaymentBillingModel
    {
        public string StreetAddress { get; set; }
        public string Locality { get; set; }
        public string Region { get; set; }
        public string CountryName { get; set; }
        public string PostalCode { get; set; }
    }
}
