/*
 * Produces two Google Maps directions links from waypoints in order. One is path-style, with each
 * point as a URL segment. The other is query-style, with origin, destination, escaped pipe-joined
 * intermediate points and driving mode. Both return an empty string for fewer than two waypoints.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

/// <summary>
/// Generates a Google Maps directions URL from waypoints.
/// </summary>
public static class GoogleMapsUrlExporter
{
    public static string GenerateUrl(IReadOnlyList<GeoLocation> waypoints)
    {
        if (waypoints.Count < 2)
            return "";

        var ci = CultureInfo.InvariantCulture;
        // Coordinates use the invariant culture's default double formatting, so the separator is
        // always a dot and the number of decimals varies from value to value.
        var start = $"{waypoints[0].Latitude.ToString(ci)},{waypoints[0].Longitude.ToString(ci)}";
        var end = $"{waypoints[^1].Latitude.ToString(ci)},{waypoints[^1].Longitude.ToString(ci)}";

        var sb = new System.Text.StringBuilder();
        sb.Append("https://www.google.com/maps/dir/");
        sb.Append(start);

        // Intermediate waypoints
        if (waypoints.Count > 2)
        {
            // Skip and Take pass over the first and last waypoints, which the start and end
            // segments already cover.
            var intermediateWaypoints = waypoints.Skip(1).Take(waypoints.Count - 2);
            foreach (var wp in intermediateWaypoints)
            {
                sb.Append($"/{wp.Latitude.ToString(ci)},{wp.Longitude.ToString(ci)}");
            }
        }

        sb.Append($"/{end}");

        return sb.ToString();
    }

    /// <summary>
    /// Generates a Google Maps Directions API link for a browser.
    /// </summary>
    public static string GenerateDirectionsApiUrl(IReadOnlyList<GeoLocation> waypoints)
    {
        if (waypoints.Count < 2)
            return "";

        var ci = CultureInfo.InvariantCulture;
        var origin = waypoints[0].Latitude.ToString(ci) + "," + waypoints[0].Longitude.ToString(ci);
        var destination = waypoints[^1].Latitude.ToString(ci) + "," + waypoints[^1].Longitude.ToString(ci);

        var url = $"https://www.google.com/maps/dir/?api=1&origin={origin}&destination={destination}&travelmode=driving";

        if (waypoints.Count > 2)
        {
            var intermediate = string.Join("|",
                waypoints.Skip(1).Take(waypoints.Count - 2)
                    .Select(w => w.Latitude.ToString(ci) + "," + w.Longitude.ToString(ci)));
            // Only the intermediate list is escaped, so "|" becomes %7C and commas become %2C.
            // Origin and destination are inserted as they are.
            url += "&waypoints=" + System.Uri.EscapeDataString(intermediate);
        }

        return url;
    }
}
