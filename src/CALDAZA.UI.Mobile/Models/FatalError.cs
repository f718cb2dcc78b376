using System.Collections.Generic;
using CALDAZA.UI.Mobile.Utility;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// A crash log upload.
    /// </summary>
    public class FatalError
    {
        public string r { get; set; }
        public List<lmnt> lg { get; set; }
    }
}
