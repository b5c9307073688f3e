/*
 * Runs the Google, GraphHopper, HERE and Azure Maps routing providers against a ReplyHandler that
 * returns canned JSON and records each request. Each test checks the query the provider built from
 * the three waypoints and the RouteResult it parsed. That covers points matching A, B and C, the
 * total distance and, where the answer has them, duration, altitude or maneuvers. One HERE test
 * feeds a line that does not fit the first waypoint and expects a wrapped exception.
 */
using DorsaTia.Api.AzureMaps;
using DorsaTia.Api.GoogleMaps;
using DorsaTia.Api.GraphHopper;
using DorsaTia.Api.HERE;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using Xunit;

namespace DorsaTia.Tests.Routing;

public class RoutingClientTests
{
    // Three waypoints; every server answer below runs A -> B -> C with one leg/section per pair.
    private static readonly GeoLocation[] Abc =
        [new(48.1, 11.5), new(48.2, 11.6), new(48.3, 11.55)];

    private static void AssertRouteAbc(RouteResult route, double expectedMeters)
    {
        Assert.Equal(3, route.Points.Count);
        for (int i = 0; i < 3; i++)
        {
            // Five decimals leave room for the rounding of polylines encoded at 1e5.
            Assert.Equal(Abc[i].Latitude, route.Points[i].Latitude, 5);
            Assert.Equal(Abc[i].Longitude, route.Points[i].Longitude, 5);
        }
        // Distance is compared exactly, so it must be taken from the server's numbers rather than
        // recomputed from the points.
        Assert.Equal(expectedMeters, route.DistanceMeters);
    }

    [Fact]
    public async Task GoogleDirectionsRequestAndResponse()
    {
        // Directions API JSON; polylines in Google's encoded polyline format (1e5).
        var handler = new ReplyHandler("""
            {"status":"OK","routes":[{"legs":[
              {"distance":{"value":13300,"text":"13.3 km"},"duration":{"value":900,"text":"15 mins"},
               "steps":[{"html_instructions":"Head <b>northeast</b>","distance":{"value":13300},"duration":{"value":900},
                         "start_location":{"lat":48.1,"lng":11.5},"polyline":{"points":"_pqdH_beeA_pR_pR"}}]},
              {"distance":{"value":11600,"text":"11.6 km"},"duration":{"value":800,"text":"13 mins"},
               "steps":[{"html_instructions":"Turn <b>left</b>","distance":{"value":11600},"duration":{"value":800},
                         "start_location":{"lat":48.2,"lng":11.6},"polyline":{"points":"_aeeH_sxeA_pRnwH"}}]}]}]}
            """);
        var route = await new GoogleMapsRoutingProvider("test-key", handler).CalculateRouteAsync(Abc, new RoutingOptions());

        // Unescaping lets the asserts use raw commas and colons, whichever way the provider
        // encodes them.
        string query = Uri.UnescapeDataString(handler.Requests.Single().Query);
        // The first waypoint is the origin, the last is the destination, and the ones between go
        // into waypoints.
        Assert.Contains("origin=48.1,11.5", query);
        Assert.Contains("destination=48.3,11.55", query);
        Assert.Contains("waypoints=48.2,11.6", query);
        Assert.Contains("key=test-key", query);
        // 24900 is the sum of the two leg distances, 13300 + 11600.
        AssertRouteAbc(route, 24900);
        // HTML tags in html_instructions are stripped, so "Head <b>northeast</b>" becomes "Head
        // northeast".
        Assert.Equal("Head northeast", route.Maneuvers[0].Instruction);
    }

    [Fact]
    public async Task GraphHopperRequestAndResponse()
    {
        // /api/1/route with points_encoded=false: GeoJSON coordinates [lon, lat, ele].
        var handler = new ReplyHandler("""
            {"paths":[{"distance":24900.5,"time":1700000,"ascend":10,"descend":5,"bbox":[11.5,48.1,11.6,48.3],
              "points":{"type":"LineString","coordinates":[[11.5,48.1,510],[11.6,48.2,520],[11.55,48.3,515]]},
              "instructions":[{"text":"Continue","distance":13300,"time":900000,"interval":[0,1],"sign":0},
                              {"text":"Arrive at destination","distance":0,"time":0,"interval":[2,2],"sign":4}]}]}
            """);
        var route = await new GraphHopperRoutingProvider("test-key", handler).CalculateRouteAsync(Abc, new RoutingOptions());

        string query = Uri.UnescapeDataString(handler.Requests.Single().Query);
        // The response coordinates are [lon, lat], while each request point is lat,lon, one point
        // parameter per waypoint in order.
        Assert.Contains("point=48.1,11.5&point=48.2,11.6&point=48.3,11.55", query);
        // Default RoutingOptions maps to vehicle=car.
        Assert.Contains("vehicle=car", query);
        // 24900.5 is the path distance; the instruction distances are not summed.
        AssertRouteAbc(route, 24900.5);
        // The third GeoJSON coordinate becomes Altitude.
        Assert.Equal(510, route.Points[0].Altitude);
        // GraphHopper time is in milliseconds, so 1,700,000 ms is 1700 s.
        Assert.Equal(TimeSpan.FromMilliseconds(1700000), route.Duration);
    }

    [Fact]
    public async Task HereRequestAndResponse()
    {
        // Routing API v8: one section per leg, polylines in HERE's flexible polyline format.
        var handler = new ReplyHandler("""
            {"routes":[{"id":"r1","sections":[
              {"id":"s1","type":"vehicle","polyline":"BFgxylJgjmmCgxTgxT","summary":{"duration":900,"length":13300,"baseDuration":850},
               "actions":[{"action":"depart","duration":900,"length":13300,"instruction":"Head northeast.","offset":0}]},
              {"id":"s2","type":"vehicle","polyline":"BFgimmJg05mCgxTv4J","summary":{"duration":800,"length":11600,"baseDuration":780},
               "actions":[{"action":"arrive","duration":0,"length":0,"instruction":"Arrive at your destination.","offset":1}]}]}]}
            """);
        var route = await new HereRoutingProvider("test-key", handler).CalculateRouteAsync(Abc, new RoutingOptions());

        string query = Uri.UnescapeDataString(handler.Requests.Single().Query);
        Assert.Contains("origin=48.1,11.5", query);
        Assert.Contains("destination=48.3,11.55", query);
        // HERE takes the intermediate waypoint as via.
        Assert.Contains("via=48.2,11.6", query);
        Assert.Contains("transportMode=car", query);
        // The total is the sum of the section summary lengths, 13300 + 11600.
        AssertRouteAbc(route, 24900);
        // 900 + 800 comes from summary.duration; baseDuration (850 + 780) would give 1630 s.
        Assert.Equal(TimeSpan.FromSeconds(1700), route.Duration);
        // The arrive action carries no coordinates, only offset 1 into the second section's line,
        // so its location is taken from that line, here at C.
        Assert.Equal(48.3, route.Maneuvers[^1].Location.Latitude, 5);
    }

    [Fact]
    public async Task HereRejectsALineThatDoesNotStartAtTheStart()
    {
        // The line starts about 100 km south of the first waypoint.
        var handler = new ReplyHandler("""
            {"routes":[{"sections":[{"polyline":"BFgxylJgjmmCgxTgxT","summary":{"duration":1,"length":1}}]}]}
            """);
        // The polyline is the same as section s1 of the previous test, while the first waypoint
        // moves to latitude 47.2.
        GeoLocation[] farStart = [new(47.2, 11.5), new(48.2, 11.6)];

        // The provider wraps the failure in RouteChunkException and keeps an
        // InvalidOperationException as the inner exception.
        var ex = await Assert.ThrowsAsync<RouteChunkException>(
            () => new HereRoutingProvider("test-key", handler).CalculateRouteAsync(farStart, new RoutingOptions()));
        Assert.IsType<InvalidOperationException>(ex.InnerException);
    }

    [Fact]
    public async Task AzureMapsRequestAndResponse()
    {
        // Route Directions JSON: routes[].legs[].points and legs[].summary.
        var handler = new ReplyHandler("""
            {"formatVersion":"0.0.12","routes":[{"summary":{"lengthInMeters":24900,"travelTimeInSeconds":1700},"legs":[
              {"summary":{"lengthInMeters":13300,"travelTimeInSeconds":900},
               "points":[{"latitude":48.1,"longitude":11.5},{"latitude":48.2,"longitude":11.6}]},
              {"summary":{"lengthInMeters":11600,"travelTimeInSeconds":800},
               "points":[{"latitude":48.2,"longitude":11.6},{"latitude":48.3,"longitude":11.55}]}]}]}
            """);
        var route = await new AzureMapsRoutingProvider("test-key", handler).CalculateRouteAsync(Abc, new RoutingOptions());

        string query = Uri.UnescapeDataString(handler.Requests.Single().Query);
        // All waypoints go into one query parameter as lat,lon pairs joined by colons.
        Assert.Contains("query=48.1,11.5:48.2,11.6:48.3,11.55", query);
        Assert.Contains("travelMode=car", query);
        // Azure takes the key as subscription-key.
        Assert.Contains("subscription-key=test-key", query);
        // Both legs contain B, yet three points are expected, so the point where the legs meet is
        // kept once; 24900 matches both the route summary and the leg sum.
        AssertRouteAbc(route, 24900);
        Assert.Equal(TimeSpan.FromSeconds(1700), route.Duration);
    }
}
