using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A picker whose choice a <see cref="PickerDialog"/> can set.
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
