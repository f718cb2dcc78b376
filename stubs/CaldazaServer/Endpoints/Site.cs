// Part of the stand-in for the app's back end: the fund's web site under WebHomeUrl (pages, PDFs, the add-payment-method forms).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CaldazaServer.Endpoints;

public static class Site
{
    public static byte[] Document(JsonObject d) =>
        Pdf.Make(d.S("Title"), (d["Lines"] as JsonArray ?? new JsonArray()).Select(l => l.ToString()));

    public static void Map(WebApplication app, Api api)
    {
        var store = api.Store;

        app.MapGet("/", () => Res.Html("<h1>CALDAZA Member Portal</h1><p>Welcome to the fund's web site.</p><ul>"
            + string.Concat(store.SitePages.Select(p => $"<li><a href=\"{api.BaseUrl}{p.S("Path")}\">{Res.Enc(p.S("Title"))}</a></li>"))
            + string.Concat(store.Documents.Where(d => d.S("Path") != null).Select(d => $"<li><a href=\"{api.BaseUrl}{d.S("Path").TrimStart('/')}\">{Res.Enc(d.S("Title"))}</a></li>"))
            + "</ul>", "CALDAZA"));

        app.MapGet("/account/verify-email", (HttpContext h) => Account.VerifyEmail(api, h.Q("code")) is { } email
            ? Res.Html($"<h1>Email verified</h1><p>Your username is now {Res.Enc(email)}. Sign in with it in the app.</p>", "Email verified")
            : Res.Html("<h1>Link not valid</h1><p>This verification link is invalid or has expired.</p>", "Link not valid"));

        app.MapGet("/eob/{code}.pdf", (HttpContext h, string code) =>
        {
            var c = store.FindCode("eob", code);
            var m = c == null ? null : store.ByEmpId(c.EmpId);
            var claim = m?.Claims.FirstOrDefault(x => x.S("ClaimId") == c.Extra);
            return claim == null ? Results.NotFound() : Res.Pdf(h, $"{c.Extra}.pdf", Pdf.Make("Explanation of Benefits", Health.EobLines(m, claim)));
        });

        app.MapMethods("/mobile/{form}.html", new[] { "GET", "POST" }, async (HttpContext h, string form) =>
        {
            var kind = form switch { "AddCreditCard" => "creditcard", "AddBankAccount" => "bankaccount", "AddPayPalAccount" => "paypal", _ => null };
            if (kind == null) return Results.NotFound();
            var v = h.Request.HasFormContentType ? (await h.Request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString())
                : h.Request.Query.ToDictionary(f => f.Key, f => f.Value.ToString());
            if (h.Request.Method == "GET") return FormPage(kind, form, v, null, null);
            if (v.GetValueOrDefault("action") == "Cancel")
                return Res.Html("<p>Cancelled.</p>" + Callback(new JsonObject { ["CallBackType"] = "pagecancel", ["PaymentMethodType"] = kind }), "Cancelled");
            var member = api.Identity.Validate(v.GetValueOrDefault("code")) is { } p ? store.ByUserId(p["sub"]?.ToString()) : null;
            var (errors, method) = Check(kind, v, member);
            if (errors.Count > 0)
                return FormPage(kind, form, v, errors.Select(e => e.Text).ToList(),
                    new JsonObject { ["CallBackType"] = "alert", ["PaymentMethodType"] = kind, ["Message"] = errors[0].Code });
            var token = "tok_" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
            store.PaymentTokens[token] = new PaymentToken { EmpId = member.EmpId, Method = method };
            string Field(string k) => Clean(v.GetValueOrDefault(k));
            var cb = new JsonObject
            {
                ["CallBackType"] = "success", ["PaymentMethodType"] = kind, ["Token"] = token, ["NickName"] = Field("NickName"), ["isDefault"] = Checked(v, "IsDefault"),
                ["StreetAddress"] = Field("StreetAddress"), ["Locality"] = Field("Locality"), ["Region"] = Field("Region"), ["CountryName"] = Field("CountryName"), ["PostalCode"] = Field("PostalCode"),
            };
            return Res.Html($"<h1>Account details verified</h1><p>{Res.Enc(method.NickName)} ({Res.Enc(method.AccountNumber)}) is being added to your payment accounts.</p>" + Callback(cb), "Verified");
        });

        app.MapGet("/{**path}", (HttpContext h, string path) =>
        {
            var doc = store.Documents.FirstOrDefault(d => string.Equals(d.S("Path")?.TrimStart('/'), Uri.UnescapeDataString(path ?? ""), StringComparison.OrdinalIgnoreCase));
            if (doc != null) return Res.Pdf(h, doc.S("FileName"), Document(doc));
            var page = store.SitePages.FirstOrDefault(p => string.Equals(p.S("Path"), path, StringComparison.OrdinalIgnoreCase));
            return page == null ? Results.NotFound() : Res.Html($"<h1>{Res.Enc(page.S("Title"))}</h1>\n{page.S("Html")}", page.S("Title"));
        });
    }

    static string Clean(string s) => Regex.Replace(s ?? "", "[\"'\\\\<>&\\p{C}]", "").Trim();
    static bool Checked(Dictionary<string, string> v, string k) => new[] { "true", "on", "yes", "1", "checked" }.Contains(v.GetValueOrDefault(k)?.Trim().ToLowerInvariant());

    static string Callback(JsonObject o) => $"\n<script>invokeCSharpAction('{o.ToJsonString(Res.Json)}')</script>";

    static readonly (string Kind, string Name, string Label, string Type)[] Fields =
    {
        ("creditcard", "CardholderName", "Name on card", "text"), ("creditcard", "CardNumber", "Card number", "text"),
        ("creditcard", "ExpirationMonth", "Expiration month (MM)", "text"), ("creditcard", "ExpirationYear", "Expiration year (YYYY)", "text"),
        ("creditcard", "SecurityCode", "Security code (CVV)", "text"),
        ("bankaccount", "FirstName", "Account holder first name", "text"), ("bankaccount", "LastName", "Account holder last name", "text"),
        ("bankaccount", "RoutingNumber", "Routing number (9 digits)", "text"), ("bankaccount", "AccountNumber", "Account number", "text"),
        ("bankaccount", "ConfirmAccountNumber", "Confirm account number", "text"), ("bankaccount", "AccountType", "Account type (Checking or Savings)", "text"),
        ("bankaccount", "OwnershipType", "Ownership type (Personal or Business)", "text"),
        ("paypal", "NameOnAccount", "Name on PayPal account", "text"), ("paypal", "EmailAddress", "PayPal email address", "text"),
        ("card+bank", "StreetAddress", "Billing street address", "text"), ("card+bank", "Locality", "City", "text"),
        ("card+bank", "Region", "State (2 letters)", "text"), ("card+bank", "PostalCode", "ZIP code", "text"), ("card+bank", "CountryName", "Country", "text"),
        ("all", "NickName", "Nickname for this account", "text"), ("all", "IsDefault", "Make this my default payment account", "checkbox"),
        ("bankaccount", "Authorize", "I authorize CALDAZA to debit this account for my premium payments", "checkbox"),
    };

    static IResult FormPage(string kind, string form, Dictionary<string, string> v, List<string> errors, JsonObject callback)
    {
        string title = kind switch { "creditcard" => "Add a Credit/Debit Card", "bankaccount" => "Add a Bank Account", _ => "Add a PayPal Account" };
        var keep = new[] { "code", "mname", "baseurl", "device", "env" };
        var html = new System.Text.StringBuilder($"<h1>{title}</h1>\n");
        if (kind == "paypal") html.Append($"<p>PayPal ({Res.Enc(v.GetValueOrDefault("env") ?? "sandbox")}): enter the PayPal account to link.</p>\n");
        if (errors != null) html.Append("<ul class=\"errors\">").Append(string.Concat(errors.Select(e => $"<li>{Res.Enc(e)}</li>"))).Append("</ul>\n");
        html.Append($"<form method=\"post\" action=\"/mobile/{form}.html\">\n");
        foreach (var k in keep.Where(v.ContainsKey)) html.Append($"<input type=\"hidden\" name=\"{k}\" value=\"{Res.Enc(v[k])}\">\n");
        foreach (var f in Fields.Where(f => f.Kind == kind || f.Kind == "all" || f.Kind == "card+bank" && kind != "paypal"))
        {
            var value = f.Name is "CardNumber" or "SecurityCode" or "AccountNumber" or "ConfirmAccountNumber" ? "" : v.GetValueOrDefault(f.Name) ?? (f.Name == "CountryName" ? "US" : "");
            html.Append(f.Type == "checkbox"
                ? $"<label><input type=\"checkbox\" name=\"{f.Name}\" value=\"true\"{(Checked(v, f.Name) ? " checked" : "")}> {Res.Enc(f.Label)}</label>\n"
                : $"<label>{Res.Enc(f.Label)} <input type=\"text\" name=\"{f.Name}\" value=\"{Res.Enc(value)}\"></label>\n");
        }
        html.Append("<button type=\"submit\" name=\"action\" value=\"Save\">Save</button>\n<button type=\"submit\" name=\"action\" value=\"Cancel\">Cancel</button>\n</form>");
        if (callback != null) html.Append(Callback(callback));
        return Res.Html(html.ToString(), title);
    }

    static readonly Dictionary<string, string> Messages = new()
    {
        ["reqnumber"] = "Card number is required", ["reqcvv"] = "Security code is required", ["reqexpirationMonth"] = "Expiration month is required",
        ["reqexpirationYear"] = "Expiration year is required", ["number"] = "Provide a valid card number", ["cvv"] = "Provide a valid security code",
        ["expirationMonth"] = "Provide a valid Month", ["expirationYear"] = "Provide a valid year", ["postalcode"] = "Zip Code is required",
        ["cardname"] = "Card holder name is required", ["nickname"] = "Nickname is required", ["streetaddress"] = "Street name is required",
        ["city"] = "City name is required", ["state"] = "Select State", ["alphanumeric"] = "Enter only alphanumeric characters",
        ["alpha"] = "Enter only alphabets", ["numeric"] = "Enter only numbers", ["nicknamealready"] = "Nickname already present",
        ["noofcharacter"] = "Nickname should be less than 50 characters", ["restrictedcard"] = "DinersClubs, JCBs and Maestro card types are restricted",
        ["validpostalcode"] = "Provide a valid postal code", ["invalidcode"] = "Invalid user", ["firstname"] = "First name is required",
        ["lastname"] = "Last name is required", ["routingnumber"] = "Routing number is required", ["accountnumber"] = "Account number is required",
        ["confirmaccountnumber"] = "Confirm account number is required", ["accounttype"] = "Select account type", ["ownershipType"] = "Select ownership type",
        ["IAgreee"] = "Please confirm authorization", ["billingstreetaddress"] = "Street name is required", ["billingextendedaddress"] = "City name is required",
        ["billingregion"] = "State is required", ["billingcountry"] = "Country is required", ["billingpostalcode"] = "Zip Code is required",
        ["numbermissmatch"] = "Account numbers are not matching", ["numberlengthmissmatch"] = "Account numbers length are not matching",
        ["invaliddetails"] = "Invalid data detected. Please check your entries and try again", ["validroutingnumber"] = "Provide a valid routing number",
        ["validaccountnumber"] = "Provide a valid account number", ["nameonAccount"] = "Account name is required", ["emailaddress"] = "Email address is required",
    };

    static bool Luhn(string digits)
    {
        int sum = 0;
        for (int i = 0; i < digits.Length; i++)
        {
            int d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
            sum += d;
        }
        return sum % 10 == 0;
    }

    static bool Aba(string r) => Regex.IsMatch(r, @"^\d{9}$")
        && (3 * (r[0] + r[3] + r[6] - 3 * '0') + 7 * (r[1] + r[4] + r[7] - 3 * '0') + (r[2] + r[5] + r[8] - 3 * '0')) % 10 == 0;

    static string Brand(string n) =>
        Regex.IsMatch(n, "^4") ? "Visa" : Regex.IsMatch(n, "^(5[1-5]|2(2[2-9]|[3-6]|7[01]|720))") ? "MasterCard"
        : Regex.IsMatch(n, "^3[47]") ? "American Express" : Regex.IsMatch(n, "^(6011|65|64[4-9])") ? "Discover"
        : Regex.IsMatch(n, "^(30[0-5]|36|38|39|35(2[89]|[3-8])|5018|5020|5038|5893|6304|6759|676[1-3])") ? "Restricted" : "Other";

    /// <summary>Checks what was typed; returns the failures (code for the app, text for the page) or the method to issue a token for.</summary>
    static (List<(string Code, string Text)> Errors, PaymentMethod Method) Check(string kind, Dictionary<string, string> v, Member member)
    {
        var codes = new List<string>();
        string Field(string k) => v.GetValueOrDefault(k)?.Trim() ?? "";
        void Need(bool ok, string code) { if (!ok && !codes.Contains(code)) codes.Add(code); }
        bool Alpha(string s) => Regex.IsMatch(s, @"^[A-Za-z][A-Za-z .'-]*$");
        if (member == null) codes.Add(kind == "bankaccount" ? "invalidcode" : "invaliddetails");
        var method = new PaymentMethod { Status = "Active" };

        if (kind == "creditcard")
        {
            var number = Regex.Replace(Field("CardNumber"), @"[\s-]", "");
            Need(number != "", "reqnumber"); Need(Field("SecurityCode") != "", "reqcvv");
            Need(Field("ExpirationMonth") != "", "reqexpirationMonth"); Need(Field("ExpirationYear") != "", "reqexpirationYear");
            if (number != "")
            {
                Need(Regex.IsMatch(number, @"^\d{13,19}$") && Luhn(number), "number");
                Need(Brand(number) != "Restricted", "restrictedcard");
            }
            if (Field("SecurityCode") != "") Need(Regex.IsMatch(Field("SecurityCode"), Brand(number) == "American Express" ? @"^\d{4}$" : @"^\d{3}$"), "cvv");
            int.TryParse(Field("ExpirationMonth"), out var month);
            int.TryParse(Field("ExpirationYear"), out var year);
            if (year is > 0 and < 100) year += 2000;
            if (Field("ExpirationMonth") != "") Need(month is >= 1 and <= 12, "expirationMonth");
            if (Field("ExpirationYear") != "")
            {
                Need(year >= DateTime.Today.Year && year <= DateTime.Today.Year + 20, "expirationYear");
                Need(!(year == DateTime.Today.Year && month is >= 1 and <= 12 && month < DateTime.Today.Month), "expirationMonth");
            }
            Need(Field("CardholderName") != "", "cardname");
            if (Field("CardholderName") != "") Need(Alpha(Field("CardholderName")), "alpha");
            Need(Field("PostalCode") != "", "postalcode");
            Need(Field("StreetAddress") != "", "streetaddress"); Need(Field("Locality") != "", "city"); Need(Field("Region") != "", "state");
            method.PaymentType = "CreditCard"; method.CardType = Brand(number); method.AccountHolderName = Field("CardholderName");
            method.AccountNumber = "XXXX-XXXX-XXXX-" + (number.Length >= 4 ? number[^4..] : number);
            method.ExpirationDate = $"{month:D2}/{year}";
        }
        else if (kind == "bankaccount")
        {
            Need(Field("FirstName") != "", "firstname"); Need(Field("LastName") != "", "lastname");
            if (Field("FirstName") != "" && Field("LastName") != "") Need(Alpha(Field("FirstName")) && Alpha(Field("LastName")), "alpha");
            Need(Field("RoutingNumber") != "", "routingnumber"); Need(Field("AccountNumber") != "", "accountnumber");
            Need(Field("ConfirmAccountNumber") != "", "confirmaccountnumber");
            if (Field("RoutingNumber") != "") Need(Aba(Field("RoutingNumber")), "validroutingnumber");
            if (Field("AccountNumber") != "")
            {
                Need(Regex.IsMatch(Field("AccountNumber"), @"^\d+$"), "numeric");
                Need(Regex.IsMatch(Field("AccountNumber"), @"^\d{4,17}$"), "validaccountnumber");
                if (Field("ConfirmAccountNumber") != "")
                {
                    Need(Field("ConfirmAccountNumber").Length == Field("AccountNumber").Length, "numberlengthmissmatch");
                    Need(Field("ConfirmAccountNumber") == Field("AccountNumber"), "numbermissmatch");
                }
            }
            Need(Field("AccountType").ToLowerInvariant() is "checking" or "savings", "accounttype");
            Need(Field("OwnershipType").ToLowerInvariant() is "personal" or "business", "ownershipType");
            Need(Field("StreetAddress") != "", "billingstreetaddress"); Need(Field("Locality") != "", "billingextendedaddress");
            Need(Field("Region") != "", "billingregion"); Need(Field("CountryName") != "", "billingcountry"); Need(Field("PostalCode") != "", "billingpostalcode");
            Need(Checked(v, "Authorize"), "IAgreee");
            var acct = Field("AccountNumber");
            method.PaymentType = "UsBankAccount"; method.AccountHolderName = $"{Field("FirstName")} {Field("LastName")}";
            method.AccountNumber = "XXXXX" + (acct.Length >= 4 ? acct[^4..] : acct);
            method.BankAccountType = Field("AccountType").Length > 0 ? char.ToUpperInvariant(Field("AccountType")[0]) + Field("AccountType")[1..].ToLowerInvariant() : "";
        }
        else
        {
            Need(Field("NameOnAccount") != "", "nameonAccount");
            if (Field("NameOnAccount") != "") Need(Alpha(Field("NameOnAccount")), "alpha");
            Need(Field("EmailAddress") != "", "emailaddress");
            if (Field("EmailAddress") != "") Need(Regex.IsMatch(Field("EmailAddress"), @"^[^@\s]+@[^@\s]+\.[A-Za-z]{2,}$"), "invaliddetails");
            method.PaymentType = "Paypal"; method.AccountHolderName = Field("NameOnAccount"); method.Email = Field("EmailAddress").ToLowerInvariant(); method.AccountNumber = method.Email;
        }
        if (kind != "paypal" && Field("PostalCode") != "") Need(Regex.IsMatch(Field("PostalCode"), @"^\d{5}(-\d{4})?$"), "validpostalcode");
        var nick = Field("NickName");
        Need(nick != "", "nickname");
        if (nick != "")
        {
            Need(nick.Length <= 50, "noofcharacter");
            Need(Regex.IsMatch(nick, @"^[A-Za-z0-9 _]+$"), "alphanumeric");
            Need(member == null || !member.PaymentMethods.Any(p => p.Status == "Active" && string.Equals(p.NickName, nick, StringComparison.OrdinalIgnoreCase)), "nicknamealready");
        }
        method.NickName = nick;
        method.Zipcode = Field("PostalCode");
        return (codes.Select(c => (c, Messages.GetValueOrDefault(c, c))).ToList(), method);
    }
}
