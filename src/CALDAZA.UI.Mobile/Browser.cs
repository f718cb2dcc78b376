/*
 * Supplies the browser step for the OIDC client: it builds the start URL, runs the platform web
 * authenticator against the configured redirect URI, and rebuilds the result as a redirect URI
 * with a fragment for the OIDC client to parse. Sign-out URLs switch to form-post mode and get a
 * post-logout redirect. Login URLs force a login prompt and carry the app version. A
 * temporary-password error is caught so the app can show a change-password page, and the error is
 * still passed on to the client.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using IdentityModel.OidcClient.Browser;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages;
using CALDAZA.UI.Mobile.Pages.Authentication;
using CALDAZA.UI.Mobile.Utility;
using static IdentityModel.OidcClient.OidcClientOptions;

namespace CALDAZA.UI.Mobile
{
    public class Browser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = "";
            // Sign-out is told apart from login only by the text "endsession" appearing in the
            // start URL.
            if (options.StartUrl.Contains("endsession"))
            {
                options.ResponseMode = AuthorizeResponseMode.FormPost;
                // Parameters are added with "&", so the start URL must already contain a query
                // string.
                url = options.StartUrl + "&post_logout_redirect_uri=" + ApplicationConfig.PostRedirectUri;

            }
            else
            {
                // The app version comes from a platform-specific service registered with the
                // DependencyService.
                var appVersion = DependencyService.Get<IAppHelper>().GetAppVersionName();
                url = options.StartUrl + "&accessType=mobile&prompt=login&browser=null&appVersion=" + appVersion;
            }


            try
            {
                // The call finishes when the browser reaches RedirectUri, and the parameters from
                // that redirect appear in Properties.
                var authResult = await WebAuthenticator.AuthenticateAsync(
                    new Uri(url),
                    new Uri(ApplicationConfig.RedirectUri));


                return new BrowserResult
                {
                    Response = ParseAuthenticatorResult(authResult)
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private string ParseAuthenticatorResult(WebAuthenticatorResult result)
        {
            try
            {
                // The key checks come before each indexer read, so a result with no "error" key
                // goes to the success branch instead of throwing.
                if (result.Properties.ContainsKey("error") && result?.Properties["error"] == "interaction_required" &&
                    result.Properties.ContainsKey("error_description") && result?.Properties["error_description"].Contains("TempPassword") == true)
                {
                    var errorType = result?.Properties["error"];
                    var error = result?.Properties["error_description"];
                    var state = result?.Properties["state"];
                    var sessionState = result?.Properties["session_state"];
                    // The code is the text after the first '=' in the decoded description; for
                    // "TempPassword=ab=c" it is "ab".
                    var code = WebUtility.UrlDecode(error).Split('=')[1];
                    var changePassRequest = new ChangePasswordRequest
                    {
                        Code = code
                    };

                    // The page swap is queued on the UI thread, and the error URI below is
                    // returned without waiting for it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new ChangePassword(changePassRequest);

                    });
                    return ApplicationConfig.RedirectUri + "#error=" + errorType + "&state=" + state + "&session_state=" + sessionState;
                }
                else if (result.Properties.ContainsKey("error"))
                {
                    // TryGetValue leaves a missing state as null, which concatenates as an empty
                    // value.
                    result.Properties.TryGetValue("state", out var errorState);
                    return ApplicationConfig.RedirectUri + "#error=" + result.Properties["error"] + "&state=" + errorState;
                }
                else
                {
                    // Each read here uses the indexer, so a missing key throws
                    // KeyNotFoundException, which is then rethrown.
                    var code = result?.Properties["code"];
                    var scope = result?.Properties["scope"];
                    var state = result?.Properties["state"];
                    var sessionState = result?.Properties["session_state"];
                    return ApplicationConfig.RedirectUri + "#code=" + code + "&scope=" + scope + "&state=" + state + "&session_state=" + sessionState;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

    }
}
