// Part of the phone stand-in: web pages as text (the system browser for WebAuthenticator, WebView and the app's
// HybridWebView): a page's text, form fields, buttons and links, filled and submitted by typed commands.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CaldazaPhone;

public sealed class WebForm
{
    public string Action, Method;
    public List<WebField> Fields = new();
}

public abstract class WebNode { }

public sealed class WebText(string text) : WebNode { public string Text = text; }

public sealed class WebLink(string href, string text) : WebNode { public string Href = href, Text = text; }

public sealed class WebButton : WebNode { public WebForm Form; public string Name, Value, Text; }

public sealed class WebField : WebNode
{
    public WebForm Form;
    public string Name, Type, Value, Caption;
    public bool Checked;
    public List<(string Value, string Text)> Options = new();
}

/// <summary>A parsed HTML page: its nodes in document order, and the payloads of its invokeCSharpAction('…') scripts.</summary>
public sealed class WebDoc
{
    public Uri Url;
    public string Title;
    public List<WebNode> Nodes = new();
    public List<string> Callbacks = new();

    static readonly Regex Tokens = new(@"<!--.*?-->|<![^>]*>|<(script|style|title|textarea|button|a|select)\b([^>]*)>(.*?)</\1\s*>|<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|([^<]+)",
        RegexOptions.Singleline | RegexOptions.IgnoreCase);
    static readonly Regex Attr = new(@"([\w-]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");
    static readonly Regex Option = new(@"<option\b([^>]*)>(.*?)(?=<option\b|</select|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    /// <summary>
    /// Scripts never run here, unlike in a browser or WebView. Only the literal single-quoted
    /// argument of each invokeCSharpAction('…') call in a script block is collected. A payload that
    /// is built at run time, or a call made from an event attribute, produces no callback.
    /// </summary>
    static readonly Regex Script = new(@"invokeCSharpAction\(\s*'((?:[^'\\]|\\.)*)'\s*\)", RegexOptions.Singleline);
    static readonly HashSet<string> Blocks = new(StringComparer.OrdinalIgnoreCase)
        { "p", "div", "br", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "tr", "table", "hr", "form", "section", "header", "footer", "body", "fieldset", "legend" };

    public static string Collapse(string s) => Regex.Replace(s ?? "", @"\s+", " ").Trim();

    static string Text(string html) => Collapse(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")));

    static Dictionary<string, string> Attributes(string s) =>
        Attr.Matches(s).GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
            .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Success ? g.First().Groups[2].Value
                : g.First().Groups[3].Success ? g.First().Groups[3].Value : g.First().Groups[4].Value));

    /// <summary>A JavaScript single-quoted string's value.</summary>
    static string Unescape(string s) => Regex.Replace(s, @"\\(u[0-9a-fA-F]{4}|x[0-9a-fA-F]{2}|.)", m =>
    {
        var e = m.Groups[1].Value;
        return e.Length > 1 ? ((char)Convert.ToInt32(e.Substring(1), 16)).ToString()
            : e switch { "n" => "\n", "r" => "\r", "t" => "\t", "b" => "\b", "f" => "\f", "0" => "\0", _ => e };
    }, RegexOptions.Singleline);

    public static WebDoc Parse(string html, Uri url)
    {
        var doc = new WebDoc { Url = url };
        var line = new StringBuilder();
        StringBuilder label = null;
        WebField labelField = null;
        WebForm form = null;
        void Flush()
        {
            var t = Collapse(line.ToString());
            if (t != "") doc.Nodes.Add(new WebText(t));
            line.Clear();
        }
        void Add(WebNode node)
        {
            if (label == null) Flush();
            else if (node is WebField f && labelField == null) { labelField = f; f.Caption ??= NullIfEmpty(Collapse(label.ToString())); }
            if (node is WebField field && form != null) form.Fields.Add(field);
            doc.Nodes.Add(node);
        }
        foreach (Match m in Tokens.Matches(html ?? ""))
        {
            if (m.Groups[7].Success) { (label ?? line).Append(WebUtility.HtmlDecode(m.Groups[7].Value)); continue; }
            if (m.Groups[1].Success)
            {
                var a = Attributes(m.Groups[2].Value);
                var inner = m.Groups[3].Value;
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "script": doc.Callbacks.AddRange(Script.Matches(inner).Select(s => Unescape(s.Groups[1].Value))); break;
                    case "title": doc.Title = Text(inner); break;
                    case "textarea": Add(new WebField { Form = form, Name = a.GetValueOrDefault("name"), Type = "textarea", Value = WebUtility.HtmlDecode(inner), Caption = a.GetValueOrDefault("placeholder") }); break;
                    case "a": Add(new WebLink(a.GetValueOrDefault("href"), Text(inner))); break;
                    case "button":
                        if (a.GetValueOrDefault("type", "submit").ToLowerInvariant() == "submit")
                            Add(new WebButton { Form = form, Name = a.GetValueOrDefault("name"), Value = a.GetValueOrDefault("value"), Text = Text(inner) });
                        break;
                    case "select":
                        var select = new WebField { Form = form, Name = a.GetValueOrDefault("name"), Type = "select" };
                        foreach (Match o in Option.Matches(inner))
                        {
                            var oa = Attributes(o.Groups[1].Value);
                            var text = Text(o.Groups[2].Value);
                            select.Options.Add((oa.GetValueOrDefault("value") ?? text, text));
                            if (oa.ContainsKey("selected") || select.Value == null) select.Value = oa.GetValueOrDefault("value") ?? text;
                        }
                        Add(select);
                        break;
                }
                continue;
            }
            if (!m.Groups[5].Success) continue;
            var tag = m.Groups[5].Value.ToLowerInvariant();
            bool close = m.Groups[4].Value == "/";
            var at = close ? null : Attributes(m.Groups[6].Value);
            if (tag == "label")
            {
                if (!close) { Flush(); label = new StringBuilder(); labelField = null; continue; }
                if (label == null) continue;
                var t = Collapse(label.ToString());
                if (labelField != null) labelField.Caption ??= NullIfEmpty(t);
                else if (t != "") doc.Nodes.Add(new WebText(t));
                label = null;
                labelField = null;
            }
            else if (tag == "form")
            {
                Flush();
                form = close ? null : new WebForm { Action = at.GetValueOrDefault("action"), Method = at.GetValueOrDefault("method", "get").ToUpperInvariant() };
            }
            else if (tag == "input" && !close)
            {
                var type = at.GetValueOrDefault("type", "text").ToLowerInvariant();
                if (type == "submit" || type == "image")
                    Add(new WebButton { Form = form, Name = at.GetValueOrDefault("name"), Value = at.GetValueOrDefault("value"), Text = at.GetValueOrDefault("value") ?? "Submit" });
                else if (type == "hidden") form?.Fields.Add(new WebField { Form = form, Name = at.GetValueOrDefault("name"), Type = type, Value = at.GetValueOrDefault("value") ?? "" });
                else if (type != "button" && type != "reset")
                    Add(new WebField
                    {
                        Form = form, Name = at.GetValueOrDefault("name"), Type = type, Checked = at.ContainsKey("checked"),
                        Value = at.GetValueOrDefault("value") ?? (type == "checkbox" || type == "radio" ? "on" : ""),
                        Caption = label == null ? at.GetValueOrDefault("placeholder") ?? at.GetValueOrDefault("name") : null,
                    });
            }
            else if (Blocks.Contains(tag)) { if (label != null) label.Append(' '); else Flush(); }
        }
        Flush();
        return doc;
    }

    static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

    /// <summary>The request a submit button sends: the form's fields (checked boxes only) and the button's own name/value.</summary>
    public HttpRequestMessage Submit(WebButton button)
    {
        var form = button.Form ?? new WebForm { Method = "GET" };
        var pairs = form.Fields.Where(f => f.Name != null && (f.Type != "checkbox" && f.Type != "radio" || f.Checked))
            .Select(f => new KeyValuePair<string, string>(f.Name, f.Value ?? "")).ToList();
        if (!string.IsNullOrEmpty(button.Name)) pairs.Add(new(button.Name, button.Value ?? ""));
        var target = this.Resolve(form.Action) ?? this.Url;
        if (form.Method == "POST") return new HttpRequestMessage(HttpMethod.Post, target) { Content = new FormUrlEncodedContent(pairs) };
        var query = string.Join("&", pairs.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        return new HttpRequestMessage(HttpMethod.Get, new UriBuilder(target) { Query = query }.Uri);
    }

    public Uri Resolve(string href) =>
        string.IsNullOrEmpty(href) ? null : this.Url != null ? (Uri.TryCreate(this.Url, href, out var rel) ? rel : null)
            : Regex.IsMatch(href, "^[a-zA-Z][a-zA-Z0-9+.-]*:") && Uri.TryCreate(href, UriKind.Absolute, out var abs) ? abs : null;
}

/// <summary>One browsing context: loads pages, following redirects until a page or a URL of the stop scheme (the app's callback).</summary>
public sealed class WebFrame(Phone phone, string stopScheme = null)
{
    public WebDoc Doc;
    public bool Loading;
    /// <summary>The web view source the frame was loaded from.</summary>
    public string Source;
    /// <summary>Asked before a link or form leaves the page; false cancels.</summary>
    public Func<Uri, bool> Navigating = _ => true;
    /// <summary>Called when a page has loaded.</summary>
    public Action<WebDoc> Loaded = _ => { };
    /// <summary>Called with the callback URL when a redirect reaches the stop scheme.</summary>
    public Action<Uri> Callback = _ => { };

    public void Show(WebDoc doc)
    {
        this.Doc = doc;
        this.Loaded(doc);
    }

    public void Follow(Uri url)
    {
        if (url != null && this.Navigating(url)) _ = this.Go(new HttpRequestMessage(HttpMethod.Get, url));
    }

    public void Submit(WebButton button)
    {
        var request = this.Doc.Submit(button);
        if (this.Navigating(request.RequestUri)) _ = this.Go(request);
        else request.Dispose();
    }

    public async Task Go(HttpRequestMessage request)
    {
        this.Loading = true;
        WebDoc doc;
        try
        {
            doc = await this.Fetch(request);
        }
        catch (Exception e)
        {
            // A failed load shows a one-line text page that carries the exception message, instead
            // of a browser's error page.
            doc = new WebDoc { Url = request.RequestUri, Nodes = { new WebText("(the page could not be loaded: " + e.Message + ")") } };
        }
        finally { this.Loading = false; }
        if (doc != null) this.Show(doc);
    }

    /// <summary>The page the request ends at, or null when it was sent to the stop scheme (after calling Callback).</summary>
    async Task<WebDoc> Fetch(HttpRequestMessage request)
    {
        for (int hops = 0; hops < 20; hops++)
        {
            if (stopScheme != null && request.RequestUri.Scheme.Equals(stopScheme, StringComparison.OrdinalIgnoreCase))
            {
                this.Callback(request.RequestUri);
                return null;
            }
            using var response = await phone.Web.SendAsync(request);
            var location = response.Headers.Location;
            if ((int)response.StatusCode is >= 300 and < 400 && location != null)
            {
                // Every redirect is followed with a new GET that has no body, even for 307 and
                // 308, where a browser repeats the original method and body.
                request = new HttpRequestMessage(HttpMethod.Get, location.IsAbsoluteUri ? location : new Uri(request.RequestUri, location));
                continue;
            }
            var type = response.Content.Headers.ContentType?.MediaType ?? "text/html";
            // Any text type, text/plain included, is parsed as HTML, whereas a browser shows plain
            // text as it is. Other types are not downloaded or rendered; the page only states the
            // media type and the byte count.
            var doc = type.Contains("html") || type.StartsWith("text/")
                ? WebDoc.Parse(await response.Content.ReadAsStringAsync(), request.RequestUri)
                : new WebDoc { Url = request.RequestUri, Nodes = { new WebText($"({type}, {(await response.Content.ReadAsByteArrayAsync()).Length} bytes)") } };
            if (!response.IsSuccessStatusCode) doc.Nodes.Insert(0, new WebText($"(HTTP {(int)response.StatusCode} {response.ReasonPhrase})"));
            return doc;
        }
        return new WebDoc { Url = request.RequestUri, Nodes = { new WebText("(too many redirects)") } };
    }
}
