// Part of the stand-in for the app's back end: /api/Claims, /Eligibility, /Retirement, /Referral, /Benefits, /Notification, /TwoFA.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CaldazaServer.Endpoints;

public static class Health
{
    public static void Map(RouteGroupBuilder auth, Api api)
    {
        var store = api.Store;
        IResult NotYours() => Results.StatusCode(403);

        auth.MapGet("/Claims/Employee", (HttpContext h) => Api.Own(h, h.Q("empId")) ? Res.Ok(Api.Me(h).Claims) : NotYours());

        // EOB: with the CHC vendor on, a link to the document; otherwise it is mailed.
        auth.MapPost("/Claims/EOB", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var claim = m.Claims.FirstOrDefault(c => c.S("ClaimId") == b.S("ClaimNumber"));
            if (claim == null) return Res.Bad("ClaimNotFound", "The claim was not found.");
            if (claim.S("ClaimStatus") == "Pending") return Res.Bad("EobNotAvailable", "The explanation of benefits is available once the claim is processed.");
            var vendor = store.Config("EOB_VENDOR");
            bool chc = vendor != null && JsonNode.Parse(vendor.CurrentSetting)?["chc"]?.GetValue<bool>() == true;
            if (chc && b.B("IsCHCEnabled"))
            {
                var code = store.NewCode("eob", m, 60, 12);
                code.Extra = claim.S("ClaimId");
                return Res.Str($"{api.BaseUrl}eob/{code.Value}.pdf");
            }
            api.Outbox.Send(m.UserName, "Explanation of Benefits for claim " + claim.S("ClaimId"), string.Join("\n", EobLines(m, claim)));
            return Res.Str("Success");
        });

        auth.MapGet("/Eligibility/Employee", (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (!Api.Own(h, h.Q("empId"))) return NotYours();
            if (m.Eligibility == null) return Res.Null;
            var e = (JsonObject)m.Eligibility.DeepClone();
            var deps = new JsonArray(store.Family(m).Where(d => d.PersonTypes.Contains("Dependent")).Select(d => (JsonNode)new JsonObject
            {
                ["FullName"] = d.FullName, ["EmpId"] = d.EmpId, ["IsEligible"] = d.Eligibility?["IsEligible"]?.GetValue<bool>() ?? false,
                ["DependentStatusName"] = d.Eligibility?["IsEligible"]?.GetValue<bool>() == true ? "Eligible" : "Ineligible",
                ["InEligibilityReason"] = d.Eligibility?["InEligibilityReason"]?.ToString() ?? "",
            }).ToArray());
            e["Dependants"] = deps;
            e["DependantsDisplay"] = deps.DeepClone();
            e["ShowNotificationPremium"] = m.Statements.Any(s => s.PaymentDueDate < DateTime.Today && store.StatusOf(m, s) == "");
            return Res.Ok(e);
        });
        auth.MapGet("/Eligibility/DependentEmployee", (HttpContext h) =>
            !Api.Own(h, h.Q("empId")) ? NotYours() : Api.Me(h).Eligibility is { } e ? Res.Ok(e) : Res.Null);

        auth.MapGet("/Retirement/Employee", (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (!Api.Own(h, h.Q("empId"))) return NotYours();
            if (m.Pension == null) return Res.Null;
            var p = (JsonObject)m.Pension.DeepClone();
            var years = Years(m);
            p["TotalHours"] = m.WorkHistory.Sum(w => w.Hours);
            p["PensionCreditYears"] = years.Count(y => y.Hours >= 400);
            p["HealthHours"] = "0";
            p["HealthYears"] = "0";
            return Res.Ok(p);
        });
        auth.MapGet("/Retirement/AnnualBenefitSummary", (HttpContext h) =>
        {
            int qualifying = 0;
            return Res.Ok(Years(Api.Me(h)).Select(y => new
            {
                PlanYear = y.Year, Hours = y.Hours, RetireeHealthHours = y.Hours, RetireeHealthYears = y.Hours >= 400 ? ++qualifying : qualifying,
                PensionCredit = y.Hours >= 1000 ? 1m : y.Hours >= 400 ? 0.5m : 0m,
            }));
        });

        auth.MapGet("/Referral/GetReferrals", (HttpContext h) => Res.Ok(Api.Me(h).Referrals));
        auth.MapGet("/Referral/ReferralPDF/{code}/{empId}", (HttpContext h, string code, string empId) =>
        {
            var m = Api.Me(h);
            var r = m.Referrals.FirstOrDefault(x => x.S("ReferralCode") == code && x.S("EmpID") == empId);
            if (r == null) return Res.Bad("ReferralNotFound", "Referral code is invalid");
            bool issued = r.S("Status") == "ISSUED";
            return Res.Pdf(h, $"Referral_{code}.pdf", Pdf.Make(issued ? "Referral Letter" : "Referral Denial Letter", new[]
            {
                $"Member: {m.FullName}   MPID: {m.MPID}", $"Patient: {r.S("PatientName")}", $"Referral code: {code}",
                $"Referred by: {r.S("ProviderFrom")}", $"Referred to: {r.S("ProviderTo")} ({r.S("Specialty")})",
                $"Date referred: {Dates.Us(r.D("DateReferred"))}",
                issued ? "Your referral has been issued. Please bring this letter to your appointment." : $"Your referral was denied. Reason: {r.S("DenialReason")}",
            }));
        });

        auth.MapGet("/Benefits/BenefitIDCardHtmlV2/{empId}", (HttpContext h, string empId) =>
        {
            var m = Api.Me(h);
            if (!Api.Own(h, empId)) return NotYours();
            if (m.Eligibility?["IsEligible"]?.GetValue<bool>() != true)
                return Res.Bad("BenefitIdCardIneligible", "An identification card is only available for a participant who is currently eligible");
            if (m.BenefitIdCards.Count == 0)
                return Res.Bad("BenefitIdCard", "Benefit card is only available for participants enrolled in Anthem Blue Cross PPO");
            return Res.Ok(m.BenefitIdCards);
        });
        auth.MapPost("/Benefits/BenefitIDCardPDFV2", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var ids = (await Req.Body(h) as JsonArray ?? new JsonArray()).Select(c => c.S("BenefitIdCardId")).ToHashSet();
            // No card chosen (a dependant or beneficiary downloads directly): all of the member's cards.
            var cards = m.BenefitIdCards.Where(c => (ids.Count == 0 || ids.Contains(c.S("BenefitIdCardId"))) && !c.B("IsEnrolledInMA")).ToList();
            if (cards.Count == 0) return Results.NotFound(); // the app reads any answer as a PDF
            return Res.Pdf(h, "BenefitIDCard.pdf", Pdf.Make("Benefit ID Card", cards.SelectMany(c => new[]
            {
                $"Name: {c.S("FullName")}", $"Member ID: {c.S("MemberId")}   Group: {c.S("GroupNumber")}", $"Plan: {c.S("PlanName")}",
                $"Participant: {m.FullName}   MPID: {m.MPID}", "",
            })));
        });

        auth.MapGet("/Notification/Employee", (HttpContext h) =>
            Api.Own(h, h.Q("empId")) ? Res.Ok(Api.Me(h).Notifications.OrderByDescending(n => n.CreatedDate)) : NotYours());
        auth.MapPut("/Notification/UpdateNotification", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (await Req.Body(h) is not JsonArray list) return Results.Conflict(); // the app reads any answer as done
            foreach (var item in list)
                if (m.Notifications.FirstOrDefault(n => n.Id == item.I("Id")) is { } n) n.IsRead = item.B("IsRead");
            return Res.True;
        });

        auth.MapGet("/TwoFA/Get2FASettingsPageAccessible", (HttpContext h) => Res.Raw(Api.Me(h).Mfa != null ? "true" : "false"));
    }

    static List<(int Year, decimal Hours)> Years(Member m) =>
        m.WorkHistory.GroupBy(w => w.ToDate.Year).OrderBy(g => g.Key).Select(g => (g.Key, g.Sum(w => w.Hours))).ToList();

    public static IEnumerable<string> EobLines(Member m, JsonObject claim) => new[]
    {
        $"Explanation of Benefits - claim {claim.S("ClaimId")}", $"Member: {m.FullName}   MPID: {m.MPID}", $"Patient: {claim.S("PatientName")}",
        $"Provider: {claim.S("ProviderName")}", $"Date of service: {Dates.Us(claim.D("FormattedServiceDate"))}",
        $"Billed: {claim.S("BilledAmount")}   Plan paid: {claim.S("PaidAmount")}   You owe: {claim.S("PatientResponsibility")}", "This is not a bill.",
    };
}
