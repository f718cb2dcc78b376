/*
 * Shows one claim from the page model's list at a time and redraws whenever the model reports a
 * new position or a new list. When its BindingContext changes, the view detaches from the previous
 * model and subscribes to the new model's PropertyChanged. The claim fields bind to the claim
 * itself through a separate binding context, while the arrows and the EOB button bind to the page
 * model inherited from the view.
 */
using System.ComponentModel;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The Claims page's carousel: one claim at a time (the page model's ClaimsDetails at Position),
    /// previous and next through ArrowClickCommand, and the claim's EOB through OnEobClickCommand.
    /// </summary>
    public class ClaimsCarouselView : ContentView
    {
        /// <summary>
        /// Its BindingContext is set to the shown claim, so the row paths name claim properties.
        /// </summary>
        private readonly StackLayout _claim;
        private readonly Label _positionLabel;
        private readonly Button _previousButton;
        private readonly Button _nextButton;
        /// <summary>
        /// Holds the model currently listened to, so its handler can be removed when the
        /// BindingContext changes.
        /// </summary>
        private ClaimsPageModel _model;

        public ClaimsCarouselView()
        {
            this._positionLabel = new Label { TextColor = Color.Gray, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            this._previousButton = CreateArrow("< Previous", "Decrement");
            this._nextButton = CreateArrow("Next >", "Increment");
            this._claim = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Children =
                {
                    CreateRow("Claim number", "ClaimId", null),
                    CreateRow("Patient", "PatientName", null),
                    CreateRow("Provider", "ProviderName", null),
                    CreateRow("Date of service", "FormattedServiceDate", "{0:MM/dd/yyyy}"),
                    CreateRow("Status", "ClaimStatus", null),
                    CreateRow("Billed", "BilledAmount", null),
                    CreateRow("Paid by the plan", "PaidAmount", null)
                }
            };
            var eobButton = new Button { Text = "View EOB", TextColor = Color.White, BackgroundColor = Color.FromHex("#326295") };
            eobButton.SetBinding(Button.CommandProperty, "OnEobClickCommand");
            // The EOB command receives the page model's Position, which is the index of the shown
            // claim.
            eobButton.SetBinding(Button.CommandParameterProperty, "Position");
            eobButton.SetBinding(IsVisibleProperty, "IsShowEOBSection");

            this.Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { this._previousButton, this._positionLabel, this._nextButton } },
                    this._claim,
                    eobButton
                }
            };
        }

        /// <summary>
        /// Builds a caption on the left and a right-aligned value bound by path, with an optional
        /// format such as "{0:MM/dd/yyyy}".
        /// </summary>
        internal static View CreateRow(string caption, string path, string format)
        {
            var value = new Label { TextColor = Color.Black, HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End };
            value.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = caption, TextColor = Color.Gray }, value }
            };
        }

        /// <summary>
        /// Both arrows run ArrowClickCommand and are told apart only by their parameter.
        /// </summary>
        internal static Button CreateArrow(string text, string step)
        {
            var arrow = new Button { Text = text, CommandParameter = step, TextColor = Color.FromHex("#326295"), BackgroundColor = Color.Transparent };
            arrow.SetBinding(Button.CommandProperty, "ArrowClickCommand");
            return arrow;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (this._model != null)
            {
                this._model.PropertyChanged -= this.OnModelPropertyChanged;
            }
            this._model = this.BindingContext as ClaimsPageModel;
            if (this._model != null)
            {
                this._model.PropertyChanged += this.OnModelPropertyChanged;
            }
            // Draws at once so the view matches the new context without waiting for a property
            // change. A context that isn't a ClaimsPageModel hides the view.
            this.ShowClaim();
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names trigger a redraw; every other change is left to the
            // ordinary bindings.
            if (e.PropertyName == "Position" || e.PropertyName == "ClaimsDetails")
            {
                this.ShowClaim();
            }
        }

        private void ShowClaim()
        {
            var claims = this._model?.ClaimsDetails;
            int position = this._model?.Position ?? 0;
            // The claim is null when there is no list or when Position is outside 0 to Count − 1.
            // In that case the whole view is hidden.
            ClaimsModel claim = claims != null && position >= 0 && position < claims.Count ? claims[position] : null;
            this.IsVisible = claim != null;
            this._claim.BindingContext = claim;
            // Position is zero-based: with Position 2 and five claims, the label reads "Claim 3 of
            // 5".
            this._positionLabel.Text = claim == null ? string.Empty : string.Format("Claim {0} of {1}", position + 1, claims.Count);
            // Each claim's own LeftArrow and RightArrow flags decide which arrows show.
            this._previousButton.IsVisible = claim != null && claim.LeftArrow;
            this._nextButton.IsVisible = claim != null && claim.RightArrow;
        }
    }
}
