using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Models;

namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// The HTTP calls to the app's API: the path is appended to ApplicationConfig.ApiBaseUrl and the signed-in
    /// member's access token is sent as a bearer token. Each call answers null when the server can't be reached.
    /// </summary>
    public static class Service
    {
        private static readonly HttpClient client = new HttpClient();

        public static Task<HttpResponseMessage> HttpClientGetAsync(string apiMethod)
        {
            return SendAsync(HttpMethod.Get, apiMethod, null);
        }

        public static Task<HttpResponseMessage> HttpClientJsonBodyPostAsync(string rawRequestJson, string ctrlMethod, bool isPutMethod)
        {
            return SendAsync(isPutMethod ? HttpMethod.Put : HttpMethod.Post, ctrlMethod, rawRequestJson);
        }

        public static Task<HttpResponseMessage> HttpClientBodyPostAsync(string ctrlMethod, string rawRequestJson, bool isPutMethod)
        {
            return SendAsync(isPutMethod ? HttpMethod.Put : HttpMethod.Post, ctrlMethod, rawRequestJson);
        }

        /// <summary>
        /// Sends a log (JSNLog format) to the server's log receiver.
        /// </summary>
        public static Task<HttpResponseMessage> HttpClientJsonBodyPostLogAsync(string rawRequestJson)
        {
            return SendAsync(HttpMethod.Post, "/jsnlog.logger", rawRequestJson);
        }

        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string json)
        {
            var request = new HttpRequestMessage(method, ApplicationConfig.ApiBaseUrl + path) { Version = HttpVersion.Version11 };
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            SessionManager.Instance.Properties.TryGetValue("SessionModel", out object session);
            string accessToken = (session as SessionModel)?.access_token;
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            try
            {
                return await client.SendAsync(request);
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }
    }
}
