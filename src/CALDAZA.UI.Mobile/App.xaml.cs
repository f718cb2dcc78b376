using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile
{
    /// <summary>
    /// The application: the app-wide resources (App.xaml), the Login page as the first page,
    /// and the state the pages share.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Payment activity must be loaded again when its page next appears (set after a payment is changed or cancelled).
        /// </summary>
        public static bool IsRefreshTranscationList { get; set; }

        /// <summary>
        /// Work history must be loaded when its page next appears.
        /// </summary>
        public static bool IsRefreshWorkHistoryList { get; set; } = true;

        /// <summary>
        /// The mail notification job keeps polling while this is true.
        /// </summary>
        public static bool notificationTimer;

        /// <summary>
        /// True while the mail notification job of the session runs.
        /// </summary>
        public static bool mailNotificationJobStarted;

        public App()
        {
            this.InitializeComponent();
            this.MainPage = new Login(null);

            // Sent after the member changed their username: they must sign in again.
            MessagingCenter.Unsubscribe<string>(typeof(App), "Logout");
            MessagingCenter.Subscribe<string>(typeof(App), "Logout", (sender) => SessionManager.Instance.Logout(false));
        }
    }
}
