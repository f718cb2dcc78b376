/*
 * Carries a member's eligibility as received, together with four display values filled in after
 * loading. Only those four properties raise PropertyChanged, so only they update a bound view when
 * changed. The received auto-properties send no notification when reassigned.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's eligibility (GET /Eligibility/Employee, /Eligibility/DependentEmployee); the display members are set by the page model.
    /// </summary>
    public class EligibilityModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the display-only values; each holds its default until the setter is
        /// called.
        /// </summary>
        private Color _eligibilityStatusTextColor;
        private Color _eligibilityTextColor;
        private string _mainStatusName;
        private ImageSource _clapBoardTopBar;

        public event PropertyChangedEventHandler PropertyChanged;

        public string StatusCode { get; set; }
        public bool IsEligible { get; set; }
        public bool IsEligibilityHours { get; set; }
        public string InEligibilityReason { get; set; }
        public bool ShowNotificationPremium { get; set; }
        public EligibilityPlan HealthPlan { get; set; }
        public EligibilityPlan DentalPlan { get; set; }
        public List<Dependant> Dependants { get; set; }
        /// <summary>
        /// A separate list from Dependants; nothing here keeps the two in step.
        /// </summary>
        public List<Dependant> DependantsDisplay { get; set; }
        /// <summary>
        /// Reuses this same type one level down, so the current qualifying period has the same
        /// fields. It is null unless set.
        /// </summary>
        public EligibilityModel CurrentQualifyingPeriod { get; set; }
        public string NextQualifyingPeriodFromFormat { get; set; }
        public string NextQualifyingPeriodToFormat { get; set; }

        public Color EligibilityStatusTextColor
        {
            get { return this._eligibilityStatusTextColor; }
            set
            {
                this._eligibilityStatusTextColor = value;
                this.OnPropertyChanged("EligibilityStatusTextColor");
            }
        }

        public Color EligibilityTextColor
        {
            get { return this._eligibilityTextColor; }
            set
            {
                this._eligibilityTextColor = value;
                this.OnPropertyChanged("EligibilityTextColor");
            }
        }

        public string MainStatusName
        {
            get { return this._mainStatusName; }
            set
            {
                this._mainStatusName = value;
                this.OnPropertyChanged("MainStatusName");
            }
        }

        public ImageSource ClapBoardTopBar
        {
            get { return this._clapBoardTopBar; }
            set
            {
                this._clapBoardTopBar = value;
                this.OnPropertyChanged("ClapBoardTopBar");
            }
        }

        /// <summary>
        /// Shared raise helper for all four setters; the null-conditional call skips the event when
        /// nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
