/*
 * Exercises the flows reachable before sign-in by scripting the phone with Run commands. Each test
 * checks the rendered screen and the server side: this.Store for member records and codes,
 * this.Server.Outbox for mail. Fields are addressed either by quoted name or by position ("type
 * 1", "date 2", "tap 4"), and a Run given several commands is read as the screen after the last
 * one. MailedCode, Alert and SignupStep1 chain the steps the tests share.
 */
using System.Text.RegularExpressions;
using CALDAZA.UI.Mobile.Utility;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>The jobs before sign-in: register, finish registration, forgot password or username, temporary password,
/// change username, Need Help, and the Terms of Use / Your Privacy Rights links.</summary>
public class SignedOutTests : PhoneTest
{
    /// <summary>
    /// Oliver is the email already on file for the member the signup tests register; Strong is a
    /// password that passes the VeryStrong check tested at the end.
    /// </summary>
    const string Oliver = "oliver.brandt@example.org", Strong = "Fresh#2027pw";

    /// <summary>The last code mailed to <paramref name="to"/>.</summary>
    string MailedCode(string to) => Regex.Match(this.Server.Outbox.Sent.Last(s => s.To == to).Body, @"code is: (\d+)").Groups[1].Value;

    /// <summary>
    /// Checks the alert's text for the key, answers it and returns the screen the app lands on, so
    /// callers can assert on the next page directly.
    /// </summary>
    string Alert(string screen, string key, string answer = "OK")
    {
        Assert.Contains(Text(key), screen);
        return this.Run($"answer \"{answer}\"");
    }

    /// <summary>Sign Up step 1 for a seeded member, agreed to the terms; returns step 2.</summary>
    string SignupStep1(string lastName, string dob, string ssn) =>
        this.Run("tap \"Register\"", $"type \"lastnameEntry\" {lastName}", $"date 2 {dob}", $"type \"ssnEntry\" {ssn}", "tap 4", "tap \"Next\"");

    [Fact]
    public async Task RegisterChecksTheSsnAndMailsACodeToTheChosenEmail()
    {
        await this.Start();
        // A seven-digit SSN is typed first and the terms box is still unticked, so Next stays
        // disabled.
        var screen = this.Run("tap \"Register\"", "type \"lastnameEntry\" brandt", "date 2 1985-02-28", "type \"ssnEntry\" 9001110");
        Assert.Contains("button \"Next\" (disabled)", screen);
        // Ticking the terms (tap 4) enables Next, and the short SSN is then refused with the
        // invalid-SSN alert.
        screen = this.Alert(this.Run("tap 4", "tap \"Next\""), "ALERT_INVALID_SSN");
        // Nine digits are formatted as they are typed: 900111008 shows as 900-11-1008.
        Assert.Contains("\"ssnEntry\": 900-11-1008", this.Run("type \"ssnEntry\" 900111008"));
        Assert.StartsWith("== SignupEmail", this.Run("tap \"Next\""));
        // The typed email differs from the one on file, so Next offers a choice between them with
        // the on-file address preselected.
        screen = this.Run("type \"UsernameEntry\" Oliver.B@Example.com", "tap \"Next\"");
        Assert.Contains($"link \"(radiobuttonchecked) {Oliver}\"", screen);
        // The typed address is offered lower-cased; choosing it and continuing mails the signup
        // code there.
        screen = this.Run("tap \"oliver.b@example.com\"", "tap \"Continue\"");
        Assert.Contains(string.Format(Text("ALERT_VERIFICATION_SENT"), this.Store.ResetCodeMinutes), screen);
        Assert.Contains("\"mailEntry\": oliver.b@example.com", this.Run("answer \"OK\""));
        // The chosen address is stored on the member while UserName stays null, and the store must
        // hold exactly one signup code, equal to the one parsed from the mail.
        var member = this.Store.Identify("Brandt", new DateTime(1985, 2, 28), "900111008");
        Assert.Equal("oliver.b@example.com", member.OpusEmail);
        Assert.Null(member.UserName);
        Assert.Equal(this.Store.Codes.Single(c => c.Purpose == "signup").Value, this.MailedCode("oliver.b@example.com"));
    }

    /// <summary>
    /// Rows: typing the on-file email skips the choice; typing another and picking the on-file one
    /// mails there; for the third member the pop-up is either confirmed with OK, which mails the
    /// typed address, or left with tap 4, which mails nothing.
    /// </summary>
    [Theory]
    [InlineData("Brandt", "1985-02-28", "900111008", Oliver, null, Oliver)]
    [InlineData("Brandt", "1985-02-28", "900111008", "oliver.b@example.com", "tap \"oliver.brandt@example.org\"|tap \"Continue\"", Oliver)]
    [InlineData("Testa", "1976-11-20", "900111003", "paul.testa@example.com", "tap \"OK\"", "paul.testa@example.com")]
    [InlineData("Testa", "1976-11-20", "900111003", "paul.testa@example.com", "tap 4", null)]
    public async Task TheEmailPopUpsDecideWhereTheCodeGoes(string lastName, string dob, string ssn, string typed, string choice, string mailedTo)
    {
        await this.Start();
        this.SignupStep1(lastName, dob, ssn);
        var screen = this.Run($"type \"UsernameEntry\" {typed}", "tap \"Next\"");
        // choice holds pipe-separated commands, run in order; null means no pop-up step is taken.
        if (choice != null) screen = this.Run(choice.Split('|'));
        Assert.StartsWith("== SignupEmail", screen);
        Assert.DoesNotContain("Email Address Update", screen);
        // One mail when a destination is expected and none otherwise, which relies on the outbox
        // being empty after Start.
        Assert.Equal(mailedTo == null ? 0 : 1, this.Server.Outbox.Sent.Count);
        if (mailedTo == null) Assert.DoesNotContain("-- alert", screen);
        else
        {
            Assert.Contains(Text("ALERT_TITLE_SIGNUP"), screen);
            Assert.Equal(mailedTo, this.Server.Outbox.Sent[0].To);
            // The member's stored email must equal the mail's recipient, tying the pop-up decision
            // to the record.
            Assert.Equal(mailedTo, this.Store.Identify(lastName, DateTime.Parse(dob), ssn).OpusEmail);
        }
    }

    [Theory]
    [InlineData("Brandt", "1985-03-01", "We could not find a member with these details.")]
    [InlineData("Testa", "1978-04-12", "You are already registered. Please sign in or use Forgot password.")]
    public async Task SignUpStepOneRefusesUnknownOrRegisteredMembers(string lastName, string dob, string message)
    {
        await this.Start();
        // The SSN is picked per row. The first row pairs a known SSN with a birth date one day off
        // (1985-03-01 instead of 1985-02-28), so no member matches; the second identifies a member
        // who has already registered.
        var screen = this.SignupStep1(lastName, dob, lastName == "Brandt" ? "900111008" : "900111001");
        Assert.StartsWith("== SignupNext", screen);
        Assert.Contains(message, screen);
    }

    [Fact]
    public async Task VerifyCodeFinishesTheRegistrationAndTheAccountSignsIn()
    {
        // The signup code is created directly in the store and bound to Oliver, so the test starts
        // at Verify Code without going through Register.
        var member = this.Store.Identify("Brandt", new DateTime(1985, 2, 28), "900111008");
        var code = this.Store.NewCode("signup", member, this.Store.ResetCodeMinutes);
        code.Email = Oliver;
        await this.Start();
        // The first Complete is stopped by the password rule before the code is judged, so the
        // wrong code is reported only once a strong password is entered.
        var screen = this.Run("tap \"Verify Code\"", $"type \"mailEntry\" {Oliver}", "type \"verificationcode\" 000000",
            "type \"password\" weakpass1", "type \"confirmpassword\" weakpass1", "tap \"Complete\"");
        screen = this.Alert(screen, "ALERT_INVALID_PASSWORD");
        screen = this.Run($"type \"password\" {Strong}", $"type \"confirmpassword\" {Strong}", "tap \"Complete\"");
        Assert.Contains("The verification code is invalid or has expired.", screen);
        screen = this.Run("answer \"OK\"", $"type \"verificationcode\" {code.Value}", "tap \"Complete\"");
        Assert.StartsWith("== Login ==", screen);
        this.Alert(screen, "ALERT_SIGN_UP_SUCCESSFUL");
        // Completion sets both UserName and Password on the member, and the final sign-in uses
        // them.
        Assert.Equal((Oliver, Strong), (member.UserName, member.Password));
        Assert.StartsWith("== HomePage", this.SignIn(Oliver, Strong));
    }

    [Fact]
    public async Task ForgotPasswordMailsACodeThatResetsThePassword()
    {
        const string Maria = "maria.testa@example.com";
        await this.Start();
        // An unregistered address is refused first; the retry is typed in mixed case and still
        // finds the member.
        var screen = this.Run("tap \"Forgot password?\"", "type 1 nobody@example.com", "tap \"Send Verification Email\"");
        Assert.Contains("The email address you entered is not registered.", screen);
        screen = this.Run("answer \"OK\"", "type 1 Maria.Testa@example.com", "tap \"Send Verification Email\"");
        Assert.Contains(string.Format(Text("ALERT_VERIFICATION_SENT"), this.Store.ResetCodeMinutes), screen);
        // The reset also asks for date of birth and SSN; with a wrong SSN the stored password must
        // stay unchanged, as the next lines check.
        screen = this.Run("answer \"OK\"", $"type \"verificationcode\" {this.MailedCode(Maria)}", $"type \"NewPassword\" {Strong}",
            $"type \"ConfirmPassword\" {Strong}", "date 5 1978-04-12", "type \"ssnEntry\" 900111002", "tap \"Reset Password\"");
        Assert.Contains("The date of birth or SSN does not match our records.", screen);
        Assert.Equal("Caldaza#2024", this.Store.ByUserName(Maria).Password);
        // Only the SSN is retyped, so the code, passwords and birth date entered before the alert
        // must still be on the form.
        screen = this.Run("answer \"OK\"", "type \"ssnEntry\" 900111001", "tap \"Reset Password\"");
        Assert.StartsWith("== Login ==", screen);
        this.Alert(screen, "ALERT_PASSWORD_RESET_SUCCESSFUL");
        Assert.Equal(Strong, this.Store.ByUserName(Maria).Password);
        Assert.StartsWith("== HomePage", this.SignIn(Maria, Strong));
    }

    [Fact]
    public async Task ForgotUsernameShowsTheEmailAndTheSignInFormIsPrefilled()
    {
        await this.Start();
        // A wrong SSN fails the identity match. Correcting only the SSN finds the member, shows
        // the username, mails it exactly once and prefills User name on Login.
        var screen = this.Run("tap \"Forgot username?\"", "type \"lastnameEntry\" Alder", "date 2 1951-02-07", "type \"ssnEntry\" 900111005", "tap \"Next\"");
        Assert.Contains("We could not find a member with the last name, date of birth and SSN you entered.", screen);
        screen = this.Run("answer \"OK\"", "type \"ssnEntry\" 900111004", "tap \"Next\"");
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains("Your registered username is: ruth.alder@example.com.", screen);
        Assert.Equal("ruth.alder@example.com", this.Server.Outbox.Sent.Single().To);
        Assert.Contains("field \"User name\": ruth.alder@example.com", this.Run("answer \"OK\"", "tap \"Login\""));
        Assert.StartsWith("== HomePage", this.Run("type \"Password\" Caldaza#2024", "tap \"Sign In\""));
    }

    [Fact]
    public async Task ATemporaryPasswordIsReplacedAtFirstSignIn()
    {
        const string Grace = "grace.lin@example.com";
        await this.Start();
        // The temporary password leads to ChangePassword instead of Home, with the username shown
        // but disabled.
        var screen = this.SignIn(Grace, "Welcome#2024");
        Assert.StartsWith("== ChangePassword", screen);
        Assert.Contains($"\"RegisteredUsername\": {Grace} (disabled)", screen);
        // a wrong temporary password is refused, not reported as changed
        screen = this.Run("type \"TemporaryPassword\" Welcome#2025", $"type \"NewPassword\" {Strong}", $"type \"ConfirmPassword\" {Strong}", "tap \"Submit\"");
        Assert.StartsWith("== ChangePassword", this.Alert(screen, "ALERT_WENT_WRONG"));
        Assert.True(this.Store.ByUserName(Grace).TempPassword);
        // Only the temporary password is retyped; the new and confirm fields keep their values,
        // and success must clear TempPassword.
        screen = this.Run("type \"TemporaryPassword\" Welcome#2024", "tap \"Submit\"");
        Assert.StartsWith("== Login ==", screen);
        this.Alert(screen, "ALERT_CHANGE_PASSWORD_SUCCESSFUL");
        Assert.False(this.Store.ByUserName(Grace).TempPassword);
        Assert.StartsWith("== HomePage", this.SignIn(Grace, Strong));
    }

    [Fact]
    public async Task ChangeUsernameFromLoginChecksTheIdentityAndTheVerifiedEmailSignsIn()
    {
        const string NewName = "maria.new@example.com";
        await this.Start();
        // A wrong SSN keeps the page on ChangeUsername with a generic alert; the correct SSN moves
        // on to CreateUsername.
        var screen = this.Run("tap \"Change username?\"", "type \"lastnameEntry\" Testa", "date 2 1978-04-12", "type \"ssnEntry\" 900111002", "tap \"Next\"");
        Assert.StartsWith("== ChangeUsername", screen);
        this.Alert(screen, "ALERT_WENT_WRONG");
        screen = this.Run("type \"ssnEntry\" 900111001", "tap \"Next\"");
        Assert.StartsWith("== CreateUsername", screen);
        // An address that is already another member's username is refused, and the page stays on
        // CreateUsername.
        screen = this.Run("type \"UsernameEntry\" leo.testa@example.com", "tap \"Submit\"");
        Assert.StartsWith("== CreateUsername", this.Alert(screen, "ALERT_WENT_WRONG"));
        // Mixed case is accepted, and the verification mail goes to the lower-cased address.
        screen = this.Run("type \"UsernameEntry\" Maria.New@Example.com", "tap \"Submit\"");
        Assert.StartsWith("== Login ==", screen);
        this.Alert(screen, "ALERT_CHANGE_USERNAME_SUCCESSFUL");
        // The verify-email link is taken from the mail body and fetched through the phone's web
        // client, after which the member found by ByEmpId(1001) must hold the new username.
        var link = Regex.Match(this.Server.Outbox.Sent.Single(s => s.To == NewName).Body, @"http\S+verify-email\S+").Value;
        Assert.Contains(NewName, await this.Phone.Web.GetStringAsync(link));
        Assert.Equal(NewName, this.Store.ByEmpId(1001).UserName);
        Assert.StartsWith("== HomePage", this.SignIn(NewName));
    }

    [Fact]
    public async Task NeedHelpListsSearchesAndOpensAnswersAndGoesBackWhereItCameFrom()
    {
        // The expected questions and answers are read from the store, so the test follows whatever
        // FAQ data is seeded.
        var questions = this.Store.NeedHelp.Select(q => (Q: q["Question"].ToString(), A: q["Answer"].ToString())).ToList();
        await this.Start();
        var screen = this.Run("tap \"Need Help?\"");
        Assert.All(questions, q => Assert.Contains($"link \"{q.Q} (faqplusicon)\"", screen));
        Assert.DoesNotContain(questions[0].A, screen);
        // Opening the last question and then the first shows one answer at a time: opening a
        // question collapses the one open before it.
        Assert.Contains($"{questions[^1].Q} (faqminusicon) {questions[^1].A}", this.Run($"tap \"{questions[^1].Q}\""));
        screen = this.Run($"tap \"{questions[0].Q}\"");
        Assert.Contains($"{questions[0].Q} (faqminusicon) {questions[0].A}", screen);
        Assert.DoesNotContain(questions[^1].A, screen);
        // The search is typed in upper case and matched against question plus answer, ignoring
        // case. InRange requires the seeded data to keep some questions but not all, so the filter
        // check means something.
        screen = this.Run("type \"Search\" PASSWORD");
        var hits = questions.Where(q => (q.Q + q.A).Contains("password", StringComparison.OrdinalIgnoreCase)).ToList();
        Assert.InRange(hits.Count, 1, questions.Count - 1);
        Assert.All(questions, q => Assert.Equal(hits.Contains(q), screen.Contains(q.Q)));
        Assert.StartsWith("== Login ==", this.Run("back"));
        // Help reached from More after sign-in shows the same list, and its back button returns to
        // More rather than to Login.
        this.SignIn("ruth.alder@example.com");
        screen = this.Run("tap \"More\"", "tap \"Help\"");
        Assert.StartsWith("== NeedHelp", screen);
        Assert.Contains(questions[0].Q, screen);
        Assert.StartsWith("== MorePage", this.Run("tap \"< Back\""));
    }

    [Fact]
    public async Task TermsOfUseAndPrivacyRightsOpenTheirTextsFromLoginAndSignUp()
    {
        await this.Start();
        // Each tap's screen is searched for an "* opened" line. A command that opens nothing gives
        // a failed match whose group value is empty, and that is what the third entry, for
        // Register, expects.
        var opened = new[] { "tap \"Terms of Use\"", "tap \"Your Privacy Rights\"", "tap \"Register\"", "tap \"terms of use\"", "tap \"your privacy rights\"" }
            .Select(c => Regex.Match(this.Run(c), @"\* opened (\S+)").Groups[1].Value).ToList();
        Assert.Equal(new[] { ApplicationConfig.TermsConditionsUrl, ApplicationConfig.PrivacyUrl, "", ApplicationConfig.TermsConditionsUrl, ApplicationConfig.PrivacyUrl }, opened);
        // Both opened URLs are fetched to show they serve the expected pages.
        Assert.Contains("<h1>Terms of Use</h1>", await this.Phone.Web.GetStringAsync(opened[0]));
        Assert.Contains("Privacy", await this.Phone.Web.GetStringAsync(opened[1]));
    }

    /// <summary>Each form's checks, in the order the page model makes them: the fields are filled one at a time
    /// and each "tap" must show the next check's message, with nothing sent to the server.</summary>
    [Theory]
    [InlineData("tap \"Verify Code\"", "Complete",
        "=ALERT_EMPTY_EMAIL|type 1 maria=ALERT_INVALID_EMAIL|type 1 maria@example.com=ALERT_EMPTY_VERIFICATIONCODE|type 2 123=ALERT_EMPTY_PASSWORD"
        + "|type 3 Fresh2027pw=ALERT_INVALID_PASSWORD|type 3 Fresh#2027pw=ALERT_EMPTY_CONFIRMPASSWORD|type 4 Fresh#2027px=ALERT_PASSWORDS_NOTMATCHING")]
    [InlineData("tap \"Forgot password?\"|type 1 maria.testa@example.com|tap \"Send Verification Email\"|answer \"OK\"", "Reset Password",
        "type 1 =ALERT_EMPTY_EMAIL|type 1 maria@x=ALERT_INVALID_EMAIL|type 1 maria.testa@example.com=ALERT_EMPTY_VERIFICATIONCODE|type 2 123=ALERT_EMPTY_PASSWORD"
        + "|type 3 fresh#2027pw=ALERT_INVALID_PASSWORD|type 3 Fresh#2027pw=ALERT_EMPTY_CONFIRMPASSWORD|type 4 Fresh#2027px=ALERT_PASSWORDS_NOTMATCHING"
        + "|type 4 Fresh#2027pw=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 6 90011=ALERT_INVALID_SSN")]
    [InlineData("tap \"Login\"|type \"User name\" grace.lin@example.com|type \"Password\" Welcome#2024|tap \"Sign In\"", "Submit",
        "=ALERT_EMPTY_TEMP_PASSWORD|type 2 Welcome#2024=ALERT_EMPTY_NEW_PASSWORD|type 3 Fresh#pw=ALERT_INVALID_NEW_PASSWORD"
        + "|type 3 Fresh#2027pw=ALERT_EMPTY_CONFIRMPASSWORD|type 4 Fresh#2027px=ALERT_PASSWORDS_NOTMATCHING")]
    [InlineData("tap \"Register\"|tap 4", "Next", "=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 1 Brandt=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 3 9001110=ALERT_INVALID_SSN")]
    [InlineData("tap \"Forgot username?\"", "Next", "=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 1 Alder=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 3 9001110=ALERT_INVALID_SSN")]
    [InlineData("tap \"Change username?\"", "Next", "=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 1 Testa=ALERT_EMPTY_REQUIRED_FIELDS_REGISTER|type 3 9001110=ALERT_INVALID_SSN")]
    [InlineData("tap \"Change username?\"|type 1 Testa|date 2 1978-04-12|type 3 900111001|tap \"Next\"", "Submit", "=ALERT_INVALID_EMAIL|type 1 maria.new@=ALERT_INVALID_EMAIL")]
    [InlineData("tap \"Forgot password?\"", "Send Verification Email", "=ALERT_INVALID_EMAIL|type 1 maria.testa@=ALERT_INVALID_EMAIL")]
    public async Task EachFormChecksItsFieldsInOrderBeforeCallingTheServer(string reach, string button, string steps)
    {
        await this.Start();
        // The page header is the first line of the screen reached, and every step must leave the
        // app on that same page.
        var page = this.Run(reach.Split('|')).Split('\n')[0];
        // The mail count and one member's password are captured so the end can show that no step
        // mailed anything or changed a password.
        int mailed = this.Server.Outbox.Sent.Count;
        var password = this.Store.ByUserName("grace.lin@example.com").Password;
        // Each step is "command=key": the command, if present, fills one more field, then the
        // button is tapped and the key's alert must show. For example, "type 1
        // maria=ALERT_INVALID_EMAIL" puts a bad email in field 1 and expects the invalid-email
        // alert.
        foreach (var step in steps.Split('|').Select(s => s.Split('=')))
        {
            if (step[0] != "") this.Run(step[0]);
            var screen = this.Run($"tap \"{button}\"");
            Assert.StartsWith(page, screen);
            Assert.Contains(Text(step[1]), screen);
            // The alert is dismissed so that the next tap reaches the form.
            this.Run("answer \"OK\"");
        }
        Assert.Equal(mailed, this.Server.Outbox.Sent.Count);
        Assert.Equal(password, this.Store.ByUserName("grace.lin@example.com").Password);
    }

    /// <summary>
    /// Each failing case breaks one rule of a passing password: length (eight characters pass,
    /// seven fail), upper case, lower case, digit, or symbol, with a space in place of the symbol
    /// also failing; only VeryStrong counts as accepted.
    /// </summary>
    [Theory]
    [InlineData("Fresh#2027pw", true)]
    [InlineData("Fr#2027p", true)]
    [InlineData("Fr#2027", false)]
    [InlineData("fresh#2027pw", false)]
    [InlineData("FRESH#2027PW", false)]
    [InlineData("Fresh#pwpwpw", false)]
    [InlineData("Fresh2027pw", false)]
    [InlineData("Fresh 2027pw", false)]
    public void OnlyAVeryStrongPasswordIsAccepted(string password, bool accepted) =>
        Assert.Equal(accepted, Validator.isValidPassword(password) == PasswordStrength.VeryStrong);
}
