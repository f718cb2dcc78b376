using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A saved e-mail preference of the member (GET /Configuration/GetUserEmailPreferences).
    /// </summary>
    public class EmailPreferenceModel
    {
        public int EmailPreferenceTypeId { get; set; }
        public bool IsActive { get; set; }
        public string EmpId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }
}
