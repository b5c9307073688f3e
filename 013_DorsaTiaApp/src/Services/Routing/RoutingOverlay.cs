using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Display object of a calculated route shown on the map, plus its show flag.
/// Pure data + builder, no file IO and no UI.
/// </summary>
public sealed class RoutingOverlay
{
    /// <summary>Display label (<see cref="GpxRoute.Name"/> or the <see cref="FilePath"/> file name without extension).</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Path of the route gpx file.</summary>
    public string FilePath { get; init; } = string.Empty;

    /// <summary>
    /// Line colour as a #AARRGGBB hex code read from the route's display colour; null = global default.
    /// </summary>
    public string ColorHex { get; set; }

    public string ObsoleteColorHex { get; set; }

    /// <summary>
    /// Route geometry: one inner list per point group separated by <see cref="SegmentEndMarker"/> points;
    /// a route without such markers has a single inner list.
    /// </summary>
    public List<List<GeoLocation>> Segments { get; } = new();

    /// <summary>Show flag of the overlay.</summary>
    public bool IsVisible { get; set; } = true;

    /// <summary>Point limit per overlay: above that every n-th point is used.</summary>
    public const int MaxPoints = 30000;

    /// <summary>Description of a point that marks the end of a segment.</summary>
    public const string SegmentEndMarker = "EOS";

    /// <summary>Total point count over all segments; segment end markers do not count.</summary>
    public int PointCount => Segments.Sum(s => s.Count);

    /// <summary>Display form of the route: its name plus the point count.</summary>
    public override string ToString() => $"{Name} ({PointCount})";

    /// <summary>
    /// Builds the display object from a gpx route: label = the route name, fallback the
    /// <paramref name="filePath"/> file name without extension.
    /// </summary>
    public static RoutingOverlay FromRoute(GpxRoute route, string filePath)
    {
        var overlay = new RoutingOverlay
        {
            Name = string.IsNullOrWhiteSpace(route.Name) ? Path.GetFileNameWithoutExtension(filePath) : route.Name,
            FilePath = filePath,
            ColorHex = string.IsNullOrWhiteSpace(route.DisplayColorHex) ? null : route.DisplayColorHex
        };

        var points = route.RoutePoints.ToList();
        // Rounding up keeps each segment at or below the limit; e.g. 75000 points give step 3,
        // which keeps every third point.
        int step = points.Count > MaxPoints ? (int)Math.Ceiling(points.Count / (double)MaxPoints) : 1;

        // Walk the points: the end markers split the route into segments;
        // the uniform decimation restarts per segment.
        var current = new List<GeoLocation>();
        int index = 0;
        foreach (var p in points)
        {
            // Marker points end a segment and are never drawn themselves.
            if (string.Equals(p.Description, SegmentEndMarker, StringComparison.OrdinalIgnoreCase))
            {
                // A group with fewer than two kept points is dropped, since a line needs two
                // points.
                if (current.Count >= 2)
                    overlay.Segments.Add(current);
                current = new List<GeoLocation>();
                // Restarting the counter means each segment keeps its own first point.
                index = 0;
                continue;
            }
            if (step == 1 || index % step == 0)
                current.Add(new GeoLocation(p.Latitude, p.Longitude, p.Elevation));
            index++;
        }
        if (current.Count >= 2)
            overlay.Segments.Add(current);

        return overlay;
    }
}
