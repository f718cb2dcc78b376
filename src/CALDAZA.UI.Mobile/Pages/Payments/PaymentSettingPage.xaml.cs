/*
 * Builds the payment settings screen entirely in code and wires every control to the page's
 * BindingContext by property name. The account list, its "add" footer and the legend sit in a
 * content grid, and a bound payment-method chooser panel overlays the list row. An announcement
 * pop-up and a busy overlay are layered above that in an AbsoluteLayout. Taps reach the view model
 * as bound commands with string parameters such as "Add", "PayPal" or "cancel". Static resources
 * are looked up first in the page dictionary and then in the application's.
 */
using System.Collections.Generic;
using System.Linq;
using CALDAZA.UI.Mobile.Converter;
using CALDAZA.UI.Mobile.Pages.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSettingPage : ContentPage
    {
        private ListView lstPaymentSetting;
        private StackLayout AnnouncementCarouselContainer;
        private ContentView popUpAnnouncementMessage;
        private StackLayout Container;
        private Grid ActivityContainer;
        private Grid Activity;
        /// <summary>
        /// Holds the page itself so that the scoped name "PaymentSetPage" resolves to this
        /// instance.
        /// </summary>
        private PaymentSettingPage PaymentSetPage;

        /// <summary>
        /// The page resource dictionary is filled before any GetStaticResource call that uses its
        /// keys, such as "Image_Right_Arrow" or "HtmlLabelConverter". Children are added to
        /// rootLayout in order: main grid, then pop-up, then busy overlay. AbsoluteLayout draws
        /// later children on top, so the overlay covers everything while IsBusy is true.
        /// </summary>
        private void InitializeComponent()
        {
            var rootLayout = new AbsoluteLayout();
            var mainGrid = new Grid();
            var contentGrid = new Grid();

            lstPaymentSetting = new ListView();
            AnnouncementCarouselContainer = new StackLayout();
            popUpAnnouncementMessage = new ContentView();
            Container = new StackLayout();
            ActivityContainer = new Grid();
            Activity = new Grid();
            PaymentSetPage = this;

            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterScopedName(nameScope, "PaymentSetPage", this);
            RegisterScopedName(nameScope, "lstPaymentSetting", lstPaymentSetting);
            RegisterScopedName(nameScope, "AnnouncementCarouselContainer", AnnouncementCarouselContainer);
            RegisterScopedName(nameScope, "popUpAnnouncementMessage", popUpAnnouncementMessage);
            RegisterScopedName(nameScope, "Container", Container);
            RegisterScopedName(nameScope, "ActivityContainer", ActivityContainer);
            RegisterScopedName(nameScope, "Activity", Activity);

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("Image_Right_Arrow", CreateImageStyle(ImageConstants.RightArrow));
            resources.Add("Image_Default", CreateImageStyle(ImageConstants.SuccessValidatorIcon));
            resources.Add("Image_ExpireSoon", CreateImageStyle(ImageConstants.CardExpireSoonIcon));
            resources.Add("Image_Expired", CreateImageStyle(ImageConstants.CardExpiredIcon));
            resources.Add("booltoDefaultImageConverter", new BooltoDefaultImageConverter());
            resources.Add("booltoExpiredImageConverter", new BooltoExpiredImageConverter());
            resources.Add("booltoExpireSoonImageConverter", new BooltoExpireSoonImageConverter());
            resources.Add("HtmlLabelConverter", new HtmlLabelConverter());

            ControlTemplate = (ControlTemplate)GetStaticResource("NavigationHeaderTemplateNoScroll");
            Style = (Style)GetStaticResource("AppTheme");
            BackgroundColor = Color.FromHex("#326295");

            // Main area: account list, legend and payment method chooser above the announcement carousel
            mainGrid.RowSpacing = 0;
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var announcementRow = new RowDefinition();
            announcementRow.SetBinding(RowDefinition.HeightProperty, "AnnouncementLayoutHeight", BindingMode.TwoWay);
            mainGrid.RowDefinitions.Add(announcementRow);

            contentGrid.RowSpacing = 0;
            AbsoluteLayout.SetLayoutFlags(contentGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentGrid, new Rectangle(0, 0, 1, 1));
            contentGrid.Margin = new Thickness(15, 10, 0, 10);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(lstPaymentSetting, 0);
            lstPaymentSetting.SetBinding(ListView.ItemsSourceProperty, "AccountDetails");
            lstPaymentSetting.SeparatorVisibility = SeparatorVisibility.None;
            lstPaymentSetting.HasUnevenRows = true;
            lstPaymentSetting.ItemSelected += listView_ItemSelected;
            lstPaymentSetting.SetBinding(ListView.SelectedItemProperty, "SelectedAccount");
            lstPaymentSetting.VerticalOptions = LayoutOptions.FillAndExpand;
            lstPaymentSetting.IsPullToRefreshEnabled = true;
            lstPaymentSetting.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            lstPaymentSetting.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            lstPaymentSetting.BackgroundColor = Color.White;

            lstPaymentSetting.ItemTemplate = new DataTemplate(LoadDataTemplate);

            // List footer: "add a new payment account" row
            var addMethodFooter = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 15, 0)
            };
            addMethodFooter.SetBinding(VisualElement.IsEnabledProperty, "IsEnableAddMethod");
            addMethodFooter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
            addMethodFooter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var addMethodRow = new Grid
            {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            addMethodRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
            addMethodRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            AddTapCommand(addMethodRow, "PaymentSettingCommand", "Add");

            var addMethodLabel = new Label
            {
                Text = "Add a New Payment Account",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)GetStaticResource("PLabelB"),
                FontSize = OnPlatformValue(18d, 16d, 16d)
            };
            addMethodRow.Children.Add(addMethodLabel);

            var addMethodArrow = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)GetStaticResource("Image_Right_Arrow"),
                HeightRequest = 20,
                WidthRequest = 20
            };
            addMethodRow.Children.Add(addMethodArrow, 1, 0);
            addMethodFooter.Children.Add(addMethodRow);

            var footerSeparator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.Gray,
                HeightRequest = 1
            };
            addMethodFooter.Children.Add(footerSeparator, 0, 1);
            lstPaymentSetting.Footer = addMethodFooter;
            contentGrid.Children.Add(lstPaymentSetting);

            // Legend of the card state icons
            var legendPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(legendPanel, 1);
            var legendInner = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(legendInner, 1);
            var legendGrid = new Grid();
            legendGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            legendGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            legendGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            AddLegendRow(legendGrid, 0, "Image_Default", " - Default Payment Method");
            AddLegendRow(legendGrid, 1, "Image_Expired", " - Card Expired");
            AddLegendRow(legendGrid, 2, "Image_ExpireSoon", " - Card Expires Soon");
            legendInner.Children.Add(legendGrid);
            legendPanel.Children.Add(legendInner);
            contentGrid.Children.Add(legendPanel);

            // Payment method chooser
            var paymentMethodPanel = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-15, -10, -15, -20)
            };
            Grid.SetRow(paymentMethodPanel, 0);
            paymentMethodPanel.SetBinding(VisualElement.IsVisibleProperty, "IsShowPaymentMethod");

            var paymentMethodGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 20, 0),
                BackgroundColor = Color.FromHex("#F0F3F5")
            };
            paymentMethodGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            paymentMethodGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            paymentMethodGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            paymentMethodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            paymentMethodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            paymentMethodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            AddDialogBorders(paymentMethodGrid);

            var paymentMethodHeader = new StackLayout
            {
                Margin = new Thickness(0),
                BackgroundColor = (Color)GetStaticResource("AppHeaderColor"),
                Padding = new Thickness(0),
                HeightRequest = 35
            };
            Grid.SetColumnSpan(paymentMethodHeader, 3);
            paymentMethodHeader.Children.Add(new Label
            {
                Text = "Payment Method",
                TextColor = Color.White,
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 20
            });
            paymentMethodGrid.Children.Add(paymentMethodHeader, 0, 0);

            var paymentMethodOptions = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Spacing = 15,
                Margin = new Thickness(0, 0, 10, 0)
            };

            var bankAccountLabel = new Label
            {
                Text = "Bank Account",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = 16
            };
            AddTapCommand(bankAccountLabel, "PaymentSettingCommand", "Bank Account");
            paymentMethodOptions.Children.Add(bankAccountLabel);

            var cardLabel = new Label
            {
                Text = "Credit/Debit Card",
                TextColor = Color.Black,
                FontSize = 16
            };
            AddTapCommand(cardLabel, "PaymentSettingCommand", "Credit/Debit Card");
            paymentMethodOptions.Children.Add(cardLabel);

            var payPalLabel = new Label
            {
                Text = "PayPal",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = 16
            };
            payPalLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEnablePaypalOption");
            AddTapCommand(payPalLabel, "PaymentSettingCommand", "PayPal");
            paymentMethodOptions.Children.Add(payPalLabel);

            var cancelLabel = new Label
            {
                Text = "CANCEL",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Red,
                FontSize = 14
            };
            AddTapCommand(cancelLabel, "PaymentSettingCommand", "cancel");
            paymentMethodOptions.Children.Add(cancelLabel);

            paymentMethodGrid.Children.Add(paymentMethodOptions, 1, 1);
            paymentMethodPanel.Children.Add(paymentMethodGrid);
            contentGrid.Children.Add(paymentMethodPanel);

            mainGrid.Children.Add(contentGrid);
            mainGrid.Children.Add(AnnouncementCarouselContainer, 0, 1);
            rootLayout.Children.Add(mainGrid);

            // Announcement message pop-up
            popUpAnnouncementMessage.BackgroundColor = Color.FromHex("#88000000");
            popUpAnnouncementMessage.Margin = new Thickness(0, 0, 0, -20);
            popUpAnnouncementMessage.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");
            AbsoluteLayout.SetLayoutBounds(popUpAnnouncementMessage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popUpAnnouncementMessage, AbsoluteLayoutFlags.All);

            var popupPanel = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-5, -5, -5, -5)
            };
            popupPanel.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");

            var popupGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20, 20, 20, 20),
                BackgroundColor = Color.White
            };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            AddDialogBorders(popupGrid);

            var popupHeader = new StackLayout
            {
                Margin = new Thickness(0),
                BackgroundColor = (Color)GetStaticResource("AppHeaderColor"),
                Padding = new Thickness(0)
            };
            Grid.SetColumnSpan(popupHeader, 3);
            popupHeader.Children.Add(new Label
            {
                Text = "Announcement Message",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontSize = 20
            });
            popupGrid.Children.Add(popupHeader, 0, 0);

            var popupBody = new StackLayout
            {
                Padding = new Thickness(5, 5, 10, 5),
                Spacing = 15,
                BackgroundColor = Color.White
            };
            var messageArea = new StackLayout();
            var messageRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = Color.White
            };
            var messageLabel = new Label();
            messageLabel.SetBinding(Label.FormattedTextProperty, "AnnouncementMessageContent",
                converter: (IValueConverter)GetStaticResource("HtmlLabelConverter"));
            messageLabel.Style = (Style)GetStaticResource("LabelMedium");
            messageLabel.VerticalTextAlignment = TextAlignment.Center;
            messageRow.Children.Add(messageLabel);
            messageArea.Children.Add(messageRow);

            var buttonRow = new StackLayout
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
                FontSize = 14
            };
            AddTapCommand(okLabel, "AnnouncementMessageContentCommand", "Cancel");
            buttonRow.Children.Add(okLabel);
            messageArea.Children.Add(buttonRow);
            popupBody.Children.Add(messageArea);
            popupGrid.Children.Add(popupBody, 1, 1);
            popupPanel.Children.Add(popupGrid);
            popUpAnnouncementMessage.Content = popupPanel;
            rootLayout.Children.Add(popUpAnnouncementMessage);

            // Busy overlay
            Container.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
            Container.Padding = new Thickness(2);
            AbsoluteLayout.SetLayoutFlags(Container, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(Container, new Rectangle(0.5, 0.5, 1, 1));
            Container.Children.Add(new BoxView
            {
                Color = Color.Transparent,
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            rootLayout.Children.Add(Container);

            ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
            ActivityContainer.Padding = new Thickness(12);
            AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            ActivityContainer.Children.Add(new Frame
            {
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 9f,
                WidthRequest = OnPlatformValue(15d, 80d, 80d),
                HeightRequest = OnPlatformValue(15d, 80d, 80d),
                BackgroundColor = OnPlatformValue(Color.FromHex("#88000000"), Color.FromHex("#88000000"), Color.Transparent)
            });
            rootLayout.Children.Add(ActivityContainer);

            Activity.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
            Activity.Padding = new Thickness(12);
            AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.TwoWay);
            activityIndicator.Style = (Style)GetStaticResource("ActivityIndicator");
            activityIndicator.HeightRequest = 60;
            activityIndicator.WidthRequest = OnPlatformValue(60d, 60d, 400d);
            Activity.Children.Add(activityIndicator);
            rootLayout.Children.Add(Activity);

            Content = rootLayout;
        }

        /// <summary>
        /// Account row: nickname, expired / expires-soon / default icons and the arrow.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Row 0 holds the content and row 1 is a 1-unit separator. The star widths
            // .60/.15/.15/.1 split the width proportionally: in a 400-wide cell with zero spacing
            // this gives 240, 60, 60 and 40.
            var row = new Grid { RowSpacing = 3, ColumnSpacing = 0, BackgroundColor = Color.White };
            row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
            row.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.60, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });

            var nickName = new Label { Style = (Style)GetStaticResource("PLabelB"), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.WordWrap, HorizontalTextAlignment = TextAlignment.Start };
            nickName.SetBinding(Label.TextProperty, "NickName");
            row.Children.Add(nickName, 0, 0);

            var cardState = new StackLayout { Margin = new Thickness(0, 10, 0, 10), HeightRequest = 25 };
            // The expired and expires-soon icons share column 1. Each gets its image from a bool
            // through its converter, and a tap sends its own parameter to CreditCardTapCommand.
            cardState.Children.Add(CreateRowIcon("IsExpired", "booltoExpiredImageConverter", "CCExpired"));
            cardState.Children.Add(CreateRowIcon("IsExpireSoon", "booltoExpireSoonImageConverter", "CCExpiresSoon"));
            row.Children.Add(cardState, 1, 0);

            var defaultState = new StackLayout { Margin = new Thickness(0, 10, 0, 10), HeightRequest = 25 };
            // A null tap parameter leaves the default-state icon without a gesture recognizer.
            defaultState.Children.Add(CreateRowIcon("IsDefault", "booltoDefaultImageConverter", null));
            row.Children.Add(defaultState, 2, 0);

            var arrow = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 15, 0) };
            arrow.Children.Add(new Image { WidthRequest = 20, HeightRequest = 20, Style = (Style)GetStaticResource("Image_Right_Arrow") });
            row.Children.Add(arrow, 3, 0);

            // The arguments are left 0, right 4, top 1, bottom 2, so the separator spans all four
            // columns in the 1-unit row.
            row.Children.Add(new BoxView { Color = Color.LightGray, HeightRequest = 1, Margin = new Thickness(0, 0, 15, 0) }, 0, 4, 1, 2);
            return new ViewCell { View = row };
        }

        /// <summary>
        /// The cell's BindingContext is the list item, so the command is bound through
        /// lstPaymentSetting's BindingContext to reach the page-level CreditCardTapCommand. The
        /// converter is resolved once, when the icon is created.
        /// </summary>
        private Image CreateRowIcon(string path, string converterKey, string tapParameter)
        {
            var icon = new Image { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 25 };
            icon.SetBinding(Image.SourceProperty, path, converter: (IValueConverter)GetStaticResource(converterKey));
            if (tapParameter != null)
            {
                var tap = new TapGestureRecognizer { CommandParameter = tapParameter };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CreditCardTapCommand", source: lstPaymentSetting));
                icon.GestureRecognizers.Add(tap);
            }
            return icon;
        }

        /// <summary>
        /// Registers the element in the page name scope and uses the same name as its StyleId,
        /// unless a StyleId is already set.
        /// </summary>
        private static void RegisterScopedName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
                element.StyleId = name;
        }

        /// <summary>
        /// Keys missing from both dictionaries throw KeyNotFoundException, so the shared keys
        /// ("AppTheme", "PLabelB", "AppHeaderColor") must exist in the application resources.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        /// <summary>
        /// Only Source is set, so these styles serve as fixed icon images for the legend and
        /// arrows.
        /// </summary>
        private static Style CreateImageStyle(ImageSource source)
        {
            var style = new Style(typeof(Image));
            style.Setters.Add(new Setter { Property = Image.SourceProperty, Value = source });
            return style;
        }

        /// <summary>
        /// The command path is resolved against the view's inherited BindingContext, and the tap
        /// passes the fixed parameter string.
        /// </summary>
        private static void AddTapCommand(View view, string commandPath, string commandParameter)
        {
            var tap = new TapGestureRecognizer { CommandParameter = commandParameter };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Every platform other than iOS and Android falls through to the third value.
        /// </summary>
        private static T OnPlatformValue<T>(T iOS, T android, T winPhone)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;
            if (Device.RuntimePlatform == Device.Android)
                return android;
            return winPhone;
        }

        /// <summary>
        /// Expects a 3×3 grid whose outer columns and last row are 1 unit wide. Column 0 and column
        /// 2 each get a border spanning all three rows, and row 2 gets one spanning all three
        /// columns.
        /// </summary>
        private void AddDialogBorders(Grid grid)
        {
            var leftBorder = new BoxView
            {
                Color = (Color)GetStaticResource("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRowSpan(leftBorder, 3);
            grid.Children.Add(leftBorder, 0, 0);

            var rightBorder = new BoxView
            {
                Color = (Color)GetStaticResource("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRowSpan(rightBorder, 3);
            grid.Children.Add(rightBorder, 2, 0);

            var bottomBorder = new BoxView
            {
                Color = (Color)GetStaticResource("AppHeaderColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumnSpan(bottomBorder, 3);
            grid.Children.Add(bottomBorder, 0, 2);
        }

        /// <summary>
        /// Puts the icon in the 25-wide column 0 and the caption in column 1 of the same row.
        /// </summary>
        private void AddLegendRow(Grid legendGrid, int row, string imageStyleKey, string text)
        {
            var icon = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)GetStaticResource(imageStyleKey),
                HeightRequest = 25,
                WidthRequest = 25
            };
            legendGrid.Children.Add(icon, 0, row);

            var label = new Label
            {
                Text = text,
                Style = (Style)GetStaticResource("PLabel"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap
            };
            legendGrid.Children.Add(label, 1, row);
        }
    }
}
