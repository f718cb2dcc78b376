/*
 * Rewrites an entry's text into the dashed social security number layout on attach and each time
 * the text changes.
 */
using System.Text.RegularExpressions;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Formats the social security number as it is typed: nine digits at most, shown as ddd-dd-dddd
    /// (the form <see cref="Validator.isValidSSN"/> checks).
    /// </summary>
    public class SSNValidatorBehavior : Behavior<Entry>
    {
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
            var ssn = this.formatSSN(entry.Text ?? string.Empty);
            // Rewriting fires TextChanged again. Formatting an already formatted value yields the
            // same string, so the second pass stops.
            if (entry.Text != null && entry.Text != ssn)
                entry.Text = ssn;
        }

        private string formatSSN(string input)
        {
            // Typed dashes are dropped along with every other non-digit and then put back by
            // position, so the result doesn't depend on where the user typed them.
            var digits = Regex.Replace(input, "[^\\d]", "");
            if (digits.Length > 9)
                digits = digits.Substring(0, 9);
            // Examples: "1234" gives "123-4", "12345" gives "123-45", and "1234567890" is cut to
            // nine digits and gives "123-45-6789".
            if (digits.Length > 5)
                return digits.Substring(0, 3) + "-" + digits.Substring(3, 2) + "-" + digits.Substring(5);
            if (digits.Length > 3)
                return digits.Substring(0, 3) + "-" + digits.Substring(3);
            return digits;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
