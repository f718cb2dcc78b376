/*
 * Code-behind for a verification-code page in the forgot-password flow. The constructor builds the
 * XAML layout, adds the settings toolbar, focuses the verification entry and logs that the page
 * opened. The Completed handlers of the entries move keyboard focus from one field to the next,
 * and the date picker drops focus once a date is chosen. While the page is shown, it answers
 * "AlertViewAccessableForCheck" messages by reporting through MessagingCenter whether the back
 * button should be enabled or disabled. OnAppearing subscribes and OnDisappearing unsubscribes, so
 * only a visible page replies.
 */
using CALDAZA.UI.Mobile.IServices;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.ViewModels.Authentication;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    /// <summary>
    /// Forgot password verification page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordVerifyCode : ContentPage, IDisposable
    {
        /// <summary>
        /// Set to the topmost modal page when a check runs while the shell reports an alert, and
        /// read only inside that check.
        /// </summary>
        Page _activeAlert = null;

        public ForgotPasswordVerifyCode()
        {
            // Must run before the lines below, because they use the named controls it creates.
            InitializeComponent();
            ToolbarHelper.SetSettingsMenu(this);
            VerificationControl.Focus();
            PasswordControl.Focused += PasswordControl_Focused;
            CALDAZA.UI.Mobile.Utilities.SerilogUtility.Debug("Verification code entry page has been opened.", null);
        }

        private void PasswordControl_Focused(object sender, FocusEventArgs e)
        {
            Task.Delay(1);
        }

        protected override void OnAppearing()
        {
            // For example, if the shell's DisplayAlert is true and one modal page is open, the top
            // page is stored and BackButtonDisabled is sent at once. If DisplayAlert is false and
            // no modal page is open, the main-thread recount finds 0 and sends BackButtonEnable.
            // If DisplayAlert is false and one modal page is open, it sends BackButtonDisabled.
            MessagingCenter.Subscribe(this, "AlertViewAccessableForCheck", (Action<string>)((message) =>
            {
                if ((Application.Current.MainPage as AppShell).DisplayAlert && this.Navigation.ModalStack.Count > 0)
                {
                    _activeAlert = this.Navigation.ModalStack[this.Navigation.ModalStack.Count - 1];

                    if (_activeAlert != null)
                        MessagingCenter.Send<string, string>("MyMessageID_IsAlertViewAccessable", "AlertViewAccessable", "BackButtonDisabled");
                    else
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Uses the same rule as the else branch: enable when no modal page is
                            // open or the shell's DisplayAlert flag is set, otherwise disable.
                            var vs = this.Navigation.ModalStack.Count;
                            if (vs == 0 || (Application.Current.MainPage as AppShell).DisplayAlert)
                                MessagingCenter.Send<string, string>("MyMessageID_IsAlertViewAccessable", "AlertViewAccessable", "BackButtonEnable");
                            else
                                MessagingCenter.Send<string, string>("MyMessageID_IsAlertViewAccessable", "AlertViewAccessable", "BackButtonDisabled");
                        });
                }
                else
                {
                    // The modal count is read again on the main thread, not at the moment the
                    // message arrived.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var vs = this.Navigation.ModalStack.Count;
                        if (vs == 0 || (Application.Current.MainPage as AppShell).DisplayAlert)
                            MessagingCenter.Send<string, string>("MyMessageID_IsAlertViewAccessable", "AlertViewAccessable", "BackButtonEnable");
                        else
                            MessagingCenter.Send<string, string>("MyMessageID_IsAlertViewAccessable", "AlertViewAccessable", "BackButtonDisabled");
                    });
                }
            }));
        }

        protected override void OnDisappearing()
        {
            // Removes the subscription made in OnAppearing, using the same message name and the
            // string sender type, so a hidden page sends no replies. A page shown again subscribes
            // anew.
            MessagingCenter.Unsubscribe<string>(this, "AlertViewAccessableForCheck");
        }

        /// <summary>
        /// entry email is completed
        /// </summary>
        /// <param name="sender">entry</param>
        /// <param name="e">no params</param>
        private async void EmailControl_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// entry verification code is completed
        /// </summary>
        /// <param name="sender">entry</param>
        /// <param name="e">no params</param>
        private async void VerificationControl_Completed(object sender, EventArgs e)
        {
            // Awaiting the short delay lets the Completed event finish before focus moves to the
            // email entry.
            await Task.Delay(1);
            this.EmailControl.Focus();
        }

        /// <summary>
        /// entry password is completed
        /// </summary>
        /// <param name="sender">entry</param>
        /// <param name="e">no params</param>
        private async void PasswordControl_Completed(object sender, EventArgs e)
        {
            // Password and confirm-password pass focus back and forth, so completing either one
            // focuses the other.
            this.ConfirmPasswordControl.Focus();
        }

        /// <summary>
        /// entry confirm password is completed
        /// </summary>
        /// <param name="sender">entry</param>
        /// <param name="e">no params</param>
        private void ConfirmPasswordControl_Completed(object sender, EventArgs e)
        {
            this.PasswordControl.Focus();
        }

        /// <summary>
        /// datepicker input is set
        /// </summary>
        /// <param name="sender">datepicker</param>
        /// <param name="e">datepicker input data</param>
        private async void DatePickerControl_NullableDateSelected(object sender, EventArgs e)
        {
            // Yields once before unfocusing, as the other handlers do before they change focus.
            await Task.Delay(1);
            DatePickerControl.Unfocus();
        }

        /// <summary>
        /// entry ssn is completed
        /// </summary>
        /// <param name="sender">entry</param>
        /// <param name="e">no params</param>
        private async void SSNControl_Completed(object sender, EventArgs e)
        {
            await Task.Delay(1);
            // Completing the SSN entry sends focus to the password field, which leads into the
            // password and confirm-password pair.
            this.PasswordControl.Focus();
        }
    }
}
