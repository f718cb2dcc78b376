using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Checks while it is typed that the entry's text has only letters, digits, spaces and underscores.
    /// </summary>
    public class AlphaNumericValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(AlphaNumericValidatorBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
            this.IsValid = Validator.isValidAlphaNumericUnder(bindable.Text ?? string.Empty);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            this.IsValid = Validator.isValidAlphaNumericUnder(e.NewTextValue ?? string.Empty);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
