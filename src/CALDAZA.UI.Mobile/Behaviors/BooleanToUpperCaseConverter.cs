using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Gives <see cref="TrueObject"/> when the bound <see cref="PasswordStrengthValidatorBehavior.strength"/> has
    /// an uppercase letter, <see cref="FalseObject"/> otherwise.
    /// </summary>
    public class BooleanToUpperCaseConverter<T> : IValueConverter
    {
        public T FalseObject { set; get; }

        public T TrueObject { set; get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return PasswordStrengthValidatorBehavior.Strength.Meets(value, "-UC") ? this.TrueObject : this.FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
