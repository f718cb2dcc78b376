namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The user name and password typed on the login page.
    /// </summary>
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
