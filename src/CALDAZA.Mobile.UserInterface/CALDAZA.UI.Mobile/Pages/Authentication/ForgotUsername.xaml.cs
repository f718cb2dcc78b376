/*
 * Screen that binds a page model to this page's navigation, records a page view each time it
 * appears, and sends the hardware back button to a fresh login screen.
 */
using CALDAZA.UI.Mobile.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotUsername : ContentPage
    {
        public ForgotUsername()
        {
            InitializeComponent();
            BindingContext = new PageModels.Authentication.ForgotUsernamePageModel(Navigation);
            this.Appearing += (sender, o) =>
            {
                GASConnect.TrackAppPage("Forgot Username");
            };
        }
        protected override bool OnBackButtonPressed()
        {
            // Swapping the main page discards the current navigation stack; returning true marks
            // the press as handled so the default back action does not also run.
            Application.Current.MainPage = new Login();
            return true;
        }
    }
}
