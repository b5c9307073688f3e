/*
 * Fetches routes from GraphHopper's HTTP route endpoint and turns the JSON reply into the app's
 * RouteResult. Both public methods first require the Pro edition, then build a GET query with
 * invariant-culture coordinates and send it through one shared static HttpClient. From the reply
 * they take the first usable path and map its GeoJSON coordinates, bounding box, distance and
 * millisecond time. CalculateRoundTripAsync asks for a loop from one start point with a heading
 * and target length, while CalculateRouteAsync routes through ordered waypoints and also builds
 * turn maneuvers. GhResponse and GhPath mirror the reply fields that System.Text.Json fills by
 * name.
 */
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CalleLin.Core.Licensing;
using CalleLin.Core.Models;
using CalleLin.Core.Routing;

namespace CalleLin.Api.GraphHopper;

/// <summary>
/// GraphHopper Directions API routing provider.
/// Supports native round_trip algorithm for circular routes.
/// </summary>
public class GraphHopperRoutingProvider : IRoutingProvider
{
    private readonly string _apiKey;
    private const string BaseUrl = "https://graphhopper.com/api/1/route";
    /// <summary>
    /// Static, so every provider instance reuses one client and its connections.
    /// </summary>
    private static readonly HttpClient Http = new();

    private const string EmbeddedKey = "YOUR_GRAPHHOPPER_API_KEY";

    public string Name => "GraphHopper";
    public string DisplayName => "GraphHopper";
    /// <summary>
    /// Availability needs both a non-empty key given at construction and the Pro edition;
    /// EmbeddedKey is not considered here.
    /// </summary>
    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey) && LicenseGate.IsProEdition;

    public GraphHopperRoutingProvider(string? apiKey = null)
    {
        // A null key becomes empty, so later checks only need IsNullOrEmpty.
        _apiKey = apiKey ?? "";
    }

    /// <summary>
    /// Calculates a round trip route starting and ending at the same point.
    /// Uses GraphHopper's native round_trip algorithm.
    /// </summary>
    public async Task<RouteResult> CalculateRoundTripAsync(
        GeoLocation start,
        int headingDegrees,
        int distanceKm,
        string vehicle,
        CancellationToken cancellationToken = default)
    {
        LicenseGate.EnsurePro("GraphHopper");

        // Invariant culture always writes "." as the decimal separator, so locales that use "," do
        // not corrupt the query.
        var ci = CultureInfo.InvariantCulture;
        // Falls back to EmbeddedKey when the constructor received no key.
        var key = string.IsNullOrEmpty(_apiKey) ? EmbeddedKey : _apiKey;
        // Target distance is sent in metres, e.g. 25 km becomes round_trip.distance=25000; the
        // fixed seed makes repeated requests with the same inputs ask for the same loop.
        var url = $"{BaseUrl}?point={start.Latitude.ToString(ci)},{start.Longitude.ToString(ci)}" +
                  $"&vehicle={vehicle}&points_encoded=false&instructions=false" +
                  $"&algorithm=round_trip&round_trip.seed=1" +
                  $"&round_trip.distance={(distanceKm * 1000).ToString(ci)}" +
                  $"&heading={headingDegrees.ToString(ci)}" +
                  $"&ch.disable=true" +
                  $"&key={key}";

        var response = await Http.GetAsync(url, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);

        // Parsed before the status check so that an error reply's message field can still be read.
        var gh = JsonSerializer.Deserialize<GhResponse>(json);
        if (!response.IsSuccessStatusCode)
        {
            var msg = gh?.Message;
            // A "timeout" message becomes a user-facing hint to pick a shorter distance; other
            // failures report the status and message, or the raw body when no message was parsed.
            if (msg == "timeout")
            {
                throw new InvalidOperationException(
                    "Die Rundtour ist zu lang. Bitte eine kürzere Distanz wählen.");
            }
            throw new HttpRequestException($"GraphHopper API error: {response.StatusCode} - {msg ?? json}");
        }

        // Skips paths without coordinates instead of taking the first path blindly.
        var path = gh?.Paths?.FirstOrDefault(p => p.Points?.Coordinates != null);
        if (path == null)
            throw new InvalidOperationException("No round trip found");

        // GeoJSON order is [lon, lat, elevation?], so [13.4, 52.5, 34] becomes latitude 52.5,
        // longitude 13.4, elevation 34.
        var points = path.Points!.Coordinates.Select(c => new GeoLocation(
            c[1], c[0], c.Count > 2 ? c[2] : (double?)null)).ToList();

        BoundingBox? bounds = null;
        // The bbox arrives as [minLon, minLat, maxLon, maxLat] and is swapped into two
        // latitude-first corners; any other length leaves Bounds null.
        if (path.Bbox != null && path.Bbox.Count == 4)
        {
            bounds = new BoundingBox(
                new GeoLocation(path.Bbox[1], path.Bbox[0]),
                new GeoLocation(path.Bbox[3], path.Bbox[2]));
        }

        return new RouteResult
        {
            Points = points,
            DistanceMeters = path.Distance,
            Duration = TimeSpan.FromMilliseconds(path.Time),
            Bounds = bounds
        };
    }

    /// <summary>
    /// Calculates a route with full instructions including elevation.
    /// </summary>
    public async Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        LicenseGate.EnsurePro("GraphHopper");

        // A route needs at least a start and an end.
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");

        var ci = CultureInfo.InvariantCulture;
        // Any unmapped travel mode falls back to car.
        var vehicle = options.TravelMode switch
        {
            TravelMode.Bicycle => "bike",
            TravelMode.Walking => "foot",
            TravelMode.Car => "car",
            TravelMode.Truck => "truck",
            _ => "car"
        };

        var urlBuilder = new StringBuilder($"{BaseUrl}?key={_apiKey}&vehicle={vehicle}&points_encoded=false&instructions=true&elevation=true");
        // Waypoints go out as repeated point parameters in list order, which fixes the order in
        // which they are visited.
        foreach (var wp in waypoints)
            urlBuilder.Append($"&point={wp.Latitude.ToString(ci)},{wp.Longitude.ToString(ci)}");

        // Avoid tolls
        if (options.AvoidTolls)
        {
            // The custom model multiplies the priority of toll roads by zero and is sent together
            // with ch.disable=true.
            urlBuilder.Append("&ch.disable=true&custom_model={\"priority\":[{\"if\":\"toll\",\"multiply_by\":0}]}");
        }

        var url = urlBuilder.ToString();
        var response = await Http.GetAsync(url, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);

        // Unlike the round trip, the body is not parsed on failure, so the error text carries the
        // raw JSON.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"GraphHopper API error: {response.StatusCode} - {json}");
        var gh = JsonSerializer.Deserialize<GhResponse>(json);
        var path = gh?.Paths?.FirstOrDefault();
        if (path == null) throw new InvalidOperationException("No route found");

        // Points are GeoJSON with [lon, lat, elevation] - elevation is optional
        var points = path.Points?.Coordinates?.Select(c => new GeoLocation(
            c[1], c[0], c.Count > 2 ? c[2] : (double?)null)).ToList() ?? new();

        var maneuvers = path.Instructions?.Select(i =>
        {
            var m = new RouteManeuver();
            // Interval[0] indexes the instruction's first point, e.g. interval [5, 12] places it
            // at points[5]; a missing, empty or out-of-range interval gives (0, 0).
            m.Location = points.Count > 0 && (i.Interval?.Count ?? 0) > 0 && i.Interval[0] < points.Count
                ? points[i.Interval[0]] : new GeoLocation(0, 0);
            m.Instruction = i.Text ?? "";
            m.DistanceMeters = i.Distance;
            // Time arrives in milliseconds, so 90000 becomes 1.5 minutes.
            m.Duration = TimeSpan.FromMilliseconds(i.Time);
            return m;
        }).ToList() ?? new();

        BoundingBox? bounds = null;
        if (path.Bbox != null && path.Bbox.Count == 4)
            bounds = new BoundingBox(
                new GeoLocation(path.Bbox[1], path.Bbox[0]),
                new GeoLocation(path.Bbox[3], path.Bbox[2]));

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

/// <summary>
/// Top-level reply: the candidate paths, plus the message read when a request fails.
/// </summary>
internal record GhResponse
{
    [JsonPropertyName("paths")]
    public List<GhPath>? Paths { get; init; }
    [JsonPropertyName("message")]
    public string? Message { get; init; }
}

/// <summary>
/// One route alternative; the provider treats Distance as metres and Time as milliseconds.
/// </summary>
internal record GhPath
{
    [JsonPropertyName("distance")]
    public double Distance { get; init; }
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
