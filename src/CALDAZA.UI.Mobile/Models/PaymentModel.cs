namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A payment method to create or update (POST /Payment/CreatePaymentType, /Payment/UpdatePaymentType).
    /// </summary>
    public class PaymentModel
    {
        public int PaymentMethodID { get; set; }
        public string NickName { get; set; }
        public string NonceToken { get; set; }
        public bool MakeDefault { get; set; }
        public PaymentBillingModel billingAddress { get; set; }
    }
}
