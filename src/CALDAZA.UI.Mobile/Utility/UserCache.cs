namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// What the signed-in member's pages keep between visits.
    /// </summary>
    public class UserCache
    {
        private static UserCache _instance;

        public static UserCache Instance
        {
            get => _instance ?? (_instance = new UserCache());
            set => _instance = value;
        }

        public bool EligibilityNotificationState { get; set; }

        public string EligibilityNotificationMessage { get; set; }
    }
}
