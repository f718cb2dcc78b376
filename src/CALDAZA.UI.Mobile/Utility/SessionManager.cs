using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Pages.Authentication;
using IdentityModel.OidcClient;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// The signed-in member's session: sign-in and sign-out with the identity server, the session model,
    /// and the timer that signs the member out after the session timeout passes without a touch.
    /// </summary>
    public class SessionManager
    {
        private const string ClientId = "caldaza.mobile";
        private const string Scope = "openid profile caldaza.api";
        private static readonly object instanceLock = new object();
        private static SessionManager _instance;
        /// <summary>
        /// StartTimer and Logout both raise this counter, and a timer tick whose captured value no
        /// longer matches stops. So only the newest timer can ever sign the member out.
        /// </summary>
        private int _timerGeneration;
        /// <summary>
        /// Set while the forced-logout alert is open, so repeated ForceLogout calls do not stack
        /// alerts or sign out twice.
        /// </summary>
        private bool _isForcingLogout;

        public static SessionManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    // Created lazily under the lock, so concurrent first reads share one instance.
                    // A replaced instance's timers stop themselves at their next tick.
                    return _instance ?? (_instance = new SessionManager());
                }
            }
            set
            {
                lock (instanceLock)
                {
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// The session's values; "SessionModel" holds the signed-in member's SessionModel.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        private SessionModel Session => this.Properties.TryGetValue("SessionModel", out object session) ? session as SessionModel : null;

        /// <summary>
        /// The signed-in member's employee id.
        /// </summary>
        public static string EmployeeId()
        {
            return Instance.Session?.empId;
        }

        /// <summary>
        /// True when the signed-in member has the person type (Participant, Dependent, Beneficiary); the token lists them comma-separated.
        /// </summary>
        public bool hasPersonType(string personType)
        {
            // With no session, the empty string splits into one empty entry, so the result is
            // false for any non-empty personType. Entries are trimmed and compared ignoring case,
            // so "Participant, Dependent" matches "dependent".
            return (this.Session?.personTypes ?? string.Empty).Split(',').Any(type => string.Equals(type.Trim(), personType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Signs in through the identity server's login page in the browser; null when the user closed the browser.
        /// </summary>
        public async Task<LoginResult> LoginWithIdentityServer()
        {
            try
            {
                // The remembered user name (Forgot username) fills the sign-in form.
                string userName = await new DataStorageService().Get_Value("cache");
                var request = new LoginRequest();
                if (!string.IsNullOrEmpty(userName))
                {
                    request.FrontChannelExtraParameters = new Dictionary<string, string> { { "login_hint", userName } };
                }
                return await this.CreateOidcClient().LoginAsync(request);
            }
            catch (OperationCanceledException)
            {
                // Only cancellation becomes null; any other failure reaches the caller.
                return null;
            }
        }

        /// <summary>
        /// Ends the session at the identity server, forgets it and shows the Login page;
        /// isSessionExpired tells the member that the session timed out.
        /// </summary>
        public async void Logout(bool isSessionExpired)
        {
            // The session is read before it is removed because its identity token is still needed
            // for the server-side logout below.
            SessionModel session = this.Session;
            // Raising the counter makes any running session timer stop at its next tick.
            this._timerGeneration++;
            this.Properties.Remove("SessionModel");
            UserCache.Instance = null;
            App.notificationTimer = false;
            App.mailNotificationJobStarted = false;
            // Nothing is left to end and Login is already showing. Without a session but on
            // another page, Login is still shown.
            if (session == null && Application.Current?.MainPage is Login)
            {
                return;
            }
            if (!string.IsNullOrEmpty(session?.identity_token))
            {
                try
                {
                    await this.CreateOidcClient().LogoutAsync(new LogoutRequest { IdTokenHint = session.identity_token });
                }
                catch (Exception)
                {
                    // The browser reads the post-logout callback as a sign-in answer and fails on it; the session is over all the same.
                }
            }
            DependencyService.Get<IAppHelper>()?.ClearCookies();
            // After the await this may run off the UI thread, and MainPage must be set on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new Login(null);
                if (isSessionExpired)
                {
                    AlertHandler.Instance.SendMessage(new AlertModel { Title = StringResources.ALERT_TITLE_SESSION, Message = StringResources.ALERT_MESSAGE_SESSION });
                }
            });
        }

        /// <summary>
        /// Shows why the session must end (e.g. maintenance), then signs out once the member closes the message.
        /// </summary>
        public void ForceLogout(string message)
        {
            // Only one forced logout at a time, and none when nobody is signed in.
            if (this._isForcingLogout || this.Session == null)
            {
                return;
            }
            this._isForcingLogout = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await AlertHandler.Instance.ShowAsync(new AlertModel { Title = StringResources.ALERT_TITLE_SESSION_ABORTED, Message = message });
                this._isForcingLogout = false;
                // The member may have signed out while the alert was open, so this avoids a second
                // Logout.
                if (this.Session != null)
                {
                    this.Logout(false);
                }
            });
        }

        /// <summary>
        /// Starts the session timer: the member is signed out when the token's sessiontimeout (minutes) passes without a touch.
        /// </summary>
        public void StartTimer()
        {
            // A missing, unparsable, zero or negative timeout starts no timer. The invariant
            // culture reads "7.5" as 7 minutes 30 seconds on every device.
            if (!double.TryParse(this.Session?.sessiontimeout, NumberStyles.Float, CultureInfo.InvariantCulture, out double minutes) || minutes <= 0)
            {
                return;
            }
            int generation = ++this._timerGeneration;
            DateTime startTime = DateTime.Now;
            TimeSpan timeout = TimeSpan.FromMinutes(minutes);

            void Schedule(TimeSpan wait)
            {
                Device.StartTimer(wait, () =>
                {
                    if (generation != this._timerGeneration || _instance != this || this.Session == null)
                    {
                        return false;
                    }
                    DateTime lastTouch = DependencyService.Get<ITouchInterface>()?.lastTouchTime() ?? DateTime.MinValue;
                    // Touches from before this timer started do not count. Without a touch
                    // service, the start time is used.
                    DateTime lastUse = lastTouch > startTime ? lastTouch : startTime;
                    // For example, with a 20-minute timeout, a start at minute 0 and a last touch
                    // at minute 12, the tick at minute 20 finds 12 minutes left and reschedules
                    // for minute 32.
                    TimeSpan remaining = lastUse + timeout - DateTime.Now;
                    if (remaining <= TimeSpan.Zero)
                    {
                        this.Logout(true);
                    }
                    else
                    {
                        Schedule(remaining);
                    }
                    // Each timer fires once. The session is followed only by scheduling a new
                    // timer for the remaining time, not by polling.
                    return false;
                });
            }

            Schedule(timeout);
        }

        private OidcClient CreateOidcClient()
        {
            // A new client is built on each call, so the current ApplicationConfig values are
            // used.
            return new OidcClient(new OidcClientOptions
            {
                Authority = ApplicationConfig.IdentityServerUrl,
                ClientId = ClientId,
                Scope = Scope,
                RedirectUri = ApplicationConfig.RedirectUri,
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                LoadProfile = false,
                Browser = new Browser()
            });
        }
    }
}
