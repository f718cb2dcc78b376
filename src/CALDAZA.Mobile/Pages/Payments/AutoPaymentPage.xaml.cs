/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML and compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Route;
using CALDAZA.UI.Mobile.ViewModels;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AutoPaymentPage : ContentPage
	{
		public AutoPaymentPage()
		{
			// Builds the XAML-declared controls, so this must run before any named element is
			// used.
			InitializeComponent();
		}
	}
}
