/*
 * Builds the notice pop-up in code. Every part binds by path to the page model that arrives as the
 * inherited BindingContext, so the view holds no state and every action runs one of the model's
 * commands.
 */
using CALDAZA.UI.Mobile.Converter;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Controls
{
    /// <summary>
    /// The pop-up notice of a page (Home, Referrals): its title and message, paging between notices,
    /// Acknowledge, "Do not show this again" and Close. Bound to the page model's dynamic notification members.
    /// </summary>
    public class DynamicNotificationView : ContentView
    {
        public DynamicNotificationView()
        {
            var titleLabel = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            titleLabel.SetBinding(Label.TextProperty, "CurrentDynamicNotification.Title");
            var heading = new StackLayout { BackgroundColor = Color.FromHex("#326295"), Padding = new Thickness(8), Children = { titleLabel } };

            var messageLabel = new Label { TextColor = Color.Black };
            // The message is bound to FormattedText through HtmlLabelConverter rather than to
            // Text, so it passes through that converter before it is shown.
            messageLabel.SetBinding(Label.FormattedTextProperty, new Binding("CurrentDynamicNotification.Message", converter: new HtmlLabelConverter()));

            var positionLabel = new Label { TextColor = Color.Gray, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
            positionLabel.SetBinding(Label.TextProperty, "DynamicNotificationPositionText");
            var paging = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CreateButton("Previous", "DynamicNotificationPagingCommand", "Previous"), positionLabel, CreateButton("Next", "DynamicNotificationPagingCommand", "Next") }
            };
            // Previous, the position text and Next show only while IsDynamicNotificationPaging is
            // true. Both buttons use one command and differ by their parameter.
            paging.SetBinding(IsVisibleProperty, "IsDynamicNotificationPaging");

            // Each action button has its own command and a fixed parameter: "Disable",
            // "Acknowledge" or "Cancel".
            var actions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Children =
                {
                    CreateButton("Do not show again", "DynamicNotifiationDisableCommand", "Disable"),
                    CreateButton("Acknowledge", "DynamicNotifiationAcknowlegementCommand", "Acknowledge"),
                    CreateButton("Close", "DynamicNotificationConfirmCommand", "Cancel")
                }
            };

            // The heading spans the full width, while the message, paging and actions sit in an
            // inner stack with side padding.
            this.Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                Children = { heading, new StackLayout { Padding = new Thickness(10, 0), Spacing = 10, Children = { messageLabel, paging, actions } } }
            };
        }

        /// <summary>
        /// The command is bound by path rather than assigned, so it resolves against whatever model
        /// becomes the BindingContext, including after the context changes.
        /// </summary>
        private static Button CreateButton(string text, string command, string parameter)
        {
            var button = new Button { Text = text, CommandParameter = parameter, TextColor = Color.FromHex("#326295"), BackgroundColor = Color.Transparent };
            button.SetBinding(Button.CommandProperty, command);
            return button;
        }
    }
}
