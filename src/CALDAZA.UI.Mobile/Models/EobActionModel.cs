/*
 * Carries the fields posted for an explanation-of-benefits request; IsVip is a string, while
 * IsCHCEnabled is a bool.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An explanation-of-benefits request (POST /Claims/EOB).
    /// </summary>
    public class EobActionModel
    {
        public string Mpid { get; set; }
        public string ClaimNumber { get; set; }
        public string IsVip { get; set; }
        public bool IsCHCEnabled { get; set; }
        public string Email { get; set; }
    }
}
