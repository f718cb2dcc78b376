/*
 * Holds the access token's claims as plain values; its persontypes and the personTypes of
 * SessionModel differ only in casing.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The claims of the access token.
    /// </summary>
    public class Token
    {
        public string sub { get; set; }
        public string employeeName { get; set; }
        public string employeeEmail { get; set; }
        public string mpid { get; set; }
        public string empId { get; set; }
        public string vip { get; set; }
        public string persontypes { get; set; }
        public bool retiree { get; set; }
        public bool isAdmin { get; set; }
        public string sessiontimeout { get; set; }
    }
}
