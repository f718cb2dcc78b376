// Part of the phone stand-in: the platform implementations of the app's own platform interfaces (DependencyService).
using CALDAZA.UI.Mobile.Utility;
using Xamarin.Forms;

namespace CaldazaPhone;

/// <summary>A dialog on the screen (an alert, an action sheet or one of the platform's own dialogs), waiting for an answer.</summary>
public sealed class Dialog
{
    public string Kind, Title, Message;
    public List<string> Buttons = new();
    /// <summary>Whether the back button closes it (answering null).</summary>
    public bool Cancelable;
    public Action<string> Answer;
}

/// <summary>The app's helpers: version, closing, cookies, the touch clock and the crash log.</summary>
sealed class AppHelper(Phone phone) : IAppHelper, ICloseApplication, ITouchInterface, IFatalErrorLogger
{
    public string GetAppVersionName() => phone.AppVersion;
    public void CloseApp() => phone.Close("the app closed");
    public void closeApplication() => phone.Close("the app closed");
    public void ClearCookies() => phone.Cookies.GetAllCookies().ToList().ForEach(c => c.Expired = true);
    public DateTime lastTouchTime() => phone.LastTouch;
    public string getLastFatalError() => File.Exists(phone.FatalLog) ? File.ReadAllText(phone.FatalLog) : null;
    public void deleteLastLogFile() => File.Delete(phone.FatalLog);
}

/// <summary>Saves files to the phone's downloads folder and shows where; tells the calling page through its messages.</summary>
sealed class DownloadManager(Phone phone) : IDownloadManager
{
    public void Download(byte[] FileArray, string Filename, string callFromPage)
    {
        MessagingCenter.Send(callFromPage ?? "", "SetBusyTrue");
        try { this.Save(FileArray, Filename); }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
        {
            phone.Notice("download failed: " + e.Message);
            MessagingCenter.Send(callFromPage ?? "", callFromPage + "Error");
        }
        finally { MessagingCenter.Send(callFromPage ?? "", "SetBusyFalse"); }
    }

    public async void DownloadFile(string remoteFileLocation, string Filename, string callFromPage)
    {
        MessagingCenter.Send(callFromPage ?? "", "SetBusyTrue");
        try
        {
            using var response = await phone.Web.GetAsync(remoteFileLocation);
            response.EnsureSuccessStatusCode();
            this.Save(await response.Content.ReadAsByteArrayAsync(), Filename);
        }
        catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is InvalidOperationException || e is TaskCanceledException)
        {
            phone.Notice("download failed: " + e.Message);
            MessagingCenter.Send(callFromPage ?? "", callFromPage + "Error");
        }
        finally { MessagingCenter.Send(callFromPage ?? "", "SetBusyFalse"); }
    }

    public void DeleteDownloadedFiles()
    {
        if (Directory.Exists(phone.DownloadsDir))
            foreach (var file in Directory.GetFiles(phone.DownloadsDir)) File.Delete(file);
    }

    void Save(byte[] bytes, string name)
    {
        Directory.CreateDirectory(phone.DownloadsDir);
        var path = Path.Combine(phone.DownloadsDir, Path.GetFileName(name));
        File.WriteAllBytes(path, bytes ?? Array.Empty<byte>());
        phone.Notice($"downloaded {path} ({bytes?.Length ?? 0} bytes)");
    }
}

/// <summary>The platform's "incorrect address" dialog: its yes button sends ("IncorrectAddress", "MyAccount").</summary>
sealed class IncorrectAddressDialog(Phone phone) : IIncorrectAddressDialog
{
    public void ShowDialog(string title, string message, string yesBtnTitle, string noBtnTitle) =>
        phone.ShowDialog(PlatformDialogs.Make("IncorrectAddress", title, message, yesBtnTitle, noBtnTitle, false,
            yes => { if (yes) MessagingCenter.Send("IncorrectAddress", "MyAccount"); }));

    public void DismissDialog() => phone.DismissDialog("IncorrectAddress");
}

/// <summary>The platform's app-update dialog that back can't close: yes sends ("AppUpdate", "AppUpdateNow"), no ("AppUpdate", "AppUpdateLater").</summary>
sealed class NonCancelableDialog(Phone phone) : INonCancelableDialog
{
    public void ShowDialog(string title, string message, string yesBtnTitle, string noBtnTitle) =>
        phone.ShowDialog(PlatformDialogs.Make("NonCancelable", title, message, yesBtnTitle, noBtnTitle, false, PlatformDialogs.AppUpdate));

    public void DismissDialog() => phone.DismissDialog("NonCancelable");
}

/// <summary>The same app-update dialog, which back closes without an answer.</summary>
sealed class CancelableDialog(Phone phone) : ICancelableDialog
{
    public void ShowDialog(string title, string message, string yesBtnTitle, string noBtnTitle) =>
        phone.ShowDialog(PlatformDialogs.Make("Cancelable", title, message, yesBtnTitle, noBtnTitle, true, PlatformDialogs.AppUpdate));

    public void DismissDialog() => phone.DismissDialog("Cancelable");
}

static class PlatformDialogs
{
    public static void AppUpdate(bool yes) => MessagingCenter.Send("AppUpdate", yes ? "AppUpdateNow" : "AppUpdateLater");

    /// <summary>A dialog with the non-empty buttons; answering calls <paramref name="answered"/> with whether the yes button was chosen.</summary>
    public static Dialog Make(string kind, string title, string message, string yes, string no, bool cancelable, Action<bool> answered) => new()
    {
        Kind = kind, Title = title, Message = message, Cancelable = cancelable,
        Buttons = new[] { yes, no }.Where(b => !string.IsNullOrEmpty(b)).ToList(),
        Answer = b => { if (b != null) answered(b == yes); },
    };
}
