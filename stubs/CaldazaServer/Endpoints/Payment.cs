// Part of the stand-in for the app's back end: /api/Payment (methods, dues, one-time and recurring payments, statements).
using System.Text.Json.Nodes;

namespace CaldazaServer.Endpoints;

public static class Payment
{
    public static void Map(RouteGroupBuilder auth, Api api)
    {
        var store = api.Store;
        PaymentMethod Method(Member m, int id) => m.PaymentMethods.FirstOrDefault(p => p.PaymentMethodId == id && p.Status == "Active");
        Statement Stmt(Member m, string n) => m.Statements.FirstOrDefault(s => s.StatementNumber == n);

        auth.MapGet("/Payment/PaymentSettings", (HttpContext h) => Res.Ok(Api.Me(h).PaymentMethods.Where(p => p.Status == "Active")));
        auth.MapGet("/Payment/PaypalPaymentSettings", () =>
            Res.Raw((store.Config("PAYPAL_ENABLED") is { IsActive: true } c && c.CurrentSetting?.Trim().ToLowerInvariant() == "true") ? "true" : "false"));

        auth.MapPost("/Payment/CreatePaymentType", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var token = b?.S("NonceToken");
            if (token == null || !store.PaymentTokens.TryGetValue(token, out var t) || t.Used || t.EmpId != m.EmpId) return Res.Null;
            var nick = b.S("NickName")?.Trim();
            if (string.IsNullOrEmpty(nick) || m.PaymentMethods.Any(p => p.Status == "Active" && string.Equals(p.NickName, nick, StringComparison.OrdinalIgnoreCase))) return Res.Null;
            if (t.Method.PaymentType == "Paypal" && m.PaymentMethods.Any(p => p.Status == "Active" && p.PaymentType == "Paypal" && string.Equals(p.Email, t.Method.Email, StringComparison.OrdinalIgnoreCase)))
                return Res.Str("");
            t.Used = true;
            var pm = t.Method;
            pm.PaymentMethodId = store.NextId();
            pm.NickName = nick;
            pm.PaymentMethodToken = token;
            if (b["billingAddress"] is JsonObject addr && addr.S("StreetAddress") != null) pm.BillingAddress = (JsonObject)addr.DeepClone();
            bool first = !m.PaymentMethods.Any(p => p.Status == "Active");
            if (b.B("MakeDefault") || first) foreach (var p in m.PaymentMethods) p.IsDefault = false;
            pm.IsDefault = b.B("MakeDefault") || first;
            m.PaymentMethods.Add(pm);
            return Res.Ok(pm);
        });

        auth.MapPost("/Payment/UpdatePaymentType", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var pm = Method(m, b.I("PaymentMethodID"));
            var nick = b.S("NickName")?.Trim();
            // the app reads any answer it gets back as done: refusals are statuses it alerts on
            if (pm == null || string.IsNullOrEmpty(nick) || nick.Length > 50
                || m.PaymentMethods.Any(p => p != pm && p.Status == "Active" && string.Equals(p.NickName, nick, StringComparison.OrdinalIgnoreCase))) return pm == null ? Results.NotFound() : Results.Conflict();
            pm.NickName = nick;
            if (b.B("MakeDefault")) { foreach (var p in m.PaymentMethods) p.IsDefault = false; pm.IsDefault = true; }
            else if (pm.IsDefault && m.PaymentMethods.FirstOrDefault(p => p != pm && p.Status == "Active") is { } other) { pm.IsDefault = false; other.IsDefault = true; }
            return Res.Ok(pm);
        });

        auth.MapGet("/Payment/Subscriptions", (HttpContext h) =>
        {
            var m = Api.Me(h);
            int.TryParse(h.Q("paymentMethodId"), out var id);
            bool used = m.Recurring is { IsAutoPayEnrolled: true } r && r.PaymentMethodID == id
                || m.Transactions.Any(t => t.PaymentStatus == "Scheduled" && t.PaymentMethodID == id);
            return Res.Raw(used ? "true" : "false");
        });

        auth.MapPost("/Payment/DeletePaymentAccount/{id:int}/{type}", (HttpContext h, int id, string type) =>
        {
            var m = Api.Me(h);
            var pm = Method(m, id);
            if (pm == null || pm.PaymentType != type) return Res.Bad("PaymentMethodNotFound", "The payment account was not found.");
            store.DeleteMethod(m, pm, null);
            return Res.True;
        });

        auth.MapPost("/Payment/DeletePmtAcctAndUpdRecurringSetting/{newId:int}/{oldId:int}/{type}", (HttpContext h, int newId, int oldId, string type) =>
        {
            var m = Api.Me(h);
            var old = Method(m, oldId);
            var replacement = Method(m, newId);
            if (old == null || old.PaymentType != type || replacement == null || replacement == old)
                return Res.Bad("PaymentMethodNotFound", "The payment account was not found.");
            store.DeleteMethod(m, old, replacement);
            return Res.True;
        });

        auth.MapGet("/Payment/RecurringEnrollment", (HttpContext h) => Api.Me(h).Recurring is { IsAutoPayEnrolled: true } r ? Res.Ok(r) : Res.Null);

        auth.MapGet("/Payment/RecurringSubscriptions", (HttpContext h) =>
        {
            var m = Api.Me(h);
            bool tied = m.Recurring is { IsAutoPayEnrolled: true }
                && (m.Transactions.Any(t => t.PaymentStatus == "Scheduled")
                    || m.Statements.Any(s => store.StatusOf(m, s) == "" && store.RecurringDate(m, s) >= DateTime.Today));
            return Res.Raw(tied ? "true" : "false");
        });

        auth.MapGet("/Payment/IsDateConflictsInScheduledPayment", (HttpContext h) =>
        {
            var m = Api.Me(h);
            int.TryParse(h.Q("dayOfInterval"), out var days);
            var s = store.Current(m);
            if (s == null || store.StatusOf(m, s) == "Paid") return Res.Null;
            // the new day misses the current statement when it has passed; a payment already scheduled for it
            // (one-time, or when editing the existing setting's own) still pays it and is named
            bool edit = h.Q("mode") == "Edit" && m.Recurring is { IsAutoPayEnrolled: true };
            var rec = edit ? store.RecurringDate(m, s) : null;
            DateTime? scheduled = store.ScheduledFor(m, s)?.ScheduledDate ?? (rec >= DateTime.Today ? rec : null);
            return Res.Ok(new
            {
                ShowMessage = s.PaymentDueDate.AddDays(-days) < DateTime.Today && (edit || scheduled == null),
                ScheduledDate = scheduled == null ? "NA" : Dates.Us(scheduled.Value),
                PaymentDueDate = Dates.Us(s.PaymentDueDate),
                DayofPayInterval = edit ? m.Recurring.DayofPayInterval : days,
            });
        });

        auth.MapPost("/Payment/RecurringPaymentEnroll", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var pm = Method(m, b.I("PaymentMethodID"));
            var amountType = b.S("AmountType");
            var interval = b.S("PayInterval");
            int day = b.I("DayofPayInterval");
            // the app reads any answer it gets back as done: refusals are statuses it alerts on
            if (pm == null) return Results.NotFound();
            if (pm.IsExpired) return Results.Conflict();
            if (!new[] { "annual_due", "amount_due", "minimum_due" }.Contains(amountType)
                || !(interval == "before_due" && day >= 0 && day <= 30 || interval == "monthly" && day >= 1 && day <= 30) || b.I("MaxNumPayments") < 1)
                return Results.Conflict();
            var enrolled = b.S("EnrolledID");
            var r = !string.IsNullOrEmpty(enrolled) && m.Recurring?.EnrolledID == enrolled && m.Recurring.IsAutoPayEnrolled ? m.Recurring
                : new Recurring { EnrolledID = "RE" + store.NextId(), StartDate = b.D("StartDate") ?? DateTime.Today };
            r.PaymentMethodID = pm.PaymentMethodId; r.AmountType = amountType; r.PayInterval = interval; r.DayofPayInterval = day;
            r.EndDate = b.D("EndDate") ?? new DateTime(3000, 1, 1); r.MaxNumPayments = b.I("MaxNumPayments");
            r.IsAutoPayEnrolled = true; r.OneTimePaymentConfirmation = b.B("OneTimePaymentConfirmation"); r.IsRecurringOverride = b.B("IsRecurringOverride");
            r.CancelledDate = null;
            m.Recurring = r;
            if (r.IsRecurringOverride)
                foreach (var t in m.Transactions.Where(t => t.PaymentStatus == "Scheduled" && t.Source == "One-Time"))
                    if (Stmt(m, t.StatementNumber) is { } s && store.RecurringDate(m, s) is { } d && d < t.ScheduledDate) t.PaymentStatus = "Cancelled";
            api.Outbox.Send(m.UserName, "Recurring payment scheduled", $"Hello {m.FullName},\n\nYour recurring premium payment ({amountType}, {interval} {day}) is set up with {pm.NickName}. Enrollment {r.EnrolledID}.");
            return Res.Ok(r);
        });

        auth.MapPost("/Payment/CancelRecurringEnrollment/{id}", (HttpContext h, string id) =>
        {
            var m = Api.Me(h);
            if (m.Recurring is not { IsAutoPayEnrolled: true } r || r.EnrolledID != id) return Results.NotFound(); // the app reads any answer as done
            r.IsAutoPayEnrolled = false;
            r.CancelledDate = DateTime.Today;
            api.Outbox.Send(m.UserName, "Recurring payment cancelled", $"Hello {m.FullName},\n\nYour recurring premium payment {r.EnrolledID} was cancelled.");
            return Res.True;
        });

        auth.MapPost("/Payment/AutoConfirmationStatement", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h) ?? new JsonObject();
            var r = m.Recurring;
            var pm = m.PaymentMethods.FirstOrDefault(p => p.PaymentMethodId == (b.I("PaymentMethodID") is > 0 and var id ? id : r?.PaymentMethodID ?? 0));
            bool cancelled = b.S("CancelledAutoPay") == "cancelled";
            return Res.Pdf(h, "AutoPayReceipt.pdf", Pdf.Make(cancelled ? "Recurring Payment Cancellation Receipt" : "Recurring Payment Confirmation", new[]
            {
                $"Member: {m.FullName}   MPID: {m.MPID}", $"Date: {Dates.Us(DateTime.Today)}", $"Enrollment: {r?.EnrolledID}",
                $"Status: {(cancelled ? "Cancelled" : b.S("IsAutoPayEnrolledToDisplay") ?? "Active")}", $"Amount: {b.S("AmountType")}",
                $"Payment day: {b.S("DayofPayIntervalToDisplay")}", $"Effective until: {b.S("FormattedEndDateToDisplay")}",
                $"Payment method: {pm?.NickName} {pm?.AccountNumber}",
            }));
        });

        auth.MapGet("/Payment/PaymentDues/{which}", (HttpContext h, string which) =>
        {
            var m = Api.Me(h);
            var s = which == "oneTimePayment" ? store.Current(m) : Stmt(m, which);
            // no statement: an empty due (no StatementNumber), which the one-time page reads as "no pending due"
            return s == null ? (which == "oneTimePayment" ? Res.Raw("{}") : Res.Null) : Res.Ok(store.Due(m, s));
        });

        auth.MapPost("/Payment/OneTimePayment", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var s = Stmt(m, b.S("StatementNumber"));
            var day = Dates.Parse(b.S("FormattedPaymentDate")) ?? b.D("PaymentDate");
            if (s == null || day == null || store.StatusOf(m, s) != "" || b.M("AmountPaid") > Math.Max(s.AnnualPayment, s.AmountDue) - store.Paid(m, s))
                return Res.Ok(new { PaymentStatus = "Failed", TransactionID = "" });
            var pm = Method(m, b.I("PaymentMethodID"));
            var (status, tx) = store.Pay(m, s, pm, b.M("AmountPaid"), day.Value);
            if (status == "Pending" || status == "Scheduled")
                api.Outbox.Send(m.UserName, "Premium payment " + status.ToLowerInvariant(),
                    $"Hello {m.FullName},\n\nYour payment of {Dates.Money(b.M("AmountPaid"))} for statement {s.StatementNumber} is {status.ToLowerInvariant()} for {Dates.Us(day)} with {pm.NickName}.{(tx == "" ? "" : " Transaction ID: " + tx)}");
            return Res.Ok(new { PaymentStatus = status, TransactionID = tx });
        });

        auth.MapPost("/Payment/UpdatePaymentActivity", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            if (b.S("PaymentStatus") == "Cancelled")
            {
                var t = m.Transactions.FirstOrDefault(x => x.PremiumPaymentID == b.I("PremiumPaymentID") && x.PaymentStatus == "Scheduled");
                if (t == null) return Res.Null;
                t.PaymentStatus = "Cancelled";
                return Res.Ok(t);
            }
            var s = Stmt(m, b.S("StatementNumber"));
            var sched = s == null ? null : store.ScheduledFor(m, s);
            var day = b.D("ScheduledDate") ?? b.D("PaymentDate");
            if (sched == null || day == null) return Res.Ok(new { PaymentStatus = "Failed", TransactionID = "" });
            var (status, tx) = store.Pay(m, s, Method(m, b.I("PaymentMethodID")), b.M("AmountPaid"), day.Value, sched);
            return Res.Ok(new { PaymentStatus = status, TransactionID = tx });
        });

        auth.MapGet("/Payment/ScheduleConfirmationStatement/{n}/{dup}", (HttpContext h, string n, string dup) =>
        {
            var m = Api.Me(h);
            var s = Stmt(m, n);
            var t = s == null ? null : m.Transactions.Where(x => x.StatementNumber == n && x.Source == "One-Time" && x.PaymentStatus != "Cancelled").OrderByDescending(x => x.CreatedDate).FirstOrDefault();
            if (t == null) return Res.Bad("PaymentNotFound", "There is no payment for this statement.");
            return Res.Pdf(h, $"OneTimeReceipt_{n}.pdf", Pdf.Make("One-Time Premium Payment Receipt", new[]
            {
                $"Member: {m.FullName}   MPID: {m.MPID}", $"Statement: {n} dated {Dates.Us(s.StatementDate)}, due {Dates.Us(s.PaymentDueDate)}",
                $"Amount: {t.Amount}", $"Status: {t.PaymentStatus}", $"{t.ScheduledDateLabel}: {t.Date}", $"Payment method: {t.NickName} {t.AccountNumber}",
                $"Transaction ID: {t.TransactionID}", dup == "1" ? "Note: more than one statement has this due date." : "",
            }));
        });

        auth.MapGet("/Payment/PremiumStatements", (HttpContext h) =>
        {
            var m = Api.Me(h);
            return Res.Ok(m.Statements.OrderByDescending(s => s.StatementDate).Select(s => store.StatementView(m, s)));
        });

        auth.MapGet("/Payment/PremiumStatement/{n}", (HttpContext h, string n) =>
        {
            var m = Api.Me(h);
            var s = Stmt(m, n);
            if (s == null) return Res.Bad("StatementNotFound", "The statement was not found.");
            return Res.Pdf(h, $"Statement_{n}.pdf", Pdf.Make("Premium Statement " + n, new[]
            {
                $"Member: {m.FullName}   MPID: {m.MPID}", $"Statement date: {Dates.Us(s.StatementDate)}", $"Premium type: {s.PremiumType}",
                $"Coverage period: {s.CoveragePeriod}", $"Individuals covered: {s.IndividualsCovered}", $"Eligibility: {s.EligibleStatus}",
                $"Minimum payment due: {Dates.Money(s.MinimumPaymentDue)}", $"Total amount due: {Dates.Money(s.AmountDue)}",
                $"Annual payment: {Dates.Money(s.AnnualPayment)}", $"Payment due date: {Dates.Us(s.PaymentDueDate)}",
                $"Paid so far: {Dates.Money(store.Paid(m, s))}   Status: {store.StatusOf(m, s)}",
            }));
        });

        auth.MapGet("/Payment/PremiumPayments", (HttpContext h) => Res.Ok(Api.Me(h).Transactions.OrderByDescending(t => t.PaymentDate ?? t.ScheduledDate)));

        auth.MapPost("/Payment/ActivityPaymentStatement/{n}/{id:int}", async (HttpContext h, string n, int id) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            IEnumerable<Transaction> list = m.Transactions.OrderByDescending(t => t.PaymentDate ?? t.ScheduledDate);
            string title = "Payment Activity";
            if (n != "NA" || id != 0)
            {
                list = list.Where(t => t.PremiumPaymentID == id && t.StatementNumber == n);
                title = "Payment Activity - Statement " + n;
            }
            else if (b != null)
            {
                var by = b.S("SearchBy");
                var value = b.S("SearchValue");
                DateTime from = b.D("StartDate") ?? DateTime.MinValue, to = b.D("EndDate") ?? DateTime.MaxValue;
                list = by switch
                {
                    "Payment Status" => list.Where(t => t.PaymentStatus == value),
                    "Payment Type" => list.Where(t => t.PaymentType == value),
                    "Payment Date" => list.Where(t => t.PaymentDate >= from && t.PaymentDate <= to),
                    _ => list,
                };
                title += $" ({by}: {value ?? Dates.Us(from) + " - " + Dates.Us(to)})";
            }
            var rows = list.Select(t => $"{t.Date}  {t.StatementNumber}  {t.Source}  {t.PaymentStatus}  {t.PaymentMethodType} {t.AccountNumber}  {t.Amount}  {t.TransactionID}").ToList();
            // a filter (JSON body) comes from a caller that reads any answer as done; the others show the 400's text
            if (rows.Count == 0) return b != null ? Results.NotFound() : Res.Bad("NoActivity", "No transaction available.");
            return Res.Pdf(h, n == "NA" ? "Transaction.pdf" : $"Statement_{n}.pdf", Pdf.Make(title, new[] { $"Member: {m.FullName}   MPID: {m.MPID}", "" }.Concat(rows)));
        });

        auth.MapGet("/Payment/EmailNotifications", (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (m.EmailNotifications.Count == 0)
                m.EmailNotifications.AddRange(store.EmailNotificationTypes.Select(t => new EmailNotificationSetting
                    { NotificationId = t.NotificationId, Label = t.Label, DisplayOrder = t.DisplayOrder, MinDays = t.MinDays, MaxDays = t.MaxDays }));
            return Res.Ok(m.EmailNotifications.OrderBy(e => e.DisplayOrder));
        });
        auth.MapPost("/Payment/UpdateEmailNotifications", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            // the app reads any answer it gets back as done: refusals are statuses it alerts on
            if (await Req.Body(h) is not JsonArray list) return Results.Conflict();
            var changes = list.Select(i => (Setting: m.EmailNotifications.FirstOrDefault(e => e.NotificationId == i.I("NotificationId")), Item: i)).Where(c => c.Setting != null).ToList();
            if (changes.Any(c => c.Item.B("IsEnabled") && (c.Item.I("NotificationValue") < c.Setting.MinDays || c.Item.I("NotificationValue") > c.Setting.MaxDays))) return Results.Conflict();
            foreach (var (setting, item) in changes)
            {
                setting.IsEnabled = item.B("IsEnabled");
                if (setting.IsEnabled) setting.NotificationValue = item.I("NotificationValue");
            }
            return Res.True;
        });
    }
}
