/*
 * Defines a content page whose XAML is compiled at build time, and whose constructor only builds
 * the view declared in that markup.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Loader;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Orchestration;
using CALDAZA.UI.Mobile.PageModels.Payments;
namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]    
    public partial class EmailNotificationAlert : ContentPage
    {
        public EmailNotificationAlert()
        {
            // Must run before any named XAML element is used, because this call creates those
            // elements.
            InitializeComponent();
        }
    }
}
