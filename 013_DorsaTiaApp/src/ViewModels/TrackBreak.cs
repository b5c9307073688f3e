/*
 * Finds pauses in a recorded track by comparing each point with its direct neighbour. IsBreak
 * requires both points to carry a time, a gap within the minute window and a DistanceKm result
 * inside the radius. Each pair that passes becomes a TrackBreak placed at the first point.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// A break in a recorded track. Two consecutive points lie close together (at most
/// <see cref="MaxDistanceKm"/>) but are between <see cref="MinMinutes"/> and
/// <see cref="MaxMinutes"/> apart in time.
/// </summary>
public sealed class TrackBreak
{
    public const double MaxDistanceKm = 0.1;
    public const double MinMinutes = 5;
    public const double MaxMinutes = 120;

    public DateTime Start { get; }
    public DateTime End { get; }
    public double Latitude { get; }
    public double Longitude { get; }
    public double? Elevation { get; }

    /// <summary>
    /// Abs keeps Duration positive even when the second time is earlier: Start 10:30 and End 10:20
    /// give 10 minutes.
    /// </summary>
    public TimeSpan Duration => TimeSpan.FromMinutes(Math.Abs((End - Start).TotalMinutes));
    public double TotalMinutes => Duration.TotalMinutes;

    /// <summary>
    /// Only Find creates instances, and it checks both times first, so .Value cannot throw here.
    /// </summary>
    private TrackBreak(GpxPoint first, GpxPoint second)
    {
        Start = first.Time.Value;
        End = second.Time.Value;
        Latitude = first.Latitude;
        Longitude = first.Longitude;
        Elevation = first.Elevation;
    }

    public static IReadOnlyList<TrackBreak> Find(IReadOnlyList<GpxPoint> punkte)
    {
        var result = new List<TrackBreak>();
        // Lists with fewer than three points yield no breaks, even if one pair would qualify.
        if (punkte == null || punkte.Count < 3)
            return result;

        var previous = punkte[0];
        for (int i = 1; i < punkte.Count; i++)
        {
            var current = punkte[i];
            if (previous.Time.HasValue && current.Time.HasValue && IsBreak(previous, current))
            {
                var found = new TrackBreak(previous, current);
                if (found.TotalMinutes >= 1)
                    result.Add(found);
            }
            previous = current;
        }
        return result;
    }

    public static bool IsBreak(GpxPoint first, GpxPoint second)
    {
        if (!first.Time.HasValue || !second.Time.HasValue)
            return false;
        var minutes = Math.Abs((second.Time.Value - first.Time.Value).TotalMinutes);
        // Both bounds are inclusive, so gaps of exactly 5 or 120 minutes still count.
        if (minutes < MinMinutes || minutes > MaxMinutes)
            return false;
        // For example, 0.0005 degrees of latitude is about 0.056 km, which is within 0.1 km.
        return DistanceKm(first, second) <= MaxDistanceKm;
    }

    public static double DistanceKm(GpxPoint first, GpxPoint second)
    {
        var dLat = (second.Latitude - first.Latitude) * Math.PI / 180;
        var dLon = (second.Longitude - first.Longitude) * Math.PI / 180;
        var lat1 = first.Latitude * Math.PI / 180;
        var lat2 = second.Latitude * Math.PI / 180;
        var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
              + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // 12742 is twice a 6371 km Earth radius, so this is 2R·asin(√h); Min(1, …) stops rounding
        // from pushing Asin outside its domain.
        return 12742 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }
}
