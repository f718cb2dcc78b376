/*
 * XAML markup extension that looks up its Text key in a fixed resource set in its own assembly. It
 * always uses English and returns the key itself when no entry is found.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UsingResxLocalization
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "CALDAZA.UI.Mobile.StringResources";
        public TranslateExtension()
        {
            // The culture is fixed to "en", so the device language never changes the lookup.
            this.ci = new CultureInfo("en");
        }
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no key set, the extension returns an empty string.
            if (Text == null)
                return "";

            // A new ResourceManager is created on every evaluation.
            var resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            var translation = resmgr.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;

        }
    }
}
