/*
 * Builds the row view for a work-history list as a ViewCell with a three-row grid. The first row
 * holds a from-date, a fixed " TO " label, a to-date, an hours figure and an up/down arrow pair.
 * The second holds an employer and union detail panel, and the third a one-unit grey rule. Every
 * shown value comes from bindings against the cell's binding context (FromDateFormat,
 * ToDateFormat, Hours, IsExpand, EmployerName, UnionName), so the cell keeps no data of its own.
 * Styles and converters come by key from FindResource, which searches the elements in parentValues
 * before application resources and throws on a missing key, so parentValues should be filled
 * before LoadDataTemplate is called.
 */
using CALDAZA.UI.Mobile.Pages.Tabs;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    public partial class WorkHistoryPage : ContentPage
    {
        private sealed partial class WorkHistoryItemTemplate
        {
            /// <summary>
            /// Elements searched for resource keys, in array order; when null, lookups go straight
            /// to application resources, and entries that are not VisualElements are skipped.
            /// </summary>
            internal object[] parentValues;
            internal WorkHistoryPage root;

            /// <summary>
            /// Creates a fresh ViewCell and control tree on every call, so no views are shared
            /// between rows; any resource key that cannot be found throws KeyNotFoundException and
            /// aborts building the whole cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var cellGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 4,
                    Padding = new Thickness(10, 6, 10, 6),
                    BackgroundColor = Color.White
                };
                // The first two rows size to their content (header, then details); the third is
                // fixed at one unit to hold the separator line.
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // The star weights .3, .1, .3, .2 and .1 add up to 1.0. After the 10-unit left and
                // right padding, each date therefore gets 30% of the remaining width, the " TO "
                // label 10%, hours 20% and the arrow 10%.
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });

                var fromDateLabel = new Label();
                Grid.SetRow(fromDateLabel, 0);
                Grid.SetColumn(fromDateLabel, 0);
                // The path is resolved against whatever item the list assigns as this cell's
                // BindingContext; a missing property leaves the label empty rather than failing.
                fromDateLabel.SetBinding(Label.TextProperty, new Binding("FromDateFormat"));
                fromDateLabel.Style = (Style)FindResource("WHListHeading");
                fromDateLabel.VerticalOptions = LayoutOptions.Center;
                fromDateLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // Word wrap lets a long formatted date grow the Auto-height header row instead of
                // being clipped in its 30% column.
                fromDateLabel.LineBreakMode = LineBreakMode.WordWrap;
                cellGrid.Children.Add(fromDateLabel);

                var toSeparatorLabel = new Label();
                Grid.SetRow(toSeparatorLabel, 0);
                Grid.SetColumn(toSeparatorLabel, 1);
                toSeparatorLabel.Text = " TO ";
                toSeparatorLabel.Style = (Style)FindResource("WHListHeading");
                toSeparatorLabel.VerticalOptions = LayoutOptions.Center;
                toSeparatorLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                cellGrid.Children.Add(toSeparatorLabel);

                var toDateLabel = new Label();
                Grid.SetRow(toDateLabel, 0);
                Grid.SetColumn(toDateLabel, 2);
                toDateLabel.SetBinding(Label.TextProperty, new Binding("ToDateFormat"));
                toDateLabel.Style = (Style)FindResource("WHListHeading");
                toDateLabel.VerticalOptions = LayoutOptions.Center;
                toDateLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                toDateLabel.LineBreakMode = LineBreakMode.WordWrap;
                cellGrid.Children.Add(toDateLabel);

                var hoursLayout = new StackLayout();
                Grid.SetRow(hoursLayout, 0);
                Grid.SetColumn(hoursLayout, 3);
                hoursLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;

                var hoursLabel = new Label();
                // Both bindings read the same Hours property through two different converters, one
                // giving the text and the other the colour, so any change to Hours updates both
                // together.
                hoursLabel.SetBinding(Label.TextProperty, new Binding("Hours", converter: (IValueConverter)FindResource("negativeHoursConverter")));
                hoursLabel.SetBinding(Label.TextColorProperty, new Binding("Hours", converter: (IValueConverter)FindResource("workHistoryColorConverter")));
                hoursLabel.Style = (Style)FindResource("WHHours");
                hoursLayout.Children.Add(hoursLabel);
                cellGrid.Children.Add(hoursLayout);

                var arrowLayout = new StackLayout();
                Grid.SetRow(arrowLayout, 0);
                Grid.SetColumn(arrowLayout, 4);
                // The arrow pair is pinned to the bottom of the header row, while the date labels
                // are vertically centred.
                arrowLayout.VerticalOptions = LayoutOptions.End;
                arrowLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;

                var upArrowImage = new Image();
                upArrowImage.WidthRequest = 20;
                // The up arrow is shown while IsExpand is true.
                upArrowImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpand"));
                upArrowImage.HeightRequest = 20;
                upArrowImage.Style = (Style)FindResource("Image_Up_Arrow");
                upArrowImage.Margin = new Thickness(0, 0, 0, 0);
                arrowLayout.Children.Add(upArrowImage);

                var downArrowImage = new Image();
                downArrowImage.WidthRequest = 20;
                // The down arrow binds the same IsExpand value, but through the converter found
                // under "inverseBooleanConverter".
                downArrowImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpand", converter: (IValueConverter)FindResource("inverseBooleanConverter")));
                downArrowImage.HeightRequest = 20;
                downArrowImage.Style = (Style)FindResource("Image_Down_Arrow");
                downArrowImage.Margin = new Thickness(0, 0, 0, 0);
                arrowLayout.Children.Add(downArrowImage);
                cellGrid.Children.Add(arrowLayout);

                var detailLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(10, 0, 10, 0),
                    Spacing = 3,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The detail panel lives in the second header-grid row and spans all five columns,
                // so it is not squeezed into the first date column.
                Grid.SetRow(detailLayout, 1);
                Grid.SetColumn(detailLayout, 0);
                Grid.SetColumnSpan(detailLayout, 5);
                // Its visibility follows IsExpand. Because its row is Auto-sized, a collapsed item
                // shows only the header row and the separator.
                detailLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpand"));

                var detailGrid = new Grid();
                // Rows 0, 3 and 6 are 5-unit spacers framing two caption/value pairs: the employer
                // at rows 1–2 and the union at rows 4–5. A single Auto column keeps all four
                // labels stacked.
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var employerCaptionLabel = new Label();
                Grid.SetRow(employerCaptionLabel, 1);
                Grid.SetColumn(employerCaptionLabel, 0);
                employerCaptionLabel.Text = "Employer Name: ";
                employerCaptionLabel.Style = (Style)FindResource("WHListDetail");
                employerCaptionLabel.HorizontalTextAlignment = TextAlignment.Center;
                employerCaptionLabel.VerticalTextAlignment = TextAlignment.Center;
                detailGrid.Children.Add(employerCaptionLabel);

                var employerNameLabel = new Label();
                Grid.SetRow(employerNameLabel, 2);
                Grid.SetColumn(employerNameLabel, 0);
                employerNameLabel.SetBinding(Label.TextProperty, new Binding("EmployerName"));
                employerNameLabel.Style = (Style)FindResource("LabelLeftXSmall");
                employerNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                employerNameLabel.VerticalTextAlignment = TextAlignment.Center;
                employerNameLabel.LineBreakMode = LineBreakMode.WordWrap;
                detailGrid.Children.Add(employerNameLabel);

                var unionCaptionLabel = new Label();
                Grid.SetRow(unionCaptionLabel, 4);
                Grid.SetColumn(unionCaptionLabel, 0);
                unionCaptionLabel.Text = "Union Name: ";
                unionCaptionLabel.Style = (Style)FindResource("WHListDetail");
                unionCaptionLabel.HorizontalTextAlignment = TextAlignment.Center;
                unionCaptionLabel.VerticalTextAlignment = TextAlignment.Center;
                detailGrid.Children.Add(unionCaptionLabel);

                var unionNameLabel = new Label();
                Grid.SetRow(unionNameLabel, 5);
                Grid.SetColumn(unionNameLabel, 0);
                unionNameLabel.SetBinding(Label.TextProperty, new Binding("UnionName"));
                unionNameLabel.Style = (Style)FindResource("LabelLeftXSmall");
                unionNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                unionNameLabel.VerticalTextAlignment = TextAlignment.Center;
                unionNameLabel.LineBreakMode = LineBreakMode.WordWrap;
                detailGrid.Children.Add(unionNameLabel);

                // The detail grid is added to the panel before the panel goes into the cell grid,
                // so hiding the panel hides every detail label at once.
                detailLayout.Children.Add(detailGrid);
                cellGrid.Children.Add(detailLayout);

                // The BoxView asks for a height of 1 to match the fixed one-unit third row it is
                // placed in.
                var separator = new BoxView
                {
                    Color = Color.FromHex("#D3D3D3"),
                    HeightRequest = 1
                };
                Grid.SetRow(separator, 2);
                Grid.SetColumn(separator, 0);
                // Spanning all five columns draws the rule across the full cell width under each
                // item.
                Grid.SetColumnSpan(separator, 5);
                cellGrid.Children.Add(separator);

                // The ViewCell takes the whole grid as its single view; the list uses the returned
                // cell as one row.
                cell.View = cellGrid;
                return cell;
            }

            /// <summary>
            /// Resolves a style or converter by key, returning the first match. It tries each
            /// element in parentValues in order, then the current Application's resources. It never
            /// returns null for a missing key, so the casts in LoadDataTemplate only fail when a
            /// found resource has the wrong type.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The pattern match skips entries that are not VisualElements, as well as
                        // elements without a resource dictionary. An earlier entry therefore
                        // overrides a later one holding the same key.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // The application-level dictionary is the final fallback and is only consulted
                // when no listed element defines the key.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                // The exception message includes the key, which identifies which style or
                // converter name failed to resolve.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
