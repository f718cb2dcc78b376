// Part of the stand-in for the app's back end: the OpenID Connect identity server (a plain sign-in service).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CaldazaServer;

public sealed class Identity
{
    public const string ClientId = "caldaza.mobile";
    public const string ApiScope = "caldaza.api";
    public static readonly string[] RedirectUris = { "caldaza://callback" };
    public static readonly string[] PostLogoutRedirectUris = { "caldaza://signout", "caldaza://callback" };

    readonly RSA _rsa = RSA.Create(2048);
    readonly string _kid = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
    readonly Dictionary<string, Grant> _codes = new();
    readonly Dictionary<string, int> _sessions = new();
    readonly Store _store;
    readonly string _baseUrl;

    public Identity(Store store, string baseUrl) { this._store = store; this._baseUrl = baseUrl; }

    public string Issuer => this._baseUrl + "identity";

    sealed class Grant
    {
        public Member Member; public string RedirectUri, Challenge, Nonce, Scope, Sid; public DateTime Expires;
    }

    // ---- tokens ----

    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] UnB64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }

    string Sign(JsonObject payload)
    {
        var head = B64(Encoding.UTF8.GetBytes(new JsonObject { ["alg"] = "RS256", ["kid"] = this._kid, ["typ"] = "JWT" }.ToJsonString()));
        var body = B64(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        var sig = this._rsa.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return head + "." + body + "." + B64(sig);
    }

    /// <summary>The payload of a JWT this server signed and that is still valid, or null.</summary>
    public JsonObject Validate(string jwt)
    {
        var parts = jwt?.Split('.');
        if (parts == null || parts.Length != 3) return null;
        try
        {
            if (!this._rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), UnB64(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
            var payload = JsonNode.Parse(UnB64(parts[1])) as JsonObject;
            // Only the signature, iss and exp are checked here, not aud or nbf, so one method
            // accepts both access tokens (aud caldaza.api) and ID tokens (aud the client id). JWT
            // rules, by contrast, have a recipient reject a token whose aud doesn't name it.
            if (payload?["iss"]?.GetValue<string>() != this.Issuer || payload["exp"].GetValue<long>() < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            return payload;
        }
        catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException || e is CryptographicException) { return null; }
    }

    /// <summary>The member of the request's bearer access token (signed here, unexpired, session not ended), or null.</summary>
    public Member Authenticate(HttpContext h)
    {
        var header = h.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        var p = this.Validate(token);
        if (p == null || p["client_id"]?.ToString() != ClientId || !this._sessions.ContainsKey(p["sid"]?.ToString() ?? "")) return null;
        return this._store.ByUserId(p["sub"]?.ToString());
    }

    JsonObject AccessClaims(Member m, string sid, string scope, long now) => new()
    {
        ["iss"] = this.Issuer, ["aud"] = ApiScope, ["nbf"] = now, ["iat"] = now, ["exp"] = now + 3600,
        ["client_id"] = ClientId, ["scope"] = new JsonArray(scope.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => (JsonNode)s).ToArray()),
        ["sub"] = m.UserId, ["auth_time"] = now, ["idp"] = "local", ["sid"] = sid, ["jti"] = B64(RandomNumberGenerator.GetBytes(12)),
        ["employeeName"] = m.FullName, ["employeeEmail"] = m.UserName, ["mpid"] = m.MPID, ["empId"] = m.EmpId, ["vip"] = m.Vip,
        ["persontypes"] = string.Join(",", m.PersonTypes), ["retiree"] = m.Retiree, ["isAdmin"] = m.IsAdmin, ["sessiontimeout"] = m.SessionTimeout,
    };

    // ---- endpoints ----

    public void Map(WebApplication app)
    {
        var routes = app.MapGroup("/identity");
        routes.MapGet("/.well-known/openid-configuration", () => Results.Json(new JsonObject
        {
            ["issuer"] = this.Issuer,
            ["jwks_uri"] = this.Issuer + "/.well-known/openid-configuration/jwks",
            ["authorization_endpoint"] = this.Issuer + "/connect/authorize",
            ["token_endpoint"] = this.Issuer + "/connect/token",
            ["userinfo_endpoint"] = this.Issuer + "/connect/userinfo",
            ["end_session_endpoint"] = this.Issuer + "/connect/endsession",
            ["scopes_supported"] = new JsonArray("openid", "profile", ApiScope),
            ["claims_supported"] = new JsonArray("sub", "name", "email", "employeeName", "employeeEmail", "mpid", "empId", "vip", "persontypes", "retiree", "isAdmin", "sessiontimeout"),
            ["grant_types_supported"] = new JsonArray("authorization_code"),
            ["response_types_supported"] = new JsonArray("code"),
            ["response_modes_supported"] = new JsonArray("query", "fragment", "form_post"),
            ["subject_types_supported"] = new JsonArray("public"),
            ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
            ["code_challenge_methods_supported"] = new JsonArray("S256"),
            ["token_endpoint_auth_methods_supported"] = new JsonArray("none", "client_secret_post", "client_secret_basic"),
            ["frontchannel_logout_supported"] = false,
        }));
        routes.MapGet("/.well-known/openid-configuration/jwks", () =>
        {
            var k = this._rsa.ExportParameters(false);
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", kid = this._kid, alg = "RS256", e = B64(k.Exponent), n = B64(k.Modulus) } } });
        });
        routes.MapGet("/connect/authorize", (HttpContext h) => this.Authorize(h, h.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString()), null, null));
        routes.MapPost("/connect/authorize", async (HttpContext h) =>
        {
            var form = await h.Request.ReadFormAsync();
            var fields = form.Where(f => f.Key != "Username" && f.Key != "Password").ToDictionary(f => f.Key, f => f.Value.ToString());
            return this.Authorize(h, fields, form["Username"].ToString(), form["Password"].ToString());
        });
        routes.MapPost("/connect/token", (Func<HttpContext, Task<IResult>>)this.Token);
        routes.MapMethods("/connect/userinfo", new[] { "GET", "POST" }, (HttpContext h) =>
        {
            var m = this.Authenticate(h);
            return m == null ? Results.Unauthorized()
                : Results.Json(new { sub = m.UserId, name = m.FullName, email = m.UserName, preferred_username = m.UserName, employeeName = m.FullName, mpid = m.MPID });
        });
        routes.MapMethods("/connect/endsession", new[] { "GET", "POST" }, async (HttpContext h) =>
        {
            var src = h.Request.HasFormContentType ? (IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>)await h.Request.ReadFormAsync() : h.Request.Query;
            IEnumerable<string> All(string k) => src.Where(kv => kv.Key == k).SelectMany(kv => kv.Value.ToArray()).Where(v => !string.IsNullOrEmpty(v));
            var hint = this.Validate(All("id_token_hint").FirstOrDefault());
            // The ID token lives 300 seconds, and an expired id_token_hint fails Validate, so
            // after that time the session is not removed. OpenID Connect logout lets the provider
            // accept an expired hint for a current session.
            if (hint?["sid"] != null) this._sessions.Remove(hint["sid"].ToString());
            var back = All("post_logout_redirect_uri").FirstOrDefault(u => PostLogoutRedirectUris.Contains(u));
            if (back == null) return Res.Html("<h1>Signed out</h1><p>You have been signed out of the CALDAZA member portal.</p>", "Signed out");
            var state = All("state").FirstOrDefault();
            return Results.Redirect(back + (string.IsNullOrEmpty(state) ? "" : "?state=" + Uri.EscapeDataString(state)));
        });
    }

    IResult Authorize(HttpContext h, Dictionary<string, string> p, string user, string password)
    {
        string Get(string k) => p.TryGetValue(k, out var v) ? v : null;
        var redirect = Get("redirect_uri");
        if (Get("client_id") != ClientId || !RedirectUris.Contains(redirect))
            return Res.Html("<h1>Sign-in error</h1><p>Unknown client or redirect address.</p>", "Sign-in error");
        var state = Get("state");
        // Results always go back in the query string because response_mode is never read. Fragment
        // and form_post, though listed at discovery, act like query here, where OpenID Connect
        // would use the URL fragment or a posted form.
        IResult Back(string query) => Results.Redirect(redirect + "?" + query + "&state=" + Uri.EscapeDataString(state ?? ""));
        if (Get("response_type") != "code") return Back("error=unsupported_response_type");
        // OpenID Connect leaves PKCE optional, but this stub turns away any request that lacks a
        // code_challenge with method S256.
        if (string.IsNullOrEmpty(Get("code_challenge")) || Get("code_challenge_method") != "S256") return Back("error=invalid_request&error_description=PKCE%20S256%20required");
        var scope = Get("scope") ?? "";
        if (!scope.Split(' ').Contains("openid")) return Back("error=invalid_scope");

        string message = null;
        if (user != null)
        {
            var m = this._store.ByUserName(user);
            if (m == null || m.Password != password) message = "Invalid username or password.";
            else
            {
                var sid = B64(RandomNumberGenerator.GetBytes(16));
                var salt = B64(RandomNumberGenerator.GetBytes(8));
                var sessionState = B64(SHA256.HashData(Encoding.UTF8.GetBytes(ClientId + redirect + sid + salt))) + "." + salt;
                if (m.TempPassword)
                {
                    var code = this._store.NewCode("temp", m, 60);
                    return Back("error=interaction_required&error_description=" + Uri.EscapeDataString("TempPassword=" + code.Value) + "&session_state=" + sessionState);
                }
                this._sessions[sid] = m.EmpId;
                var grant = B64(RandomNumberGenerator.GetBytes(32));
                this._codes[grant] = new Grant { Member = m, RedirectUri = redirect, Challenge = Get("code_challenge"), Nonce = Get("nonce"), Scope = scope, Sid = sid, Expires = DateTime.UtcNow.AddMinutes(5) };
                return Back("code=" + grant + "&scope=" + Uri.EscapeDataString(scope) + "&session_state=" + sessionState);
            }
        }

        var hidden = string.Concat(p.Select(kv => $"<input type=\"hidden\" name=\"{Res.Enc(kv.Key)}\" value=\"{Res.Enc(kv.Value)}\">\n"));
        return Res.Html($@"<h1>CALDAZA Member Portal - Sign In</h1>
<p>Please sign in with your user name (your e-mail address) and password.</p>
{(message == null ? "" : $"<p class=\"error\">{Res.Enc(message)}</p>")}
<form method=""post"" action=""/identity/connect/authorize"">
{hidden}<label>User name <input type=""text"" name=""Username"" value=""{Res.Enc(user ?? Get("login_hint"))}""></label>
<label>Password <input type=""password"" name=""Password""></label>
<button type=""submit"">Sign In</button>
</form>", "CALDAZA Sign In");
    }

    async Task<IResult> Token(HttpContext h)
    {
        var form = await h.Request.ReadFormAsync();
        IResult Error(string e, string d = null) => Results.Json(new { error = e, error_description = d }, statusCode: 400);
        var client = form["client_id"].ToString();
        var basic = h.Request.Headers.Authorization.ToString();
        // Only the client id is compared. A client secret sent in the form or in the Basic header
        // is never checked, so every auth method listed at discovery passes with just the id.
        if (string.IsNullOrEmpty(client) && basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            client = Uri.UnescapeDataString(Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6).Trim())).Split(':')[0]);
        if (client != ClientId) return Error("invalid_client");
        if (form["grant_type"] != "authorization_code") return Error("unsupported_grant_type");
        if (!this._codes.Remove(form["code"].ToString(), out var g) || g.Expires < DateTime.UtcNow) return Error("invalid_grant", "Unknown or expired code");
        if (g.RedirectUri != form["redirect_uri"]) return Error("invalid_grant", "redirect_uri does not match");
        var verifier = form["code_verifier"].ToString();
        if (string.IsNullOrEmpty(verifier) || B64(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != g.Challenge) return Error("invalid_grant", "PKCE check failed");

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var access = this.Sign(this.AccessClaims(g.Member, g.Sid, g.Scope, now));
        var atHash = B64(SHA256.HashData(Encoding.ASCII.GetBytes(access)).Take(16).ToArray());
        var idToken = new JsonObject
        {
            ["iss"] = this.Issuer, ["aud"] = ClientId, ["nbf"] = now, ["iat"] = now, ["exp"] = now + 300, ["sub"] = g.Member.UserId,
            ["auth_time"] = now, ["idp"] = "local", ["amr"] = new JsonArray("pwd"), ["sid"] = g.Sid, ["at_hash"] = atHash,
        };
        if (!string.IsNullOrEmpty(g.Nonce)) idToken["nonce"] = g.Nonce;
        if (g.Scope.Split(' ').Contains("profile")) { idToken["name"] = g.Member.FullName; idToken["email"] = g.Member.UserName; }
        h.Response.Headers.CacheControl = "no-store";
        return Results.Json(new { id_token = this.Sign(idToken), access_token = access, expires_in = 3600, token_type = "Bearer", scope = g.Scope });
    }
}
