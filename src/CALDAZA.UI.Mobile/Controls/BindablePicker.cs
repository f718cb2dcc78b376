using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A picker that shows each item by the item's property named <see cref="DisplayProperty"/>.
    /// </summary>
    public class BindablePicker : Picker
    {
        public static readonly BindableProperty DisplayPropertyProperty = BindableProperty.Create("DisplayProperty", typeof(string), typeof(BindablePicker), null,
            propertyChanged: (bindable, oldValue, newValue) => ((BindablePicker)bindable).ItemDisplayBinding = newValue == null ? null : new Binding((string)newValue));

        public string DisplayProperty
        {
            get { return (string)GetValue(DisplayPropertyProperty); }
            set { SetValue(DisplayPropertyProperty, value); }
        }
    }
}
