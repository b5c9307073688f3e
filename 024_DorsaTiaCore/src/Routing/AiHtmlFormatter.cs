/*
 * Turns raw HTML from an AI answer into a complete dark-themed page. Code fences are stripped
 * through AiRouteParser.StripCodeFences and the text is parsed with HtmlAgilityPack. Style,
 * script, link and head elements and several formatting attributes are then removed. The remaining
 * body content is wrapped in a fixed stylesheet whose font sizes BuildStylesheet scales. If any
 * step inside the try block throws, the fence-stripped text is wrapped unchanged in the same
 * stylesheet instead.
 */
using HtmlAgilityPack;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Bereinigt von der KI gelieferten HTML-Code für eine einheitliche, gut lesbare Darstellung
/// im Ergebnisfenster: fremde Formatierungen (Style-Blöcke, Inline-Styles, Größenangaben)
/// werden entfernt und durch ein fest definiertes, dunkles Stylesheet ersetzt.
/// </summary>
public static class AiHtmlFormatter
{
    private static string BuildStylesheet(double scale)
    {
        // Scales a base pixel size, rounds it and never goes below 1 px: with scale 1.5, Px(14)
        // gives 21, and with scale 0.01, Px(14) gives 1 instead of 0.
        int Px(double basePx) => (int)Math.Round(Math.Max(1, basePx * scale));

        return
            $"body {{ background-color:#1e1e1e; color:#e8e8e8; font-family:'Segoe UI',Arial,sans-serif; font-size:{Px(14)}px; margin:10px; }}" +
            $"h1 {{ color:#ffffff; font-size:{Px(21)}px; margin:6px 0 10px 0; }}" +
            $"h2 {{ color:#ffffff; font-size:{Px(18)}px; margin:14px 0 6px 0; }}" +
            $"h3 {{ color:#ffffff; font-size:{Px(16)}px; margin:12px 0 4px 0; }}" +
            $"p  {{ color:#dcdcdc; font-size:{Px(14)}px; margin:6px 0; }}" +
            $"a  {{ color:#4ea1ff; }}" +
            $"b, strong {{ color:#ffffff; }}" +
            $"ul, ol {{ margin:6px 0 6px 22px; color:#dcdcdc; font-size:{Px(14)}px; }}" +
            $"li {{ margin:3px 0; }}" +
            $"table {{ border-collapse:collapse; width:100%; background-color:#262626; margin:10px 0; }}" +
            $"th {{ text-align:left; color:#ffffff; background-color:#333333; padding:7px 9px; border:1px solid #454545; font-size:{Px(14)}px; }}" +
            $"td {{ color:#dddddd; padding:7px 9px; border:1px solid #3a3a3a; font-size:{Px(13)}px; }}";
    }

    /// <summary>
    /// Nimmt rohes KI-HTML entgegen und liefert eine standardisierte, dunkel gehaltene Darstellung.
    /// </summary>
    public static string ToReadableHtml(string aiHtml, double fontScale = 1)
    {
        // Built outside the try block so that the catch fallback can use it too; a zero or
        // negative scale falls back to 1.
        string stylesheet = BuildStylesheet(fontScale <= 0 ? 1 : fontScale);
        string raw = AiRouteParser.StripCodeFences(aiHtml);
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        try
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(raw);

            // KI-Code enthält oft eigene <style>-Blöcke mit anderen Farben -> komplett entfernen
            RemoveNodes(doc, "//style");
            RemoveNodes(doc, "//script");
            RemoveNodes(doc, "//link");
            // Removing head also drops title and meta elements, so only body content or loose
            // top-level markup remains.
            RemoveNodes(doc, "//head");

            // Inline-Formatierung vereinheitlichen (style/.../bgcolor entfernen)
            foreach (HtmlNode node in doc.DocumentNode.DescendantsAndSelf())
            {
                if (!node.HasAttributes) continue;
                node.Attributes.Remove("style");
                node.Attributes.Remove("bgcolor");
                node.Attributes.Remove("color");
                node.Attributes.Remove("class");
                node.Attributes.Remove("width");
                node.Attributes.Remove("height");
            }

            // When the input has no body element, the whole cleaned document is used, for example
            // a bare table fragment.
            string body = doc.DocumentNode.SelectSingleNode("//body")?.InnerHtml
                          ?? doc.DocumentNode.InnerHtml;

            var sb = new System.Text.StringBuilder();
            sb.Append("<html><head><style>");
            sb.Append(stylesheet);
            sb.Append("</style></head><body>");
            sb.Append(body);
            sb.Append("</body></html>");
            return sb.ToString();
        }
        catch
        {
            // Im Zweifel: rohen Code mit dem Stylesheet umschließen
            return $"<html><head><style>{stylesheet}</style></head><body>{raw}</body></html>";
        }
    }

    private static void RemoveNodes(HtmlDocument doc, string xpath)
    {
        HtmlNodeCollection? nodes = doc.DocumentNode.SelectNodes(xpath);
        if (nodes == null) return;
        // Iterates over a copied list, so detaching nodes from the document does not alter the
        // sequence being looped over.
        foreach (HtmlNode node in nodes.ToList())
        {
            node.Remove();
        }
    }
}
