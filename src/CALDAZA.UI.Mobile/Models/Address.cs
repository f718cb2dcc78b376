namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's mailing address (GET /Account/Address).
    /// </summary>
    public class Address
    {
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public bool IsBadAddress { get; set; }
    }
}
