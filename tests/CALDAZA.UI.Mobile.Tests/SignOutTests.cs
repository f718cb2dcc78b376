/*
 * Covers four ways a signed-in session ends: the menu's Logout, a refused token, maintenance
 * starting, and the session timer. Each test signs in, then changes state through this.Store
 * (removing the member, raising maintenance, shortening the timeout). It then checks that the next
 * screen is Login with the matching alert.
 */
using System.Net;
using System.Net.Http.Headers;
using CALDAZA.UI.Mobile.Models;
using CALDAZA.UI.Mobile.Utility;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Sign out: from the menu, forced by the server (401, maintenance), and by the session timer.</summary>
public class SignOutTests : PhoneTest
{
    const string Maria = "maria.testa@example.com";

    [Fact]
    public async Task TheMenusLogoutEndsTheSessionAndShowsLogin()
    {
        await this.Start();
        this.SignIn(Maria);
        // The access token is read from the session before logout so it can be replayed against
        // the server afterwards.
        var token = ((SessionModel)SessionManager.Instance.Properties["SessionModel"]).access_token;
        Assert.Contains("-- menu: Menu --", this.Run("tap \"Menu\""));
        Assert.StartsWith("== Login ==", this.Run("answer \"Logout\""));
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // A 401 for the old bearer token shows that logout ended the session on the server as well
        // as on the phone.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(this.Server.BaseUrl + "api/Account/Address")).StatusCode);
        // the next member (no mail) sees nothing of the last member's unread count
        var screen = this.SignIn("ruth.alder@example.com");
        Assert.StartsWith("== HomePage", screen);
        // Carriage returns are stripped so the two-line pattern (the Mailbox link with a count of
        // 3 below it) matches whatever the line endings are.
        Assert.DoesNotContain("link \"Mailbox\"\n  3", screen.Replace("\r", ""));
    }

    [Fact]
    public async Task ARefusedTokenSignsOut()
    {
        await this.Start();
        this.SignIn(Maria);
        // Deleting the member makes the server refuse the token the phone still holds on its next
        // call.
        this.Store.Members.Remove(this.Store.ByUserName(Maria));
        var screen = this.Run("tap \"Eligibility\"");
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains(Text("ALERT_UNAUTHORIZED"), screen);
    }

    [Fact]
    public async Task MaintenanceStartingSignsOutWithItsMessage()
    {
        await this.Start();
        this.SignIn(Maria);
        this.Store.Maintenance.IsActive = this.Store.Maintenance.IsPDBActive = true;
        var screen = this.Run("tap \"Eligibility\"");
        Assert.Contains($"-- alert: {Text("ALERT_TITLE_SESSION_ABORTED")} --", screen);
        Assert.Contains(this.Store.Maintenance.AutoLogoutMessage, screen);
        screen = this.Run("answer \"OK\"");
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains("Maintenance alert", screen);
    }

    [Fact]
    public async Task TheSessionTimerSignsOutWhenTheTokensTimeoutPasses()
    {
        // Set before Start and sign-in so the session starts with the shortened timeout, which
        // "wait 4" must outlast.
        this.Store.ByUserName(Maria).SessionTimeout = 0.05;
        await this.Start();
        Assert.StartsWith("== HomePage", this.SignIn(Maria));
        var screen = this.Run("wait 4");
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains($"-- alert: {Text("ALERT_TITLE_SESSION")} --", screen);
        Assert.Contains(Text("ALERT_MESSAGE_SESSION"), screen);
    }
}
