/*
 * Builds a payment receipt page in code: a scrolling list of caption/value rows, an announcement
 * row, an announcement pop-up and a busy overlay, stacked in one absolute layout.
 * InitializeComponent sets the page resources first, then gets styles through FindResource and
 * builds the detail rows with small helper methods. Texts, visibility and button commands come
 * from bindings to the page's binding context.
 */
using System;

using CALDAZA.UI.Mobile.Converter;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentConfirmationPage : ContentPage {
        /// <summary>
        /// Named elements. Container, ActivityContainer and Activity are only visible while the
        /// bound IsBusy is true.
        /// </summary>
        private StackLayout AnnouncementCarouselContainer;
        private ContentView popUpAnnouncementMessage;
        private StackLayout Container;
        private Grid ActivityContainer;
        private Grid Activity;

        private void InitializeComponent() {
            var successImageStyle = new Style(typeof(Image));
            successImageStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageConstants.ConfirmationTick });
            var amountConverter = new AmounttoStringConverter();
            var htmlLabelConverter = new HtmlLabelConverter();

            var pageResources = new ResourceDictionary();
            pageResources.Add("Image_Successs", successImageStyle);
            pageResources.Add("amounttoStringConverter", amountConverter);
            pageResources.Add("HtmlLabelConverter", htmlLabelConverter);
            Resources = pageResources;

            ControlTemplate = FindResource<ControlTemplate>("NavigationHeaderTemplateNoScroll");
            Style = FindResource<Style>("AppTheme");
            BackgroundColor = Color.FromHex("#326295");
            NavigationPage.SetHasNavigationBar(this, false);

            var rootLayout = new AbsoluteLayout { IsClippedToBounds = true };

            // Main content
            var mainGrid = new Grid { RowSpacing = 0 };
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var announcementRow = new RowDefinition();
            announcementRow.SetBinding(RowDefinition.HeightProperty, new Binding("AnnouncementLayoutHeight", BindingMode.TwoWay));
            mainGrid.RowDefinitions.Add(announcementRow);

            var scrollView = new ScrollView { IsClippedToBounds = true };
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));

            var contentStack = new StackLayout { Margin = new Thickness(0, 15, 0, 10) };

            var headerStack = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };
            headerStack.Children.Add(new Label {
                Text = "Receipt",
                Style = FindResource<Style>("PLabelB"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            headerStack.Children.Add(new Image { Source = ImageConstants.PaymentStep03 });
            contentStack.Children.Add(headerStack);

            var successGrid = new Grid {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#00928F"),
                HeightRequest = 40
            };
            successGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
            successGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.9, GridUnitType.Star) });
            var successImage = new Image {
                Margin = new Thickness(10, 0, 0, 0),
                Style = successImageStyle,
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(successImage, 0);
            Grid.SetColumn(successImage, 0);
            successGrid.Children.Add(successImage);
            var successLabel = new Label {
                Margin = new Thickness(5, 0, 0, 0),
                Text = "Payment Scheduled!",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(successLabel, 0);
            Grid.SetColumn(successLabel, 1);
            successGrid.Children.Add(successLabel);
            contentStack.Children.Add(successGrid);

            var mailAlertStack = new StackLayout();
            var mailAlertLabel = new Label {
                Style = FindResource<Style>("PLabel"),
                Text = "An email confirmation of your payment has been send to the email address on record",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            mailAlertLabel.SetBinding(IsVisibleProperty, "IsShowMailAlertText");
            mailAlertStack.Children.Add(mailAlertLabel);
            contentStack.Children.Add(mailAlertStack);

            var memberGrid = CreateDetailGrid(.3, .7);
            AddDetail(memberGrid, CreateCaptionLabel("Member"), CreateBoundValueLabel("ObjSessionModel.employeeName"));
            contentStack.Children.Add(memberGrid);
            contentStack.Children.Add(CreateSeparator());

            var transactionStack = new StackLayout();
            transactionStack.SetBinding(IsVisibleProperty, "IsShowTransactionID");
            var transactionGrid = CreateDetailGrid(.6, .4);
            AddDetail(transactionGrid, CreateCaptionLabel("Transaction ID"), CreateBoundValueLabel("TransactionID"));
            transactionStack.Children.Add(transactionGrid);
            transactionStack.Children.Add(CreateSeparator());
            contentStack.Children.Add(transactionStack);

            var statementGrid = CreateDetailGrid(.6, .4);
            AddDetail(statementGrid, CreateCaptionLabel("Statement Date"), CreateBoundValueLabel("PaymentDue.FormattedStatementDate"));
            contentStack.Children.Add(statementGrid);
            contentStack.Children.Add(CreateSeparator());

            var dueDateGrid = CreateDetailGrid(.6, .4);
            AddDetail(dueDateGrid, CreateCaptionLabel("Payment Due Date"), CreateBoundValueLabel("PaymentDue.FormattedPaymentDueDate"));
            contentStack.Children.Add(dueDateGrid);
            contentStack.Children.Add(CreateSeparator());

            var scheduledGrid = CreateDetailGrid(.6, .4);
            var scheduledValueStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var scheduledValueLabel = new Label {
                Style = FindResource<Style>("PLabelB"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            scheduledValueLabel.SetBinding(Label.TextProperty, "FormattedScheduledDate");
            scheduledValueStack.Children.Add(scheduledValueLabel);
            AddDetail(scheduledGrid, CreateCaptionLabel("Scheduled Payment Date"), scheduledValueStack);
            contentStack.Children.Add(scheduledGrid);
            contentStack.Children.Add(CreateSeparator());

            var paymentTypeGrid = CreateDetailGrid(.6, .4);
            AddDetail(paymentTypeGrid, CreateCaptionLabel("Payment Type"), CreateBoundValueLabel("SelectedAccount.AccountType"));
            contentStack.Children.Add(paymentTypeGrid);
            contentStack.Children.Add(CreateSeparator());

            var accountGrid = CreateDetailGrid(.4, .6);
            accountGrid.VerticalOptions = LayoutOptions.Start;
            AddDetail(accountGrid, CreateCaptionLabel("Account Number"), CreateBoundValueLabel("SelectedAccount.AccountNumber"));
            contentStack.Children.Add(accountGrid);
            contentStack.Children.Add(CreateSeparator());

            var amountGrid = CreateDetailGrid(.6, .4);
            var amountCaption = CreateCaptionLabel("Payment Amount(USD)");
            amountCaption.HorizontalOptions = LayoutOptions.FillAndExpand;
            amountCaption.HorizontalTextAlignment = TextAlignment.Start;
            var amountValue = CreateValueLabel();
            amountValue.SetBinding(Label.TextProperty, new Binding("SelectedPaymentAmount", converter: amountConverter));
            AddDetail(amountGrid, amountCaption, amountValue);
            contentStack.Children.Add(amountGrid);
            contentStack.Children.Add(CreateSeparator());

            var sourceGrid = CreateDetailGrid(.6, .4);
            var sourceValue = CreateValueLabel();
            sourceValue.Text = "One-Time";
            AddDetail(sourceGrid, CreateCaptionLabel("Payment Source"), sourceValue);
            contentStack.Children.Add(sourceGrid);
            contentStack.Children.Add(CreateSeparator());

            var buttonsContainer = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(10)
            };
            var buttonsGrid = new Grid();
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            var receiptButton = new Button {
                Text = "Receipt",
                Style = FindResource<Style>("SecondaryButtonBlue"),
                CommandParameter = "Receipt"
            };
            receiptButton.SetBinding(Button.CommandProperty, "OneTimePaymentCommand");
            Grid.SetColumn(receiptButton, 0);
            buttonsGrid.Children.Add(receiptButton);
            var goBackButton = new Button {
                Text = (string)new TranslateExtension { Text = "BTN_GOBACK_TEXT" }.ProvideValue(null),
                Style = FindResource<Style>("PrimaryButtonBlue")
            };
            Grid.SetColumn(goBackButton, 1);
            goBackButton.SetBinding(Button.CommandProperty, "OneTimePaymentCommand");
            goBackButton.CommandParameter = new TranslateExtension { Text = "BTN_GOBACK_TEXT" }.ProvideValue(null);
            buttonsGrid.Children.Add(goBackButton);
            buttonsContainer.Children.Add(buttonsGrid);
            contentStack.Children.Add(buttonsContainer);

            scrollView.Content = contentStack;
            mainGrid.Children.Add(scrollView);

            AnnouncementCarouselContainer = new StackLayout { StyleId = "AnnouncementCarouselContainer" };
            Grid.SetRow(AnnouncementCarouselContainer, 1);
            mainGrid.Children.Add(AnnouncementCarouselContainer);
            rootLayout.Children.Add(mainGrid);

            // Announcement pop-up
            popUpAnnouncementMessage = new ContentView {
                StyleId = "popUpAnnouncementMessage",
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = new Thickness(0, 0, 0, -20)
            };
            popUpAnnouncementMessage.SetBinding(IsVisibleProperty, "IsShowAnnouncementMessageContent");
            AbsoluteLayout.SetLayoutBounds(popUpAnnouncementMessage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popUpAnnouncementMessage, AbsoluteLayoutFlags.All);

            var popUpStack = new StackLayout {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-5)
            };
            popUpStack.SetBinding(IsVisibleProperty, "IsShowAnnouncementMessageContent");

            var popUpGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20),
                BackgroundColor = Color.White
            };
            popUpGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popUpGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popUpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            popUpGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            popUpGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popUpGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            var leftBorder = new BoxView {
                Color = FindResource<Color>("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(leftBorder, 0);
            Grid.SetColumn(leftBorder, 0);
            Grid.SetRowSpan(leftBorder, 3);
            popUpGrid.Children.Add(leftBorder);

            var rightBorder = new BoxView {
                Color = FindResource<Color>("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(rightBorder, 0);
            Grid.SetColumn(rightBorder, 2);
            Grid.SetRowSpan(rightBorder, 3);
            popUpGrid.Children.Add(rightBorder);

            var bottomBorder = new BoxView {
                Color = FindResource<Color>("AppHeaderColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bottomBorder, 2);
            Grid.SetColumn(bottomBorder, 0);
            Grid.SetColumnSpan(bottomBorder, 3);
            popUpGrid.Children.Add(bottomBorder);

            var popUpHeader = new StackLayout {
                Margin = new Thickness(0),
                BackgroundColor = FindResource<Color>("AppHeaderColor"),
                Padding = new Thickness(0)
            };
            Grid.SetRow(popUpHeader, 0);
            Grid.SetColumn(popUpHeader, 0);
            Grid.SetColumnSpan(popUpHeader, 3);
            popUpHeader.Children.Add(new Label {
                Text = "Announcement Message",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontSize = 20
            });
            popUpGrid.Children.Add(popUpHeader);

            var popUpBody = new StackLayout {
                Padding = new Thickness(5, 5, 10, 5),
                Spacing = 15,
                BackgroundColor = Color.White
            };
            Grid.SetRow(popUpBody, 1);
            Grid.SetColumn(popUpBody, 1);

            var popUpBodyContent = new StackLayout();
            var messageStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = Color.White
            };
            var messageLabel = new Label {
                Style = FindResource<Style>("LabelMedium"),
                VerticalTextAlignment = TextAlignment.Center
            };
            messageLabel.SetBinding(Label.FormattedTextProperty, new Binding("AnnouncementMessageContent", converter: htmlLabelConverter));
            messageStack.Children.Add(messageLabel);
            popUpBodyContent.Children.Add(messageStack);

            var okStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 10),
                BackgroundColor = Color.White
            };
            var okLabel = new Label {
                Text = "OK",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Blue,
                FontSize = 14
            };
            var okTap = new TapGestureRecognizer { CommandParameter = "Cancel" };
            okTap.SetBinding(TapGestureRecognizer.CommandProperty, "AnnouncementMessageContentCommand");
            okLabel.GestureRecognizers.Add(okTap);
            okStack.Children.Add(okLabel);
            popUpBodyContent.Children.Add(okStack);

            popUpBody.Children.Add(popUpBodyContent);
            popUpGrid.Children.Add(popUpBody);
            popUpStack.Children.Add(popUpGrid);
            popUpAnnouncementMessage.Content = popUpStack;
            rootLayout.Children.Add(popUpAnnouncementMessage);

            // Busy overlay
            Container = new StackLayout {
                StyleId = "Container",
                Padding = new Thickness(2)
            };
            Container.SetBinding(IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Container, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(Container, new Rectangle(0.5, 0.5, 1, 1));
            Container.Children.Add(new BoxView {
                Color = Color.Transparent,
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            rootLayout.Children.Add(Container);

            bool isIos = Device.RuntimePlatform == Device.iOS;
            bool isAndroid = Device.RuntimePlatform == Device.Android;

            ActivityContainer = new Grid {
                StyleId = "ActivityContainer",
                Padding = new Thickness(12)
            };
            ActivityContainer.SetBinding(IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            ActivityContainer.Children.Add(new Frame {
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 9f,
                WidthRequest = isIos ? 15 : 80,
                HeightRequest = isIos ? 15 : 80,
                BackgroundColor = isIos || isAndroid ? Color.FromHex("#88000000") : Color.Transparent
            });
            rootLayout.Children.Add(ActivityContainer);

            Activity = new Grid {
                StyleId = "Activity",
                Padding = new Thickness(12)
            };
            Activity.SetBinding(IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            var activityIndicator = new ActivityIndicator {
                Style = FindResource<Style>("ActivityIndicator"),
                HeightRequest = 60,
                WidthRequest = isIos || isAndroid ? 60 : 400
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.TwoWay));
            Activity.Children.Add(activityIndicator);
            rootLayout.Children.Add(Activity);

            Content = rootLayout;
        }

        /// <summary>
        /// Checks page resources before application resources. InitializeComponent assigns
        /// Resources before any lookup, so its own keys win. A key found in neither gives
        /// default(T), so a missing style becomes null. A value of another type makes the cast
        /// throw.
        /// </summary>
        private T FindResource<T>(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return (T)value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value)) {
                return (T)value;
            }
            return default(T);
        }

        private static Grid CreateDetailGrid(double captionWidth, double valueWidth) {
            var grid = new Grid {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10)
            };
            // Star widths are proportional: with 0.6 and 0.4 the caption gets 60% of the row width
            // and the value gets 40%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(captionWidth, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(valueWidth, GridUnitType.Star) });
            return grid;
        }

        /// <summary>
        /// Puts the caption in column 0 and the value in column 1 of row 0, matching the two
        /// columns from CreateDetailGrid.
        /// </summary>
        private static void AddDetail(Grid grid, View caption, View value) {
            Grid.SetRow(caption, 0);
            Grid.SetColumn(caption, 0);
            grid.Children.Add(caption);
            Grid.SetRow(value, 0);
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);
        }

        private Label CreateCaptionLabel(string text) {
            return new Label {
                Style = FindResource<Style>("PLabel"),
                Text = text,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        private Label CreateValueLabel() {
            return new Label {
                Style = FindResource<Style>("PLabelB"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
        }

        /// <summary>
        /// The path is resolved against the binding context, for example
        /// "SelectedAccount.AccountNumber".
        /// </summary>
        private Label CreateBoundValueLabel(string path) {
            var label = CreateValueLabel();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private static BoxView CreateSeparator() {
            return new BoxView {
                Color = Color.Gray,
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}
