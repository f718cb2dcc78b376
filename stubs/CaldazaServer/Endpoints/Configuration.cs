// Part of the stand-in for the app's back end: /api/Configuration, /Version, /Cached, /FAQ, /Feedback, /Holiday, the crash log.
using System.Text.Json.Nodes;

namespace CaldazaServer.Endpoints;

public static class Configuration
{
    public static void Map(RouteGroupBuilder anon, RouteGroupBuilder auth, Api api)
    {
        var store = api.Store;

        anon.MapGet("/Configuration/MaintenanceConfig", () => Res.Ok(store.Maintenance));
        anon.MapGet("/Configuration/MobileApplicationSetting", () => Res.Ok(store.MobileApplicationSettings));
        anon.MapGet("/Configuration/MobileAppFlashPageSetting", () => Res.Ok(store.FlashSettings));
        auth.MapGet("/Configuration", () => Res.Ok(store.Configurations)); // also serves "/Configuration/"
        auth.MapGet("/Configuration/PageMaintenanceConfig", () => Res.Ok(new { PageMaintenance = store.PageMaintenance }));
        auth.MapGet("/Configuration/Resource/{key}", (string key) =>
            store.Resources.TryGetValue(key, out var text) ? Res.Str(text) : Res.Bad("ResourceNotFound", "The text " + key + " is not available."));

        auth.MapGet("/Configuration/GetEmailPreferenceTypes", () => Res.Ok(store.EmailPreferenceTypes));
        auth.MapGet("/Configuration/GetUserEmailPreferences", (HttpContext h) =>
        {
            var m = Api.Me(h);
            return Res.Ok(m.EmailPreferences.Select(id => new { EmailPreferenceTypeId = id, IsActive = true, m.EmpId }));
        });
        auth.MapPut("/Configuration/UpdateUserEmailPreferences", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (await Req.Body(h) is not JsonArray list) return Results.Conflict(); // the app reads any answer as done
            foreach (var item in list)
            {
                int id = item.I("EmailPreferenceTypeId");
                if (!store.EmailPreferenceTypes.Any(t => t.I("EmailPreferenceTypeId") == id)) continue;
                m.EmailPreferences.Remove(id);
                if (item.B("IsActive")) m.EmailPreferences.Add(id);
            }
            return Res.True;
        });
        auth.MapGet("/Configuration/MailingPreferenceNotificationTypes", () => Res.Ok(store.MailingPreferenceNotificationTypes));
        auth.MapGet("/Configuration/MailingDeliveryPreferences", (HttpContext h) => Res.Ok(Api.Me(h).MailingDeliveryPreferences));
        auth.MapPost("/Configuration/MailingDeliveryPreferences", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            if (await Req.Body(h) is not JsonArray list) return Results.Conflict(); // the app reads any answer as done
            foreach (var item in list)
            {
                int id = item.I("NotificationTypeId");
                if (!store.MailingPreferenceNotificationTypes.Any(t => t.I("NotificationTypeId") == id)) continue;
                m.MailingDeliveryPreferences.RemoveAll(p => p.NotificationTypeId == id);
                m.MailingDeliveryPreferences.Add(new MailingDelivery { NotificationTypeId = id, IsElectronicDelivery = item.B("IsElectronicDelivery"), IsUSMail = item.B("IsUSMail") });
            }
            return Res.True;
        });

        // The app's version against the minimum and stable versions the fund supports.
        anon.MapPost("/Version/VerifyAppVersion", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            Version.TryParse(b?.S("versionNumber"), out var v);
            if (v == null || v < Version.Parse(store.MinimumAppVersion))
                return Res.Bad("invalid_minimum_version", $"This version of the app is no longer supported. Please update to version {store.StableAppVersion}.");
            if (v < Version.Parse(store.StableAppVersion))
                return Res.Bad("invalid_stable_version", $"A new version ({store.StableAppVersion}) of the app is available.");
            return Res.True;
        });

        auth.MapGet("/Cached/NotificationTypes", () => Res.Ok(store.NotificationTypes));
        auth.MapGet("/Cached/Disclaimer", () => Results.Text(store.Disclaimer, "text/html; charset=utf-8"));

        auth.MapGet("/FAQ/FAQCategory", () => Res.Ok(store.FaqCategories));
        auth.MapGet("/FAQ/FAQSubCategory/{categoryId:int}", (int categoryId) =>
            Res.Ok(store.Faqs.Where(f => f.CategoryId == categoryId).Select(f => new { f.FaqId, Description = f.Question })));
        auth.MapGet("/FAQ/FAQList", () => Res.Ok(store.Faqs));

        auth.MapGet("/Feedback/FeedBackTypeList", () => Res.Ok(store.FeedbackTypes));
        auth.MapPost("/Feedback/InsertFeedBack", async (HttpContext h) =>
        {
            var b = await Req.Body(h) as JsonObject;
            int rating = b?.I("Rating") ?? 0;
            if (rating < 1 || rating > 5 || string.IsNullOrWhiteSpace(b.S("FeedBackComment"))) return Results.Conflict(); // the app reads any answer as done
            var entry = (JsonObject)b.DeepClone();
            entry["EmpId"] = Api.Me(h).EmpId;
            entry["ReceivedDate"] = DateTime.Now;
            store.Feedback.Add(entry);
            return Res.True;
        });

        auth.MapGet("/Holiday/Holidays", () => Res.Ok(store.Holidays));

        anon.MapGet("/Cached/NeedHelp", () => Res.Ok(store.NeedHelp.Select(q => new { FaqId = q.I("Id"), Question = q.S("Question"), Answer = q.S("Answer") })));

        anon.MapPost("/jsnlog.logger", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            if (b == null) return Results.BadRequest();
            store.CrashLogs.Add(b);
            return Results.Ok();
        });
    }
}
