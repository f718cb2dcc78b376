/*
 * Sign-up email page whose two constructors build the XAML view and then bind a sign-up page
 * model, either a fresh one or one given a user profile and this page's Navigation.
 */
using CALDAZA.UI.Mobile.Models;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SignupEmail : global::Xamarin.Forms.ContentPage {
    public SignupEmail () {
      InitializeComponent ();
      // Reports the page view each time the page appears, not just once at construction.
      Appearing += (sender, e) =>
      {
        CALDAZA.UI.Mobile.Services.GASConnect.TrackAppPage("Sign up");
      };
      BindingContext = new PageModels.Authentication.SignupEmailPageModel();
    }
    public SignupEmail(UserProfile objUserProfile)
    {
      InitializeComponent();
      // This constructor registers no appearance tracking.
      PageModels.Authentication.SignupEmailPageModel pageModel = new PageModels.Authentication.SignupEmailPageModel(Navigation, objUserProfile);
      BindingContext = pageModel;
    }
  }
}
