/*
 * Checks that ElevationCalculator.ApplyInterpolated fills every point's elevation from a few
 * samples keyed by index.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.Elevation;
using Xunit;

namespace DorsaTia.Tests.Routing;

public class ElevationCalculatorTests
{
    [Fact]
    public void SampledElevationsAreInterpolatedOverAllPoints()
    {
        var points = Enumerable.Range(0, 7)
            .Select(i => new GpxPoint { Latitude = 47 + i * 0.01, Longitude = 11 })
            .ToList();
        // Three samples as the web lookup would return them for indices 1, 3 and 5.
        var known = new List<(int Index, double Elev)> { (1, 100), (3, 200), (5, 150) };

        ElevationCalculator.ApplyInterpolated(points, known);

        // The points are evenly spaced. Before index 1 the first sample holds (100), index 2 is
        // halfway from 100 to 200 (150), index 4 is halfway from 200 to 150 (175), and after index
        // 5 the last sample holds (150).
        Assert.Equal(new double?[] { 100, 100, 150, 200, 175, 150, 150 }, points.Select(p => p.Elevation));
    }
}
