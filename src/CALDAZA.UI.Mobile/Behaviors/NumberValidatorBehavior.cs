/*
 * Removes every non-digit from an entry's text on attach and after each change.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Keeps only digits in the entry's text.
    /// </summary>
    public class NumberValidatorBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
            // Applies the same cleanup to text that was set before the behavior was attached.
            this.Check(bindable);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            this.Check((Entry)sender);
        }

        private void Check(Entry entry)
        {
            var digits = Regex.Replace(entry.Text ?? string.Empty, "[^\\d]", "");
            // Example: "4a5-6" becomes "456". Writing Text fires TextChanged again, and the second
            // pass sees only digits and makes no change. Null text stays null.
            if (entry.Text != null && entry.Text != digits)
                entry.Text = digits;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
