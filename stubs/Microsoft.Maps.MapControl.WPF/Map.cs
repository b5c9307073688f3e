// Stand-in for the Bing Maps WPF control (Microsoft.Maps.MapControl.WPF), which is not served on NuGet.
// Compile-only plain control: a map holds its view (center, zoom level, heading, mode) and its
// children, converts between viewport points and locations in Web Mercator, and raises its view
// events when the view is set. It loads and draws no tiles.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF.Core;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapEventArgs : EventArgs
    {
    }

    public class LoadingErrorEventArgs : EventArgs
    {
        public LoadingErrorEventArgs(Exception loadingException)
        {
            LoadingException = loadingException;
        }

        public Exception LoadingException { get; }
    }

    public class MapCore : Control
    {
        private readonly Grid host = new Grid();

        public MapCore()
        {
            AddVisualChild(host);
        }

        public UIElementCollection Children => host.Children;

        public MapMode Mode { get; set; } = new RoadMode();

        public Location Center { get; set; } = new Location();

        public double ZoomLevel { get; set; } = 1.0;

        public double Heading { get; set; }

        public CredentialsProvider CredentialsProvider { get; set; }

        public string Culture { get; set; }

        public double TargetZoomLevel => ZoomLevel;

        public LocationRect BoundingRectangle
        {
            get
            {
                Location northwest = ViewportPointToLocation(new Point(0, 0));
                Location southeast = ViewportPointToLocation(new Point(ActualWidth, ActualHeight));
                return new LocationRect(northwest, southeast);
            }
        }

        public event EventHandler<MapEventArgs> ViewChangeOnFrame;

        public event EventHandler<MapEventArgs> TargetViewChanged;

        public event EventHandler<LoadingErrorEventArgs> LoadingError;

        /// <summary>
        /// The new view takes effect at once and both events fire right away, so TargetZoomLevel
        /// always equals ZoomLevel; the real control animates toward the target view.
        /// </summary>
        public void SetView(Location center, double zoomLevel)
        {
            Center = center;
            ZoomLevel = zoomLevel;
            TargetViewChanged?.Invoke(this, new MapEventArgs());
            ViewChangeOnFrame?.Invoke(this, new MapEventArgs());
        }

        /// <summary>
        /// Unlike Bing Maps, which zooms so the rectangle fills the view, this stub only moves the
        /// center to the rectangle's middle and keeps the current zoom level.
        /// </summary>
        public void SetView(LocationRect boundingRectangle)
        {
            SetView(boundingRectangle.Center, ZoomLevel);
        }

        /// <summary>
        /// The margin is ignored and the zoom level kept; the real control fits all the locations
        /// inside the margin.
        /// </summary>
        public void SetView(IEnumerable<Location> locations, Thickness margin)
        {
            SetView(new LocationRect(locations).Center, ZoomLevel);
        }

        public Point LocationToViewportPoint(Location location)
        {
            double mapSize = MapSize;
            return new Point(
                ActualWidth / 2.0 + (LongitudeToX(location.Longitude) - LongitudeToX(Center.Longitude)) * mapSize,
                ActualHeight / 2.0 + (LatitudeToY(location.Latitude) - LatitudeToY(Center.Latitude)) * mapSize);
        }

        public Location ViewportPointToLocation(Point viewportPoint)
        {
            double mapSize = MapSize;
            double x = LongitudeToX(Center.Longitude) + (viewportPoint.X - ActualWidth / 2.0) / mapSize;
            double y = LatitudeToY(Center.Latitude) + (viewportPoint.Y - ActualHeight / 2.0) / mapSize;
            return new Location(90.0 - 360.0 * Math.Atan(Math.Exp((y - 0.5) * 2.0 * Math.PI)) / Math.PI, 360.0 * x - 180.0);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => host;

        protected override Size MeasureOverride(Size constraint)
        {
            host.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            host.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected void OnLoadingError(Exception exception)
        {
            LoadingError?.Invoke(this, new LoadingErrorEventArgs(exception));
        }

        /// <summary>Map width in pixels: 256 pixels span the world at zoom level 0.</summary>
        private double MapSize => 256.0 * Math.Pow(2.0, ZoomLevel);

        private static double LongitudeToX(double longitude) => (longitude + 180.0) / 360.0;

        private static double LatitudeToY(double latitude)
        {
            double sinLatitude = Math.Sin(latitude * Math.PI / 180.0);
            return 0.5 - Math.Log((1.0 + sinLatitude) / (1.0 - sinLatitude)) / (4.0 * Math.PI);
        }
    }

    public class Map : MapCore
    {
    }
}

namespace Microsoft.Maps.MapControl.WPF.Core
{
    /// <summary>Provides the map key; no key is ever sent anywhere here.</summary>
    public abstract class CredentialsProvider
    {
    }
}
