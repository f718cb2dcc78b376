// Part of the phone stand-in: the screen as text. The page on top, its visible elements in order, and a number for
// each element a user can touch; the open browser or dialog over it.
using System.Globalization;
using System.Text;
using CALDAZA.UI.Mobile.Controls;
using Xamarin.Forms;

namespace CaldazaPhone;

/// <summary>A numbered element on the screen and what the commands do to it.</summary>
public sealed class Item
{
    public string Kind, Text;
    public bool Enabled = true;
    public Action Tap;
    public Action<string> Type, Pick;
    public Action Toggle;
    public Action<DateTime> Date;
}

sealed class ScreenWriter(Phone phone)
{
    readonly StringBuilder _text = new();
    public readonly List<Item> Items = new();

    static string Q(string s) => "\"" + WebDoc.Collapse(s) + "\"";

    void Line(int depth, string text) => this._text.Append(new string(' ', 2 + 2 * depth)).AppendLine(text);

    void Add(int depth, Item item, string text)
    {
        this.Items.Add(item);
        this.Line(depth, $"[{this.Items.Count}] {text}{(item.Enabled ? "" : " (disabled)")}");
    }

    public static Page CurrentPage(Page page)
    {
        while (page != null)
        {
            if (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
            else if (page is MasterDetailPage md && (md.IsPresented ? md.Master : md.Detail) is Page inner) page = inner;
            else return page;
        }
        return null;
    }

    public string Write(Page page, List<string> notices, Dialog dialog, WebFrame browser, bool closed)
    {
        foreach (var n in notices) this._text.AppendLine("* " + n);
        if (closed)
        {
            this._text.AppendLine("(the app is closed)");
            return this._text.ToString();
        }
        if (browser != null)
        {
            this._text.AppendLine($"== Browser: {browser.Doc?.Title ?? "loading"} ({browser.Doc?.Url?.GetLeftPart(UriPartial.Path)}) ==");
            this.WritePage(browser, 0);
        }
        else
        {
            if (page == null) this._text.AppendLine("(no page)");
            else
            {
                this._text.AppendLine($"== {page.GetType().Name}{(string.IsNullOrWhiteSpace(page.Title) ? "" : " " + Q(page.Title))} ==");
                foreach (var child in page.LogicalChildren) this.Walk(child, 0, false);
            }
        }
        if (dialog != null)
        {
            this._text.AppendLine($"-- {dialog.Kind}: {dialog.Title} --");
            if (!string.IsNullOrWhiteSpace(dialog.Message)) this.Line(0, WebDoc.Collapse(dialog.Message));
            this.Line(0, "answer: " + string.Join(" | ", dialog.Buttons.Select(Q)));
        }
        return this._text.ToString();
    }

    static bool Visible(Element e) => e is not VisualElement v || v.IsVisible;

    static IEnumerable<TapGestureRecognizer> Taps(Element e) =>
        (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>();

    static bool Interactive(Element e) =>
        e is Button || e is InputView || e is Picker || e is DatePicker || e is Switch || e is ListView || e is WebView || e is HybridWebView || Taps(e).Any();

    static IEnumerable<Element> Children(Element e)
    {
        var children = e.LogicalChildren.Where(Visible);
        return e is Grid ? children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)) : children;
    }

    static string LabelText(Label l) => WebDoc.Collapse(l.Text ?? l.FormattedText?.ToString());

    /// <summary>The texts shown inside an element, leaving out the touchable elements within it (listed on their own).</summary>
    static List<string> Texts(Element e, bool top = true)
    {
        var texts = new List<string>();
        if (!Visible(e) || !top && Interactive(e)) return texts;
        if (e is Label l && LabelText(l) is { Length: > 0 } t) texts.Add(t);
        else if (e is Label) { }
        else if (!top && Marker(e) is { } mark) texts.Add(mark);
        else foreach (var c in Children(e)) texts.AddRange(Texts(c, false));
        return texts;
    }

    /// <summary>A state mark inside a touchable element, as a user sees it: an image by its file name (a radio button, a check box, an icon), or a coloured bar named by its AutomationId.</summary>
    static string Marker(Element e) => e switch
    {
        Image when ImageName(e) is { Length: > 0 } name => $"({name})",
        BoxView { BackgroundColor: { IsDefault: false, A: > 0 } } when !string.IsNullOrEmpty(e.AutomationId) => $"({e.AutomationId})",
        _ => null,
    };

    static string ImageName(Element e) => e switch
    {
        Image { Source: FileImageSource f } => Path.GetFileNameWithoutExtension(f.File),
        Image { Source: UriImageSource u } => u.Uri?.ToString(),
        _ => e.LogicalChildren.Where(Visible).Select(ImageName).FirstOrDefault(n => n != null),
    };

    void Walk(Element e, int depth, bool touchOnly)
    {
        if (!Visible(e)) return;
        bool enabled = e is not VisualElement ve || ve.IsEnabled;
        switch (e)
        {
            case Button b:
                this.Add(depth, new Item { Kind = "button", Text = b.Text, Enabled = enabled, Tap = b.SendClicked }, "button " + Q(b.Text));
                return;
            case Entry or Editor:
                var input = (InputView)e;
                bool password = e is Entry { IsPassword: true };
                var caption = input.Placeholder ?? input.AutomationId;
                this.Add(depth, new Item
                {
                    Kind = "entry", Text = caption, Enabled = enabled,
                    Tap = () => input.Focus(),
                    Type = s => { input.Focus(); input.Text = s; },
                }, $"{(e is Editor ? "editor" : "entry")} {Q(caption)}: {(password && !string.IsNullOrEmpty(input.Text) ? "***" : input.Text)}");
                return;
            case Picker p:
                var options = p.Items.Count > 8 ? string.Join(", ", p.Items.Take(8)) + ", …" : string.Join(", ", p.Items);
                this.Add(depth, new Item
                {
                    Kind = "picker", Text = p.Title, Enabled = enabled,
                    Pick = s => p.SelectedIndex = Phone.Match(p.Items, s, "item"),
                }, $"picker {Q(p.Title)}: {(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "")} (items: {options})");
                return;
            case DatePicker d:
                this.Add(depth, new Item { Kind = "date", Text = d.AutomationId, Enabled = enabled, Date = v => d.Date = v },
                    "date: " + d.Date.ToString(string.IsNullOrEmpty(d.Format) || d.Format == "d" ? "yyyy-MM-dd" : d.Format, CultureInfo.InvariantCulture));
                return;
            case Switch s:
                this.Add(depth, new Item { Kind = "switch", Text = s.AutomationId, Enabled = enabled, Toggle = () => s.IsToggled = !s.IsToggled, Tap = () => s.IsToggled = !s.IsToggled },
                    "switch: " + (s.IsToggled ? "on" : "off"));
                return;
            case ListView list:
                if (list.Header is View header) this.Walk(header, depth, touchOnly);
                foreach (var cell in list.Cells)
                {
                    var texts = string.Join(" | ", Texts(cell));
                    if (list.IsGroupHeader(cell)) { if (!touchOnly && texts != "") this.Line(depth, "— " + texts + " —"); }
                    else this.Add(depth, new Item { Kind = "row", Text = texts, Enabled = enabled, Tap = () => list.NotifyRowTapped(cell) }, "row: " + texts);
                    foreach (var c in Children(cell)) this.Walk(c, depth + 1, true);
                }
                if (list.Footer is View footer) this.Walk(footer, depth, touchOnly);
                return;
            case WebView or HybridWebView:
                this.WritePage(phone.FrameOf((View)e), depth);
                return;
            case ActivityIndicator { IsRunning: true }:
                if (!touchOnly) this.Line(depth, "(busy)");
                return;
        }
        var taps = Taps(e).ToList();
        if (taps.Count > 0)
        {
            var text = string.Join(" ", Texts(e));
            this.Add(depth, new Item { Kind = "link", Text = text, Enabled = enabled, Tap = () => taps.ForEach(t => t.SendTapped((View)e)) },
                text != "" ? "link " + Q(text) : $"link ({ImageName(e) ?? (e is Image ? "image" : e.GetType().Name)})");
            foreach (var c in Children(e)) this.Walk(c, depth + 1, true);
            return;
        }
        if (e is Label label)
        {
            var text = LabelText(label);
            if (!touchOnly && text != "") this.Line(depth, text);
            foreach (var span in label.FormattedText?.Spans ?? new List<Span>())
            {
                var spanTaps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (spanTaps.Count > 0)
                    this.Add(depth + 1, new Item { Kind = "link", Text = span.Text, Enabled = enabled, Tap = () => spanTaps.ForEach(t => t.SendTapped(span)) }, "link " + Q(span.Text));
            }
            return;
        }
        foreach (var c in Children(e)) this.Walk(c, depth, touchOnly);
    }

    /// <summary>A web page's text and its fields, buttons and links.</summary>
    void WritePage(WebFrame frame, int depth)
    {
        if (frame.Doc == null) { this.Line(depth, frame.Loading ? "(loading…)" : "(blank web page)"); return; }
        foreach (var node in frame.Doc.Nodes)
            switch (node)
            {
                case WebText t: this.Line(depth, t.Text); break;
                case WebLink l:
                    this.Add(depth, new Item { Kind = "link", Text = l.Text, Tap = () => frame.Follow(frame.Doc.Resolve(l.Href)) }, "link " + Q(l.Text));
                    break;
                case WebButton b: this.Add(depth, new Item { Kind = "button", Text = b.Text, Tap = () => frame.Submit(b) }, "button " + Q(b.Text)); break;
                case WebField { Type: "checkbox" or "radio" } f:
                    void Check()
                    {
                        // Only radios in the same form with the same name are cleared, so a radio
                        // with no form clears none, unlike a browser, which clears the same-named
                        // radios outside forms in the document.
                        if (f.Type == "radio") f.Form?.Fields.Where(o => o.Name == f.Name).ToList().ForEach(o => o.Checked = false);
                        f.Checked = f.Type == "radio" || !f.Checked;
                    }
                    this.Add(depth, new Item { Kind = f.Type, Text = f.Caption, Tap = Check, Toggle = Check }, $"{f.Type} {Q(f.Caption)}: {(f.Checked ? "[x]" : "[ ]")}");
                    break;
                case WebField { Type: "select" } f:
                    this.Add(depth, new Item
                    {
                        Kind = "select", Text = f.Caption ?? f.Name,
                        Pick = s => f.Value = f.Options[Phone.Match(f.Options.Select(o => o.Text).ToList(), s, "option")].Value,
                    }, $"select {Q(f.Caption ?? f.Name)}: {f.Options.FirstOrDefault(o => o.Value == f.Value).Text} (options: {string.Join(", ", f.Options.Select(o => o.Text))})");
                    break;
                case WebField f:
                    this.Add(depth, new Item { Kind = "field", Text = f.Caption ?? f.Name, Type = s => f.Value = s },
                        $"field {Q(f.Caption ?? f.Name)}: {(f.Type == "password" && !string.IsNullOrEmpty(f.Value) ? "***" : f.Value)}");
                    break;
            }
    }
}
