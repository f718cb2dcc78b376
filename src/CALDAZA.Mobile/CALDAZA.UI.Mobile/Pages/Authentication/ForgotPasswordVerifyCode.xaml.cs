/*
 * Code-behind for a page that verifies a password-reset code. It builds and binds a page model
 * from the incoming request and reports the page view each time the page appears. Finishing one
 * entry moves focus to the next. The focus handlers are stored so Dispose can detach them, and the
 * back button replaces the main page with the login page.
 */
using CALDAZA.UI.Mobile.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.PageModels.Authentication;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages\\Authentication\\ForgotPasswordVerifyCode.xaml")]
    public partial class ForgotPasswordVerifyCode : ContentPage, IDisposable
    {
        /// <summary>
        /// These are kept as properties because detaching a lambda needs the same delegate instance
        /// that was attached.
        /// </summary>
        EventHandler EmailControlHandler { get; }
        EventHandler VerificationControlHandler { get; }
        EventHandler PasswordControHandler { get; }
        ForgotPasswordVerifyCodePageModel LocalViewModel { get; }

        public ForgotPasswordVerifyCode(ForgotPasswordRequest passwordRequest)
        {
            InitializeComponent();
            LocalViewModel = new ForgotPasswordVerifyCodePageModel(passwordRequest);
            BindingContext = LocalViewModel;
            Appearing += (sender, e) => 
                GASConnect.TrackAppPage("Forgot Password Verify Code");

            // Focus moves email → code → password → confirm password, and the confirm field gets
            // no Completed handler.
            EmailControlHandler = (s, e) => VerificationControl.Focus();
            VerificationControlHandler = (s, e) => PasswordControl.Focus();
            PasswordControHandler = (s, e) => ConfirmPasswordControl.Focus();

            EmailControl.Completed += EmailControlHandler;
            VerificationControl.Completed += VerificationControlHandler;
            PasswordControl.Completed += PasswordControHandler;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public void Dispose()
        {
            EmailControl.Completed -= EmailControlHandler;
            VerificationControl.Completed -= VerificationControlHandler;
            PasswordControl.Completed -= PasswordControHandler;
        }

        protected override bool OnBackButtonPressed()
        {
            // This swaps the whole root page instead of popping the navigation stack.
            Application.Current.MainPage = new Login(null);
            // Returning true marks the back press as handled, so the default back navigation does
            // not run.
            return true;
        }
    }
}
