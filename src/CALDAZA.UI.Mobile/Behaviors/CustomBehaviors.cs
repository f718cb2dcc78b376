/*
 * Keeps an Entry's text to digits only, at most ten of them, by rewriting the text on every change
 * while the behavior is attached. Attaching subscribes the handler and detaching removes it, so
 * the two calls must stay paired.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    class VerificationCodeValidatorBehavior : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(NumberValidatorBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        /// <summary>
        /// Writing the cleaned text back raises TextChanged again, but that second pass finds
        /// nothing to strip or cut and returns the same string.
        /// </summary>
        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).Text = formatVerificationCode(((Entry)sender).Text);
        }

        /// <summary>
        /// Removes every non-digit, then keeps the first ten digits; for example "12-34 5678 901"
        /// holds eleven digits and becomes "1234567890".
        /// </summary>
        private string formatVerificationCode(string input)
        {
            Regex rgx = new Regex("[^\\d]");
            var newText = rgx.Replace(input, "");

            if (newText.Length < 10 )
            {
                return newText;
            }
            else
            {
                return newText.Substring(0, 10) ?? "";
            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
