/*
 * Builds the eligibility tab's runtime pieces: it loads the page markup and binds its named
 * elements to fields, and it constructs in code the row template for the eligibility list. Each
 * row lays out a name, a colon, a status and an icon across four proportional columns, all bound
 * to the row's item. Styles and the eligibility converter come from a lookup that checks the
 * page's resources first and then the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using UsingResxLocalization;
using CALDAZA.UI.Mobile.Controls;

namespace CALDAZA.UI.Mobile.Pages.Tabs 
{
    public partial class EligibilityPage : ContentPage
    {
        /// <summary>
        /// Loads the page markup first, because the named elements only exist after loading. Each
        /// element is then found by its markup name and stored in the matching field.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this,typeof(global::CALDAZA.UI.Mobile.Pages.Tabs.EligibilityPage));
            listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this,"listview");
            AnnouncementCarouselContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this,"AnnouncementCarouselContainer");
            popUpAnnouncementMessage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView>(this,"popUpAnnouncementMessage");
            popupLoadingView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView>(this,"popupLoadingView");
            Container = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this,"Container");
            ActivityContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this,"ActivityContainer");
            Activity = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this,"Activity");
        }

        /// <summary>
        /// The factory lambda runs once for each row the list creates, so every row gets its own
        /// views, bindings and tap recognizer and shares none with other rows. Bindings such as
        /// FullName and IsEligible resolve against the row's bound item.
        /// </summary>
        private DataTemplate CreateEligibilityItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Subscribing inside the factory attaches the handler to each cell as it is built,
                // so it fires per row on appearance.
                cell.Appearing += ViewCell_Appearing;

                var grid = new Grid { ColumnSpacing = 0d };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star widths 60, 15, 20 and 5 split the row width by ratio. For example, a
                // 400-unit row gives the name, colon, status and icon columns 240, 60, 80 and 20
                // units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

                var fullNameContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0d, 0d, 0d, 0d),
                    StyleId = "lblFullname"
                };
                // Each cell gets a fresh name scope, so "lblFullname" can be registered once per
                // row without clashing with other rows or with the page's own names.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("lblFullname", fullNameContainer);
                Grid.SetRow(fullNameContainer, 0);
                Grid.SetColumn(fullNameContainer, 0);

                // The style is cast from the resource lookup. A missing key yields a null style
                // instead of an exception.
                var fullNameLabel = new MultilineLabel
                {
                    AutomationId = "CarouselName",
                    Style = (Style)FindResource("EligibilitySpecificLabelLeftXMedium"),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                fullNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
                // Limits the wrapped full name to two lines so long names stay within the first
                // row of the cell.
                fullNameLabel.SetValue(MultilineLabel.LinesProperty, 2);
                fullNameContainer.Children.Add(fullNameLabel);
                grid.Children.Add(fullNameContainer);

                var separatorLabel = new Label
                {
                    Style = (Style)FindResource("LabelLeftXMedium"),
                    Text = ":",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    YAlign = TextAlignment.Center
                };
                Grid.SetRow(separatorLabel, 0);
                Grid.SetColumn(separatorLabel, 1);
                grid.Children.Add(separatorLabel);

                var statusLabel = new Label
                {
                    AutomationId = "dependentStatusName",
                    Style = (Style)FindResource("LabelRightDependentsXMediumBold"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    YAlign = TextAlignment.Center
                };
                Grid.SetRow(statusLabel, 0);
                Grid.SetColumn(statusLabel, 2);
                statusLabel.SetBinding(Label.TextProperty, new Binding("DependentStatusName"));
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("EligibilityTextColor"));
                // Tapping the status invokes the item's TapCommand and passes the row's
                // DependentStatusName as the command parameter.
                var statusTap = new TapGestureRecognizer();
                statusTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand"));
                statusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("DependentStatusName", BindingMode.TwoWay));
                statusLabel.GestureRecognizers.Add(statusTap);
                grid.Children.Add(statusLabel);

                var eligibilityImage = new Image
                {
                    AutomationId = "reason",
                    HeightRequest = 20d,
                    WidthRequest = 20d,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(eligibilityImage, 0);
                Grid.SetColumn(eligibilityImage, 3);
                // The icon comes from passing IsEligible through the EligibilityConverter
                // resource, which is looked up again each time a row is built.
                eligibilityImage.SetBinding(Image.SourceProperty, new Binding("IsEligible", converter: (IValueConverter)FindResource("EligibilityConverter")));
                grid.Children.Add(eligibilityImage);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Searches the page's resources, then the application's, and returns the first match. It
        /// returns null when neither has the key or when either dictionary is absent, so the casts
        /// in the template see null instead of failing.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
