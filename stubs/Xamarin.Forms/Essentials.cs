// Part of the Xamarin.Forms stand-in: the Xamarin.Essentials members the app uses (WebAuthenticator, DeviceDisplay, ColorConverters).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        /// <summary>The stand-in's platform hook: the platform's browser opens the URL and returns the parameters of the callback URL it ends at.</summary>
        public static Func<Uri, Uri, Task<WebAuthenticatorResult>> PlatformAuthenticate { get; set; }

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (callbackUrl == null) throw new ArgumentNullException(nameof(callbackUrl));
            // Xamarin.Essentials opens the system browser itself; here the call only reaches the
            // hook, and an unset hook throws InvalidOperationException.
            var platform = PlatformAuthenticate ?? throw new InvalidOperationException("WebAuthenticator.PlatformAuthenticate is not set: the platform (the phone stand-in) must set it.");
            return platform(url, callbackUrl);
        }
    }

    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult() { }

        /// <summary>The parameters of a callback URL's query and fragment.</summary>
        public WebAuthenticatorResult(Uri uri)
        {
            foreach (var part in new[] { uri.Query, uri.Fragment })
                foreach (var pair in part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    this.Properties[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
        }

        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            foreach (var pair in properties) this.Properties[pair.Key] = pair.Value;
        }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public enum DisplayOrientation { Unknown = 0, Portrait = 1, Landscape = 2 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            this.Width = width;
            this.Height = height;
            this.Density = density;
            this.Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
    }

    /// <summary>
    /// Unlike Xamarin.Essentials, this stub has no MainDisplayInfoChanged event, so
    /// SetMainDisplayInfo changes the value without notifying anyone.
    /// </summary>
    public static class DeviceDisplay
    {
        /// <summary>A portrait phone screen until the platform reports another through SetMainDisplayInfo.</summary>
        public static DisplayInfo MainDisplayInfo { get; private set; } = new DisplayInfo(1080, 1920, 2.75, DisplayOrientation.Portrait);

        /// <summary>The stand-in's platform hook: the screen changed (e.g. rotated).</summary>
        public static void SetMainDisplayInfo(DisplayInfo info) => MainDisplayInfo = info;
    }

    public static class ColorConverters
    {
        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
        public static System.Drawing.Color FromHex(string hex)
        {
            hex = hex?.Trim().TrimStart('#') ?? throw new ArgumentNullException(nameof(hex));
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
                throw new ArgumentException($"\"{hex}\" is not a hex colour", nameof(hex));
            return System.Drawing.Color.FromArgb(unchecked((int)argb));
        }
    }
}
