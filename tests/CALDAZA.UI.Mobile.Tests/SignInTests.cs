/*
 * Drives sign-in through the PhoneTest harness: each test calls Start, signs a seeded user in with
 * SignIn and checks the text screen it returns. Screens are recognised by their header prefix
 * (HomePage, Login, the browser's form title) and by alert and button lines in the body.
 */
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Sign in: Login → the identity server's form in the browser → Home.</summary>
public class SignInTests : PhoneTest
{
    [Theory]
    [InlineData("maria.testa@example.com", "Eligibility|Health|Pension|Work History|Premiums|Notifications|More")]
    [InlineData("leo.testa@example.com", "Eligibility|Health|Premiums|Notifications|More")]
    [InlineData("ruth.alder@example.com", "Claims|Pension|Premiums|Notifications|More")]
    public async Task GoodCredentialsReachHomeWithTheRoleMenu(string user, string menu)
    {
        await this.Start();
        var screen = this.SignIn(user);
        Assert.StartsWith("== HomePage", screen);
        // Every known menu entry is checked both ways: an entry in the pipe-separated list must
        // appear as a button and any other must be absent, so the second row asserts that Claims,
        // Pension and Work History are missing.
        foreach (var entry in new[] { "Eligibility", "Claims", "Health", "Pension", "Work History", "Premiums", "Notifications", "More" })
            Assert.Equal(menu.Split('|').Contains(entry), screen.Contains($"button \"{entry}\""));
    }

    [Fact]
    public async Task AWrongPasswordStaysOnTheFormWithTheServersMessage()
    {
        await this.Start();
        var screen = this.SignIn("maria.testa@example.com", "Wrong#2024");
        Assert.StartsWith("== Browser: CALDAZA Sign In", screen);
        Assert.Contains("Invalid username or password.", screen);
        Assert.StartsWith("== Login ==", this.Run("back"));
    }

    [Fact]
    public async Task AnAdministratorIsTurnedAway()
    {
        await this.Start();
        var screen = this.SignIn("admin@example.com", "Admin#2024");
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains(Text("ALERT_ADMIN_LOGIN"), screen);
        Assert.DoesNotContain("-- alert", this.Run("answer \"OK\""));
    }

    [Fact]
    public async Task AParticipantWithABadAddressIsSentToReviewIt()
    {
        await this.Start();
        // Precondition: the seeded member's address is already flagged bad, so the
        // IncorrectAddress pop-up comes from stored data.
        Assert.True((bool)this.Store.ByUserName("sam.reyes@example.com").Address["IsBadAddress"]);
        var screen = this.SignIn("sam.reyes@example.com");
        Assert.Contains("-- IncorrectAddress: Incorrect Address --", screen);
        screen = this.Run("answer \"Ok\"");
        Assert.StartsWith("== MyAccountPage", screen);
        Assert.Contains("9 Canyon Rd", screen);
    }
}
