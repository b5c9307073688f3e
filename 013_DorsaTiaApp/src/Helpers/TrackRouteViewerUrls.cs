/*
 * Builds links that open a list of route points in four external route viewers. The Google Maps
 * and TomTom builders first pass the points through ReduceEvenly with their own caps, while
 * Kurviger and MapChannels use every point. Coordinates go through Coord, which always writes
 * seven decimals with a dot. The TomTom builder also writes signs through Signed and cleans names
 * through CleanupWayPointName. All members are static and keep no state, and each builder throws
 * ArgumentException for null or fewer than two points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Adressen für die Routenbetrachter: Google Maps, Kurviger, MapChannels und
/// der TomTom-Routenplaner. Für Google Maps und TomTom wird die Punktliste
/// vorher ausgedünnt.
/// </summary>
public static class TrackRouteViewerUrls
{
    /// <summary>
    /// Caps passed to ReduceEvenly by the Google Maps and TomTom builders, with the first and last
    /// point counted in.
    /// </summary>
    public const int GoogleMaxPoints = 16;
    public const int TomTomMaxPoints = 29;

    /// <summary>
    /// Gleichmäßig verteilt, erster und letzter immer enthalten; max wird auf
    /// mindestens zwei angehoben.
    /// </summary>
    public static List<T> ReduceEvenly<T>(IReadOnlyList<T> points, int max)
    {
        // A null list yields an empty list instead of an exception.
        if (points is null)
        {
            return [];
        }
        if (max < 2)
        {
            max = 2;
        }
        // A list already within the cap comes back as a new list holding the same items.
        if (points.Count <= max)
        {
            return points.ToList();
        }
        var result = new List<T>(max) { points[0] };
        // The first and last points take two slots, so only max minus two slots remain for the
        // points in between.
        int mittelteil = max - 2;
        for (int i = 1; i <= mittelteil; i++)
        {
            // Spreads the inner slots evenly over the index range. For 20 points and max 16:
            // mittelteil is 14 and the step is 19/15. i=1 gives round(1.27)=1, and i=14 gives
            // round(17.73)=18, the last inner index. Math.Round uses banker's rounding on exact
            // halves.
            int idx = (int)Math.Round((double)i * (points.Count - 1) / (mittelteil + 1));
            // The clamp keeps the first and last points out of the inner loop, since they are
            // added separately.
            idx = Math.Clamp(idx, 1, points.Count - 2);
            if (result.Count == 0 || !ReferenceEquals(result[^1], points[idx]))
            {
                result.Add(points[idx]);
            }
        }
        result.Add(points[^1]);
        return result;
    }

    // Sieben Dezimalstellen je Koordinate
    private const string CoordFormat = "0.0000000";

    /// <summary>
    /// Uses the invariant culture so that a German locale cannot turn the decimal point into a
    /// comma, which the URLs would read as a separator.
    /// </summary>
    private static string Coord(GeoLocation p, string delimiter = ",")
        => $"{p.Latitude.ToString(CoordFormat, CultureInfo.InvariantCulture)}{delimiter}{p.Longitude.ToString(CoordFormat, CultureInfo.InvariantCulture)}";

    /// <summary>
    /// Google-Maps-Wegbeschreibung: die ausgedünnten Punkte als Pfadabschnitte,
    /// danach Mittelpunkt und Zoomstufe der Ansicht.
    /// </summary>
    public static string BuildGoogleMapsUrl(IReadOnlyList<GeoLocation> points, double centerLatitude, double centerLongitude, double zoom)
    {
        if (points is null || points.Count < 2)
        {
            throw new ArgumentException("Google Maps braucht mindestens zwei Punkte.", nameof(points));
        }
        var reduced = ReduceEvenly(points, GoogleMaxPoints);
        var path = new StringBuilder();
        foreach (var p in reduced)
        {
            path.Append(Coord(p));
            path.Append('/');
        }
        // The view part looks like "@48.1000000,11.5000000,12.30z", with the zoom rounded to two
        // decimals.
        path.Append('@').Append(centerLatitude.ToString(CoordFormat, CultureInfo.InvariantCulture))
            .Append(',').Append(centerLongitude.ToString(CoordFormat, CultureInfo.InvariantCulture))
            .Append(',').Append(Math.Round(zoom, 2).ToString("0.00", CultureInfo.InvariantCulture))
            .Append('z');
        return $"https://www.google.com/maps/dir/{path}";
    }

    /// <summary>
    /// Kurviger: alle Punkte als "point"-Parameter, Stützpunkte als "shaping",
    /// Namen als "pname" und optional die Gewichtung.
    /// </summary>
    public static string BuildKurvigerUrl(IReadOnlyList<ViewerPoint> points, string weighting = null)
    {
        if (points is null || points.Count < 2)
        {
            throw new ArgumentException("Kurviger braucht mindestens zwei Punkte.", nameof(points));
        }
        var url = new StringBuilder();
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            // The comma inside a coordinate is written already encoded as %2C. The unencoded & and
            // = mark the parameters.
            url.Append("point=").Append(Coord(p.Location, "%2C"));
            if (p.IsShapingPoint)
            {
                // The suffix i is the index in the full list, because Kurviger gets every point
                // without thinning.
                url.Append("&shaping.").Append(i.ToString(CultureInfo.InvariantCulture)).Append("=true");
            }
            if (!string.IsNullOrEmpty(p.Name))
            {
                url.Append("&pname.").Append(i.ToString(CultureInfo.InvariantCulture)).Append('=').Append(HttpUtility.UrlEncode(p.Name));
            }
            if (i < points.Count - 1)
            {
                url.Append('&');
            }
        }
        if (!string.IsNullOrEmpty(weighting))
        {
            // The weighting value is appended without URL encoding. It comes from
            // KurvigerWeighting.
            url.Append("&weighting=").Append(weighting);
        }
        return $"https://kurviger.de/?{url}";
    }

    /// <summary>
    /// Die Kurviger-Gewichtung zur Routenvorgabe; null, wenn keine übergeben wird.
    /// </summary>
    public static string KurvigerWeighting(RoutingPreferenceEnum preference)
    {
        // Fast_02 and any unknown value give null, so BuildKurvigerUrl adds no weighting
        // parameter.
        return preference switch
        {
            RoutingPreferenceEnum.Manually => "fastest",
            RoutingPreferenceEnum.Time_01 => "fastest",
            RoutingPreferenceEnum.Fast_02 => null,
            RoutingPreferenceEnum.Balanced_03 => "curvaturefastest",
            RoutingPreferenceEnum.Curvy_04 => "curvaturebooster",
            RoutingPreferenceEnum.WindingnessLow => "fastest",
            RoutingPreferenceEnum.WindingnessNormal => "curvaturefastest",
            RoutingPreferenceEnum.WindingnessHigh => "curvaturebooster",
            _ => null,
        };
    }

    /// <summary>
    /// MapChannels/RouteMaps: alle Punkte durch Kommas getrennt im Parameter "route".
    /// </summary>
    public static string BuildMapChannelsUrl(IReadOnlyList<GeoLocation> points)
    {
        if (points is null || points.Count < 2)
        {
            throw new ArgumentException("MapChannels braucht mindestens zwei Punkte.", nameof(points));
        }
        // Coordinate pairs and the points themselves are both separated by commas, as in
        // lat,lon,lat,lon.
        var route = string.Join(",", points.Select(p => Coord(p)));
        return $"https://www.mapchannels.com/routemaps3/map.htm?route={route}";
    }

    /// <summary>
    /// TomTom-Routenplaner: die ausgedünnten Punkte als benannte Wegpunkte in
    /// "sorted", die Ansicht ("p") auf die Mitte der Punkte gesetzt.
    /// </summary>
    public static string BuildTomTomPlanUrl(IReadOnlyList<ViewerPoint> points, string cultureIsoCode,
        double zoom, string startName = "Start", string stopName = "Stop", string finishName = "Finish")
    {
        if (points is null || points.Count < 2)
        {
            throw new ArgumentException("Der TomTom-Routenplaner braucht mindestens zwei Punkte.", nameof(points));
        }
        // The center comes from the bounding box of all points, before the list is thinned, so it
        // can differ from the center of the reduced points.
        double minLat = points.Min(p => p.Location.Latitude);
        double maxLat = points.Max(p => p.Location.Latitude);
        double minLon = points.Min(p => p.Location.Longitude);
        double maxLon = points.Max(p => p.Location.Longitude);
        var center = new GeoLocation((minLat + maxLat) / 2, (minLon + maxLon) / 2);
        var reduced = ReduceEvenly(points, TomTomMaxPoints);
        var sorted = new List<string>(reduced.Count);
        for (int i = 0; i < reduced.Count; i++)
        {
            var p = reduced[i];
            var lat = "V" + Signed(p.Location.Latitude);
            var lon = "J" + Signed(p.Location.Longitude);
            // Without a name, the first point gets startName and the last gets finishName. A
            // middle point gets stopName plus its index in the reduced list, e.g. "Stop_3".
            var name = !string.IsNullOrEmpty(p.Name) ? p.Name
                : i == 0 ? startName : i == reduced.Count - 1 ? finishName : $"{stopName}_{i}";
            // The name is cleaned first, so it cannot cut the ~-separated fields or the
            // parenthesised r parameter, and then URL-encoded.
            sorted.Add($"h~{lat}~{lon}~Vaddr~J{HttpUtility.UrlEncode(CleanupWayPointName(name))}");
        }
        // The view parameter has the form p=lat,lon,zoomz, using the bounding-box center.
        var quer = $"?p={Coord(center)},{Math.Round(zoom, 2).ToString("0.00", CultureInfo.InvariantCulture)}z";
        return string.Concat(
            $"https://plan.tomtom.com/{cultureIsoCode}/route/plan{quer}&",
            $"r=(costModel:FASTEST,routingProvider:GLOBAL,sorted:({string.Join(",", sorted)}),",
            "travelMode:CAR,vehicleParameters:(axleWeight:-+,height:-+,length:-+,maxSpeed:-+,vehicleModelId:-+,weight:-+,width:-+))");
    }

    // TomTom kennt das Vorzeichen nicht im Wert sondern vor der Koordinate
    private static string Signed(double value)
        => value > 0 ? value.ToString(CoordFormat, CultureInfo.InvariantCulture)
            : "~F" + Math.Abs(value).ToString(CoordFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Replaces each delimiter character with an underscore, e.g. "A&amp;B (x)" becomes "A_B _x_".
    /// Null or empty input gives an empty string.
    /// </summary>
    public static string CleanupWayPointName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }
        var cleaned = new StringBuilder(name.Length);
        foreach (var c in name)
        {
            // Zeichen, die in der URL des TomTom-Planers als Trennzeichen dienen
            cleaned.Append(c is '#' or '&' or '(' or ')' or ',' or ':' or '?' or '~' ? '_' : c);
        }
        return cleaned.ToString();
    }

    /// <summary>
    /// Ein Routenpunkt für die Betrachter, wahlweise als Stützpunkt und mit Namen.
    /// </summary>
    public readonly record struct ViewerPoint(GeoLocation Location, bool IsShapingPoint, string Name);
}
