// Stand-in for the Bing Maps WPF control (Microsoft.Maps.MapControl.WPF), which is not served on NuGet.
// Compile-only plain types: layers, tile sources, shapes, pushpins and map modes hold what they
// are given; no tile is downloaded and nothing is projected onto the screen.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF
{
    public struct PositionOrigin
    {
        public PositionOrigin(double horizontalOrigin, double verticalOrigin)
        {
            X = horizontalOrigin;
            Y = verticalOrigin;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static readonly PositionOrigin TopLeft = new PositionOrigin(0.0, 0.0);
        public static readonly PositionOrigin Center = new PositionOrigin(0.5, 0.5);
        public static readonly PositionOrigin BottomCenter = new PositionOrigin(0.5, 1.0);
    }

    public class MapLayer : Panel
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached("Position", typeof(Location), typeof(MapLayer));

        public static readonly DependencyProperty PositionOriginProperty =
            DependencyProperty.RegisterAttached("PositionOrigin", typeof(PositionOrigin), typeof(MapLayer));

        public static void SetPosition(DependencyObject dependencyObject, Location location) => dependencyObject.SetValue(PositionProperty, location);

        public static void SetPositionOrigin(DependencyObject dependencyObject, PositionOrigin origin) => dependencyObject.SetValue(PositionOriginProperty, origin);
    }

    public class TileSource
    {
        public string UriFormat { get; set; }

        /// <summary>The tile address: {x}, {y} and {z} in UriFormat are replaced.</summary>
        public virtual Uri GetUri(int x, int y, int zoomLevel)
        {
            if (string.IsNullOrEmpty(UriFormat))
            {
                return null;
            }
            return new Uri(UriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
        }
    }

    public class MapTileLayer : Panel
    {
        public TileSource TileSource { get; set; }
    }

    /// <summary>
    /// These are plain properties here, where the Bing Maps control has dependency properties, so
    /// bindings and styles cannot set them in this stub.
    /// </summary>
    public abstract class MapShapeBase : Control
    {
        public LocationCollection Locations { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public DoubleCollection StrokeDashArray { get; set; }

        public PenLineCap StrokeEndLineCap { get; set; }

        public PenLineJoin StrokeLineJoin { get; set; }

        public PenLineCap StrokeStartLineCap { get; set; }
    }

    public class MapPolyline : MapShapeBase
    {
        public FillRule FillRule { get; set; }
    }

    public class MapPolygon : MapShapeBase
    {
    }

    public class Pushpin : ContentControl
    {
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(Location), typeof(Pushpin));

        public Location Location
        {
            get => (Location)GetValue(LocationProperty);
            set => SetValue(LocationProperty, value);
        }
    }

    public abstract class MapMode : Grid
    {
    }

    public class MercatorMode : MapMode
    {
    }

    public class RoadMode : MercatorMode
    {
    }

    public class AerialMode : MercatorMode
    {
        public AerialMode(bool labels)
        {
            Labels = labels;
        }

        public bool Labels { get; }
    }
}
