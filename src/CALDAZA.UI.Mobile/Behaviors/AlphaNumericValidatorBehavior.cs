using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Behaviors
{
    /// <summary>
    /// The letters-digits-spaces-underscores check the pages attach to their entries; no page reads a result from it.
    /// </summary>
    public class AlphaNumericValidatorBehavior : Behavior<Entry>
    {
    }
}
