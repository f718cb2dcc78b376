using System.Collections.Generic;

namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// The body of a 400 Bad Request answer.
    /// </summary>
    public class BadRequestError
    {
        public List<ErrorDetail> Errors { get; set; }
    }
}
