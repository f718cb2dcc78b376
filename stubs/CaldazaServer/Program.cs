// Part of the stand-in for the app's back end: the program and the in-process host the phone and tests start.
using System.Text.RegularExpressions;
using CaldazaServer.Endpoints;

namespace CaldazaServer;

public static class Program
{
    /// <summary>dotnet run --project stubs/CaldazaServer [-- --port N] [--seed file] [--outbox file]</summary>
    public static async Task Main(string[] args)
    {
        int port = 5080;
        string seed = null, outbox = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--seed") seed = args[++i];
            else if (args[i] == "--outbox") outbox = args[++i];
        }
        await using var server = await CaldazaServerHost.StartAsync(port, seed, outbox);
        Console.WriteLine($"CALDAZA back-end stand-in on {server.BaseUrl} (API {server.BaseUrl}api, identity {server.BaseUrl}identity). Mail goes to {server.Outbox.Path}. Ctrl+C stops.");
        await server.App.WaitForShutdownAsync();
    }
}

/// <summary>Starts the back end in this process on 127.0.0.1:port and returns once it listens.</summary>
public static class CaldazaServerHost
{
    public static async Task<RunningServer> StartAsync(int port = 5080, string seedPath = null, string outboxPath = null)
    {
        var baseUrl = $"http://127.0.0.1:{port}/";
        var store = Store.Load(seedPath, baseUrl);
        var outbox = new Outbox(outboxPath ?? Path.Combine(FindProjectDir() ?? AppContext.BaseDirectory, "outbox.txt"));
        var identity = new Identity(store, baseUrl);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(Program).Assembly.GetName().Name });
        builder.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Error);
        builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, port, o => o.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http1));
        var app = builder.Build();
        var gate = new SemaphoreSlim(1, 1);
        // Each request holds this one-slot semaphore for its whole handling, so requests run one
        // at a time, unlike a normal ASP.NET Core host, which handles them concurrently. As a
        // result, no two handlers use the Store or Identity's dictionaries at once.
        app.Use(async (h, next) =>
        {
            h.Request.Path = new PathString(Regex.Replace(h.Request.Path.Value ?? "/", "/{2,}", "/"));
            await gate.WaitAsync();
            try { await next(h); } finally { gate.Release(); }
        });
        app.UseRouting();

        var api = new Api(store, identity, outbox, baseUrl);
        identity.Map(app);
        var anon = app.MapGroup("/api");
        var auth = app.MapGroup("/api").AddEndpointFilter(async (f, next) =>
        {
            var m = identity.Authenticate(f.HttpContext);
            if (m == null) return Results.Unauthorized();
            store.Process(m);
            f.HttpContext.Items["member"] = m;
            return await next(f);
        });
        Account.Map(anon, auth, api);
        Configuration.Map(anon, auth, api);
        Payment.Map(auth, api);
        Health.Map(auth, api);
        Features.Map(anon, auth, api);
        Site.Map(app, api);

        await app.StartAsync();
        return new RunningServer(app, store, outbox, port, baseUrl);
    }

    static string FindProjectDir()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
        {
            var p = Path.Combine(d.FullName, "stubs", "CaldazaServer");
            if (File.Exists(Path.Combine(p, "CaldazaServer.csproj"))) return p;
            if (File.Exists(Path.Combine(d.FullName, "CaldazaServer.csproj"))) return d.FullName;
        }
        return null;
    }
}

public sealed class RunningServer : IAsyncDisposable
{
    public RunningServer(WebApplication app, Store store, Outbox outbox, int port, string baseUrl)
    {
        this.App = app; this.Store = store; this.Outbox = outbox; this.Port = port; this.BaseUrl = baseUrl;
    }

    public WebApplication App { get; }
    public Store Store { get; }
    public Outbox Outbox { get; }
    public int Port { get; }
    /// <summary>http://127.0.0.1:port/ (the web site; the API is under api, the identity server under identity).</summary>
    public string BaseUrl { get; }

    public async ValueTask DisposeAsync()
    {
        await this.App.StopAsync();
        await this.App.DisposeAsync();
    }
}

/// <summary>What every endpoint area shares.</summary>
public sealed class Api
{
    public Api(Store store, Identity identity, Outbox outbox, string baseUrl)
    {
        this.Store = store; this.Identity = identity; this.Outbox = outbox; this.BaseUrl = baseUrl;
    }

    public Store Store { get; }
    public Identity Identity { get; }
    public Outbox Outbox { get; }
    public string BaseUrl { get; }

    public static Member Me(HttpContext h) => (Member)h.Items["member"];

    /// <summary>The empId a query names must be the signed-in member's own.</summary>
    public static bool Own(HttpContext h, string empId) => empId == null || empId == Me(h).EmpId.ToString();
}
