using System;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using CALDAZA.UI.Mobile.Controls;
using Xamarin.Forms;
using CALDAZA.UI.Mobile.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// Pairs the raw response with a status for callers; only HttpResponseMessage is set by the
    /// methods below.
    /// </summary>
    public class CaldazaResponseMessage
    {
        public HttpResponseMessage HttpResponseMessage { get; set; }
        public HttpStatusCode StatusCode { get; internal set; }
    }
    public static class CaldazaServiceHandler
    {
        /// <summary>
        /// Order is connectivity, then maintenance, then the request. Null always means an alert or
        /// logout has already happened; a result is returned for OK and, here only, BadRequest.
        /// </summary>
        public static async Task<CaldazaResponseMessage> HttpClientJsonBodyPostAsync(string rawRequestJson, string ctrlMethod,string caller = null, bool isPutMethod = false)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_NO_INTERNET });
                return null;
            }
            // Makes an extra GET for the maintenance config before every call whose path is not
            // allow-listed.
            var maintenanceConfig = await IsMaintenanceActive(ctrlMethod);
            var AutoLogoutMessage = maintenanceConfig;
            // A non-empty message forces logout on the UI thread; null or empty lets the call
            // proceed.
            if (!string.IsNullOrEmpty(AutoLogoutMessage) && AutoLogoutMessage.Length != 0)
           {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SessionManager.Instance.ForceLogout(AutoLogoutMessage);
                });
                return null;
            }

            var response = await Service.HttpClientJsonBodyPostAsync(rawRequestJson, ctrlMethod, isPutMethod);
            if (response != null)
            {
                switch (response.StatusCode)
                {
                    // Status 0 gets the generic failure alert.
                    case 0:
                        AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_WENT_WRONG });
                        return null;
                    case HttpStatusCode.OK:
                        return new CaldazaResponseMessage { HttpResponseMessage = response };
                    // Unlike the other wrappers, a 400 goes back to the caller, who must read its
                    // body and raise any alert.
                    case HttpStatusCode.BadRequest:
                        return new CaldazaResponseMessage { HttpResponseMessage = response };
                    // A 401 logs out without the forced-logout message.
                    case HttpStatusCode.Unauthorized:
                        AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_UNAUTHORIZED });
                        SessionManager.Instance.Logout(false);
                        return null;
                    default:
                        HandleUnsuccessfulRequest(response, caller);
                        return null;
                }
            }
            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_SERVICE_UNAVAILABLE });
            return null;
        }

        /// <summary>
        /// When isCHCEnabled is false, failures show the EOB request title and message instead of
        /// the generic alert; a 400 falls into default.
        /// </summary>
        public static async Task<CaldazaResponseMessage> HttpClientJsonBodyPostForEOBAsync(string rawRequestJson, bool isCHCEnabled,string ctrlMethod, string caller, bool isPutMethod = false)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_NO_INTERNET });
                return null;
            }
            var maintenanceConfig = await IsMaintenanceActive(ctrlMethod);
            var AutoLogoutMessage = maintenanceConfig;
            if (!string.IsNullOrEmpty(AutoLogoutMessage) && AutoLogoutMessage.Length != 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SessionManager.Instance.ForceLogout(AutoLogoutMessage);
                });
                return null;
            }

            var response = await Service.HttpClientJsonBodyPostAsync(rawRequestJson, ctrlMethod, isPutMethod);
            if (response != null)
            {
                switch (response.StatusCode)
                {
                    case 0:
                        if (isCHCEnabled) 
                        {
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_WENT_WRONG });
                        }
                        else
                        {
                            AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.EOB_REQUEST_TITLE_MESSAGE, Message = StringResources.EOB_REQUEST_DESC_MESSAGE });
                        }
                        return null;
                    case HttpStatusCode.OK:
                        return new CaldazaResponseMessage { HttpResponseMessage = response };
                    case HttpStatusCode.Unauthorized:
                        AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_UNAUTHORIZED });
                        SessionManager.Instance.Logout(false);
                        return null;
                    default:
                        if (isCHCEnabled)
                        { HandleUnsuccessfulRequest(response, caller); }
                        else { AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.EOB_REQUEST_TITLE_MESSAGE, Message = StringResources.EOB_REQUEST_DESC_MESSAGE }); }
                        return null;
                }
            }
            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_SERVICE_UNAVAILABLE });
            return null;
        }

        /// <summary>
        /// Same flow as the JSON POST, but with the body optional and sent through
        /// HttpClientBodyPostAsync; a 400 is handled here and null is returned.
        /// </summary>
        public static async Task<CaldazaResponseMessage> HttpClientPostAsync(string ctrlMethod, string caller = null, bool isPutMethod = false, string rawRequestJson = null)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_NO_INTERNET });
                return null;
            }
            var maintenanceConfig = await IsMaintenanceActive(ctrlMethod);
            var AutoLogoutMessage = maintenanceConfig;
            if (!string.IsNullOrEmpty(AutoLogoutMessage) && AutoLogoutMessage.Length != 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SessionManager.Instance.ForceLogout(AutoLogoutMessage);
                });
                return null;
            }

            var response = await Service.HttpClientBodyPostAsync(ctrlMethod, rawRequestJson, isPutMethod);
            if (response != null)
            {
                switch (response.StatusCode)
                {
                    case 0:
                        AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_WENT_WRONG });
                        return null;
                    case HttpStatusCode.OK:
                        return new CaldazaResponseMessage { HttpResponseMessage = response };
                    case HttpStatusCode.Unauthorized:
                        AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_UNAUTHORIZED });
                        SessionManager.Instance.Logout(false);
                        return null;
                    default:
                        HandleUnsuccessfulRequest(response, caller);
                        return null;
                }
            }
            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_SERVICE_UNAVAILABLE });
            return null;
        }

        /// <summary>
        /// A 400 is handled through HandleUnsuccessfulRequest and null is returned, so callers only
        /// ever get OK responses.
        /// </summary>
        public static async Task<CaldazaResponseMessage> HttpClientGetAsync(string apiMethod, string caller = null)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_NO_INTERNET });
                return null;
            }
            var maintenanceConfig = await IsMaintenanceActive(apiMethod);
            var AutoLogoutMessage = maintenanceConfig;
            if (!string.IsNullOrEmpty(AutoLogoutMessage) && AutoLogoutMessage.Length != 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SessionManager.Instance.ForceLogout(AutoLogoutMessage);
                });
                return null;
            }

            var response = await Service.HttpClientGetAsync(apiMethod);
            if (response != null)
            {
                if (response.StatusCode == 0)
                {
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_WENT_WRONG });
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return new CaldazaResponseMessage { HttpResponseMessage = response };
                }
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_UNAUTHORIZED });
                    SessionManager.Instance.Logout(false);
                    return null;
                }
                HandleUnsuccessfulRequest(response, caller);
            }
            else
            {
                AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_SERVICE_UNAVAILABLE });
                return null;
            }
            return null;
        }

        /// <summary>
        /// Sends the last stored fatal error, silently skipping when offline or when nothing is
        /// stored. The file is deleted only on a 200, so a failed send is retried on the next call.
        /// </summary>
        public static async Task RetreiveLogAndSendToServer()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return;
            }
            var message = DependencyService.Get<IFatalErrorLogger>().getLastFatalError();
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            var model = new FatalError { r = "Fatal crash stack trace" };
            var lmnts = new System.Collections.Generic.List<lmnt>();
            // Milliseconds since the epoch, taken from local time: 1.5 seconds past the epoch
            // gives 1500.
            var lmnt = new lmnt { l = 1, m = message, n = "Mobile", t = Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds) };

            lmnts.Add(lmnt);
            model.lg = lmnts;
            var response = await Service.HttpClientJsonBodyPostLogAsync(JsonConvert.SerializeObject(model));
            if (response != null)
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        var caldazaResponse = new CaldazaResponseMessage();
                        caldazaResponse.HttpResponseMessage = response;
                        DependencyService.Get<IFatalErrorLogger>().deleteLastLogFile();
                        break;
                    // A 401 is ignored here, with no alert and no logout.
                    case HttpStatusCode.Unauthorized:
                        break;
                    case 0:
                        AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_WENT_WRONG });
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The caller string becomes the alert title. A 400 gets its body parsed for detailed
        /// messages; any other status gets the generic alert.
        /// </summary>
        private static void HandleUnsuccessfulRequest(HttpResponseMessage response, string caller)
        {
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                ErrorHandler.HandleBadRequest(response, caller);
            }
            else
            {
                ErrorHandler.HandleOtherUnsuccessfulRequest(caller);
            }
        }

        private static void HandleServerUnavailable(string caller)
        {
            ErrorHandler.ShowServerUnavailable(caller);
        }

        private static void HandleNoInternet(string caller)
        {
            ErrorHandler.ShowNoInternet(caller);
        }
        /// <summary>
        /// Returns the config only when both IsActive and IsPDBActive are true. A null GET result
        /// also raises a service-unavailable alert.
        /// </summary>
        public static async Task<MaintenanceConfig> GetMaintenanceConfigData()
        {
            var maintenanceResponse = await HttpClientGetAsync(string.Format("/Configuration/MaintenanceConfig"), StringResources.ALERT_TITLE_MAINTENANCE_APPLICATION_CONFIG);
            if (maintenanceResponse != null)
            {
                var maintenanceConfig = JsonConvert.DeserializeObject<MaintenanceConfig>(await maintenanceResponse.HttpResponseMessage.Content.ReadAsStringAsync());
                if (maintenanceConfig.IsActive && maintenanceConfig.IsPDBActive)
                {
                    return maintenanceConfig;
                }
                return null;
            }
            AlertHandler.Instance.SendMessage(new AlertModel { Title = "", Message = StringResources.ALERT_SERVICE_UNAVAILABLE });
            return null;
        }
        /// <summary>
        /// Returns the auto-logout message during active maintenance and an empty string otherwise.
        /// </summary>
        private static async Task<string> IsMaintenanceActive(string apiMethod)
        {
            // "/Configuration/MaintenanceConfig" must stay on this list; otherwise fetching the
            // config would run this check again without end.
            string[] allowedMethods = { "/Account/CheckMaintenanceActive", "/Configuration/MaintenanceConfig", "/Version/VerifyAppVersion", "/Account/UpdateUserSession" };
            var index = apiMethod.IndexOf('?');
            var subString = string.Empty;
            // The query string is dropped before matching: "/Version/VerifyAppVersion?v=2"
            // matches. A '?' at index 0 is not stripped.
            if (index > 0) 
            { 
                subString = apiMethod.Substring(0, index); 
            }
            else 
            { 
                subString = apiMethod; 
            }
            
            if (Array.Exists(allowedMethods, element => element == subString))
            {
                return string.Empty;
            }
            var maintenanceConfig = await GetMaintenanceConfigData();
            if (maintenanceConfig != null && maintenanceConfig.IsActive && maintenanceConfig.IsPDBActive)
            {
                return maintenanceConfig.AutoLogoutMessage;
            }
            return string.Empty;
        }

    }
}
