using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows the card-expired mark when the bound flag is true, no image otherwise.
    /// </summary>
    public class BooltoExpiredImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? (ImageSource)ImageConstants.CardExpiredIcon : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
