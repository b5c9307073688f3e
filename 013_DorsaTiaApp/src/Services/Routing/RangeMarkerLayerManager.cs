using System;
using System.Linq;

using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Draws the range marker: a circle of the given radius in kilometres around a position,
/// as a <see cref="MemoryLayer"/> named <see cref="LayerName"/> in the given <see cref="Map"/>.
/// </summary>
public sealed class RangeMarkerLayerManager
{
    /// <summary>Name of the range marker layer.</summary>
    public const string LayerName = "RangeMarker";

    /// <summary>Earth radius in kilometres (sphere).</summary>
    private const double EarthRadiusKm = 6371d;

    private readonly Map _map;

    /// <summary>True while the range marker layer is shown on the map.</summary>
    public bool IsVisible { get; private set; }

    /// <summary>Creates a render manager acting exclusively on the given map instance.</summary>
    public RangeMarkerLayerManager(Map map)
    {
        _map = map;
    }

    /// <summary>
    /// Shows the ring around <paramref name="latitude"/>/<paramref name="longitude"/> with the radius
    /// <paramref name="distanceKm"/>; a ring shown before is replaced.
    /// </summary>
    public void Show(double latitude, double longitude, double distanceKm)
    {
        Remove();
        // Steps of 2 degrees from 0 to 360 inclusive; the last point repeats the first and closes the circle.
        var coordinates = Enumerable.Range(0, 181)
            .Select(i => Destination(latitude, longitude, i * 2d, distanceKm))
            .Select(p => SphericalMercator.FromLonLat(p.Lon, p.Lat))
            .Select(p => new Coordinate(p.x, p.y))
            .ToArray();
        var feature = new GeometryFeature(new LineString(coordinates));
        feature.Styles.Add(new VectorStyle
        {
            Line = new Pen(Color.Red, 3),
            Fill = null,
            Outline = null
        });
        _map.Layers.Add(new MemoryLayer { Name = LayerName, Features = new[] { feature }, Style = null });
        IsVisible = true;
    }

    /// <summary>Removes the range marker layer from the map.</summary>
    public void Hide()
    {
        Remove();
        IsVisible = false;
    }

    private void Remove()
    {
        foreach (var layer in _map.Layers.Where(l => l.Name == LayerName).ToList())
            _map.Layers.Remove(layer);
    }

    /// <summary>Destination on a sphere from a start point, a bearing in degrees and a distance in kilometres.</summary>
    private static (double Lat, double Lon) Destination(double latitude, double longitude, double bearing, double distanceKm)
    {
        double lat1 = latitude * Math.PI / 180d;
        double lon1 = longitude * Math.PI / 180d;
        double tc = bearing * Math.PI / 180d;
        double d = distanceKm / EarthRadiusKm;
        double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(tc));
        double lon2 = lon1 + Math.Atan2(Math.Sin(tc) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
        return (lat2 * 180d / Math.PI, lon2 * 180d / Math.PI);
    }
}
