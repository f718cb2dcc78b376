/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time; it holds no logic
 * beyond loading that markup.
 */
using CALDAZA.UI.Mobile.Converter;
using CALDAZA.UI.Mobile.Models.Payments;
using CALDAZA.UI.Mobile.Singleton;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionPage : ContentPage
    {
        public TransactionPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // has run.
            InitializeComponent();           
        }
    }
}
