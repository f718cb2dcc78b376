/*
 * Drives the mobile app through the phone harness against the back end and checks the screen text
 * that comes back after each command. Each test first edits the Store, for example flash settings,
 * notifications, statements, configs or ID cards, and only then starts the app through Open or
 * Start, so the first load sees the change. Open signs in, closes the Home pop-up and taps the
 * named entries in turn. Num turns a line of screen text into the element number that tap and date
 * commands take, and Alert checks an alert and dismisses it. Store records such as page visits,
 * acknowledged notices and sent mail are checked after the steps in the app.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CaldazaServer;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Home and benefits: the dashboard, eligibility, claims, pension, work history, health and MP3 Network, referrals,
/// the benefit ID card and the full site.</summary>
public class BenefitsTests : PhoneTest
{
    /// <summary>
    /// Seeded user names. Maria's screens list Leo Testa as a dependant, and in several tests Leo
    /// also signs in on his own.
    /// </summary>
    const string Maria = "maria.testa@example.com", Sam = "sam.reyes@example.com", Leo = "leo.testa@example.com";

    /// <summary>
    /// Returns the member the server serves for this user name. Tests change it in place before the
    /// app starts.
    /// </summary>
    Member Me(string user) => this.Store.ByUserName(user);
    /// <summary>
    /// Reads a downloaded file from the phone's downloads folder as text. File.ReadAllText throws
    /// if the app saved nothing under that name.
    /// </summary>
    string Download(string name) => File.ReadAllText(Path.Combine(this.Phone.DownloadsDir, name));
    /// <summary>
    /// True when any page-visit record has this member's EmpId and the given visit type.
    /// </summary>
    bool Visited(string user, string visit) => this.Store.PageVisits.Any(v => v.EmpId == this.Me(user).EmpId && v.VisitType == visit);
    /// <summary>
    /// A date the given number of days from today, in the yyyy-MM-dd form that the date command
    /// takes. For example, Iso(-100) is the day 100 days ago.
    /// </summary>
    static string Iso(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>The number of the <paramref name="nth"/> element whose line contains <paramref name="text"/>.</summary>
    static int Num(string screen, string text, int nth = 0) =>
        int.Parse(Regex.Match(screen.Split('\n').Where(l => l.Contains(text) && l.Contains('[')).ElementAt(nth), @"\[(\d+)\]").Groups[1].Value);

    /// <summary>Signs in (closing the Home page's pop-up notice, if any) and taps the entries in turn.</summary>
    async Task<string> Open(string user, params string[] taps)
    {
        // A bad address on Sam's record brings up the Incorrect Address prompt after the Home
        // notices, as the Home test shows. Clearing the flag keeps that prompt out of the other
        // flows.
        if (user == Sam) this.Me(Sam).Address["IsBadAddress"] = false;
        await this.Start();
        var screen = this.SignIn(user);
        // The pop-up is closed only when its Acknowledge button is on screen. Members with no
        // notice go straight on.
        if (screen.Contains("button \"Acknowledge\"")) screen = this.Run("tap \"Close\"");
        // Every entry is tapped by its visible text. Only the screen after the last tap is
        // returned.
        foreach (var entry in taps) screen = this.Run($"tap \"{entry}\"");
        return screen;
    }

    /// <summary>
    /// Fails unless an alert is showing and contains the message. It then answers OK and returns
    /// the screen that follows.
    /// </summary>
    string Alert(string screen, string message)
    {
        Assert.Contains("-- alert", screen);
        Assert.Contains(message, screen);
        return this.Run("answer \"OK\"");
    }

    [Fact]
    public async Task HomeShowsTheFlashMessageNoticesAndAnnouncementsThenTheAddressPrompt()
    {
        // Turning the flash setting on is what makes the Open Enrollment message appear above the
        // notices.
        this.Store.FlashSettings.Single(s => s.Key == "FLASH_MESSAGE_ENABLED").Value = "true";
        // Adds a second notice, 103, next to Sam's own notice. This is why the pop-up reads
        // "Notice 1 of 2".
        this.Store.DynamicNotifications.Add(new JsonObject { ["Id"] = 103, ["Area"] = "Eligibility", ["Title"] = "Update your beneficiary", ["Message"] = "<p>Check your beneficiary form.</p>" });
        await this.Start();
        var screen = this.SignIn(Sam);
        Assert.StartsWith("== HomePage", screen);
        Assert.Contains("Open Enrollment\n  Open enrollment for dental plans ends on", screen);
        Assert.Contains("Confirm your dependents", screen);
        Assert.Contains("Notice 1 of 2", screen);
        screen = this.Run("tap \"Next\"");
        Assert.Contains("Update your beneficiary\n  Check your beneficiary form.", screen);
        Assert.Contains("Notice 2 of 2", screen);
        // Acknowledging the notice on screen records only 103. The pop-up then falls back to the
        // single remaining notice, 101, with no counter.
        screen = this.Run("tap \"Acknowledge\"");
        Assert.Equal(new[] { 103 }, this.Me(Sam).AcknowledgedNotifications);
        Assert.Contains("Confirm your dependents", screen);
        Assert.DoesNotContain("Notice 1 of", screen);
        // "Do not show again" stores 101 as disabled rather than acknowledged. After it, no notice
        // is left, so the Acknowledge button is gone.
        screen = this.Run("tap \"Do not show again\"");
        Assert.Equal(new[] { 101 }, this.Me(Sam).DisabledNotifications);
        Assert.DoesNotContain("button \"Acknowledge\"", screen);

        Assert.Contains("link \"Announcements (4) (downarrowwhite)\"", screen);
        screen = this.Run("tap \"Office closure\"");
        Assert.Contains("Announcement Message\n  The fund office is closed on", screen);
        // The announcement's OK is tapped by element number, picked from the line holding link
        // "OK". The tap by text that follows then closes the flash message.
        screen = this.Run($"tap {Num(screen, "link \"OK\"")}");
        Assert.DoesNotContain("Announcement Message", screen);
        screen = this.Run("tap \"OK\"");
        Assert.DoesNotContain("Open Enrollment", screen);
        Assert.Contains("-- IncorrectAddress: Incorrect Address --", screen);
        // Answering Ok on the Incorrect Address prompt opens the account page.
        Assert.StartsWith("== MyAccountPage", this.Run("answer \"Ok\""));
    }

    [Fact]
    public async Task EligibilityShowsTheMemberTheDependantsAndTheQualifyingPeriod()
    {
        // A statement due ten days ago with an amount owed makes the Missing Premium Payment
        // pop-up appear when Eligibility opens.
        this.Me(Maria).Statements.Add(new Statement { StatementNumber = "700101-0000", PaymentDueDate = DateTime.Today.AddDays(-10), MinimumPaymentDue = 90 });
        var screen = await this.Open(Maria, "Eligibility");
        Assert.StartsWith("== EligibilityPage", screen);
        Assert.Contains("Missing Premium Payment", screen);
        screen = this.Run("tap \"Close\"");
        Assert.DoesNotContain("Missing Premium Payment", screen);
        Assert.Contains("ELIGIBILITY STATUS\n  ELIGIBLE\n  Medical:\n  Covered", screen);
        Assert.Contains("Dental:\n  Covered", screen);
        // Checks that Leo's dependant row is followed on the next line by its "Eligible" link.
        Assert.Matches(@"row: Leo Testa \|[^\n]*\n    \[\d+\] link ""Eligible""", screen);
        // The expected dates are read from the store's CurrentQualifyingPeriod, so the test
        // follows whatever period the seed data holds.
        var next = this.Me(Maria).Eligibility["CurrentQualifyingPeriod"];
        Assert.Contains($"Next qualifying period:\n  {next["NextQualifyingPeriodFromFormat"]} to {next["NextQualifyingPeriodToFormat"]}", screen);
        Assert.True(this.Visited(Maria, "ELIGIBILITY"));
        // Tapping the link of a dependant marked Ineligible shows the reason in an alert.
        screen = this.Run($"tap {Num(screen, "link \"Ineligible\"")}");
        this.Alert(screen, "Marriage certificate not received.");

        // Menu opens an action sheet, and Logout is chosen from it.
        this.Run("tap \"Menu\"", "answer \"Logout\"");
        this.SignIn(Leo);
        // Leo's own eligibility page shows his status but has no dependants section and no
        // qualifying period.
        screen = this.Run("tap \"Eligibility\"");
        Assert.Contains("ELIGIBILITY STATUS\n  ELIGIBLE\n  Medical:\n  Covered", screen);
        Assert.DoesNotContain("DEPENDENTS", screen);
        Assert.DoesNotContain("qualifying period", screen);
    }

    [Fact]
    public async Task ClaimsAreSearchedByDateAndAnEobIsDownloaded()
    {
        var screen = await this.Open(Maria, "Health", "Claims");
        Assert.StartsWith("== ClaimsPage", screen);
        // Before any search, all five of Maria's claims are listed, newest first, starting with
        // CL24000125.
        Assert.Contains("Claim 1 of 5", screen);
        Assert.Contains("Claim number\n  CL24000125", screen);
        // Setting only the first date field to 100 days ago and searching narrows the list to
        // three claims.
        screen = this.Run($"date {Num(screen, "date:")} {Iso(-100)}", "tap \"Search\"");
        Assert.Contains("Claim 1 of 3", screen);
        // The second of those three is CL24000117. View EOB saves its explanation of benefits as a
        // PDF named after the claim.
        screen = this.Run("tap \"Next >\"", "tap \"View EOB\"");
        Assert.Contains("* downloaded", screen);
        Assert.Contains("Explanation of Benefits - claim CL24000117", this.Download("CL24000117.pdf"));
        // The first field goes back 364 days and the second 400 days, so the range is reversed.
        // The search is refused with ALERT_CHANGE_DATE, and after OK the list is still on "Claim 2
        // of 3".
        screen = this.Run($"date {Num(screen, "date:")} {Iso(1 - 365)}", $"date {Num(screen, "date:", 1)} {Iso(-400)}", "tap \"Search\"");
        screen = this.Alert(screen, Text("ALERT_CHANGE_DATE"));
        Assert.Contains("Claim 2 of 3", screen);
        // Clear drops the date filter and lists all five claims again.
        Assert.Contains("Claim 1 of 5", this.Run("tap \"Clear\""));
        Assert.True(this.Visited(Maria, "CLAIMS"));

        // Marking the first PageList entry as under maintenance makes Claims, reopened from Home,
        // show the maintenance message instead of the list and the Search button.
        this.Store.PageMaintenance["PageList"][0]["Status"] = true;
        screen = this.Run("tap \"Home\"", "tap \"Health\"", "tap \"Claims\"");
        Assert.Contains(this.Store.PageMaintenance["Message"].ToString(), screen);
        Assert.DoesNotContain("Claim 1 of", screen);
        Assert.DoesNotContain("button \"Search\"", screen);
    }

    [Fact]
    public async Task PensionShowsTheSummaryAndRetireeHealthHoursAndDownloadsTheGuide()
    {
        var screen = await this.Open(Maria, "Pension");
        Assert.StartsWith("== PensionPage", screen);
        Assert.Contains("CALDAZA Individual Account Plan\n  Vesting status:\n  Vested\n  Account balance:\n  $48,250.75", screen);
        // The retiree health hours are the sum of all work-history hours in N1 form. For example,
        // 1410 hours shows as "1,410.0".
        var hours = this.Me(Maria).WorkHistory.Sum(w => w.Hours);
        Assert.Contains($"Retiree health hours:\n  {hours.ToString("N1", CultureInfo.InvariantCulture)}\n  Retiree health years:\n  3", screen);
        Assert.True(this.Visited(Maria, "PENSION"));
        // This link downloads a PDF guide rather than opening a page.
        screen = this.Run("tap \"Significant Milestones\"");
        Assert.Contains("* downloaded", screen);
        Assert.Contains("Significant Milestones", this.Download("SignificantMilestones.pdf"));
    }

    [Fact]
    public async Task WorkHistoryListsThePeriodsAndFiltersThemByDate()
    {
        var screen = await this.Open(Maria, "Work History");
        Assert.StartsWith("== WorkHistoryPage", screen);
        var periods = this.Me(Maria).WorkHistory;
        // The total uses the #,##0.## format. For example, 1410 shows as "1,410" and 455.5 as
        // "455.5".
        Assert.Contains($"Total Hours:\n  {periods.Sum(w => w.Hours):#,##0.##}", screen);
        // Each period is one row that starts with a MM/dd/yyyy date followed by "| TO". The row
        // count must equal the number of periods.
        Assert.Equal(periods.Count, Regex.Matches(screen, @"\] row: \d\d/\d\d/\d{4} \| TO").Count);
        // Negative hours are shown in parentheses, which is the converter behaviour checked at the
        // end of this class.
        Assert.Contains("| (12)", screen);
        Assert.True(this.Visited(Maria, "WORK HISTORY"));

        screen = this.Run("tap \"SEARCH\"");
        var from = DateTime.Today.AddDays(-200);
        // The element numbers for both commands are read from the screen before the date is set.
        // This relies on the date field and the Search button keeping their numbers.
        screen = this.Run($"date {Num(screen, "date:")} {from:yyyy-MM-dd}", $"tap {Num(screen, "button \"Search\"")}");
        // The expected rows are the periods that end on or after the chosen from-date.
        var shown = periods.Where(w => w.ToDate >= from).ToList();
        Assert.Contains($"Total Hours:\n  {shown.Sum(w => w.Hours):#,##0.##}", screen);
        Assert.Equal(shown.Count, Regex.Matches(screen, @"\] row: \d\d/\d\d/\d{4} \| TO").Count);
        screen = this.Run($"tap {Num(screen, "row: ")}");
        // The first row opens the details of the period with the latest FromDate, so rows are
        // listed newest first.
        Assert.Contains($"| Employer Name: | {periods.OrderByDescending(w => w.FromDate).First().EmployerName} | Union Name:", screen);

        // From today to yesterday is a reversed range and is refused with ALERT_CHANGE_DATE.
        screen = this.Run($"date {Num(screen, "date:")} {Iso(0)}", $"date {Num(screen, "date:", 1)} {Iso(-1)}", $"tap {Num(screen, "button \"Search\"")}");
        this.Alert(screen, Text("ALERT_CHANGE_DATE"));
        // Moving the end date to today leaves a one-day range that matches no period, so the
        // no-data text appears.
        screen = this.Run($"date {Num(screen, "date:", 1)} {Iso(0)}", $"tap {Num(screen, "button \"Search\"")}");
        Assert.Contains(Text("WORK_HISTORY_NO_FILTER_DATA"), screen);
        screen = this.Run("tap \"Clear\"");
        Assert.Equal(periods.Count, Regex.Matches(screen, @"\] row: \d\d/\d\d/\d{4} \| TO").Count);
    }

    [Fact]
    public async Task TheHealthMenuOpensTheMp3NetworkWithItsDocumentsAndLinks()
    {
        var screen = await this.Open(Maria, "Health");
        Assert.StartsWith("== HealthPage", screen);
        // Captures the middle column of each Health menu row, in screen order.
        Assert.Equal("Claims|Referrals|MP3 Network", string.Join("|", Regex.Matches(screen, @"\] row: \(\w+\) \| (.+) \| \(rightarrow\)").Select(m => m.Groups[1].Value)));
        screen = this.Run("tap \"MP3 Network\"");
        Assert.StartsWith("== MP3NetworkPage", screen);
        Assert.Contains(Text("MP3_NETWORK_MP3_SERVICE_DETAILS"), screen);
        screen = this.Run("tap \"MP3 Network Handbook\"");
        Assert.Contains("* downloaded", screen);
        // The handbook is looked up by its Code. Its downloaded file, named by FileName, must
        // contain its Title.
        var handbook = this.Store.Documents.Single(d => d.S("Code") == "MP3_Handbook");
        Assert.Contains(handbook.S("Title"), this.Download(handbook.S("FileName")));
        // This entry opens a page from the back end's mp3network folder in the browser instead of
        // navigating inside the app.
        Assert.Contains($"* opened {this.Server.BaseUrl}mp3network/ExerUrgentCare.html", this.Run("tap \"Exer Urgent Care locations\""));
        screen = this.Run("tap \"MP3 Network FAQ\"");
        Assert.Contains("Questions? Write to:", screen);
        Assert.DoesNotContain("Find a doctor", screen);
    }

    [Fact]
    public async Task ReferralsAreListedSearchedAndTheirLettersDownloaded()
    {
        var screen = await this.Open(Maria, "Health", "Referrals");
        Assert.StartsWith("== ReferralsPage", screen);
        Assert.Contains("Referral letters", screen);
        // Acknowledging the Referrals notice records notice 102 on Maria.
        screen = this.Run("tap \"Acknowledge\"");
        Assert.Contains(102, this.Me(Maria).AcknowledgedNotifications);
        Assert.Contains("Referral 1 of 2", screen);
        Assert.Contains("Referral code\n  RF-24017", screen);
        // The letter is saved under the referral code, so RF-24017 becomes Referral_RF-24017.pdf.
        screen = this.Run("tap \"View Referral\"");
        Assert.Contains("Referral Letter", this.Download("Referral_RF-24017.pdf"));
        // On the second referral, RF-24022, the Denial Letter button downloads a letter that
        // states the denial reason.
        screen = this.Run("tap \"Next >\"", "tap \"Denial Letter\"");
        Assert.Contains("Referral code\n  RF-24022", screen);
        Assert.Contains("Reason: Service is available from an MP3 Network provider.", this.Download("Referral_RF-24022.pdf"));
        // Moving the from-date 500 days back brings in an older referral, so the count goes from 2
        // to 3.
        screen = this.Run($"date {Num(screen, "date:")} {Iso(-500)}", "tap \"Search\"");
        Assert.Contains("Referral 1 of 3", screen);
    }

    [Fact]
    public async Task TheBenefitIdCardOfTheChosenPeopleIsDownloaded()
    {
        var screen = await this.Open(Maria, "More", "Benefit ID Card");
        Assert.Contains("Benefit Id Card", screen);
        // Each person's selection control is the element right after their row, hence the +1. Only
        // Maria and Leo are chosen, so Paul is left off the card.
        screen = this.Run($"tap {Num(screen, "row: Maria Testa") + 1}", $"tap {Num(screen, "row: Leo Testa") + 1}", "tap \"Download\"");
        Assert.Contains("* downloaded", screen);
        var card = this.Download("BenefitIDCard.pdf");
        Assert.Contains("Name: Maria Testa", card);
        Assert.Contains("Name: Leo Testa", card);
        Assert.DoesNotContain("Paul Testa", card);

        this.Run("tap \"Menu\"", "answer \"Logout\"");
        this.SignIn(Leo);
        // The earlier card file is deleted so that the check below reads the file produced for
        // Leo.
        File.Delete(Path.Combine(this.Phone.DownloadsDir, "BenefitIDCard.pdf"));
        // For Leo the card downloads as soon as the page opens, with no list of people to choose
        // from.
        screen = this.Run("tap \"More\"", "tap \"Benefit ID Card\"");
        Assert.Contains("* downloaded", screen);
        Assert.Contains("Member ID: CZX700101-03", this.Download("BenefitIDCard.pdf"));
    }

    [Fact]
    public async Task VisitFullSiteOpensTheWebSite()
    {
        var screen = await this.Open(Leo, "More", "Visit Full Site");
        Assert.Contains($"* opened {this.Server.BaseUrl}\n", screen);
    }

    [Theory]
    [InlineData("ineligible", "An identification card is only available for a participant who is currently eligible")]
    [InlineData("no card", "Benefit card is only available for participants enrolled in Anthem Blue Cross PPO")]
    [InlineData("all Medicare Advantage", "If you are enrolled in the Anthem Blue Cross Medicare Advantage Plan")]
    [InlineData("one Medicare Advantage", "If you or your dependent is enrolled in the Anthem Medicare Preferred(PPO) plan")]
    [InlineData("documents missing", "Your medical identification card is currently unavailable.")]
    public async Task TheBenefitIdCardPopUpExplainsWhyCardsAreMissing(string member, string message)
    {
        var cards = this.Me(Maria).BenefitIdCards;
        switch (member)
        {
            // Each case changes Maria's data before the app starts, so the page is built from that
            // state.
            case "ineligible": this.Me(Maria).Eligibility["IsEligible"] = false; break;
            case "no card": cards.Clear(); break;
            case "all Medicare Advantage": cards.ForEach(c => c["IsEnrolledInMA"] = true); break;
            // Only the second card is marked Medicare Advantage, so Maria's own row still appears
            // and the note for one enrolled person is shown.
            case "one Medicare Advantage": cards[1]["IsEnrolledInMA"] = true; break;
            // Any other case, here "documents missing", marks every card as having no submitted
            // health-plan document.
            default: cards.ForEach(c => c["IsHealthPlanHasSubmittedDocument"] = false); break;
        }
        // the More page keeps its messages after a visit to another page
        var screen = await this.Open(Maria, "More", "FAQ", "< Back", "Benefit ID Card");
        Assert.Contains("Benefit Id Card", screen);
        Assert.Contains(message, screen);
        // Maria's row appears only in the one-Medicare-Advantage case. In every other case all
        // cards are withheld.
        Assert.Equal(member == "one Medicare Advantage", screen.Contains("row: Maria Testa"));
        Assert.DoesNotContain("row: Paul Testa", screen);
    }

    [Theory]
    [InlineData("All", Maria, true)]
    [InlineData("None", Maria, false)]
    [InlineData("VIPOnly", Leo, false)]
    [InlineData("All", "ruth.alder@example.com", false)]
    public async Task TheEobButtonFollowsTheVendorSettingAndTheRole(string accessTo, string user, bool shown)
    {
        // The vendor setting is a JSON object. chc turns vendor EOBs on, and accessTo chooses who
        // sees the button.
        this.Store.Config("EOB_VENDOR").CurrentSetting = $"{{\"chc\":true,\"accessTo\":\"{accessTo}\"}}";
        // Maria and Leo reach Claims through the Health menu, while Ruth taps Claims straight from
        // Home.
        var screen = await this.Open(user, user == Leo || user == Maria ? new[] { "Health", "Claims" } : new[] { "Claims" });
        Assert.Contains("Claim 1 of", screen);
        Assert.Equal(shown, screen.Contains("button \"View EOB\""));
    }

    [Theory]
    [InlineData(false, "CL24000117", "ALERT_CLAIMS_EMAIL_SENT")]
    [InlineData(true, "CL24000125", "The explanation of benefits is available once the claim is processed.")]
    [InlineData(false, "CL24000125", "EOB_REQUEST_DESC_MESSAGE")]
    public async Task AnEobIsMailedWithoutTheVendorAndRefusedForAPendingClaim(bool chc, string claim, string message)
    {
        // bool.ToString gives "True" or "False", and lowercasing it makes a valid JSON literal.
        this.Store.Config("EOB_VENDOR").CurrentSetting = $"{{\"chc\":{chc.ToString().ToLower()},\"accessTo\":\"All\"}}";
        var screen = await this.Open(Maria, "Health", "Claims");
        while (!screen.Contains($"Claim number\n  {claim}")) screen = this.Run("tap \"Next >\"");
        screen = this.Run("tap \"View EOB\"");
        // Expected texts that contain a space are literal. The others are StringResources keys
        // looked up through Text.
        this.Alert(screen, message.Contains(' ') ? message : Text(message));
        // Mail is sent for the claim only in the emailed case. For the pending claim nothing is
        // sent, with or without the vendor.
        Assert.Equal(message == "ALERT_CLAIMS_EMAIL_SENT", this.Server.Outbox.Sent.Any(m => m.To == Maria && m.Subject.Contains(claim)));
        // No case may produce a download. The folder may not exist yet, which counts as empty.
        Assert.Empty(Directory.Exists(this.Phone.DownloadsDir) ? Directory.GetFiles(this.Phone.DownloadsDir) : Array.Empty<string>());
    }

    [Theory]
    [InlineData(true, false, "Claims|Referrals")]
    [InlineData(false, true, "Claims|MP3 Network")]
    [InlineData(false, false, "Claims")]
    public async Task TheHealthMenuOffersReferralsAndMp3NetworkAsConfigured(bool referral, bool mp3, string entries)
    {
        // Builds the SHOW_MP3_MENU JSON. For example, referral false and mp3 true gives the menu
        // "Claims|MP3 Network".
        this.Store.Config("SHOW_MP3_MENU").CurrentSetting = $"{{\"referral\":{referral.ToString().ToLower()},\"mp3network\":{mp3.ToString().ToLower()}}}";
        var screen = await this.Open(Maria, "Health");
        Assert.Equal(entries, string.Join("|", Regex.Matches(screen, @"\] row: \(\w+\) \| (.+) \| \(rightarrow\)").Select(m => m.Groups[1].Value)));
    }

    [Theory]
    [InlineData(Sam, "CALDAZA Individual Account Plan\n  Vesting status:\n  Retired")]
    [InlineData("ruth.alder@example.com", "Vesting status:\n  Beneficiary")]
    public async Task RetireeHealthHoursAreShownOnlyToAWorkingParticipant(string user, string summary)
    {
        var screen = await this.Open(user, "Pension");
        Assert.Contains(summary, screen);
        // The retiree health block is absent for both the retired member and the beneficiary.
        Assert.DoesNotContain("RETIREE HEALTH", screen);
    }

    [Theory]
    [InlineData(-12.0, "(12)", true)]
    [InlineData(1410.0, "1,410", false)]
    [InlineData(455.5, "455.5", false)]
    [InlineData(0.0, "0", false)]
    public void WorkHoursShowNegativesInRedParentheses(double hours, string text, bool red)
    {
        // The cases are given as double because attribute arguments cannot be decimal, so the
        // hours are converted to the decimal the converters are given.
        var value = (decimal)hours;
        Assert.Equal(text, new Converter.NegativeHoursConverter().Convert(value, typeof(string), null, CultureInfo.InvariantCulture));
        // Only a negative value such as -12 turns red. Zero and positive hours keep the default
        // colour.
        Assert.Equal(red ? Xamarin.Forms.Color.Red : Xamarin.Forms.Color.Default, new Converter.HoursColorConverter().Convert(value, typeof(Xamarin.Forms.Color), null, CultureInfo.InvariantCulture));
    }
}
