namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The answer to a one-time payment.
    /// </summary>
    public class ResponseOnetimePayment
    {
        public string PaymentStatus { get; set; }
        public string TransactionID { get; set; }
    }
}
