namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// One log entry of a log upload: level, message, logger name and time in milliseconds since 1970.
    /// </summary>
    public class lmnt
    {
        public int l { get; set; }

        public string m { get; set; }

        public string n { get; set; }

        public long t { get; set; }
    }
}
