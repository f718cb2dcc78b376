/*
 * Represents one premium e-mail reminder row, with Yes/No radio images bound to IsEnabled and an
 * optional days entry. Choosing a radio button runs RadiobtnCommand, which sets IsEnabled. Only
 * for notification ids 3 and 7 does it also show or hide the days input, clearing that input when
 * the reminder is switched off. The radio images and the command are excluded from JSON, so only
 * the data fields serialize.
 */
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

        /// <summary>
        /// Selects the days-input behaviour in OnRadiobtn, where only ids 3 and 7 show a days
        /// entry.
        /// </summary>
        public int NotificationId { get; set; }
        public string Label { get; set; }
        public int DisplayOrder { get; set; }
        public int NotificationValue { get; set; }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            // Notifies both image properties too, since they are derived from this flag and have
            // no setters.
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
        /// "Y" turns the setting on, "N" turns it off; a reminder (3: payment due, 7: recurring payment) shows
        /// its number of days while on, as the page's Switch_Toggled does.
        /// </summary>
        [JsonIgnore]
        public ICommand RadiobtnCommand { get; }

        private void OnRadiobtn(object obj)
        {
            // Any parameter other than the exact string "Y", including null, counts as off.
            bool isEnabled = obj?.ToString() == "Y";
            this.IsEnabled = isEnabled;
            // Other reminders have no days input, so for them only the on/off state changes.
            if (this.NotificationId != 3 && this.NotificationId != 7)
                return;
            this.IsInputVisible = isEnabled;
            // Because Days is cleared when switched off, a later "Y" shows an empty box rather
            // than the old value. Switching on leaves Days as it was.
            if (!isEnabled)
                this.Days = string.Empty;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
