namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An office or address block on the Contact Us page.
    /// </summary>
    public class ServiceCenter
    {
        public ServiceCenter(string companyName, string address1, string address2, string address3)
        {
            this.CompanyName = companyName;
            this.Address1 = address1;
            this.Address2 = address2;
            this.Address3 = address3;
        }

        public string CompanyName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
    }
}
