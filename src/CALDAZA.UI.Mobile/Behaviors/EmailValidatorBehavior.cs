using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// The e-mail check the pages attach to their entries; no page reads a result from it (the page models check
    /// the address with <see cref="Utility.Validator.isValidEmail"/> when it is submitted).
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
    }
}
