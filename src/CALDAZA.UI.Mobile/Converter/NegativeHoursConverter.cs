using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows work-history hours, negative hours in parentheses, e.g. "(12.5)".
    /// </summary>
    public class NegativeHoursConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal hours;
            if (!TryGetNumber(value, out hours))
                return value?.ToString() ?? string.Empty;
            return hours.ToString("#,##0.##;(#,##0.##);0", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads a number given as such or as a numeric string.
        /// </summary>
        internal static bool TryGetNumber(object value, out decimal number)
        {
            number = 0;
            return value != null && decimal.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }
    }
}
