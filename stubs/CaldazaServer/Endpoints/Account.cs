// Part of the stand-in for the app's back end: /api/Account (profile, address, password and username recovery).
namespace CaldazaServer.Endpoints;

public static class Account
{
    public static void Map(RouteGroupBuilder anon, RouteGroupBuilder auth, Api api)
    {
        var store = api.Store;
        MapSignup(anon, api);

        auth.MapGet("/Account/Address", (HttpContext h) => Api.Me(h).Address is { } a ? Res.Ok(a) : Res.Null);

        auth.MapGet("/Account/EmployeeInfo", (HttpContext h) =>
        {
            var m = Api.Me(h);
            return Res.Ok(new { m.FullName, m.FirstName, m.LastName, m.MPID, m.EmpId, DateOfBirthFormat = Dates.Us(m.DOB), Email = m.UserName, m.CellPhone });
        });

        anon.MapGet("/Account/CheckMaintenanceActive", () =>
            Res.Ok(new { IsMaintenanceActive = store.Maintenance.IsActive && store.Maintenance.IsPDBActive, store.Maintenance.MaintenanceMessage }));

        anon.MapGet("/Account/EmailByVerificationCode", (HttpContext h) =>
        {
            var code = store.FindCode("temp", h.Q("Code"));
            var m = code == null ? null : store.ByEmpId(code.EmpId);
            return m == null ? Res.Bad("InvalidCode", "The verification code is invalid or has expired. Please sign in again.") : Res.Str(m.UserName);
        });

        auth.MapPost("/Account/AuditPageVisit", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            store.PageVisits.Add((Api.Me(h).EmpId, b.S("VisitType"), DateTime.Now));
            return Res.True;
        });

        // Change username from the signed-out side, step 1: who is this? (no 400 here: the app can't read it; a 404 gets its "went wrong" alert)
        anon.MapPost("/Account/ValidateUser", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.Identify(b.S("LastName"), b.D("DOB_DateTime"), b.S("SSN"));
            return m?.UserName == null ? Results.NotFound() : Res.Str(m.UserId);
        });

        anon.MapPost("/Account/ValidateUserForForgotUserName", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.Identify(b.S("LastName"), b.D("DOB"), b.S("SSN"));
            if (m == null) return Res.Bad("UserNotFound", "We could not find a member with the last name, date of birth and SSN you entered.");
            if (m.UserName == null) return Res.Bad("UserNotRegistered", "You have not registered for the member portal yet. Please sign up first.");
            api.Outbox.Send(m.UserName, "Your CALDAZA username", $"Hello {m.FullName},\n\nYour registered username is: {m.UserName}\n\nIf you did not ask for this, please call the Participant Services Center.");
            return Res.Str(m.UserName);
        });

        anon.MapPost("/Account/ForgotPassword", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.ByUserName(b.S("Email"));
            if (m == null) return Res.Bad("EmailNotFound", "The email address you entered is not registered.");
            var code = store.NewCode("reset", m, store.ResetCodeMinutes);
            api.Outbox.Send(m.UserName, "CALDAZA password reset verification code",
                $"Hello {m.FullName},\n\nYour verification code is: {code.Value}\nIt expires in {store.ResetCodeMinutes} minutes.\nEnter it in the app with your new password, date of birth and SSN.");
            return Res.Str(store.ResetCodeMinutes.ToString());
        });

        anon.MapPost("/Account/ResetPasswordByUserInfo", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.ByUserName(b.S("Email"));
            var code = store.FindCode("reset", b.S("VerificationCode"));
            if (m == null || code == null || code.EmpId != m.EmpId) return Res.Bad("InvalidCode", "The verification code is invalid or has expired.");
            var ssn = new string((b.S("SSN") ?? "").Where(char.IsDigit).ToArray());
            if (m.SSN.Replace("-", "") != ssn || b.D("DOB") is { } dob && dob.Date != m.DOB.Date)
                return Res.Bad("UserInfoMismatch", "The date of birth or SSN does not match our records.");
            if (b.S("Password") != b.S("ConfirmPassword")) return Res.Bad("PasswordMismatch", "The passwords do not match.");
            if (!Store.IsStrongPassword(b.S("Password"))) return Res.Bad("WeakPassword", "The password must have at least 8 characters with upper and lower case letters, a number and a special character.");
            m.Password = b.S("Password");
            m.TempPassword = false;
            store.Codes.Remove(code);
            api.Outbox.Send(m.UserName, "Your CALDAZA password was changed", $"Hello {m.FullName},\n\nYour password was reset. If you did not do this, call the Participant Services Center.");
            return Res.True;
        });

        // Temporary password replaced at first sign-in (code from the identity server's TempPassword answer); no 400: the app reads any answer as done.
        anon.MapPost("/Account/ChangePassword", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var code = store.FindCode("temp", b.S("Code"));
            var m = code == null ? null : store.ByEmpId(code.EmpId);
            if (m == null || !string.Equals(m.UserName, b.S("Email")?.Trim(), StringComparison.OrdinalIgnoreCase))
                return Results.NotFound();
            if (m.Password != b.S("OldPassword")) return Results.Conflict();
            if (b.S("NewPassword") != b.S("ConfirmPassword") || !Store.IsStrongPassword(b.S("NewPassword")))
                return Results.Conflict();
            m.Password = b.S("NewPassword");
            m.TempPassword = false;
            store.Codes.Remove(code);
            return Res.True;
        });

        // A verification link for a new username (e-mail); following it (web site) makes the change.
        anon.MapPost("/Account/AddVerificationEmail", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.ByUserId(b.S("UserId"));
            var email = b.S("Email")?.Trim().ToLowerInvariant();
            // the app reads any answer it gets back as done: refusals are statuses it alerts on
            if (m == null) return Results.NotFound();
            if (string.IsNullOrEmpty(email) || store.ByUserName(email) is { } other && other != m) return Results.Conflict();
            var code = store.NewCode("email", m, 24 * 60, 8);
            code.Email = email;
            code.UpdateEmailInOPUS = b.B("UpdateEmailInOPUS");
            code.Extra = b.S("OPUSEmailId");
            api.Outbox.Send(email, "Verify your new CALDAZA username",
                $"Hello {m.FullName},\n\nTo make {email} your username, open this link:\n{api.BaseUrl}account/verify-email?code={code.Value}\n\nVerification code: {code.Value} (valid 24 hours).");
            return Res.True;
        });

        // Signed-in password change, with a one-time code when the member has multi-factor authentication.
        auth.MapPost("/Account/ChangeUserPassword", async (HttpContext h) =>
        {
            var m = Api.Me(h);
            var b = await Req.Body(h);
            var pw = b?.S("NewPassword");
            if (b?.S("OldPassword") != m.Password) return Res.Bad("InvalidOldPassword", "The old password is not correct.");
            if (!Store.IsStrongPassword(pw))
                return Res.Bad("PasswordRequirements", "The new password must be at least 8 characters long and contain an uppercase letter, a lowercase letter, a number and a special character.");
            if (pw != b.S("ConfirmPassword")) return Res.Bad("PasswordMismatch", "The passwords do not match.");
            if (pw == m.Password) return Res.Bad("SamePassword", "The new password must be different from your current password.");
            if (m.Mfa != null)
            {
                if (string.IsNullOrWhiteSpace(b.S("VerificationCode"))) return Res.Bad("VerificationCodeRequired", "A verification code is required.");
                if (Features.CheckOtp(store, m, "ChangePassword", b.S("MethodType"), b.S("VerificationCode")) is { } bad) return bad;
            }
            m.Password = pw;
            api.Outbox.Send(m.UserName, "Your CALDAZA password was changed", $"Hello {m.FullName},\n\nYour password was changed. If you did not do this, call the Participant Services Center.");
            return Res.True;
        });

        auth.MapPost("/Account/EmailVerifyFromOPUSForChangeUserName", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = Api.Me(h);
            var email = b.S("Email")?.Trim();
            if (store.ByUserName(email) != null) return Res.Bad("UserAlreadyExists", "This email address is already used as a username.");
            if (string.IsNullOrEmpty(m.OpusEmail)) return Res.Bad("EmailNotFoundFromOPUS", "There is no email address in CALDAZA's records.");
            if (!string.Equals(m.OpusEmail, email, StringComparison.OrdinalIgnoreCase)) return Res.Bad("EmailNotMatchedFromOPUS", m.OpusEmail);
            return Res.Str("verifcation-success");
        });
    }

    /// <summary>Sign-up: the member is found by last name, DOB and SSN, gets a mailed code, then a login.</summary>
    static void MapSignup(RouteGroupBuilder anon, Api api)
    {
        var store = api.Store;
        anon.MapPost("/Account/ValidateUserForSignup", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.Identify(b?.S("LastName"), b?.D("DOB_DateTime"), b?.S("SSN"));
            if (m == null) return Res.Bad("UserNotFound", "We could not find a member with these details.");
            return m.UserName != null ? Res.Bad("UserAlreadyExists", "You are already registered. Please sign in or use Forgot password.") : Res.True;
        });

        anon.MapPost("/Account/Register", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var m = store.Identify(b?.S("LastName"), b?.D("DOB_DateTime"), b?.S("SSN"));
            var email = b?.S("Email")?.Trim().ToLowerInvariant();
            if (m == null) return Res.Bad("UserNotFound", "We could not find a member with these details.");
            if (m.UserName != null) return Res.Bad("UserAlreadyExists", "You are already registered. Please sign in or use Forgot password.");
            if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Res.Bad("InvalidEmail", "Please enter a valid email address.");
            if (store.ByUserName(email) != null) return Res.Bad("UserAlreadyExists", "This email address is already in use.");
            if (!b.B("UpdateEmailInOPUS"))
            {
                if (string.IsNullOrEmpty(m.OpusEmail)) return Res.Bad("EmailNotFoundFromOPUS", "There is no email address in CALDAZA's records.");
                if (!string.Equals(m.OpusEmail, email, StringComparison.OrdinalIgnoreCase)) return Res.Bad("EmailNotMatchedFromOPUS", m.OpusEmail);
            }
            else m.OpusEmail = email;
            var code = store.NewCode("signup", m, store.ResetCodeMinutes);
            code.Email = email;
            api.Outbox.Send(email, "Complete your CALDAZA registration",
                $"Hello {m.FullName},\n\nYour verification code is: {code.Value}\nIt expires in {store.ResetCodeMinutes} minutes. Enter it in the app (Sign Up - Step 3, or Verify Code on the sign-in page) with a password.");
            return Res.Str(store.ResetCodeMinutes.ToString());
        });

        anon.MapPost("/Account/CompleteRegistration", async (HttpContext h) =>
        {
            var b = await Req.Body(h);
            var email = b?.S("Email")?.Trim();
            var code = store.FindCode("signup", b?.S("VerificationCode"));
            var m = code == null || !string.Equals(code.Email, email, StringComparison.OrdinalIgnoreCase) ? null : store.ByEmpId(code.EmpId);
            if (m == null || m.UserName != null) return Res.Bad("InvalidVerificationCode", "The verification code is invalid or has expired.");
            if (b.S("Password") != b.S("ConfirmPassword")) return Res.Bad("PasswordsNotMatching", "The passwords do not match.");
            if (!Store.IsStrongPassword(b.S("Password"))) return Res.Bad("WeakPassword", "The password must have at least 8 characters with upper and lower case letters, a number and a special character.");
            if (store.ByUserName(code.Email) != null) return Res.Bad("UserAlreadyExists", "This email address is already in use.");
            m.UserName = code.Email;
            m.Password = b.S("Password");
            store.Codes.Remove(code);
            api.Outbox.Send(m.UserName, "Welcome to the CALDAZA member portal", $"Hello {m.FullName},\n\nYour registration is complete. Your username is {m.UserName}.");
            return Res.True;
        });
    }

    /// <summary>Applies a username change whose verification code was mailed (the web site's verify page).</summary>
    public static string VerifyEmail(Api api, string value)
    {
        var code = api.Store.FindCode("email", value);
        var m = code == null ? null : api.Store.ByEmpId(code.EmpId);
        if (m == null) return null;
        if (api.Store.ByUserName(code.Email) is { } other && other != m) return null;
        m.UserName = code.Email;
        if (code.UpdateEmailInOPUS || string.IsNullOrEmpty(m.OpusEmail)) m.OpusEmail = code.Email;
        api.Store.Codes.Remove(code);
        return code.Email;
    }
}
