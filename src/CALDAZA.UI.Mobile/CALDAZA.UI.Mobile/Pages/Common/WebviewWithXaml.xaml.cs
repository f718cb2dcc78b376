/*
 * Opens a URL in the page's XAML web view under a given title, and shows it as busy until loading
 * finishes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.PageModels.Common;

namespace CALDAZA.UI.Mobile.Pages.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebviewWithXaml : BaseContentPage
    {
        public WebviewWithXaml(string URL, string Title)
        {


            {
                InitializeComponent();

                webView.Source = URL;
                var vm = new BasePageModel {
                    NavigationPageTitle = Title,
                    IsBusy = true
                };
                BindingContext = vm;
                webView.Navigated += (s, e) => {
                    // Nothing sets IsBusy to true again, so only the first load shows as busy.
                    vm.IsBusy = false;
                };
            }
        }
    }
}
