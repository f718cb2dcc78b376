/*
 * Converts an HTML fragment into a FormattedString in a single pass over regex tokens. Whitespace
 * is collapsed first. Each token is then a tag, a run of text or a stray '<'. Bold and italic
 * depth counters decide the font of each text span. A lineStart flag tracks whether the output
 * currently ends at a line break, so block tags do not stack blank lines. A trailing line break is
 * trimmed at the end.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CALDAZA.UI.Mobile.Converter
{
    /// <summary>
    /// Turns an HTML message (announcements, flash messages) into a label's formatted text:
    /// bold and italic runs become spans, line and paragraph ends become line breaks, list items get a bullet,
    /// other tags are dropped and entities decoded.
    /// </summary>
    public class HtmlLabelConverter : IValueConverter
    {
        /// <summary>
        /// The pattern has three alternatives: a tag with an optional slash (group 1) and a name
        /// (group 2), a run of text containing no '&lt;', or a lone '&lt;' that starts no tag,
        /// which is then treated as text.
        /// </summary>
        private static readonly Regex Tokens = new Regex(@"<\s*(/?)\s*([a-zA-Z0-9]+)[^>]*>|[^<]+|<", RegexOptions.Compiled);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formatted = new FormattedString();
            // Collapsing whitespace makes newlines in the source count as single spaces, so only
            // tags produce line breaks.
            var html = Regex.Replace(value as string ?? string.Empty, @"\s+", " ");
            int bold = 0, italic = 0;
            bool lineStart = true;
            foreach (Match token in Tokens.Matches(html))
            {
                string text;
                if (token.Groups[2].Success)
                {
                    bool closing = token.Groups[1].Value == "/";
                    switch (token.Groups[2].Value.ToLowerInvariant())
                    {
                        // Counters rather than flags let nested bold tags work, and Math.Max keeps
                        // an unmatched closing tag from driving the count negative.
                        case "b": case "strong": bold = Math.Max(0, bold + (closing ? -1 : 1)); continue;
                        case "i": case "em": italic = Math.Max(0, italic + (closing ? -1 : 1)); continue;
                        case "br": text = "\n"; break;
                        // An opening li starts a new line unless the output is already at one. For
                        // example, "x<li>y" gives the spans "x", "\n• " and "y".
                        case "li": text = closing ? "\n" : (lineStart ? "" : "\n") + "\u2022 "; break;
                        case "p": case "div": case "ul": case "ol": case "h1": case "h2": case "h3": case "h4":
                            // Block tags add a line break only when the output is not already at a
                            // line start.
                            text = lineStart ? "" : "\n"; break;
                        // Unknown tags, such as span or a, produce no output and leave lineStart
                        // unchanged.
                        default: continue;
                    }
                }
                else
                {
                    text = WebUtility.HtmlDecode(token.Value);
                    // Text at the start of a line loses its leading spaces, so the space left by
                    // whitespace collapsing after a break does not indent the next line.
                    if (lineStart)
                        text = text.TrimStart();
                }
                if (text.Length == 0)
                    continue;
                formatted.Spans.Add(new Span
                {
                    Text = text,
                    FontAttributes = (bold > 0 ? FontAttributes.Bold : FontAttributes.None) | (italic > 0 ? FontAttributes.Italic : FontAttributes.None)
                });
                // Only spans that are actually added update lineStart, so skipped tags and empty
                // text never change it.
                lineStart = text.EndsWith("\n");
            }
            var last = formatted.Spans.Count > 0 ? formatted.Spans[formatted.Spans.Count - 1] : null;
            // If the last span ends with a line break, the break is removed, and a span left empty
            // is dropped. For example, "<p>a</p>" yields "a" and then "\n", and the "\n" span is
            // removed.
            if (last != null && lineStart)
            {
                last.Text = last.Text.TrimEnd('\n');
                if (last.Text.Length == 0)
                    formatted.Spans.Remove(last);
            }
            return formatted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
