/*
 * Shows one referral of a ReferralsPageModel at a time and keeps the display in step with that
 * model. When the binding context changes, the view moves its PropertyChanged subscription from
 * the old model to the new one and redraws, and after that any change of Position or
 * ReferralsDetails redraws again. ShowReferral picks the referral at Position, binds the detail
 * rows to it, and sets the counter text, the arrow visibility and the letter button text. The
 * arrows and rows are built by ClaimsCarouselView's helpers, and the letter button binds through
 * the inherited binding context to the page model.
 */
using System.ComponentModel;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The Referrals page's carousel: one referral at a time (the page model's ReferralsDetails at Position),
    /// previous and next through ArrowClickCommand, and its referral or denial letter through OnReferralLetterClickCommand.
    /// </summary>
    public class ReferralsCarouselView : ContentView
    {
        /// <summary>
        /// Holds the detail rows. Its BindingContext is set to the current referral, so the rows'
        /// bindings resolve against the referral rather than the page model.
        /// </summary>
        private readonly StackLayout _referral;
        private readonly Label _positionLabel;
        private readonly Button _previousButton;
        private readonly Button _nextButton;
        private readonly Button _letterButton;
        /// <summary>
        /// Holds the page model this view is subscribed to, so the handler can be removed from it
        /// when the binding context changes.
        /// </summary>
        private ReferralsPageModel _model;

        public ReferralsCarouselView()
        {
            this._positionLabel = new Label { TextColor = Color.Gray, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            this._previousButton = ClaimsCarouselView.CreateArrow("< Previous", "Decrement");
            this._nextButton = ClaimsCarouselView.CreateArrow("Next >", "Increment");
            this._referral = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Children =
                {
                    ClaimsCarouselView.CreateRow("Referral code", "ReferralCode", null),
                    ClaimsCarouselView.CreateRow("Patient", "PatientName", null),
                    ClaimsCarouselView.CreateRow("Referred by", "ProviderFrom", null),
                    ClaimsCarouselView.CreateRow("Referred to", "ProviderTo", null),
                    ClaimsCarouselView.CreateRow("Date referred", "DateReferred", "{0:MM/dd/yyyy}"),
                    ClaimsCarouselView.CreateRow("Status", "Status", null)
                }
            };
            this._letterButton = new Button { TextColor = Color.White, BackgroundColor = Color.FromHex("#326295") };
            this._letterButton.SetBinding(Button.CommandProperty, "OnReferralLetterClickCommand");
            // Position is passed as the command parameter, which tells the command which referral
            // in the list the letter belongs to.
            this._letterButton.SetBinding(Button.CommandParameterProperty, "Position");

            this.Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { this._previousButton, this._positionLabel, this._nextButton } },
                    this._referral,
                    this._letterButton
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Unsubscribing from the old model first stops a replaced page model from still
            // redrawing this view.
            if (this._model != null)
            {
                this._model.PropertyChanged -= this.OnModelPropertyChanged;
            }
            // Any binding context that is not a ReferralsPageModel leaves _model null, and
            // ShowReferral then hides the view.
            this._model = this.BindingContext as ReferralsPageModel;
            if (this._model != null)
            {
                this._model.PropertyChanged += this.OnModelPropertyChanged;
            }
            this.ShowReferral();
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties affect which referral is shown, so other changes are
            // ignored.
            if (e.PropertyName == "Position" || e.PropertyName == "ReferralsDetails")
            {
                this.ShowReferral();
            }
        }

        private void ShowReferral()
        {
            var referrals = this._model?.ReferralsDetails;
            // A missing model counts as position 0.
            int position = this._model?.Position ?? 0;
            // A null list or an out-of-range position gives no referral. For example, Position 3
            // with three referrals (indexes 0 to 2) hides the whole view.
            ReferralsModel referral = referrals != null && position >= 0 && position < referrals.Count ? referrals[position] : null;
            this.IsVisible = referral != null;
            this._referral.BindingContext = referral;
            // The counter is one-based, so Position 0 in a list of 4 shows "Referral 1 of 4".
            this._positionLabel.Text = referral == null ? string.Empty : string.Format("Referral {0} of {1}", position + 1, referrals.Count);
            // Arrow visibility comes from each referral's own LeftArrow and RightArrow flags, not
            // from the position.
            this._previousButton.IsVisible = referral != null && referral.LeftArrow;
            this._nextButton.IsVisible = referral != null && referral.RightArrow;
            // Only a Status of exactly "ISSUED" (case-sensitive) gives "View Referral". Any other
            // status, including null, gives "Denial Letter".
            this._letterButton.Text = referral != null && referral.Status == "ISSUED" ? "View Referral" : "Denial Letter";
        }
    }
}
