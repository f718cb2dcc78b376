/*
 * Represents one notification row with its own check box, read state and a Go action. Setting
 * IsRead notifies the derived unread-bar colour so the row redraws. Go builds the pay-premium URL
 * from ApplicationConfig.WebHomeUrl and pushes a web view page onto the current main page's
 * navigation stack.
 */
using System.ComponentModel;
using System.Windows.Input;
using CALDAZA.UI.Mobile.Pages.Common;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A notification of the member (GET /Notification/Employee).
    /// </summary>
    public class NotificationModel : INotifyPropertyChanged
    {
        private bool _isRead;

        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationModel()
        {
            // Each row gets its own CheckBox, so selections are per row, and each tap broadcasts
            // MessagingCenter messages.
            this.Checkbox = new CheckBox();
            // Both divider lines start visible and change only when set from outside.
            this.TopLineVisible = true;
            this.BottomLineVisible = true;
            this.GoCommand = new Command(this.OnGo);
        }

        public int Id { get; set; }
        public int TypeId { get; set; }
        public string Description { get; set; }
        public string PersonType { get; set; }
        public string UINotificationDesc { get; set; }

        public bool IsRead
        {
            get { return this._isRead; }
            set
            {
                this._isRead = value;
                this.OnPropertyChanged("IsRead");
                this.OnPropertyChanged("NotificationBackground");
            }
        }

        public CheckBox Checkbox { get; set; }
        public bool TopLineVisible { get; set; }
        public bool BottomLineVisible { get; set; }

        /// <summary>
        /// The bar beside the row: blue while the notification is unread.
        /// </summary>
        [JsonIgnore]
        public Color NotificationBackground
        {
            get { return this.IsRead ? Color.Transparent : Color.FromHex("#336195"); }
        }

        /// <summary>
        /// "Go": opens the premium billing site, as the notification page does for a selected row.
        /// </summary>
        [JsonIgnore]
        public ICommand GoCommand { get; }

        private void OnGo()
        {
            // The billing path is appended to WebHomeUrl as is, so the address is well formed only
            // if WebHomeUrl ends with a slash.
            WebviewWithXaml webView = new WebviewWithXaml(ApplicationConfig.WebHomeUrl + "billing/PayPremium.html", "Pay Premium");
            NavigationPage.SetHasNavigationBar(webView, false);
            // Pushes without animation and does not await the returned task, so OnGo returns
            // before navigation completes.
            Application.Current.MainPage.Navigation.PushAsync(webView, false);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
