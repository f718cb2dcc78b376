using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// An entry of the More, Premiums and Health menus.
    /// </summary>
    public class MoreMenuModel
    {
        public ImageSource MenuIcon { get; set; }
        public string MenuName { get; set; }
        public bool isShowline { get; set; }
        public bool isShowSperator { get; set; }
    }
}
