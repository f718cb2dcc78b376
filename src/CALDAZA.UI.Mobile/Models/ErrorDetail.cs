namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// One error of a <see cref="BadRequestError"/>.
    /// </summary>
    public class ErrorDetail
    {
        public string err_key { get; set; }
        public string err_desc { get; set; }
    }
}
