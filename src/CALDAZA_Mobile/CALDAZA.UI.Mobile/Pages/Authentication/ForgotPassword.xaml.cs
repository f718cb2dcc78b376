/*
 * Code-behind for the forgot-password screen: it builds the XAML view, binds a page model that
 * gets this page's navigation, and logs a page view each time the screen appears.
 */
using CALDAZA.UI.Mobile.PageModels.Authentication;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ForgotPassword()
        {
            InitializeComponent();
            BindingContext = new ForgotPasswordPageModel(this.Navigation);
            Appearing += (sender, e) =>
            {
                GASConnect.TrackAppPage("Forgot Password");
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Swaps the whole main page for Login, so the back button leaves the navigation stack.
            Application.Current.MainPage = new Login(null);
            // Returning true marks the press as handled, so the default back action does not also
            // run.
            return true;
        }
    }
}
