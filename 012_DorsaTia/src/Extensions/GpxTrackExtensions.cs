/*
 * Reads summary facts from GPX tracks and stored Track records. It takes the start date and the
 * start and end locations from the first and last track points, and start and end names from
 * tokens of the track name. It also tests whether two points belong to a track, builds zero-size
 * map rectangles around stored coordinates, and removes a run of points from the first segment.
 * Failures in name parsing and in removal are logged with Trace and swallowed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Helpers;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.DataModel;

namespace DorsaTia.Extensions;

public static class GpxTrackExtensions
{
    public static bool HasStartDate(this GpxTrack track)
    {
        return track.Segments?.FirstOrDefault()?.TrackPoints?.FirstOrDefault()?.Time != null;
    }

    public static DateTime? GetStartDate(this GpxTrack track)
    {
        // The null-checked probe runs first, so the unchecked chain below is reached only when
        // every link and Time are non-null.
        if (HasStartDate(track))
        {
            return track.Segments.FirstOrDefault().TrackPoints.FirstOrDefault().Time.Value;
        }

        return null;
    }

    public static Location GetLocationStart(this GpxTrack track)
    {
        var firstTrackSegment = track.Segments?.FirstOrDefault();
        if (firstTrackSegment == null) return null;

        var trackpoints = firstTrackSegment.TrackPoints;
        if (trackpoints == null) return null;

        var firstTrackPoint = trackpoints.FirstOrDefault();
        if (firstTrackPoint == null) return null;

        return firstTrackPoint.GetLocation();
    }

    public static Location GetLocationEnd(this GpxTrack track)
    {
        // Takes the last segment and its last point; a null or empty level at any step returns
        // null.
        var firstTrackSegment = track.Segments?.LastOrDefault();
        if (firstTrackSegment == null) return null;

        var trackpoints = firstTrackSegment.TrackPoints;
        if (trackpoints == null) return null;

        var firstTrackPoint = trackpoints.LastOrDefault();
        if (firstTrackPoint == null) return null;

        return firstTrackPoint.GetLocation();
    }

    public static string GetNameStart(this GpxTrack track)
    {
        try
        {
            // Splits on hyphens and spaces and drops empty pieces, e.g. "Berlin - Hamburg" gives
            // "Berlin"; a null name, or one made only of separators, throws and falls to the
            // catch, which returns an empty string.
            return track.Name.Split(new[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries).First();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GpxTrackExtensions.GetNameStart failed: {ex}", "Error");
        }

        return string.Empty;
    }

    public static string GetNameEnd(this GpxTrack track)
    {
        try
        {
            // Same split, but takes the last token: "Berlin - Hamburg" gives "Hamburg".
            return track.Name.Split(new[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries).Last();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"GpxTrackExtensions.GetNameEnd failed: {ex}", "Error");
        }

        return string.Empty;
    }

    /// <summary>
    /// checks if the given track contains both of the given points
    /// </summary>
    /// <param name="track"></param>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool MatchesTrackPoints(this GpxTrack track, GpxTrackPoint a, GpxTrackPoint b)
    {
        if (track.Segments == null || track.Segments.Count == 0 || a == null || b == null)
            return false;

        // Points from all segments are searched, so a and b may lie in different segments; what
        // counts as a match is decided by GpxPointHelper.ContainsTrackPoint.
        var allPoints = track.Segments.SelectMany(s => s.TrackPoints).ToList();

        var containsA = GpxPointHelper.ContainsTrackPoint(a, allPoints);
        var containsB = GpxPointHelper.ContainsTrackPoint(b, allPoints);

        // True only when both points are found.
        if (!containsA)
            return false;
        else
            return containsB;
    }



    /// <summary>
    /// returns startlocation rect (if available) of object
    /// </summary>
    /// <param name="track"></param>
    /// <returns></returns>
    public static LocationRect GetStartLocationRect(this Track track)
    {
        // Both stored coordinates must be present; the rectangle has zero width and height and is
        // centred on the start point.
        if (track.StartLatitude != null)
            if (track.StartLongitude != null)
                return new LocationRect(
                    new Location
                    {
                        Latitude = (double)track.StartLatitude,
                        Longitude = (double)track.StartLongitude
                    }, 0, 0);

        return null;
    }

    /// <summary>
    /// returns endlocation rect (if available) of object
    /// </summary>
    /// <param name="track"></param>
    /// <returns></returns>
    public static LocationRect GetEndLocationRect(this Track track)
    {
        if (track.EndLatitude != null)
            if (track.EndLongitude != null)
                return new LocationRect(
                    new Location
                    {
                        Latitude = (double)track.EndLatitude,
                        Longitude = (double)track.EndLongitude
                    }, 0, 0);

        return null;
    }

    /// <summary>
    /// Removes a batch of track points
    /// </summary>
    /// <param name="track"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    public static void RemoveTrackPointRange(this GpxTrack track, int from, int to)
    {
        try
        {
            // Acts only on the first segment, and only when its point count exceeds to. It passes
            // from as the start and to - from as the count, so from 2, to 5 asks for three points,
            // indices 2 to 4.
            if (track != null)
                if (track.Segments?.Any() == true)
                    if (track.Segments.First().TrackPoints?.Any() == true)
                        if (track.Segments.First().TrackPoints.Count > to)
                            track.Segments.First().TrackPoints.RemoveRange(from, to - from);
        }
        catch (Exception ex)
        {
            // Exceptions are traced under the "Error" category and not rethrown, so callers get no
            // sign of failure.
            Trace.WriteLine($"GpxTrackExtensions.RemoveTrackPointRange failed: {ex}", "Error");
        }
    }
}
