/*
 * Turns GPX 1.1 waypoints that carry a pass extension element into Pass records. Only waypoints
 * directly under the root are read; those without the extension or with an unreadable latitude or
 * longitude are skipped, while every other missing field falls back to a default.
 */
using System.Globalization;
using System.Xml.Linq;

namespace DorsaTia.Core.Passes
{
    /// <summary>
    /// Parses a pass-roads GPX stream into an immutable list of <see cref="Pass"/> records.
    /// </summary>
    public static class PassGpxParser
    {
        private static readonly XNamespace Gpx =
            "http://www.topografix.com/GPX/1/1";

        /// <summary>
        /// Extension elements match only under this exact namespace URI.
        /// </summary>
        private static readonly XNamespace Pr =
            "https://dorsatia.de/passroads/v1";

        // ── Public entry points ───────────────────────────────────────────────

        /// <summary>Load from any stream.</summary>
        public static IReadOnlyList<Pass> Parse(Stream stream) =>
            ParseDocument(XDocument.Load(stream));

        /// <summary>Load from an in-memory XML string.</summary>
        public static IReadOnlyList<Pass> ParseString(string xml) =>
            ParseDocument(XDocument.Parse(xml));

        // ── Implementation ────────────────────────────────────────────────────

        private static IReadOnlyList<Pass> ParseDocument(XDocument doc)
        {
            var result = new List<Pass>();

            if (doc.Root is null)
                return result;

            // Elements looks at direct children only, so waypoints nested inside other elements
            // are ignored.
            foreach (var wpt in doc.Root.Elements(Gpx + "wpt"))
            {
                var pass = ParseWaypoint(wpt);
                if (pass is not null)
                    result.Add(pass);
            }

            return result;
        }

        /// <summary>
        /// The extension is looked up under extensions first, then anywhere below the waypoint,
        /// taking the first match.
        /// </summary>
        private static Pass? ParseWaypoint(XElement wpt)
        {
            // <extensions><pr:pass …> must be present
            var ext = wpt.Element(Gpx + "extensions")?.Element(Pr + "pass")
                   ?? wpt.Descendants(Pr + "pass").FirstOrDefault();

            if (ext is null)
                return null;

            // Invariant culture means 47.5 parses but 47,5 fails and drops the waypoint.
            if (!TryParseDouble(wpt.Attribute("lat")?.Value, out var lat))
                return null;

            if (!TryParseDouble(wpt.Attribute("lon")?.Value, out var lon))
                return null;

            string name = (string?)wpt.Element(Gpx + "name") ?? string.Empty;

            var eleStr = (string?)wpt.Element(Gpx + "ele");
            // A missing or unreadable ele leaves 0, so the pass gets elevation 0.
            TryParseDouble(eleStr, out var eleD);
            // Math.Round rounds halves to even: 1234.5 becomes 1234 and 1235.5 becomes 1236.
            int ele = (int)Math.Round(eleD);

            TryParseDouble(Attr(ext, "gradient"), out double gradient);

            // Only the text true, in any case, counts; values such as 1 or yes count as not
            // closed.
            bool winterClosed =
                string.Equals(
                    Attr(ext, "winterClosed"),
                    "true",
                    StringComparison.OrdinalIgnoreCase);

            return new Pass(
                Name: name,
                Latitude: lat,
                Longitude: lon,
                Elevation: ele,

                Country: Attr(ext, "country") ?? string.Empty,
                CountryName: Attr(ext, "countryName") ?? string.Empty,
                CountryColor: Attr(ext, "countryColor") ?? "#888888",

                Type: Attr(ext, "type") ?? string.Empty,
                Gradient: gradient,

                Surface: Attr(ext, "surface") ?? string.Empty,
                Highway: Attr(ext, "highway") ?? string.Empty,
                Traffic: Attr(ext, "traffic") ?? string.Empty,
                Curviness: Attr(ext, "curviness") ?? string.Empty,

                WinterClosed: winterClosed,
                OsmId: Attr(ext, "osmId") ?? string.Empty
            );
        }

        /// <summary>
        /// Attributes are read without a namespace, so prefixed attributes are not found.
        /// </summary>
        private static string? Attr(XElement el, string name) =>
            el.Attribute(name)?.Value;

        /// <summary>
        /// NumberStyles.Float accepts surrounding whitespace, a sign, a decimal point and an
        /// exponent, but no thousands separators.
        /// </summary>
        private static bool TryParseDouble(string? s, out double value) =>
            double.TryParse(
                s,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out value);
    }
}
