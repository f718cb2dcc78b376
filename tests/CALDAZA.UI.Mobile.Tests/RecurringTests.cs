/*
 * These tests drive a simulated phone through the recurring (auto) payment screens by sending text
 * commands such as tap, pick, type, toggle and answer, and then check the returned screen text.
 * Each test first arranges the store's member, statement and transaction records, and only then
 * calls OpenRecurring, which starts the app. The helpers below locate on-screen elements and fill
 * in the interval, the effective period and the acknowledgement. After the steps, the tests check
 * both the rendered pages and the member's Recurring record, which reflects what the app saved.
 */
using System.Text.RegularExpressions;
using CaldazaServer;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Recurring (auto) payments: Premiums → "Recurring" → set up, or review, change and cancel the enrollment.</summary>
public class RecurringTests : PhoneTest
{
    /// <summary>
    /// Seeded user names. The tests show Maria already enrolled, since her Recurring page opens on
    /// AutoPaymentDetail, while Sam starts unenrolled.
    /// </summary>
    const string Maria = "maria.testa@example.com", Sam = "sam.reyes@example.com";
    /// <summary>
    /// Substrings of the two warnings: WillNotPay appears when a new payment day misses the current
    /// statement's due date, and WillNotAffect appears when an edit moves the day past the
    /// scheduled payment.
    /// </summary>
    const string WillNotPay = "will not pay my premium prior to its due date", WillNotAffect = "will not affect the currently scheduled payment";

    /// <summary>
    /// The tests alter the returned member before starting the app and read it afterwards,
    /// expecting the app's saves to show up on it.
    /// </summary>
    Member Member(string user) => this.Store.ByUserName(user);

    /// <summary>The member's current statement falls due in so many days (the day rules then don't depend on the day of the month).</summary>
    void DueIn(string user, int days = 20) => this.Store.Current(this.Member(user)).PaymentDueDate = DateTime.Today.AddDays(days);

    /// <summary>
    /// Single throws unless Maria has exactly one transaction tied to premium payment 8006, which
    /// is the one-time payment the tests schedule or mark paid.
    /// </summary>
    Transaction ScheduledOneTime => this.Member(Maria).Transactions.Single(t => t.PremiumPaymentID == 8006);

    /// <summary>Signs in and opens Premiums → Recurring.</summary>
    async Task<string> OpenRecurring(string user)
    {
        // Sam's bad-address flag is cleared for every user so that his sign-in isn't interrupted
        // by the incorrect-address prompt, which SettingsTests has to answer.
        this.Member(Sam).Address["IsBadAddress"] = false;
        // Start comes after the callers' store edits, so the app sees the arranged due dates and
        // flags.
        await this.Start();
        this.SignIn(user);
        // Run accepts several commands and returns the screen after the last one.
        return this.Run("tap \"Premiums\"", "tap \"Recurring\"");
    }

    /// <summary>Runs a command on the first element of a kind ("picker", "entry", "switch"), by its number on the screen.</summary>
    string On(string verb, string kind, string value = "")
    {
        // Takes the number in the first "[n] kind" line. For example, a line "[7] picker" with
        // verb "pick" and value "5" gives "pick 7 5". If no such line exists, n is empty.
        var n = Regex.Match(this.Phone.Screen(), $@"\[(\d+)\] {kind}").Groups[1].Value;
        // TrimEnd drops the trailing space when no value is given, so a toggle becomes "toggle 3".
        return this.Run($"{verb} {n} {value}".TrimEnd());
    }

    /// <summary>
    /// Returns the setup page shown after Done, so the caller can see any warning the new day
    /// causes.
    /// </summary>
    string Interval(int days)
    {
        this.Run("tap \"Payment Interval\"");
        this.On("pick", "picker", days.ToString());
        return this.Run("tap \"Done\"");
    }

    /// <summary>
    /// A null payments value types nothing and returns the current screen. Done is left untapped so
    /// that tests can inspect whether it is enabled.
    /// </summary>
    string PeriodPage(string choice, string payments)
    {
        this.Run("tap \"Effective Period\"", $"pick \"Select Effective Period\" {choice}");
        return payments == null ? this.Phone.Screen() : this.On("type", "entry", payments);
    }

    string Period(string choice, string payments = null)
    {
        this.PeriodPage(choice, payments);
        return this.Run("tap \"Done\"");
    }

    string Acknowledge() => this.On("toggle", "switch");

    /// <summary>
    /// A disabled button is rendered with a trailing " (disabled)", so a button counts as enabled
    /// only when its label ends a line or ends the screen.
    /// </summary>
    static bool Enabled(string screen, string button) => screen.Contains($"button \"{button}\"\n") || screen.EndsWith($"button \"{button}\"");

    [Fact]
    public async Task SettingUpARecurringPaymentEnrollsTheMember()
    {
        this.DueIn(Sam);
        var screen = await this.OpenRecurring(Sam);
        Assert.StartsWith("== AutoPaymentPage", screen);
        Assert.Contains("Setup Recurring", screen);
        Assert.Contains("button \"Schedule\" (disabled)", screen);
        this.Interval(5);
        this.Run("tap \"Payment Method\"", "tap \"Reyes Savings\"");
        this.Period("Total Number of Payments", "12");
        // Picking Annual Payment opens a disclaimer page first, and "Choose annual payment"
        // returns to the setup page.
        Assert.StartsWith("== AnnualPaymentDisclaimer", this.Run("tap \"Payment Amount Type\"", "tap \"Annual Payment\""));
        screen = this.Run("tap \"Choose annual payment\"");
        // The statement is due in 20 days and the payment goes 5 days before, so it falls 15 days
        // from today and no acknowledgement is needed.
        Assert.DoesNotContain("I acknowledge", screen);
        screen = this.Run("tap \"Schedule\"");
        Assert.StartsWith("== AutoPaymentReviewPage", screen);
        foreach (var shown in new[] { "5 Days Before Due Date", "Reyes Savings", "12 number of payments", "Annual Payment" }) Assert.Contains(shown, screen);
        screen = this.Run("tap \"Confirm\"");
        Assert.Contains("Recurring Scheduled!", screen);
        var r = this.Member(Sam).Recurring;
        Assert.True(r.IsAutoPayEnrolled);
        // The method id is the one behind "Reyes Savings". The end date is what an open-ended
        // count of payments is saved with.
        Assert.Equal((551, "annual_due", "before_due", 5, 12, new DateTime(3000, 1, 1)), (r.PaymentMethodID, r.AmountType, r.PayInterval, r.DayofPayInterval, r.MaxNumPayments, r.EndDate));
        Assert.Contains("AutoPayReceipt.pdf", this.Run("tap \"Receipt\""));
        // Now that Sam is enrolled, Recurring opens the detail page instead of the setup page.
        screen = this.Run("tap \"Go Back\"", "tap \"Recurring\"");
        Assert.StartsWith("== AutoPaymentDetail", screen);
        Assert.Contains("12 number of payments", screen);
    }

    [Fact]
    public async Task TheEnrollmentIsReviewedChangedAndCancelled()
    {
        var r = this.Member(Maria).Recurring;
        r.PaymentMethodID = 502; // not the default method: the edit must keep it
        var screen = await this.OpenRecurring(Maria);
        Assert.StartsWith("== AutoPaymentDetail", screen);
        foreach (var shown in new[] { "5 Days Before Due Date", "Harbor Checking", "Until Cancelled", "Total Amount Due" }) Assert.Contains(shown, screen);
        screen = this.Run("tap \"Edit\"");
        Assert.Contains("link \"Payment Method Harbor Checking (rightarrow)\"", screen);
        Assert.Contains("link \"Payment Interval 5 Days Before Due Date (rightarrow)\"", screen);
        // Changing an existing enrollment warns that it will affect the scheduled payment, and
        // Schedule stays disabled until the switch is acknowledged.
        screen = this.Run("tap \"Payment Amount Type\"", "tap \"Minimum Amount Due\"");
        Assert.Contains("will affect the currently scheduled payment", screen);
        Assert.False(Enabled(screen, "Schedule"));
        this.Acknowledge();
        this.Run("tap \"Schedule\"");
        Assert.Contains("Recurring Scheduled!", this.Run("tap \"Confirm\""));
        // The enrollment id and the non-default method 502 survive the edit. Only the amount type
        // changes.
        Assert.Equal(("RE70010", 502, "minimum_due", 5, true), (r.EnrolledID, r.PaymentMethodID, r.AmountType, r.DayofPayInterval, r.IsAutoPayEnrolled));

        // The cancel alert appears over the detail page, which already shows the edited amount
        // type.
        screen = this.Run("tap \"Go Back\"", "tap \"Recurring\"", "tap \"Cancel Recurring\"");
        Assert.Contains("Minimum Amount Due", screen);
        Assert.Contains("-- alert: Cancel Recurring --", screen);
        screen = this.Run("answer \"Yes\"");
        Assert.StartsWith("== AutoPaymentCancel", screen);
        Assert.Contains("Recurring Cancelled!", screen);
        Assert.Contains("5 Days Before Due Date", screen);
        Assert.False(r.IsAutoPayEnrolled);
        screen = this.Run("tap \"Go Back\"", "tap \"Recurring\"");
        Assert.StartsWith("== AutoPaymentPage", screen);
        Assert.Contains("Setup Recurring", screen);
    }

    // A new setting must pay the current premium before it is due (payment day = due date - days, not before today):
    // due in 20 days, 20 days before is today and fine, 21 days before has passed (the server's check); a statement
    // already past due is missed even on its due date (the app's own check for 0 days).
    [Theory]
    [InlineData(20, 20, false)]
    [InlineData(20, 21, true)]
    [InlineData(-1, 0, true)]
    public async Task ADayThatMissesTheCurrentDueNeedsTheAcknowledgement(int dueIn, int days, bool missed)
    {
        this.DueIn(Sam, dueIn);
        await this.OpenRecurring(Sam);
        this.Interval(days);
        this.Period("Until Cancelled");
        var screen = this.Run("tap \"Payment Amount Type\"", "tap \"Minimum Amount Due\"");
        Assert.Equal(missed, screen.Contains("I acknowledge"));
        // In the past-due case with 0 days, the acknowledgement is still asked for, but without
        // the "will not pay" sentence.
        Assert.Equal(missed && days > 0, screen.Contains(WillNotPay));
        Assert.Equal(!missed, Enabled(screen, "Schedule"));
        if (missed) Assert.True(Enabled(this.Acknowledge(), "Schedule"));
        Assert.StartsWith("== AutoPaymentReviewPage", this.Run("tap \"Schedule\""));
    }

    // A recurring day before the member's scheduled one-time payment replaces it once the member agrees; a later day leaves it.
    [Theory]
    [InlineData(18, "OK")]
    [InlineData(18, "Cancel")]
    [InlineData(10, null)]
    public async Task ADayBeforeAScheduledOneTimePaymentOverridesIt(int days, string answer)
    {
        // Unenrolling Maria makes Recurring open the setup page.
        this.Member(Maria).Recurring.IsAutoPayEnrolled = false;
        this.DueIn(Maria);
        // The due date is 20 days away and the one-time payment is 5 days away. With 18 days, the
        // recurring payment falls 2 days from today, before the one-time payment, so the prompt
        // appears. With 10 days it falls 10 days from today, after it, so there is no prompt.
        this.ScheduledOneTime.ScheduledDate = DateTime.Today.AddDays(5);
        await this.OpenRecurring(Maria);
        this.Interval(days);
        this.Period("Until Cancelled");
        var screen = this.Run("tap \"Payment Amount Type\"", "tap \"Total Amount Due\"");
        Assert.DoesNotContain("I acknowledge", screen);
        screen = this.Run("tap \"Schedule\"");
        Assert.Equal(answer != null, screen.Contains("prior to an already scheduled one-time payment"));
        if (answer != null) screen = this.Run($"answer \"{answer}\"");
        // Cancelling the prompt returns to the setup page without enrolling.
        if (answer == "Cancel")
        {
            Assert.StartsWith("== AutoPaymentPage", screen);
            return;
        }
        this.Run("tap \"Confirm\"");
        Assert.Equal(answer == "OK", this.Member(Maria).Recurring.IsRecurringOverride);
        // Agreeing cancels the one-time payment and marks the enrollment as an override. Otherwise
        // the payment stays scheduled.
        Assert.Equal(answer == "OK" ? "Cancelled" : "Scheduled", this.ScheduledOneTime.PaymentStatus);
    }

    // Editing to a day that has passed for the current statement leaves the payment already scheduled for it.
    [Fact]
    public async Task EditingToAPassedDayKeepsTheScheduledPayment()
    {
        this.DueIn(Maria);
        this.ScheduledOneTime.ScheduledDate = DateTime.Today.AddDays(5);
        await this.OpenRecurring(Maria);
        this.Run("tap \"Edit\"");
        // 25 days before a statement due in 20 days is 5 days ago, which has passed.
        var screen = this.Interval(25);
        Assert.Contains(WillNotAffect, screen);
        Assert.Contains("Cancel Recurring", this.Run("tap \"Cancel\"", "answer \"Yes\"")); // leaving the edit drops the change
        Assert.Equal(5, this.Member(Maria).Recurring.DayofPayInterval);
        this.Run("tap \"Edit\"");
        this.Interval(25);
        this.Acknowledge();
        this.Run("tap \"Schedule\"", "tap \"Confirm\"");
        Assert.Equal(25, this.Member(Maria).Recurring.DayofPayInterval);
        // The saved day changes, but the already scheduled one-time payment is kept.
        Assert.Equal("Scheduled", this.ScheduledOneTime.PaymentStatus);
    }

    // The effective period: until cancelled, or a number of payments above 0 (at most three digits).
    [Theory]
    [InlineData("Until Cancelled", null, "Until Cancelled")]
    [InlineData("Total Number of Payments", "0", null)]
    [InlineData("Total Number of Payments", "1234", "123 number of payments")]
    [InlineData("Total Number of Payments", "1.5", null)]
    public async Task TheEffectivePeriodNeedsAPositiveNumberOfPayments(string choice, string payments, string shown)
    {
        await this.OpenRecurring(Sam);
        var screen = this.PeriodPage(choice, payments);
        Assert.Contains("button \"Done\"", screen);
        // Done is enabled only for "Until Cancelled" or a valid count. "1234" is cut to 123
        // because the entry holds at most three digits, while "0" and "1.5" leave Done disabled.
        Assert.Equal(shown != null, Enabled(screen, "Done"));
        if (shown != null) Assert.Contains($"link \"Effective Period {shown} (rightarrow)\"", this.Run("tap \"Done\""));
    }

    // Cancelling asks more strongly when payments are tied to the setting; "No" keeps the enrollment.
    [Theory]
    [InlineData(true, "Yes")]
    [InlineData(false, "No")]
    public async Task CancellingWarnsAboutTiedPayments(bool tied, string answer)
    {
        // Marking the one-time payment paid means no payment is tied to the enrollment, so the
        // stronger warning is dropped.
        if (!tied) { this.ScheduledOneTime.PaymentStatus = "Paid"; this.ScheduledOneTime.PaymentDate = DateTime.Today; }
        await this.OpenRecurring(Maria);
        var screen = this.Run("tap \"Cancel Recurring\"");
        Assert.Equal(tied, screen.Contains("payments associated with it will be canceled"));
        Assert.Contains("Are you sure you want to cancel this recurring enrollment?", screen);
        screen = this.Run($"answer \"{answer}\"");
        // "Yes" unenrolls and shows the cancellation page, while "No" stays on the detail page
        // with the enrollment kept.
        Assert.Equal(answer == "No", this.Member(Maria).Recurring.IsAutoPayEnrolled);
        Assert.StartsWith(answer == "No" ? "== AutoPaymentDetail" : "== AutoPaymentCancel", screen);
    }
}
