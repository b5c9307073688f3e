using System.Globalization;
using System.Xml;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Exports routes for Scenic as a plain GPX 1.1 route.
/// </summary>
public static class ScenicExporter
{
    /// <summary>
    /// Export the waypoints as wpt and the route points as a GPX route (rte/rtept) with name and
    /// elevation.
    /// </summary>
    public static void Export(Stream stream, string routeName, IReadOnlyList<GeoLocation> points, IReadOnlyList<GeoLocation> waypoints = null)
    {
        // Invariant culture keeps the decimal separator a dot regardless of the user's locale.
        var ci = CultureInfo.InvariantCulture;

        // CloseOutput false leaves the caller's stream open after the writer is disposed.
        using var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });

        writer.WriteStartDocument();

        // GPX root
        writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
        writer.WriteAttributeString("version", "1.1");
        writer.WriteAttributeString("creator", "Route Planner - https://www.route-planner.example");

        // GPX metadata
        writer.WriteStartElement("metadata");
        writer.WriteElementString("name", routeName);
        writer.WriteEndElement();

        // GPX waypoints, which GPX 1.1 puts before the route
        if (waypoints != null)
        {
            foreach (var wp in waypoints)
            {
                writer.WriteStartElement("wpt");
                writer.WriteAttributeString("lat", wp.Latitude.ToString("F6", ci));
                writer.WriteAttributeString("lon", wp.Longitude.ToString("F6", ci));
                if (wp.Altitude.HasValue)
                    writer.WriteElementString("ele", wp.Altitude.Value.ToString("F1", ci));
                writer.WriteEndElement();
            }
        }

        // GPX route
        writer.WriteStartElement("rte");
        writer.WriteElementString("name", routeName);

        foreach (var pt in points)
        {
            writer.WriteStartElement("rtept");
            // Six decimals give roughly 0.1 m precision in latitude.
            writer.WriteAttributeString("lat", pt.Latitude.ToString("F6", ci));
            writer.WriteAttributeString("lon", pt.Longitude.ToString("F6", ci));
            if (pt.Altitude.HasValue)
                writer.WriteElementString("ele", pt.Altitude.Value.ToString("F1", ci));
            writer.WriteEndElement();
        }

        writer.WriteEndElement(); // rte
        writer.WriteEndElement(); // gpx

        writer.WriteEndDocument();
    }
}
