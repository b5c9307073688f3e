/*
 * Writes a GPX 1.1 document with metadata, an optional list of flagged waypoints and one route.
 * Its two public variants differ only in whether intermediate route points get a shaping-point
 * extension. Both delegate to one private writer. The waypoint list serves twice: as wpt elements,
 * and as the set that decides which route points stay unmarked. The caller's stream stays open
 * because the writer is created with CloseOutput off.
 */
using System.Xml;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Garmin GPX 1.1 export. Two modes:
/// - BaseCamp:  route points without shaping point markers.
/// - Navigator: intermediate route points that are not waypoints are marked as trp:ShapingPoint.
/// </summary>
public static class GarminGpxExporter
{
    /// <summary>
    /// Plain route export: no route point is marked as shaping.
    /// </summary>
    public static void ExportBaseCamp(Stream stream, string routeName, IReadOnlyList<GeoLocation> points, IReadOnlyList<GeoLocation>? waypoints = null)
    {
        Export(stream, routeName, points, waypoints, useShapingPoints: false);
    }

    /// <summary>
    /// Marks every intermediate route point that does not coincide with a waypoint.
    /// </summary>
    public static void ExportNavigator(Stream stream, string routeName, IReadOnlyList<GeoLocation> points, IReadOnlyList<GeoLocation>? waypoints = null)
    {
        Export(stream, routeName, points, waypoints, useShapingPoints: true);
    }

    private static void Export(Stream stream, string routeName, IReadOnlyList<GeoLocation> allPoints,
        IReadOnlyList<GeoLocation>? waypoints, bool useShapingPoints)
    {
        // Invariant culture keeps the decimal point fixed whatever the current culture is: six
        // decimals for coordinates and one for elevation.
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        // Disposing the writer at method end flushes the XML but leaves the stream open for the
        // caller.
        using var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });

        writer.WriteStartDocument();
        writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
        writer.WriteAttributeString("version", "1.1");
        writer.WriteAttributeString("creator", "CalleLin - https://www.planner.example");
        writer.WriteAttributeString("xmlns", "gpxx", null, "http://www.garmin.com/xmlschemas/GpxExtensions/v3");
        writer.WriteAttributeString("xmlns", "trp", null, "http://www.garmin.com/xmlschemas/TripExtensions/v1");

        // Metadata
        writer.WriteStartElement("metadata");
        writer.WriteElementString("name", routeName);
        // Round-trip UTC timestamp of the export moment, so two exports of the same route differ
        // in this element.
        writer.WriteElementString("time", DateTime.UtcNow.ToString("o"));
        writer.WriteEndElement(); // metadata

        // Waypoints first
        if (waypoints != null)
        {
            for (int i = 0; i < waypoints.Count; i++)
            {
                GeoLocation wp = waypoints[i];
                writer.WriteStartElement("wpt");
                writer.WriteAttributeString("lat", wp.Latitude.ToString("F6", ci));
                writer.WriteAttributeString("lon", wp.Longitude.ToString("F6", ci));
                if (wp.Altitude.HasValue) writer.WriteElementString("ele", wp.Altitude.Value.ToString("F1", ci));
                // Waypoints are named by position from 1. The first gets a green flag, the last a
                // red one and the rest blue; a single waypoint counts as first.
                writer.WriteElementString("name", $"WP {i + 1}");
                writer.WriteElementString("sym", i == 0 ? "Flag, Green" : (i == waypoints.Count - 1 ? "Flag, Red" : "Flag, Blue"));
                writer.WriteEndElement(); // wpt
            }
        }

        // Route
        writer.WriteStartElement("rte");
        writer.WriteElementString("name", routeName);

        for (int i = 0; i < allPoints.Count; i++)
        {
            GeoLocation pt = allPoints[i];
            writer.WriteStartElement("rtept");
            writer.WriteAttributeString("lat", pt.Latitude.ToString("F6", ci));
            writer.WriteAttributeString("lon", pt.Longitude.ToString("F6", ci));
            if (pt.Altitude.HasValue) writer.WriteElementString("ele", pt.Altitude.Value.ToString("F1", ci));

            // ShapingPoint: intermediate points that are not waypoints, only in Navigator mode
            bool isWaypoint = waypoints != null && waypoints.Any(w =>
                Math.Abs(w.Latitude - pt.Latitude) < 0.0001 && Math.Abs(w.Longitude - pt.Longitude) < 0.0001);
            // A point counts as a waypoint when some waypoint lies within 0.0001 degrees in both
            // latitude and longitude; each route point does a linear scan of the waypoints. The
            // first and last route points are never marked, and BaseCamp mode marks none. Example:
            // with five route points and no waypoints, Navigator marks indices 1 to 3.
            if (useShapingPoints && !isWaypoint && i > 0 && i < allPoints.Count - 1)
            {
                // trp:ShapingPoint extension
                writer.WriteStartElement("extensions");
                // Empty element in the trip extensions namespace; its presence alone marks the
                // point.
                writer.WriteStartElement("ShapingPoint", "http://www.garmin.com/xmlschemas/TripExtensions/v1");
                writer.WriteEndElement();
                writer.WriteEndElement(); // extensions
            }

            writer.WriteEndElement(); // rtept
        }

        writer.WriteEndElement(); // rte
        writer.WriteEndElement(); // gpx
        writer.WriteEndDocument();
    }
}
