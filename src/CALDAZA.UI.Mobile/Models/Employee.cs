/*
 * Holds the member details shown on My Account. Only Email raises PropertyChanged, so it alone can
 * be reassigned after binding and have the view follow.
 */
using System.ComponentModel;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's details shown on My Account (GET /Account/EmployeeInfo).
    /// </summary>
    public class Employee : INotifyPropertyChanged
    {
        private string _email;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FullName { get; set; }
        public string MPID { get; set; }
        public string DateOfBirthFormat { get; set; }

        /// <summary>
        /// FullName, MPID and DateOfBirthFormat do not notify, so later changes to them are not
        /// pushed to a bound view.
        /// </summary>
        public string Email
        {
            get { return this._email; }
            set
            {
                this._email = value;
                this.OnPropertyChanged("Email");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
