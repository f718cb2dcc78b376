/*
 * Drives the phone app through its payment-settings screens and checks both the text screens it
 * returns and the server store afterwards. Run feeds commands to the phone and returns the last
 * screen, which Alert and Num read with regular expressions, while Fill turns label/value pairs
 * into typing commands followed by Save. Methods reads back a user's active payment methods, while
 * Method finds one by nickname whatever its status, so a deleted method can still be inspected.
 * Tests that need extra data change the store after Start and before SignIn.
 */
using System.Text.RegularExpressions;
using CaldazaServer;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Payment methods: add (the fund's forms in the HybridWebView), view and edit, delete.</summary>
public class PaymentMethodTests : PhoneTest
{
    /// <summary>
    /// Default user: Methods falls back to it and Method always looks in its record.
    /// </summary>
    const string Maria = "maria.testa@example.com";
    /// <summary>
    /// Label=value pairs joined by '|' for Fill; each label must match a form field's label
    /// exactly, and no label or value may contain '|' or '=', because Fill splits on both. Tests
    /// append a nickname pair to it.
    /// </summary>
    const string Card = "Name on card=Maria Testa|Card number=4242 4242 4242 4242|Expiration month (MM)=12|Expiration year (YYYY)=2030|Security code (CVV)=123"
        + "|Billing street address=1 Main St|City=Springfield|State (2 letters)=IL|ZIP code=62701";

    /// <summary>
    /// Only methods whose Status is "Active" count, so a deleted method drops out here even though
    /// the store still holds it.
    /// </summary>
    List<PaymentMethod> Methods(string user = Maria) => this.Store.ByUserName(user).PaymentMethods.Where(p => p.Status == "Active").ToList();

    /// <summary>
    /// Single throws when no method, or more than one, has the nickname; statuses are not filtered,
    /// which lets the last test see a method marked Deleted.
    /// </summary>
    PaymentMethod Method(string nick) => this.Store.ByUserName(Maria).PaymentMethods.Single(p => p.NickName == nick);

    /// <summary>The number the screen gives the first element of a kind ("entry", "switch", "link (cardexpiredicon)").</summary>
    static string Num(string screen, string what) => Regex.Match(screen, @"\[(\d+)\] " + Regex.Escape(what)).Groups[1].Value;

    /// <summary>The open alert's message, or null.</summary>
    static string Alert(string screen) => Regex.Match(screen, @"^-- alert: .*--\n  (.*)\n", RegexOptions.Multiline) is { Success: true } m ? m.Groups[1].Value : null;

    /// <summary>
    /// Starts the app, signs in and opens Premiums, then Payment Settings, and returns that list
    /// screen; the PayPal test calls Start and SignIn itself so it can change the store between
    /// them.
    /// </summary>
    async Task<string> OpenSettings(string user = Maria)
    {
        await this.Start();
        this.SignIn(user);
        this.Run("tap \"Premiums\"");
        return this.Run("tap \"Payment Settings\"");
    }

    /// <summary>Fills the form's fields ("Label=value|…") and taps Save.</summary>
    string Fill(string fields) =>
        this.Run(fields.Split('|').Select(f => f.Split('=')).Select(f => $"type \"{f[0]}\" {f[1]}").Append("tap \"Save\"").ToArray());

    /// <summary>
    /// Adds a card marked as default, then checks the stored record: the number is kept masked to
    /// its last four digits, the expiry is stored as MM/YYYY, and the new card is the only active
    /// default.
    /// </summary>
    [Fact]
    public async Task AddACardInPaymentSettings()
    {
        await this.OpenSettings();
        this.Run("tap \"Add a New Payment Account\"");
        Assert.StartsWith("== AddPaymentMethod", this.Run("tap \"Credit/Debit Card\""));
        // The default switch is toggled before filling, so Save submits it together with the card
        // fields.
        this.Run("toggle \"Make this my default payment account\"");
        var screen = this.Fill(Card + "|Nickname for this account=Travel Card");
        Assert.StartsWith("== PaymentSettingPage", screen);
        Assert.Equal("Account successfully added", Alert(screen));
        this.Run("answer \"OK\"");
        // The list is read again with refresh only after the success alert is dismissed.
        Assert.Contains("row: Travel Card", this.Run("refresh"));
        var added = Method("Travel Card");
        Assert.Equal(("CreditCard", "XXXX-XXXX-XXXX-4242", "12/2030", "1 Main St"), (added.PaymentType, added.AccountNumber, added.ExpirationDate, added.BillingAddress["StreetAddress"]?.ToString()));
        Assert.Equal(new[] { "Travel Card" }, this.Methods().Where(p => p.IsDefault).Select(p => p.NickName));
    }

    /// <summary>
    /// Renames a bank account and makes it the default; the confirmation appears because another
    /// active method is already default, and the last check shows that one was cleared.
    /// </summary>
    [Fact]
    public async Task ViewAndEditAMethod()
    {
        await this.OpenSettings();
        var screen = this.Run("tap \"Harbor Checking\"");
        Assert.Contains("Account Number\n  XXXXX4321\n  Default Payment Option\n  No", screen);
        screen = this.Run("tap \"Edit\"");
        // Num takes the first entry and the first switch on the edit screen, so the nickname field
        // has to be the first entry there.
        this.Run($"type {Num(screen, "entry")} Home Checking");
        Assert.Equal("Another account is already set as default. Do you want to change it?", Alert(this.Run($"toggle {Num(screen, "switch")}")));
        this.Run("answer \"Yes\"");
        screen = this.Run("tap \"Update\"");
        Assert.Equal("Account updated successfully", Alert(screen));
        this.Run("answer \"OK\"");
        Assert.Contains("row: Home Checking", this.Run("refresh"));
        Assert.Contains("Home Checking\n  Name on Account\n  Maria Testa\n  Account Number\n  XXXXX4321\n  Default Payment Option\n  Yes", this.Run("tap \"Home Checking\""));
        Assert.Equal(new[] { "Home Checking" }, this.Methods().Where(p => p.IsDefault).Select(p => p.NickName));
    }

    /// <summary>
    /// Deletes two accounts: an unlinked card goes at once, but the account a scheduled payment
    /// uses leads to a page where a replacement must be chosen.
    /// </summary>
    [Fact]
    public async Task DeleteAMethodAndMoveItsScheduledPayment()
    {
        await this.OpenSettings();
        this.Run("tap \"Old MasterCard\"");
        Assert.Equal("Are you sure you want to delete this payment account?", Alert(this.Run("tap \"Delete Account\"")));
        Assert.Equal("Old MasterCard account is deleted successfully", Alert(this.Run("answer \"Yes\"")));
        this.Run("answer \"OK\"");
        Assert.DoesNotContain("Old MasterCard", this.Run("refresh"));

        // The scheduled transaction is captured before the UI changes and checked again at the
        // end, so that later check relies on the store updating this same object.
        var scheduled = this.Store.ByUserName(Maria).Transactions.Single(t => t.PaymentStatus == "Scheduled");
        Assert.Equal(Method("Harbor Checking").PaymentMethodId, scheduled.PaymentMethodID);
        // Two commands in one Run, opening the account and tapping Delete; only the alert on the
        // last screen is read.
        Assert.StartsWith("This payment account is associated", Alert(this.Run("tap \"Harbor Checking\"", "tap \"Delete Account\"")));
        Assert.StartsWith("== PaymentSettingDeletePage", this.Run("answer \"Yes\""));
        this.Run("tap \"Payment Method\"");
        Assert.Contains("link \"Payment Method Visa Everyday (rightarrow)\"", this.Run("tap \"Visa Everyday\""));
        var screen = this.Run("tap \"Ok\"");
        Assert.Equal("Harbor Checking account has been deleted successfully. Your recurring setting and the scheduled payment has been updated successfully.", Alert(screen));
        Assert.DoesNotContain("Harbor Checking", this.Run("answer \"OK\""));
        this.Run("tap \"< Back\"");
        // Payment Activity now lists the scheduled payment under the replacement method.
        Assert.Matches(@"row: One-Time Payment - Scheduled .*\(Visa Everyday\)", this.Run("tap \"Payment Activity\""));
        Assert.Equal(("Scheduled", Method("Visa Everyday").PaymentMethodId), (scheduled.PaymentStatus, scheduled.PaymentMethodID));
        // Of the three active methods the user starts with, only the replacement remains.
        Assert.Equal(new[] { "Visa Everyday" }, this.Methods().Select(p => p.NickName));
    }

    /// <summary>
    /// Each case leaves the form invalid (a card number the site refuses, a confirmation that
    /// differs from the account number, a missing email), so the page stays on AddPaymentMethod and
    /// the active count stays at three.
    /// </summary>
    [Theory]
    [InlineData("Credit/Debit Card", "Card number=4242 4242 4242 4241|Security code (CVV)=123|Expiration month (MM)=12|Expiration year (YYYY)=2030", "Provide a valid card number")]
    [InlineData("Bank Account", "Account holder first name=Maria|Account holder last name=Testa|Routing number (9 digits)=011000015|Account number=12345678|Confirm account number=12345679", "Account numbers are not matching")]
    [InlineData("PayPal", "Name on PayPal account=Maria Testa", "Email address is required")]
    public async Task AFormTheSiteRejectsShowsItsMessage(string kind, string fields, string message)
    {
        await this.OpenSettings();
        this.Run("tap \"Add a New Payment Account\"", $"tap \"{kind}\"");
        var screen = this.Fill(fields);
        Assert.StartsWith("== AddPaymentMethod", screen);
        Assert.Equal(message, Alert(screen));
        Assert.Equal(3, this.Methods().Count);
    }

    /// <summary>
    /// Adds a PayPal method straight to the store, then submits the same email with different
    /// capital letters; the site is expected to treat it as the same account.
    /// </summary>
    [Fact]
    public async Task APayPalAccountAlreadyLinkedIsNotAddedAgain()
    {
        await this.Start();
        this.Store.ByUserName(Maria).PaymentMethods.Add(new PaymentMethod
        {
            PaymentMethodId = 599, PaymentType = "Paypal", NickName = "Maria PayPal", Email = "maria.pay@example.com", AccountNumber = "maria.pay@example.com",
        });
        this.SignIn(Maria);
        this.Run("tap \"Premiums\"", "tap \"Payment Settings\"", "tap \"Add a New Payment Account\"", "tap \"PayPal\"");
        var screen = this.Fill("Name on PayPal account=Maria Testa|PayPal email address=Maria.Pay@example.com|Nickname for this account=Second PayPal");
        Assert.Equal("Account already added", Alert(screen));
        // Exactly one active PayPal method must remain.
        Assert.Single(this.Methods(), p => p.PaymentType == "Paypal");
    }

    /// <summary>
    /// Another user adds a card from inside the one-time payment flow; Save returns to PaymentPage
    /// with the new card already selected, not to Payment Settings.
    /// </summary>
    [Fact]
    public async Task AMethodAddedDuringAPaymentBecomesItsMethod()
    {
        const string sam = "sam.reyes@example.com";
        await this.Start();
        this.SignIn(sam);
        // The first answer dismisses an alert this user gets after sign-in, before Home is tapped.
        this.Run("answer \"Ok\"", "tap \"Home\"", "tap \"Premiums\"", "tap \"Make One-Time Payment\"", "tap \"Payment Method\"", "tap \"Add a New Payment Account\"", "tap \"Credit/Debit Card\"");
        var screen = this.Fill(Card + "|Nickname for this account=Sam Visa");
        Assert.StartsWith("== PaymentPage", screen);
        Assert.Equal("Account successfully added", Alert(screen));
        Assert.Contains("link \"Payment Method Sam Visa (rightarrow)\"", screen);
        Assert.Equal(new[] { "Reyes Savings", "Sam Visa" }, this.Methods(sam).Select(p => p.NickName));
    }

    /// <summary>
    /// Each nickname is refused on Update, whether for its hyphen, for running past 50 characters,
    /// or because another method already has it; the edit page stays open and the method stays
    /// Active.
    /// </summary>
    [Theory]
    [InlineData("Old-Card", "Enter Alphanumeric characters.")]
    [InlineData("A nickname that runs on for more than fifty characters", "Nickname should be less than 50 characters.")]
    [InlineData("Harbor Checking", "Nickname already present.")]
    public async Task ANicknameMustBeShortPlainAndUnique(string nick, string message)
    {
        await this.OpenSettings();
        this.Run("tap \"Old MasterCard\"");
        var screen = this.Run("tap \"Edit\"");
        this.Run($"type {Num(screen, "entry")} {nick}");
        screen = this.Run("tap \"Update\"");
        Assert.Equal(message, Alert(screen));
        Assert.StartsWith("== PaymentSettingEditPage", screen);
        Assert.Equal("Active", Method("Old MasterCard").Status);
    }

    /// <summary>
    /// The list marks cards with icons. The Visa Everyday pattern allows one line between the row
    /// and its expires-soon icon, the expired icon must come directly after the Old MasterCard row,
    /// and the two lines after the Harbor Checking row hold no card icon. Tapping an icon shows the
    /// app's own resource text.
    /// </summary>
    [Fact]
    public async Task ExpiredAndExpiringCardsAreFlaggedWithTheirReason()
    {
        var screen = await this.OpenSettings();
        Assert.Matches(@"row: Visa Everyday[^\n]*\n.*\n    \[\d+\] link \(cardexpiresoonicon\)", screen);
        Assert.Matches(@"row: Old MasterCard[^\n]*\n    \[\d+\] link \(cardexpiredicon\)", screen);
        Assert.DoesNotMatch(@"row: Harbor Checking[^\n]*\n.*\n.*card", screen);
        // Num looks up the icon's element number on the list screen captured before any tap.
        Assert.Equal(Text("ALERT_CREDIT_CARD_EXPIRED_REASON"), Alert(this.Run($"tap {Num(screen, "link (cardexpiredicon)")}")));
        this.Run("answer \"OK\"");
        Assert.Equal(Text("ALERT_CREDIT_CARD_EXPIRES_SOON_REASON"), Alert(this.Run($"tap {Num(screen, "link (cardexpiresoonicon)")}")));
    }

    /// <summary>
    /// With no replacement chosen, the app refuses Ok, and the remove-all path then cancels the
    /// scheduled payment. Autopay enrollment is still asserted as on, and the method stays in the
    /// store marked Deleted.
    /// </summary>
    [Fact]
    public async Task DeletingWithoutAnotherMethodCancelsItsScheduledPayment()
    {
        await this.OpenSettings();
        this.Run("tap \"Harbor Checking\"", "tap \"Delete Account\"", "answer \"Yes\"");
        Assert.Equal("Payment Method is required", Alert(this.Run("tap \"Ok\"")));
        this.Run("answer \"OK\"", "tap \"Continue to remove the card and the recurring payment settings\"");
        Assert.StartsWith("Deleting the payment account will cancel", Alert(this.Run("tap \"Ok\"")));
        Assert.Equal("Harbor Checking Payment Account deleted successfully", Alert(this.Run("answer \"Yes\"")));
        var maria = this.Store.ByUserName(Maria);
        Assert.DoesNotContain(maria.Transactions, t => t.PaymentStatus == "Scheduled");
        Assert.True(maria.Recurring.IsAutoPayEnrolled);
        Assert.Equal("Deleted", Method("Harbor Checking").Status);
    }
}
