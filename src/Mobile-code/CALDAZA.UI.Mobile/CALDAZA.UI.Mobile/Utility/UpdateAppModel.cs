/*
 * Plain title and message pair with no behavior.
 */
namespace CALDAZA.UI.Mobile.Utility
{
    public class UpdateAppModel
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
