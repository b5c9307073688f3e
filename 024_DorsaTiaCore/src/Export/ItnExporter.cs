/*
 * Writes each waypoint as one pipe-separated ITN line to a stream the caller owns, then a final
 * line with the route name in quotes. The stream stays open after the writer is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Exports routes to TomTom ITN (Itinerary) format.
/// Format: Lon|Lat|Name|Type|...\n
/// Types: 0=via, 2=destination, 4=start
/// </summary>
public static class ItnExporter
{
    public static void Export(Stream stream, string routeName, IReadOnlyList<GeoLocation> waypoints)
    {
        using var sw = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true);

        for (int i = 0; i < waypoints.Count; i++)
        {
            var wp = waypoints[i];
            // Coordinates are rounded to five decimals and the dot is removed, so 12.345678
            // becomes 12.34568 and is written as 1234568. Negative values keep their sign.
            var lat = Math.Round(wp.Latitude, 5).ToString("0.00000", CultureInfo.InvariantCulture).Replace(".", "");
            var lon = Math.Round(wp.Longitude, 5).ToString("0.00000", CultureInfo.InvariantCulture).Replace(".", "");

            int type;
            // A single waypoint is typed as start, because the first-index check wins over the
            // last-index check.
            if (i == 0)
                type = 4; // Start
            else if (i == waypoints.Count - 1)
                type = 2; // Destination
            else
                type = 0; // Via

            var name = $"Waypoint {i + 1}";
            sw.WriteLine($"{lon}|{lat}|{name}|{type}|");
        }

        sw.WriteLine($"\"{routeName}\"");
    }
}
