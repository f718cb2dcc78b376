/*
 * Shows the signed-out username-change step: it binds a page model built from the request, reports
 * each appearance through GASConnect.TrackAppPage, and makes Back return to login.
 */
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.PageModels.Authentication;
using CALDAZA.UI.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    /// <summary>
    /// Change Username, step 2 of 2 (signed out): the new e-mail address that becomes the username.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateUsername : ContentPage
    {
        public CreateUsername(CreateUsernameRequest usernameRequest)
        {
            InitializeComponent();
            BindingContext = new CreateUsernamePageModel(usernameRequest);
            this.Appearing += (sender, e) => GASConnect.TrackAppPage("Create Username");
        }

        protected override bool OnBackButtonPressed()
        {
            // Replaces the whole main page rather than popping, so the navigation stack is
            // dropped; returning true stops the default back handling.
            Application.Current.MainPage = new Login(null);
            return true;
        }
    }
}
