/*
 * Produces Google Maps directions links from an ordered list of locations. One form is path-style,
 * with every point as a segment; the other is query-style, with origin and destination parameters
 * and the middle points in a waypoints parameter. Both return an empty string for fewer than two
 * points. Both format coordinates with invariant culture and default double formatting, so the
 * digit count follows each value rather than a fixed precision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Exports route via points to a Google Maps URL.
/// Format: https://www.google.com/maps/dir/start/via1/via2/end
/// </summary>
public static class GoogleMapsUrlExporter
{
    public static string GenerateUrl(IReadOnlyList<GeoLocation> waypoints)
    {
        // With no destination there is no route, so the result is empty rather than a single-point
        // link.
        if (waypoints.Count < 2)
            return "";

        CultureInfo ci = CultureInfo.InvariantCulture;
        string start = $"{waypoints[0].Latitude.ToString(ci)},{waypoints[0].Longitude.ToString(ci)}";
        string end = $"{waypoints[^1].Latitude.ToString(ci)},{waypoints[^1].Longitude.ToString(ci)}";

        StringBuilder sb = new();
        sb.Append("https://www.google.com/maps/dir/");
        sb.Append(start);

        if (waypoints.Count > 2)
        {
            // Only the middle points become extra segments; start and end are written separately.
            foreach (GeoLocation wp in waypoints.Skip(1).Take(waypoints.Count - 2))
            {
                sb.Append($"/{wp.Latitude.ToString(ci)},{wp.Longitude.ToString(ci)}");
            }
        }

        sb.Append($"/{end}");
        return sb.ToString();
    }

    public static string GenerateDirectionsApiUrl(IReadOnlyList<GeoLocation> waypoints)
    {
        if (waypoints.Count < 2)
            return "";

        CultureInfo ci = CultureInfo.InvariantCulture;
        string origin = $"{waypoints[0].Latitude.ToString(ci)},{waypoints[0].Longitude.ToString(ci)}";
        string dest = $"{waypoints[^1].Latitude.ToString(ci)},{waypoints[^1].Longitude.ToString(ci)}";

        // The travel mode is always driving; the origin and destination are inserted as formatted.
        string url = $"https://www.google.com/maps/dir/?api=1&origin={origin}&destination={dest}&travelmode=driving";

        if (waypoints.Count > 2)
        {
            // Middle points are joined by | and the joined string is percent-escaped, so each
            // separator becomes %7C.
            string? waypointParams = string.Join("|",
                waypoints.Skip(1).Take(waypoints.Count - 2)
                    .Select(w => $"{w.Latitude.ToString(ci)},{w.Longitude.ToString(ci)}"));
            url += $"&waypoints={Uri.EscapeDataString(waypointParams)}";
        }

        return url;
    }
}
