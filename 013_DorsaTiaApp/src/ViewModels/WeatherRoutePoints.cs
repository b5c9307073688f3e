using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Ki;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Ein Wetter-Monitor-Stuetzpunkt: ein Routenpunkt in Routen-Reihenfolge mit
/// seiner Streckendistanz ab Start; ein reiner Spur-Track ohne Routenpunkte
/// liefert verteilte Ersatz-Stuetzpunkte (Start, Ziel und dazwischen).
/// </summary>
public sealed record WeatherRoutePoint(string Name, GeoLocation Location, double DistanceFromStartKm);

/// <summary>
/// Stuetzpunkte eines Routen-Orts im Wetter-Monitor.
/// </summary>
public static class WeatherRoutePoints
{
    /// <summary>Obergrenze der Ersatz-Stuetzpunkte eines Reine-Spur-Tracks.</summary>
    public const int HoechsteTrackStuetzpunkte = 8;

    /// <summary>
    /// Returns an empty list for a null item or an item without points; never returns null.
    /// </summary>
    public static List<WeatherRoutePoint> Collect(RouteItemViewModel? item)
    {
        var result = new List<WeatherRoutePoint>();
        if (item is null || item.Points.Count == 0) return result;

        // Cumulative distances follow item.Points, so a route point's index is assumed to address
        // the same position there.
        var cumulative = CumulativeKm(item.Points);
        if (item.SourceRoute is not null)
        {
            // Die echten Routenpunkte ergeben Stuetzpunkte — ohne solche alle
            // Punkte der Quellroute.
            var pointIndices = item.RealWaypointFullIndices.Count > 0
                ? item.RealWaypointFullIndices
                : Enumerable.Range(0, item.SourceRoute.RoutePoints.Count).ToList();
            foreach (int index in pointIndices)
            {
                // Out-of-range indices are skipped silently rather than throwing.
                if (index < 0 || index >= item.SourceRoute.RoutePoints.Count) continue;
                GpxRoutePoint pt = item.SourceRoute.RoutePoints[index];
                var location = new GeoLocation(pt.Latitude, pt.Longitude);
                result.Add(new WeatherRoutePoint(pt.Name ?? string.Empty, location,
                    index < cumulative.Count ? cumulative[index] : 0));
            }
            return result;
        }

        // Reine-Spur-Tracks: Start, Ziel und verteilte Ersatz-Stuetzpunkte.
        int n = item.Points.Count;
        // The SortedSet always keeps start and end, removes duplicates from ErsatzStuetzpunkte,
        // and yields ascending order; for n = 1 both entries are 0, so there is a single point.
        var indices = new SortedSet<int> { 0, n - 1 };
        foreach (int i in KiBeschreibungPrompt.ErsatzStuetzpunkte(n, HoechsteTrackStuetzpunkte)) indices.Add(i);
        foreach (int index in indices)
            result.Add(new WeatherRoutePoint(string.Empty, item.Points[index], cumulative[index]));
        return result;
    }

    /// <summary>Kumulierte Streckendistanz in km je Position.</summary>
    public static List<double> CumulativeKm(IReadOnlyList<GeoLocation> points)
    {
        var result = new List<double>(points.Count);
        double acc = 0;
        for (int i = 0; i < points.Count; i++)
        {
            // DistanceTo is divided by 1000 to give km, so it is taken to be in metres. Example:
            // legs of 1200 m and 800 m give 0, 1.2, 2.0.
            if (i > 0) acc += points[i - 1].DistanceTo(points[i]) / 1000.0;
            result.Add(acc);
        }
        return result;
    }
}
