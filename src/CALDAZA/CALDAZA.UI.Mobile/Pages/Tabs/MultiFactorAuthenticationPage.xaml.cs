/*
 * Drives a Xamarin.Forms settings page where the user turns multi-factor authentication on or off
 * with a radio choice, and picks email, mobile phone or both as channels with two switches. All
 * state lives in a MultiFactorAuthenticationPageModel that is the binding context. The code-behind
 * reacts to taps and toggle events, updates the model's preference objects and switches, and calls
 * RadioBtnChange to keep the radio choice in step. Turning off the last active channel goes
 * through a confirmation dialog. Users the model marks as registered after the MFA launch get an
 * OK-only dialog instead, which reverts the change. While visible, the page also subscribes to
 * mailbox and announcement messages and loads an announcement carousel in the background.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Pages.Settings;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using MessagingCenter = Xamarin.Forms.MessagingCenter;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiFactorAuthenticationPage : ContentPage
    {
        /// <summary>
        /// The one page model shared by every handler here; it holds the email and phone preference
        /// models, the modified and selected flags, and the radio state that the dialog callbacks
        /// read after the user answers.
        /// </summary>
        private readonly MultiFactorAuthenticationPageModel _localViewModal;
        public ICommand RadiobtnCommand { get; set; }

        /// <summary>
        /// Alert texts: each info-tap handler sends one of them through AlertHandler, and the two
        /// dialogs use the disable and at-least-one messages with PAGE_TITLE as their title.
        /// </summary>
        private const string
            ALERT_MSG_DISABLE_CONFIRM_POPUP = "You are disabling multi-factor authentication by not selecting either \"Email\" or \"Mobile Phone\". Please confirm you would like to proceed?",
            TIP_TWO_FA_ENABLE_HELP_TEXT = "Tip: We recommend that you select and verify both phone and email, in the event that you lose access to either your email address or mobile phone.",
            TIP_TWO_FA_EMAIL_NOT_VERIFIED_HELP_TEXT = "This option is disabled because your email is not verified.",
            TIP_TWO_FA_PHONE_NOT_VERIFIED_HELP_TEXT = "This option is disabled because your phone number is not verified.",
            TIP_TWO_EMAIL_ENABLED_HELP_TEXT = "Un-select this checkbox to disable email as multi-factor authentication option.",
            TIP_TWO_EMAIL_DISABLED_HELP_TEXT = "Select this checkbox to enable email as multi-factor authentication option.",
            TIP_TWO_PHONE_ENABLED_HELP_TEXT = "Un-select this checkbox to disable mobile phone number as multi-factor authentication option.",
            TIP_TWO_PHONE_DISABLED_HELP_TEXT = "Select this checkbox to enable mobile phone number as multi-factor authentication option.",
            TIP_TWO_FA_PHONE_NOT_AVAILABLE_HELP_TEXT = "This option is disabled because your mobile phone number is not available in our record.",
            ALERT_MSG_ATLEAST_ONE_MFA_REQ = "Atleast one multi-factor authentication method is required. Please select either \"Email\" or \"Mobile Phone\".",
            PAGE_TITLE = "Multi-Factor Authentication";

        public MultiFactorAuthenticationPage()
        {
            InitializeComponent();

            // Keeps the page content inside the iOS safe area so it is not drawn under the status
            // bar or home indicator.
            On<iOS>().SetUseSafeArea(true);

            // The model receives this page's Navigation; binding to the same instance means XAML
            // bindings and the code-behind read and write the same flags.
            _localViewModal = new MultiFactorAuthenticationPageModel(Navigation);
            BindingContext = _localViewModal;

            // Runs on every appearance, not once, so each return to the page is reported as a page
            // view.
            this.Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Multi-Factor Authentication Page");
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the unsubscribe calls in OnDisappearing; removing either side leaves the
            // subscriptions unbalanced across repeated visits.
            _localViewModal.SubscribeMailboxNotification();
            _localViewModal.SubscribeAnnouncementPopupMessage();
            // Mail notifications and announcements are only fetched while the model's Loaded flag
            // is true; RadioToggleContinue clears that flag.
            if(!_localViewModal.Loaded){
                return;
            }

            // Loading runs on a background thread so the page appears without waiting; mail
            // notifications finish first, then the announcement result decides whether the
            // carousel is built.
            Task.Run(async () =>
            {
                await _localViewModal.LoadMailNotification();
                _localViewModal.IsAnnouncementReadyToLoadCarousel = await _localViewModal.LoadAnnouncements();
                // The container's children and the bound model properties are changed on the UI
                // thread, because this lambda runs off the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    if(_localViewModal.IsAnnouncementReadyToLoadCarousel)
                    {
                        var getData = _localViewModal.AnnouncementDetails;
                        // Clearing first stops carousels from stacking up when the page appears
                        // more than once; the new view is given the announcement count.
                        AnnouncementCarouselContainer.Children.Clear();
                        AnnouncementCarouselContainer.Children.Add(new AnnouncementCarouselView(_localViewModal.AnnouncementDetails.Count));
                        // The session remembers whether the banner was collapsed. Expanded uses
                        // height 60 and a down arrow and sends true to start the carousel;
                        // collapsed uses height 21 and an up arrow and sends false.
                        if (!_localViewModal.ObjSessionModel.IsAnnouncementCollabsed)
                        {
                            _localViewModal.AnnouncementIsExpanded = true;
                            _localViewModal.AnnouncementLayoutHeight = 60;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.DownArrowWhite;
                            // The sender is the string "StartAnnouncementCarousel" and the message
                            // is "isStartAnnouncementCarousel"; a subscriber only receives it if
                            // it uses the same pair with a bool argument.
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", true);
                        }
                        else
                        {
                            _localViewModal.AnnouncementIsExpanded = false;
                            _localViewModal.AnnouncementLayoutHeight = 21;
                            _localViewModal.AnnouncementStateIcon = ImageConstants.UpArrowWhite;
                            MessagingCenter.Send<string, bool>("StartAnnouncementCarousel", "isStartAnnouncementCarousel", false);
                        }
                    }
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _localViewModal.UnsubscribeMailboxNotification();
            _localViewModal.UnsubscribeAnnouncementPopupMessage();
        }

        private void MyAccountNavigation_Tapped(object sender, EventArgs e)
        {
            // Pushed without a navigation bar and without animation, which is the second PushAsync
            // argument false.
            var myAccountPage = new MyAccountPage();
            NavigationPage.SetHasNavigationBar(myAccountPage, false);
            Navigation.PushAsync(myAccountPage, false);
        }

        private void PhoneInfo_Tapped(object sender, EventArgs e)
        {
            // Opens the configured web home URL through the platform's URI handler, outside the
            // app.
            Device.OpenUri(new Uri(ApplicationConfig.WebHomeUrl));
        }

        /// <summary>
        /// Set on the first Toggled event of the matching switch; until then the toggle handler
        /// ignores events.
        /// </summary>
        public bool IsPhonePreferenceLoaded { get; set; }
        public bool IsEmailPreferenceLoaded { get; set; }

        /// <summary>
        /// Handles the email switch. With e.Value true it marks email selected and enables the
        /// radio choice. With false it acts only when phone is not an active option (phone model
        /// null, unverified or disabled), because no channel would then be left, and it opens one
        /// of the two dialogs. If phone is still active, only the modified flags change.
        /// </summary>
        private void EmailUserPreference_Toggled(object sender, ToggledEventArgs e)
        {
            // The first Toggled event this handler sees is skipped and only arms the flag, so that
            // first event never opens a dialog.
            if (IsEmailPreferenceLoaded)
            {
                // Recording which switch changed tells the dialog callbacks which model to update
                // or revert; the other flag is cleared so only one is set at a time.
                _localViewModal.IsEmailUserPreferenceModified = true;
                _localViewModal.IsPhoneUserPreferenceModified = false;

                if (e.Value)
                {
                    _localViewModal.IsEmailUserPreferenceSelected = true;
                    _localViewModal.RadioBtnChange("enabled");
                }
                else if(!e.Value)
                {
                    if (_localViewModal.PhoneUserPreferenceModel == null || !_localViewModal.PhoneUserPreferenceModel.Verified
                                        || (_localViewModal.PhoneUserPreferenceModel != null && _localViewModal.PhoneUserPreferenceModel.Verified && !_localViewModal.PhoneUserPreferenceModel.Enabled))
                    {
                        _localViewModal.IsEmailUserPreferenceSelected = false;
                        // When the radio flow has already asked for confirmation,
                        // RadioToggleContinue sets this flag so the switch-off caused by that
                        // answer does not ask again; in this branch the flag is reset whether or
                        // not the dialog was skipped.
                        if (!IsRadioToggleChangeForEmail)
                        {
                            // Users marked as registered after the MFA launch may not end up with
                            // no channel, so they get the OK-only dialog, which turns the channel
                            // back on.
                            if (_localViewModal.IsUserRegisteredAfterMFALaunch)
                            {
                                OpenDialogForNoAccessToMFADisable();
                            }
                            else
                            {
                                confirmDialogForMFADisable("toggle_btn");
                            }
                        }
                        IsRadioToggleChangeForEmail = false;
                    }
                }
            }
            if (!IsEmailPreferenceLoaded)
            {
                IsEmailPreferenceLoaded = true;
            }
        }
        /// <summary>
        /// Mirror of the email handler with the two models swapped. Example: with email verified
        /// and enabled, switching phone off only flips the modified flags; with email unverified,
        /// the phone selection flag goes false and a dialog opens.
        /// </summary>
        private void PhoneUserPreference_Toggled(object sender, ToggledEventArgs e)
        {
            if (IsPhonePreferenceLoaded)
            {
                _localViewModal.IsPhoneUserPreferenceModified = true;
                _localViewModal.IsEmailUserPreferenceModified = false;

                if (e.Value)
                {
                    _localViewModal.IsPhoneUserPreferenceSelected = true;
                    _localViewModal.RadioBtnChange("enabled");
                }
                else if(!e.Value)
                {                    
                    if (_localViewModal.EmailUserPreferenceModel == null || !_localViewModal.EmailUserPreferenceModel.Verified
                                        || (_localViewModal.EmailUserPreferenceModel != null && _localViewModal.EmailUserPreferenceModel.Verified && !_localViewModal.EmailUserPreferenceModel.Enabled))
                    {
                        _localViewModal.IsPhoneUserPreferenceSelected = false;
                        // Set by RadioToggleContinue before the radio-driven confirmation, so the
                        // switch changes made by that dialog's answer do not open a second dialog.
                        if (!IsRadioToggleChangeForPhone)
                        {
                            if (_localViewModal.IsUserRegisteredAfterMFALaunch)
                            {
                                OpenDialogForNoAccessToMFADisable();
                            }
                            else
                            {
                                confirmDialogForMFADisable("toggle_btn");
                            }
                        }
                        IsRadioToggleChangeForPhone = false;
                    }
                }
            }
            if (!IsPhonePreferenceLoaded)
            {
                IsPhonePreferenceLoaded = true;
            }
        }
        private void Enable_MFA_Tip_Tapped(object sender, EventArgs e)
        {
            AlertHandler.Instance.SendMessage(new AlertModel
            {
                Title = string.Empty,
                Message = TIP_TWO_FA_ENABLE_HELP_TEXT
            });
        }
        private void Email_Verified_Status_Tapped(object sender, EventArgs e)
        {
            // The hint describes what toggling would do, so it depends on the email model's
            // current Enabled value.
            if (_localViewModal.EmailUserPreferenceModel.Enabled)
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = string.Empty,
                    Message = TIP_TWO_EMAIL_ENABLED_HELP_TEXT
                });
            }
            else
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = string.Empty,
                    Message = TIP_TWO_EMAIL_DISABLED_HELP_TEXT
                });
            }
        }
        private void Email_Not_Verified_Status_Tapped(object sender, EventArgs e)
        {
            AlertHandler.Instance.SendMessage(new AlertModel
            {
                Title = string.Empty,
                Message = TIP_TWO_FA_EMAIL_NOT_VERIFIED_HELP_TEXT
            });
        }
        private void Phone_Verified_Status_Tapped(object sender, EventArgs e)
        {
            // Same choice as for email, based on the phone model's Enabled value.
            if (_localViewModal.PhoneUserPreferenceModel.Enabled)
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = string.Empty,
                    Message = TIP_TWO_PHONE_ENABLED_HELP_TEXT
                });
            }
            else
            {
                AlertHandler.Instance.SendMessage(new AlertModel
                {
                    Title = string.Empty,
                    Message = TIP_TWO_PHONE_DISABLED_HELP_TEXT
                });
            }
        }
        private void Phone_Not_Verified_Status_Tapped(object sender, EventArgs e)
        {
            AlertHandler.Instance.SendMessage(new AlertModel
            {
                Title = string.Empty,
                Message = TIP_TWO_FA_PHONE_NOT_VERIFIED_HELP_TEXT
            });
        }
        private void Phone_Not_Available_Tapped(object sender, EventArgs e)
        {
            AlertHandler.Instance.SendMessage(new AlertModel
            {
                Title = string.Empty,
                Message = TIP_TWO_FA_PHONE_NOT_AVAILABLE_HELP_TEXT
            });
        }

        /// <summary>
        /// Declared async void because it is an event handler; the expand and collapse work is
        /// awaited inside LoadAboutContent.
        /// </summary>
        private async void AboutTitle_Clicked(object sender, EventArgs e)
        {
            await LoadAboutContent();
        }
        private async Task LoadAboutContent()
        {
            // AboutIsExpanding guards against re-entry: taps that arrive while an animation runs
            // are ignored until the flag is cleared at the end.
            if (!_localViewModal.AboutIsExpanding)
            {
                _localViewModal.AboutIsExpanding = true;
                // The target height is the measured inner content, while the animation drives
                // HeightRequest of the outer layout; for example, content 180 high animates the
                // layout from 180 to 0 or from 0 to 180.
                var heightValue = AboutExpandableContent.Height;

                if (_localViewModal.AboutIsExpanded)
                {
                    // Collapsing fades the layout out first and only then shrinks it, in 16 ms
                    // steps over 250 ms under the animation name "ExpandSize".
                    Animation animation = new Animation(v => AboutExpandableLayout.HeightRequest = v, heightValue, 0);
                    await AboutExpandableLayout.FadeTo(0, 250);
                    animation.Commit(this, "ExpandSize", 16, 250);
                }

                else
                {
                    // Expanding starts the height animation without awaiting it, so the growth and
                    // the 250 ms fade-in run at the same time.
                    Animation animation = new Animation(v => AboutExpandableLayout.HeightRequest = v, 0, heightValue);
                    animation.Commit(this, "ExpandSize", 16, 250);
                    await AboutExpandableLayout.FadeTo(1, 250);
                }
                // State and icon flip only after both animations have started, so AboutIsExpanded
                // describes the state just reached.
                _localViewModal.AboutIsExpanded = !_localViewModal.AboutIsExpanded;
                _localViewModal.AboutStateIcon = _localViewModal.AboutIsExpanded ? ImageConstants.IcFilterArrowUp : ImageConstants.IcFilterArrowDown;
                _localViewModal.AboutIsExpanding = false;
            }
        }

        /// <summary>
        /// Set by RadioToggleContinue before the disable confirmation and reset by the matching
        /// toggle handler after it skips its own dialog.
        /// </summary>
        public bool IsRadioToggleChangeForPhone { get; set; }
        public bool IsRadioToggleChangeForEmail { get; set; }

        /// <summary>
        /// Both radio taps first let the model apply the choice; RadioToggleContinue then reads the
        /// resulting SelectedTwoFAPreference.
        /// </summary>
        private void Enable_Tapped(object sender, EventArgs e)
        {
            _localViewModal.RadioBtnChange("enabled");
            RadioToggleContinue();
        }
        private void Disable_Tapped(object sender, EventArgs e)
        {
            _localViewModal.RadioBtnChange("disabled");
            RadioToggleContinue();
        }
        /// <summary>
        /// Reconciles the radio choice with the switches. When MFA ends up off, it marks
        /// Is2FAPreferenceDisabled; if Loaded is false, it also arms both skip flags and asks for
        /// confirmation. When MFA is on, it turns on every channel whose model is verified: for
        /// example, email verified and phone null turns on only the email switch. Loaded is cleared
        /// last in both cases.
        /// </summary>
        private void RadioToggleContinue()
        {
            if (!_localViewModal.SelectedTwoFAPreference)
            {
                if (!_localViewModal.Loaded)
                {
                    IsRadioToggleChangeForPhone = true;
                    IsRadioToggleChangeForEmail = true;
                    confirmDialogForMFADisable("radio_btn");
                }
                _localViewModal.Is2FAPreferenceDisabled = true;
            }
            else
            {
                _localViewModal.Is2FAPreferenceDisabled = false;
                if (_localViewModal.EmailUserPreferenceModel != null && _localViewModal.EmailUserPreferenceModel.Verified)
                {
                    _localViewModal.EmailUserPreferenceModel.Enabled = true;
                    // If the switch was off, setting IsToggled raises the email Toggled handler
                    // with true, which marks email selected and calls RadioBtnChange("enabled")
                    // again.
                    EmailToggle.IsToggled = true;
                }

                if (_localViewModal.PhoneUserPreferenceModel != null && _localViewModal.PhoneUserPreferenceModel.Verified)
                {
                    _localViewModal.PhoneUserPreferenceModel.Enabled = true;
                    PhoneToggle.IsToggled = true;
                }
            }
            _localViewModal.Loaded = false;
        }

        /*Common Confirm Message Popup Method*/
        public async Task ConfirmMessage(string title, string message, string buttonText, string CancelbuttonText, Action afterHideCallback, Action CancelHideCallback = null)
        {
            // DisplayAlert returns true for the accept button and false for cancel; the chosen
            // callback runs after the alert is dismissed.
            bool IsYesPressed = await Application.Current.MainPage.DisplayAlert(title, message, buttonText, CancelbuttonText);
            if (IsYesPressed)
            {
                afterHideCallback?.Invoke();
            }
            else
            {
                CancelHideCallback?.Invoke();
            }
        }

        /*Common Confirm Message Popup Method for One Button*/
        public async Task ConfirmMessage(string title, string message, string buttonText, Action afterHideCallback)
        {
            // One-button variant: it awaits dismissal and then runs the callback, so there is no
            // choice to distinguish.
            await Application.Current.MainPage.DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }

        /// <summary>
        /// caller is "radio_btn" from RadioToggleContinue or "toggle_btn" from the switch handlers,
        /// and any other value is handled like "toggle_btn". Yes applies the disable; No undoes
        /// whatever opened the prompt.
        /// </summary>
        public async void confirmDialogForMFADisable(string caller)
        {
            await ConfirmMessage(PAGE_TITLE, ALERT_MSG_DISABLE_CONFIRM_POPUP, StringResources.YES, StringResources.NO, new Action(() =>
            {
                // IsBusy is the page's busy flag; it is raised for the duration of each callback.
                IsBusy = true;

                if (caller== "radio_btn")
                {
                    // Confirmed from the radio: set the radio to disabled and turn off both models
                    // and switches. Because RadioToggleContinue armed the skip flags, the Toggled
                    // events raised here do not open another dialog.
                    _localViewModal.RadioBtnChange("disabled");
                    _localViewModal.EmailUserPreferenceModel.Enabled = false;
                    _localViewModal.PhoneUserPreferenceModel.Enabled = false;
                    EmailToggle.IsToggled = false;
                    PhoneToggle.IsToggled = false;
                    IsBusy = false;
                }
                else if (_localViewModal.IsPhoneUserPreferenceModified)
                {
                    // Confirmed from the phone switch: the model takes the selection the phone
                    // handler set to false before opening the dialog. The radio goes off only if
                    // email is not an active option either.
                    _localViewModal.PhoneUserPreferenceModel.Enabled = _localViewModal.IsPhoneUserPreferenceSelected;
                    if (!_localViewModal.PhoneUserPreferenceModel.Enabled
                        && (_localViewModal.EmailUserPreferenceModel == null
                        || (_localViewModal.EmailUserPreferenceModel != null && !_localViewModal.EmailUserPreferenceModel.Verified)
                        || (_localViewModal.EmailUserPreferenceModel != null && _localViewModal.EmailUserPreferenceModel.Verified && !_localViewModal.EmailUserPreferenceModel.Enabled)))
                    {
                        _localViewModal.RadioBtnChange("disabled");
                    }
                }
                else if (_localViewModal.IsEmailUserPreferenceModified)
                {
                    // Same rule for email: the radio goes off only when the phone model is null,
                    // unverified or disabled.
                    _localViewModal.EmailUserPreferenceModel.Enabled = _localViewModal.IsEmailUserPreferenceSelected;
                    if (!_localViewModal.EmailUserPreferenceModel.Enabled)
                    {
                        if ((_localViewModal.PhoneUserPreferenceModel == null)
                             || (_localViewModal.PhoneUserPreferenceModel != null && !_localViewModal.PhoneUserPreferenceModel.Verified)
                             || (_localViewModal.PhoneUserPreferenceModel != null && _localViewModal.PhoneUserPreferenceModel.Verified && !_localViewModal.PhoneUserPreferenceModel.Enabled))
                        {
                            _localViewModal.RadioBtnChange("disabled");
                        }
                    }
                }
                _localViewModal.IsPhoneUserPreferenceModified = false;
                _localViewModal.IsPhoneUserPreferenceModified = false;
                _localViewModal.Is2FAPreferenceDisabled = false;
                IsBusy = false;
            }), new Action(() =>
            {
                IsBusy = true;

                if (caller == "radio_btn")
                {
                    // Declined from the radio: restore the enabled choice and turn every verified
                    // channel back on, as RadioToggleContinue does when MFA is selected.
                    _localViewModal.Is2FAPreferenceDisabled = false;
                    _localViewModal.RadioBtnChange("enabled");

                    if (_localViewModal.EmailUserPreferenceModel != null && _localViewModal.EmailUserPreferenceModel.Verified)
                    {
                        _localViewModal.EmailUserPreferenceModel.Enabled = true;
                        EmailToggle.IsToggled = true;
                    }

                    if (_localViewModal.PhoneUserPreferenceModel != null && _localViewModal.PhoneUserPreferenceModel.Verified)
                    {
                        _localViewModal.PhoneUserPreferenceModel.Enabled = true;
                        PhoneToggle.IsToggled = true;
                    }
                }
                else
                {
                    // Declined from a switch: turn the changed channel back on, which fires its
                    // Toggled handler with true. The radio is re-enabled only if it had been
                    // marked disabled.
                    if (_localViewModal.IsPhoneUserPreferenceModified)
                    {
                        _localViewModal.PhoneUserPreferenceModel.Enabled = true;
                        PhoneToggle.IsToggled = true;
                    }
                    if (_localViewModal.IsEmailUserPreferenceModified)
                    {
                        _localViewModal.EmailUserPreferenceModel.Enabled = true;
                        EmailToggle.IsToggled = true;
                    }
                    if (_localViewModal.Is2FAPreferenceDisabled)
                    {
                        _localViewModal.RadioBtnChange("enabled");
                    }
                }
                _localViewModal.IsPhoneUserPreferenceModified = false;
                _localViewModal.IsPhoneUserPreferenceModified = false;
                _localViewModal.Is2FAPreferenceDisabled = false;
                IsBusy = false;
            }));
        }

        /// <summary>
        /// Used instead of the disable confirmation for users registered after the MFA launch. Its
        /// only button is OK, and the callback reverts the change the same way the No branch of
        /// confirmDialogForMFADisable does for switches.
        /// </summary>
        public async void OpenDialogForNoAccessToMFADisable()
        {
            await ConfirmMessage(PAGE_TITLE, ALERT_MSG_ATLEAST_ONE_MFA_REQ, StringResources.ALERT_BUTTON_OK, new Action(() =>
            {
                IsBusy = true;
                if (_localViewModal.IsPhoneUserPreferenceModified)
                {
                    _localViewModal.PhoneUserPreferenceModel.Enabled = true;
                    PhoneToggle.IsToggled = true;
                }
                if (_localViewModal.IsEmailUserPreferenceModified)
                {
                    _localViewModal.EmailUserPreferenceModel.Enabled = true;
                    EmailToggle.IsToggled = true;
                }
                if (_localViewModal.Is2FAPreferenceDisabled)
                {
                    _localViewModal.RadioBtnChange("enabled");
                }
                _localViewModal.IsPhoneUserPreferenceModified = false;
                _localViewModal.IsPhoneUserPreferenceModified = false;
                _localViewModal.Is2FAPreferenceDisabled = false;
                IsBusy = false;
            }));
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
