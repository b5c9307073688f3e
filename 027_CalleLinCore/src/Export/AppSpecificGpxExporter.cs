/*
 * Writes a list of locations as a GPX 1.1 document holding a single route. The three public
 * methods differ only in the label they pass for the creator attribute. The shared private writer
 * first emits metadata with the name and the current UTC time, then one rte element with one rtept
 * per point, in list order.
 */
using System.Globalization;
using System.Xml;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export;

public static class AppSpecificGpxExporter
{
    /// <summary>Simple GPX profile for Bosch Flow App.</summary>
    public static void ExportBoschFlow(Stream stream, string name, IReadOnlyList<GeoLocation> points)
    {
        ExportSimpleGpx(stream, name, points, "Bosch Flow App");
    }

    /// <summary>Simple GPX profile for DMD-Hub.</summary>
    public static void ExportDmdHub(Stream stream, string name, IReadOnlyList<GeoLocation> points)
    {
        ExportSimpleGpx(stream, name, points, "DMD-Hub");
    }

    /// <summary>Simple GPX profile for My Route App.</summary>
    public static void ExportMra(Stream stream, string name, IReadOnlyList<GeoLocation> points)
    {
        ExportSimpleGpx(stream, name, points, "MyRoute-app");
    }

    private static void ExportSimpleGpx(Stream stream, string name, IReadOnlyList<GeoLocation> points, string creator)
    {
        var ci = CultureInfo.InvariantCulture;
        // CloseOutput is false, so disposing the writer flushes it but leaves the caller's stream
        // open for further use.
        var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
        using var xml = XmlWriter.Create(stream, settings);

        xml.WriteStartDocument();
        xml.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
        xml.WriteAttributeString("version", "1.1");
        xml.WriteAttributeString("creator", $"CalleLin (for {creator})");

        xml.WriteStartElement("metadata");
        xml.WriteElementString("name", name);
        xml.WriteElementString("time", DateTime.UtcNow.ToString("o"));
        xml.WriteEndElement();

        xml.WriteStartElement("rte");
        xml.WriteElementString("name", name);
        foreach (var p in points)
        {
            xml.WriteStartElement("rtept");
            // Invariant culture keeps a dot as the decimal separator, and F6 gives six decimals,
            // so 48.1371079 becomes 48.137108.
            xml.WriteAttributeString("lat", p.Latitude.ToString("F6", ci));
            xml.WriteAttributeString("lon", p.Longitude.ToString("F6", ci));
            // Elevation is written only when the point has one, and F1 rounds it, so 519.46
            // becomes 519.5.
            if (p.Altitude.HasValue)
                xml.WriteElementString("ele", p.Altitude.Value.ToString("F1", ci));
            xml.WriteEndElement();
        }
        xml.WriteEndElement();

        xml.WriteEndElement();
        xml.WriteEndDocument();
    }
}
