namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A message posted by the payment web page to the app.
    /// </summary>
    public class JavaScripCallback
    {
        public string CallBackType { get; set; }
        public string Message { get; set; }
        public string PaymentMethodType { get; set; }
        public string Token { get; set; }
        public string NickName { get; set; }
        public bool isDefault { get; set; }
        public string StreetAddress { get; set; }
        public string Locality { get; set; }
        public string Region { get; set; }
        public string CountryName { get; set; }
        public string PostalCode { get; set; }
    }
}
