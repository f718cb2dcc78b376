using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows the default payment method mark when the bound flag is true, no image otherwise.
    /// </summary>
    public class BooltoDefaultImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? (ImageSource)ImageConstants.SuccessValidatorIcon : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
