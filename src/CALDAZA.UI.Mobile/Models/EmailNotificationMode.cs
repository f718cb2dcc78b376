using System.ComponentModel;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A premium e-mail reminder setting (GET /Payment/EmailNotifications, POST /Payment/UpdateEmailNotifications).
    /// </summary>
    public class EmailNotificationMode : INotifyPropertyChanged
    {
        private bool _isEnabled;
        private bool _isInputVisible;
        private string _days;

        public event PropertyChangedEventHandler PropertyChanged;

        public EmailNotificationMode()
        {
            this.RadiobtnCommand = new Command(this.OnRadiobtn);
        }

        public int NotificationId { get; set; }
        public string Label { get; set; }
        public int DisplayOrder { get; set; }
        public int NotificationValue { get; set; }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set
            {
                this._isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
                this.OnPropertyChanged("YRadioButton");
                this.OnPropertyChanged("NRadioButton");
            }
        }

        /// <summary>
        /// The number of days typed for the reminder (client only).
        /// </summary>
        public string Days
        {
            get { return this._days; }
            set
            {
                this._days = value;
                this.OnPropertyChanged("Days");
            }
        }

        public bool IsInputVisible
        {
            get { return this._isInputVisible; }
            set
            {
                this._isInputVisible = value;
                this.OnPropertyChanged("IsInputVisible");
            }
        }

        [JsonIgnore]
        public ImageSource YRadioButton
        {
            get { return this.IsEnabled ? ImageConstants.RadioButtonSelected : ImageConstants.RadioButtonUnSelected; }
        }

        [JsonIgnore]
        public ImageSource NRadioButton
        {
            get { return this.IsEnabled ? ImageConstants.RadioButtonUnSelected : ImageConstants.RadioButtonSelected; }
        }

        /// <summary>
        /// "Y" turns the reminder on (with its saved number of days), "N" turns it off.
        /// </summary>
        [JsonIgnore]
        public ICommand RadiobtnCommand { get; }

        private void OnRadiobtn(object obj)
        {
            bool isEnabled = obj?.ToString() == "Y";
            this.IsEnabled = isEnabled;
            this.IsInputVisible = isEnabled;
            if (!isEnabled)
                this.Days = string.Empty;
            else if (string.IsNullOrEmpty(this.Days) && this.NotificationValue > 0)
                this.Days = this.NotificationValue.ToString();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
