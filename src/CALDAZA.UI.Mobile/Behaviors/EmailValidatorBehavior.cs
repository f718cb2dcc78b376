using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Checks the entry's text as an email address while it is typed.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EmailValidatorBehavior), false);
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
            this.IsValid = Validator.isValidEmail(bindable.Text?.Trim());
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            this.IsValid = Validator.isValidEmail(e.NewTextValue?.Trim());
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
