using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Shows the star whose number is the parameter filled when the rating reaches it, empty otherwise.
    /// </summary>
    public class RatingStarConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int rating = value is int r ? r : 0;
            int star;
            int.TryParse(parameter?.ToString(), out star);
            return ImageSource.FromFile(star > 0 && rating >= star ? "starfilled.png" : "starempty.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
