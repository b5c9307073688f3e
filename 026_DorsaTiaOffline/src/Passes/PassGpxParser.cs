/*
 * Turns GPX 1.1 XML into Pass objects. Coordinates, name and elevation come from each waypoint,
 * and all pass attributes come from its pr:pass extension element. Both entry points build the
 * same reader settings and load the whole document into memory. ParseDocument then walks the
 * waypoints directly under the root, whatever the root is named. A waypoint without a pass
 * element, or without parseable lat and lon, is left out. Other missing values become empty
 * strings, 0 or defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DorsaTia.Offline.Passes
{
    /// <summary>
    /// Liest die passes.gpx in typisierte Pass-Objekte.
    /// </summary>
    public static class PassGpxParser
    {
        /// <summary>
        /// Waypoints, name and ele are looked up in this namespace only, so elements in another
        /// namespace or none are ignored.
        /// </summary>
        private static readonly XNamespace Gpx =
            "http://www.topografix.com/GPX/1/1";

        /// <summary>
        /// Namespace of the pass extension element; the element's attributes themselves are read
        /// without a namespace.
        /// </summary>
        private static readonly XNamespace Pr =
            "https://dorsatia.de/passroads/v1";

        /// <summary>
        /// Ueber einen Stream (die Plattform liest die eingebettete
        /// passes.gpx-Ressource ueber Assembly.GetManifestResourceStream).
        /// </summary>
        public static IReadOnlyList<Pass> Parse(Stream stream)
        {
            // The reader is disposed here, but with default settings it leaves the caller's stream
            // open for the caller to close.
            using (XmlReader reader = XmlReader.Create(stream, CreateReaderSettings()))
            {
                return ParseDocument(XDocument.Load(reader));
            }
        }

        /// <summary>
        /// Ueber einen String (Tests, manuelles Nachladen).
        /// </summary>
        public static IReadOnlyList<Pass> ParseString(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), CreateReaderSettings()))
            {
                return ParseDocument(XDocument.Load(reader));
            }
        }

        private static XmlReaderSettings CreateReaderSettings()
        {
            // DTD processing is prohibited, so a document with a DOCTYPE makes Load throw instead
            // of being parsed. No external resource is resolved.
            return new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
        }

        private static IReadOnlyList<Pass> ParseDocument(XDocument document)
        {
            var passes = new List<Pass>();
            if (document.Root == null)
            {
                return passes;
            }

            // Eine ungültige <wpt> kippt nicht die ganze Datei;
            // sie wird übersprungen.
            foreach (XElement waypoint in document.Root.Elements(Gpx + "wpt"))
            {
                Pass pass = ParseWaypoint(waypoint);
                if (pass != null)
                {
                    passes.Add(pass);
                }
            }

            return passes;
        }

        /// <summary>
        /// Ein Wegpunkt: `&lt;pr:pass&gt;` ist entweder Kind von
        /// `&lt;extensions&gt;` (Standard) oder steht anderswo unter `&lt;wpt&gt;`.
        /// </summary>
        private static Pass ParseWaypoint(XElement waypoint)
        {
            XElement extensions = waypoint.Element(Gpx + "extensions");
            XElement passElement = extensions != null
                ? extensions.Element(Pr + "pass")
                : null;
            if (passElement == null)
            {
                // Direkt-Kind-Form: irgendwo im waypoint
                passElement = waypoint.Descendants(Pr + "pass").FirstOrDefault();
            }

            if (passElement == null)
            {
                return null;
            }

            double lat;
            double lon;
            // Latitude and longitude are required: a waypoint missing either, or holding text that
            // does not parse, is dropped.
            if (!TryParseDouble(ValueOf(waypoint.Attribute("lat")), out lat))
            {
                return null;
            }
            if (!TryParseDouble(ValueOf(waypoint.Attribute("lon")), out lon))
            {
                return null;
            }

            XElement nameElement = waypoint.Element(Gpx + "name");
            string name = nameElement != null ? nameElement.Value : string.Empty;

            XElement eleElement = waypoint.Element(Gpx + "ele");
            double elevation;
            // On failure TryParse leaves 0, so a missing or unreadable ele gives elevation 0.
            TryParseDouble(eleElement != null ? eleElement.Value : null, out elevation);

            double gradient;
            TryParseDouble(Attr(passElement, "gradient"), out gradient);

            string winter = Attr(passElement, "winterClosed");
            // Only "true" in any case counts; "1" or "yes" give false.
            bool winterBoolean = string.Equals(winter, "true", StringComparison.OrdinalIgnoreCase);

            // Math.Round rounds halves to even, so 2474.6 becomes 2475 and 2474.5 becomes 2474. A
            // missing country colour falls back to grey.
            return new Pass(
                name: name,
                latitude: lat,
                longitude: lon,
                elevation: (int)Math.Round(elevation),
                country: Attr(passElement, "country") ?? string.Empty,
                countryName: Attr(passElement, "countryName") ?? string.Empty,
                countryColor: Attr(passElement, "countryColor") ?? "#888888",
                type: Attr(passElement, "type") ?? string.Empty,
                gradient: gradient,
                // Fehlende Attribute werden zu leeren Strings.
                surface: Attr(passElement, "surface") ?? string.Empty,
                highway: Attr(passElement, "highway") ?? string.Empty,
                traffic: Attr(passElement, "traffic") ?? string.Empty,
                curviness: Attr(passElement, "curviness") ?? string.Empty,
                winterClosed: winterBoolean,
                osmId: Attr(passElement, "osmId") ?? string.Empty);
        }

        /// <summary>
        /// Wert des XAttribute oder null, wenn es fehlt.
        /// </summary>
        private static string ValueOf(XAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            return attribute.Value;
        }

        /// <summary>
        /// Attribut aus einem pr:pass-Element ziehen, null heißt fehlend.
        /// </summary>
        private static string Attr(XElement element, string name)
        {
            // The name is unqualified, so an attribute written with a namespace prefix is not
            // found and counts as missing.
            return ValueOf(element.Attribute(name));
        }

        /// <summary>
        /// TryParse in InvariantCulture (nicht CurrentCulture) – Punkt
        /// als Dezimaltrenner in Koordinaten und Gradient.
        /// </summary>
        private static bool TryParseDouble(string text, out double value)
        {
            // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
            // whitespace, but no thousands separator. "1.2e3" gives 1200, "1,200" fails, and null
            // text also returns false.
            return double.TryParse(
                text,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out value);
        }
    }
}
