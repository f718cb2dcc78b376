/*
 * Holds the signed-in member's tokens and identity values as plain settable strings and flags,
 * with no logic of its own.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The signed-in member's session, kept in SessionManager.Instance.Properties["SessionModel"].
    /// </summary>
    public class SessionModel
    {
        public string access_token { get; set; }
        public string identity_token { get; set; }
        public string UserID { get; set; }
        public string Email { get; set; }
        public string employeeName { get; set; }
        public string mpid { get; set; }
        public string empId { get; set; }
        public string vip { get; set; }
        public string personTypes { get; set; }
        public bool isRetiree { get; set; }
        /// <summary>
        /// sessiontimeout is a string, as is the claim of the same name in Token, so any numeric
        /// use must parse it first.
        /// </summary>
        public string sessiontimeout { get; set; }
        public bool IsAnnouncementCollabsed { get; set; }
    }
}
