/*
 * Cuts an entry's text back to MaxLength characters after each change, so typed or pasted text
 * never stays longer than the limit.
 */
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// Keeps the entry's text to at most <see cref="MaxLength"/> characters.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Assigning Text raises TextChanged again; the second pass finds the text within the
            // limit and stops. With MaxLength left at 0, any text is cut to empty.
            if (entry.Text != null && entry.Text.Length > this.MaxLength)
                entry.Text = entry.Text.Substring(0, this.MaxLength);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
