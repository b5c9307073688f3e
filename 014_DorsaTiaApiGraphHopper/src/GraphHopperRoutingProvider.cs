/*
 * Requests routes from GraphHopper's route endpoint with GET queries and turns the JSON paths into
 * RouteResult values. A round trip sends one URL built from the start point, heading and distance,
 * and uses the first path that has coordinates. A point-to-point route hands the waypoints to
 * ChunkedRouteRequest in batches of 30. Each batch goes to RequestChunkAsync, which converts every
 * returned path through BuildRoute. All requests go through one static HttpClient unless a message
 * handler is supplied, and coordinate arrays arrive as longitude first, then latitude and optional
 * elevation, so they are swapped when GeoLocation values are built.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.Api.GraphHopper;

/// <summary>
/// GraphHopper routing provider.
///
/// Round-trip and routing via /api/1/route. The round trip uses the configured key,
/// otherwise the embedded default key.
/// </summary>
public class GraphHopperRoutingProvider : IRoutingProvider
{
    /// <summary>
    /// Never null, since the constructor turns null into an empty string. The round trip falls back
    /// to EmbeddedKey when it is empty, but route chunks send it unchanged.
    /// </summary>
    private readonly string _apiKey;
    private readonly HttpClient _http;
    /// <summary>
    /// Reused by every instance built without a handler. An instance given a handler gets its own
    /// client wrapping that handler.
    /// </summary>
    private static readonly HttpClient SharedHttp = new();

    private const string BaseUrl = "https://graphhopper.com/api/1/route";
    private const string EmbeddedKey = "YOUR_GRAPHHOPPER_API_KEY";

    public string Name => "GraphHopper";
    public string DisplayName => "GraphHopper";
    /// <summary>
    /// Checks only the configured key, so a round trip can still run with the fallback key while
    /// this is false.
    /// </summary>
    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey);

    public GraphHopperRoutingProvider(string? apiKey = null, HttpMessageHandler? messageHandler = null)
    {
        _apiKey = apiKey ?? "";
        _http = messageHandler is null ? SharedHttp : new HttpClient(messageHandler);
    }

    /// <summary>
    /// Official GraphHopper round-trip: /api/1/route?point=lat,lon&round_trip.distance=M
    /// &round_trip.seed=1.
    /// </summary>
    public async Task<RouteResult> CalculateRoundTripAsync(GeoLocation start, int headingDegrees, int distanceKm,
        string vehicle, CancellationToken cancellationToken = default)
    {
        // Invariant culture keeps '.' as the decimal separator; under a German culture 48.5 would
        // print as "48,5" and break the "lat,lon" pair.
        var inv = CultureInfo.InvariantCulture;
        var key = string.IsNullOrEmpty(_apiKey) ? EmbeddedKey : _apiKey;
        var url = $"{BaseUrl}?point={start.Latitude.ToString(inv)},{start.Longitude.ToString(inv)}" +
                  $"&vehicle={vehicle}&points_encoded=false&instructions=false" +
                  $"&algorithm=round_trip&round_trip.seed=1&round_trip.distance={(distanceKm * 1000).ToString(inv)}" +
                  $"&heading={headingDegrees.ToString(inv)}&ch.disable=true&key={key}";

        var response = await _http.GetAsync(url, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        // The body is parsed before the status check so an error response's message can be
        // inspected; a body that is not JSON makes Deserialize throw.
        var result = JsonSerializer.Deserialize<GhResponse>(body);
        if (!response.IsSuccessStatusCode)
        {
            // A "timeout" message maps to RouteZuLang both here and when a successful response has
            // no usable path.
            if (result?.Message == "timeout")
                throw new RoutingErrorException(RoutingFehler.RouteZuLang,
                    "GraphHopper round_trip timed out (route too long).");
            throw new HttpRequestException($"GraphHopper API error: {response.StatusCode} - {result?.Message ?? body}");
        }

        // Paths whose coordinates are missing are skipped rather than failing the call.
        var path = result?.Paths?.FirstOrDefault(p => p.Points?.Coordinates != null);
        if (path == null)
        {
            if (result?.Message == "timeout")
                throw new RoutingErrorException(RoutingFehler.RouteZuLang,
                    "GraphHopper round_trip timed out (route too long).");
            throw new RoutingErrorException(RoutingFehler.Antwort, result?.Message ?? "No round trip found");
        }

        // A coordinate [8.68, 49.41] becomes latitude 49.41, longitude 8.68; a third entry, when
        // present, is taken as elevation.
        var points = path.Points!.Coordinates!
            .Select(c => new GeoLocation(c[1], c[0], c.Count > 2 ? c[2] : null))
            .ToList();
        BoundingBox? bounds = null;
        // bbox is [minLon, minLat, maxLon, maxLat], giving corners (minLat, minLon) and (maxLat,
        // maxLon); any other length leaves Bounds null.
        if (path.Bbox != null && path.Bbox.Count == 4)
            bounds = new BoundingBox(
                new GeoLocation(path.Bbox[1], path.Bbox[0]),
                new GeoLocation(path.Bbox[3], path.Bbox[2]));

        return new RouteResult
        {
            Points = points,
            DistanceMeters = path.Distance,
            Duration = TimeSpan.FromMilliseconds(path.Time),
            Bounds = bounds
        };
    }

    public Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // Rejected before any request is made.
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");

        // GraphHopper has a limit per request — we chunk in batches of 30 points
        return ChunkedRouteRequest.ExecuteAsync(
            DisplayName,
            waypoints,
            30,
            (chunk, token) => RequestChunkAsync(chunk, options, token),
            cancellationToken);
    }

    private async Task<IReadOnlyList<RouteResult>> RequestChunkAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken)
    {
        var inv = CultureInfo.InvariantCulture;

        // Travel modes outside the four listed fall back to the car profile.
        var profile = options.TravelMode switch
        {
            TravelMode.Bicycle=> "bike",
            TravelMode.Pedestrian => "foot",
            TravelMode.Car => "car",
            TravelMode.Truck => "truck",
            _ => "car"
        };

        // GraphHopper GET API style
        var pointsParam = string.Empty;
        // One point parameter per waypoint, in the given order.
        foreach (var p in waypoints)
            pointsParam += $"&point={p.Latitude.ToString(inv)},{p.Longitude.ToString(inv)}";

        var url = BaseUrl +
            $"?key={_apiKey}&vehicle={profile}&points_encoded=false&instructions=true&elevation=true" +
            pointsParam;

        // Toll avoidance sends a custom model that multiplies the priority of toll roads by zero,
        // with ch.disable=true added alongside it.
        if (options.AvoidTolls)
            url += "&ch.disable=true&custom_model={\"priority\":[{\"if\":\"toll\",\"multiply_by\":0}]}";

        var response = await _http.GetAsync(url, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);

        // Unlike the round trip, the raw body goes into the exception and there is no timeout
        // mapping.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"GraphHopper API error: {response.StatusCode} - {body}");

        var result = JsonSerializer.Deserialize<GhResponse>(body);

        if (result?.Paths == null || result.Paths.Count == 0)
            throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRoute", "No route found"));

        // Every path is kept in response order, except those that BuildRoute returns null for.
        var routes = new List<RouteResult>(result.Paths.Count);
        foreach (var path in result.Paths)
        {
            var r = BuildRoute(path);
            if (r != null)
                routes.Add(r);
        }

        if (routes.Count == 0)
            throw new InvalidOperationException(
                CoreLocalization.TrOr("Suite_NoRouteNoPoints", "No route found: response without route points"));

        return routes;
    }

    private static RouteResult? BuildRoute(GhPath path)
    {
        // Missing coordinates give an empty list, which makes the method return null further down.
        var points = path.Points?.Coordinates?.Select(c => new GeoLocation(c[1], c[0], c.Count > 2 ? c[2] : null)).ToList()
                     ?? new List<GeoLocation>();

        var maneuvers = path.Instructions?.Select(i => new RouteManeuver
        {
            Instruction = i.Text ?? "",
            DistanceMeters = i.Distance,
            Duration = TimeSpan.FromMilliseconds(i.Time),
            Location = points.Count > 0 && i.Interval?.Count > 0 && i.Interval[0] < points.Count
                ? points[i.Interval[0]]
                : new GeoLocation(0, 0)
        }).ToList() ?? new List<RouteManeuver>();

        BoundingBox? bounds = null;
        if (path.Bbox != null && path.Bbox.Count == 4)
            bounds = new BoundingBox(
                new GeoLocation(path.Bbox[1], path.Bbox[0]),
                new GeoLocation(path.Bbox[3], path.Bbox[2]));

        // Maneuvers and bounds computed above are discarded when the path has no points, and the
        // caller drops the null.
        if (points.Count == 0) return null;

        return new RouteResult
        {
            Points = points,
            DistanceMeters = path.Distance,
            Duration = TimeSpan.FromMilliseconds(path.Time),
            Bounds = bounds,
            Maneuvers = maneuvers
        };
    }
}

// GraphHopper response models (paths[])
internal record GhResponse
{
    /// <summary>
    /// Fields absent from the JSON stay null, so callers check Paths and Message before use.
    /// </summary>
    [JsonPropertyName("paths")]
    public List<GhPath>? Paths { get; init; }

    //  GH returns an error message on timeout/error, e.g.
    //  { "message": "timeout", "hints": [...] }
    [JsonPropertyName("message")]
    public string? Message { get; init; }
}

internal record GhPath
{
    [JsonPropertyName("distance")]
    public double Distance { get; init; }

    /// <summary>
    /// Milliseconds, converted with TimeSpan.FromMilliseconds.
    /// </summary>
    [JsonPropertyName("time")]
    public long Time { get; init; }

    [JsonPropertyName("ascend")]
    public double Ascend { get; init; }

    [JsonPropertyName("descend")]
    public double Descend { get; init; }

    [JsonPropertyName("bbox")]
    public List<double>? Bbox { get; init; }

    [JsonPropertyName("points")]
    public GhPoints? Points { get; init; }

    [JsonPropertyName("instructions")]
    public List<GhInstruction>? Instructions { get; init; }
}

internal record GhPoints
{
    [JsonPropertyName("coordinates")]
    public List<List<double>>? Coordinates { get; init; }
}
