/*
 * Writes a KML 2.2 document to the caller's stream. If any points exist, it writes one Placemark
 * whose LineString lists all points in order. It then writes one Point Placemark for each
 * waypoint, named 1, 2, 3 and so on. Every element is in the KML namespace, and a null name
 * becomes an empty name element.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Schreibt eine Route oder einen Track als KML 2.2: die Punkte als eine Linie (LineString),
/// die Wegpunkte als nummerierte Punkt-Placemarks. Koordinaten in der KML-Reihenfolge
/// Länge,Breite[,Höhe], kulturunabhängig.
/// </summary>
public static class KmlExporter
{
    private const string KmlNamespace = "http://www.opengis.net/kml/2.2";

    public static void Export(Stream ziel, string? name, IReadOnlyList<GeoLocation> punkte, IReadOnlyList<GeoLocation> wegpunkte)
    {
        // UTF-8 is written without a byte order mark. CloseOutput false leaves the stream open for
        // the caller after the writer is disposed.
        var einstellungen = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
        using var xml = XmlWriter.Create(ziel, einstellungen);
        xml.WriteStartDocument();
        xml.WriteStartElement("kml", KmlNamespace);
        xml.WriteStartElement("Document", KmlNamespace);
        xml.WriteElementString("name", KmlNamespace, name ?? "");

        // With no points, the line Placemark is left out. The document name and waypoints are
        // still written.
        if (punkte.Count > 0)
        {
            xml.WriteStartElement("Placemark", KmlNamespace);
            xml.WriteElementString("name", KmlNamespace, name ?? "");
            xml.WriteStartElement("LineString", KmlNamespace);
            // In KML, tessellate 1 lets the line follow the ground.
            xml.WriteElementString("tessellate", KmlNamespace, "1");
            var koordinaten = new StringBuilder();
            foreach (var p in punkte)
            {
                // KML separates coordinate tuples with single spaces and puts no separator before
                // the first one.
                if (koordinaten.Length > 0) koordinaten.Append(' ');
                koordinaten.Append(Koordinate(p));
            }
            xml.WriteElementString("coordinates", KmlNamespace, koordinaten.ToString());
            xml.WriteEndElement(); // LineString
            xml.WriteEndElement(); // Placemark
        }

        // Waypoints are named by their 1-based position, as the map numbers them.
        for (var i = 0; i < wegpunkte.Count; i++)
        {
            xml.WriteStartElement("Placemark", KmlNamespace);
            xml.WriteElementString("name", KmlNamespace, (i + 1).ToString(CultureInfo.InvariantCulture));
            xml.WriteStartElement("Point", KmlNamespace);
            xml.WriteElementString("coordinates", KmlNamespace, Koordinate(wegpunkte[i]));
            xml.WriteEndElement(); // Point
            xml.WriteEndElement(); // Placemark
        }

        xml.WriteEndElement(); // Document
        xml.WriteEndElement(); // kml
        xml.WriteEndDocument();
    }

    private static string Koordinate(GeoLocation p)
    {
        // The "R" format keeps full double precision, and invariant culture gives a decimal point.
        // For example, lon 8.5, lat 47.25 and alt 410 give "8.5,47.25,410".
        var text = p.Longitude.ToString("R", CultureInfo.InvariantCulture) + "," + p.Latitude.ToString("R", CultureInfo.InvariantCulture);
        // Without an altitude, the tuple has only two values.
        return p.Altitude is { } hoehe ? text + "," + hoehe.ToString("R", CultureInfo.InvariantCulture) : text;
    }
}
