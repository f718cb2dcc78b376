/*
 * Builds the change-password page in code: entries bound to ChangePassword fields, an Update
 * command, a requirements checklist shown only while the new-password entry has focus, and
 * announcement and busy overlays stacked in an AbsoluteLayout.
 */
using CALDAZA.UI.Mobile.Behaviors;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Converter;
using CALDAZA.UI.Mobile.Helpers;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        private Entry OldPasswordEntry;
        private Entry NewPasswordEntry;
        /// <summary>
        /// Attached to NewPasswordEntry and used as the binding source whose strength sets every
        /// checklist row's image and label style.
        /// </summary>
        private PasswordStrengthValidatorBehavior passwordValidator;
        private Entry ConfirmPasswordEntry;
        private StackLayout AnnouncementCarouselContainer;
        private ContentView popUpAnnouncementMessage;
        private StackLayout Container;
        private Grid ActivityContainer;
        private Grid Activity;

        #region Layout
        private void InitializeComponent()
        {
            T AppResource<T>(string key) => (T)Application.Current.Resources[key];

            Style ImageStyle(ImageSource source) => new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d },
                    new Setter { Property = Image.SourceProperty, Value = source }
                }
            };

            Style LabelStyle(Color color) => new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontProperty, Value = new Xamarin.Forms.Internals.DynamicResource("FontSizeSmall") },
                    new Setter { Property = Label.TextColorProperty, Value = color }
                }
            };

            var htmlLabelConverter = new HtmlLabelConverter();

            var boolToLowerStyleImage = new BooleanToLowerCaseConverter<Style>
            {
                FalseObject = ImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = ImageStyle(ImageConstants.SuccessValidatorIcon)
            };
            var boolToUpperStyleImage = new BooleanToUpperCaseConverter<Style>
            {
                FalseObject = ImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = ImageStyle(ImageConstants.SuccessValidatorIcon)
            };
            var boolToNumberStyleImage = new BooleanToNumberCaseConverter<Style>
            {
                FalseObject = ImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = ImageStyle(ImageConstants.SuccessValidatorIcon)
            };
            var boolToSpecialStyleImage = new BooleanToSpecialCaseConverter<Style>
            {
                FalseObject = ImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = ImageStyle(ImageConstants.SuccessValidatorIcon)
            };
            var boolToTooShortStyleImage = new BooleanToLengthConverter<Style>
            {
                FalseObject = ImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = ImageStyle(ImageConstants.SuccessValidatorIcon)
            };

            var boolToLowerStyleLabel = new BooleanToLowerCaseConverter<Style>
            {
                FalseObject = LabelStyle(Color.Red),
                TrueObject = LabelStyle(Color.Green)
            };
            var boolToUpperStyleLabel = new BooleanToUpperCaseConverter<Style>
            {
                FalseObject = LabelStyle(Color.Red),
                TrueObject = LabelStyle(Color.Green)
            };
            var boolToNumberStyleLabel = new BooleanToNumberCaseConverter<Style>
            {
                FalseObject = LabelStyle(Color.Red),
                TrueObject = LabelStyle(Color.Green)
            };
            var boolToSpecialStyleLabel = new BooleanToSpecialCaseConverter<Style>
            {
                FalseObject = LabelStyle(Color.Red),
                TrueObject = LabelStyle(Color.Green)
            };
            var boolToTooShortStyleLabel = new BooleanToLengthConverter<Style>
            {
                FalseObject = LabelStyle(Color.Red),
                TrueObject = LabelStyle(Color.Green)
            };

            Resources = new ResourceDictionary
            {
                { "HtmlLabelConverter", htmlLabelConverter },
                { "FontSizeSmall", new OnPlatform<Font>
                    {
                        iOS = Font.SystemFontOfSize(10),
                        Android = Font.SystemFontOfSize(12),
                        WinPhone = Font.SystemFontOfSize(NamedSize.Micro)
                    }
                },
                { "boolToLowerStyleImage", boolToLowerStyleImage },
                { "boolToUpperStyleImage", boolToUpperStyleImage },
                { "boolToNumberStyleImage", boolToNumberStyleImage },
                { "boolToSpecialStyleImage", boolToSpecialStyleImage },
                { "boolToTooShortStyleImage", boolToTooShortStyleImage },
                { "boolToLowerStyleLabel", boolToLowerStyleLabel },
                { "boolToUpperStyleLabel", boolToUpperStyleLabel },
                { "boolToNumberStyleLabel", boolToNumberStyleLabel },
                { "boolToSpecialStyleLabel", boolToSpecialStyleLabel },
                { "boolToTooShortStyleLabel", boolToTooShortStyleLabel }
            };

            ControlTemplate = AppResource<ControlTemplate>("NavigationMyAccountHeaderTemplate");
            BackgroundColor = Color.FromHex("#326295");
            Padding = new OnPlatform<Thickness>
            {
                iOS = new Thickness(0, 20, 0, 0),
                Android = new Thickness(0),
                WinPhone = new Thickness(0)
            };

            passwordValidator = new PasswordStrengthValidatorBehavior();

            OldPasswordEntry = new Entry
            {
                AutomationId = "oldPassword",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = AppResource<Style>("TextEntryBlue")
            };
            OldPasswordEntry.SetBinding(Entry.TextProperty, "ChangePassword.OldPassword");
            Grid.SetRow(OldPasswordEntry, 1);

            NewPasswordEntry = new Entry
            {
                AutomationId = "newPassword",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = AppResource<Style>("TextEntryBlue")
            };
            NewPasswordEntry.SetBinding(Entry.TextProperty, "ChangePassword.NewPassword");
            NewPasswordEntry.Behaviors.Add(passwordValidator);
            Grid.SetRow(NewPasswordEntry, 4);

            ConfirmPasswordEntry = new Entry
            {
                AutomationId = "confirmPassword",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = AppResource<Style>("TextEntryBlue")
            };
            ConfirmPasswordEntry.SetBinding(Entry.TextProperty, "ChangePassword.ConfirmPassword");
            Grid.SetRow(ConfirmPasswordEntry, 6);

            StackLayout RequirementRow(IValueConverter imageConverter, IValueConverter labelConverter, string text)
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                image.SetBinding(VisualElement.StyleProperty, new Binding("strength", converter: imageConverter, source: passwordValidator));

                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = text
                };
                label.SetBinding(VisualElement.StyleProperty, new Binding("strength", converter: labelConverter, source: passwordValidator));

                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { image, label }
                };
            }

            var requirementsLayout = new StackLayout
            {
                Children =
                {
                    new Frame
                    {
                        BackgroundColor = Color.FromHex("#326295"),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(10),
                        HasShadow = false,
                        Content = new Label
                        {
                            Text = "Password must meet the following requirements:",
                            Style = AppResource<Style>("FormTitleWhite"),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        }
                    },
                    new StackLayout
                    {
                        Spacing = 1,
                        Children =
                        {
                            RequirementRow(boolToTooShortStyleImage, boolToTooShortStyleLabel, "At least 8 characters long"),
                            RequirementRow(boolToLowerStyleImage, boolToLowerStyleLabel, "At least one lowercase letter"),
                            RequirementRow(boolToUpperStyleImage, boolToUpperStyleLabel, "At least one uppercase letter"),
                            RequirementRow(boolToSpecialStyleImage, boolToSpecialStyleLabel, "At least one special character"),
                            RequirementRow(boolToNumberStyleImage, boolToNumberStyleLabel, "At least one number")
                        }
                    }
                }
            };
            requirementsLayout.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsFocused", source: NewPasswordEntry),
                Value = false,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
            Grid.SetRow(requirementsLayout, 3);

            var oldPasswordLabel = new Label
            {
                Text = "OLD PASSWORD",
                Style = AppResource<Style>("FormTitleGray"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(oldPasswordLabel, 0);

            var newPasswordLabel = new Label
            {
                Text = "NEW PASSWORD",
                Style = AppResource<Style>("FormTitleGray"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(newPasswordLabel, 2);

            var confirmPasswordLabel = new Label
            {
                Text = "CONFIRM PASSWORD",
                Style = AppResource<Style>("FormTitleGray"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(confirmPasswordLabel, 5);

            var updateButton = new Button
            {
                AutomationId = "update",
                Text = "Update",
                Style = AppResource<Style>("ButtonBlue"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            updateButton.SetBinding(Button.CommandProperty, "UpdateCommand");
            Grid.SetRow(updateButton, 7);

            var formGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 5,
                Margin = new Thickness(5)
            };
            for (int i = 0; i < 10; i++)
            {
                formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            formGrid.Children.Add(oldPasswordLabel);
            formGrid.Children.Add(OldPasswordEntry);
            formGrid.Children.Add(newPasswordLabel);
            formGrid.Children.Add(requirementsLayout);
            formGrid.Children.Add(NewPasswordEntry);
            formGrid.Children.Add(confirmPasswordLabel);
            formGrid.Children.Add(ConfirmPasswordEntry);
            formGrid.Children.Add(updateButton);

            var formContainer = new Grid
            {
                Padding = new Thickness(2),
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
            };
            AbsoluteLayout.SetLayoutFlags(formContainer, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(formContainer, new Rectangle(0, 0, 1, 1));
            formContainer.Children.Add(formGrid);

            AnnouncementCarouselContainer = new StackLayout();
            Grid.SetRow(AnnouncementCarouselContainer, 1);

            var announcementRow = new RowDefinition();
            announcementRow.SetBinding(RowDefinition.HeightProperty, new Binding("AnnouncementLayoutHeight", BindingMode.TwoWay));

            var pageGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    announcementRow
                }
            };
            AbsoluteLayout.SetLayoutFlags(pageGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(pageGrid, new Rectangle(0, 0, 1, 1));
            pageGrid.Children.Add(formContainer);
            pageGrid.Children.Add(AnnouncementCarouselContainer);

            var leftBorder = new BoxView
            {
                Color = AppResource<Color>("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(leftBorder, 0);
            Grid.SetColumn(leftBorder, 0);
            Grid.SetRowSpan(leftBorder, 3);

            var rightBorder = new BoxView
            {
                Color = AppResource<Color>("AppHeaderColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(rightBorder, 0);
            Grid.SetColumn(rightBorder, 2);
            Grid.SetRowSpan(rightBorder, 3);

            var bottomBorder = new BoxView
            {
                Color = AppResource<Color>("AppHeaderColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bottomBorder, 2);
            Grid.SetColumn(bottomBorder, 0);
            Grid.SetColumnSpan(bottomBorder, 3);

            var messageHeader = new StackLayout
            {
                Margin = new Thickness(0),
                BackgroundColor = AppResource<Color>("AppHeaderColor"),
                Padding = new Thickness(0),
                Children =
                {
                    new Label
                    {
                        Text = "Announcement Message",
                        Margin = new Thickness(8, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.White,
                        FontSize = 20
                    }
                }
            };
            Grid.SetRow(messageHeader, 0);
            Grid.SetColumn(messageHeader, 0);
            Grid.SetColumnSpan(messageHeader, 3);

            var messageLabel = new Label
            {
                Style = AppResource<Style>("LabelMedium"),
                VerticalTextAlignment = TextAlignment.Center
            };
            messageLabel.SetBinding(Label.FormattedTextProperty, new Binding("AnnouncementMessageContent", converter: htmlLabelConverter));

            var okTap = new TapGestureRecognizer { CommandParameter = "Cancel" };
            okTap.SetBinding(TapGestureRecognizer.CommandProperty, "AnnouncementMessageContentCommand");

            var okLabel = new Label
            {
                Text = "OK",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Blue,
                FontSize = 14
            };
            okLabel.GestureRecognizers.Add(okTap);

            var messageBody = new StackLayout
            {
                Padding = new Thickness(5, 5, 10, 5),
                Spacing = 15,
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                BackgroundColor = Color.White,
                                Children = { messageLabel }
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.End,
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(10, 0, 10, 10),
                                BackgroundColor = Color.White,
                                Children = { okLabel }
                            }
                        }
                    }
                }
            };
            Grid.SetRow(messageBody, 1);
            Grid.SetColumn(messageBody, 1);

            var messageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(1) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(1) }
                }
            };
            messageGrid.Children.Add(leftBorder);
            messageGrid.Children.Add(rightBorder);
            messageGrid.Children.Add(bottomBorder);
            messageGrid.Children.Add(messageHeader);
            messageGrid.Children.Add(messageBody);

            var messageLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-5),
                Children = { messageGrid }
            };
            messageLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");

            popUpAnnouncementMessage = new ContentView
            {
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = new Thickness(0, 0, 0, -20),
                Content = messageLayout
            };
            popUpAnnouncementMessage.SetBinding(VisualElement.IsVisibleProperty, "IsShowAnnouncementMessageContent");
            AbsoluteLayout.SetLayoutBounds(popUpAnnouncementMessage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popUpAnnouncementMessage, AbsoluteLayoutFlags.All);

            Container = new StackLayout
            {
                Padding = new Thickness(2),
                Children =
                {
                    new BoxView
                    {
                        Color = Color.Transparent,
                        Opacity = 0.4,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }
                }
            };
            Container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Container, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(Container, new Rectangle(0.5, 0.5, 1, 1));

            ActivityContainer = new Grid
            {
                Padding = new Thickness(12),
                Children =
                {
                    new Frame
                    {
                        Opacity = 0.4,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        CornerRadius = 9f,
                        WidthRequest = new OnPlatform<double> { iOS = 15, Android = 80, WinPhone = 80 },
                        HeightRequest = new OnPlatform<double> { iOS = 15, Android = 80, WinPhone = 80 },
                        BackgroundColor = new OnPlatform<Color>
                        {
                            iOS = Color.FromHex("#88000000"),
                            Android = Color.FromHex("#88000000"),
                            WinPhone = Color.Transparent
                        }
                    }
                }
            };
            ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            var activityIndicator = new ActivityIndicator
            {
                Style = AppResource<Style>("ActivityIndicator"),
                HeightRequest = 60,
                WidthRequest = new OnPlatform<double> { iOS = 60, Android = 60, WinPhone = 400 }
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.TwoWay));

            Activity = new Grid
            {
                Padding = new Thickness(12),
                Children = { activityIndicator }
            };
            Activity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            Content = new AbsoluteLayout
            {
                Children =
                {
                    pageGrid,
                    popUpAnnouncementMessage,
                    Container,
                    ActivityContainer,
                    Activity
                }
            };
        }
        #endregion
    }
}
