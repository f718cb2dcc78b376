// Part of the stand-in for the app's back end: the calls of the app's rebuilt features:
// announcements, dynamic notifications, mailbox, content library, work history, multi-factor authentication settings.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CaldazaServer.Endpoints;

public static class Features
{
    public static void Map(RouteGroupBuilder anon, RouteGroupBuilder auth, Api api)
    {
        var store = api.Store;

        bool Active(JsonObject a, Member m) =>
            (a.D("StartDate") ?? DateTime.MinValue) <= DateTime.Today && DateTime.Today <= (a.D("EndDate") ?? DateTime.MaxValue)
            && (a["PersonTypes"] is not JsonArray types || types.Any(t => m.PersonTypes.Contains(t.ToString())));
        bool InArea(JsonObject a, string area) =>
            string.IsNullOrEmpty(area) || string.Equals(a.S("Area"), area, StringComparison.OrdinalIgnoreCase) || a.S("Area") == "All";
        object View(JsonObject a) => new { Id = a.I("Id"), Area = a.S("Area"), Title = a.S("Title"), Message = a.S("Message") };

        auth.MapGet("/Announcement/Announcements", (HttpContext h) =>
            Res.Ok(store.Announcements.Where(a => Active(a, Api.Me(h)) && InArea(a, h.Q("area"))).Select(View)));
        auth.MapGet("/Announcement/DynamicNotifications", (HttpContext h) =>
        {
            var m = Api.Me(h);
            return Res.Ok(store.DynamicNotifications.Where(a => Active(a, m) && InArea(a, h.Q("area"))
                && !m.AcknowledgedNotifications.Contains(a.I("Id")) && !m.DisabledNotifications.Contains(a.I("Id"))).Select(View));
        });
        IResult Dismiss(HttpContext h, int id, Func<Member, List<int>> list)
        {
            if (!store.DynamicNotifications.Any(a => a.I("Id") == id)) return Res.Bad("NotificationNotFound", "The notice no longer exists.");
            var ids = list(Api.Me(h));
            if (!ids.Contains(id)) ids.Add(id);
            return Res.True;
        }
        auth.MapPost("/Announcement/AcknowledgeNotification/{id:int}", (HttpContext h, int id) => Dismiss(h, id, m => m.AcknowledgedNotifications));
        auth.MapPost("/Announcement/DisableNotification/{id:int}", (HttpContext h, int id) => Dismiss(h, id, m => m.DisabledNotifications));

        static string Cut(string s, int n) => s.Length > n ? s.Substring(0, n) + "..." : s;
        object Letter(Mail x) => new
        {
            x.MailId, x.MailDate, x.MailSubject, MailShortSubject = Cut(x.MailSubject ?? "", 30),
            ShortBodyDescription = Cut(Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(x.MailBody ?? "", "<[^>]+>", " ")), @"\s+", " ").Replace(" .", ".").Replace(" ,", ",").Trim(), 60),
            x.MailBody, x.IsHighImportance, x.IsRead, x.From,
        };
        auth.MapGet("/Mailbox/Inbox", (HttpContext h) => Res.Ok(Api.Me(h).Mail.Where(x => !x.IsDeleted && !x.IsPurged).OrderByDescending(x => x.MailDate).Select(Letter)));
        auth.MapGet("/Mailbox/Trash", (HttpContext h) => Res.Ok(Api.Me(h).Mail.Where(x => x.IsDeleted && !x.IsPurged).OrderByDescending(x => x.MailDate).Select(Letter)));
        auth.MapGet("/Mailbox/SiteLinks", () => Res.Ok(store.SiteLinks));
        void MailAction(string path, Action<Mail, JsonNode> change) => auth.MapPost(path, async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var ids = (b?["MailIds"] as JsonArray ?? new JsonArray()).Select(i => int.TryParse(i?.ToString(), out var v) ? v : -1).ToList();
            var mails = Api.Me(h).Mail.Where(x => !x.IsPurged && ids.Contains(x.MailId)).ToList();
            if (ids.Count == 0 || mails.Count != ids.Distinct().Count()) return Res.Bad("MailNotFound", "The message no longer exists.");
            mails.ForEach(x => change(x, b));
            return Res.True;
        });
        MailAction("/Mailbox/UpdateReadStatus", (x, b) => x.IsRead = b.B("IsRead"));
        MailAction("/Mailbox/Delete", (x, b) => x.IsDeleted = true);
        MailAction("/Mailbox/Restore", (x, b) => x.IsDeleted = false);
        MailAction("/Mailbox/DeleteForever", (x, b) => x.IsPurged = true);

        auth.MapGet("/WorkHistory/Employee", (HttpContext h) =>
            Api.Own(h, h.Q("empId")) ? Res.Ok(Api.Me(h).WorkHistory.OrderByDescending(w => w.FromDate)) : Results.StatusCode(403));

        auth.MapGet("/TwoFA/Get2FASettings", (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (m.Mfa is not { } f) return Res.Bad("MFANotAvailable", "Multi-factor authentication settings are not available for this account.");
            return Res.Ok(new
            {
                IsMfaEnabled = f.B("IsMfaEnabled"), IsUserRegisteredAfterMFALaunch = f.B("IsRequired"), Email = m.UserName, CellPhoneNo = m.CellPhone,
                EmailPreference = new { Enabled = f.B("EmailEnabled"), Verified = f.B("EmailVerified") },
                PhonePreference = m.CellPhone == null ? null : new { Enabled = f.B("PhoneEnabled"), Verified = f.B("PhoneVerified") },
            });
        });
        auth.MapPost("/TwoFA/Save2FASettings", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            if (m.Mfa is not { } f || b == null) return Res.Bad("MFANotAvailable", "Multi-factor authentication settings are not available for this account.");
            bool on = b.B("IsMfaEnabled"), email = on && b.B("EmailEnabled"), phone = on && b.B("PhoneEnabled") && m.CellPhone != null;
            if ((on || f.B("IsRequired")) && !email && !phone) return Res.Bad("MFAMethodRequired", "At least one multi-factor authentication method is required.");
            if (email && !f.B("EmailVerified") || phone && !f.B("PhoneVerified"))
                return Res.Bad("MethodNotVerified", "Verify your email address or mobile phone number before you use it for multi-factor authentication.");
            f["IsMfaEnabled"] = on; f["EmailEnabled"] = email; f["PhoneEnabled"] = phone;
            return Res.True;
        });

        auth.MapPost("/TwoFA/SendOTP", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            bool phone = b.I("MethodType") == 1;
            var to = phone ? m.CellPhone : m.Email;
            if (string.IsNullOrEmpty(to)) return Res.Bad("MethodNotAvailable", phone ? "No mobile phone number is on record." : "No email address is on record.");
            var code = store.NewCode("otp:" + b.S("Feature"), m, 10);
            code.Extra = phone ? "1" : "0";
            api.Outbox.Send(to, phone ? "SMS from CALDAZA" : "Your CALDAZA verification code",
                $"Your CALDAZA verification code is {code.Value}. It expires in 10 minutes. Do not share it.");
            return Res.True;
        });
        auth.MapPost("/TwoFA/VerifyOTP", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var bad = CheckOtp(store, m, b.S("Feature"), b.S("MethodType"), b.S("VerificationCode"));
            if (bad != null) return bad;
            if (b.S("Feature") == "TwoFactorSetup" && m.Mfa is { } f) f[b.I("MethodType") == 1 ? "PhoneVerified" : "EmailVerified"] = true;
            return Res.True;
        });

        auth.MapGet("/Mailbox/UnreadCount", (HttpContext h) => Res.Raw(Api.Me(h).Mail.Count(x => !x.IsRead && !x.IsDeleted && !x.IsPurged).ToString()));

        auth.MapGet("/ContentLibrary/Document/{code}", (HttpContext h, string code) =>
        {
            var d = store.Documents.FirstOrDefault(x => x.S("Code") == code);
            return d == null ? Res.Bad("DocumentNotFound", "The document is not available.") : Res.Pdf(h, d.S("FileName"), Site.Document(d));
        });
    }

    /// <summary>Checks (and uses up) the member's last one-time code of a feature; null when it is right.</summary>
    public static IResult CheckOtp(Store store, Member m, string feature, string method, string value)
    {
        var code = store.Codes.FirstOrDefault(c => c.Purpose == "otp:" + feature && c.EmpId == m.EmpId);
        if (code == null || code.Value != value?.Trim() || method != null && code.Extra != method)
            return Res.Bad("InvalidVerificationCode", "The verification code is not valid.");
        if (code.Expires < DateTime.Now) return Res.Bad("VerificationCodeExpired", "The verification code has expired. Tap resend to get a new one.");
        store.Codes.Remove(code);
        return null;
    }
}
