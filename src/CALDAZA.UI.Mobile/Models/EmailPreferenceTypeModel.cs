/*
 * Represents one opt-in e-mail type whose Yes/No radio images follow IsToggled. RadiobtnCommand
 * sets IsToggled from the tapped button's parameter, but only while IsEnabled is true. A locked
 * preference therefore ignores taps while still showing its current choice.
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A kind of e-mail the member may opt in to (GET /Configuration/GetEmailPreferenceTypes).
    /// </summary>
    public class EmailPreferenceTypeModel : INotifyPropertyChanged
    {
        private bool _isToggled;

        public event PropertyChangedEventHandler PropertyChanged;

        public EmailPreferenceTypeModel()
        {
            this.RadiobtnCommand = new Command(this.OnRadiobtn);
        }

        public int EmailPreferenceTypeId { get; set; }
        public string EmailPreferenceTypeCode { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// Whether the member may change this preference.
        /// </summary>
        public bool IsEnabled { get; set; }

        public bool IsToggled
        {
            get { return this._isToggled; }
            set
            {
                // Raises notifications for both radio images, because they are computed from this
                // flag.
                this._isToggled = value;
                this.OnPropertyChanged("IsToggled");
                this.OnPropertyChanged("YRadioButton");
                this.OnPropertyChanged("NRadioButton");
            }
        }

        public ImageSource YRadioButton
        {
            get { return this.IsToggled ? ImageConstants.RadioButtonSelected : ImageConstants.RadioButtonUnSelected; }
        }

        public ImageSource NRadioButton
        {
            get { return this.IsToggled ? ImageConstants.RadioButtonUnSelected : ImageConstants.RadioButtonSelected; }
        }

        /// <summary>
        /// "Y" opts in, "N" opts out, when the preference may be changed.
        /// </summary>
        public ICommand RadiobtnCommand { get; }

        private void OnRadiobtn(object obj)
        {
            // IsEnabled raises no change event and only gates this handler. A parameter other than
            // "Y", including null, opts out.
            if (this.IsEnabled)
                this.IsToggled = obj?.ToString() == "Y";
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
