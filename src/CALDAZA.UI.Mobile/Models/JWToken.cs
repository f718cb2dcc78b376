namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The token endpoint's answer to the password grant.
    /// </summary>
    public class JWToken
    {
        public string access_token { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
