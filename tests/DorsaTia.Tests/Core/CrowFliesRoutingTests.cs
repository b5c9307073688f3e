/*
 * Checks that CrowFliesRoutingProvider joins the waypoints with straight legs. The distance is the
 * sum of the GeoLocation.DistanceTo legs, and the duration is that distance divided by a fixed
 * speed for each travel mode. The point list keeps the given waypoints as the same objects, fills
 * in distinct intermediate points, and the route ends with one maneuver per waypoint. Both tests
 * share Three and compare against Legs(), so changing Three changes every expected value.
 */
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using Xunit;

namespace DorsaTia.Tests.Core;

public class CrowFliesRoutingTests
{
    private static readonly GeoLocation[] Three = { new(48.0, 11.0), new(48.05, 11.1), new(48.2, 11.1) };

    /// <summary>
    /// Reference distance in metres, summed leg by leg so that it matches a route through the
    /// middle point rather than the direct first-to-last distance.
    /// </summary>
    private static double Legs() => Three[0].DistanceTo(Three[1]) + Three[1].DistanceTo(Three[2]);

    [Fact]
    public async Task MotorcycleRouteThroughThreePoints()
    {
        var result = await new CrowFliesRoutingProvider().CalculateRouteAsync(Three, new RoutingOptions { TravelMode = TravelMode.Motorcycle });

        Assert.Equal(Legs(), result.DistanceMeters, 6);
        Assert.Equal(result.DistanceMeters / 1000 / 80, result.Duration.TotalHours, 9);
        // Assert.Same requires the very waypoint instances at both ends, not equal copies.
        Assert.Same(Three[0], result.Points[0]);
        Assert.Same(Three[2], result.Points[^1]);
        Assert.Contains(Three[1], result.Points);
        Assert.Equal(result.Points.Count, result.Points.Distinct().Count());
        Assert.True(result.Points.Count > 10); // ~1 point per km on a ~26 km route
        Assert.Equal(new[] { "Start", "Via point 1", "Arrive" }, result.Maneuvers.Select(m => m.Instruction));
        Assert.Equal(Three, result.Maneuvers.Select(m => m.Location));
    }

    [Fact]
    public async Task SpeedRuleAndTooFewWaypoints()
    {
        var provider = new CrowFliesRoutingProvider();
        foreach (var (mode, kmh) in new[] { (TravelMode.Bicycle, 20.0), (TravelMode.Pedestrian, 5.0), (TravelMode.Car, 80.0) })
        {
            var r = await provider.CalculateRouteAsync(Three, new RoutingOptions { TravelMode = mode });
            Assert.Equal(Legs() / 1000 / kmh, r.Duration.TotalHours, 9);
        }

        await Assert.ThrowsAsync<ArgumentException>(() => provider.CalculateRouteAsync(new[] { Three[0] }, new RoutingOptions()));
    }
}
