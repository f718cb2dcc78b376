/*
 * Formats numbers with an optional custom .NET format string and parses plain numbers back. It
 * shares NegativeHoursConverter's parsing.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows a number with thousands separators ("1,234.5"), or in the format given as the parameter.
    /// </summary>
    public class NumberFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal number;
            // Non-numeric values are shown as their own text, and null is shown as empty.
            if (!NegativeHoursConverter.TryGetNumber(value, out number))
                return value?.ToString() ?? string.Empty;
            // The default pattern keeps up to two decimals and drops trailing zeros. For example,
            // 1234.5 gives "1,234.5" and 1234.567 gives "1,234.57".
            return number.ToString(parameter as string ?? "#,##0.##", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal number;
            // Text with thousands separators parses back, so "1,234.5" gives 1234.5. Anything else
            // gives null.
            return decimal.TryParse(value as string, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? (object)number : null;
        }
    }
}
