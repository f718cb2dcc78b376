/*
 * Tracks whether one multi-factor method is enabled and verified, and raises PropertyChanged on
 * each set so that bound views refresh.
 */
using System.ComponentModel;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// One multi-factor authentication method (email or mobile phone) of the member: whether it is verified and used.
    /// </summary>
    public class TwoFAUserPreference : INotifyPropertyChanged
    {
        private bool _enabled;
        private bool _verified;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Enabled
        {
            get { return this._enabled; }
            set
            {
                // The event is raised on every set, even when the new value equals the old one.
                this._enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        public bool Verified
        {
            get { return this._verified; }
            set
            {
                this._verified = value;
                this.OnPropertyChanged("Verified");
                // NotVerified has no field of its own and is derived from _verified, so its change
                // must be raised here; otherwise views bound to it keep showing the old value.
                this.OnPropertyChanged("NotVerified");
            }
        }

        public bool NotVerified
        {
            get { return !this._verified; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers PropertyChanged is null, and the ?. operator skips the call.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
