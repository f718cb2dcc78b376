/*
 * A notification tab page that binds to its own NotificationPageModel and reports every appearance
 * to GASConnect. When the model is marked as loaded, appearing fetches notification types and then
 * notifications, and clears the flag so later appearances skip the fetch. Disappearing
 * unsubscribes the model.
 */
using CALDAZA.UI.Mobile.PageModels.Tabs;
using CALDAZA.UI.Mobile.Pages.Common;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALDAZA.UI.Mobile.Pages.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        readonly NotificationPageModel _notificationPageModel;

        public NotificationPage()
        {
            InitializeComponent();
            _notificationPageModel = new NotificationPageModel();
            this.BindingContext = _notificationPageModel;
            this.Appearing += (sender, e) =>
            {
                Services.GASConnect.TrackAppPage("Notification");
            };
        }

        /// <summary>
        /// Every selection, whatever the item, opens the same billing web page with its navigation
        /// bar hidden and no push animation.
        /// </summary>
        void listView_ItemSelected(object sender, System.EventArgs args)
        {
            WebviewWithXaml webView = new WebviewWithXaml("https://billing.example/ebilling/nonAuth/login.action", "Pay Premium");
            NavigationPage.SetHasNavigationBar(webView, false);
            Navigation.PushAsync(webView, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When Loaded is false, the session refetch below is skipped as well as the fetch.
            if (!_notificationPageModel.Loaded)
            {
                return;
            }

            // This task is not awaited, so Loaded is cleared and the session is refetched before
            // the notifications arrive.
            Task.Run(async () => 
            {
                await _notificationPageModel.GetNotificationTypes();
                await _notificationPageModel.GetAllNotification();
            });

            _notificationPageModel.Loaded = false;

            _notificationPageModel.RefetchSessionModel();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _notificationPageModel.Unsubscribe();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
