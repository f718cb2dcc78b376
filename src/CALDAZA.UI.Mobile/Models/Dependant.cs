using System.Windows.Input;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A dependant listed with the member's eligibility.
    /// </summary>
    public class Dependant
    {
        public Dependant()
        {
            this.TapCommand = new Command(this.OnTapped);
        }

        public string FullName { get; set; }
        public string DependentStatusName { get; set; }
        public bool IsEligible { get; set; }
        public string InEligibilityReason { get; set; }

        public Color EligibilityTextColor
        {
            get { return this.IsEligible ? Color.Green : Color.Red; }
        }

        /// <summary>
        /// Tapping the status shows why the dependant is not eligible.
        /// </summary>
        public ICommand TapCommand { get; }

        private void OnTapped()
        {
            if (!this.IsEligible)
                AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_REASON, Message = this.InEligibilityReason });
        }
    }
}
