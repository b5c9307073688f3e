/*
 * Fills an HTML map template by plain text replacement of its placeholders and produces the GPX
 * pieces a track needs. BaueGpx writes point pairs as a one-segment GPX track, GpxDataUri wraps
 * that text as a base64 data URI, and BaueHtml inserts such a URI into the template. A null or
 * empty URI, as when BaueGpx gets fewer than two points, switches the track off in the page.
 */
namespace DorsaTia.Core.Infoseiten;

/// <summary>
/// Füllt die Karten-Vorlage und baut die GPX-Strecke ein.
/// </summary>
public static class Terrain3DSeite
{
    /// <summary>
    /// Setzt Standort, Optionen und die optionale Strecke in die Vorlage ein.
    /// <paramref name="gpxUri"/> leer schaltet die Strecke aus.
    /// </summary>
    public static string BaueHtml(string vorlage, double breite,
        double laenge, double zoom, string? token,
        Terrain3DOptionen? optionen, string? gpxUri)
    {
        if (vorlage == null)
        {
            throw new ArgumentNullException(nameof(vorlage));
        }

        // Null options fall back to Vorgabe, so every switch placeholder becomes false.
        optionen ??= Terrain3DOptionen.Vorgabe;

        var h = vorlage;
        // Invariant culture keeps a dot as decimal separator, e.g. 47.5 becomes "47.50000" even
        // where the current culture would write "47,50000".
        h = h.Replace("{ LATITUDE }",
            breite.ToString("0.00000",
                System.Globalization.CultureInfo.InvariantCulture));
        h = h.Replace("{ LONGITUDE }",
            laenge.ToString("0.00000",
                System.Globalization.CultureInfo.InvariantCulture));
        h = h.Replace("{ ALTITUDE }",
            InfoSeitenUrls.Hoehe(zoom));
        // The token is put in single quotes with any single quotes inside it removed, so it can't
        // end the literal early; a null token gives ''.
        h = h.Replace("{ APIKEY }",
            $"'{(token ?? "").Replace("'", "")}'");

        h = h.Replace("{ IsShowLabelsEnabled }",
            Js(optionen.Labels));
        h = h.Replace("{ IsShowBuildingsEnabled }",
            Js(optionen.Buildings));
        h = h.Replace("{ IsShowFogEnabled }",
            Js(optionen.Fog));
        h = h.Replace("{ IsShowWaterEnabled }",
            Js(optionen.Water));
        h = h.Replace("{ IsLightningEnabled }",
            Js(optionen.Lightning));

        // Both GPX placeholders are replaced on either branch, so none is left unfilled in the
        // page.
        if (!String.IsNullOrEmpty(gpxUri))
        {
            h = h.Replace("{ IsOpenGpxFileEnabled }", "true");
            h = h.Replace("{ GpxFileUri }", $"'{gpxUri}'");
        }
        else
        {
            h = h.Replace("{ IsOpenGpxFileEnabled }", "false");
            h = h.Replace("{ GpxFileUri }", "''");
        }

        return h;
    }

    private static string Js(bool b) => b ? "true" : "false";

    /// <summary>
    /// GPX als Daten-Uri.
    /// </summary>
    public static string GpxDataUri(string gpx)
    {
        // A null GPX text encodes as empty, giving a URI with an empty base64 payload.
        var bytes = System.Text.Encoding.UTF8.GetBytes(gpx ?? "");

        return $"data:application/gpx+xml;base64,{Convert.ToBase64String(bytes)}";
    }

    /// <summary>
    /// Baut aus Breite/Länge-Paaren eine einfache GPX-Spur.
    /// </summary>
    public static string? BaueGpx(
        IReadOnlyList<(double Breite, double Laenge)> punkte,
        string? name)
    {
        // Fewer than two points give null instead of a track.
        if (punkte == null || punkte.Count < 2)
        {
            return null;
        }

        var s = new System.Text.StringBuilder(punkte.Count * 60 + 200);
        s.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
        s.Append("<gpx version=\"1.1\" creator=\"Dorsatia\" " +
            "xmlns=\"http://www.topografix.com/GPX/1/1\">\n");
        // Escape replaces XML special characters in the name, e.g. "&" becomes "&amp;".
        s.Append($"<trk><name>{System.Security.SecurityElement.Escape(name ?? "")}</name>" +
            $"<trkseg>\n");

        foreach (var p in punkte)
        {
            // Coordinates get six decimals with a dot, whatever the current culture.
            s.Append("<trkpt lat=\"").Append(p.Breite.ToString("0.000000",
                System.Globalization.CultureInfo.InvariantCulture));
            s.Append("\" lon=\"").Append(p.Laenge.ToString("0.000000",
                System.Globalization.CultureInfo.InvariantCulture));
            s.Append("\"/>\n");
        }

        s.Append("</trkseg></trk>\n</gpx>\n");

        return s.ToString();
    }
}
