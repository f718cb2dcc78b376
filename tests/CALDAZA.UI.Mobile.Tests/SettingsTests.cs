/*
 * Tests that drive a simulated phone through the account and settings screens and check the result
 * both on screen and in the in-memory store. Each test calls Open, which starts the app, signs in
 * and taps through menus. After that, Run sends text commands and returns a text rendering of the
 * screen, in which elements carry numbers in square brackets. Num and Last read those numbers so
 * later commands can target a row's button or switch. Alert checks an alert's text and dismisses
 * it, and Code reads six-digit verification codes from the server's outbox.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Account and settings: communication preferences, my account, password, username, multi-factor authentication,
/// FAQ, feedback, contact, disclaimer and the member forms, reached from More and My Account after sign-in.</summary>
public class SettingsTests : PhoneTest
{
    /// <summary>
    /// Sam's sign-in shows an extra prompt that Open answers, so tests using Sam open his settings
    /// without going through More.
    /// </summary>
    const string Maria = "maria.testa@example.com", Sam = "sam.reyes@example.com", Leo = "leo.testa@example.com";

    /// <summary>Signs in (Sam's incorrect-address prompt leads to My Account) and taps the entries in turn.</summary>
    async Task<string> Open(string user, params string[] taps)
    {
        // Start must finish before SignIn can drive the login screen.
        await this.Start();
        var screen = this.SignIn(user);
        // The answer text here is "Ok", not the "OK" that Alert uses.
        if (user == Sam) screen = this.Run("answer \"Ok\"");
        // Each step replaces screen, so only the final rendering is returned. With no taps, that
        // is the screen after sign-in, or after Sam's prompt.
        foreach (var entry in taps) screen = this.Run($"tap \"{entry}\"");
        return screen;
    }

    /// <summary>The number of the first element showing <paramref name="item"/> below the line showing <paramref name="after"/>.</summary>
    static int Num(string screen, string after, string item)
    {
        // The element may sit any number of lines below its label, so the search starts at the
        // label's line rather than the first match on screen.
        var lines = screen.Split('\n');
        // If no line contains after, FindIndex gives -1 and the search starts at the top. First
        // throws when no later line has both item and a bracket. For example, with "row: Fund news
        // and newsletters" followed by lines ending "Yes\" [41]" and "No\" [42]", asking for "
        // No\"" picks the [42] line.
        var line = lines.Skip(Array.FindIndex(lines, l => l.Contains(after)) + 1).First(l => l.Contains(item) && l.Contains('['));
        // This reads the first bracketed number on the line, so "link \"( ) No\" [42]" gives 42.
        return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
    }

    /// <summary>
    /// Takes the last matching line. The preference screens show more than one Save button, and the
    /// email section's Save is the lower one.
    /// </summary>
    static int Last(string screen, string item) =>
        int.Parse(Regex.Match(screen.Split('\n').Last(l => l.Contains(item) && l.Contains('[')), @"\[(\d+)\]").Groups[1].Value);

    /// <summary>
    /// Reads the newest message sent to that address or phone number and takes its first standalone
    /// run of six digits. It returns an empty string if the body has none.
    /// </summary>
    string Code(string to) => Regex.Match(this.Server.Outbox.Sent.Last(m => m.To == to).Body, @"\b\d{6}\b").Value;

    string Alert(string screen, string message)
    {
        Assert.Contains("-- alert", screen);
        Assert.Contains(message, screen);
        // Dismissing the alert returns the screen beneath it, so callers can chain the next lookup
        // on that screen.
        return this.Run("answer \"OK\"");
    }

    [Fact]
    public async Task CommunicationPreferencesAreSavedAndShownAgain()
    {
        var sam = this.Store.ByUserName(Sam);
        var screen = await this.Open(Sam, "Communication Preferences");
        Assert.StartsWith("== EmailNotificationAlert", screen);
        // The Save found just below the Paper option belongs to the document-delivery choice, so
        // this saves Electronic only.
        screen = this.Run("tap \"Electronic\"", $"tap {Num(screen, ") Paper\"", "button \"Save\"")}");
        this.Alert(screen, "Medical claims - explanation of benefits saved successfully");
        // Single also proves exactly one delivery preference is stored.
        Assert.True(sam.MailingDeliveryPreferences.Single().IsElectronicDelivery);

        // Both element numbers are read from the same screen before either tap runs. This relies
        // on the first tap not renumbering the rows.
        screen = this.Run($"tap {Num(screen, "Fund news and newsletters", " No\"")}", $"tap {Num(screen, "until my payment is due", " Yes\"")}");
        screen = this.Run($"type {Num(screen, "until my payment is due", "entry \"Days\"")} 14", $"tap {Last(screen, "button \"Save\"")}");
        this.Alert(screen, "Updated successfully");
        // Order sorts the stored ids, so the check ignores the order in which they were saved.
        Assert.Equal(new[] { 2, 3, 4 }, sam.EmailPreferences.Order());
        // Notification id 3 is the one the test expects to carry the 14 days typed for the
        // payment-due reminder.
        var due = sam.EmailNotifications.Single(n => n.NotificationId == 3);
        Assert.True(due.IsEnabled);
        Assert.Equal(14, due.NotificationValue);

        // Leaving the page and reopening it shows that the values are read back from the store,
        // not kept on screen.
        screen = this.Run("tap \"< Back\"", "tap \"Communication Preferences\"");
        Assert.Contains("entry \"Days\": 14", screen);
        Assert.Contains("link \"(radiobuttonselected) Electronic\"", screen);
    }

    [Theory]
    [InlineData("VIPOnly", true)]
    [InlineData("All", false)]
    public async Task TheEobAndReferralSettingsDecideWhatMayBeChosen(string eobAccess, bool referral)
    {
        // The doubled braces put literal braces into the JSON, which gives
        // {"chc":true,"accessTo":"VIPOnly"} for the first case.
        this.Store.Config("EOB_VENDOR").CurrentSetting = $"{{\"chc\":true,\"accessTo\":\"{eobAccess}\"}}";
        // bool.ToString gives "True" or "False", so ToLower is needed for JSON literals.
        this.Store.Config("SHOW_MP3_MENU").CurrentSetting = $"{{\"referral\":{referral.ToString().ToLower()},\"mp3network\":true}}";
        var screen = await this.Open(Sam, "Communication Preferences");
        bool eob = eobAccess == "All";
        // With "VIPOnly", the heading and the row must not both appear. With "All", both must
        // appear.
        Assert.Equal(eob, screen.Contains("DOCUMENT ACCESS") && screen.Contains("row: Medical claims - explanation of benefits"));
        Assert.Equal(referral, screen.Contains("row: Referral updates"));
        // The payment-due reminder is shown under both settings.
        Assert.Contains("row: Number of days until my payment is due", screen);
    }

    [Fact]
    public async Task ADependentChoosesEmailTopicsWithoutPremiumReminders()
    {
        var screen = await this.Open(Leo, "More", "Communication Preferences");
        // Leo's topics include no premium rows.
        Assert.DoesNotContain("Premiums", screen);
        screen = this.Run($"tap {Num(screen, "Eligibility changes", " Yes\"")}", $"tap {Last(screen, "button \"Save\"")}");
        this.Alert(screen, "Updated successfully");
        // After saving, Leo's stored ids must be exactly 1 and 4.
        Assert.Equal(new[] { 1, 4 }, this.Store.ByUserName(Leo).EmailPreferences.Order());
    }

    [Fact]
    public async Task ReminderDaysAndTheDocumentChoiceAreChecked()
    {
        var sam = this.Store.ByUserName(Sam);
        // With no delivery preference stored, the document choice starts unset, and saving it must
        // be refused.
        sam.MailingDeliveryPreferences.Clear();
        // A snapshot in JSON, compared at the end, proves that none of the refused saves changed
        // the notifications.
        var before = System.Text.Json.JsonSerializer.Serialize(sam.EmailNotifications);
        var screen = await this.Open(Sam, "Communication Preferences");
        screen = this.Alert(this.Run($"tap {Num(screen, ") Paper\"", "button \"Save\"")}"), "Document mailing preference is required");
        // The expected text keeps the app's own spelling.
        screen = this.Alert(this.Run($"tap {Num(screen, "When my payment is received", " No\"")}", $"tap {Last(screen, "button \"Save\"")}"),
            "Select atleast one option");
        screen = this.Run($"tap {Num(screen, "until my payment is due", " Yes\"")}");
        // An empty value, one above the limit (76) and zero are each refused. This shows the
        // accepted range is 1 to 75.
        foreach (var (days, message) in new[] { ("", "\"Number of days until my payment is due\" is required"),
            ("76", "between 1 to 75 days"), ("0", "between 1 to 75 days") })
        {
            // For the empty case nothing is typed, so the field stays blank.
            if (days != "") screen = this.Run($"type {Num(screen, "until my payment is due", "entry")} {days}");
            screen = this.Alert(this.Run($"tap {Last(screen, "button \"Save\"")}"), message);
        }
        // Ten is valid, so the next refusal comes from the recurring-payment reminder, which is
        // turned on here without days.
        screen = this.Run($"type {Num(screen, "until my payment is due", "entry")} 10", $"tap {Num(screen, "recurring payment", " Yes\"")}");
        screen = this.Alert(this.Run($"tap {Last(screen, "button \"Save\"")}"), "\"Number of days until my recurring payment will be processed\" is required");
        screen = this.Run($"type {Num(screen, "recurring payment", "entry")} 31");
        // The recurring-payment limit is 30, so 31 is refused.
        this.Alert(this.Run($"tap {Last(screen, "button \"Save\"")}"), "between 1 to 30 days");
        Assert.Equal(before, System.Text.Json.JsonSerializer.Serialize(sam.EmailNotifications));
        Assert.Empty(sam.MailingDeliveryPreferences);
    }

    [Fact]
    public async Task MyAccountShowsTheMemberAndDownloadsTheChangeOfAddressForm()
    {
        var sam = this.Store.ByUserName(Sam);
        var screen = await this.Open(Sam);
        Assert.StartsWith("== MyAccountPage", screen);
        // The date of birth must appear as MM/dd/yyyy. The address parts are read from the stored
        // address map.
        foreach (var text in new[] { sam.FullName, sam.DOB.ToString("MM/dd/yyyy"), sam.MPID, (string)sam.Address["AddressLine1"], (string)sam.Address["City"] })
            Assert.Contains(text, screen);
        // The download link is the first bracketed link below the form's label.
        screen = this.Run($"tap {Num(screen, "Change of Address form", "link (")}");
        var file = Path.Combine(this.Phone.DownloadsDir, "ChangeAddress.pdf");
        Assert.Contains("* downloaded " + file, screen);
        // The saved file's contents prove which form was downloaded.
        Assert.Contains("(Change of Address Form)", File.ReadAllText(file));
    }

    [Fact]
    public async Task ThePasswordIsChangedWithACodeAndTheNewOneSignsIn()
    {
        var maria = this.Store.ByUserName(Maria);
        var screen = await this.Open(Maria, "More", "My Account", "Change Password");
        // Submitting the three password fields leads to choosing where to send the code, not to an
        // immediate change.
        screen = this.Run("type oldPassword Caldaza#2024", "type newPassword Harbor#2025x", "type confirmPassword Harbor#2025x", "tap \"Update\"");
        Assert.StartsWith("== ChangePasswordSendOTPPage", screen);
        screen = this.Run("tap \"Phone (SMS)\"", "tap \"Send Code\"");
        // The chosen phone number is shown on the screen that follows.
        Assert.Contains(maria.CellPhone, screen);
        // Element 5 is the code entry. The SMS is looked up in the outbox by phone number.
        screen = this.Run($"type 5 {this.Code(maria.CellPhone)}", "tap \"Verify\"");
        Assert.Contains(Text("ALERT_CHANGE_PASSWORD_SUCCESSFUL"), screen);
        // After a successful change the user is signed out to Login.
        Assert.StartsWith("== Login ==", this.Run("answer \"OK\""));
        Assert.Equal("Harbor#2025x", maria.Password);
        // Signing in with the new password proves the stored change works end to end.
        Assert.StartsWith("== HomePage", this.SignIn(Maria, "Harbor#2025x"));
    }

    [Fact]
    public async Task AWeakOrMismatchedPasswordAndAWrongCodeAreRefused()
    {
        var maria = this.Store.ByUserName(Maria);
        await this.Open(Maria, "More", "My Account", "Change Password");
        // An all-lowercase password without a symbol is refused as invalid. A confirmation that
        // differs by one character is refused as not matching.
        foreach (var (newPassword, confirm, message) in new[] { ("harbor2025", "harbor2025", "ALERT_INVALID_NEW_PASSWORD"),
            ("Harbor#2025x", "Harbor#2025y", "ALERT_PASSWORDS_NOTMATCHING") })
            this.Alert(this.Run("type oldPassword Caldaza#2024", $"type newPassword {newPassword}", $"type confirmPassword {confirm}", "tap \"Update\""), Text(message));
        // Only the confirmation is retyped. The old and new passwords remain from the last loop
        // pass, and this time the code goes by email.
        this.Run("type confirmPassword Harbor#2025x", "tap \"Update\"", "tap \"Email\"", "tap \"Send Code\"");
        // Adding one modulo a million and padding to six digits always gives a different code. For
        // example, 123456 becomes 123457 and 999999 becomes 000000.
        var wrong = ((int.Parse(this.Code(Maria)) + 1) % 1000000).ToString("D6");
        var screen = this.Alert(this.Run($"type 5 {wrong}", "tap \"Verify\""), "The verification code is not valid.");
        // A wrong code keeps the user on the verify page, and the password stays unchanged.
        Assert.StartsWith("== ChangePasswordVerifyOTPPage", screen);
        Assert.Equal("Caldaza#2024", maria.Password);
    }

    [Fact]
    public async Task TheUsernameIsChangedAfterTheNewEmailIsVerified()
    {
        var maria = this.Store.ByUserName(Maria);
        var screen = await this.Open(Maria, "More", "My Account", "Change Username");
        // The address is typed in mixed case, and the test then picks the lowercase form the app
        // offers.
        screen = this.Run("type newUsername Maria.Harbor@example.com", "tap \"Submit\"");
        Assert.Contains("CALDAZA's records indicate a different email address", screen);
        screen = this.Run("tap \"maria.harbor@example.com\"", "tap \"Continue\"");
        Assert.Contains(this.Store.Resources["MSG_CHANGE_USERNAME_LOGOUT_CONFIRMATION"], screen);
        // Confirming the change signs the user out before the email is verified.
        Assert.StartsWith("== Login ==", this.Run("answer \"OK\""));
        // The link is the first run starting with http up to whitespace in the newest mail to the
        // new address.
        var link = Regex.Match(this.Server.Outbox.Sent.Last(m => m.To == "maria.harbor@example.com").Body, @"http\S+").Value;
        (await this.Phone.Web.GetAsync(link)).EnsureSuccessStatusCode();
        // Both the username and the stored email change only after the link has been fetched.
        Assert.Equal("maria.harbor@example.com", maria.UserName);
        Assert.Equal("maria.harbor@example.com", maria.OpusEmail);
        Assert.StartsWith("== HomePage", this.SignIn("maria.harbor@example.com"));
    }

    [Fact]
    public async Task ABadOrTakenNewUsernameIsRefused()
    {
        var screen = await this.Open(Maria, "More", "My Account", "Change Username");
        // An address with nothing after the at sign is refused as invalid.
        this.Alert(this.Run("type newUsername maria.harbor@", "tap \"Submit\""), Text("ALERT_INVALID_EMAIL"));
        // Leo's address already belongs to an account, so it cannot be taken.
        screen = this.Run($"type newUsername {Leo}", "tap \"Submit\"");
        Assert.Contains("-- alert: UserAlreadyExists --", screen);
        Assert.Equal(Maria, this.Store.ByUserName(Maria).UserName);
    }

    [Fact]
    public async Task AVerifiedPhoneIsSavedAsAMultiFactorMethod()
    {
        // The store's map is read again after each step, so the assertions see what the screens
        // saved.
        var mfa = this.Store.ByUserName(Maria).Mfa;
        var screen = await this.Open(Maria, "More", "Multi-Factor Authentication");
        Assert.StartsWith("== MultiFactorAuthenticationPage", screen);
        // The phone switch stays disabled until the phone is verified.
        Assert.Contains("switch: off (disabled)", screen);
        screen = this.Run("tap \"Verify mobile phone\"");
        screen = this.Alert(this.Run($"type 5 {this.Code("(555) 010-1001")}", "tap \"Verify\""), "(555) 010-1001 has been verified.");
        Assert.True((bool)mfa["PhoneVerified"]);
        Assert.DoesNotContain("Verify mobile phone", screen);
        // The switch is found as the one below the Mobile Phone label. Its change is stored only
        // when Save is tapped.
        screen = this.Run($"toggle {Num(screen, "Mobile Phone", "switch")}", "tap \"Save\"");
        this.Alert(screen, "Your multi-factor authentication preferences have been saved.");
        // Turning on the phone method leaves email enabled as well.
        Assert.True((bool)mfa["PhoneEnabled"] && (bool)mfa["EmailEnabled"]);
        screen = this.Run("tap \"< Back\"", "tap \"Multi-Factor Authentication\"");
        // After reopening the page, both switches show on.
        Assert.Equal(2, Regex.Matches(screen, "switch: on").Count);
    }

    [Fact]
    public async Task MultiFactorSettingsAreOfferedOnlyToMembersWithItAndKeepARequiredMethod()
    {
        var screen = await this.Open(Leo, "More");
        Assert.DoesNotContain("Multi-Factor Authentication", screen);
        Assert.DoesNotContain("Multi-Factor Authentication", this.Run("tap \"My Account\""));
        // Disposing the phone ends this session. The next Open starts again with Sam.
        await this.Phone.DisposeAsync();

        screen = await this.Open(Sam, "Multi-Factor Authentication Preferences");
        // Turning off Sam's phone method is refused with the alert below. The switch returns to
        // on, and the store keeps the method enabled.
        screen = this.Run($"toggle {Num(screen, "Mobile Phone", "switch")}");
        screen = this.Alert(screen, "Atleast one multi-factor authentication method is required.");
        Assert.Contains("switch: on", screen);
        Assert.True((bool)this.Store.ByUserName(Sam).Mfa["PhoneEnabled"]);
    }

    [Fact]
    public async Task TheFaqIsBrowsedByCategoryAndSearched()
    {
        var screen = await this.Open(Maria, "More", "FAQ");
        foreach (var faq in this.Store.Faqs) Assert.Contains(faq.Question, screen);
        // Category id 2 is taken to be the category picked as Claims. The sub-category step needs
        // at least two such questions.
        var claims = this.Store.Faqs.Where(f => f.CategoryId == 2).ToList();
        screen = this.Run("pick Category Claims");
        Assert.Equal(claims.Count, Regex.Matches(screen, "row:").Count);
        // The sub-category picker lists questions, and choosing one leaves a single row with its
        // answer.
        screen = this.Run($"pick Sub-category {claims[1].Question}", $"tap \"{claims[1].Question}\"");
        Assert.Single(Regex.Matches(screen, "row:"));
        Assert.Contains(claims[1].Answer, screen);
        screen = this.Run("pick Category All", "type \"Search questions\" PASSWORD");
        // Upper-case input must match "password" in either the question or the answer, ignoring
        // case.
        Assert.Equal(this.Store.Faqs.Count(f => (f.Question + f.Answer).Contains("password", StringComparison.OrdinalIgnoreCase)), Regex.Matches(screen, "row:").Count);
    }

    [Fact]
    public async Task TheFaqSearchKeepsToTheCategoryAndSaysWhenNothingMatches()
    {
        var screen = await this.Open(Maria, "More", "FAQ");
        screen = this.Run("type \"Search questions\" claim");
        int all = Regex.Matches(screen, "row:").Count;
        screen = this.Run("pick Category Eligibility");
        // Picking a category must keep the search and show fewer rows. This needs the unfiltered
        // search to find at least one row, or the range would be empty.
        Assert.InRange(Regex.Matches(screen, "row:").Count, 0, all - 1);
        screen = this.Run("type \"Search questions\" zzz");
        Assert.Contains("No results found.", screen);
        // With no matches, a message replaces every row.
        Assert.DoesNotContain("row:", screen);
    }

    [Fact]
    public async Task FeedbackIsStored()
    {
        var screen = await this.Open(Maria, "More", "Feedback");
        // Adding 3 to the first rating link's number gives the fourth rating, which is why Rating
        // 4 is expected. This relies on the rating links being numbered consecutively.
        screen = this.Run($"tap {Num(screen, "RATE THIS APP", "link (") + 3}", "pick \"Select Topic\" Website/Mobile Feedback",
            "type editor The app makes paying easy.", "tap \"Submit Feedback\"");
        // On success the app goes back to the More page and shows the alert there.
        Assert.StartsWith("== MorePage", screen);
        this.Alert(screen, Text("ALERT_FEEDBACK_SUCCESSFUL"));
        var stored = this.Store.Feedback.Single();
        Assert.Equal(4, (int)stored["Rating"]);
        Assert.Equal("The app makes paying easy.", (string)stored["FeedBackComment"]);
        Assert.Equal(this.Store.ByUserName(Maria).EmpId, (int)stored["EmpId"]);
        // The stored UserId is expected to equal the member's EmpId, the same as the EmpId field.
        Assert.Equal(this.Store.ByUserName(Maria).EmpId, (int)stored["UserId"]);
    }

    [Fact]
    public async Task FeedbackNeedsARatingATopicAndAComment()
    {
        var screen = await this.Open(Maria, "More", "Feedback");
        // Each empty field is reported in turn: rating first, then topic, then comment. Each
        // dismissed alert gives the screen used for the next step.
        screen = this.Alert(this.Run("tap \"Submit Feedback\""), Text("ALERT_FEEDBACK_RATING"));
        screen = this.Alert(this.Run($"tap {Num(screen, "RATE THIS APP", "link (")}", "tap \"Submit Feedback\""), Text("ALERT_FEEDBACK_TOPIC"));
        this.Alert(this.Run("pick \"Select Topic\" Website", "tap \"Submit Feedback\""), Text("ALERT_FEEDBACK_COMMENT"));
        // None of the refused attempts stored any feedback.
        Assert.Empty(this.Store.Feedback);
    }

    [Fact]
    public async Task ContactUsShowsTheHoursAndThisYearsOfficeClosures()
    {
        var screen = await this.Open(Maria, "More", "Contact Us");
        Assert.StartsWith("== ContactPage", screen);
        Assert.Contains("6 am to 6 pm (Pacific Time)", screen);
        // The year comes from the local clock, so the closure heading follows the current year.
        var year = DateTime.Now.Year.ToString();
        Assert.Contains("Office Closures - " + year, screen);
        foreach (var h in this.Store.Holidays)
            Assert.Equal((bool)h["IsActive"] && (string)h["FormattedHolidayYear"] == year, screen.Contains((string)h["FormattedDate"]));
        // Tapping the number opens a tel link, and tapping the address opens a mailto link.
        Assert.Contains("* opened tel:" + Text("DIAL_CONTACTUS_PSC"), this.Run($"tap \"{Text("DIAL_CONTACTUS_PSC")}\""));
        Assert.Contains("* opened mailto:" + Text("MAIL_CONTACTUS_PSC"), this.Run($"tap \"{Text("MAIL_CONTACTUS_PSC")}\""));
    }

    [Fact]
    public async Task TheDisclaimerTermsAndPrivacyRightsAreShown()
    {
        var screen = await this.Open(Maria, "More", "Disclaimer");
        Assert.StartsWith("== DisclaimerPage", screen);
        Assert.Contains("If there is any difference between this information and the official plan documents", screen);
        foreach (var (link, page) in new[] { ("Terms of Use", "TermsOfUse.html"), ("Your Privacy Rights", "PrivacyRights.html") })
        {
            var url = this.Server.BaseUrl + page;
            Assert.Contains("* opened " + url, this.Run($"tap \"{link}\""));
            // Tags are stripped from the stored page HTML, and the served page must contain the
            // resulting text.
            var html = (string)this.Store.SitePages.Single(p => (string)p["Path"] == page)["Html"];
            Assert.Contains(Regex.Replace(html, "<[^>]+>", ""), await this.Phone.Web.GetStringAsync(url));
        }
    }

    [Fact]
    public async Task MemberFormsAreListedAndDownloaded()
    {
        var screen = await this.Open(Maria, "More", "Forms");
        Assert.StartsWith("== FormsPage", screen);
        // The Health and Pension section headings must appear along with their forms.
        foreach (var form in new[] { "— Health —", "Change Address", "Change Name", "— Pension —", "Beneficiary Enrollment Form", "Benefit Selection Form" })
            Assert.Contains(form, screen);
        var file = Path.Combine(this.Phone.DownloadsDir, "BeneficiaryEnrollmentForm.pdf");
        Assert.Contains("* downloaded " + file, this.Run("tap \"Beneficiary Enrollment Form\""));
        // The downloaded file's contents identify the form behind the tapped title.
        Assert.Contains("(Health Plan Beneficiary Enrollment Card)", File.ReadAllText(file));
    }
}
