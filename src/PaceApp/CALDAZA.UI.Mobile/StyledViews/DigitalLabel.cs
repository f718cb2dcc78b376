/*
 * A label that uses Device.OnPlatform to pick an LED-style font family, font size and width
 * request for each platform.
 */
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.StyledViews
{
    public class DigitalLabel : Label
    {
        public DigitalLabel()
        {
            this.FontFamily = Device.OnPlatform(iOS: "digitaliphone", Android: "LED.ttf#LED", WinPhone: "LED");
            this.FontSize = Device.OnPlatform(12, 28, 20);
            this.WidthRequest = Device.OnPlatform(155, 155, 75);
        }
    }
}
