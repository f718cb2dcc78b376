/*
 * Holds the member's pension summary, plus two retiree health values assigned later. Only
 * HealthHours and HealthYears raise PropertyChanged, so they can be filled after the view is bound
 * and still appear.
 */
using System.ComponentModel;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's pension summary (GET /Retirement/Employee); the retiree health hours and years are set by the page model.
    /// </summary>
    public class PensionModel : INotifyPropertyChanged
    {
        private string _healthHours;
        private string _healthYears;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PlanName { get; set; }
        public string VestingStatus { get; set; }
        /// <summary>
        /// A decimal, while the date fields are preformatted strings, so any display formatting of
        /// the balance is left to the binding or view.
        /// </summary>
        public decimal AccountBalance { get; set; }
        public string AccountBalanceDate { get; set; }
        public string NormalRetirementDate { get; set; }

        public string HealthHours
        {
            get { return this._healthHours; }
            set
            {
                this._healthHours = value;
                this.OnPropertyChanged("HealthHours");
            }
        }

        public string HealthYears
        {
            get { return this._healthYears; }
            set
            {
                this._healthYears = value;
                this.OnPropertyChanged("HealthYears");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
