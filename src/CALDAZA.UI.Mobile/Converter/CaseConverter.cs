using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows a text in capitals, or in small letters when the parameter is "lower".
    /// </summary>
    public class CaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
                return value;
            return "lower".Equals(parameter as string, StringComparison.OrdinalIgnoreCase) ? text.ToLowerInvariant() : text.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
