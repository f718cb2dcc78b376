/*
 * Walks the premium screens: a one-time payment, filtering and printing payment activity, changing
 * and cancelling Maria's scheduled payment 8006, and viewing statements. Tests change statements,
 * transactions, payment methods and recurring settings in the store before Open starts the app,
 * then compare the screens with the transactions the back end holds. Dates are typed into date
 * fields in ISO form with Iso and checked on screen in US form with Us. Several commands address
 * elements by fixed numbers, such as "date 5" for the payment date picker, "date 7" and "date 8"
 * for the search range, and "tap 9" or "tap 10" for the search buttons.
 */
using System.Globalization;
using CaldazaServer;
using Xunit;

namespace CALDAZA.UI.Mobile.Tests;

/// <summary>Premiums: one-time payment, payment activity, a scheduled payment changed or cancelled, statements.</summary>
public class PremiumsTests : PhoneTest
{
    const string Maria = "maria.testa@example.com", Sam = "sam.reyes@example.com", Leo = "leo.testa@example.com";
    /// <summary>
    /// What the one-time payment page shows when the statement has nothing left to pay.
    /// </summary>
    const string NoDue = "There is no pending due for this account.";
    /// <summary>
    /// Month is the first day of the current month. Statement due dates in these tests are whole
    /// months counted from it.
    /// </summary>
    static readonly DateTime Today = DateTime.Today, Month = new(Today.Year, Today.Month, 1);

    static string Us(DateTime d) => d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    /// <summary>
    /// Counts the rows on screen. Splitting on the row marker gives one more piece than there are
    /// rows, for example four pieces for three rows.
    /// </summary>
    static int Rows(string screen) => screen.Split("] row: ").Length - 1;

    Member Me(string user) => this.Store.ByUserName(user);
    /// <summary>
    /// Maria's scheduled one-time payment, transaction 8006. Several tests edit, cancel or pay it.
    /// </summary>
    Transaction Scheduled => this.Me(Maria).Transactions.Single(t => t.PremiumPaymentID == 8006);
    string Download(string name) => File.ReadAllText(Path.Combine(this.Phone.DownloadsDir, name));

    /// <summary>Signs in, opens Premiums and the given entry.</summary>
    async Task<string> Open(string user, string entry)
    {
        // Clears Sam's bad-address flag so that the address prompt does not get in the way of the
        // premium flow.
        if (user == Sam) this.Me(Sam).Address["IsBadAddress"] = false;
        await this.Start();
        this.SignIn(user);
        // The sign-in screen is not returned. Only the screen after Premiums and the entry is.
        return this.Run("tap \"Premiums\"", $"tap \"{entry}\"");
    }

    /// <summary>Maria's scheduled one-time payment cancelled, so her current statement is open; her recurring setting paying on its due date, or off.</summary>
    void OpenMariasStatement(bool recurring)
    {
        // With the scheduled payment cancelled, Maria's current statement can be paid again from
        // Make One-Time Payment.
        this.Scheduled.PaymentStatus = "Cancelled";
        this.Me(Maria).Recurring.DayofPayInterval = 0;
        this.Me(Maria).Recurring.IsAutoPayEnrolled = recurring;
    }

    [Fact]
    public async Task AOneTimePaymentMadeTodayShowsItsTransactionAndReceipt()
    {
        var screen = await this.Open(Sam, "Make One-Time Payment");
        // The payment date starts as today, and Make Payment stays disabled until a method and an
        // amount are chosen.
        Assert.Contains($"link \"Payment Date {Us(Today)} (rightarrow)\"", screen);
        Assert.Contains("button \"Make Payment\" (disabled)", screen);
        Assert.StartsWith("== PaymentMethodPage", this.Run("tap \"Payment Method\""));
        this.Run("tap \"Reyes Savings\"", "tap \"Payment Amount\"");
        // Choosing Annual Payment shows a disclaimer first, and the amount is set only after
        // "Choose annual payment".
        Assert.Contains("Disclaimer", this.Run("tap \"Annual Payment\""));
        screen = this.Run("tap \"Choose annual payment\"");
        Assert.Contains("link \"Payment Amount $1,500.00 (rightarrow)\"", screen);
        screen = this.Run("tap \"Make Payment\"");
        Assert.StartsWith("== PaymentReviewPage", screen);
        Assert.Contains("Reyes Savings\n  Payment Amount\n  $1,500.00", screen);
        screen = this.Run("tap \"Confirm\"");
        var paid = this.Me(Sam).Transactions.Single(t => t.StatementNumber == "700105-0012");
        // A payment dated today is stored as Pending for the full annual amount on today's date.
        Assert.Equal(("Pending", 1500m, Today), (paid.PaymentStatus, paid.AmountPaid, paid.PaymentDate));
        Assert.StartsWith("== PaymentConfirmationPage", screen);
        Assert.Contains($"Transaction ID\n  {paid.TransactionID}", screen);
        this.Run("tap \"Receipt\"");
        // The receipt file is named after the statement number.
        Assert.Contains("Transaction ID: " + paid.TransactionID, this.Download("OneTimeReceipt_700105-0012.pdf"));
        screen = this.Run("tap \"Go Back\"");
        Assert.StartsWith("== PremiumPage", screen);
        // The unread count is saved before a new message is added to the store behind the app.
        int unread = int.Parse(Badge(screen));
        this.Me(Sam).Mail.Add(new Mail { MailId = 99, MailSubject = "New mail", From = "CALDAZA", MailDate = DateTime.Now });
        // The annual payment covered the statement, so nothing is left due.
        Assert.Contains(NoDue, this.Run("tap \"Make One-Time Payment\""));
        // the Premiums page shown again follows the new mail and turns its announcements again
        screen = this.Run("tap \"< Back\"");
        // Returning to the Premiums page shows the new message in the badge.
        Assert.Equal((unread + 1).ToString(), Badge(screen));
        Assert.Contains("1 of 2", screen);
        // After the wait command, the announcement carousel has moved from the first to the second
        // of its two announcements.
        Assert.Contains("2 of 2", this.Run("wait 11"));
    }

    [Fact]
    public async Task PaymentActivityIsFilteredAndDownloaded()
    {
        var screen = await this.Open(Maria, "Payment Activity");
        // Maria has six transactions before any filter is applied.
        Assert.Equal(6, Rows(screen));
        this.Run("tap \"SEARCH\"", "pick \"Select payment status\" Paid");
        // Element 9 is the search button for status and type searches. Filtering by Paid leaves
        // three rows.
        screen = this.Run("tap 9");
        Assert.Equal(3, Rows(screen));
        Assert.Equal(3, screen.Split("Payment - Paid |").Length - 1);
        this.Run("tap \"Print\"");
        var pdf = this.Download("Transaction.pdf");
        // The printed PDF holds the same three Paid rows and no failed payment.
        Assert.Equal(3, pdf.Split("  Paid  ").Length - 1);
        Assert.DoesNotContain("Failed", pdf);
        // Switches to a payment-date search from 40 days back to 10 days ahead, using date fields
        // 7 and 8.
        this.Run("pick \"Search By\" Payment Date", $"date 7 {Iso(Today.AddDays(-40))}", $"date 8 {Iso(Today.AddDays(10))}");
        // Element 10 is the search button for date searches.
        screen = this.Run("tap 10", "tap \"Print\"");
        pdf = this.Download("Transaction.pdf");
        // Each PDF line begins with a statement number of the form 700101-, so their count must
        // match the rows on screen.
        Assert.Equal(Rows(screen), pdf.Split("  700101-").Length - 1);
        // The scheduled payment, dated five days ahead and so inside the range, is neither listed
        // nor printed.
        Assert.DoesNotContain("Scheduled", screen + pdf);
        this.Run($"date 7 {Iso(Today.AddYears(-5))}", $"date 8 {Iso(Today.AddYears(-4))}");
        screen = this.Run("tap 10");
        // A range five to four years back matches nothing. The empty-list text appears and Print
        // is disabled.
        Assert.Equal(0, Rows(screen));
        Assert.Contains("No transaction available", screen);
        Assert.Contains("button \"Print\" (disabled)", screen);
    }

    [Fact]
    public async Task AScheduledPaymentIsChangedThenCancelled()
    {
        this.Me(Maria).Recurring.IsAutoPayEnrolled = false;
        await this.Open(Maria, "Payment Activity");
        var screen = this.Run("tap \"One-Time Payment - Scheduled\"");
        Assert.StartsWith("== TransactionDetailPage", screen);
        // The scheduled payment is dated five days ahead and uses the Harbor Checking account.
        Assert.Contains($"Bank Account (Harbor Checking)\n  {Us(Today.AddDays(5))}", screen);
        this.Run("tap \"Print\"");
        // Print saves the statement as a PDF named after its number, 700101-0004.
        Assert.Contains("700101-0004  One-Time  Scheduled", this.Download("Statement_700101-0004.pdf"));
        screen = this.Run("tap \"Edit\"");
        Assert.Contains("link \"Payment Method Harbor Checking (rightarrow)\"", screen);
        // Moves the date to two days ahead and switches the method to Visa Everyday.
        this.Run("tap \"Payment Date\"", $"date 5 {Iso(Today.AddDays(2))}", "tap \"Done\"", "tap \"Payment Method\"", "tap \"Visa Everyday\"");
        Assert.StartsWith("== PaymentReviewPage", this.Run("tap \"Make Payment\""));
        Assert.Contains($"Scheduled Payment Date\n  {Us(Today.AddDays(2))}", this.Run("tap \"Confirm\""));
        // The same transaction stays Scheduled with the new date and method id 501.
        Assert.Equal(("Scheduled", Today.AddDays(2), 501), (this.Scheduled.PaymentStatus, this.Scheduled.ScheduledDate, this.Scheduled.PaymentMethodID));
        this.Run("tap \"Go Back\"", "tap \"Payment Activity\"", "tap \"One-Time Payment - Scheduled\"", "tap \"Cancel Payment\"");
        // Cancelling needs a Yes, after which the list shows the payment as cancelled and with no
        // scheduled entry left.
        screen = this.Run("answer \"Yes\"");
        Assert.StartsWith("== TransactionPage", screen);
        Assert.Contains("Payment Cancelled!", screen);
        // The cancelled row keeps the amount and shows the changed method.
        Assert.Contains("row: One-Time Payment - Cancelled | $185.00 | Credit/Debit Card (Visa Everyday)", screen);
        Assert.DoesNotContain("Scheduled", screen);
        Assert.Equal("Cancelled", this.Scheduled.PaymentStatus);
    }

    [Fact]
    public async Task StatementsShowTheirDetailsAndDownload()
    {
        var screen = await this.Open(Maria, "Statement Summary");
        // The prior-statement picker lists statements newest first, each as its month and status.
        Assert.Contains($"(items: {Us(Month)} - Scheduled, {Us(Month.AddMonths(-1))} - Paid,", screen);
        Assert.Contains($"Payment Status\n  Scheduled\n  Payment Due Date\n  {Us(Month.AddMonths(1))}", screen);
        // Each statement's due date is one month after the month on its label.
        screen = this.Run($"pick \"View Prior Statements\" {Us(Month.AddMonths(-2))} - Paid");
        Assert.Contains($"Payment Status\n  Paid\n  Payment Due Date\n  {Us(Month.AddMonths(-1))}", screen);
        this.Run("tap \"Print\"");
        // The PDF file name follows the statement number of the one picked.
        var pdf = this.Download("Statement_700101-0002.pdf");
        Assert.Contains("Premium Statement 700101-0002", pdf);
        Assert.Contains("Status: Paid", pdf);
    }

    [Theory]
    [InlineData(Leo, "Make One-Time Payment", NoDue)]
    [InlineData(Sam, "Make One-Time Payment", NoDue)]
    [InlineData(Maria, "Make One-Time Payment", "Your payment was already scheduled, please visit Payment Activity page to view more information.")]
    [InlineData(Leo, "Statement Summary", "No statement available.")]
    [InlineData(Leo, "Payment Activity", "No transaction available")]
    public async Task PagesSayWhenThereIsNothingToPayOrShow(string user, string entry, string message)
    {
        if (user == Sam)
        {
            var sam = this.Me(Sam);
            // Sam's second statement gets a Paid payment of 125, the full amount due, so nothing
            // is left to pay.
            this.Store.NewTransaction(sam, sam.Statements[1], sam.PaymentMethods[0], 125m, "One-Time").PaymentStatus = "Paid";
        }
        var screen = await this.Open(user, entry);
        Assert.Contains(message, screen);
        // None of these pages offers Make Payment.
        Assert.DoesNotContain("button \"Make Payment\"", screen);
    }

    [Theory]
    [InlineData(0, 1500, "Annual Payment $1,500.00 (rightarrow)|Total Amount Due $125.00|Minimum Amount Due $125.00")]
    [InlineData(100, 1500, "Annual Payment $1,400.00 (rightarrow)|Total Amount Due $25.00|Minimum Amount Due $25.00")]
    [InlineData(0, 0, "Total Amount Due $125.00|Minimum Amount Due $125.00")]
    public async Task TheAmountsOfferedAreWhatIsStillDue(int paid, int annual, string offered)
    {
        var sam = this.Me(Sam);
        sam.Statements[1].AnnualPayment = annual;
        // A pending payment lowers what is offered. For example, with 100 paid and an annual
        // amount of 1500, the offers are 1,400 and 25. With no annual amount the Annual Payment
        // link is left out.
        if (paid > 0) this.Store.NewTransaction(sam, sam.Statements[1], sam.PaymentMethods[0], paid, "One-Time").PaymentStatus = "Pending";
        await this.Open(Sam, "Make One-Time Payment");
        var links = this.Run("tap \"Payment Amount\"").Split('\n').Where(l => l.Contains("Due $") || l.Contains("Annual Payment"));
        // Strips the "[n] " element number from each line. IndexOf(']') + 2 skips the bracket and
        // the space after it.
        Assert.Equal(offered.Split('|').Select(o => $"link \"{o}\""), links.Select(l => l[(l.IndexOf(']') + 2)..]));
    }

    [Theory]
    [InlineData(true, "")]
    [InlineData(false, " (disabled)")]
    public async Task MakePaymentNeedsAMethodAndAnAmount(bool hasMethod, string afterAmount)
    {
        // With no payment method on file, Make Payment stays disabled even after an amount is
        // chosen.
        if (!hasMethod) this.Me(Sam).PaymentMethods.Clear();
        var screen = await this.Open(Sam, "Make One-Time Payment");
        Assert.Contains("button \"Make Payment\" (disabled)", screen);
        screen = this.Run("tap \"Payment Amount\"", "tap \"Total Amount Due\"");
        Assert.Contains("link \"Payment Amount $125.00 (rightarrow)\"", screen);
        Assert.Contains($"button \"Make Payment\"{afterAmount}\n", screen);
    }

    [Fact]
    public async Task ThePaymentDateRunsFromTodayToTheEndOfTheMonthAfterTheDueDate()
    {
        var due = this.Me(Sam).Statements[1].PaymentDueDate;
        // The latest date allowed is the last day of the month after the due month. For example, a
        // due date of 15 March allows payment up to 30 April.
        var latest = new DateTime(due.Year, due.Month, 1).AddMonths(2).AddDays(-1);
        await this.Open(Sam, "Make One-Time Payment");
        this.Run("tap \"Payment Date\"");
        // A date three days in the past is clamped to today.
        Assert.Contains($"date: {Us(Today)}", this.Run($"date 5 {Iso(Today.AddDays(-3))}"));
        // A date 20 days beyond the limit is clamped to the limit.
        Assert.Contains($"date: {Us(latest)}", this.Run($"date 5 {Iso(latest.AddDays(20))}"));
        Assert.Contains($"link \"Payment Date {Us(latest)} (rightarrow)\"", this.Run("tap \"Done\""));
        this.Run("tap \"Payment Amount\"", "tap \"Minimum Amount Due\"", "tap \"Make Payment\"");
        var screen = this.Run("tap \"Confirm\"");
        Assert.Contains("Payment Scheduled!", screen);
        Assert.DoesNotContain("Transaction ID", screen);
        var t = this.Me(Sam).Transactions.Single(x => x.StatementNumber == "700105-0012");
        // A future-dated payment is stored as Scheduled on that date with no transaction id. A
        // null id is compared as an empty string.
        Assert.Equal(("Scheduled", latest, ""), (t.PaymentStatus, t.ScheduledDate, t.TransactionID ?? ""));
    }

    [Theory]
    [InlineData(-1, "The selected payment date is prior to your recurring settings payment date.", "== PaymentReviewPage")]
    [InlineData(1, "As your recurring payment date is prior to selected payment date, recurring payment will be made.", "== PaymentPage")]
    public async Task ADateAroundTheRecurringPaymentDateIsConfirmedFirst(int daysFromDue, string warning, string after)
    {
        this.OpenMariasStatement(recurring: true);
        await this.Open(Maria, "Make One-Time Payment");
        // The current statement is due on the first of next month. Picking one day before or after
        // it brings up the matching recurring-payment warning.
        this.Run("tap \"Payment Date\"", $"date 5 {Iso(Month.AddMonths(1).AddDays(daysFromDue))}");
        Assert.Contains(warning, this.Run("tap \"Done\""));
        this.Run("answer \"OK\"", "tap \"Payment Amount\"", "tap \"Total Amount Due\"");
        // The warning is shown again when Make Payment is tapped.
        Assert.Contains(warning, this.Run("tap \"Make Payment\""));
        // After OK, a date before the recurring date goes on to review, while a date after it
        // returns to the payment page.
        Assert.StartsWith(after, this.Run("answer \"OK\""));
    }

    [Fact]
    public async Task ChangingAScheduledPaymentToTodayAsksAndPaysAtOnce()
    {
        this.Me(Maria).Recurring.IsAutoPayEnrolled = false;
        await this.Open(Maria, "Payment Activity");
        this.Run("tap \"One-Time Payment - Scheduled\"", "tap \"Edit\"", "tap \"Payment Date\"", $"date 5 {Iso(Today)}", "tap \"Done\"");
        // Moving a scheduled payment to today asks before paying at once.
        Assert.Contains("You've chosen today's date as payment date", this.Run("tap \"Make Payment\""));
        this.Run("answer \"Yes\"");
        var screen = this.Run("tap \"Confirm\"");
        // Confirming turns the scheduled payment into a Pending payment dated today, with a
        // transaction id.
        Assert.Equal(("Pending", Today), (this.Scheduled.PaymentStatus, this.Scheduled.PaymentDate));
        Assert.Contains($"Transaction ID\n  {this.Scheduled.TransactionID}", screen);
    }

    [Theory]
    [InlineData("Edit", "== PaymentPage")]
    [InlineData("Cancel Payment", "== PremiumPage")]
    public async Task ARefusedPaymentOffersToEditOrCancel(string answer, string after)
    {
        this.OpenMariasStatement(recurring: false);
        await this.Open(Maria, "Make One-Time Payment");
        // Paying with the Old MasterCard is refused when the payment is confirmed.
        this.Run("tap \"Payment Method\"", "tap \"Old MasterCard\"", "tap \"Payment Amount\"", "tap \"Total Amount Due\"", "tap \"Make Payment\"");
        var screen = this.Run("tap \"Confirm\"");
        Assert.Contains("Unable to Confirm Payment", screen);
        Assert.Contains("Check payment settings or call CALDAZA.", screen);
        Assert.StartsWith(after, this.Run($"answer \"{answer}\""));
        // Whether the member chooses Edit or Cancel Payment, no payment is left active on
        // statement 700101-0004.
        Assert.DoesNotContain(this.Me(Maria).Transactions, t => t.StatementNumber == "700101-0004" && t.PaymentStatus != "Cancelled");
    }

    [Theory]
    [InlineData("Payment Status", "Select payment status")]
    [InlineData("Payment Type", "Select payment type")]
    [InlineData("Payment Date", "ALERT_CHANGE_DATE")]
    public async Task ASearchNeedsAValueOrAnOrderedDateRange(string searchBy, string message)
    {
        await this.Open(Maria, "Payment Activity");
        this.Run("tap \"SEARCH\"", $"pick \"Search By\" {searchBy}");
        bool dates = searchBy == "Payment Date";
        // For a date search only the end date is set, to yesterday, and the search is refused with
        // ALERT_CHANGE_DATE.
        if (dates) this.Run($"date 8 {Iso(Today.AddDays(-1))}");
        var screen = this.Run(dates ? "tap 10" : "tap 9");
        // Each alert has an empty title. Status and type texts are literal, and the date text
        // comes from the app's resources.
        Assert.Contains($"-- alert:  --\n  {(dates ? Text(message) : message)}", screen);
        // A refused search leaves all six transactions listed.
        Assert.Equal(6, Rows(screen));
    }
}
