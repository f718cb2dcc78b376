/*
 * Loads the page's XAML layout at run time and stores its named elements in the partial class's
 * fields, so other page code can reach them.
 */
using CALDAZA.UI.Mobile.Helpers;
using CALDAZA.UI.Mobile.Models.Utilities;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionPage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // Loading must run first, because the lookups below search the element tree this call
            // builds.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TransactionPage));
            // Each lookup matches an x:Name in the XAML.
            SearchSection = this.FindByName<StackLayout>("SearchSection");
            AnnouncementCarouselContainer = this.FindByName<StackLayout>("AnnouncementCarouselContainer");
            popUpAnnouncementMessage = this.FindByName<ContentView>("popUpAnnouncementMessage");
            Container = this.FindByName<StackLayout>("Container");
            ActivityContainer = this.FindByName<Grid>("ActivityContainer");
            Activity = this.FindByName<Grid>("Activity");
        }
    }
}
