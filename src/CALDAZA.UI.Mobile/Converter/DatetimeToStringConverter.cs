/*
 * Formats dates as month/day/year text and parses that exact shape back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows a date as MM/dd/yyyy.
    /// </summary>
    public class DatetimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a DateTime, including null, show as an empty string. The
            // invariant culture keeps the "/" separator whatever the device settings are.
            return value is DateTime date ? date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            // Only the exact two-digit MM/dd/yyyy shape parses. A month or day written without its
            // leading zero gives null.
            return DateTime.TryParseExact(value as string, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
        }
    }
}
