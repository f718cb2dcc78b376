using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An entry of the My Account menu.
    /// </summary>
    public class MyAccountMenuModel
    {
        public ImageSource MenuIcon { get; set; }
        public string MenuName { get; set; }
    }
}
