/*
 * Writes a minimal GPX 1.1 document with a single route to a stream the caller owns. The three
 * public methods differ only in the label they pass to one shared writer. The metadata carries the
 * route name and the current UTC time, and each location then becomes one route point, in list
 * order.
 */
using System.Globalization;
using System.Xml;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>App-specific GPX route exports for Bosch Flow, DMD-Hub and MyRouteApp.</summary>
public static class AppSpecificGpxExporter
{
    public static void ExportBoschFlow(Stream stream, string name, IReadOnlyList<GeoLocation> points)
        => ExportSimpleGpx(stream, name, points, "Bosch Flow App");

    public static void ExportDmdHub(Stream stream, string name, IReadOnlyList<GeoLocation> points)
        => ExportSimpleGpx(stream, name, points, "DMD-Hub");

    public static void ExportMra(Stream stream, string name, IReadOnlyList<GeoLocation> points)
        => ExportSimpleGpx(stream, name, points, "MyRoute-app");

    private static void ExportSimpleGpx(Stream stream, string name, IReadOnlyList<GeoLocation> points, string creator)
    {
        var culture = CultureInfo.InvariantCulture;
        // CloseOutput = false keeps the stream open when the writer is disposed at the end of the
        // method, so the caller can still rewind or read it; disposal also flushes the XML.
        using var xml = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });

        xml.WriteStartDocument();
        xml.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
        xml.WriteAttributeString("version", "1.1");
        xml.WriteAttributeString("creator", $"CalleLin (for {creator})");

        xml.WriteStartElement("metadata");
        xml.WriteElementString("name", name);
        // The round-trip "o" format gives an ISO 8601 timestamp, and because the value is UTC it
        // ends in Z.
        xml.WriteElementString("time", DateTime.UtcNow.ToString("o"));
        xml.WriteEndElement();

        xml.WriteStartElement("rte");
        xml.WriteElementString("name", name);

        foreach (var p in points)
        {
            xml.WriteStartElement("rtept");
            // Invariant culture keeps a dot as the decimal separator whatever the thread culture
            // is, and F6 rounds to six places, so 48.1371234 becomes "48.137123".
            xml.WriteAttributeString("lat", p.Latitude.ToString("F6", culture));
            xml.WriteAttributeString("lon", p.Longitude.ToString("F6", culture));
            // When there is no altitude, the ele element is left out rather than written as 0; F1
            // turns 519.46 into "519.5". An empty point list still yields a route that holds only
            // its name.
            if (p.Altitude.HasValue)
                xml.WriteElementString("ele", p.Altitude.Value.ToString("F1", culture));
            xml.WriteEndElement();
        }

        xml.WriteEndElement(); // rte
        xml.WriteEndElement(); // gpx
        xml.WriteEndDocument();
    }
}
