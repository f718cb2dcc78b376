/*
 * Builds the work-history tab in code: it registers converters and arrow styles in page Resources,
 * then assembles an AbsoluteLayout holding the filterable history list, an announcement pop-up and
 * a busy overlay, all bound by property name to the view model. Row templates load through
 * WorkHistoryItemTemplate.
 */
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Converter;
using CALDAZA.UI.Mobile.Helpers;
using System;
using System.Linq;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    public partial class WorkHistoryPage : ContentPage
    {
        private StackLayout SearchSection, AnnouncementCarouselContainer, Container;
        private ContentView popUpAnnouncementMessage;
        private Grid ActivityContainer, Activity;

        private void InitializeComponent()
        {
            // Page resources
            var workHistoryColorConverter = new HoursColorConverter();
            var negativeHoursConverter = new NegativeHoursConverter();
            var inverseBooleanConverter = new InverseBooleanConverter();
            var htmlLabelConverter = new HtmlLabelConverter();

            var upArrowStyle = new Style(typeof(Image));
            upArrowStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageConstants.UpArrow });
            var downArrowStyle = new Style(typeof(Image));
            downArrowStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageConstants.DownArrow });

            Resources = new ResourceDictionary
            {
                { "Image_Up_Arrow", upArrowStyle },
                { "Image_Down_Arrow", downArrowStyle },
                { "workHistoryColorConverter", workHistoryColorConverter },
                { "negativeHoursConverter", negativeHoursConverter },
                { "inverseBooleanConverter", inverseBooleanConverter },
                { "HtmlLabelConverter", htmlLabelConverter }
            };

            BackgroundColor = Color.FromHex("#326295");
            Title = "WORKHISTORY";
            NavigationPage.SetHasNavigationBar(this, false);
            Padding = PlatformValue(new Thickness(0, 20, 0, 0), new Thickness(0), new Thickness(0));

            // Root layout
            var rootLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.FromHex("#F0F3F5"),
                Padding = PlatformValue(new Thickness(0, 0, 0, 8), new Thickness(0), new Thickness(0))
            };

            var pageGrid = new Grid { RowSpacing = 0 };
            AbsoluteLayout.SetLayoutFlags(pageGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(pageGrid, new Rectangle(0, 0, 1, 1));
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var announcementRow = new RowDefinition();
            announcementRow.SetBinding(RowDefinition.HeightProperty, new Binding("AnnouncementLayoutHeight", BindingMode.TwoWay));
            pageGrid.RowDefinitions.Add(announcementRow);

            var headerGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(headerGrid, 0);
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            headerGrid.Children.Add(new PageHeader());

            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 1);
            AbsoluteLayout.SetLayoutFlags(contentGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentGrid, new Rectangle(0, 0, 1, 1));

            // Header shown when there is no work history
            var emptyHeaderLayout = new StackLayout { Spacing = 3 };
            emptyHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, "NoWorkHistoryInfoVisible");
            var emptyHeaderLabel = new Label
            {
                Text = "MY WORK HISTORY",
                HeightRequest = 50,
                BackgroundColor = Color.White,
                Style = (Style)FindResource("LabelMainHeader"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = PlatformValue(new Thickness(0), new Thickness(0), new Thickness(0))
            };
            emptyHeaderLayout.Children.Add(emptyHeaderLabel);
            contentGrid.Children.Add(emptyHeaderLayout);

            // Work history list
            var listLayout = new StackLayout { Spacing = 3 };
            listLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NoWorkHistoryInfoVisible", converter: inverseBooleanConverter));
            var listHeaderLabel = new Label
            {
                Text = "MY WORK HISTORY",
                HeightRequest = 50,
                BackgroundColor = Color.White,
                Style = (Style)FindResource("LabelMainHeader"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = PlatformValue(new Thickness(0), new Thickness(0), new Thickness(0))
            };
            listLayout.Children.Add(listHeaderLabel);

            var listView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                Margin = new Thickness(5, 5, 5, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "FilterWorkHistoryDetails");
            listView.ItemSelected += listView_ItemSelected;
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedWorkHistory");

            var listHeader = new StackLayout();

            var searchToggle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 10, 10, 0)
            };
            var showFilterTap = new TapGestureRecognizer { CommandParameter = "ShowFilter" };
            showFilterTap.SetBinding(TapGestureRecognizer.CommandProperty, "FilterCommand");
            searchToggle.GestureRecognizers.Add(showFilterTap);
            searchToggle.Children.Add(new Label
            {
                Text = "SEARCH",
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("FormTitleGray"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var filterDropImage = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            filterDropImage.SetBinding(Image.SourceProperty, "FilterDropImg");
            searchToggle.Children.Add(filterDropImage);
            listHeader.Children.Add(searchToggle);

            var searchSection = new StackLayout
            {
                Margin = new Thickness(10, 0, 10, 0),
                Spacing = 3
            };
            searchSection.SetBinding(VisualElement.IsVisibleProperty, "IsShowFilterOption");

            var dateRange = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var fromLayout = new StackLayout
            {
                Margin = new Thickness(2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            fromLayout.Children.Add(new Label { Text = "From", Style = (Style)FindResource("FormTitleGray") });
            var fromDatePicker = new CustomDatePickerUI { HorizontalOptions = LayoutOptions.FillAndExpand };
            fromDatePicker.SetBinding(DatePicker.DateProperty, "FromDate");
            fromDatePicker.SetBinding(DatePicker.MinimumDateProperty, "MinDate");
            fromDatePicker.MaximumDate = DateTime.Today;
            fromDatePicker.SetBinding(DatePicker.FormatProperty, "DateFormat");
            fromLayout.Children.Add(fromDatePicker);
            dateRange.Children.Add(fromLayout);

            var toLayout = new StackLayout
            {
                Margin = new Thickness(2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            toLayout.Children.Add(new Label { Text = "To", Style = (Style)FindResource("FormTitleGray") });
            var toDatePicker = new CustomDatePickerUI { HorizontalOptions = LayoutOptions.FillAndExpand };
            toDatePicker.SetBinding(DatePicker.DateProperty, "ToDate");
            toDatePicker.SetBinding(DatePicker.MinimumDateProperty, "MinDate");
            toDatePicker.MaximumDate = DateTime.Today;
            toDatePicker.SetBinding(DatePicker.FormatProperty, "DateFormat");
            toLayout.Children.Add(toDatePicker);
            dateRange.Children.Add(toLayout);
            searchSection.Children.Add(dateRange);

            var searchButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0)
            };
            var clearButton = new Button
            {
                Text = "Clear",
                Style = (Style)FindResource("SecondaryButtonBlue"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CommandParameter = "Clear"
            };
            clearButton.SetBinding(Button.CommandProperty, "FilterCommand");
            searchButtons.Children.Add(clearButton);
            var searchButton = new Button
            {
                Text = "Search",
                Style = (Style)FindResource("PrimaryButtonBlue"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CommandParameter = "Search"
            };
            searchButton.SetBinding(Button.CommandProperty, "FilterCommand");
            searchButtons.Children.Add(searchButton);
            searchSection.Children.Add(searchButtons);
            listHeader.Children.Add(searchSection);

            var noFilterDataLabel = new Label
            {
                Margin = new Thickness(10, 10, 10, 10),
                Style = (Style)FindResource("PLabel"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            noFilterDataLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleNoFilterData");
            noFilterDataLabel.SetBinding(Label.TextProperty, "NoWorkHistoryInfo");
            listHeader.Children.Add(noFilterDataLabel);

            var totalHoursSection = new StackLayout();
            totalHoursSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleNoFilterData", converter: inverseBooleanConverter));
            totalHoursSection.Children.Add(new BoxView
            {
                Color = Color.FromHex("#D3D3D3"),
                Margin = new Thickness(10, 0),
                HeightRequest = 1
            });
            var totalHoursRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            totalHoursRow.Children.Add(new Label
            {
                Text = "Total Hours:",
                Style = (Style)FindResource("WHListHeading"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var totalHoursLabel = new Label
            {
                Style = (Style)FindResource("WHHours"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            totalHoursLabel.SetBinding(Label.TextProperty, new Binding("TotalHours", converter: negativeHoursConverter));
            totalHoursLabel.SetBinding(Label.TextColorProperty, new Binding("TotalHours", converter: workHistoryColorConverter));
            totalHoursRow.Children.Add(totalHoursLabel);
            totalHoursSection.Children.Add(totalHoursRow);
            totalHoursSection.Children.Add(new BoxView
            {
                Color = Color.FromHex("#D3D3D3"),
                Margin = new Thickness(10, 0),
                HeightRequest = 1
            });
            listHeader.Children.Add(totalHoursSection);

            listView.Header = listHeader;

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new WorkHistoryItemTemplate
            {
                parentValues = new object[] { itemTemplate, listView, listLayout, contentGrid, headerGrid, pageGrid, rootLayout, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            listView.ItemTemplate = itemTemplate;
            listLayout.Children.Add(listView);

            var listFooterLabel = new Label
            {
                Text = "",
                HeightRequest = 28,
                BackgroundColor = Color.White,
                Style = (Style)FindResource("LabelMainHeader"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = PlatformValue(new Thickness(0), new Thickness(0), new Thickness(0))
            };
            listLayout.Children.Add(listFooterLabel);
            contentGrid.Children.Add(listLayout);

            // Message shown when there is no work history
            var noWorkHistoryLabel = new Label
            {
                Margin = new Thickness(10, 15, 10, 10),
                Style = (Style)FindResource("PLabel"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            noWorkHistoryLabel.SetBinding(VisualElement.IsVisibleProperty, "NoWorkHistoryInfoVisible");
            noWorkHistoryLabel.SetBinding(Label.TextProperty, "NoWorkHistoryInfo");
            contentGrid.Children.Add(noWorkHistoryLabel);

            // Footer
            var footerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, 0),
                Padding = new Thickness(0, 5),
                BackgroundColor = Color.White
            };
            var footerLabel = new Label
            {
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "WORK_HISTORY_FOOTERTEXT" }).ProvideValue(null),
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindResource("LabelHyperLink"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            footerLayout.Children.Add(footerLabel);
            contentGrid.Children.Add(footerLayout);

            headerGrid.Children.Add(contentGrid);
            pageGrid.Children.Add(headerGrid);

            var announcementCarouselContainer = new StackLayout();
            Grid.SetRow(announcementCarouselContainer, 1);
            pageGrid.Children.Add(announcementCarouselContainer);
            rootLayout.Children.Add(pageGrid);

            // Announcement message pop-up
            var announcementPopUp = new ContentView
            {
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = new Thickness(0, 0, 0, -20)
            };
            announcementPopUp.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");
            AbsoluteLayout.SetLayoutBounds(announcementPopUp, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(announcementPopUp, AbsoluteLayoutFlags.All);

            var popUpLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-5, -5, -5, -5)
            };
            popUpLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");

            var popUpGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20, 20, 20, 20),
                BackgroundColor = Color.White
            };
            popUpGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popUpGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popUpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            popUpGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            popUpGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popUpGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            var leftBorder = new BoxView
            {
                Color = (Color)FindResource("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(leftBorder, 0);
            Grid.SetColumn(leftBorder, 0);
            Grid.SetRowSpan(leftBorder, 3);
            popUpGrid.Children.Add(leftBorder);

            var rightBorder = new BoxView
            {
                Color = (Color)FindResource("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(rightBorder, 0);
            Grid.SetColumn(rightBorder, 2);
            Grid.SetRowSpan(rightBorder, 3);
            popUpGrid.Children.Add(rightBorder);

            var bottomBorder = new BoxView
            {
                Color = (Color)FindResource("AppHeaderColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bottomBorder, 2);
            Grid.SetColumn(bottomBorder, 0);
            Grid.SetColumnSpan(bottomBorder, 3);
            popUpGrid.Children.Add(bottomBorder);

            var popUpTitleLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)FindResource("AppHeaderColor"),
                Padding = new Thickness(0)
            };
            Grid.SetRow(popUpTitleLayout, 0);
            Grid.SetColumn(popUpTitleLayout, 0);
            Grid.SetColumnSpan(popUpTitleLayout, 3);
            popUpTitleLayout.Children.Add(new Label
            {
                Text = "Announcement Message",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontSize = PlatformValue(20d, 20d, 20d)
            });
            popUpGrid.Children.Add(popUpTitleLayout);

            var popUpBody = new StackLayout
            {
                Padding = new Thickness(5, 5, 10, 5),
                Spacing = 15,
                BackgroundColor = Color.White
            };
            Grid.SetRow(popUpBody, 1);
            Grid.SetColumn(popUpBody, 1);

            var popUpContent = new StackLayout();

            var messageLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = Color.White
            };
            var messageLabel = new Label
            {
                Style = (Style)FindResource("LabelMedium"),
                VerticalTextAlignment = TextAlignment.Center
            };
            messageLabel.SetBinding(Label.FormattedTextProperty, new Binding("AnnouncementMessageContent", converter: htmlLabelConverter));
            messageLayout.Children.Add(messageLabel);
            popUpContent.Children.Add(messageLayout);

            var popUpActions = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 10),
                BackgroundColor = Color.White
            };
            var okLabel = new Label
            {
                Text = "OK",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Blue,
                FontSize = PlatformValue(14d, 14d, 14d)
            };
            var okTap = new TapGestureRecognizer { CommandParameter = "Cancel" };
            okTap.SetBinding(TapGestureRecognizer.CommandProperty, "AnnouncementMessageContentCommand");
            okLabel.GestureRecognizers.Add(okTap);
            popUpActions.Children.Add(okLabel);
            popUpContent.Children.Add(popUpActions);

            popUpBody.Children.Add(popUpContent);
            popUpGrid.Children.Add(popUpBody);
            popUpLayout.Children.Add(popUpGrid);
            announcementPopUp.Content = popUpLayout;
            rootLayout.Children.Add(announcementPopUp);

            // Busy overlay
            var container = new StackLayout { Padding = new Thickness(2) };
            container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(container, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(container, new Rectangle(0.5, 0.5, 1, 1));
            container.Children.Add(new BoxView
            {
                Color = Color.Transparent,
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            rootLayout.Children.Add(container);

            var activityContainer = new Grid { Padding = new Thickness(12) };
            activityContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(activityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            activityContainer.Children.Add(new Frame
            {
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 9,
                WidthRequest = PlatformValue(15d, 80d, 80d),
                HeightRequest = PlatformValue(15d, 80d, 80d),
                BackgroundColor = PlatformValue(Color.FromHex("#88000000"), Color.FromHex("#88000000"), Color.Transparent)
            });
            rootLayout.Children.Add(activityContainer);

            var activity = new Grid { Padding = new Thickness(12) };
            activity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            var activityIndicator = new ActivityIndicator
            {
                Style = (Style)FindResource("ActivityIndicator"),
                HeightRequest = 60,
                WidthRequest = PlatformValue(60d, 60d, 400d)
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.TwoWay));
            activity.Children.Add(activityIndicator);
            rootLayout.Children.Add(activity);

            SearchSection = searchSection;
            AnnouncementCarouselContainer = announcementCarouselContainer;
            popUpAnnouncementMessage = announcementPopUp;
            Container = container;
            ActivityContainer = activityContainer;
            Activity = activity;

            Content = rootLayout;
        }

        private object FindResource(string key)
        {
            object value;
            // Page-level keys win over application-wide ones; a key found in neither makes the
            // application dictionary indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        private static T PlatformValue<T>(T iOS, T android, T winPhone)
        {
            // Any platform other than iOS or Android, such as UWP, gets the third argument.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return winPhone;
            }
        }
    }
}
