// Part of the GeoJSON.Net replacement (see GeoJSON.Net.csproj): the GeoJSON (RFC 7946) objects DorsaTia reads.
using System.Globalization;
using GeoJSON.Net.Converters;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net
{
    /// <summary>The "type" member of a GeoJSON object.</summary>
    public enum GeoJSONObjectType
    {
        Point,
        MultiPoint,
        LineString,
        MultiLineString,
        Polygon,
        MultiPolygon,
        GeometryCollection,
        Feature,
        FeatureCollection
    }
}

namespace GeoJSON.Net.Geometry
{
    /// <summary>A geometry of a feature.</summary>
    [JsonConverter(typeof(GeometryConverter))]
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    /// <summary>A position: GeoJSON writes it [longitude, latitude, altitude?].</summary>
    public interface IPosition
    {
        double Latitude { get; }
        double Longitude { get; }
        double? Altitude { get; }
    }

    public sealed class Position : IPosition
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; }
    }

    public sealed class Point : IGeometryObject
    {
        public Point(IPosition coordinates)
        {
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Point;

        public IPosition Coordinates { get; }
    }

    public sealed class LineString : IGeometryObject
    {
        /// <summary>
        /// Unlike GeoJSON.Net, which rejects a line string of fewer than two positions, this stub
        /// accepts any number of them, even none.
        /// </summary>
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = coordinates?.ToList().AsReadOnly() ?? throw new ArgumentNullException(nameof(coordinates));
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.LineString;

        public IReadOnlyCollection<IPosition> Coordinates { get; }
    }

    /// <summary>A geometry of a type this replacement does not model (polygons, multi-geometries): its type only.</summary>
    public sealed class OtherGeometry : IGeometryObject
    {
        public OtherGeometry(GeoJSONObjectType type)
        {
            Type = type;
        }

        public GeoJSONObjectType Type { get; }
    }
}

namespace GeoJSON.Net.Feature
{
    /// <summary>A feature: one geometry with its properties.</summary>
    public class Feature
    {
        [JsonProperty("type")]
        public GeoJSONObjectType Type => GeoJSONObjectType.Feature;

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("geometry")]
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometryObject Geometry { get; set; }

        /// <summary>The properties as Json.NET reads them into object: nested objects are JObject, dates DateTime.</summary>
        [JsonProperty("properties")]
        public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
    }

    public class FeatureCollection
    {
        [JsonProperty("type")]
        public GeoJSONObjectType Type => GeoJSONObjectType.FeatureCollection;

        [JsonProperty("features")]
        public List<Feature> Features { get; set; } = new List<Feature>();
    }
}

namespace GeoJSON.Net.Converters
{
    /// <summary>Reads a geometry object by its "type"; writes it back as GeoJSON.</summary>
    public sealed class GeometryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IGeometryObject).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var json = JObject.Load(reader);
            var typeName = (string)json["type"];
            if (!Enum.TryParse(typeName, false, out GeoJSONObjectType type))
                throw new JsonSerializationException($"Unknown GeoJSON geometry type '{typeName}'.");
            var coordinates = json["coordinates"] as JArray;
            switch (type)
            {
                case GeoJSONObjectType.Point:
                    return new Point(ReadPosition(coordinates));
                case GeoJSONObjectType.LineString:
                    if (coordinates == null)
                        throw new JsonSerializationException("LineString without coordinates.");
                    return new LineString(coordinates.Select(c => ReadPosition(c as JArray)));
                default:
                    return new OtherGeometry(type);
            }
        }

        /// <summary>
        /// Geometries other than Point and LineString are written here with their type only and no
        /// coordinates, whereas GeoJSON.Net writes the whole geometry.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var geometry = (IGeometryObject)value;
            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue(geometry.Type.ToString());
            switch (geometry)
            {
                case Point point:
                    writer.WritePropertyName("coordinates");
                    WritePosition(writer, point.Coordinates);
                    break;
                case LineString line:
                    writer.WritePropertyName("coordinates");
                    writer.WriteStartArray();
                    foreach (var position in line.Coordinates)
                        WritePosition(writer, position);
                    writer.WriteEndArray();
                    break;
            }
            writer.WriteEndObject();
        }

        private static IPosition ReadPosition(JArray array)
        {
            if (array == null || array.Count < 2)
                throw new JsonSerializationException("A GeoJSON position needs longitude and latitude.");
            double longitude = array[0].Value<double>();
            double latitude = array[1].Value<double>();
            double? altitude = array.Count > 2 && array[2].Type != JTokenType.Null ? array[2].Value<double>() : null;
            return new Position(latitude, longitude, altitude);
        }

        private static void WritePosition(JsonWriter writer, IPosition position)
        {
            writer.WriteStartArray();
            writer.WriteValue(position.Longitude);
            writer.WriteValue(position.Latitude);
            if (position.Altitude.HasValue)
                writer.WriteValue(position.Altitude.Value);
            writer.WriteEndArray();
        }
    }
}
