// Part of the SharpKml replacement (see SharpKml.csproj): the element base, the coordinate vector and the parser.
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Dom;

namespace SharpKml.Base
{
    /// <summary>A KML element with the child elements the parser recognised.</summary>
    public abstract class Element
    {
        private readonly List<Element> children = new List<Element>();

        /// <summary>The element this one was read under, or null for the root.</summary>
        public Element Parent { get; internal set; }

        /// <summary>The recognised child elements in document order.</summary>
        public IEnumerable<Element> Children => children;

        internal void AddChild(Element child)
        {
            child.Parent = this;
            children.Add(child);
        }
    }

    /// <summary>A coordinate: latitude and longitude in degrees, altitude in metres when given.</summary>
    public sealed class Vector
    {
        public Vector()
        {
        }

        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Vector(double latitude, double longitude, double altitude)
            : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }
    }

    /// <summary>Reads KML text into elements; Root is the outermost recognised element.</summary>
    public sealed class Parser
    {
        /// <summary>The element read last, or null when the text held no recognised element.</summary>
        public Element Root { get; private set; }

        /// <summary>
        /// Parses KML text. Elements are matched by local name, so documents with or without the KML
        /// namespace are read alike (the namespaces flag is accepted for the caller's form).
        /// </summary>
        public void ParseString(string xml, bool namespaces)
        {
            if (xml == null)
                throw new ArgumentNullException(nameof(xml));
            Root = Read(XDocument.Parse(xml, LoadOptions.None));
        }

        /// <summary>Parses KML from a stream.</summary>
        public void Parse(Stream input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            using var reader = XmlReader.Create(input, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            Root = Read(XDocument.Load(reader));
        }

        private static Element Read(XDocument document)
        {
            return document.Root == null ? null : ReadElement(document.Root);
        }

        private static Element ReadElement(XElement xml)
        {
            Element element = xml.Name.LocalName switch
            {
                "kml" => new Kml(),
                "Document" => new Document(),
                "Folder" => new Folder(),
                "Placemark" => new Placemark(),
                "Point" => new Dom.Point(),
                "LineString" => new LineString(),
                "MultiGeometry" => new MultipleGeometry(),
                _ => null
            };
            if (element == null)
                return null;

            foreach (var child in xml.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "name" when element is Feature feature:
                        feature.Name = child.Value.Trim();
                        continue;
                    case "description" when element is Feature feature:
                        feature.Description = new Description { Text = child.Value };
                        continue;
                    case "phoneNumber" when element is Feature feature:
                        feature.PhoneNumber = child.Value.Trim();
                        continue;
                    case "coordinates" when element is Dom.Point point:
                        point.Coordinate = ReadCoordinates(child.Value).FirstOrDefault();
                        continue;
                    case "coordinates" when element is LineString line:
                        line.Coordinates = new CoordinateCollection(ReadCoordinates(child.Value));
                        continue;
                }

                var childElement = ReadElement(child);
                if (childElement == null)
                    continue;
                element.AddChild(childElement);
                switch (element)
                {
                    case Kml kml when childElement is Feature f:
                        kml.Feature ??= f;
                        break;
                    case Placemark placemark when childElement is Geometry g:
                        placemark.Geometry ??= g;
                        break;
                    case Container container when childElement is Feature f:
                        container.AddFeatureInternal(f);
                        break;
                    case MultipleGeometry multi when childElement is Geometry g:
                        multi.AddGeometryInternal(g);
                        break;
                }
            }
            return element;
        }

        /// <summary>KML coordinates: tuples "lon,lat[,alt]" separated by white space.</summary>
        private static IEnumerable<Vector> ReadCoordinates(string text)
        {
            var list = new List<Vector>();
            foreach (var tuple in text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = tuple.Split(',');
                if (parts.Length < 2 ||
                    !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon) ||
                    !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat))
                    continue;
                var vector = new Vector(lat, lon);
                if (parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var alt))
                    vector.Altitude = alt;
                list.Add(vector);
            }
            return list;
        }
    }
}
