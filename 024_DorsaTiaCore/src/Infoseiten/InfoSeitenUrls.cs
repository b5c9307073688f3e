/*
 * Builds links to external info pages for a geographic position. Every coordinate pair goes
 * through Koordinaten, which uses the invariant culture and seven decimals, so a German locale
 * cannot turn the decimal point into a comma and break the URL. Google Maps gets a zoom level
 * converted to a metre altitude through Hoehe, while the geocaching map gets the zoom truncated to
 * an integer. The camping link is chosen by the language prefix of a culture name.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Infoseiten;

/// <summary>URLs für die Infoseiten zu einer Position.</summary>
public static class InfoSeitenUrls
{
    public const string Stellplatz = "https://stellplatz.info";
    public const string Shop = "https://www.routenladen.example/shop";
    public const string CesiumStartseite = "https://www.cesium.com";

    /// <summary>
    /// Maps integer zoom levels 0–22 to the altitude string that GoogleMaps puts before "m". Higher
    /// zoom gives a smaller altitude, and levels 0–3 and 20–22 share a value.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> HoehenJeZoom =
        new Dictionary<int, string>
        {
            [0] = "10000000", [1] = "10000000", [2] = "10000000", [3] = "10000000",
            [4] = "6000000", [5] = "3000000", [6] = "1000000", [7] = "500000",
            [8] = "250000", [9] = "150000", [10] = "100000", [11] = "50000",
            [12] = "20000", [13] = "6500", [14] = "5000", [15] = "4000",
            [16] = "3000", [17] = "1250", [18] = "700", [19] = "500",
            [20] = "330", [21] = "330", [22] = "330"
        };

    /// <summary>Koordinaten als <c>breite,laenge</c> auf 7 Nachkommastellen,
    /// Punkt als Dezimaltrenner.</summary>
    public static string Koordinaten(double breite, double laenge)
        => breite.ToString("0.0000000", CultureInfo.InvariantCulture) + ","
         + laenge.ToString("0.0000000", CultureInfo.InvariantCulture);

    /// <summary>Google Earth (Web) an der angegebenen Position.</summary>
    public static string GoogleEarth(double breite, double laenge)
        => $"https://earth.google.com/web/@{Koordinaten(breite, laenge)},360.0a,100000.0d,1y,0h,0t,0r";

    /// <summary>Google-Maps-Kartensicht in Luftbildansicht.</summary>
    public static string GoogleMaps(double breite, double laenge, double zoom)
        => $"https://www.google.com/maps/@{Koordinaten(breite, laenge)},{Hoehe(zoom)}m/data=!3m1!1e3";

    /// <summary>Geocaching-Karte an der Position im angegebenen Zoom.</summary>
    public static string GeoCaching(double breite, double laenge, double zoom)
        => $"https://www.geocaching.com/map/default.aspx#?ll={Koordinaten(breite, laenge)}&z={(int)zoom}";

    /// <summary>camping.info in der Programmsprache; unbekannte Sprachen
    /// erhalten die englische Seite.</summary>
    public static string Camping(string? kultur)
    {
        // Takes the part before the first hyphen, in lower case. "de-AT" gives "de", " FR " gives
        // "fr", and null or "" gives "", which falls through to the English page.
        string sprache = (kultur ?? "").Trim().Split('-')[0].ToLowerInvariant();
        return sprache switch
        {
            "de" => "https://camping.info/de",
            "it" => "https://camping.info/it",
            "fr" => "https://camping.info/fr",
            "es" => "https://camping.info/es",
            _ => "https://camping.info/en"
        };
    }

    /// <summary>
    /// The cast truncates toward zero, so 12.9 looks up 12 and gives "20000", and -0.5 looks up 0.
    /// Levels outside 0–22, such as 23 or -1, get "100000".
    /// </summary>
    public static string Hoehe(double zoom)
        => HoehenJeZoom.TryGetValue((int)zoom, out var h) ? h : "100000";
}
