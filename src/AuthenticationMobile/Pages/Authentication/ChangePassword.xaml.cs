/*
 * Builds the change-temporary-password screen in code, binding its entries to the page model's
 * request object, its buttons to the model's commands, and a busy overlay to IsBusy. The
 * requirement rows bind to PasswordValidator, so InitializeComponent creates that behavior before
 * building them. Styles are looked up first in the page's resources, then in the application's.
 */
using CALDAZA.UI.Mobile.Behaviors;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Authentication;
using System;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
	public partial class ChangePassword : ContentPage, IDisposable
	{
		private Entry EmailControl;
		private EmailValidatorBehavior EmailValidator;
		private Entry TemporaryPasswordControl;
		private Entry PasswordControl;
		private PasswordStrengthValidatorBehavior PasswordValidator;
		private Entry ConfirmPasswordControl;
		private StackLayout Container;
		private Grid ActivityContainer;
		private Grid Activity;

		#region Constructors

		/// <summary>
		/// No binding context is set here, so the bindings stay unresolved until a page model is
		/// assigned.
		/// </summary>
		public ChangePassword()
		{
			InitializeComponent();
		}

		public ChangePassword(ChangePasswordRequest passwordRequest)
		{
			InitializeComponent();
			var pageModel = new ChangePasswordPageModel(passwordRequest);
			BindingContext = pageModel;
			// The returned task is discarded, so the constructor returns before the email address
			// has loaded.
			_ = pageModel.LoadEmailAddress();
		}

		#endregion Constructors

		public void Dispose()
		{
		}

		#region Layout

		private void InitializeComponent()
		{
			Resources = new ResourceDictionary();

			Resources.Add("FontSizeSmall", new OnPlatform<Font>
			{
				iOS = Font.SystemFontOfSize(10),
				Android = Font.SystemFontOfSize(12),
				WinPhone = Font.SystemFontOfSize(NamedSize.Micro)
			});

			Resources.Add("BoolToLowerStyleImage", new BooleanToLowerCaseConverter<Style>
			{
				FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
				TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
			});
			Resources.Add("BoolToUpperStyleImage", new BooleanToUpperCaseConverter<Style>
			{
				FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
				TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
			});
			Resources.Add("BoolToNumberStyleImage", new BooleanToNumberCaseConverter<Style>
			{
				FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
				TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
			});
			Resources.Add("BoolToSpecialStyleImage", new BooleanToSpecialCaseConverter<Style>
			{
				FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
				TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
			});
			Resources.Add("BoolToTooShortStyleImage", new BooleanToLengthConverter<Style>
			{
				FalseObject = CreateValidatorImageStyle(ImageConstants.ErrorValidatorIcon),
				TrueObject = CreateValidatorImageStyle(ImageConstants.SuccessValidatorIcon)
			});

			Resources.Add("BoolToLowerStyleLabel", new BooleanToLowerCaseConverter<Style>
			{
				FalseObject = CreateValidatorLabelStyle(Color.Red),
				TrueObject = CreateValidatorLabelStyle(Color.Green)
			});
			Resources.Add("BoolToUpperStyleLabel", new BooleanToUpperCaseConverter<Style>
			{
				FalseObject = CreateValidatorLabelStyle(Color.Red),
				TrueObject = CreateValidatorLabelStyle(Color.Green)
			});
			Resources.Add("BoolToNumberStyleLabel", new BooleanToNumberCaseConverter<Style>
			{
				FalseObject = CreateValidatorLabelStyle(Color.Red),
				TrueObject = CreateValidatorLabelStyle(Color.Green)
			});
			Resources.Add("BoolToSpecialStyleLabel", new BooleanToSpecialCaseConverter<Style>
			{
				FalseObject = CreateValidatorLabelStyle(Color.Red),
				TrueObject = CreateValidatorLabelStyle(Color.Green)
			});
			Resources.Add("BoolToTooShortStyleLabel", new BooleanToLengthConverter<Style>
			{
				FalseObject = CreateValidatorLabelStyle(Color.Red),
				TrueObject = CreateValidatorLabelStyle(Color.Green)
			});

			Title = "ChangePassword";
			BackgroundColor = Color.FromHex("#326295");
			NavigationPage.SetHasNavigationBar(this, false);
			Padding = new OnPlatform<Thickness>
			{
				iOS = new Thickness(0, 20, 0, 0),
				Android = new Thickness(0),
				WinPhone = new Thickness(0)
			};

			var root = new AbsoluteLayout { BackgroundColor = Color.White };

			// Scrollable form
			var scroll = new ScrollView();
			AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));

			var page = new StackLayout { Padding = new Thickness(0, 0, 0, 20) };
			page.Children.Add(new Image { Style = FindStyle("CompanyLogo"), Aspect = Aspect.AspectFill });
			page.Children.Add(new Label { Text = "Change Temporary Password", Style = FindStyle("AuthenticationHeader") });

			var grid = new Grid { Margin = new Thickness(20, 10, 20, 5) };
			var form = new StackLayout { Spacing = 5, Margin = new Thickness(5) };
			Grid.SetRow(form, 0);

			form.Children.Add(CreateFormTitle("EMAIL ADDRESS"));
			EmailControl = new Entry
			{
				AutomationId = "RegisteredUsername",
				IsEnabled = false,
				Keyboard = Keyboard.Email,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = FindStyle("TextEntryBlue")
			};
			EmailControl.SetBinding(Entry.TextProperty, "EmailAddress");
			EmailValidator = new EmailValidatorBehavior();
			EmailControl.Behaviors.Add(EmailValidator);
			form.Children.Add(EmailControl);

			form.Children.Add(CreateFormTitle("TEMPORARY PASSWORD"));
			TemporaryPasswordControl = new Entry
			{
				AutomationId = "TemporaryPassword",
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = FindStyle("TextEntryBlue")
			};
			TemporaryPasswordControl.SetBinding(Entry.TextProperty, "ObjChangePasswordRequest.OldPassword");
			form.Children.Add(TemporaryPasswordControl);

			form.Children.Add(CreateFormTitle("NEW PASSWORD"));

			PasswordControl = new Entry
			{
				AutomationId = "NewPassword",
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = FindStyle("TextEntryBlue")
			};
			PasswordControl.SetBinding(Entry.TextProperty, "ObjChangePasswordRequest.NewPassword");
			PasswordValidator = new PasswordStrengthValidatorBehavior();
			PasswordControl.Behaviors.Add(PasswordValidator);

			var passwordSection = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0, 0, 0, 15),
				Spacing = 10
			};

			// Requirements are only shown while the new password has focus
			var requirements = new StackLayout();
			var hideWhenUnfocused = new DataTrigger(typeof(StackLayout))
			{
				Binding = new Binding("IsFocused", source: PasswordControl),
				Value = "False"
			};
			hideWhenUnfocused.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			requirements.Triggers.Add(hideWhenUnfocused);

			requirements.Children.Add(new Frame
			{
				BackgroundColor = Color.FromHex("#326295"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(10),
				HasShadow = false,
				Content = new Label
				{
					Text = "Password must meet the following requirements:",
					Style = FindStyle("FormTitleWhite"),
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
			requirements.Children.Add(requirementList);

			passwordSection.Children.Add(requirements);
			passwordSection.Children.Add(PasswordControl);

			passwordSection.Children.Add(CreateFormTitle("CONFIRM PASSWORD"));
			ConfirmPasswordControl = new Entry
			{
				AutomationId = "ConfirmPassword",
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = FindStyle("TextEntryBlue")
			};
			ConfirmPasswordControl.SetBinding(Entry.TextProperty, "ObjChangePasswordRequest.ConfirmPassword");
			passwordSection.Children.Add(ConfirmPasswordControl);

			var submitButton = new Button
			{
				AutomationId = "SubmitButton",
				Text = "Submit",
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = FindStyle("ButtonBlue")
			};
			submitButton.SetBinding(Button.CommandProperty, "ChangePasswordCommand");
			passwordSection.Children.Add(submitButton);

			var cancelButton = new Button
			{
				AutomationId = "cancelButton",
				Text = "Cancel",
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = FindStyle("ButtonBlue")
			};
			cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
			passwordSection.Children.Add(cancelButton);

			form.Children.Add(passwordSection);
			grid.Children.Add(form);
			page.Children.Add(grid);
			scroll.Content = page;
			root.Children.Add(scroll);

			// Busy overlay
			Container = new StackLayout { Padding = new Thickness(2) };
			Container.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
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

			ActivityContainer = new Grid { Padding = new Thickness(12) };
			ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
			AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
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
			root.Children.Add(ActivityContainer);

			Activity = new Grid { Padding = new Thickness(12) };
			Activity.SetBinding(VisualElement.IsVisibleProperty, "IsBusy", BindingMode.TwoWay);
			AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			var indicator = new ActivityIndicator
			{
				Style = FindStyle("ActivityIndicator"),
				HeightRequest = 60,
				WidthRequest = new OnPlatform<double> { iOS = 60, Android = 60, WinPhone = 400 }
			};
			indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.TwoWay);
			Activity.Children.Add(indicator);
			root.Children.Add(Activity);

			Content = root;
		}

		/// <summary>
		/// Both states get the same 20-unit height and differ only in icon source.
		/// </summary>
		private static Style CreateValidatorImageStyle(ImageSource source)
		{
			var style = new Style(typeof(Image));
			style.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d });
			style.Setters.Add(new Setter { Property = Image.SourceProperty, Value = source });
			return style;
		}

		private static Style CreateValidatorLabelStyle(Color textColor)
		{
			var style = new Style(typeof(Label));
			// FontSizeSmall is the platform-dependent entry added at the start of
			// InitializeComponent.
			style.Setters.Add(new Setter { Property = Label.FontProperty, Value = new Xamarin.Forms.Internals.DynamicResource("FontSizeSmall") });
			style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = textColor });
			return style;
		}

		private Label CreateFormTitle(string text)
		{
			return new Label
			{
				Text = text,
				HorizontalOptions = LayoutOptions.Start,
				Style = FindStyle("FormTitleGray")
			};
		}

		private StackLayout CreateRequirementRow(string imageStyleKey, string labelStyleKey, string text)
		{
			var row = new StackLayout { Orientation = StackOrientation.Horizontal };

			var icon = new Image
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
			// The indexer throws if the key was never added, so every converter key must be
			// registered before rows are built.
			icon.SetBinding(VisualElement.StyleProperty, new Binding("strength", source: PasswordValidator, converter: (IValueConverter)Resources[imageStyleKey]));
			row.Children.Add(icon);

			var label = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Text = text,
				TextColor = Color.Red
			};
			label.SetBinding(VisualElement.StyleProperty, new Binding("strength", source: PasswordValidator, converter: (IValueConverter)Resources[labelStyleKey]));
			row.Children.Add(label);

			return row;
		}

		/// <summary>
		/// This returns null when the key is missing or its value is not a Style.
		/// </summary>
		private Style FindStyle(string key)
		{
			object value;
			if (Resources.TryGetValue(key, out value))
				return value as Style;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;
			return null;
		}

		#endregion Layout
	}
}
