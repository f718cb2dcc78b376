using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The Home page's menu for a beneficiary.
    /// </summary>
    public class BeneficiaryMenu : ContentView
    {
        public static readonly string[] Entries = { "Claims", "Pension", "Premiums", "Notifications", "More" };

        public BeneficiaryMenu()
        {
            this.Content = PrimaryMenu.CreateMenu(Entries);
        }
    }
}
