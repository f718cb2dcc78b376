using System.Collections.Generic;

namespace CALDAZA.UI.Mobile
{
    /// <summary>
    /// The app's server addresses: the API, the identity server and the fund's web site, all served by one host.
    /// </summary>
    public static class ApplicationConfig
    {
        static ApplicationConfig()
        {
            SetServer("http://127.0.0.1:5080/");
        }

        /// <summary>Base of the REST API; callers append paths that start with "/".</summary>
        public static string ApiBaseUrl { get; set; }

        /// <summary>The OpenID Connect authority.</summary>
        public static string IdentityServerUrl { get; set; }

        /// <summary>Token endpoint of the identity server (password grant).</summary>
        public static string TokenBaseUrl { get; set; }

        /// <summary>The fund's web site, ending with "/".</summary>
        public static string WebHomeUrl { get; set; }

        public static string RedirectUri { get; set; } = "caldaza://callback";

        public static string PostRedirectUri { get; set; } = "caldaza://signout";

        public static string PaymentEnvironment { get; set; } = "sandbox";

        public static string TermsConditionsUrl => WebHomeUrl + "TermsOfUse.html";

        public static string PrivacyUrl => WebHomeUrl + "PrivacyRights.html";

        public static string Exer_Urgent_Care => WebHomeUrl + "mp3network/ExerUrgentCare.html";

        /// <summary>
        /// Points every address at the server whose root is baseUrl (e.g. "http://127.0.0.1:5080/").
        /// </summary>
        public static void SetServer(string baseUrl)
        {
            WebHomeUrl = baseUrl.TrimEnd('/') + "/";
            ApiBaseUrl = WebHomeUrl + "api";
            IdentityServerUrl = WebHomeUrl + "identity";
            TokenBaseUrl = IdentityServerUrl + "/connect/token";
        }

        public static string GetConfigurationValue(string key)
        {
            var values = new Dictionary<string, string>
            {
                { "android_store_url", WebHomeUrl + "store/android.html" },
                { "ios_store_url", WebHomeUrl + "store/ios.html" },
                { "windows_store_url", WebHomeUrl + "store/windows.html" },
            };
            return values.TryGetValue(key, out string value) ? value : null;
        }
    }
}
