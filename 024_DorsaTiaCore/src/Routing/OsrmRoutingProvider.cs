/*
 * Turns a list of waypoints into route results from an OSRM server's route service.
 * CalculateRouteAsync checks the waypoint count and hands the list to ChunkedRouteRequest with a
 * chunk size of 25; each chunk goes through RequestChunkAsync, which builds the request URL, sends
 * one GET, checks the status and response code, and maps every returned route through BuildRoute.
 * The internal records at the end mirror the JSON fields that BuildRoute reads.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// OSRM routing provider: HTTP client of an OSRM server (route service, /route/v1/{profile}/{coordinates}).
/// The base address comes from the caller, so it can point at any OSRM server, also one on this machine.
/// </summary>
public class OsrmRoutingProvider : IRoutingProvider
{
    /// <summary>
    /// Used by every instance created without a handler; an instance given a handler gets its own
    /// client around that handler.
    /// </summary>
    private static readonly HttpClient SharedHttp = new();
    private readonly HttpClient _http;
    private readonly string _baseUrl;

    public string Name => "OSRM";
    public string DisplayName => "OSRM";
    /// <summary>
    /// Only checks for a non-blank base address; no request is made.
    /// </summary>
    public bool IsAvailable => !string.IsNullOrWhiteSpace(_baseUrl);

    public OsrmRoutingProvider(string baseUrl, HttpMessageHandler? messageHandler = null)
    {
        _baseUrl = (baseUrl ?? "").TrimEnd('/');
        _http = messageHandler is null ? SharedHttp : new HttpClient(messageHandler);
    }

    public Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // Fewer than two points throw before any request is sent.
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");

        // OSRM servers limit the coordinates per request — we chunk in batches of 25 points
        return ChunkedRouteRequest.ExecuteAsync(
            DisplayName,
            waypoints,
            25,
            (chunk, token) => RequestChunkAsync(chunk, options, token),
            cancellationToken);
    }

    private async Task<IReadOnlyList<RouteResult>> RequestChunkAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken)
    {
        // Invariant formatting writes a dot as the decimal separator; a culture with a decimal
        // comma would write "8,5", which clashes with the comma between lon and lat.
        var inv = CultureInfo.InvariantCulture;

        // Unlisted travel modes fall back to the driving profile.
        var profile = options.TravelMode switch
        {
            TravelMode.Bicycle => "cycling",
            TravelMode.Pedestrian or TravelMode.Hiking => "foot",
            _ => "driving"
        };

        // OSRM takes the coordinates as lon,lat pairs separated by semicolons, in route order.
        var coordinates = string.Join(";", waypoints.Select(p =>
            $"{p.Longitude.ToString(inv)},{p.Latitude.ToString(inv)}"));
        // overview=full asks for the complete geometry, geometries=geojson for the coordinate
        // arrays OsrmGeometry reads, and steps=true for the leg steps that become maneuvers.
        var url = $"{_baseUrl}/route/v1/{profile}/{coordinates}?overview=full&geometries=geojson&steps=true";

        var exclude = new List<string>();
        if (options.AvoidTolls) exclude.Add("toll");
        if (options.AvoidHighways) exclude.Add("motorway");
        if (options.AvoidFerries) exclude.Add("ferry");
        // Exclusions are sent only for the driving profile, so cycling and foot requests ignore
        // the avoid options; with tolls and ferries avoided the suffix is "&exclude=toll,ferry".
        if (exclude.Count > 0 && profile == "driving")
            url += "&exclude=" + string.Join(",", exclude);

        // The body is read whatever the status, so an error response can still be parsed and
        // reported.
        var response = await _http.GetAsync(url, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);

        OsrmResponse? result = null;
        try
        {
            result = JsonSerializer.Deserialize<OsrmResponse>(body);
        }
        catch (JsonException)
        {
            // A body that is no JSON is reported with the status below.
        }

        // An HTTP error or any code other than "Ok" fails: "NoRoute" becomes an
        // InvalidOperationException with localized text, anything else an HttpRequestException
        // with the status and the server message or, failing that, the raw body.
        if (!response.IsSuccessStatusCode || result?.Code != "Ok")
        {
            if (result?.Code == "NoRoute")
                throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRoute", "No route found"));
            throw new HttpRequestException($"OSRM API error: {response.StatusCode} - {result?.Message ?? body}");
        }

        // Getting past the check above means result is non-null, because its Code equals "Ok".
        if (result.Routes == null || result.Routes.Count == 0)
            throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRoute", "No route found"));

        var routes = new List<RouteResult>(result.Routes.Count);
        foreach (var route in result.Routes)
        {
            var r = BuildRoute(route);
            if (r != null)
                routes.Add(r);
        }

        // Routes without usable coordinates are dropped by BuildRoute; if none is left, the chunk
        // fails.
        if (routes.Count == 0)
            throw new InvalidOperationException(
                CoreLocalization.TrOr("Suite_NoRouteNoPoints", "No route found: response without route points"));

        return routes;
    }

    private static RouteResult? BuildRoute(OsrmRoute route)
    {
        // GeoJSON coordinates are [lon, lat]; the swap gives (lat, lon).
        var points = route.Geometry?.Coordinates?
                         .Where(c => c.Count >= 2)
                         .Select(c => new GeoLocation(c[1], c[0]))
                         .ToList()
                     ?? new List<GeoLocation>();
        // A route with no coordinate pairs is dropped by the caller.
        if (points.Count == 0) return null;

        var maneuvers = new List<RouteManeuver>();
        foreach (var step in route.Legs?.SelectMany(l => l.Steps ?? new List<OsrmStep>()) ?? Enumerable.Empty<OsrmStep>())
        {
            // A step without a usable location is placed at the first route point.
            var location = step.Maneuver?.Location is { Count: >= 2 } loc
                ? new GeoLocation(loc[1], loc[0])
                : points[0];
            maneuvers.Add(new RouteManeuver
            {
                Location = location,
                Instruction = Instruction(step),
                DistanceMeters = step.Distance,
                Duration = TimeSpan.FromSeconds(step.Duration)
            });
        }

        // Bounds come from the extreme latitudes and longitudes, e.g. points (48.1, 11.5) and
        // (48.3, 11.2) give south-west (48.1, 11.2) and north-east (48.3, 11.5).
        var bounds = new BoundingBox(
            new GeoLocation(points.Min(p => p.Latitude), points.Min(p => p.Longitude)),
            new GeoLocation(points.Max(p => p.Latitude), points.Max(p => p.Longitude)));

        // OSRM reports distance in metres and duration in seconds; both are taken from the whole
        // route, not summed from steps.
        return new RouteResult
        {
            Points = points,
            DistanceMeters = route.Distance,
            Duration = TimeSpan.FromSeconds(route.Duration),
            Bounds = bounds,
            Maneuvers = maneuvers
        };
    }

    /// <summary>Maneuver type and modifier with the road name, e.g. "turn left Hauptstraße".</summary>
    private static string Instruction(OsrmStep step)
    {
        // Blank parts are left out, e.g. type "depart" with no modifier and an empty name gives
        // just "depart".
        var parts = new[] { step.Maneuver?.Type, step.Maneuver?.Modifier, step.Name }
            .Where(s => !string.IsNullOrWhiteSpace(s));
        return string.Join(" ", parts);
    }
}

// OSRM response models (routes[])
internal record OsrmResponse
{
    /// <summary>
    /// Compared with "Ok" and "NoRoute" in RequestChunkAsync; any other value counts as an error.
    /// </summary>
    [JsonPropertyName("code")]
    public string? Code { get; init; }

    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("routes")]
    public List<OsrmRoute>? Routes { get; init; }
}

internal record OsrmRoute
{
    [JsonPropertyName("distance")]
    public double Distance { get; init; }

    [JsonPropertyName("duration")]
    public double Duration { get; init; }

    [JsonPropertyName("geometry")]
    public OsrmGeometry? Geometry { get; init; }

    [JsonPropertyName("legs")]
    public List<OsrmLeg>? Legs { get; init; }
}

internal record OsrmGeometry
{
    [JsonPropertyName("coordinates")]
    public List<List<double>>? Coordinates { get; init; }
}

internal record OsrmLeg
{
    [JsonPropertyName("steps")]
    public List<OsrmStep>? Steps { get; init; }
}

internal record OsrmStep
{
    [JsonPropertyName("distance")]
    public double Distance { get; init; }

    [JsonPropertyName("duration")]
    public double Duration { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("maneuver")]
    public OsrmManeuver? Maneuver { get; init; }
}

internal record OsrmManeuver
{
    [JsonPropertyName("type")]
    public string? Type { get; init; }

    [JsonPropertyName("modifier")]
    public string? Modifier { get; init; }

    /// <summary>
    /// A [lon, lat] pair like the geometry coordinates, swapped to (lat, lon) in BuildRoute.
    /// </summary>
    [JsonPropertyName("location")]
    public List<double>? Location { get; init; }
}
