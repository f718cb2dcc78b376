/*
 * Page that binds to a page model built with its own Navigation, passes its name to
 * GASConnect.TrackAppPage on every appearance, and swaps the app's root page for Login on back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Behaviors;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.PageModels;
using CALDAZA.UI.Mobile.PageModels.Authentication;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUsername : ContentPage
    {
        public ChangeUsername()
        {
            InitializeComponent();
            BindingContext = new ChangeUsernamePageModel(Navigation);
            this.Appearing += delegate
            {
                CALDAZA.UI.Mobile.Services.GASConnect.TrackAppPage("Change Username");
            };

        }
        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new Login(null);
            // Returning true marks the back press as handled, so the default back action does not
            // also run after the root page is replaced.
            return true;
        }
    }
}
