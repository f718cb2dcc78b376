using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A date picker the platform draws in the app's own style.
    /// </summary>
    public class CustomDatePickerUI : DatePicker
    {
    }
}
