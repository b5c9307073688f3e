/*
 * Writes plain GPX 1.1 with every element in the GPX namespace. It produces either one named route
 * of rtept elements or a list of wpt elements named after the route plus a 1-based counter. Both
 * paths share the header, point and footer helpers, which must be called in that order because the
 * footer closes the gpx element the header opens. Coordinates use seven decimals and elevation
 * one, in the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

public static class GpxRouteExporter
{
    private const string Ns = "http://www.topografix.com/GPX/1/1";

    public static void ExportRoute(Stream stream, string routeName, IReadOnlyList<GeoLocation> points)
    {
        using var writer = CreateWriter(stream);
        WriteHeader(writer);
        writer.WriteStartElement("rte", Ns);
        writer.WriteElementString("name", Ns, routeName);
        foreach (var p in points)
            WritePoint(writer, "rtept", p);
        writer.WriteEndElement();
        WriteFooter(writer);
    }

    public static void ExportWaypoints(Stream stream, string routeName, IReadOnlyList<GeoLocation> points)
    {
        using var writer = CreateWriter(stream);
        WriteHeader(writer);
        int i = 1;
        foreach (var p in points)
        {
            writer.WriteStartElement("wpt", Ns);
            writer.WriteAttributeString("lat", p.Latitude.ToString("F7", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("lon", p.Longitude.ToString("F7", CultureInfo.InvariantCulture));
            if (p.Altitude != null)
                writer.WriteElementString("ele", Ns, p.Altitude.Value.ToString("F1", CultureInfo.InvariantCulture));
            // For a route called Ride, the names come out as "Ride 1", "Ride 2", and so on.
            writer.WriteElementString("name", Ns, $"{routeName} {i++}");
            writer.WriteEndElement();
        }
        WriteFooter(writer);
    }

    private static XmlWriter CreateWriter(Stream stream)
        => XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });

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
        if (p.Altitude != null)
            w.WriteElementString("ele", Ns, p.Altitude.Value.ToString("F1", CultureInfo.InvariantCulture));
        w.WriteEndElement();
    }

    private static void WriteFooter(XmlWriter w)
    {
        // This closes the gpx root opened in WriteHeader, so any route element must already be
        // closed.
        w.WriteEndElement();
        w.WriteEndDocument();
        // Flush pushes buffered XML into the stream before the method returns.
        w.Flush();
    }
}
