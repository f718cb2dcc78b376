/*
 * A Xamarin.Forms signup page that builds its own SignupPageModel, binds to it, and subscribes it
 * only while visible. Pressing back swaps the app's root page to Login.
 */
using CALDAZA.UI.Mobile.PageModels.Authentication;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupNext : ContentPage, IDisposable
    {
        EventHandler SsnControlHandler;

        public SignupNext()
        {
            InitializeComponent();
            // The model gets this page's Navigation so it can push or pop pages from here.
            ViewModel = new SignupPageModel(Navigation);
            BindingContext = ViewModel;
        }

        SignupPageModel ViewModel { get; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.Subscribe();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with Subscribe in OnAppearing, so each appearance is matched by one release.
            ViewModel.Unsubscribe();
        }

        public void Dispose()
        {
            SSNControl.Completed -= SsnControlHandler;
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new Login();
            // Returning true marks the back press as handled, so Xamarin.Forms does not also run
            // its default back navigation.
            return true;
        }
    }
}
