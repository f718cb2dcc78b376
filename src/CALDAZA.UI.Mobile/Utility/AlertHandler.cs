using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// Shows alerts on the page the user sees, from any thread.
    /// </summary>
    public class AlertHandler
    {
        private static AlertHandler _instance;

        public static AlertHandler Instance => _instance ?? (_instance = new AlertHandler());

        public void SendMessage(AlertModel alert)
        {
            Device.BeginInvokeOnMainThread(async () => await this.ShowAsync(alert));
        }

        /// <summary>
        /// Shows the alert on the current page (call on the main thread); completes when the user closes it.
        /// </summary>
        internal Task ShowAsync(AlertModel alert)
        {
            Page page = this.CurrentPage();
            return page == null ? Task.CompletedTask : page.DisplayAlert(alert.Title, alert.Message, StringResources.ALERT_BUTTON_OK);
        }

        private Page CurrentPage()
        {
            Page root = Application.Current?.MainPage;
            if (root == null)
            {
                return null;
            }
            return root.Navigation.ModalStack.LastOrDefault() ?? root.Navigation.NavigationStack.LastOrDefault() ?? root;
        }
    }
}
