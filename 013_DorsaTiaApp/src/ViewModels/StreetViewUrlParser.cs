using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Standort und Kurs, die ein Google-Street-View-URL fuer ein Panorama
/// codiert.
/// </summary>
public readonly record struct StreetViewFix(double Latitude, double Longitude, double Bearing);

/// <summary>
/// Liest das gerade betrachtete Panorama aus dem URL des Viewers.
/// </summary>
/// <remarks>
/// Zwei Formen: <list type="bullet">
/// <item>lang: <c>/maps/@lat,lon,…,&lt;kurs&gt;h,…</c> — der Kurs steht im
/// Abschnitt mit der Endung «h»;</item>
/// <item>kurz: <c>?cbll=lat,lon&amp;cbp=11,heading,0,0,0&amp;layer=c</c>.</item>
/// </list>
/// </remarks>
public static class StreetViewUrlParser
{
    // «(?:www\.)?» deckt auch www.google.com ab.
    private static readonly Regex LongFormHead = new(
        @"^https?://(?:www\.)?google\.[a-z.]+/maps/@",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// The sign and digit pattern admit no exponent or thousands separators, matching the TryParse
    /// styles below.
    /// </summary>
    private static readonly Regex ShortFormCbll = new(
        @"[?&]cbll=(?<lat>-?\d+(?:\.\d+)?),(?<lon>-?\d+(?:\.\d+)?)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Only the second cbp value is read as heading; the first field is skipped whatever its
    /// number.
    /// </summary>
    private static readonly Regex ShortFormCbp = new(
        @"[?&]cbp=\d+(?:\.\d+)?,(?<h>-?\d+(?:\.\d+)?)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// <c>null</c>, wenn der URL keine der beiden Formen hat.
    /// </summary>
    public static StreetViewFix? TryParse(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        try
        {
            // Long form is tried first; a URL matching neither yields null and any exception is
            // swallowed into null.
            return TryParseLongForm(url) ?? TryParseShortForm(url);
        }
        catch
        {
            return null;
        }
    }

    private static StreetViewFix? TryParseLongForm(string url)
    {
        var head = LongFormHead.Match(url);
        if (!head.Success)
        {
            return null;
        }

        // Nach dem «@»: lat,lon,… durch Kommas getrennt.
        var segments = url[head.Length..].Split(
            ',', StringSplitOptions.RemoveEmptyEntries);

        // Fewer than two segments cannot hold both coordinates.
        if (segments.Length < 2)
        {
            return null;
        }

        if (!TryParse(segments[0], out double lat)
            || !TryParse(segments[1], out double lon))
        {
            return null;
        }

        // Der Kurs steht im ersten Abschnitt mit der Endung «h».
        double bearing = 0;
        // The first segment ending in h is taken as heading, e.g. "87.5h" gives 87.5; none found
        // keeps 0.
        string jsOffset = segments.FirstOrDefault(
            p => p.EndsWith("h", StringComparison.Ordinal));

        if (jsOffset is not null)
        {
            // An unparsable heading leaves bearing at 0 because TryParse sets its out value to 0
            // on failure.
            TryParse(jsOffset[..^1], out bearing);
        }

        return new StreetViewFix(lat, lon, NormalizeBearing(bearing));
    }

    /// <summary>Die kurze Form mit <c>cbll</c> und <c>cbp</c>.</summary>
    private static StreetViewFix? TryParseShortForm(string url)
    {
        var cbll = ShortFormCbll.Match(url);
        if (!cbll.Success)
        {
            return null;
        }

        if (!TryParse(cbll.Groups["lat"].Value, out double lat)
            || !TryParse(cbll.Groups["lon"].Value, out double lon))
        {
            return null;
        }

        double bearing = 0;
        var cbp = ShortFormCbp.Match(url);
        if (cbp.Success)
        {
            TryParse(cbp.Groups["h"].Value, out bearing);
        }

        return new StreetViewFix(lat, lon, NormalizeBearing(bearing));
    }

    /// <summary>Auf 0 bis unter 360 Grad.</summary>
    public static double NormalizeBearing(double heading)
    {
        if (double.IsNaN(heading) || double.IsInfinity(heading))
        {
            return 0;
        }

        // The C# remainder keeps the sign, so -30 % 360 is -30 and is shifted to 330.
        double normalized = heading % 360d;

        return normalized < 0 ? normalized + 360d : normalized;
    }

    /// <summary>Fuer den Regler: -180..+180, auf ganze Grad gerundet.</summary>
    public static int ToSliderAngle(double bearing)
    {
        double normalized = NormalizeBearing(bearing);

        if (normalized <= 180)
        {
            // Exactly 180 stays +180; values above map to negatives, so the slider never shows
            // -180 from a parsed bearing.
            return (int)Math.Round(normalized, 0, MidpointRounding.AwayFromZero);
        }

        // 315 → -45, 225 → -135
        return (int)Math.Round((360 - normalized) * -1, 0, MidpointRounding.AwayFromZero);
    }

    /// <summary>Der Weg vom Regler zurueck ist die Normalisierung, sonst
    /// nichts.</summary>
    public static double FromSliderAngle(int angle) => NormalizeBearing(angle);

    /// <summary>
    /// No thousands separators or exponents are accepted, so "1,5" or "1e3" fail instead of being
    /// misread.
    /// </summary>
    private static bool TryParse(string text, out double value) =>
        double.TryParse(
            text,
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture,
            out value);
}
