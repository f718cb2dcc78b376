using System;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The member's details typed to find the account (POST /Account/ValidateUser, forgot username, sign up).
    /// (UserProfile.cs holds only the EOBAccessTo enum.)
    /// </summary>
    public class UserProfile
    {
        public string LastName { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so an unset birth date reads as DateTime.MinValue.
        /// </summary>
        public DateTime DOB_DateTime { get; set; }
        public string SSN { get; set; }
        public string DisplaySSN { get; set; }
        public string AppVersion { get; set; }
        public string AccessType { get; set; }
    }
}
