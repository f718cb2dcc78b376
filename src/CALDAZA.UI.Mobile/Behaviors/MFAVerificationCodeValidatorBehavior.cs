using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Keeps the multi-factor verification code to digits, at most <see cref="CodeLength"/>;
    /// valid when all of them are typed.
    /// </summary>
    public class MFAVerificationCodeValidatorBehavior : Behavior<Entry>
    {
        private const int CodeLength = 6;

        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(MFAVerificationCodeValidatorBehavior), false);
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
            this.Check(bindable);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            this.Check((Entry)sender);
        }

        private void Check(Entry entry)
        {
            var code = Regex.Replace(entry.Text ?? string.Empty, "[^\\d]", "");
            if (code.Length > CodeLength)
                code = code.Substring(0, CodeLength);
            this.IsValid = code.Length == CodeLength;
            if (entry.Text != null && entry.Text != code)
                entry.Text = code;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
