/*
 * Strips an entry's text to digits and caps it at six, both on attach and after each change, and
 * rewrites Text only when the cleaned value differs.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Keeps the multi-factor verification code to digits, at most <see cref="CodeLength"/>.
    /// </summary>
    public class MFAVerificationCodeValidatorBehavior : Behavior<Entry>
    {
        private const int CodeLength = 6;

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
            // Cleans text that is already in the entry when the behavior is attached, not just
            // later edits.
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
            // Example: "12 34-567" becomes "1234567", then "123456". The inequality check ends the
            // loop that the assignment's own TextChanged starts. Null text is left as null.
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
