// Part of the stand-in for the app's back end: request/response helpers, PDF writer and mail outbox.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CaldazaServer;

/// <summary>Reading request bodies the app sends (Newtonsoft, PascalCase) tolerantly.</summary>
public static class Req
{
    static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

    public static async Task<JsonNode> Body(HttpContext h)
    {
        using var reader = new StreamReader(h.Request.Body);
        var text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return null;
        try { return JsonNode.Parse(text, NodeOptions); } catch (JsonException) { return null; }
    }

    public static string S(this JsonNode n, string key)
    {
        var v = n is JsonObject o ? o[key] : null;
        return v == null ? null : v is JsonValue jv && jv.TryGetValue(out string s) ? s : v.ToString();
    }

    public static int I(this JsonNode n, string key) => int.TryParse(n.S(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var i) ? i : 0;
    public static decimal M(this JsonNode n, string key) => decimal.TryParse(n.S(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;
    public static bool B(this JsonNode n, string key) => bool.TryParse(n.S(key), out var b) && b;

    /// <summary>The calendar date the app meant: the date part as written, whatever the offset.</summary>
    public static DateTime? D(this JsonNode n, string key) => Dates.Parse(n.S(key));

    public static string Q(this HttpContext h, string key) => h.Request.Query.TryGetValue(key, out var v) ? v.ToString() : null;
}

public static class Dates
{
    public static DateTime? Parse(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = s.Trim();
        if (s.Length >= 10 && DateTime.TryParseExact(s.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
        if (DateTime.TryParseExact(s, new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
        return null;
    }

    public static string Us(DateTime d) => d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    public static string Us(DateTime? d) => d.HasValue ? Us(d.Value) : "";
    public static string Money(decimal m) => m.ToString("$#,##0.00", CultureInfo.InvariantCulture);

    static readonly System.Text.RegularExpressions.Regex Relative = new(@"^(today|month)((?:[+-]\d+[dmy])*)(?:\|(.+))?$");
    static readonly System.Text.RegularExpressions.Regex Offset = new(@"([+-]\d+)([dmy])");

    static string Resolve(string s)
    {
        var m = Relative.Match(s);
        if (!m.Success) return null;
        var d = m.Groups[1].Value == "month" ? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) : DateTime.Today;
        foreach (System.Text.RegularExpressions.Match o in Offset.Matches(m.Groups[2].Value))
        {
            int n = int.Parse(o.Groups[1].Value, CultureInfo.InvariantCulture);
            d = o.Groups[2].Value == "d" ? d.AddDays(n) : o.Groups[2].Value == "m" ? d.AddMonths(n) : d.AddYears(n);
        }
        return m.Groups[3].Success ? d.ToString(m.Groups[3].Value, CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-ddT00:00:00");
    }

    /// <summary>Seed values like "today-30d", "month+1m-1d" or "today+2m|MM/dd/yyyy" (inside text: "{{month|MMMM yyyy}}") become dates relative to the start day.</summary>
    public static void ResolveRelative(JsonNode node)
    {
        if (node is JsonObject o)
            foreach (var key in o.Select(p => p.Key).ToList()) Visit(o[key], v => o[key] = v);
        else if (node is JsonArray a)
            for (int i = 0; i < a.Count; i++) { int j = i; Visit(a[j], v => a[j] = v); }
    }

    static readonly System.Text.RegularExpressions.Regex Inline = new(@"\{\{([^}]+)\}\}");

    static void Visit(JsonNode child, Action<JsonNode> replace)
    {
        if (child is JsonValue v && v.TryGetValue(out string s))
        {
            var whole = Resolve(s);
            if (whole != null) replace(JsonValue.Create(whole));
            else if (s.Contains("{{")) replace(JsonValue.Create(Inline.Replace(s, m => Resolve(m.Groups[1].Value) ?? m.Value)));
        }
        else if (child != null) ResolveRelative(child);
    }
}

/// <summary>Answers in the forms the app's service handler reads.</summary>
public static class Res
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    public static IResult Ok(object value) => Results.Json(value, Json);
    public static IResult Raw(string text) => Results.Text(text, "application/json");
    public static IResult Null => Raw("null");
    public static IResult True => Raw("true");
    public static IResult Str(string s) => Raw(JsonSerializer.Serialize(s, Json));

    /// <summary>400 "Bad Request" with the app's BadRequestError body.</summary>
    public static IResult Bad(string key, string desc) =>
        Results.Json(new { Errors = new[] { new { err_key = key, err_desc = desc } } }, Json, statusCode: 400);

    public static IResult Pdf(HttpContext h, string fileName, byte[] bytes)
    {
        h.Response.Headers.ContentDisposition = $"attachment; filename=\"{fileName}\"";
        return Results.Bytes(bytes, "application/pdf");
    }

    public static IResult Html(string body, string title) =>
        Results.Content($"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{Enc(title)}</title></head><body>\n{body}\n</body></html>", "text/html; charset=utf-8");

    public static string Enc(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
}

/// <summary>Writes small valid PDF documents (Helvetica text, one line per string, paged).</summary>
public static class Pdf
{
    public static byte[] Make(string title, IEnumerable<string> lines)
    {
        var all = new List<string> { title, "" };
        all.AddRange(lines);
        var pages = all.Select((l, i) => (l, i)).GroupBy(x => x.i / 48).Select(g => g.Select(x => x.l).ToList()).ToList();
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        };
        for (int p = 0; p < pages.Count; p++)
        {
            var content = new StringBuilder("BT /F1 11 Tf 14 TL 50 790 Td\n");
            foreach (var line in pages[p]) content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            content.Append("ET");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * p} 0 R >>");
            objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
        }
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    static string Escape(string s) =>
        new string((s ?? "").Select(c => c < 32 || c > 126 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}

/// <summary>The mail the back end would send: appended to the outbox file and written to the console.</summary>
public sealed class Outbox
{
    public Outbox(string path) { this.Path = path; }
    public string Path { get; }
    public List<(string To, string Subject, string Body)> Sent { get; } = new();

    public void Send(string to, string subject, string body)
    {
        this.Sent.Add((to, subject, body));
        var text = $"----- {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nTo: {to}\nSubject: {subject}\n\n{body}\n";
        lock (this) File.AppendAllText(this.Path, text);
        Console.WriteLine("[caldaza mail] " + text);
    }
}
