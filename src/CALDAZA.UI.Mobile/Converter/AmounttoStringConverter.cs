/*
 * Converts amounts to US-dollar text and back, using en-US currency rules in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows an amount (a number or a numeric string) as dollars, e.g. "$1,234.50".
    /// </summary>
    public class AmounttoStringConverter : IValueConverter
    {
        private static readonly CultureInfo UsCulture = CultureInfo.GetCultureInfo("en-US");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            decimal amount;
            // The value is first turned into invariant text, so a decimal, a double or a numeric
            // string all go through the same parse. Text that fails the parse, such as "N/A", is
            // shown unchanged.
            if (!decimal.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Currency, UsCulture, out amount))
                return value.ToString();
            // In en-US, C2 turns 1234.5 into "$1,234.50".
            return amount.ToString("C2", UsCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal amount;
            // Text that does not parse becomes null.
            return decimal.TryParse(value as string, NumberStyles.Currency, UsCulture, out amount) ? (object)amount : null;
        }
    }
}
