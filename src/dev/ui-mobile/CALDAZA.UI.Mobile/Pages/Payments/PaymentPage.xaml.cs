/*
 * Builds the payment setup screen in code. An absolute layout holds a two-row grid with a
 * scrolling payment form and a bound-height announcement row, and above it an announcement popup
 * and busy overlays. Almost every shown value, visibility flag and tap command is a binding
 * resolved against the page's BindingContext. Row helpers put captions in column 0, values in
 * column 1 and arrows in column 2 of the grid AddColumns builds.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using CALDAZA.UI.Mobile.Converter;
using UsingResxLocalization;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        int FlexSpace = 0;
        int DefaultPaymentMethod = 0;

        StackLayout AnnouncementCarouselContainer;
        ContentView popUpAnnouncementMessage;
        StackLayout Container;
        Grid ActivityContainer;
        Grid Activity;

        /// <summary>
        /// Resources is assigned first so that FindResource can resolve the local converter and
        /// style keys. Later children of rootLayout draw on top, so the popup and then the three
        /// IsBusy layers cover the form.
        /// </summary>
        private void InitializeComponent()
        {
            var inverseBooleanConverter = new InverseBooleanConverter();
            var amounttoStringConverter = new AmounttoStringConverter();
            var htmlLabelConverter = new HtmlLabelConverter();

            var pickerStyle = new Style(typeof(Picker));
            pickerStyle.Setters.Add(new Setter { Property = Picker.TextColorProperty, Value = Color.FromHex("#326295") });

            var rightArrowStyle = new Style(typeof(Image));
            rightArrowStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageConstants.RightArrow });

            Resources = new ResourceDictionary
            {
                { "EntryBgColor", new OnPlatform<Color> { iOS = Color.White, Android = Color.White, WinPhone = Color.FromHex("#E1E1E1") } },
                { "LocalPickerBlue", pickerStyle },
                { "Image_Right_Arrow", rightArrowStyle },
                { "inverseBooleanConverter", inverseBooleanConverter },
                { "amounttoStringConverter", amounttoStringConverter },
                { "HtmlLabelConverter", htmlLabelConverter }
            };

            ControlTemplate = (ControlTemplate)FindResource("NavigationHeaderTemplateNoScroll");
            Style = (Style)FindResource("AppTheme");
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.FromHex("#326295");

            var rootLayout = new AbsoluteLayout { IsClippedToBounds = true };

            // Main page grid
            var pageGrid = new Grid { RowSpacing = 0 };
            AbsoluteLayout.SetLayoutFlags(pageGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(pageGrid, new Rectangle(0, 0, 1, 1));
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var announcementRow = new RowDefinition();
            announcementRow.SetBinding(RowDefinition.HeightProperty, new Binding("AnnouncementLayoutHeight", BindingMode.OneWay));
            pageGrid.RowDefinitions.Add(announcementRow);

            var scrollView = new ScrollView { Margin = new Thickness(10, 0, 0, 0), IsClippedToBounds = true };
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));

            var contentGrid = new Grid();

            var paymentLayout = new StackLayout { Margin = new Thickness(0, 15, 10, 10) };
            paymentLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PaymentStatusInfoVisible", converter: inverseBooleanConverter));

            // Header
            var headerLayout = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 0, 10) };
            headerLayout.Children.Add(new Label
            {
                Text = "Setup Payment",
                Style = (Style)FindResource("PLabelB"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            headerLayout.Children.Add(new Image { Source = ImageConstants.PaymentStep01 });
            paymentLayout.Children.Add(headerLayout);

            var headerSeparator = new BoxView { Color = Color.Gray, HeightRequest = 1 };
            Grid.SetRow(headerSeparator, 2);
            Grid.SetColumn(headerSeparator, 0);
            Grid.SetColumnSpan(headerSeparator, 3);
            paymentLayout.Children.Add(headerSeparator);

            // Statement date
            var statementDateGrid = new Grid { ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 10, 0, 10) };
            AddColumns(statementDateGrid);
            statementDateGrid.Children.Add(CreateCaptionLabel("Statement Date"));
            var statementDateLabel = CreateValueLabel("PLabelB");
            statementDateLabel.SetBinding(Label.TextProperty, "PaymentDue.FormattedStatementDate");
            Grid.SetColumn(statementDateLabel, 1);
            statementDateGrid.Children.Add(statementDateLabel);
            paymentLayout.Children.Add(statementDateGrid);
            paymentLayout.Children.Add(CreateSeparator());

            // Payment due date
            var dueDateGrid = new Grid { ColumnSpacing = 0, Margin = new Thickness(0, 10, 0, 10) };
            AddColumns(dueDateGrid);
            dueDateGrid.Children.Add(CreateCaptionLabel("Payment Due Date"));
            var dueDateLabel = CreateValueLabel("PLabelB");
            dueDateLabel.SetBinding(Label.TextProperty, "PaymentDue.FormattedPaymentDueDate");
            Grid.SetColumn(dueDateLabel, 1);
            dueDateGrid.Children.Add(dueDateLabel);
            paymentLayout.Children.Add(dueDateGrid);
            paymentLayout.Children.Add(CreateSeparator());

            // Payment date
            var paymentDateContainer = new Grid { ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 10, 0, 10) };
            var paymentDateGrid = new Grid
            {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = new OnPlatform<Color> { iOS = Color.White, Android = Color.White }
            };
            AddColumns(paymentDateGrid);
            var scheduleTap = new TapGestureRecognizer();
            scheduleTap.SetBinding(TapGestureRecognizer.CommandProperty, "SchedulePaymentCommand");
            paymentDateGrid.GestureRecognizers.Add(scheduleTap);
            paymentDateGrid.Children.Add(CreateCaptionLabel("Payment Date"));
            var scheduledDateLayout = CreateValueLayout();
            var scheduledDateLabel = CreateValueLabel("PLabelBBlue");
            scheduledDateLabel.SetBinding(Label.TextProperty, "FormattedScheduledDate");
            scheduledDateLayout.Children.Add(scheduledDateLabel);
            paymentDateGrid.Children.Add(scheduledDateLayout);
            paymentDateGrid.Children.Add(CreateArrowLayout(rightArrowStyle));
            paymentDateContainer.Children.Add(paymentDateGrid);
            paymentLayout.Children.Add(paymentDateContainer);
            paymentLayout.Children.Add(CreateSeparator());

            // Payment method
            var paymentMethodGrid = new Grid { ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 10, 0, 10) };
            AddColumns(paymentMethodGrid);
            var paymentMethodTap = new TapGestureRecognizer();
            paymentMethodTap.SetBinding(TapGestureRecognizer.CommandProperty, "OneTimePaymentCommand");
            paymentMethodTap.CommandParameter = "PaymentMethod";
            paymentMethodGrid.GestureRecognizers.Add(paymentMethodTap);
            paymentMethodGrid.Children.Add(CreateCaptionLabel("Payment Method"));
            var accountLayout = CreateValueLayout();
            var accountLabel = CreateValueLabel("PLabelBBlue");
            accountLabel.SetBinding(Label.TextProperty, "SelectedAccount.NickName");
            accountLayout.Children.Add(accountLabel);
            paymentMethodGrid.Children.Add(accountLayout);
            paymentMethodGrid.Children.Add(CreateArrowLayout(rightArrowStyle));
            paymentLayout.Children.Add(paymentMethodGrid);
            paymentLayout.Children.Add(CreateSeparator());

            // Payment amount
            var paymentAmountGrid = new Grid { ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 10, 0, 10) };
            AddColumns(paymentAmountGrid);
            var paymentAmountTap = new TapGestureRecognizer();
            paymentAmountTap.SetBinding(TapGestureRecognizer.CommandProperty, "OneTimePaymentCommand");
            paymentAmountTap.CommandParameter = "PaymentAmount";
            paymentAmountGrid.GestureRecognizers.Add(paymentAmountTap);
            var paymentAmountCaption = CreateCaptionLabel("Payment Amount");
            paymentAmountCaption.HorizontalOptions = LayoutOptions.FillAndExpand;
            paymentAmountCaption.HorizontalTextAlignment = TextAlignment.Start;
            paymentAmountGrid.Children.Add(paymentAmountCaption);
            var amountLayout = CreateValueLayout();
            var amountLabel = CreateValueLabel("PLabelBBlue");
            amountLabel.SetBinding(Label.TextProperty, new Binding("SelectedPaymentAmount", converter: amounttoStringConverter));
            amountLayout.Children.Add(amountLabel);
            paymentAmountGrid.Children.Add(amountLayout);
            var amountArrow = new Image { Style = rightArrowStyle, HeightRequest = 20, WidthRequest = 20 };
            Grid.SetColumn(amountArrow, 2);
            paymentAmountGrid.Children.Add(amountArrow);
            paymentLayout.Children.Add(paymentAmountGrid);
            paymentLayout.Children.Add(CreateSeparator());

            // Footer text
            var footerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 0, 10, 5)
            };
            footerLayout.Children.Add(new Label
            {
                Text = (string)new TranslateExtension { Text = "PAYMENT_PAGE_FOOTER_TEXT" }.ProvideValue(null),
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindResource("PLabelBBlue"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            });
            paymentLayout.Children.Add(footerLayout);

            // Duplicate invoice notice
            var duplicateInvoiceLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 0, 10, 5)
            };
            duplicateInvoiceLayout.SetBinding(VisualElement.IsVisibleProperty, "PaymentDue.IsDuplicatePaymentDueDate");
            duplicateInvoiceLayout.Children.Add(new Label
            {
                Text = "Please note: You currently have two invoices due on the same date; you have two invoices because you recently added dependents which resulted in additional premiums being due after you were initially billed.  To avoid any interruption to coverage for both you and/or dependents, please be sure to pay each invoice. Both balances are currently due.",
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindResource("PLabel"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });
            duplicateInvoiceLayout.Children.Add(new Label
            {
                Text = "Once you have completed payment on the first invoice, please return to this page to submit payment for your second invoice. Failure to do so may result in a termination of benefits for you and/or your dependents.",
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindResource("PLabelBBlue"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });
            paymentLayout.Children.Add(duplicateInvoiceLayout);

            // Buttons
            var buttonContainer = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };
            var buttonGrid = new Grid();
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });

            var cancelButton = new Button { Text = "Cancel" };
            Grid.SetColumn(cancelButton, 0);
            cancelButton.Style = (Style)FindResource("SecondaryButtonBlue");
            cancelButton.SetBinding(Button.CommandProperty, "OneTimePaymentCommand");
            cancelButton.CommandParameter = "Cancel";
            buttonGrid.Children.Add(cancelButton);

            var makePaymentButton = new Button { Text = "Make Payment" };
            Grid.SetColumn(makePaymentButton, 1);
            makePaymentButton.IsEnabled = false;
            makePaymentButton.Style = (Style)FindResource("PrimaryButtonBlue");
            makePaymentButton.SetBinding(Button.CommandProperty, "OneTimePaymentCommand");
            makePaymentButton.CommandParameter = "Make Payment";
            buttonGrid.Children.Add(makePaymentButton);

            buttonContainer.Children.Add(buttonGrid);
            paymentLayout.Children.Add(buttonContainer);
            contentGrid.Children.Add(paymentLayout);

            // Payment status info
            var paymentStatusLabel = new Label { Margin = new Thickness(10, 15, 10, 10) };
            paymentStatusLabel.SetBinding(VisualElement.IsVisibleProperty, "PaymentStatusInfoVisible");
            paymentStatusLabel.Style = (Style)FindResource("PLabel");
            paymentStatusLabel.SetBinding(Label.TextProperty, "PaymentStatusInfo");
            paymentStatusLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            paymentStatusLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            paymentStatusLabel.HorizontalTextAlignment = TextAlignment.Center;
            contentGrid.Children.Add(paymentStatusLabel);

            scrollView.Content = contentGrid;
            pageGrid.Children.Add(scrollView);

            AnnouncementCarouselContainer = new StackLayout();
            Grid.SetRow(AnnouncementCarouselContainer, 1);
            pageGrid.Children.Add(AnnouncementCarouselContainer);

            rootLayout.Children.Add(pageGrid);

            // Announcement popup
            popUpAnnouncementMessage = new ContentView
            {
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = new Thickness(0, 0, 0, -20)
            };
            popUpAnnouncementMessage.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");
            AbsoluteLayout.SetLayoutBounds(popUpAnnouncementMessage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popUpAnnouncementMessage, AbsoluteLayoutFlags.All);

            var popUpLayout = new StackLayout { BackgroundColor = Color.Transparent };
            popUpLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");
            popUpLayout.Margin = new Thickness(-5, -5, -5, -5);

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

            var leftBorder = new BoxView { Color = (Color)FindResource("AppHeaderColor"), VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(leftBorder, 0);
            Grid.SetColumn(leftBorder, 0);
            Grid.SetRowSpan(leftBorder, 3);
            popUpGrid.Children.Add(leftBorder);

            var rightBorder = new BoxView { Color = (Color)FindResource("AppHeaderColor"), VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(rightBorder, 0);
            Grid.SetColumn(rightBorder, 2);
            Grid.SetRowSpan(rightBorder, 3);
            popUpGrid.Children.Add(rightBorder);

            var bottomBorder = new BoxView { Color = (Color)FindResource("AppHeaderColor"), HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(bottomBorder, 2);
            Grid.SetColumn(bottomBorder, 0);
            Grid.SetColumnSpan(bottomBorder, 3);
            popUpGrid.Children.Add(bottomBorder);

            var popUpHeader = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)FindResource("AppHeaderColor"),
                Padding = new Thickness(0)
            };
            Grid.SetRow(popUpHeader, 0);
            Grid.SetColumn(popUpHeader, 0);
            Grid.SetColumnSpan(popUpHeader, 3);
            popUpHeader.Children.Add(new Label
            {
                Text = "Announcement Message",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontSize = 20
            });
            popUpGrid.Children.Add(popUpHeader);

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
            var messageLabel = new Label();
            messageLabel.SetBinding(Label.FormattedTextProperty, new Binding("AnnouncementMessageContent", converter: htmlLabelConverter));
            messageLabel.Style = (Style)FindResource("LabelMedium");
            messageLabel.VerticalTextAlignment = TextAlignment.Center;
            messageLayout.Children.Add(messageLabel);
            popUpContent.Children.Add(messageLayout);

            var okLayout = new StackLayout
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
            var okTap = new TapGestureRecognizer();
            okTap.SetBinding(TapGestureRecognizer.CommandProperty, "AnnouncementMessageContentCommand");
            okTap.CommandParameter = "Cancel";
            okLabel.GestureRecognizers.Add(okTap);
            okLayout.Children.Add(okLabel);
            popUpContent.Children.Add(okLayout);

            popUpBody.Children.Add(popUpContent);
            popUpGrid.Children.Add(popUpBody);
            popUpLayout.Children.Add(popUpGrid);
            popUpAnnouncementMessage.Content = popUpLayout;
            rootLayout.Children.Add(popUpAnnouncementMessage);

            // Busy overlay
            Container = new StackLayout { Padding = new Thickness(2) };
            Container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.OneWay));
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

            ActivityContainer = new Grid { Padding = new Thickness(12) };
            ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.OneWay));
            AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            ActivityContainer.Children.Add(new Frame
            {
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 9,
                WidthRequest = new OnPlatform<double> { iOS = 15, Android = 80, WinPhone = 80 },
                HeightRequest = new OnPlatform<double> { iOS = 15, Android = 80, WinPhone = 80 },
                BackgroundColor = new OnPlatform<Color>
                {
                    iOS = Color.FromHex("#88000000"),
                    Android = Color.FromHex("#88000000"),
                    WinPhone = Color.Transparent
                }
            });
            rootLayout.Children.Add(ActivityContainer);

            Activity = new Grid { Padding = new Thickness(12) };
            Activity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.OneWay));
            AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.OneWay));
            activityIndicator.Style = (Style)FindResource("ActivityIndicator");
            activityIndicator.HeightRequest = 60;
            activityIndicator.WidthRequest = new OnPlatform<double> { iOS = 60, Android = 60, WinPhone = 400 };
            Activity.Children.Add(activityIndicator);
            rootLayout.Children.Add(Activity);

            Content = rootLayout;
        }

        object FindResource(string key)
        {
            // Page-local keys win. Any other key falls through to the application dictionary,
            // whose indexer throws KeyNotFoundException when the key is absent.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        static void AddColumns(Grid grid)
        {
            // The star weights split the width 50/40/10 percent, so a 300-unit row gets 150, 120
            // and 30.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
        }

        static BoxView CreateSeparator()
        {
            return new BoxView { Color = Color.Gray, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };
        }

        Label CreateCaptionLabel(string text)
        {
            var label = new Label
            {
                Style = (Style)FindResource("PLabel"),
                Text = text,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            return label;
        }

        /// <summary>
        /// No grid column is set here, so callers place the label in column 1 themselves or nest it
        /// in CreateValueLayout.
        /// </summary>
        Label CreateValueLabel(string styleKey)
        {
            return new Label
            {
                Style = (Style)FindResource(styleKey),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
        }

        static StackLayout CreateValueLayout()
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(layout, 0);
            Grid.SetColumn(layout, 1);
            return layout;
        }

        static StackLayout CreateArrowLayout(Style arrowStyle)
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 20,
                WidthRequest = 20
            };
            Grid.SetRow(layout, 0);
            Grid.SetColumn(layout, 2);
            var arrow = new Image { Style = arrowStyle, HeightRequest = 20, WidthRequest = 20 };
            Grid.SetRow(arrow, 0);
            Grid.SetColumn(arrow, 2);
            layout.Children.Add(arrow);
            return layout;
        }
    }
}
