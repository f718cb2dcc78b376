/*
 * A routing effect that resolves to the platform effect registered as CALDAZA.SizeFontToFitEffect.
 */
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.StyledViews
{
    public class SizeFontToFitEffect : RoutingEffect
    {
        public SizeFontToFitEffect() : base("CALDAZA.SizeFontToFitEffect")
        {
        }
    }
}
