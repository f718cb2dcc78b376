/*
 * Wraps a benefit ID card with change notification, so a list row's check state and image update
 * live. IsChecked and CheckBoxImageSource are independent: setting one does not change the other,
 * so callers must set both to keep them in step.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A benefit ID card as listed with its check box on the More page.
    /// </summary>
    public class BenefitIdCardExtended : INotifyPropertyChanged
    {
        private bool _isChecked;
        /// <summary>
        /// Starts as the unchecked image, matching IsChecked's default of false.
        /// </summary>
        private ImageSource _checkBoxImageSource = ImageConstants.CheckBoxUnChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public int BenefitIdCardId { get; set; }
        public string FullName { get; set; }
        public bool IsEnrolledInMA { get; set; }
        public bool IsHealthPlanHasSubmittedDocument { get; set; }

        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                // Raises the notification on every set, even when the value is unchanged.
                this._isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public ImageSource CheckBoxImageSource
        {
            get { return this._checkBoxImageSource; }
            set
            {
                this._checkBoxImageSource = value;
                this.OnPropertyChanged("CheckBoxImageSource");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Raising the event with no subscribers does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
