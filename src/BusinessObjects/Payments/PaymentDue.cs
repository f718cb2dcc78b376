/*
 * Holds a customer's payment-due figures, mostly as text, and reformats some of them each time
 * they are read. The statement and payment-due dates come back as month/day/year text, and an
 * empty date stays empty. The stored next-payment text comes back as a dollar string, or as empty
 * text when it does not parse as a number.
 */
using System;

namespace CALDAZA.UI.Mobile.BusinessObjects.Payments
{
    public class PaymentDue
    {
        private string _nextPaymentAmount;

        public PaymentDue()
        {
        }

        public string AmountDue { get; set; } = string.Empty;

        public int CustomerID { get; set; }

        public double CycleAmount { get; set; }

        public string DueAmount { get; set; } = string.Empty;


        public string DueDate { get; set; } = string.Empty;


        /// <summary>
        /// DateTime.Parse throws if StatementDate is non-empty but not a date; the quoted slashes
        /// keep '/' whatever the culture's date separator is.
        /// </summary>
        public string FormattedStatementDate => string.IsNullOrEmpty(StatementDate) ? string.Empty : DateTime.Parse(StatementDate).ToString("MM'/'dd'/'yyyy");

        public string FormattedPaymentDueDate => string.IsNullOrEmpty(PaymentDueDate) ? string.Empty : DateTime.Parse(PaymentDueDate).ToString("MM'/'dd'/'yyyy");


        public string NextDueDate { get; set; } = string.Empty;


        /// <summary>
        /// The setter keeps the raw text and the getter formats it on every read, so the value read
        /// back differs from the value set.
        /// </summary>
        public string NextPaymentAmount
        {
            get => this.fnDecimalToString();
            set => this._nextPaymentAmount = value;
        }

        /// <summary>
        /// Tries decimal first, so "1234.5" becomes "$1,234.50"; text only double accepts, such as
        /// "1e3", gives "$1000.00" without grouping; null, empty or non-numeric text gives empty.
        /// </summary>
        private string fnDecimalToString()
        {
            if (decimal.TryParse(this._nextPaymentAmount, out decimal _num))
            {
                _num = decimal.Parse(this._nextPaymentAmount);
                return string.Format("{0:$#,##0.00}", _num);
            }
            if (double.TryParse(this._nextPaymentAmount, out double _dbl))
            {
                return _dbl.ToString("$##0.00");
            }
            return string.Empty;
        }


        public string PastAmountDue { get; set; } = string.Empty;


        public string PaymentDueDate { get; set; } = string.Empty;


        public int ServiceAccountID { get; set; }


        public string StatementDate { get; set; } = string.Empty;


        public decimal TotalPastDueBalance { get; set; }


        public string TotalPastDueLabel { get; set; } = string.Empty;

    }
}
