/*
 * Builds the change-username screen in code. It has an email entry with a validator behavior, a
 * submit button, four popups and a busy overlay, all stacked as children of one AbsoluteLayout
 * that becomes the page content. Every changing value comes from bindings by property path on the
 * BindingContext, so it must expose the named properties and commands, such as VerifyCommand,
 * IsBusy and each popup's visibility flag. Later children of the AbsoluteLayout draw over earlier
 * ones, so the popups cover the form and the busy overlay covers everything.
 */
using CALDAZA.UI.Mobile.Behaviors;
using CALDAZA.UI.Mobile.Converter;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CALDAZA.UI.Mobile.Pages.Settings
{
	public partial class ChangeUserNamePage : ContentPage
	{
		private EmailValidatorBehavior EmailValidator;
		private StackLayout AnnouncementCarouselContainer;
		private ContentView popUpAnnouncementMessage;
		private ContentView ShowChangeUserNamePopup;
		private ContentView ShowEmailUpdatePopup;
		private ContentView ShowLogoutNotificationPopup;
		private StackLayout Container;
		private Grid ActivityContainer;
		private Grid Activity;

		/// <summary>
		/// The fields must be created before they are registered in the NameScope. Resources must
		/// be assigned before the announcement label's binding looks up HtmlLabelConverter.
		/// </summary>
		private void InitializeComponent()
		{
			EmailValidator = new EmailValidatorBehavior();
			AnnouncementCarouselContainer = new StackLayout();
			popUpAnnouncementMessage = new ContentView();
			ShowChangeUserNamePopup = new ContentView();
			ShowEmailUpdatePopup = new ContentView();
			ShowLogoutNotificationPopup = new ContentView();
			Container = new StackLayout();
			ActivityContainer = new Grid();
			Activity = new Grid();

			var nameScope = new NameScope();
			NameScope.SetNameScope(this, nameScope);
			((INameScope)nameScope).RegisterName("EmailValidator", EmailValidator);
			((INameScope)nameScope).RegisterName("AnnouncementCarouselContainer", AnnouncementCarouselContainer);
			if (AnnouncementCarouselContainer.StyleId == null) {
				AnnouncementCarouselContainer.StyleId = "AnnouncementCarouselContainer";
			}
			((INameScope)nameScope).RegisterName("popUpAnnouncementMessage", popUpAnnouncementMessage);
			if (popUpAnnouncementMessage.StyleId == null) {
				popUpAnnouncementMessage.StyleId = "popUpAnnouncementMessage";
			}
			((INameScope)nameScope).RegisterName("ShowChangeUserNamePopup", ShowChangeUserNamePopup);
			if (ShowChangeUserNamePopup.StyleId == null) {
				ShowChangeUserNamePopup.StyleId = "ShowChangeUserNamePopup";
			}
			((INameScope)nameScope).RegisterName("ShowEmailUpdatePopup", ShowEmailUpdatePopup);
			if (ShowEmailUpdatePopup.StyleId == null) {
				ShowEmailUpdatePopup.StyleId = "ShowEmailUpdatePopup";
			}
			((INameScope)nameScope).RegisterName("ShowLogoutNotificationPopup", ShowLogoutNotificationPopup);
			if (ShowLogoutNotificationPopup.StyleId == null) {
				ShowLogoutNotificationPopup.StyleId = "ShowLogoutNotificationPopup";
			}
			((INameScope)nameScope).RegisterName("Container", Container);
			if (Container.StyleId == null) {
				Container.StyleId = "Container";
			}
			((INameScope)nameScope).RegisterName("ActivityContainer", ActivityContainer);
			if (ActivityContainer.StyleId == null) {
				ActivityContainer.StyleId = "ActivityContainer";
			}
			((INameScope)nameScope).RegisterName("Activity", Activity);
			if (Activity.StyleId == null) {
				Activity.StyleId = "Activity";
			}

			Resources = new ResourceDictionary {
				{ "HtmlLabelConverter", new HtmlLabelConverter() },
			};
			ControlTemplate = (ControlTemplate)FindStaticResource("NavigationMyAccountHeaderTemplate");
			BackgroundColor = new Color(0.19607843458652496, 0.3843137323856354, 0.5843137502670288, 1);
			Padding = new OnPlatform<Thickness> {
				iOS = new Thickness(0d, 20d, 0d, 0d),
				Android = new Thickness(0d, 0d, 0d, 0d),
				WinPhone = new Thickness(0d, 0d, 0d, 0d),
			};

			var accentColor = new Color(0.19607843458652496, 0.3843137323856354, 0.5843137502670288, 1);

			var newUsernameEntry = new Entry {
				AutomationId = "newUsername",
				Style = (Style)FindStaticResource("TextEntryBlue"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Keyboard = Keyboard.Email,
			};
			newUsernameEntry.SetBinding(Entry.TextProperty, new Binding("ObjCreateUsernameRequest.Email"));
			newUsernameEntry.Behaviors.Add(EmailValidator);

			var submitButton = new Button {
				AutomationId = "VerifyLink",
				Text = "Submit",
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Style = (Style)FindStaticResource("ButtonBlue"),
			};
			submitButton.SetBinding(Button.CommandProperty, new Binding("VerifyCommand"));

			var formScrollView = new ScrollView {
				Content = new StackLayout {
					Orientation = StackOrientation.Vertical,
					Children = {
						new StackLayout {
							Spacing = 10,
							Margin = new Thickness(10),
							Children = {
								new Label {
									Text = "Enter new email address",
									HorizontalOptions = LayoutOptions.Start,
									Style = (Style)FindStaticResource("FormTitleGray"),
								},
								newUsernameEntry,
								submitButton,
							},
						},
					},
				},
			};
			AbsoluteLayout.SetLayoutFlags(formScrollView, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(formScrollView, new Rectangle(0, 0, 1, 1));

			var formGrid = new Grid {
				Padding = new Thickness(2),
				ColumnSpacing = 0,
				RowSpacing = 0,
				BackgroundColor = Color.White,
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
				},
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Star },
				},
				Children = {
					formScrollView,
				},
			};
			AbsoluteLayout.SetLayoutFlags(formGrid, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(formGrid, new Rectangle(0, 0, 1, 1));

			var announcementRow = new RowDefinition();
			announcementRow.SetBinding(RowDefinition.HeightProperty, new Binding("AnnouncementLayoutHeight", BindingMode.TwoWay));
			Grid.SetRow(AnnouncementCarouselContainer, 1);

			var ContainerGrid = new Grid {
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Star },
					announcementRow,
				},
				Children = {
					formGrid,
					AnnouncementCarouselContainer,
				},
			};
			AbsoluteLayout.SetLayoutFlags(ContainerGrid, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(ContainerGrid, new Rectangle(0, 0, 1, 1));

			var announcementLabel = new Label {
				Style = (Style)FindStaticResource("LabelMedium"),
				VerticalTextAlignment = TextAlignment.Center,
			};
			announcementLabel.SetBinding(Label.FormattedTextProperty, new Binding("AnnouncementMessageContent", converter: (IValueConverter)FindStaticResource("HtmlLabelConverter")));
			BuildPopup(popUpAnnouncementMessage, "IsShowAnnouncementMessageContent", "Announcement Message", new StackLayout {
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Spacing = 0,
						BackgroundColor = Color.White,
						Children = {
							announcementLabel,
						},
					},
					new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.End,
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(10, 0, 10, 10),
						BackgroundColor = Color.White,
						Children = {
							CreateActionLabel("OK", FontAttributes.None, LayoutOptions.EndAndExpand, Color.Blue, "AnnouncementMessageContentCommand", "Cancel"),
						},
					},
				},
			});

			var changeUserNameMessage = CreateMessageLabel();
			changeUserNameMessage.FormattedText = new FormattedString {
				Spans = {
					new Span {
						Text = "The email address you are providing, will be used to update the records at CALDAZA and will be used for all future communications",
					},
				},
			};
			BuildPopup(ShowChangeUserNamePopup, "IsShowAknowledgementPopup", "Email Address Update", new StackLayout {
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Spacing = 0,
						BackgroundColor = Color.White,
						Children = {
							changeUserNameMessage,
						},
					},
					new StackLayout {
						VerticalOptions = LayoutOptions.End,
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(0, 10, 0, 10),
						BackgroundColor = Color.White,
						Children = {
							CreateActionLabel("Cancel", FontAttributes.Bold, LayoutOptions.StartAndExpand, Color.Red, "ChangeUserNameAknowledgementCommand", "cancel"),
							CreateActionLabel("OK", FontAttributes.Bold, LayoutOptions.EndAndExpand, accentColor, "ChangeUserNameAknowledgementCommand", "ok"),
						},
					},
				},
			});

			var emailUpdateMessage = CreateMessageLabel();
			emailUpdateMessage.FormattedText = new FormattedString {
				Spans = {
					new Span {
						Text = "CALDAZA's records indicate a different email address than the one you are providing, please choose one of the options below to continue. If you select 'Use' below, the email address held in CALDAZA's systems will become your username for the CALDAZA website. Selecting 'Update' below will allow the new email address to be used for logging in, and will also update CALDAZA's records for all system notifications sent to you in the future.",
					},
				},
			};
			BuildPopup(ShowEmailUpdatePopup, "IsShowEmailUpdatePopup", "Email Address Update", new StackLayout {
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Spacing = 0,
						BackgroundColor = Color.White,
						Children = {
							emailUpdateMessage,
						},
					},
					new StackLayout {
						Orientation = StackOrientation.Vertical,
						Children = {
							CreateEmailOption("OPUSEmailRadioButton", "OPUSEmailAddress", "opusemail"),
							CreateEmailOption("EnteredEmailRadioButton", "EnteredEmailAddress", "enteredemail"),
						},
					},
					new StackLayout {
						VerticalOptions = LayoutOptions.End,
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(0, 10, 0, 10),
						BackgroundColor = Color.White,
						Children = {
							CreateActionLabel("Cancel", FontAttributes.Bold, LayoutOptions.StartAndExpand, Color.Red, "ChangeUserNameEmailUpdateCommand", "cancel"),
							CreateActionLabel("Continue", FontAttributes.Bold, LayoutOptions.EndAndExpand, accentColor, "ChangeUserNameEmailUpdateCommand", "ok"),
						},
					},
				},
			});

			var logoutMessage = CreateMessageLabel();
			logoutMessage.SetBinding(Label.TextProperty, new Binding("LogoutNotificationMessage"));
			BuildPopup(ShowLogoutNotificationPopup, "IsShowLogoutNotificationPopup", "Change Username", new StackLayout {
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Spacing = 0,
						BackgroundColor = Color.White,
						Children = {
							logoutMessage,
						},
					},
					new StackLayout {
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.End,
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(10, 10, 10, 10),
						BackgroundColor = Color.White,
						Children = {
							CreateActionLabel("OK", FontAttributes.Bold, LayoutOptions.EndAndExpand, accentColor, "ConfirmLogoutCommand", "ok"),
						},
					},
				},
			});

			Container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
			Container.Padding = new Thickness(2);
			AbsoluteLayout.SetLayoutFlags(Container, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(Container, new Rectangle(0.5, 0.5, 1.0, 1.0));
			Container.Children.Add(new BoxView {
				Color = Color.Transparent,
				Opacity = 0.4,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			});

			ActivityContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
			ActivityContainer.Padding = new Thickness(12);
			AbsoluteLayout.SetLayoutFlags(ActivityContainer, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(ActivityContainer, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			ActivityContainer.Children.Add(new Frame {
				Opacity = 0.4,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 9,
				WidthRequest = new OnPlatform<double> { iOS = 15, Android = 80, WinPhone = 80 },
				HeightRequest = new OnPlatform<double> { iOS = 15, Android = 80, WinPhone = 80 },
				BackgroundColor = new OnPlatform<Color> {
					iOS = new Color(0, 0, 0, 0.5333333611488342),
					Android = new Color(0, 0, 0, 0.5333333611488342),
					WinPhone = Color.Transparent,
				},
			});

			Activity.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", BindingMode.TwoWay));
			Activity.Padding = new Thickness(12);
			AbsoluteLayout.SetLayoutFlags(Activity, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(Activity, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			var activityIndicator = new ActivityIndicator {
				Style = (Style)FindStaticResource("ActivityIndicator"),
				HeightRequest = 60,
				WidthRequest = new OnPlatform<double> { iOS = 60, Android = 60, WinPhone = 400 },
			};
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.TwoWay));
			Activity.Children.Add(activityIndicator);

			var DesignView = new AbsoluteLayout {
				Children = {
					ContainerGrid,
					popUpAnnouncementMessage,
					ShowChangeUserNamePopup,
					ShowEmailUpdatePopup,
					ShowLogoutNotificationPopup,
					Container,
					ActivityContainer,
					Activity,
				},
			};
			Content = DesignView;
		}

		/// <summary>
		/// Looks in the page's resources first, then the application's, and returns null if neither
		/// has the key. Callers cast the result straight away. For value types such as Color, the
		/// key must exist, because unboxing null throws.
		/// </summary>
		private object FindStaticResource(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value)) {
				return value;
			}
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
				return value;
			}
			return null;
		}

		/// <summary>
		/// Wraps the body in a framed dialog on a translucent full-screen backdrop. The backdrop's
		/// visibility follows the bound flag at isVisiblePath, so the view model shows or hides the
		/// popup by setting that flag.
		/// </summary>
		private void BuildPopup(ContentView popup, string isVisiblePath, string title, StackLayout body)
		{
			popup.BackgroundColor = new Color(0, 0, 0, 0.5333333611488342);
			popup.Margin = new Thickness(0, 0, 0, -20);
			popup.SetBinding(VisualElement.IsVisibleProperty, new Binding(isVisiblePath));
			AbsoluteLayout.SetLayoutBounds(popup, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(popup, AbsoluteLayoutFlags.All);

			// Outer columns and the last row are one unit wide. They hold the left, right and
			// bottom borders, while the star row and column take the rest for the body.
			var popupGrid = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(20, 20, 20, 20),
				BackgroundColor = Color.White,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = new GridLength(1) },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(1) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength(1) },
				},
			};

			var leftBorder = new BoxView {
				Color = (Color)FindStaticResource("AppHeaderColor"),
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			Grid.SetRow(leftBorder, 0);
			Grid.SetColumn(leftBorder, 0);
			// Spans all three rows so the border also runs beside the header.
			Grid.SetRowSpan(leftBorder, 3);
			popupGrid.Children.Add(leftBorder);

			var rightBorder = new BoxView {
				Color = (Color)FindStaticResource("AppHeaderColor"),
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			Grid.SetRow(rightBorder, 0);
			Grid.SetColumn(rightBorder, 2);
			Grid.SetRowSpan(rightBorder, 3);
			popupGrid.Children.Add(rightBorder);

			var bottomBorder = new BoxView {
				Color = (Color)FindStaticResource("AppHeaderColor"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			Grid.SetRow(bottomBorder, 2);
			Grid.SetColumn(bottomBorder, 0);
			// Spans all three columns so the bottom border meets both side borders.
			Grid.SetColumnSpan(bottomBorder, 3);
			popupGrid.Children.Add(bottomBorder);

			var header = new StackLayout {
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = (Color)FindStaticResource("AppHeaderColor"),
				Padding = new Thickness(0),
				Children = {
					new Label {
						Text = title,
						Margin = new Thickness(8, 0, 0, 0),
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						TextColor = Color.White,
						FontSize = new OnPlatform<double> { Android = 20, iOS = 20, WinPhone = 20 },
					},
				},
			};
			// The header fills the top row across all columns, which covers the tops of the side
			// borders in the same colour.
			Grid.SetRow(header, 0);
			Grid.SetColumn(header, 0);
			Grid.SetColumnSpan(header, 3);
			popupGrid.Children.Add(header);

			var content = new StackLayout {
				Padding = new Thickness(5, 5, 10, 5),
				Spacing = 15,
				BackgroundColor = Color.White,
				Children = {
					body,
				},
			};
			Grid.SetRow(content, 1);
			Grid.SetColumn(content, 1);
			popupGrid.Children.Add(content);

			var overlay = new StackLayout {
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(-5, -5, -5, -5),
				Children = {
					popupGrid,
				},
			};
			// Bound to the same flag as the popup, so both hide and show together.
			overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding(isVisiblePath));
			popup.Content = overlay;
		}

		private Label CreateMessageLabel()
		{
			return new Label {
				LineBreakMode = LineBreakMode.WordWrap,
				Style = (Style)FindStaticResource("LabelMedium"),
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
			};
		}

		/// <summary>
		/// Tapping the label runs the command at commandPath with a fixed string parameter. One
		/// command can then serve several buttons; for example, ChangeUserNameAknowledgementCommand
		/// receives "cancel" or "ok".
		/// </summary>
		private static Label CreateActionLabel(string text, FontAttributes fontAttributes, LayoutOptions horizontalOptions, Color textColor, string commandPath, string commandParameter)
		{
			var tapGesture = new TapGestureRecognizer {
				CommandParameter = commandParameter,
			};
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
			var label = new Label {
				Text = text,
				FontAttributes = fontAttributes,
				HorizontalOptions = horizontalOptions,
				TextColor = textColor,
				FontSize = new OnPlatform<double> { Android = 14, iOS = 14, WinPhone = 14 },
			};
			label.GestureRecognizers.Add(tapGesture);
			return label;
		}

		/// <summary>
		/// Builds one radio-style row whose image source and email text come from bindings. A tap
		/// anywhere on the row runs RadiobtnCommand with commandParameter, so both options share
		/// that command and differ only by parameter.
		/// </summary>
		private StackLayout CreateEmailOption(string radioImagePath, string emailPath, string commandParameter)
		{
			var tapGesture = new TapGestureRecognizer {
				CommandParameter = commandParameter,
			};
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RadiobtnCommand"));

			var radioImage = new Image {
				WidthRequest = 20,
				HeightRequest = 20,
			};
			radioImage.SetBinding(Image.SourceProperty, new Binding(radioImagePath));

			var emailLabel = new Label {
				Style = (Style)FindStaticResource("PLabelBBlue"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			emailLabel.SetBinding(Label.TextProperty, new Binding(emailPath));

			var option = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children = {
					radioImage,
					emailLabel,
				},
			};
			// The recognizer sits on the row rather than the image, so taps on the text also
			// select the option.
			option.GestureRecognizers.Add(tapGesture);
			return option;
		}
	}
}
