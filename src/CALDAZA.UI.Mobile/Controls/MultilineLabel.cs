using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// A label that wraps its text over at most <see cref="LinesProperty"/> lines.
    /// </summary>
    public class MultilineLabel : Label
    {
        public static readonly BindableProperty LinesProperty = BindableProperty.Create("Lines", typeof(int), typeof(MultilineLabel), -1,
            propertyChanged: (bindable, oldValue, newValue) => ((MultilineLabel)bindable).MaxLines = (int)newValue);
    }
}
