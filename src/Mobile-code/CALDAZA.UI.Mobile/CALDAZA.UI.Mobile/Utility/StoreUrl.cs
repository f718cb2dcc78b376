/*
 * Opens the store page for the running platform, using a store URL read from ApplicationConfig
 * under a key chosen by platform.
 */
using Xamarin.Forms;
using System;

namespace CALDAZA.UI.Mobile.Utility
{
    public class StoreUrl
    {
        public static void getStoreUrl()
        {
            string Url=String.Empty;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Url = ApplicationConfig.GetConfigurationValue("ios_store_url");
                    break;
                case Device.Android:
                    Url = ApplicationConfig.GetConfigurationValue("android_store_url");
                    break;
                case Device.UWP:
                    Url = ApplicationConfig.GetConfigurationValue("windows_store_url");
                    break;
                default:
                    // Any other platform falls back to the iOS store URL.
                    Url = ApplicationConfig.GetConfigurationValue("ios_store_url");
                    break;
            }
            // new Uri throws if the configured value is missing or is not an absolute URI.
            Device.OpenUri(new Uri(Url));
        }
    }
}
