/*
 * Builds a password-reset screen in code: entries and a date picker bound to
 * ObjSignupCompleteRequest on the binding context, validator behaviors on most entries, and a
 * checklist of password rules shown only while the password entry has focus. Reset and Cancel
 * buttons bind to ResetPasswordCommand and CancelCommand. Three overlay elements bound to IsBusy
 * cover the form during work. InitializeComponent sets Resources before anything else, because
 * styles and converters come from the page dictionary first and from application resources second.
 */
using System;
using CALDAZA.UI.Mobile.Behaviors;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Pages.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordVerifyCode : ContentPage, IDisposable
    {
        /// <summary>
        /// These are created in InitializeComponent, and each behavior is attached to the entry
        /// just above it. ConfirmPasswordControl and DatePickerControl get no behavior.
        /// </summary>
        private Entry EmailControl;
        private EmailValidatorBehavior EmailValidator;
        private Entry VerificationControl;
        private VerificationCodeValidatorBehavior VerificationCodeValidator;
        private Entry PasswordControl;
        /// <summary>
        /// PasswordValidator is also the binding source for every requirement row, so it must be
        /// assigned before CreateRequirementRow runs.
        /// </summary>
        private PasswordStrengthValidatorBehavior PasswordValidator;
        private Entry ConfirmPasswordControl;
        private CustomDatePickerUI DatePickerControl;
        private Entry SSNControl;
        private SSNValidatorBehavior ssnlValidator;
        /// <summary>
        /// Container, ActivityContainer and Activity follow IsBusy. They are added to the
        /// AbsoluteLayout after the scroll view, so they draw over the form.
        /// </summary>
        private StackLayout Container;
        private Grid ActivityContainer;
        private Grid Activity;

        public ForgotPasswordVerifyCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resources is assigned first because every later GetResource call, including the
        /// converter lookups in CreateRequirementRow, searches this page's dictionary before the
        /// application's.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = CreateResources();

            Title = "ForgotPasswordVerifyCode";
            BackgroundColor = Color.FromHex("#326295");
            NavigationPage.SetHasNavigationBar(this, false);
            Padding = new OnPlatform<Thickness>
            {
                iOS = new Thickness(0, 20, 0, 0),
                Android = new Thickness(0),
                WinPhone = new Thickness(0)
            };

            EmailValidator = new EmailValidatorBehavior();
            VerificationCodeValidator = new VerificationCodeValidatorBehavior();
            PasswordValidator = new PasswordStrengthValidatorBehavior();
            ssnlValidator = new SSNValidatorBehavior();

            EmailControl = new Entry
            {
                AutomationId = "RegisteredUsername",
                Keyboard = Keyboard.Email,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("TextEntryBlue")
            };
            EmailControl.SetBinding(Entry.TextProperty, new Binding("ObjSignupCompleteRequest.Email"));
            EmailControl.Behaviors.Add(EmailValidator);

            VerificationControl = new Entry
            {
                AutomationId = "verificationcode",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("TextEntryBlue")
            };
            VerificationControl.SetBinding(Entry.TextProperty, new Binding("ObjSignupCompleteRequest.VerificationCode"));
            VerificationControl.Behaviors.Add(VerificationCodeValidator);

            PasswordControl = new Entry
            {
                AutomationId = "NewPassword",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("TextEntryBlue")
            };
            PasswordControl.SetBinding(Entry.TextProperty, new Binding("ObjSignupCompleteRequest.Password"));
            PasswordControl.Behaviors.Add(PasswordValidator);

            ConfirmPasswordControl = new Entry
            {
                AutomationId = "ConfirmPassword",
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("TextEntryBlue")
            };
            ConfirmPasswordControl.SetBinding(Entry.TextProperty, new Binding("ObjSignupCompleteRequest.ConfirmPassword"));

            DatePickerControl = new CustomDatePickerUI
            {
                AutomationId = "DateEntry",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = GetResource<Style>("BaseDatePickerMediumBlue")
            };
            DatePickerControl.SetBinding(DatePicker.DateProperty, new Binding("ObjSignupCompleteRequest.DOB"));
            DatePickerControl.SetBinding(DatePicker.MaximumDateProperty, new Binding("MaxDOBDate"));
            DatePickerControl.SetBinding(DatePicker.FormatProperty, new Binding("DateFormat"));

            SSNControl = new Entry
            {
                AutomationId = "ssnEntry",
                Style = GetResource<Style>("TextEntryBlue")
            };
            SSNControl.SetBinding(Entry.TextProperty, new Binding("ObjSignupCompleteRequest.SSN"));
            SSNControl.Behaviors.Add(ssnlValidator);

            var requirementsPanel = new StackLayout();
            var hideWhenUnfocused = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsFocused", source: PasswordControl),
                Value = "False"
            };
            hideWhenUnfocused.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            requirementsPanel.Triggers.Add(hideWhenUnfocused);
            requirementsPanel.Children.Add(new Frame
            {
                BackgroundColor = Color.FromHex("#326295"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10),
                HasShadow = false,
                Content = new Label
                {
                    Text = "Password must meet the following requirements:",
                    Style = GetResource<Style>("FormTitleWhite"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                }
            });

            var requirementList = new StackLayout { Spacing = 1 };
            requirementList.Children.Add(CreateRequirementRow("BoolToTooShortStyleImage", "BoolToTooShortStyleLabel", "At least 8 characters long"));
            requirementList.Children.Add(CreateRequirementRow("BoolToLowerStyleImage", "BoolToLowerStyleLabel", "At least one lowercase letter"));
            requirementList.Children.Add(CreateRequirementRow("BoolToUpperStyleImage", "BoolToUpperStyleLabel", "At least one uppercase letter"));
            requirementList.Children.Add(CreateRequirementRow("BoolToSpecialStyleImage", "BoolToSpecialStyleLabel", "At least one special character"));
            requirementList.Children.Add(CreateRequirementRow("BoolToNumberStyleImage", "BoolToNumberStyleLabel", "At least one number"));
            requirementsPanel.Children.Add(requirementList);

            var resetButton = new Button
            {
                AutomationId = "ResetButton",
                Text = "Reset Password",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("ButtonBlue")
            };
            resetButton.SetBinding(Button.CommandProperty, new Binding("ResetPasswordCommand"));

            var cancelButton = new Button
            {
                AutomationId = "cancelButton",
                Text = "Cancel",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("ButtonBlue")
            };
            cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelCommand"));

            var passwordFields = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 15),
                Spacing = 10
            };
            passwordFields.Children.Add(requirementsPanel);
            passwordFields.Children.Add(PasswordControl);
            passwordFields.Children.Add(CreateFieldTitle("CONFIRM PASSWORD"));
            passwordFields.Children.Add(ConfirmPasswordControl);
            passwordFields.Children.Add(CreateFieldTitle("DOB"));
            passwordFields.Children.Add(DatePickerControl);
            passwordFields.Children.Add(CreateFieldTitle("SSN (full)"));
            passwordFields.Children.Add(SSNControl);
            passwordFields.Children.Add(resetButton);
            passwordFields.Children.Add(cancelButton);

            var form = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(5)
            };
            Grid.SetRow(form, 0);
            form.Children.Add(CreateFieldTitle("EMAIL ADDRESS"));
            form.Children.Add(EmailControl);
            form.Children.Add(CreateFieldTitle("VERIFICATION CODE"));
            form.Children.Add(VerificationControl);
            form.Children.Add(CreateFieldTitle("PASSWORD"));
            form.Children.Add(passwordFields);

            var formGrid = new Grid { Margin = new Thickness(20, 10, 20, 5) };
            formGrid.Children.Add(form);

            var page = new StackLayout { Padding = new Thickness(0, 0, 0, 20) };
            page.Children.Add(new Image
            {
                Style = GetResource<Style>("CompanyLogo"),
                Aspect = Aspect.AspectFill
            });
            page.Children.Add(new Label
            {
                Text = "Reset Password - Step 2 of 2",
                Style = GetResource<Style>("AuthenticationHeader")
            });
            page.Children.Add(formGrid);

            var scrollView = new ScrollView { Content = page };
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));

            Container = new StackLayout { Padding = new Thickness(2) };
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

            ActivityContainer = new Grid { Padding = new Thickness(12) };
            ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, -1, -1));
            ActivityContainer.Children.Add(new Frame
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
            });

            var activityIndicator = new ActivityIndicator
            {
                Style = GetResource<Style>("ActivityIndicator"),
                HeightRequest = 60,
                WidthRequest = new OnPlatform<double> { iOS = 60, Android = 60, WinPhone = 400 }
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.TwoWay));

            Activity = new Grid { Padding = new Thickness(12) };
            Activity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
            AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, -1, -1));
            Activity.Children.Add(activityIndicator);

            var root = new AbsoluteLayout { BackgroundColor = Color.White };
            root.Children.Add(scrollView);
            root.Children.Add(Container);
            root.Children.Add(ActivityContainer);
            root.Children.Add(Activity);

            Content = root;
        }

        private static ResourceDictionary CreateResources()
        {
            // The converter keys added here must match the keys passed to CreateRequirementRow, or
            // GetResource returns null and that row binds with no converter.
            var resources = new ResourceDictionary();
            // The label style reads this entry through DynamicResource, giving size 10 on iOS, 12
            // on Android and Micro on WinPhone.
            resources.Add("FontSizeSmall", new OnPlatform<Font>
            {
                iOS = Font.SystemFontOfSize(10),
                Android = Font.SystemFontOfSize(12),
                WinPhone = Font.SystemFontOfSize(NamedSize.Micro)
            });

            // Each image converter pairs an error-icon style as FalseObject with a success-icon
            // style as TrueObject. The five entries differ only in converter type, one per
            // password rule.
            resources.Add("BoolToLowerStyleImage", new BooleanToLowerCaseConverter<Style>
            {
                FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
            });
            resources.Add("BoolToUpperStyleImage", new BooleanToUpperCaseConverter<Style>
            {
                FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
            });
            resources.Add("BoolToNumberStyleImage", new BooleanToNumberCaseConverter<Style>
            {
                FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
            });
            resources.Add("BoolToSpecialStyleImage", new BooleanToSpecialCaseConverter<Style>
            {
                FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
            });
            resources.Add("BoolToTooShortStyleImage", new BooleanToLengthConverter<Style>
            {
                FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
                TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
            });

            // The label converters follow the image ones, pairing a red text style with a green
            // one.
            resources.Add("BoolToLowerStyleLabel", new BooleanToLowerCaseConverter<Style>
            {
                FalseObject = CreateValidatorLabelStyle(Color.Red),
                TrueObject = CreateValidatorLabelStyle(Color.Green)
            });
            resources.Add("BoolToUpperStyleLabel", new BooleanToUpperCaseConverter<Style>
            {
                FalseObject = CreateValidatorLabelStyle(Color.Red),
                TrueObject = CreateValidatorLabelStyle(Color.Green)
            });
            resources.Add("BoolToNumberStyleLabel", new BooleanToNumberCaseConverter<Style>
            {
                FalseObject = CreateValidatorLabelStyle(Color.Red),
                TrueObject = CreateValidatorLabelStyle(Color.Green)
            });
            resources.Add("BoolToSpecialStyleLabel", new BooleanToSpecialCaseConverter<Style>
            {
                FalseObject = CreateValidatorLabelStyle(Color.Red),
                TrueObject = CreateValidatorLabelStyle(Color.Green)
            });
            resources.Add("BoolToTooShortStyleLabel", new BooleanToLengthConverter<Style>
            {
                FalseObject = CreateValidatorLabelStyle(Color.Red),
                TrueObject = CreateValidatorLabelStyle(Color.Green)
            });
            return resources;
        }

        private static Style CreateValidatorImageStyle(ImageSource source)
        {
            // HeightRequest takes the value 20d so that it matches the double type of the
            // property.
            var style = new Style(typeof(Image));
            style.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d });
            style.Setters.Add(new Setter { Property = Image.SourceProperty, Value = source });
            return style;
        }

        private static Style CreateValidatorLabelStyle(Color textColor)
        {
            var style = new Style(typeof(Label));
            // DynamicResource makes the font resolve from the FontSizeSmall entry at run time
            // instead of when this style is built.
            style.Setters.Add(new Setter { Property = Label.FontProperty, Value = new DynamicResource("FontSizeSmall") });
            style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = textColor });
            return style;
        }

        private Label CreateFieldTitle(string text)
        {
            // FormTitleGray is not in the page dictionary, so GetResource finds it in the
            // application resources.
            return new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Start,
                Style = GetResource<Style>("FormTitleGray")
            };
        }

        private StackLayout CreateRequirementRow(string imageStyleKey, string labelStyleKey, string text)
        {
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // This binds the image's Style to the validator's strength member, and the converter
            // under imageStyleKey picks the style. For example, "BoolToLowerStyleImage" resolves
            // to the BooleanToLowerCaseConverter built in CreateResources.
            image.SetBinding(VisualElement.StyleProperty, new Binding("strength", converter: GetResource<IValueConverter>(imageStyleKey), source: PasswordValidator));

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = text,
                TextColor = Color.Red
            };
            // The label's style is bound the same way, through the matching label converter.
            label.SetBinding(VisualElement.StyleProperty, new Binding("strength", converter: GetResource<IValueConverter>(labelStyleKey), source: PasswordValidator));

            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(image);
            row.Children.Add(label);
            return row;
        }

        /// <summary>
        /// Lookup goes to the page Resources first, then Application.Current.Resources, and returns
        /// default(T) if neither has the key.
        /// </summary>
        private T GetResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                // The cast throws InvalidCastException if the stored value is not a T.
                return (T)value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }
            // For styles and converters the result here is null. That leaves the element unstyled,
            // or the binding unconverted.
            return default(T);
        }
    }
}
