// Part of the phone stand-in: the driver. Starts the back end (if none answers) and the app on the phone's main loop,
// shows the screen, runs the typed commands and waits until the app is idle after each.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CaldazaServer;
using CALDAZA.UI.Mobile;
using CALDAZA.UI.Mobile.Controls;
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CaldazaPhone;

/// <summary>A mistake in a command (nothing to tap with that number, no dialog to answer, …).</summary>
public sealed class PhoneException(string message) : Exception(message);

public sealed class Phone : IAsyncDisposable
{
    public sealed class Options
    {
        /// <summary>Start the back-end stand-in in this process when nothing answers on ApplicationConfig's port.</summary>
        public bool StartServer = true;
        /// <summary>The app's own data folder (its LocalApplicationData); null: the user's.</summary>
        public string DataDir;
        /// <summary>Where downloads are saved; null: stubs/Phone/downloads.</summary>
        public string DownloadsDir;
        /// <summary>The version name the app reports; null: the app assembly's version.</summary>
        public string AppVersion;
        public TimeSpan IdleTimeout = TimeSpan.FromSeconds(60);
    }

    static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(50);
    readonly MainLoop _loop = new();
    readonly List<Dialog> _dialogs = new();
    readonly List<string> _notices = new();
    readonly ConditionalWeakTable<View, WebFrame> _frames = new();
    readonly TimeSpan _idleTimeout;
    WebFrame _browser;
    TaskCompletionSource<WebAuthenticatorResult> _browserResult;
    string _lastShape;

    Phone(Options o)
    {
        this._idleTimeout = o.IdleTimeout;
        if (o.DataDir != null)
        {
            Directory.CreateDirectory(o.DataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", o.DataDir);
        }
        this.DownloadsDir = o.DownloadsDir ?? Path.Combine(ProjectDir() ?? Directory.GetCurrentDirectory(), "downloads");
        this.AppVersion = o.AppVersion ?? typeof(App).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
        this.FatalLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CALDAZA.Phone", "fatal.log");
        this.Cookies = new CookieContainer();
        this.Web = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, CookieContainer = this.Cookies });
        this._loop.OpenUri = uri => this.Notice("opened " + uri);
        this._loop.Crashed += this.OnCrash;
    }

    /// <summary>The back end this phone started (null when one was already running).</summary>
    public RunningServer Server { get; private set; }
    public App App { get; private set; }
    public bool Closed { get; private set; }
    /// <summary>The exception that crashed the app, if it crashed.</summary>
    public Exception Crash { get; private set; }
    public string AppVersion { get; }
    public string DownloadsDir { get; }
    public string FatalLog { get; }
    public DateTime LastTouch { get; private set; } = DateTime.Now;
    public CookieContainer Cookies { get; }
    /// <summary>The phone's own web client (browser, web views, downloads).</summary>
    public HttpClient Web { get; }

    public static async Task<Phone> Start(Options options = null)
    {
        HttpWatch.Ensure();
        var phone = new Phone(options ?? new Options());
        var site = new Uri(ApplicationConfig.WebHomeUrl);
        if ((options?.StartServer ?? true) && !await Answers(site.Port))
            phone.Server = await CaldazaServerHost.StartAsync(site.Port);
        Device.PlatformServices = phone._loop;
        WebAuthenticator.PlatformAuthenticate = phone.Authenticate;
        phone._loop.Invoke(() =>
        {
            // A new app process: no subscriptions, and the app's own static switches at their first values.
            MessagingCenter.ClearSubscribers();
            App.IsRefreshTranscationList = false;
            App.IsRefreshWorkHistoryList = true;
            App.notificationTimer = App.mailNotificationJobStarted = false;
            var helper = new AppHelper(phone);
            DependencyService.RegisterSingleton<IAppHelper>(helper);
            DependencyService.RegisterSingleton<ICloseApplication>(helper);
            DependencyService.RegisterSingleton<ITouchInterface>(helper);
            DependencyService.RegisterSingleton<IFatalErrorLogger>(helper);
            DependencyService.RegisterSingleton<IDownloadManager>(new DownloadManager(phone));
            DependencyService.RegisterSingleton<IIncorrectAddressDialog>(new IncorrectAddressDialog(phone));
            DependencyService.RegisterSingleton<INonCancelableDialog>(new NonCancelableDialog(phone));
            DependencyService.RegisterSingleton<ICancelableDialog>(new CancelableDialog(phone));
            MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, a) => phone.ShowDialog(new Dialog
            {
                Kind = "alert", Title = a.Title, Message = a.Message, Cancelable = true,
                Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList(),
                Answer = b => a.SetResult(b != null && b == a.Accept),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (page, a) => phone.ShowDialog(new Dialog
            {
                Kind = "menu", Title = a.Title, Cancelable = true,
                Buttons = new[] { a.Destruction }.Concat(a.Buttons).Append(a.Cancel).Where(b => b != null).ToList(),
                Answer = b => a.SetResult(b ?? a.Cancel),
            }));
            phone.App = new App();
            phone.App.SendStart();
            return 0;
        });
        phone.WaitIdle();
        return phone;
    }

    static async Task<bool> Answers(int port)
    {
        using var client = new TcpClient();
        try
        {
            await client.ConnectAsync(IPAddress.Loopback, port).WaitAsync(TimeSpan.FromSeconds(2));
            return true;
        }
        catch (Exception e) when (e is SocketException || e is TimeoutException) { return false; }
    }

    static string ProjectDir()
    {
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                if (File.Exists(Path.Combine(d.FullName, "Phone.csproj"))) return d.FullName;
                if (File.Exists(Path.Combine(d.FullName, "stubs", "Phone", "Phone.csproj"))) return Path.Combine(d.FullName, "stubs", "Phone");
            }
        return null;
    }

    // ---- what the platform parts call ----

    public void Notice(string text) { lock (this._notices) this._notices.Add(text); }

    public void ShowDialog(Dialog dialog) { lock (this._dialogs) this._dialogs.Add(dialog); }

    public void DismissDialog(string kind) { lock (this._dialogs) this._dialogs.RemoveAll(d => d.Kind == kind); }

    /// <summary>The app ends (its close call, back on its first page, or a crash): nothing of it runs any more.</summary>
    public void Close(string why)
    {
        if (this.Closed) return;
        this.Closed = true;
        this.Notice(why);
        this._loop.Stop();
    }

    void OnCrash(Exception e)
    {
        this.Crash = e;
        Directory.CreateDirectory(Path.GetDirectoryName(this.FatalLog));
        File.WriteAllText(this.FatalLog, e.ToString());
        this.Close($"the app stopped: {e.GetType().Name}: {e.Message}");
    }

    /// <summary>WebAuthenticator's platform part: the system browser opens the URL until it is sent to the callback's scheme.</summary>
    Task<WebAuthenticatorResult> Authenticate(Uri url, Uri callbackUrl)
    {
        var result = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        this._loop.BeginInvokeOnMainThread(() =>
        {
            var frame = new WebFrame(this, callbackUrl.Scheme);
            frame.Callback = uri =>
            {
                this._browser = null;
                result.TrySetResult(new WebAuthenticatorResult(uri));
            };
            this._browser = frame;
            this._browserResult = result;
            _ = frame.Go(new HttpRequestMessage(HttpMethod.Get, url));
        });
        return result.Task;
    }

    /// <summary>The browsing context of a WebView or HybridWebView, (re)loaded when its source changes.</summary>
    public WebFrame FrameOf(View view) => this._frames.TryGetValue(view, out var frame) ? frame : new WebFrame(this);

    static string SourceOf(View view) => view switch
    {
        HybridWebView h => h.Uri,
        WebView { Source: UrlWebViewSource u } => u.Url,
        WebView { Source: HtmlWebViewSource h } => h.BaseUrl + "\n" + h.Html,
        _ => null,
    };

    /// <summary>Starts loading the web views on screen whose source is new; true if any started.</summary>
    bool LoadWebViews()
    {
        bool started = false;
        void Visit(Element e)
        {
            if (e is VisualElement { IsVisible: false }) return;
            if ((e is WebView || e is HybridWebView) && SourceOf((View)e) is { } source)
            {
                var view = (View)e;
                if (this._frames.TryGetValue(view, out var known) && known.Source == source) return;
                var frame = this.NewFrame(view);
                frame.Source = source;
                this._frames.AddOrUpdate(view, frame);
                this.Load(view, frame);
                started = true;
            }
            else if (e is ListView list) foreach (var c in list.Cells) Visit(c);
            else foreach (var c in e.LogicalChildren) Visit(c);
        }
        if (this.ShownPage is { } page) Visit(page);
        return started;
    }

    WebFrame NewFrame(View view)
    {
        var frame = new WebFrame(this);
        if (view is HybridWebView hybrid)
            frame.Loaded = doc => doc.Callbacks.ForEach(hybrid.InvokeAction);
        else if (view is WebView web)
        {
            frame.Navigating = uri =>
            {
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = uri.ToString() }, uri.ToString());
                web.SendNavigating(args);
                return !args.Cancel;
            };
            frame.Loaded = doc => web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = doc.Url?.ToString() }, doc.Url?.ToString(), WebNavigationResult.Success));
        }
        return frame;
    }

    void Load(View view, WebFrame frame)
    {
        if (view is WebView { Source: HtmlWebViewSource html })
            frame.Doc = WebDoc.Parse(html.Html, Uri.TryCreate(html.BaseUrl, UriKind.Absolute, out var b) ? b : null);
        else if (Uri.TryCreate(SourceOf(view), UriKind.Absolute, out var url))
        {
            if (view is WebView) frame.Follow(url);
            else _ = frame.Go(new HttpRequestMessage(HttpMethod.Get, url));
        }
        else frame.Doc = new WebDoc { Nodes = { new WebText("(not a web address: " + SourceOf(view) + ")") } };
    }

    // ---- the screen and the commands ----

    Dialog TopDialog { get { lock (this._dialogs) return this._dialogs.LastOrDefault(); } }

    /// <summary>The page on screen: the top modal page, else MainPage, down through navigation and master-detail pages.</summary>
    Page ShownPage => ScreenWriter.CurrentPage(this.App?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? this.App?.MainPage);

    (string Text, List<Item> Items) Render()
    {
        List<string> notices;
        lock (this._notices) notices = this._notices.ToList();
        var writer = new ScreenWriter(this);
        var text = writer.Write(this.ShownPage, notices, this.TopDialog, this._browser, this.Closed);
        return (text, writer.Items);
    }

    /// <summary>The screen as text.</summary>
    public string Screen() => this.Closed ? this.Render().Text : this._loop.Invoke(() => this.Render().Text);

    /// <summary>The screen if the page, browser or dialog changed since the last call (for showing what happens while the user waits).</summary>
    public string ScreenIfChanged()
    {
        if (!this._loop.IsIdle && !this.Closed) return null;
        var shape = this.Closed ? "closed" : this._loop.Invoke(() =>
            $"{this.ShownPage?.GetHashCode()}|{this._browser?.Doc?.GetHashCode()}|{this.TopDialog?.GetHashCode()}");
        if (shape == this._lastShape) return null;
        this._lastShape = shape;
        return this.Screen();
    }

    /// <summary>The index of the entry equal to <paramref name="text"/> (ignoring case), else the first containing it.</summary>
    public static int Match(IList<string> entries, string text, string what)
    {
        text = Unquote(text);
        for (int pass = 0; pass < 2; pass++)
            for (int i = 0; i < entries.Count; i++)
                if (entries[i] != null && (pass == 0 ? string.Equals(WebDoc.Collapse(entries[i]), text, StringComparison.OrdinalIgnoreCase)
                        : entries[i].Contains(text, StringComparison.OrdinalIgnoreCase)))
                    return i;
        throw new PhoneException($"no {what} \"{text}\" (there are: {string.Join(", ", entries.Select(e => "\"" + e + "\""))})");
    }

    static string Unquote(string s)
    {
        s = s.Trim();
        return s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;
    }

    /// <summary>Splits "N rest" or "\"text\" rest" into the element it names and the rest.</summary>
    static (Item Item, string Argument) Target(List<Item> items, string args)
    {
        var m = Regex.Match(args.Trim(), "^(?:(\\d+)|\"([^\"]*)\"|(\\S+))\\s?(.*)$", RegexOptions.Singleline);
        if (!m.Success) throw new PhoneException("which element? give its number or its \"text\"");
        if (m.Groups[1].Success)
        {
            int n = int.Parse(m.Groups[1].Value);
            if (n < 1 || n > items.Count) throw new PhoneException($"there is no element {n} on the screen");
            return (items[n - 1], m.Groups[4].Value);
        }
        var name = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
        return (items[Match(items.Select(i => i.Text).ToList(), name, "element")], m.Groups[4].Value);
    }

    /// <summary>Runs one command (tap N|"text", type N text, pick N item, toggle N, date N yyyy-mm-dd, back, refresh, answer "button", wait seconds, screen),
    /// waits until the app is idle and returns the screen; null for a comment or an empty line.</summary>
    public string Run(string command)
    {
        command = command?.Trim() ?? "";
        if (command == "" || command.StartsWith('#')) return null;
        int space = command.IndexOf(' ');
        var verb = (space < 0 ? command : command[..space]).ToLowerInvariant();
        var args = space < 0 ? "" : command[(space + 1)..];
        lock (this._notices) this._notices.Clear();
        if (verb == "screen" || verb == "quit") return this.Screen();
        if (verb == "wait")
        {
            if (!double.TryParse(args, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                throw new PhoneException("wait how many seconds?");
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            this.WaitIdle();
            return this.Screen();
        }
        if (this.Closed) throw new PhoneException("the app is closed");
        this.LastTouch = DateTime.Now;
        this._loop.Invoke(() =>
        {
            try { this.Do(verb, args); }
            catch (Exception e) when (e is not PhoneException) { this.OnCrash(e); }
            return 0;
        });
        this.WaitIdle();
        return this.Screen();
    }

    void Do(string verb, string args)
    {
        switch (verb)
        {
            case "answer": this.Answer(args); break;
            case "back": this.Back(); break;
            case "refresh": this.PullToRefresh(); break;
            case "tap" or "type" or "pick" or "toggle" or "date":
                if (this.TopDialog is { } open) throw new PhoneException($"a {open.Kind} is open: answer it ({string.Join(" | ", open.Buttons)})");
                var (item, rest) = Target(this.Render().Items, args);
                if (!item.Enabled) throw new PhoneException($"\"{item.Text}\" is disabled");
                Action act = verb switch
                {
                    "tap" => item.Tap,
                    "type" => item.Type == null ? null : () => item.Type(rest),
                    "pick" => item.Pick == null ? null : () => item.Pick(rest),
                    "toggle" => item.Toggle,
                    _ => item.Date == null ? null : () => item.Date(DateTime.TryParseExact(rest.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                        ? d : throw new PhoneException("give the date as yyyy-mm-dd")),
                };
                if (act == null) throw new PhoneException($"can't {verb} the {item.Kind} \"{item.Text}\"");
                act();
                break;
            default: throw new PhoneException($"unknown command \"{verb}\" (tap, type, pick, toggle, date, back, refresh, answer, wait, screen, quit)");
        }
    }

    void Answer(string button)
    {
        var dialog = this.TopDialog ?? throw new PhoneException("there is no dialog to answer");
        var chosen = dialog.Buttons[Match(dialog.Buttons, button, "button")];
        lock (this._dialogs) this._dialogs.Remove(dialog);
        dialog.Answer(chosen);
    }

    /// <summary>Pulls the list on the screen down, as a finger does: a list with pull-to-refresh enabled starts refreshing.</summary>
    void PullToRefresh()
    {
        if (this.TopDialog is { } open) throw new PhoneException($"a {open.Kind} is open: answer it ({string.Join(" | ", open.Buttons)})");
        ListView Find(Element e) => e is VisualElement { IsVisible: false } ? null
            : e is ListView { IsPullToRefreshEnabled: true, IsEnabled: true } l ? l : e is ListView ? null : e.LogicalChildren.Select(Find).FirstOrDefault(l => l != null);
        var list = Find(ScreenWriter.CurrentPage(this.App.MainPage.Navigation.ModalStack.LastOrDefault() ?? this.App.MainPage))
            ?? throw new PhoneException("nothing on the screen can be pulled to refresh");
        if (list.RefreshCommand?.CanExecute(null) == false) return;
        list.IsRefreshing = true;
        list.RefreshCommand?.Execute(null);
    }

    void Back()
    {
        if (this.TopDialog is { } dialog)
        {
            if (!dialog.Cancelable) throw new PhoneException($"the {dialog.Kind} can't be closed with back: answer it");
            lock (this._dialogs) this._dialogs.Remove(dialog);
            dialog.Answer(null);
        }
        else if (this._browser != null)
        {
            this._browser = null;
            this._browserResult.TrySetCanceled();
        }
        else if (!(this.App.MainPage.Navigation.ModalStack.LastOrDefault() ?? this.App.MainPage).SendBackButtonPressed())
            this.Close("the app closed (back)");
    }

    /// <summary>Waits until no work is queued on the main loop, no HTTP request is in flight and nothing changed for a moment
    /// (an open dialog or browser waiting for the user, and timers waiting for their time, count as idle).</summary>
    public void WaitIdle()
    {
        var deadline = DateTime.UtcNow + this._idleTimeout;
        long last = -1;
        var since = DateTime.UtcNow;
        var cpu = Environment.CpuUsage.TotalTime;
        while (!this.Closed)
        {
            var now = DateTime.UtcNow;
            long stamp = this._loop.Stamp + HttpWatch.Stamp;
            bool busy = !this._loop.IsIdle || HttpWatch.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0 || stamp != last;
            // Work on other threads (the app's Task.Run) shows only as CPU time: a quiet moment must also be a cool one.
            if (!busy && now - since >= Settle && Environment.CpuUsage.TotalTime - cpu > Settle / 8) busy = true;
            if (busy) { last = stamp; since = now; cpu = Environment.CpuUsage.TotalTime; }
            else if (now - since >= Settle && !this._loop.Invoke(this.LoadWebViews)) return;
            if (now > deadline)
                throw new TimeoutException($"the app did not become idle in {this._idleTimeout.TotalSeconds} s (main loop idle: {this._loop.IsIdle}, requests in flight: {HttpWatch.InFlight})");
            Thread.Sleep(5);
        }
    }

    public async ValueTask DisposeAsync()
    {
        this._loop.Stop();
        WebAuthenticator.PlatformAuthenticate = null;
        MessagingCenter.ClearSubscribers();
        this.Web.Dispose();
        if (this.Server != null) await this.Server.DisposeAsync();
    }
}
