// Part of the stand-in for the app's back end: the in-memory store, loaded from seed.json, and its rules.
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace CaldazaServer;

public sealed class Store
{
    public MaintenanceSetting Maintenance { get; set; } = new();
    public JsonObject PageMaintenance { get; set; } = new();
    public List<KeyValue> MobileApplicationSettings { get; set; } = new();
    public List<KeyValue> FlashSettings { get; set; } = new();
    public List<ConfigurationSetting> Configurations { get; set; } = new();
    public Dictionary<string, string> Resources { get; set; } = new();
    public string MinimumAppVersion { get; set; } = "1.0.0";
    public string StableAppVersion { get; set; } = "1.0.0";
    public int ResetCodeMinutes { get; set; } = 30;
    public string Disclaimer { get; set; } = "";
    public List<JsonObject> NotificationTypes { get; set; } = new();
    public List<JsonObject> EmailPreferenceTypes { get; set; } = new();
    public List<JsonObject> MailingPreferenceNotificationTypes { get; set; } = new();
    /// <summary>The premium e-mail reminders the fund offers: a member without settings of their own has them all off.</summary>
    public List<EmailNotificationSetting> EmailNotificationTypes { get; set; } = new();
    public List<JsonObject> FeedbackTypes { get; set; } = new();
    public List<JsonObject> Holidays { get; set; } = new();
    public List<JsonObject> FaqCategories { get; set; } = new();
    public List<Faq> Faqs { get; set; } = new();
    public List<JsonObject> Documents { get; set; } = new();
    public List<JsonObject> SitePages { get; set; } = new();
    public JsonObject ContactInfo { get; set; } = new();
    public List<JsonObject> NeedHelp { get; set; } = new();
    public List<JsonObject> SiteLinks { get; set; } = new();
    public List<JsonObject> Announcements { get; set; } = new();
    public List<JsonObject> DynamicNotifications { get; set; } = new();
    public List<Member> Members { get; set; } = new();

    public List<JsonObject> Feedback { get; } = new();
    public List<(int EmpId, string VisitType, DateTime At)> PageVisits { get; } = new();
    public List<JsonNode> CrashLogs { get; } = new();
    public Dictionary<string, PaymentToken> PaymentTokens { get; } = new();
    public List<Code> Codes { get; } = new();
    int _nextId = 90000;

    public int NextId() => ++this._nextId;

    public static string RandomDigits(int digits) => string.Concat(Enumerable.Range(0, digits).Select(_ => RandomNumberGenerator.GetInt32(10)));

    static readonly JsonSerializerOptions SeedOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    /// <summary>Loads the seed: the given file, else seed.json beside the program, else the copy built in; "{WebHome}" becomes the site address.</summary>
    public static Store Load(string seedPath, string baseUrl)
    {
        string text;
        var beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
        if (seedPath != null) text = File.ReadAllText(seedPath);
        else if (File.Exists(beside)) text = File.ReadAllText(beside);
        else
        {
            using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("CaldazaServer.seed.json");
            text = new StreamReader(s).ReadToEnd();
        }
        var node = JsonNode.Parse(text.Replace("{WebHome}", baseUrl), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        Dates.ResolveRelative(node);
        return node.Deserialize<Store>(SeedOptions);
    }

    public Member ByEmpId(int id) => this.Members.FirstOrDefault(m => m.EmpId == id);
    public Member ByUserId(string id) => this.Members.FirstOrDefault(m => m.UserId == id);
    public Member ByUserName(string name) => string.IsNullOrWhiteSpace(name) ? null
        : this.Members.FirstOrDefault(m => m.UserName != null && string.Equals(m.UserName, name.Trim(), StringComparison.OrdinalIgnoreCase));
    public IEnumerable<Member> Family(Member m) => this.Members.Where(x => x.ParticipantEmpId == m.EmpId);

    /// <summary>The person a last name, date of birth and SSN (digits) identify.</summary>
    public Member Identify(string lastName, DateTime? dob, string ssn)
    {
        var digits = new string((ssn ?? "").Where(char.IsDigit).ToArray());
        return this.Members.FirstOrDefault(m => string.Equals(m.LastName, lastName?.Trim(), StringComparison.OrdinalIgnoreCase)
            && dob.HasValue && m.DOB.Date == dob.Value.Date && m.SSN.Replace("-", "") == digits);
    }

    public Code NewCode(string purpose, Member m, int minutes, int digits = 6)
    {
        this.Codes.RemoveAll(c => c.Purpose == purpose && c.EmpId == m.EmpId);
        var code = new Code { Value = RandomDigits(digits), Purpose = purpose, EmpId = m.EmpId, Expires = DateTime.Now.AddMinutes(minutes) };
        this.Codes.Add(code);
        return code;
    }

    public Code FindCode(string purpose, string value) =>
        this.Codes.FirstOrDefault(c => c.Purpose == purpose && c.Value == value?.Trim() && c.Expires > DateTime.Now);

    public ConfigurationSetting Config(string code) => this.Configurations.FirstOrDefault(c => c.Code == code);

    public static bool IsStrongPassword(string p) =>
        p != null && p.Length >= 8 && p.Any(char.IsLower) && p.Any(char.IsUpper) && p.Any(char.IsDigit) && p.Any(c => !char.IsLetterOrDigit(c));

    // ---- premiums: dues are computed from the member's statements, payments and recurring setting ----

    public decimal Paid(Member m, Statement s) =>
        m.Transactions.Where(t => t.StatementNumber == s.StatementNumber && (t.PaymentStatus == "Paid" || t.PaymentStatus == "Pending")).Sum(t => t.AmountPaid);

    public Transaction ScheduledFor(Member m, Statement s) =>
        m.Transactions.FirstOrDefault(t => t.StatementNumber == s.StatementNumber && t.PaymentStatus == "Scheduled");

    /// <summary>"Scheduled", "Paid" (the minimum is covered) or "" (open).</summary>
    public string StatusOf(Member m, Statement s) =>
        this.ScheduledFor(m, s) != null ? "Scheduled" : this.Paid(m, s) >= s.MinimumPaymentDue ? "Paid" : "";

    public Statement Current(Member m) => m.Statements.OrderByDescending(s => s.StatementDate).FirstOrDefault();

    /// <summary>The day the recurring setting pays the statement, or null when it doesn't cover it.</summary>
    public DateTime? RecurringDate(Member m, Statement s)
    {
        var r = m.Recurring;
        if (r == null || !r.IsAutoPayEnrolled) return null;
        DateTime d;
        if (r.PayInterval == "monthly")
        {
            var month = new DateTime(s.PaymentDueDate.Year, s.PaymentDueDate.Month, 1);
            d = month.AddDays(Math.Min(r.DayofPayInterval, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
            if (d > s.PaymentDueDate) d = d.AddMonths(-1);
        }
        else d = s.PaymentDueDate.AddDays(-r.DayofPayInterval);
        if (d < r.StartDate.Date || d > r.EndDate.Date || r.PaymentsMade >= r.MaxNumPayments) return null;
        return d;
    }

    public decimal RecurringAmount(Member m, Statement s)
    {
        var paid = this.Paid(m, s);
        return m.Recurring.AmountType switch
        {
            "annual_due" => Math.Max(0, s.AnnualPayment - paid),
            "minimum_due" => Math.Max(0, s.MinimumPaymentDue - paid),
            _ => Math.Max(0, s.AmountDue - paid),
        };
    }

    /// <summary>Runs what time has made due: scheduled one-time payments and recurring payments reach their day.</summary>
    public void Process(Member m)
    {
        var today = DateTime.Today;
        foreach (var t in m.Transactions.Where(t => t.PaymentStatus == "Scheduled" && t.ScheduledDate.Date <= today).ToList())
            this.Settle(m, t, t.ScheduledDate.Date);
        foreach (var t in m.Transactions.Where(t => t.PaymentStatus == "Pending" && t.PaymentDate < today))
            t.PaymentStatus = "Paid";
        foreach (var s in m.Statements.OrderBy(s => s.StatementDate))
        {
            var d = this.RecurringDate(m, s);
            if (d == null || d > today || this.StatusOf(m, s) != "" || m.Transactions.Any(t => t.StatementNumber == s.StatementNumber && t.Source == "Recurring"))
                continue;
            var method = m.PaymentMethods.FirstOrDefault(p => p.PaymentMethodId == m.Recurring.PaymentMethodID);
            var t = this.NewTransaction(m, s, method, this.RecurringAmount(m, s), "Recurring");
            this.Settle(m, t, d.Value);
            m.Recurring.PaymentsMade++;
        }
    }

    void Settle(Member m, Transaction t, DateTime day)
    {
        var method = m.PaymentMethods.FirstOrDefault(p => p.PaymentMethodId == t.PaymentMethodID);
        bool ok = method != null && method.Status == "Active" && !method.IsExpired;
        t.PaymentStatus = ok ? (day < DateTime.Today ? "Paid" : "Pending") : "Failed";
        t.PaymentDate = day;
        t.TransactionID = ok ? "TX" + RandomDigits(9) : "";
        t.FailureReason = ok ? null : method == null || method.Status != "Active" ? "Payment method removed" : "Card expired";
    }

    public Transaction NewTransaction(Member m, Statement s, PaymentMethod method, decimal amount, string source)
    {
        var t = new Transaction
        {
            PremiumPaymentID = this.NextId(), StatementNumber = s.StatementNumber, StatementDate = s.StatementDate, Source = source,
            PaymentMethodID = method?.PaymentMethodId ?? 0, PaymentType = method?.PaymentType, AccountNumber = method?.AccountNumber,
            NickName = method?.NickName, AmountPaid = amount, CreatedDate = DateTime.Now,
        };
        m.Transactions.Add(t);
        return t;
    }

    /// <summary>Makes a one-time payment now or schedules it (SubmitPayment rules).</summary>
    public (string Status, string TransactionId) Pay(Member m, Statement s, PaymentMethod method, decimal amount, DateTime day, Transaction existing = null)
    {
        if (method == null || method.Status != "Active" || amount <= 0 || day < DateTime.Today || day > LatestPayDay(s))
            return ("Failed", "");
        if (method.IsExpired) return ("Declined", "");
        var t = existing ?? this.NewTransaction(m, s, method, amount, "One-Time");
        t.PaymentMethodID = method.PaymentMethodId; t.PaymentType = method.PaymentType; t.AccountNumber = method.AccountNumber; t.NickName = method.NickName;
        t.AmountPaid = amount;
        if (day == DateTime.Today)
        {
            this.Settle(m, t, day);
            return (t.PaymentStatus, t.TransactionID);
        }
        t.PaymentStatus = "Scheduled"; t.ScheduledDate = day; t.PaymentDate = null;
        return ("Scheduled", "");
    }

    /// <summary>A statement can be paid until the end of the month after its due date.</summary>
    public static DateTime LatestPayDay(Statement s) => new DateTime(s.PaymentDueDate.Year, s.PaymentDueDate.Month, 1).AddMonths(2).AddDays(-1);

    public object Due(Member m, Statement s)
    {
        var paid = this.Paid(m, s);
        var sched = this.ScheduledFor(m, s);
        var rec = this.RecurringDate(m, s);
        return new
        {
            s.StatementNumber, s.StatementDate, FormattedStatementDate = Dates.Us(s.StatementDate),
            s.PaymentDueDate, FormattedPaymentDueDate = Dates.Us(s.PaymentDueDate),
            PaymentStatus = this.StatusOf(m, s) is { Length: > 0 } status ? status : null, // open: no status
            PaymentDate = rec.HasValue && rec.Value >= DateTime.Today ? rec.Value : DateTime.MinValue,
            OneTimeScheduledDate = sched?.ScheduledDate ?? DateTime.MinValue,
            ScheduledDate = sched?.ScheduledDate ?? DateTime.MinValue,
            PaymentMethodID = sched?.PaymentMethodID ?? 0,
            MinimumPaymentDue = Math.Max(0, s.MinimumPaymentDue - paid),
            AmountDue = Math.Max(0, s.AmountDue - paid),
            AnnualPayment = Math.Max(0, s.AnnualPayment - paid),
            IsDuplicatePaymentDueDate = m.Statements.Count(x => x.PaymentDueDate == s.PaymentDueDate) > 1,
        };
    }

    public object StatementView(Member m, Statement s)
    {
        var status = this.StatusOf(m, s);
        var shown = status == "" ? (s.PaymentDueDate < DateTime.Today ? "Past Due" : "Open") : status;
        return new
        {
            s.PremiumStatementID, s.StatementNumber, s.StatementDate, FormattedStatementDate = Dates.Us(s.StatementDate),
            StatementDateStatus = $"{Dates.Us(s.StatementDate)} - {shown}", MemberName = m.FullName, m.MPID, s.PremiumType, s.CoveragePeriod,
            s.IndividualsCovered, s.EligibleStatus, s.AnnualPayment, s.AmountDue, s.MinimumPaymentDue, s.PaymentDueDate,
            FormattedPaymentDueDate = Dates.Us(s.PaymentDueDate), PaymentStatus = shown, AmountPaid = this.Paid(m, s),
        };
    }

    /// <summary>Removes a payment method; its scheduled payments and recurring setting move to another one or are cancelled.</summary>
    public void DeleteMethod(Member m, PaymentMethod old, PaymentMethod replacement)
    {
        old.Status = "Deleted";
        foreach (var t in m.Transactions.Where(t => t.PaymentStatus == "Scheduled" && t.PaymentMethodID == old.PaymentMethodId))
        {
            if (replacement != null) { t.PaymentMethodID = replacement.PaymentMethodId; t.PaymentType = replacement.PaymentType; t.AccountNumber = replacement.AccountNumber; t.NickName = replacement.NickName; }
            else t.PaymentStatus = "Cancelled";
        }
        if (m.Recurring != null && m.Recurring.IsAutoPayEnrolled && m.Recurring.PaymentMethodID == old.PaymentMethodId)
        {
            if (replacement != null) m.Recurring.PaymentMethodID = replacement.PaymentMethodId;
            else { m.Recurring.IsAutoPayEnrolled = false; m.Recurring.CancelledDate = DateTime.Today; }
        }
        if (old.IsDefault)
        {
            old.IsDefault = false;
            var next = replacement ?? m.PaymentMethods.FirstOrDefault(p => p.Status == "Active");
            if (next != null) next.IsDefault = true;
        }
    }
}

public sealed class Member
{
    public int EmpId { get; set; }
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public bool TempPassword { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public DateTime DOB { get; set; }
    public string SSN { get; set; }
    public string MPID { get; set; }
    public string Vip { get; set; } = "N";
    public bool Retiree { get; set; }
    public bool IsAdmin { get; set; }
    public List<string> PersonTypes { get; set; } = new();
    public double SessionTimeout { get; set; } = 20;
    public string OpusEmail { get; set; }
    public string CellPhone { get; set; }
    public int? ParticipantEmpId { get; set; }
    public string Relationship { get; set; }
    public JsonObject Address { get; set; }
    public JsonObject Eligibility { get; set; }
    public JsonObject Pension { get; set; }
    public JsonObject Mfa { get; set; }
    public List<JsonObject> Claims { get; set; } = new();
    public List<WorkPeriod> WorkHistory { get; set; } = new();
    public List<JsonObject> Referrals { get; set; } = new();
    public List<JsonObject> BenefitIdCards { get; set; } = new();
    public List<Notification> Notifications { get; set; } = new();
    public List<Mail> Mail { get; set; } = new();
    public List<EmailNotificationSetting> EmailNotifications { get; set; } = new();
    public List<int> EmailPreferences { get; set; } = new();
    public List<MailingDelivery> MailingDeliveryPreferences { get; set; } = new();
    public List<PaymentMethod> PaymentMethods { get; set; } = new();
    public List<Statement> Statements { get; set; } = new();
    public List<Transaction> Transactions { get; set; } = new();
    public Recurring Recurring { get; set; }
    public List<int> AcknowledgedNotifications { get; set; } = new();
    public List<int> DisabledNotifications { get; set; } = new();

    [JsonIgnore] public string FullName => $"{this.FirstName} {this.LastName}";
    [JsonIgnore] public bool IsParticipant => this.PersonTypes.Contains("Participant");
    [JsonIgnore] public string Email => this.UserName ?? this.OpusEmail;
}

public sealed class MaintenanceSetting
{
    public bool IsActive { get; set; }
    public bool IsPDBActive { get; set; }
    public string MaintenanceMessage { get; set; }
    public string AutoLogoutMessage { get; set; }
}

public sealed class KeyValue
{
    public string Key { get; set; }
    [JsonPropertyName("value")] public string Value { get; set; }
}

public sealed class ConfigurationSetting
{
    public string Code { get; set; }
    public string CurrentSetting { get; set; }
    public bool IsActive { get; set; }
}

public sealed class Faq
{
    public int FaqId { get; set; }
    public int CategoryId { get; set; }
    public string Question { get; set; }
    public string Answer { get; set; }
}

public sealed class WorkPeriod
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public decimal Hours { get; set; }
    public string EmployerName { get; set; }
    public string UnionName { get; set; }
    public string FromDateFormat => Dates.Us(this.FromDate);
    public string ToDateFormat => Dates.Us(this.ToDate);
}

public sealed class Notification
{
    public int Id { get; set; }
    public int TypeId { get; set; }
    public bool IsRead { get; set; }
    public string Description { get; set; }
    public string UINotificationDesc { get; set; }
    public string PersonType { get; set; }
    public DateTime CreatedDate { get; set; }
}

public sealed class Mail
{
    public int MailId { get; set; }
    public string MailSubject { get; set; }
    public string MailBody { get; set; }
    public string From { get; set; }
    public DateTime MailDate { get; set; }
    public bool IsRead { get; set; }
    public bool IsHighImportance { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsPurged { get; set; }
}

public sealed class EmailNotificationSetting
{
    public int NotificationId { get; set; }
    public string Label { get; set; }
    public bool IsEnabled { get; set; }
    public int NotificationValue { get; set; }
    public int DisplayOrder { get; set; }
    public int MinDays { get; set; }
    public int MaxDays { get; set; }
}

public sealed class MailingDelivery
{
    public int NotificationTypeId { get; set; }
    public bool IsElectronicDelivery { get; set; }
    public bool IsUSMail { get; set; }
}

public sealed class PaymentMethod
{
    public int PaymentMethodId { get; set; }
    public string PaymentType { get; set; }
    public string NickName { get; set; }
    public bool IsDefault { get; set; }
    public string Status { get; set; } = "Active";
    public string AccountNumber { get; set; }
    public string AccountHolderName { get; set; }
    public string ExpirationDate { get; set; }
    public string Zipcode { get; set; }
    public string PaymentMethodToken { get; set; }
    public string CardType { get; set; }
    public string BankAccountType { get; set; }
    public string Email { get; set; }
    public JsonObject BillingAddress { get; set; }
    public string AccountType => this.PaymentType;
    public string IsDefaultStatus => this.IsDefault ? "Yes" : "No";

    DateTime? ExpiryEnd => this.PaymentType == "CreditCard" && DateTime.TryParseExact(this.ExpirationDate, "MM/yyyy", null, System.Globalization.DateTimeStyles.None, out var d)
        ? d.AddMonths(1).AddDays(-1) : null;
    public bool IsExpired => this.ExpiryEnd < DateTime.Today;
    public bool IsExpiredsoon => !this.IsExpired && this.ExpiryEnd < DateTime.Today.AddDays(60);
    public bool IsExpireSoon => this.IsExpiredsoon;
}

public sealed class Statement
{
    public int PremiumStatementID { get; set; }
    public string StatementNumber { get; set; }
    public DateTime StatementDate { get; set; }
    public DateTime PaymentDueDate { get; set; }
    public string PremiumType { get; set; }
    public string CoveragePeriod { get; set; }
    public int IndividualsCovered { get; set; }
    public string EligibleStatus { get; set; }
    public decimal AnnualPayment { get; set; }
    public decimal AmountDue { get; set; }
    public decimal MinimumPaymentDue { get; set; }
}

public sealed class Transaction
{
    public int PremiumPaymentID { get; set; }
    public string StatementNumber { get; set; }
    public DateTime StatementDate { get; set; }
    public string PaymentStatus { get; set; }
    public string Source { get; set; }
    public int PaymentMethodID { get; set; }
    public string PaymentType { get; set; }
    public string AccountNumber { get; set; }
    public string NickName { get; set; }
    public DateTime? PaymentDate { get; set; }
    public DateTime ScheduledDate { get; set; }
    public decimal AmountPaid { get; set; }
    public string TransactionID { get; set; }
    public string FailureReason { get; set; }
    public DateTime CreatedDate { get; set; }

    public string Amount => Dates.Money(this.AmountPaid);
    public string Date => this.PaymentStatus == "Scheduled" ? Dates.Us(this.ScheduledDate) : Dates.Us(this.PaymentDate ?? this.CreatedDate);
    public string Description => $"{this.Source} Payment - {this.PaymentStatus}";
    public string TypeDate => $"{this.PaymentMethodType} ({this.NickName})";
    public string PaymentMethodType => this.PaymentType switch { "CreditCard" => "Credit/Debit Card", "UsBankAccount" => "Bank Account", "Paypal" => "PayPal", _ => this.PaymentType };
    public string FormattedStatementDate => Dates.Us(this.StatementDate);
    public string ScheduledDateLabel => this.PaymentStatus == "Scheduled" ? "Scheduled Date" : "Payment Date";
}

public sealed class Recurring
{
    public string EnrolledID { get; set; }
    public int PaymentMethodID { get; set; }
    public string AmountType { get; set; }
    public string PayInterval { get; set; }
    public int DayofPayInterval { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int MaxNumPayments { get; set; }
    public bool IsAutoPayEnrolled { get; set; }
    public bool OneTimePaymentConfirmation { get; set; }
    public bool IsRecurringOverride { get; set; }
    public int PaymentsMade { get; set; }
    public DateTime? CancelledDate { get; set; }
}

/// <summary>A payment-method token the web site's forms issue for CreatePaymentType.</summary>
public sealed class PaymentToken
{
    public int EmpId { get; set; }
    public PaymentMethod Method { get; set; }
    public bool Used { get; set; }
}

/// <summary>A code the back end mailed (reset, temporary password, e-mail verification, OTP, sign-up).</summary>
public sealed class Code
{
    public string Value { get; set; }
    public string Purpose { get; set; }
    public int EmpId { get; set; }
    public DateTime Expires { get; set; }
    public string Email { get; set; }
    public bool UpdateEmailInOPUS { get; set; }
    public string Extra { get; set; }
}
