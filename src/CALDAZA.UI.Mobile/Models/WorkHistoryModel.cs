/*
 * Holds one work period with its dates, both as DateTime and as display strings, the hours, the
 * employer and the union. Only IsExpand raises PropertyChanged, so toggling it updates a bound
 * list row, while changes to the other properties after binding do not reach the view.
 */
using System;
using System.ComponentModel;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A period of reported work hours, shown expandable in the work history list.
    /// </summary>
    public class WorkHistoryModel : INotifyPropertyChanged
    {
        private bool _isExpand;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string FromDateFormat { get; set; }
        public string ToDateFormat { get; set; }
        /// <summary>
        /// Hours is decimal, so fractional hours stay exact.
        /// </summary>
        public decimal Hours { get; set; }
        public string EmployerName { get; set; }
        public string UnionName { get; set; }

        public bool IsExpand
        {
            get { return this._isExpand; }
            set
            {
                // The event fires on every set, even when the value is unchanged.
                this._isExpand = value;
                this.OnPropertyChanged("IsExpand");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
