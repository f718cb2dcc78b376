/*
 * Picks a text colour for hours values. It reuses NegativeHoursConverter's number parsing, so both
 * converters agree on what counts as a number.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Colours work-history hours: red when negative, the default text colour otherwise.
    /// </summary>
    public class HoursColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal hours;
            // Values that are not numbers, such as null or "n/a", get Color.Default, and so does
            // zero. Only a parsed value below zero is red.
            return NegativeHoursConverter.TryGetNumber(value, out hours) && hours < 0 ? Color.Red : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
