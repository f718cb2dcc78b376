using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text.RegularExpressions;
using CaldazaPhone;
using CaldazaServer;
using CALDAZA.UI.Mobile;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Each test: the back end on a free loopback port with a fresh store and a temporary outbox, then the app on the phone.</summary>
public abstract class PhoneTest : IAsyncLifetime
{
    static readonly ResourceManager Resources = new("CALDAZA.UI.Mobile.StringResources", typeof(App).Assembly);
    readonly string _dir = Directory.CreateTempSubdirectory("caldaza-test-").FullName;

    protected RunningServer Server { get; private set; }
    protected Store Store => this.Server.Store;
    protected Phone Phone { get; private set; }

    /// <summary>The app's own text for a StringResources key.</summary>
    protected static string Text(string key) => Resources.GetString(key) ?? throw new KeyNotFoundException(key);

    public async Task InitializeAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        this.Server = await CaldazaServerHost.StartAsync(port, null, Path.Combine(this._dir, "outbox.txt"));
        ApplicationConfig.SetServer(this.Server.BaseUrl);
    }

    /// <summary>Starts the app (after the test has set up the store) and returns the first screen.</summary>
    protected async Task<string> Start()
    {
        this.Phone = await Phone.Start(new Phone.Options
        {
            StartServer = false, DataDir = Path.Combine(this._dir, "data"), DownloadsDir = Path.Combine(this._dir, "downloads"),
        });
        return this.Phone.Screen();
    }

    /// <summary>The unread count on the header's Mailbox link.</summary>
    protected static string Badge(string screen) => Regex.Match(screen, "link \"Mailbox\"\\n\\s+(\\d+)\\n").Groups[1].Value;

    /// <summary>Runs the commands in turn; returns the last screen.</summary>
    protected string Run(params string[] commands)
    {
        string screen = null;
        foreach (var command in commands) screen = this.Phone.Run(command);
        return screen;
    }

    /// <summary>Login, then the sign-in form in the browser.</summary>
    protected string SignIn(string user, string password = "Caldaza#2024") =>
        this.Run("tap \"Login\"", $"type \"User name\" {user}", $"type \"Password\" {password}", "tap \"Sign In\"");

    public async Task DisposeAsync()
    {
        if (this.Phone != null) await this.Phone.DisposeAsync();
        await this.Server.DisposeAsync();
        Directory.Delete(this._dir, true);
    }
}
