/*
 * Builds, in code, the row cell for a list of per-notification settings on a payments page. Each
 * cell is a grid: a narrow two-digit numeric entry and a wrapping name label on the left, an
 * on/off switch on the right, and a one-unit separator line below. All values come from bindings
 * against the cell's binding context, and styles are looked up by key through FindStyle.
 */
using CALDAZA.UI.Mobile.Behaviors;
using CALDAZA.UI.Mobile.Controls;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailNotificationAlert : ContentPage
    {
        /// <summary>
        /// The cell binds to IsInputVisible, Days, NotificationName, IsEnabled and IsEditable on
        /// whatever object becomes its BindingContext; the names are plain strings, so a renamed
        /// property silently stops updating.
        /// </summary>
        private ViewCell CreateNotificationCell()
        {
            var grid = new Grid
            {
                ColumnSpacing = 0
            };
            // Row 0 is the only star row, so it takes all remaining height; the 50 weight has no
            // effect unless more star rows are added.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Column 1 is sized to the switch and column 0 gets the rest of the width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var contentLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(contentLayout, 0);

            var inputLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 40
            };
            // The whole days input is hidden or shown by IsInputVisible, while the name label
            // stays visible.
            inputLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInputVisible", BindingMode.TwoWay));

            var daysEntry = new ExtendedEntry
            {
                Style = FindStyle("TextEntryBlue"),
                HorizontalOptions = LayoutOptions.Fill,
                Keyboard = Keyboard.Numeric
            };
            daysEntry.SetBinding(Entry.TextProperty, "Days");
            daysEntry.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 2 });
            inputLayout.Children.Add(daysEntry);
            contentLayout.Children.Add(inputLayout);

            var nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var nameLabel = new Label
            {
                Style = FindStyle("PLabelB"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            nameLabel.SetBinding(Label.TextProperty, "NotificationName");
            nameLayout.Children.Add(nameLabel);
            contentLayout.Children.Add(nameLayout);
            // No row is set on contentLayout, so it stays in row 0.
            grid.Children.Add(contentLayout);

            var enabledSwitch = new Switch
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(enabledSwitch, 1);
            enabledSwitch.SetBinding(Switch.IsToggledProperty, "IsEnabled");
            enabledSwitch.Toggled += Switch_Toggled;
            // IsToggled follows IsEnabled, while the control's own IsEnabled follows IsEditable,
            // so a non-editable row still shows its state but cannot be flipped.
            enabledSwitch.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
            grid.Children.Add(enabledSwitch);

            var separator = new BoxView
            {
                Color = Color.LightGray,
                HeightRequest = 1
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            // Spanning both columns makes the line run under the entry, the label and the switch.
            Grid.SetColumnSpan(separator, 2);
            grid.Children.Add(separator);

            return new ViewCell
            {
                View = grid
            };
        }

        /// <summary>
        /// If the page's resources hold the key, that value decides the result, and a value that is
        /// not a Style gives null without checking application resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
