// Part of the phone stand-in: the program. dotnet run --project stubs/Phone [-- --port N] [--data DIR] [--version X.Y.Z]
// Reads one command a line from the keyboard or a piped file and shows the screen after each.
using CALDAZA.UI.Mobile;

namespace CaldazaPhone;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var options = new Phone.Options();
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") ApplicationConfig.SetServer($"http://127.0.0.1:{int.Parse(args[++i])}/");
            else if (args[i] == "--data") options.DataDir = args[++i];
            else if (args[i] == "--version") options.AppVersion = args[++i];
        }
        await using var phone = await Phone.Start(options);
        if (phone.Server != null)
            Console.WriteLine($"(back end started on {phone.Server.BaseUrl}; mail it sends goes to {phone.Server.Outbox.Path})");
        Console.WriteLine("Commands: tap N|\"text\", type N text, pick N item, toggle N, date N yyyy-mm-dd, back, refresh, answer \"button\", wait S, screen, quit");
        Console.Write(phone.ScreenIfChanged());
        var gate = new object();
        using var watcher = new Timer(_ =>
        {
            if (!Monitor.TryEnter(gate)) return;
            try { if (phone.ScreenIfChanged() is { } screen) Console.Write("\n" + screen + "> "); }
            catch (Exception) { }
            finally { Monitor.Exit(gate); }
        }, null, 1000, 1000);
        while (true)
        {
            Console.Write("> ");
            var line = Console.ReadLine();
            if (line == null || line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
            if (Console.IsInputRedirected) Console.WriteLine(line);
            lock (gate)
            {
                try
                {
                    if (phone.Run(line) is { } screen) { Console.Write(screen); phone.ScreenIfChanged(); }
                }
                catch (PhoneException e) { Console.WriteLine("! " + e.Message); }
                catch (TimeoutException e) { Console.WriteLine("! " + e.Message); }
            }
            if (phone.Closed)
            {
                if (phone.Crash != null) Console.Error.WriteLine(phone.Crash);
                break;
            }
        }
        return phone.Crash == null ? 0 : 1;
    }
}
