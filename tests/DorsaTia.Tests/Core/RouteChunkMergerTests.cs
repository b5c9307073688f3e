/*
 * Tests RouteChunkMerger.Merge, which joins routed pieces into one result. Where a piece starts
 * within a tiny distance of the previous end, that point is kept only once; where there is a real
 * gap, both ends stay. ChunkSeamIndices marks where each piece begins in the merged points, and
 * distance, duration and bounds cover all pieces. A second test checks that RoutePointMatcher
 * reports an incomplete match when the waypoints come in an order the line does not follow.
 */
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using Xunit;

namespace DorsaTia.Tests.Core;

public class RouteChunkMergerTests
{
    private static RouteResult Piece(double meters, params GeoLocation[] points) =>
        new() { Points = points, DistanceMeters = meters, Duration = TimeSpan.FromMinutes(meters / 1000) };

    [Fact]
    public void SharedBoundaryPointIsKeptOnceAndAGapKeepsBothEnds()
    {
        GeoLocation a = new(48.0, 11.0), b = new(48.1, 11.1), bAgain = new(48.1, 11.1000001), c = new(48.2, 11.2);
        GeoLocation d = new(48.3, 11.3), e = new(48.4, 11.4);

        // The seams trace as follows: piece 1 starts at index 0, piece 2's first point is dropped
        // as a duplicate so it starts at b's index 1, and piece 3 starts at d, index 3. The totals
        // are 1000 + 2000 + 500 = 3500 m and 1 + 2 + 0.5 = 3.5 minutes.
        var merged = RouteChunkMerger.Merge(new[] { Piece(1000, a, b), Piece(2000, bAgain, c), Piece(500, d, e) });

        Assert.Equal(new[] { a, b, c, d, e }, merged.Points);
        Assert.Equal(new[] { 0, 1, 3 }, merged.ChunkSeamIndices);
        Assert.Equal(3500, merged.DistanceMeters);
        Assert.Equal(TimeSpan.FromMinutes(3.5), merged.Duration);
        Assert.Equal((48.0, 11.0, 48.4, 11.4),
            (merged.Bounds!.SouthWest.Latitude, merged.Bounds.SouthWest.Longitude, merged.Bounds.NorthEast.Latitude, merged.Bounds.NorthEast.Longitude));
    }

    [Fact]
    public void WaypointsInAnOrderTheLineDoesNotTakeAreNotMatchedToVerticesAwayFromThem()
    {
        // A straight line north, one vertex about every 100 m; the two middle waypoints lie on vertices 12 and 10.
        var line = Enumerable.Range(0, 31).Select(i => new RoutePointMatcher.GeoPoint(48.0 + i * 0.0009, 11.0)).ToList();

        // Waypoint 12 comes before waypoint 10 although the line passes 10 first, so the match
        // must not force either of them onto a distant vertex.
        var result = RoutePointMatcher.Match(new[] { line[0], line[12], line[10], line[30] }, line);

        Assert.False(result.IsComplete);
    }
}
