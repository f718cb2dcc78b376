/*
 * Exercises the mailbox, the trash and the notifications page through the phone harness, checking
 * the screen text and also the Mail and Notification records in the store after each action. Num
 * finds a row by its subject and adds an offset to reach an icon drawn after it, while Footer
 * searches only the text after Select All, so it hits the footer's icons rather than a row's.
 * Badge reads the header's unread count, which tests compare after each read, delete and restore.
 * One test also changes a message in the store while the page is open, to check how the app
 * handles a message that has gone.
 */
using System.Text.RegularExpressions;
using CaldazaServer;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Mailbox and notifications: the inbox from the header's Mailbox link, a message and its links, the trash,
/// and the notifications from Home's Notifications entry.</summary>
public class MailboxTests : PhoneTest
{
    /// <summary>
    /// Seeded users. Ruth's mailbox is filled with extra messages in the grouping test.
    /// </summary>
    const string Maria = "maria.testa@example.com", Ruth = "ruth.alder@example.com";

    /// <summary>
    /// Finds the stored message by id. Single throws when there is no such id or when it appears
    /// more than once.
    /// </summary>
    Mail MailOf(string user, int id) => this.Store.ByUserName(user).Mail.Single(m => m.MailId == id);

    /// <summary>Signs in (closing Maria's pop-up notice) and taps the entries in turn.</summary>
    async Task<string> Open(string user, params string[] taps)
    {
        await this.Start();
        var screen = this.SignIn(user);
        // The pop-up notice is closed only when it is on screen.
        if (screen.Contains("button \"Acknowledge\"")) screen = this.Run("tap \"Close\"");
        foreach (var entry in taps) screen = this.Run($"tap \"{entry}\"");
        return screen;
    }

    /// <summary>The number of the first element whose line holds <paramref name="text"/>, plus <paramref name="skip"/>
    /// (a mailbox row is followed by its check box, read/unread or restore icon, and trash icon).</summary>
    static int Num(string screen, string text, int skip = 0) =>
        int.Parse(Regex.Match(screen.Split('\n').First(l => l.Contains(text) && l.Contains('[')), @"\[(\d+)\]").Groups[1].Value) + skip;

    /// <summary>
    /// The icon is searched only in the text after "Select All", so the footer icon is found and
    /// not the same icon on a row. Numbers are read from the bracket text, so they stay the full
    /// screen's element numbers. A screen without "Select All" makes the slice throw.
    /// </summary>
    static string Footer(string screen, string icon) => $"tap {Num(screen[screen.IndexOf("Select All")..], icon)}";

    [Fact]
    public async Task AMessageOpensMarkedReadAndItsReferralLinkOpensTheReferral()
    {
        var screen = await this.Open(Maria);
        // At sign-in Maria has three unread messages.
        Assert.Equal("3", Badge(screen));
        screen = this.Run("tap \"Mailbox\"");
        Assert.StartsWith("== MailboxPage", screen);
        // Offset 2 from a row is its read or unread icon. The denied-referral message starts
        // unread and the claim message starts read.
        Assert.Contains($"[{Num(screen, "Referral RF-24022 was denied", 2)}] link (isunreadmailboxicon)", screen);
        Assert.Contains($"[{Num(screen, "Claim CL24000117 processed", 2)}] link (isreadmailboxicon)", screen);
        // The old newsletter is in the trash, so the inbox does not list it.
        Assert.DoesNotContain("Old newsletter", screen);

        // Opening a message marks it read, so the count drops from 3 to 2.
        screen = this.Run($"tap {Num(screen, "Referral RF-24022 was denied")}");
        Assert.StartsWith("== InboxDetailsPage", screen);
        Assert.Contains(this.MailOf(Maria, 5).MailDate.ToString("dd-MMM-yyyy h:mm tt") + "\n  Referral RF-24022 was denied", screen);
        Assert.Equal("2", Badge(screen));
        Assert.True(this.MailOf(Maria, 5).IsRead);
        screen = this.Run("tap \"Back to Inbox\"");
        Assert.StartsWith("== MailboxPage", screen);
        // Going back to the inbox shows no "< Back" entry.
        Assert.DoesNotContain("< Back", screen);

        // A link inside the message body takes the app to the Referrals page for the denied
        // referral.
        screen = this.Run($"tap {Num(screen, "Referral RF-24022 was denied")}", "tap \"View the denial letter\"");
        Assert.StartsWith("== ReferralsPage", screen);
        Assert.Contains("Denied Referral", screen);
        Assert.Contains("Referral_RF-24022.pdf", this.Run("tap \"Denial Letter\""));
    }

    [Fact]
    public async Task MessagesAreMarkedDeletedRestoredAndDeletedForEver()
    {
        var screen = await this.Open(Maria, "Mailbox");
        // Tapping the read icon of the read claim message turns it unread.
        screen = this.Run($"tap {Num(screen, "Claim CL24000117 processed", 2)}");
        Assert.False(this.MailOf(Maria, 3).IsRead);
        Assert.Contains($"[{Num(screen, "Claim CL24000117 processed", 2)}] link (isunreadmailboxicon)", screen);
        // Offset 3 is the trash icon. The badge holds at 3 because the claim message was just
        // marked unread and message 2, which is unread, now leaves the inbox.
        screen = this.Run($"tap {Num(screen, "Action needed: premium due", 3)}");
        Assert.True(this.MailOf(Maria, 2).IsDeleted);
        Assert.DoesNotContain("Action needed", screen);
        Assert.Equal("3", Badge(screen));
        // Offset 1 is a row's check box. Both messages are checked, then the footer's read icon
        // marks them read together, which brings the count to 1.
        screen = this.Run($"tap {Num(screen, "Claim CL24000117 processed", 1)}", $"tap {Num(screen, "Your referral RF-24017", 1)}");
        screen = this.Run(Footer(screen, "(isreadmailboxicon)"));
        Assert.True(this.MailOf(Maria, 3).IsRead && this.MailOf(Maria, 1).IsRead);
        Assert.Equal("1", Badge(screen));

        screen = this.Run("tap \"Trash\"");
        Assert.StartsWith("== TrashMailboxPage", screen);
        Assert.Contains("Action needed: premium due", screen);
        // In the trash, offset 2 is the restore icon. Restoring message 2, which is unread, raises
        // the count to 2.
        screen = this.Run($"tap {Num(screen, "Action needed: premium due", 2)}");
        Assert.False(this.MailOf(Maria, 2).IsDeleted);
        Assert.DoesNotContain("Action needed", screen);
        Assert.Equal("2", Badge(screen));
        // The trash icon inside the trash deletes for good, but only after a Yes to the
        // confirmation.
        screen = this.Run($"tap {Num(screen, "Old newsletter", 3)}");
        Assert.Contains(Text("ALERT_MAIL_DELETE_FOREVER"), screen);
        screen = this.Run("answer \"Yes\"");
        Assert.True(this.MailOf(Maria, 6).IsPurged);
        // With message 2 restored and message 6 purged, the trash is empty.
        Assert.Contains("No Messages", screen);

        screen = this.Run("tap \"Inbox\"");
        Assert.StartsWith("== MailboxPage", screen);
        Assert.Contains("Action needed: premium due", screen);
        Assert.DoesNotContain("Old newsletter", this.Run("tap \"Trash\""));
    }

    [Fact]
    public async Task NotificationsAreFilteredByTypeAndMarkedReadOrUnread()
    {
        var maria = this.Store.ByUserName(Maria);
        var screen = await this.Open(Maria, "Notifications");
        Assert.StartsWith("== NotificationPage", screen);
        // Maria has five notifications, each with its own Go button.
        Assert.Equal(5, Regex.Matches(screen, "button \"Go\"").Count);
        Assert.Contains("link \"(UnreadBar) Claim CL24000117", screen);
        Assert.Contains("link \"You are eligible", screen);

        // The type picker is chosen by its element number. Picking Claims leaves one notification.
        screen = this.Run($"pick {Num(screen, "picker")} Claims");
        Assert.Single(Regex.Matches(screen, "button \"Go\""));
        // Mark as read with nothing selected leaves notification 2 unread.
        screen = this.Run("tap \"Mark as read\"");
        Assert.False(maria.Notifications.Single(n => n.Id == 2).IsRead);
        // Tapping the notification selects it, which shows its box as checked.
        screen = this.Run("tap \"Claim CL24000117\"");
        Assert.Contains("(checkboxchecked) Participant Claim processed", screen);
        // Once a notification is selected, Mark as read stores it as read and removes its unread
        // bar.
        screen = this.Run("tap \"Mark as read\"");
        Assert.True(maria.Notifications.Single(n => n.Id == 2).IsRead);
        Assert.Contains("link \"Claim CL24000117", screen);

        // After going back to All, Select all with Mark as unread clears the read flag on every
        // notification.
        screen = this.Run($"pick {Num(screen, "picker")} All", "tap \"Select all\"", "tap \"Mark as unread\"");
        Assert.All(maria.Notifications, n => Assert.False(n.IsRead));
        Assert.Equal(5, Regex.Matches(screen, "link \"\\(UnreadBar\\)").Count);
    }

    [Theory]
    [InlineData("Mailbox", "See your claims", "== ClaimsPage")]
    [InlineData("Mailbox", "Review your premiums", "== PremiumPage")]
    [InlineData("Mailbox", "terms of use", "* opened {0}TermsOfUse.html\n== InboxDetailsPage")]
    [InlineData("Trash", "Check your eligibility", "== EligibilityPage")]
    public async Task AMessageLinkOpensItsAppAreaOrTheBrowser(string box, string link, string expected)
    {
        var screen = await this.Open(Maria, "Mailbox");
        if (box == "Trash") screen = this.Run("tap \"Trash\"");
        // The message is the one whose body holds an anchor with exactly this link text. Single
        // fails if the text is missing or appears more than once.
        var message = this.Store.ByUserName(Maria).Mail.Single(m => m.MailBody.Contains(">" + link + "<"));
        screen = this.Run($"tap {Num(screen, message.MailSubject)}", $"tap \"{link}\"");
        // "{0}" in the expected text is replaced by the server address. Links outside the app open
        // in the browser while the message stays on screen.
        Assert.StartsWith(string.Format(expected, this.Server.BaseUrl), screen);
    }

    [Theory]
    [InlineData("Date", "Today (1)|Yesterday (1)|Last 7 Days (1)|Last 30 Days (2)|Older (1)")]
    [InlineData("Importance", "Normal Importance (4)|High Importance (2)")]
    [InlineData("Read Status", "Unread (3)|Read (3)")]
    public async Task TheInboxIsGroupedAsArrangedNewestFirst(string arrangeBy, string groups)
    {
        // Dates are chosen around the group edges. Today, Yesterday and 6 days back fall in Today,
        // Yesterday and Last 7 Days. Days 7 and 29 fall in Last 30 Days, and day 30 is Older.
        var days = new[] { 0, -1, -6, -7, -29, -30 };
        this.Store.ByUserName(Ruth).Mail.AddRange(days.Select((d, i) => new Mail
        {
            MailId = 900 + i, MailSubject = $"Message {i}", MailBody = "<p>Hello.</p>", MailDate = DateTime.Today.AddDays(d).AddHours(9),
            IsRead = i % 2 == 1, IsHighImportance = i is 2 or 5,
        }));
        var screen = await this.Open(Ruth, "Mailbox");
        Assert.Equal("3", Badge(screen));
        screen = this.Run($"pick \"Arrange by\" {arrangeBy}");
        // Group headers are links of the form name, count and icon. The Announcements header is
        // not a mail group and is left out.
        var shown = Regex.Matches(screen, "link \"([^\"]+ \\(\\d+\\)) \\(\\w+\\)\"").Select(m => m.Groups[1].Value).Where(g => !g.StartsWith("Announcements"));
        Assert.Equal(groups, string.Join("|", shown));
        // Collects the subjects of the six added messages, in the order they are shown.
        var rows = Regex.Matches(screen, "row: [^|]+\\| (Message \\d)").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(6, rows.Count);
        // Arranged by date, rows run newest first, which is index order here.
        if (arrangeBy == "Date") Assert.Equal(days.Select((_, i) => $"Message {i}"), rows);

        // Message 0 is in the first group under every arrangement: Today, Normal Importance and
        // Unread. Collapsing that group hides it while its header stays.
        screen = this.Run($"tap \"{groups.Split('|')[0]}\"");
        Assert.DoesNotContain("Message 0", screen);
        Assert.Contains(groups.Split('|')[0], screen);
    }

    [Fact]
    public async Task AnActionWithoutAMessageOrOnAMessageGoneIsRefused()
    {
        var screen = await this.Open(Maria, "Mailbox");
        // The footer's trash icon with no message checked brings up an alert instead of deleting.
        screen = this.Run(Footer(screen, "(trashmailicon)"));
        Assert.Contains("-- alert: " + Text("ALERT_TITLE_MAILMESSAGE"), screen);
        Assert.Contains(Text("ALERT_SELECT_MAIL"), screen);
        screen = this.Run("answer \"OK\"");
        // Message 6 is excluded because it is already in the trash, so no other message was
        // deleted.
        Assert.DoesNotContain(this.Store.ByUserName(Maria).Mail, m => m.IsDeleted && m.MailId != 6);

        // The message is purged in the store while it is still listed. Its trash icon must then
        // report that the message is gone and must not mark it deleted.
        this.MailOf(Maria, 3).IsPurged = true;
        screen = this.Run($"tap {Num(screen, "Claim CL24000117 processed", 3)}");
        Assert.Contains("The message no longer exists.", screen);
        Assert.False(this.MailOf(Maria, 3).IsDeleted);
        screen = this.Run("answer \"OK\"");
        Assert.DoesNotContain("-- alert", screen);
    }
}
