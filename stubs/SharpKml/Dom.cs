// Part of the SharpKml replacement (see SharpKml.csproj): the KML elements DorsaTia reads.
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>The kml root element; Feature is its first feature (usually a Document).</summary>
    public sealed class Kml : Element
    {
        public Feature Feature { get; set; }
    }

    /// <summary>Base of Placemark, Document and Folder.</summary>
    public abstract class Feature : Element
    {
        public string Name { get; set; }

        public Description Description { get; set; }

        public string PhoneNumber { get; set; }
    }

    /// <summary>The description text of a feature.</summary>
    public sealed class Description
    {
        public string Text { get; set; }
    }

    /// <summary>A feature that holds other features.</summary>
    public abstract class Container : Feature
    {
        private readonly List<Feature> features = new List<Feature>();

        public IEnumerable<Feature> Features => features;

        internal void AddFeatureInternal(Feature feature) => features.Add(feature);
    }

    public sealed class Document : Container
    {
    }

    public sealed class Folder : Container
    {
    }

    /// <summary>A feature with one geometry.</summary>
    public sealed class Placemark : Feature
    {
        public Geometry Geometry { get; set; }
    }

    /// <summary>Base of the geometries.</summary>
    public abstract class Geometry : Element
    {
    }

    public sealed class Point : Geometry
    {
        public Vector Coordinate { get; set; }
    }

    public sealed class LineString : Geometry
    {
        public CoordinateCollection Coordinates { get; set; } = new CoordinateCollection();
    }

    /// <summary>The MultiGeometry element.</summary>
    public sealed class MultipleGeometry : Geometry
    {
        private readonly List<Geometry> geometries = new List<Geometry>();

        public IEnumerable<Geometry> Geometry => geometries;

        internal void AddGeometryInternal(Geometry geometry) => geometries.Add(geometry);
    }

    /// <summary>The coordinates of a line.</summary>
    public sealed class CoordinateCollection : List<Vector>
    {
        public CoordinateCollection()
        {
        }

        public CoordinateCollection(IEnumerable<Vector> points)
            : base(points)
        {
        }
    }
}
