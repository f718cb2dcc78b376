/*
 * Holds a tappable check state and raises change notifications, so a bound row can redraw its
 * image and highlight. Tapping runs CheckBoxCommand, which flips IsChecked and then broadcasts two
 * MessagingCenter messages so that listeners can react to the new selection.
 */
using System.ComponentModel;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The check box of a notification or mail row, and of "select all".
    /// </summary>
    public class CheckBox : INotifyPropertyChanged
    {
        private bool _isChecked;
        /// <summary>
        /// Starts true so a new box is unchecked in both flags. The IsChecked setter keeps the pair
        /// opposite, but setting IsUnChecked alone does not touch IsChecked.
        /// </summary>
        private bool _isUnChecked = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public CheckBox()
        {
            this.CheckBoxCommand = new Command(this.OnCheckBoxTapped);
        }

        public bool IsChecked
        {
            get { return this._isChecked; }
            // Also notifies the derived image and colour properties, because they have no setters
            // of their own to raise changes.
            set
            {
                this._isChecked = value;
                this._isUnChecked = !value;
                this.OnPropertyChanged("IsChecked");
                this.OnPropertyChanged("IsUnChecked");
                this.OnPropertyChanged("checkBoxImageSource");
                this.OnPropertyChanged("SelectedItemColor");
            }
        }

        public bool IsUnChecked
        {
            get { return this._isUnChecked; }
            set
            {
                this._isUnChecked = value;
                this.OnPropertyChanged("IsUnChecked");
            }
        }

        [JsonIgnore]
        public ImageSource checkBoxImageSource
        {
            get { return this.IsChecked ? ImageConstants.CheckBoxChecked : ImageConstants.CheckBoxUnChecked; }
        }

        [JsonIgnore]
        public Color SelectedItemColor
        {
            get { return this.IsChecked ? Color.FromHex("#ebf0eb") : Color.Transparent; }
        }

        [JsonIgnore]
        public ICommand CheckBoxCommand { get; }

        private void OnCheckBoxTapped()
        {
            this.IsChecked = !this.IsChecked;
            // Sent after the flip, so receivers see the new IsChecked value.
            MessagingCenter.Send("CheckBox", "IsChecked");
            MessagingCenter.Send("MarkAsReadAndUnRead", "Enable");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
