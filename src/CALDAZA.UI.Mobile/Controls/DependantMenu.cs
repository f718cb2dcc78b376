using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The Home page's menu for a dependent.
    /// </summary>
    public class DependantMenu : ContentView
    {
        public static readonly string[] Entries = { "Eligibility", "Health", "Premiums", "Notifications", "More" };

        public DependantMenu()
        {
            this.Content = PrimaryMenu.CreateMenu(Entries);
        }
    }
}
