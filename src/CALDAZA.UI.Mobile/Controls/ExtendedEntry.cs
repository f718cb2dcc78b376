using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// An entry the platform draws in the app's own style.
    /// </summary>
    public class ExtendedEntry : Entry
    {
    }
}
