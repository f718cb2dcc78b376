namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// Whether a recurring payment date clashes with a scheduled one-time payment (GET /Payment/IsDateConflictsInScheduledPayment).
    /// </summary>
    public class DateConflictsScheduleRecurringSetting
    {
        public bool ShowMessage { get; set; }
        public string ScheduledDate { get; set; }
        public string PaymentDueDate { get; set; }
        public int DayofPayInterval { get; set; }
    }
}
