/*
 * Writes a GPX 1.1 document to the caller's stream in one pass: metadata with the route name, one
 * wpt per waypoint when waypoints are given, then a single rte whose rtept entries follow points
 * in order. Coordinates get six decimals and elevation one, and an ele element appears only when
 * Altitude is set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

/// <summary>
/// Exports a CalleLin route as a plain GPX 1.1 route for Scenic.
/// </summary>
public static class ScenicExporter
{
    public static void Export(
        Stream stream,
        string routeName,
        IReadOnlyList<GeoLocation> points,
        IReadOnlyList<GeoLocation>? waypoints = null)
    {
        // Invariant culture keeps a dot as the decimal separator whatever the thread culture is.
        var ci = CultureInfo.InvariantCulture;
        // With CloseOutput false the stream stays open after the writer is disposed, so the caller
        // still owns it.
        using var xml = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });
        xml.WriteStartDocument();
        xml.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
        xml.WriteAttributeString("version", "1.1");
        xml.WriteAttributeString("creator", "CalleLin - https://www.callelin.example");
        xml.WriteStartElement("metadata");
        xml.WriteElementString("name", routeName);
        xml.WriteEndElement();
        // Null waypoints and an empty list both produce no wpt elements.
        if (waypoints != null)
        {
            foreach (var w in waypoints)
            {
                xml.WriteStartElement("wpt");
                xml.WriteAttributeString("lat", w.Latitude.ToString("F6", ci));
                xml.WriteAttributeString("lon", w.Longitude.ToString("F6", ci));
                if (w.Altitude.HasValue)
                    xml.WriteElementString("ele", w.Altitude.Value.ToString("F1", ci));
                xml.WriteEndElement();
            }
        }
        xml.WriteStartElement("rte");
        xml.WriteElementString("name", routeName);
        foreach (var p in points)
        {
            xml.WriteStartElement("rtept");
            xml.WriteAttributeString("lat", p.Latitude.ToString("F6", ci));
            xml.WriteAttributeString("lon", p.Longitude.ToString("F6", ci));
            if (p.Altitude.HasValue)
                xml.WriteElementString("ele", p.Altitude.Value.ToString("F1", ci));
            xml.WriteEndElement();
        }
        // Closes rte; the next call closes gpx.
        xml.WriteEndElement();
        xml.WriteEndElement();
        xml.WriteEndDocument();
    }
}
