/*
 * Completes signup: pressing Completed in the email, verification or password entry moves focus to
 * the next field, and the page binds to a SignupCompletePageModel. Dispose detaches those focus
 * handlers, and pressing back replaces the main page with the login page. Only the parameterless
 * constructor registers page tracking on Appearing.
 */
using CALDAZA.UI.Mobile.PageModels.Authentication;
using CALDAZA.UI.Mobile.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Authentication
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignupComplete : ContentPage, System.IDisposable
	{
		/// <summary>
		/// Stored so Dispose can unsubscribe the same delegate instances; removing a newly written
		/// lambda would not match and would leave the handler attached.
		/// </summary>
		private System.EventHandler EmailControlHandler { get; }
		private System.EventHandler VerificationControlHandler { get; }
		private System.EventHandler PasswordControHandler { get; }

		private SignupCompletePageModel LocalViewModel { get; }

		public SignupComplete()
		{
			InitializeComponent();

			Appearing += (sender, e) => GASConnect.TrackAppPage("Signup Complete");

			LocalViewModel = new SignupCompletePageModel();

			EmailControlHandler = (sender, e) => VerificationControl.Focus();
			VerificationControlHandler = (sender, e) => PasswordControl.Focus();
			PasswordControHandler = (sender, e) => ConfirmPasswordControl.Focus();

			EmailControl.Completed += EmailControlHandler;
			VerificationControl.Completed += VerificationControlHandler;
			PasswordControl.Completed += PasswordControHandler;

			BindingContext = LocalViewModel;
		}

		/// <summary>
		/// Same wiring as the parameterless constructor, but the page model is seeded from the
		/// request and no Appearing tracking is registered.
		/// </summary>
		public SignupComplete(Models.SignupRequest completeRequest)
		{
			InitializeComponent();

			LocalViewModel = new SignupCompletePageModel(completeRequest);

			EmailControlHandler = (sender, e) => VerificationControl.Focus();
			VerificationControlHandler = (sender, e) => PasswordControl.Focus();
			PasswordControHandler = (sender, e) => ConfirmPasswordControl.Focus();

			EmailControl.Completed += EmailControlHandler;
			VerificationControl.Completed += VerificationControlHandler;
			PasswordControl.Completed += PasswordControHandler;

			BindingContext = LocalViewModel;
		}

		public void Dispose()
		{
			EmailControl.Completed -= EmailControlHandler;
			VerificationControl.Completed -= VerificationControlHandler;
			PasswordControl.Completed -= PasswordControHandler;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		/// <summary>
		/// By default disable the back button and send them to the login page
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled, so default back navigation does not
			// run after the login page is set.
			Application.Current.MainPage = new Login(null);
			return true;
		}
	}
}
