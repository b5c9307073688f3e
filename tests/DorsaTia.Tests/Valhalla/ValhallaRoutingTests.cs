/*
 * Tests ValhallaRoutingService against a fake HTTP Valhalla server: the JSON request it posts, and
 * the distance and polyline6 shape it parses back. A service holding only the native engine
 * reports unavailable and returns null, and a one-point request is refused. A catalog entry whose
 * size is text keeps the entries after it.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using DorsaTia.Valhalla;
using Xunit;

namespace DorsaTia.Tests.Valhalla;

public class ValhallaRoutingTests
{
    private static readonly ValhallaGeoPoint[] ThreePoints =
    {
        new(47.2692, 11.4041), new(47.0742, 12.8421), new(46.4983, 11.3548)
    };

    /// <summary>
    /// Records the path and body of the last request and answers with one leg whose shape is
    /// ThreePoints encoded by the parser's own encoder, so the test checks encoding and decoding
    /// together.
    /// </summary>
    private sealed class ValhallaServer : HttpMessageHandler
    {
        public string? LastPath, LastBody;
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            LastPath = request.RequestUri!.AbsolutePath;
            LastBody = await request.Content!.ReadAsStringAsync(ct);
            string shape = ValhallaResponseParser.EncodePolyline6(ThreePoints);
            // Polyline6 characters include the backslash, which must be escaped inside a JSON
            // string.
            string json = "{\"trip\":{\"legs\":[{\"shape\":\"" + shape.Replace("\\", "\\\\") +
                          "\",\"maneuvers\":[]}],\"summary\":{\"length\":13.3,\"time\":900}}}";
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }

    [Fact]
    public async Task RoutesThreePointsOverHttpValhallaAndParsesPolyline6()
    {
        var server = new ValhallaServer();
        // The request asserted below shows that the route went through the HTTP engine.
        var service = new ValhallaRoutingService(new NativeValhallaEngine(), null,
            new HttpValhallaEngine("http://localhost:8002", new HttpClient(server)));

        ValhallaRouteResult route = await service.GetRouteAsync(ThreePoints,
            new ValhallaRouteOptions { TravelMode = ValhallaTravelMode.Motorcycle });

        Assert.Equal("/route", server.LastPath);
        using var req = JsonDocument.Parse(server.LastBody!);
        Assert.Equal("motorcycle", req.RootElement.GetProperty("costing").GetString());
        var locations = req.RootElement.GetProperty("locations").EnumerateArray().ToList();
        // The first and last locations are break points and the middle one is through, so the
        // middle point does not end a leg.
        Assert.Equal(new[] { "break", "through", "break" }, locations.Select(l => l.GetProperty("type").GetString()));
        // Summary length 13.3 is in kilometres, which gives 13300 m.
        Assert.Equal(13300, route.DistanceMeters, 0);
        Assert.Equal(3, route.Points.Count);
        // Polyline6 keeps six decimals, so the middle point comes back within 1e-5.
        Assert.Equal(47.0742, route.Points[1].Lat, 5);
        Assert.Equal(12.8421, route.Points[1].Lon, 5);
    }

    [Fact]
    public async Task WithoutNativeLibraryOrServerNothingIsRouted()
    {
        var service = new ValhallaRoutingService(new NativeValhallaEngine());
        Assert.False(service.IsAvailable);
        // With no engine available the result is null rather than an exception.
        Assert.Null(await service.GetRouteAsync(ThreePoints, new ValhallaRouteOptions()));
        // A single location is refused, since a route needs at least two.
        Assert.Throws<ArgumentException>(() =>
            ValhallaRequestBuilder.BuildRequestJson(ThreePoints.Take(1).ToList(), null));
    }

    [Fact]
    public void CatalogRegionWithSizeAsTextKeepsTheRegionsAfterIt()
    {
        // A sizeBytes given as a string ("1200" in quotes) is read as 0, and parsing goes on to
        // corsica.
        var regions = ValhallaTileCatalog.ParseCatalogJson(
            """{"regions":[{"id":"alps","sizeBytes":"1200"},{"id":"corsica","sizeBytes":900}]}""",
            "https://tiles.example/valhalla");

        Assert.Equal(new[] { "alps", "corsica" }, regions.Select(r => r.Id));
        Assert.Equal(0L, regions[0].ApproxSizeBytes);
        Assert.Equal(900L, regions[1].ApproxSizeBytes);
    }
}
