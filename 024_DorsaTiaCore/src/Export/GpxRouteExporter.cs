/*
 * Writes minimal GPX 1.1 documents in the GPX namespace: either one named route of rtept elements,
 * or a flat list of wpt elements named after the route with a running number. Both public methods
 * must open with WriteHeader and close with WriteFooter so the gpx root element is balanced.
 * Coordinates use seven decimals and elevation one, in invariant culture. The caller's stream
 * stays open.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// Exports route or track points to GPX format.
/// </summary>
public static class GpxRouteExporter
{
    private const string Ns = "http://www.topografix.com/GPX/1/1";

    /// <summary>
    /// Points keep their input order as rtept elements under a single rte.
    /// </summary>
    public static void ExportRoute(Stream stream, string routeName, IReadOnlyList<GeoLocation> points)
    {
        using XmlWriter w = CreateWriter(stream);
        WriteHeader(w);
        w.WriteStartElement("rte", Ns);
        w.WriteElementString("name", Ns, routeName);
        foreach (GeoLocation p in points)
            WritePoint(w, "rtept", p);
        w.WriteEndElement();
        WriteFooter(w);
    }

    public static void ExportWaypoints(Stream stream, string routeName, IReadOnlyList<GeoLocation> points)
    {
        using XmlWriter w = CreateWriter(stream);
        WriteHeader(w);
        // Numbering starts at 1, so a route named Tour yields Tour 1, Tour 2 and so on.
        int i = 1;
        foreach (GeoLocation p in points)
        {
            // Written inline rather than through WritePoint because each waypoint also needs a
            // name child.
            w.WriteStartElement("wpt", Ns);
            w.WriteAttributeString("lat", p.Latitude.ToString("F7", CultureInfo.InvariantCulture));
            w.WriteAttributeString("lon", p.Longitude.ToString("F7", CultureInfo.InvariantCulture));
            if (p.Altitude.HasValue)
                w.WriteElementString("ele", Ns, p.Altitude.Value.ToString("F1", CultureInfo.InvariantCulture));
            w.WriteElementString("name", Ns, $"{routeName} {i++}");
            w.WriteEndElement();
        }
        WriteFooter(w);
    }

    /// <summary>
    /// CloseOutput off leaves the caller's stream open after the writer is disposed.
    /// </summary>
    private static XmlWriter CreateWriter(Stream stream) =>
        XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });

    private static void WriteHeader(XmlWriter w)
    {
        w.WriteStartDocument();
        w.WriteStartElement("gpx", Ns);
        w.WriteAttributeString("version", "1.1");
        w.WriteAttributeString("creator", "CalleLin");
    }

    private static void WritePoint(XmlWriter w, string element, GeoLocation p)
    {
        w.WriteStartElement(element, Ns);
        w.WriteAttributeString("lat", p.Latitude.ToString("F7", CultureInfo.InvariantCulture));
        w.WriteAttributeString("lon", p.Longitude.ToString("F7", CultureInfo.InvariantCulture));
        if (p.Altitude.HasValue)
            w.WriteElementString("ele", Ns, p.Altitude.Value.ToString("F1", CultureInfo.InvariantCulture));
        w.WriteEndElement();
    }

    private static void WriteFooter(XmlWriter w)
    {
        // Closes the gpx root opened in WriteHeader; any element the caller opened must already be
        // closed.
        w.WriteEndElement();
        w.WriteEndDocument();
        // Pushes the buffered XML into the stream now, before the caller's using block disposes
        // the writer.
        w.Flush();
    }
}
