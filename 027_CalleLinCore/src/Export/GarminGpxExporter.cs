/*
 * Writes a GPX 1.1 document that declares the Garmin extension namespaces. Optional waypoints come
 * first as wpt elements with flag symbols, then every point is written as a rtept of a single
 * route. The two public entry points differ only in one respect: the navigator variant marks
 * interior route points that do not match a waypoint with an empty Garmin ShapingPoint extension.
 * The caller's stream stays open after the XmlWriter is disposed.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

public static class GarminGpxExporter
{
    public static void ExportBaseCamp(Stream stream, string routeName, IReadOnlyList<GeoLocation> points, IReadOnlyList<GeoLocation>? waypoints = null)
    {
        // BaseCamp output never contains shaping markers.
        Export(stream, routeName, points, waypoints, false);
    }

    public static void ExportNavigator(Stream stream, string routeName, IReadOnlyList<GeoLocation> points, IReadOnlyList<GeoLocation>? waypoints = null)
    {
        Export(stream, routeName, points, waypoints, true);
    }

    private static void Export(Stream stream, string routeName, IReadOnlyList<GeoLocation> allPoints, IReadOnlyList<GeoLocation>? waypoints, bool useShapingPoints)
    {
        var ci = CultureInfo.InvariantCulture;
        using var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });
        writer.WriteStartDocument();
        writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
        writer.WriteAttributeString("version", "1.1");
        writer.WriteAttributeString("creator", "CalleLin - https://www.navtool.example");
        writer.WriteAttributeString("xmlns", "gpxx", null, "http://www.garmin.com/xmlschemas/GpxExtensions/v3");
        writer.WriteAttributeString("xmlns", "trp", null, "http://www.garmin.com/xmlschemas/TripExtensions/v1");

        // Metadata
        writer.WriteStartElement("metadata");
        writer.WriteElementString("name", routeName);
        // The timestamp is the export moment in UTC, in round-trip ISO 8601 form.
        writer.WriteElementString("time", System.DateTime.UtcNow.ToString("o"));
        writer.WriteEndElement();

        // Waypoints
        if (waypoints != null)
        {
            for (int i = 0; i < waypoints.Count; i++)
            {
                var wpt = waypoints[i];
                writer.WriteStartElement("wpt");
                writer.WriteAttributeString("lat", wpt.Latitude.ToString("F6", ci));
                writer.WriteAttributeString("lon", wpt.Longitude.ToString("F6", ci));
                if (wpt.Altitude.HasValue) writer.WriteElementString("ele", wpt.Altitude.Value.ToString("F1", ci));
                writer.WriteElementString("name", $"WP {i + 1}");
                // The first waypoint gets a green flag, the last a red one and the rest blue. A
                // single waypoint is green because the first check wins.
                writer.WriteElementString("sym", i == 0 ? "Flag, Green" : (i == waypoints.Count - 1 ? "Flag, Red" : "Flag, Blue"));
                writer.WriteEndElement();
            }
        }

        // Route points (all track points as route)
        writer.WriteStartElement("rte");
        writer.WriteElementString("name", routeName);

        for (int i = 0; i < allPoints.Count; i++)
        {
            var pt = allPoints[i];
            writer.WriteStartElement("rtept");
            writer.WriteAttributeString("lat", pt.Latitude.ToString("F6", ci));
            writer.WriteAttributeString("lon", pt.Longitude.ToString("F6", ci));
            if (pt.Altitude.HasValue) writer.WriteElementString("ele", pt.Altitude.Value.ToString("F1", ci));
            
            // Only add ShapingPoint if it's NOT one of the waypoints coordinates.
            bool isWaypoint = waypoints != null && waypoints.Any(w => 
                System.Math.Abs(w.Latitude - pt.Latitude) < 0.0001 && 
                System.Math.Abs(w.Longitude - pt.Longitude) < 0.0001);

            // The first and last points never get a shaping marker, so with three points only the
            // middle one can.
            if (useShapingPoints && !isWaypoint && i > 0 && i < allPoints.Count - 1)
            {
                writer.WriteStartElement("extensions");
                writer.WriteStartElement("ShapingPoint", "http://www.garmin.com/xmlschemas/TripExtensions/v1");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement(); // rtept
        }

        writer.WriteEndElement(); // rte
        writer.WriteEndElement(); // gpx
        writer.WriteEndDocument();
    }
}
