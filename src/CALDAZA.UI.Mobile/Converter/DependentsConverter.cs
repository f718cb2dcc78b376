using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows a number of dependents (a count or a list of them) as "1 Dependent" / "3 Dependents".
    /// </summary>
    public class DependentsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = value is ICollection list ? list.Count : value is int n ? n : 0;
            return count == 1 ? "1 Dependent" : count + " Dependents";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
