/*
 * Builds the payment-setting detail page's view tree in code rather than XAML. A scrollable area
 * holds three detail sections, shown by the flags IsCreditCardDetail, IsACHDetail and
 * IsPayPalDetail. Below them are three buttons that all send PaymentSettingDetailCommand. The page
 * also has an announcement row and pop-up, and overlays bound to IsBusy. Styles and colours are
 * resolved through FindResource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Pages.Payments;
using CALDAZA.UI.Mobile.Converter;
using UsingResxLocalization;
using System.Linq;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    public partial class PaymentSettingDetailPage : ContentPage
    {
        private StackLayout AnnouncementCarouselContainer;
        private ContentView popUpAnnouncementMessage;
        private StackLayout Container;
        private Grid ActivityContainer;
        private Grid Activity;

        /// <summary>
        /// Resources is assigned first so that FindResource finds HtmlLabelConverter locally, and
        /// the root children are added in draw order, so the pop-up and busy overlays sit above the
        /// main grid.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "HtmlLabelConverter", new HtmlLabelConverter() }
            };

            ControlTemplate = FindResource<ControlTemplate>("NavigationHeaderTemplateNoScroll");
            Style = FindResource<Style>("AppTheme");
            BackgroundColor = Color.FromHex("#326295");
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new AbsoluteLayout { BackgroundColor = Color.White };

            // Main content
            var mainGrid = new Grid { RowSpacing = 0 };
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var announcementRow = new RowDefinition();
            announcementRow.SetBinding(RowDefinition.HeightProperty, new Binding("AnnouncementLayoutHeight", BindingMode.TwoWay));
            mainGrid.RowDefinitions.Add(announcementRow);

            var scrollView = new ScrollView { IsClippedToBounds = true };
            var contentStack = new StackLayout { Margin = new Thickness(10, 10, 10, 10) };
            AbsoluteLayout.SetLayoutFlags(contentStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentStack, new Rectangle(0, 0, 1, 1));

            var detailGrid = new Grid();

            var creditCardSection = new StackLayout();
            creditCardSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCreditCardDetail"));
            AddDetailRow(creditCardSection, "Account Nickname", "SelectedAccount.NickName");
            AddDetailRow(creditCardSection, "Name on Card", "SelectedAccount.AccountHolderName");
            AddDetailRow(creditCardSection, "Card Number", "SelectedAccount.AccountNumber");
            AddDetailRow(creditCardSection, "Expiration Date", "SelectedAccount.ExpirationDate");
            AddDetailRow(creditCardSection, "Zipcode", "SelectedAccount.Zipcode");
            AddDetailRow(creditCardSection, "Default Payment Option", "SelectedAccount.IsDefaultStatus");
            detailGrid.Children.Add(creditCardSection);

            var achSection = new StackLayout();
            achSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsACHDetail"));
            AddDetailRow(achSection, "Account Nickname", "SelectedAccount.NickName");
            AddDetailRow(achSection, "Name on Account", "SelectedAccount.AccountHolderName");
            AddDetailRow(achSection, "Account Number", "SelectedAccount.AccountNumber");
            AddDetailRow(achSection, "Default Payment Option", "SelectedAccount.IsDefaultStatus");
            detailGrid.Children.Add(achSection);

            var payPalSection = new StackLayout();
            payPalSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPayPalDetail"));
            AddDetailRow(payPalSection, "Account Nickname", "SelectedAccount.NickName");
            AddDetailRow(payPalSection, "Default Payment Option", "SelectedAccount.IsDefaultStatus");
            detailGrid.Children.Add(payPalSection);

            contentStack.Children.Add(detailGrid);

            var buttonStack = new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand };
            var buttonGrid = new Grid { Margin = new Thickness(0), RowSpacing = 4 };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            var noChangesButton = CreateCommandButton("BTN_NOCHANGES_TEXT", "SecondaryButtonBlue");
            Grid.SetRow(noChangesButton, 0);
            Grid.SetColumn(noChangesButton, 0);
            buttonGrid.Children.Add(noChangesButton);

            var editButton = CreateCommandButton("BTN_EDIT_TEXT", "PrimaryButtonBlue");
            Grid.SetRow(editButton, 0);
            Grid.SetColumn(editButton, 1);
            buttonGrid.Children.Add(editButton);

            var deleteButton = CreateCommandButton("BTN_DELETEACCOUNT_TEXT", "ButtonGray");
            Grid.SetRow(deleteButton, 1);
            Grid.SetColumn(deleteButton, 0);
            Grid.SetColumnSpan(deleteButton, 2);
            buttonGrid.Children.Add(deleteButton);

            buttonStack.Children.Add(buttonGrid);
            contentStack.Children.Add(buttonStack);
            scrollView.Content = contentStack;
            mainGrid.Children.Add(scrollView);

            AnnouncementCarouselContainer = new StackLayout { StyleId = "AnnouncementCarouselContainer" };
            Grid.SetRow(AnnouncementCarouselContainer, 1);
            mainGrid.Children.Add(AnnouncementCarouselContainer);

            root.Children.Add(mainGrid);

            // Announcement pop-up
            popUpAnnouncementMessage = new ContentView
            {
                StyleId = "popUpAnnouncementMessage",
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = new Thickness(0, 0, 0, -20)
            };
            popUpAnnouncementMessage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowAnnouncementMessageContent"));
            AbsoluteLayout.SetLayoutBounds(popUpAnnouncementMessage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popUpAnnouncementMessage, AbsoluteLayoutFlags.All);

            var popUpStack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-5, -5, -5, -5)
            };
            popUpStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowAnnouncementMessageContent"));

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
                Color = FindResource<Color>("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(leftBorder, 0);
            Grid.SetColumn(leftBorder, 0);
            Grid.SetRowSpan(leftBorder, 3);
            popUpGrid.Children.Add(leftBorder);

            var rightBorder = new BoxView
            {
                Color = FindResource<Color>("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(rightBorder, 0);
            Grid.SetColumn(rightBorder, 2);
            Grid.SetRowSpan(rightBorder, 3);
            popUpGrid.Children.Add(rightBorder);

            var bottomBorder = new BoxView
            {
                Color = FindResource<Color>("AppHeaderColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bottomBorder, 2);
            Grid.SetColumn(bottomBorder, 0);
            Grid.SetColumnSpan(bottomBorder, 3);
            popUpGrid.Children.Add(bottomBorder);

            var headerStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = FindResource<Color>("AppHeaderColor"),
                Padding = new Thickness(0)
            };
            Grid.SetRow(headerStack, 0);
            Grid.SetColumn(headerStack, 0);
            Grid.SetColumnSpan(headerStack, 3);
            headerStack.Children.Add(new Label
            {
                Text = "Announcement Message",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontSize = 20
            });
            popUpGrid.Children.Add(headerStack);

            var bodyStack = new StackLayout
            {
                Padding = new Thickness(5, 5, 10, 5),
                Spacing = 15,
                BackgroundColor = Color.White
            };
            Grid.SetRow(bodyStack, 1);
            Grid.SetColumn(bodyStack, 1);

            var bodyInner = new StackLayout();
            var messageStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = Color.White
            };
            var messageLabel = new Label();
            messageLabel.SetBinding(Label.FormattedTextProperty,
                new Binding("AnnouncementMessageContent", converter: FindResource<IValueConverter>("HtmlLabelConverter")));
            messageLabel.Style = FindResource<Style>("LabelMedium");
            messageLabel.VerticalTextAlignment = TextAlignment.Center;
            messageStack.Children.Add(messageLabel);
            bodyInner.Children.Add(messageStack);

            var okStack = new StackLayout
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
            var okTap = new TapGestureRecognizer { CommandParameter = "Cancel" };
            okTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AnnouncementMessageContentCommand"));
            okLabel.GestureRecognizers.Add(okTap);
            okStack.Children.Add(okLabel);
            bodyInner.Children.Add(okStack);

            bodyStack.Children.Add(bodyInner);
            popUpGrid.Children.Add(bodyStack);
            popUpStack.Children.Add(popUpGrid);
            popUpAnnouncementMessage.Content = popUpStack;
            root.Children.Add(popUpAnnouncementMessage);

            // Busy overlay
            Container = new StackLayout { StyleId = "Container", Padding = new Thickness(2) };
            Container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Container, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(Container, new Rectangle(0.5, 0.5, 1, 1));
            Container.Children.Add(new BoxView
            {
                Color = Color.Transparent,
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            root.Children.Add(Container);

            ActivityContainer = new Grid { StyleId = "ActivityContainer", Padding = new Thickness(12) };
            ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, -1, -1));
            bool isPhonePlatform = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android;
            var activityFrame = new Frame
            {
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 9f,
                WidthRequest = Device.RuntimePlatform == Device.iOS ? 15d : 80d,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 15d : 80d,
                BackgroundColor = isPhonePlatform ? Color.FromHex("#88000000") : Color.Transparent
            };
            ActivityContainer.Children.Add(activityFrame);
            root.Children.Add(ActivityContainer);

            Activity = new Grid { StyleId = "Activity", Padding = new Thickness(12) };
            Activity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, -1, -1));
            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.TwoWay));
            activityIndicator.Style = FindResource<Style>("ActivityIndicator");
            activityIndicator.HeightRequest = 60;
            activityIndicator.WidthRequest = isPhonePlatform ? 60d : 400d;
            Activity.Children.Add(activityIndicator);
            root.Children.Add(Activity);

            Content = root;
        }

        private void AddDetailRow(StackLayout section, string caption, string path)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 10)
            };

            var captionLabel = new Label
            {
                Text = caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = FindResource<Style>("PSDetailLeft")
            };
            Grid.SetRow(captionLabel, 0);
            Grid.SetColumn(captionLabel, 0);
            row.Children.Add(captionLabel);

            var valueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = FindResource<Style>("PSDetailRight"),
                HorizontalTextAlignment = TextAlignment.End
            };
            // The path is resolved against the page's BindingContext, so
            // "SelectedAccount.NickName" reads NickName from its SelectedAccount property.
            valueLabel.SetBinding(Label.TextProperty, new Binding(path));
            Grid.SetRow(valueLabel, 0);
            Grid.SetColumn(valueLabel, 1);
            row.Children.Add(valueLabel);

            section.Children.Add(row);
            // A one-unit gray line follows every row as a separator.
            section.Children.Add(new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
        }

        private Button CreateCommandButton(string textKey, string styleKey)
        {
            // The command receives the translated caption as its parameter, not the resource key.
            var button = new Button
            {
                Text = Translate(textKey),
                CommandParameter = Translate(textKey),
                Style = FindResource<Style>(styleKey)
            };
            button.SetBinding(Button.CommandProperty, new Binding("PaymentSettingDetailCommand"));
            return button;
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private T FindResource<T>(string key)
        {
            // The page's own dictionary is checked before the application's, and the cast throws
            // if the stored value is not of type T.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
