/*
 * Extracts waypoints from an AI answer laid out as an HTML table. StripCodeFences removes Markdown
 * fence markers and surrounding whitespace. ParseWaypoints then reads the table rows and turns
 * each row with parseable coordinates into an AiWaypoint.
 */
using HtmlAgilityPack;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Wertet die Wegpunktliste aus, die eine KI in ihrer Antwort liefert,
/// z.B. &lt;tr&gt;&lt;td&gt;0&lt;/td&gt;&lt;td&gt;Start-Adresse&lt;/td&gt;&lt;td&gt;52.52000&lt;/td&gt;&lt;td&gt;13.40500&lt;/td&gt;&lt;td&gt;Address&lt;/td&gt;&lt;/tr&gt; ...
/// </summary>
public static class AiRouteParser
{
    /// <summary>
    /// Order matters: the html-tagged fence is removed first, because removing plain backticks
    /// first would leave a stray html word behind.
    /// </summary>
    private static readonly string[] CodeFences = ["```html", "```"];

    /// <summary>
    /// Entfernt Markdown-Codefences (```html ... ```), in denen die KI ihr HTML manchmal einpackt.
    /// </summary>
    public static string StripCodeFences(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return string.Empty;

        string cleaned = html.Trim();
        foreach (string fence in CodeFences)
        {
            cleaned = cleaned.Replace(fence, string.Empty);
        }

        return cleaned.Trim();
    }

    /// <summary>
    /// Liest die Wegpunkte aus dem HTML-Tabellenteil (Nummer, Name, Breite, Länge, Adresse).
    /// </summary>
    public static List<AiWaypoint> ParseWaypoints(string? html)
    {
        var waypoints = new List<AiWaypoint>();
        string cleaned = StripCodeFences(html);
        if (string.IsNullOrWhiteSpace(cleaned)) return waypoints;

        var doc = new HtmlDocument();
        doc.LoadHtml(cleaned);

        // Rows under an explicit tbody are preferred; without one, every tr in any table is taken.
        HtmlNodeCollection? rows = doc.DocumentNode.SelectNodes("//table/tbody/tr")
            ?? doc.DocumentNode.SelectNodes("//table//tr");
        if (rows == null) return waypoints;

        int fallbackId = 1;
        foreach (HtmlNode row in rows)
        {
            HtmlNodeCollection? cells = row.SelectNodes("td");
            // Rows with fewer than five td cells, such as header rows built from th, are skipped;
            // the first cell with the row number is never read.
            if (cells == null || cells.Count < 5) continue;

            string name = HtmlEntity.DeEntitize(cells[1].InnerText.Trim());
            string latStr = cells[2].InnerText.Trim();
            string lonStr = cells[3].InnerText.Trim();
            string address = HtmlEntity.DeEntitize(cells[4].InnerText.Trim());

            // Coordinates use invariant culture, so 52.52000 parses while 52,52000 fails and the
            // row is dropped.
            if (!double.TryParse(latStr, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double lat)) continue;
            if (!double.TryParse(lonStr, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double lon)) continue;

            // The Id counts accepted rows only: if the second row is dropped, the third row gets
            // Id 2.
            waypoints.Add(new AiWaypoint(fallbackId++, name, lat, lon, address));
        }

        return waypoints;
    }
}
