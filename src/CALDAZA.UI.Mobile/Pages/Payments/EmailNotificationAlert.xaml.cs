/*
 * Builds the row template for a list of email notification preferences: each row has a category
 * heading over a thin separator, then a grid that pairs a wrapping description with a toggle
 * switch, closed by a full-width divider. Styles are looked up on the page first and then on the
 * application, and every switch's Toggled event goes to a handler on this page.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Helpers;
using CALDAZA.UN.Contracts;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
	public partial class EmailNotificationAlert : ContentPage
	{
		private static readonly Color HeadingColor = Color.FromHex("#336195");

		private DataTemplate CreatePreferenceItemTemplate()
		{
			// The lambda builds a new control tree each time the template is instantiated, so each
			// row gets its own controls and its own Toggled subscription.
			return new DataTemplate(() =>
			{
				var cell = new ViewCell();

				var itemLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Orientation = StackOrientation.Vertical,
					Spacing = 2d
				};

				var categoryLabel = new Label
				{
					TextColor = HeadingColor,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Start
				};
				// Binding paths are strings resolved against each item's binding context at
				// runtime, so a misspelled property shows nothing instead of failing to compile.
				categoryLabel.SetBinding(Label.TextProperty, "EmailPreferenceTypeCategory");
				categoryLabel.Style = FindStyle("EmailPreferencesHeading");
				categoryLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				categoryLabel.Margin = new Thickness(0d, 5d, 0d, 0d);
				itemLayout.Children.Add(categoryLabel);

				var headingSeparator = new BoxView
				{
					Margin = new Thickness(0d, 5d, 0d, 0d),
					Color = Color.LightGray,
					HeightRequest = 1d
				};
				itemLayout.Children.Add(headingSeparator);

				var preferenceGrid = new Grid { ColumnSpacing = 0d };
				// Row 0 is the only star row, so it takes all remaining height; row 1 is fixed at
				// one unit to hold the divider.
				preferenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
				preferenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				preferenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				preferenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var descriptionRow = new StackLayout
				{
					Spacing = 0d,
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumn(descriptionRow, 0);
				// The description and the switch both bind IsEnabled, so a disabled item dims both
				// halves of the row.
				descriptionRow.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");

				var descriptionLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				var descriptionLabel = new Label();
				descriptionLabel.SetBinding(Label.TextProperty, "Description");
				descriptionLabel.Style = FindStyle("PLabelB");
				descriptionLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				descriptionLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				descriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
				descriptionLayout.Children.Add(descriptionLabel);
				descriptionRow.Children.Add(descriptionLayout);
				preferenceGrid.Children.Add(descriptionRow);

				var preferenceSwitch = new Switch();
				Grid.SetColumn(preferenceSwitch, 1);
				preferenceSwitch.SetBinding(Switch.IsToggledProperty, "IsToggled");
				preferenceSwitch.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
				preferenceSwitch.VerticalOptions = LayoutOptions.CenterAndExpand;
				preferenceSwitch.HorizontalOptions = LayoutOptions.EndAndExpand;
				// Toggled is raised whenever IsToggled changes, including when the binding applies
				// the item's value, so the handler can run before any user tap.
				preferenceSwitch.Toggled += PreferenceSwitch_Toggled;
				preferenceGrid.Children.Add(preferenceSwitch);

				var rowSeparator = new BoxView
				{
					Color = Color.LightGray,
					HeightRequest = 1d
				};
				Grid.SetRow(rowSeparator, 1);
				Grid.SetColumn(rowSeparator, 0);
				// Spanning both columns makes the divider run under the switch as well as the
				// description.
				Grid.SetColumnSpan(rowSeparator, 2);
				preferenceGrid.Children.Add(rowSeparator);

				itemLayout.Children.Add(preferenceGrid);

				cell.View = itemLayout;
				return cell;
			});
		}

		private Style FindStyle(string key)
		{
			// Page resources are checked before application resources, so a page-level style with
			// the same key takes precedence.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (Style)value;
			}

			// If neither dictionary has the key, the indexer throws, and a non-Style value under
			// the key fails the cast.
			return (Style)Application.Current.Resources[key];
		}
	}
}
