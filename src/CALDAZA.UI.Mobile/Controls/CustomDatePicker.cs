using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A date picker that the one-time payment pages hide once a date is picked.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
    }
}
