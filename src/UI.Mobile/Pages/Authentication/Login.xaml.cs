/*
 * Code-behind for the login page. The constructor builds a LoginPageModel, passing in an email
 * when one is given, and binds the page to it. Each time the page appears it subscribes the model
 * and starts background checks: app version, disabled state, maintenance mode and log upload.
 * OnDisappearing unsubscribes the model again. The back button asks for confirmation before
 * closing the app.
 */
using System;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile;
using CALDAZA.UI.Mobile.PageModels.Authentication;
using CALDAZA.UI.Mobile.PageModels.Settings;
using CALDAZA.UI.Mobile.Services;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage, IDisposable
    {
        #region Private members
        /// <summary>
        /// A second LoginPageModel, created on each appearance and used only to reach its
        /// storageService.
        /// </summary>
        LoginPageModel _loginPageModel;
        #endregion

        #region Constructor

        public Login(string emailIdOnPasswordChange = null)
        {
            InitializeComponent();

            this.Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Login");
            };

            // A non-null email selects the two-argument LoginPageModel constructor; otherwise only
            // the navigation is passed.
            if (emailIdOnPasswordChange != null)
            {
                this.ViewModel = new LoginPageModel(this.Navigation, emailIdOnPasswordChange);
            }
            else
            {
                this.ViewModel = new LoginPageModel(this.Navigation);
            }

            this.EmailEntryHandler = (sender, e) =>
            {
            };

            // Runs the sign-in command with a null parameter.
            this.PasswordEntryHandler = (sender, e) =>
            {

                this.ViewModel.SigninCommand.Execute(null);
            };


            this.BindingContext = this.ViewModel;
        }

        #endregion

        #region Override methods
        protected override void OnAppearing()
        {

            base.OnAppearing();

            // Paired with Unsubscribe in OnDisappearing, so subscriptions do not pile up across
            // repeated appearances.
            this.ViewModel.Subscribe();

            _loginPageModel = new LoginPageModel();

            // The task is not awaited, so OnAppearing returns at once and these checks may finish
            // after the page is shown.
            Task.Run(async () =>
            {
                var _isAppUpdateLater = await _loginPageModel.storageService.Get_Value("appUpdateLater");

                // The version check is skipped only for a stored value that is non-empty and not
                // "false". For example, "true" skips it, while null, "" or "false" runs it.
                if (!string.IsNullOrEmpty(_isAppUpdateLater))
                {
                    if (_isAppUpdateLater == "false")
                    {
                        await ViewModel.GetAppVersion();
                    }
                }
                else
                {
                    await ViewModel.GetAppVersion();
                }

                await this.ViewModel.IsApplicationDisabled();

                await this.ViewModel.IsMaintenanceEnabled();

                await CaldazaServiceHandler.RetreiveLogAndSendToServer();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.ViewModel.Unsubscribe();
        }
        #endregion

        #region Events

        private EventHandler EmailEntryHandler { get; }

        private EventHandler PasswordEntryHandler { get; }

        #endregion

        #region Properties
        private LoginPageModel ViewModel { get;  }

        #endregion

        public void Dispose()
        {
        }
        /// <summary>
        /// Returning true consumes the back press, so the page is never popped; the app closes only
        /// if the user taps "Yes".
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await this.DisplayAlert("Confirmation", "Do you really want to exit?", "Yes", "No");
                if (result)
                    DependencyService.Get<IAppHelper>().CloseApp();
            });
            return true;            
        }
    }
}
