namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The recurring payment details printed on the confirmation statement (POST /Payment/AutoConfirmationStatement).
    /// </summary>
    public class AutoPayDocument
    {
        public string AmountType { get; set; }
        public string DayofPayIntervalToDisplay { get; set; }
        public string IsAutoPayEnrolledToDisplay { get; set; }
        public string FormattedEndDateToDisplay { get; set; }
        public string CancelledAutoPay { get; set; }
        public int PaymentMethodID { get; set; }
    }
}
