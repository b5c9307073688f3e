/*
 * Computes routes through the Google Directions web API. CalculateRouteAsync checks the waypoint
 * list, then passes it to ChunkedRouteRequest with a chunk size of 27 and a delegate that calls
 * RequestChunkAsync. RequestChunkAsync builds a GET query from the chunk's endpoints, its
 * intermediate points and the options, sends it, and deserializes the JSON into the internal
 * records declared at the end of the file. Each returned alternative becomes a RouteResult: its
 * step polylines are decoded and joined, and its leg distances and durations are summed. An HTTP
 * failure, a non-OK status, or a response with no decodable points raises an exception instead of
 * returning a route.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.Api.GoogleMaps;

public class GoogleMapsRoutingProvider : IRoutingProvider
{
    public string Name => "GoogleMaps";
    public string DisplayName => "Google Maps";
    /// <summary>
    /// Because the constructor turns a null key into an empty string, both a null and an empty key
    /// report the provider as unavailable.
    /// </summary>
    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey);

    private readonly string _apiKey;

    /// <summary>Connection-pooled HTTP client per process — avoids socket exhaustion under load.</summary>
    private static readonly HttpClient SharedHttp = new();
    private readonly HttpClient _http;

    public GoogleMapsRoutingProvider(string? apiKey = null, HttpMessageHandler? messageHandler = null)
    {
        _apiKey = apiKey ?? "";
        // Passing a handler gives this instance its own client around that handler; otherwise
        // every instance uses the single static client.
        _http = messageHandler == null ? SharedHttp : new HttpClient(messageHandler);
    }

    public Task<RouteResult> CalculateRouteAsync(IReadOnlyList<GeoLocation> waypoints, RoutingOptions options, CancellationToken cancellationToken = default)
    {
        // Fewer than two points throw before any request is made. The chunk size of 27 is the cap
        // of 25 intermediate points plus the origin and destination that each chunk carries.
        if (waypoints.Count < 2) throw new ArgumentException("Need at least 2 waypoints");

        // The Google Directions API caps intermediate waypoints at 25; split longer routes into chunks (one request each) and stitch them.
        return ChunkedRouteRequest.ExecuteAsync(DisplayName, waypoints, 27, (chunk, token) => RequestChunkAsync(chunk, options, token), cancellationToken);
    }

    private async Task<IReadOnlyList<RouteResult>> RequestChunkAsync(IReadOnlyList<GeoLocation> waypoints, RoutingOptions options, CancellationToken cancellationToken)
    {
        // Invariant culture keeps the decimal separator a dot whatever the machine's locale, so
        // 48.5 never becomes "48,5", which would break the comma-separated lat,lng pair.
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        // Every other travel mode falls back to driving.
        var mode = options.TravelMode switch
        {
            TravelMode.Bicycle => "bicycling",
            TravelMode.Pedestrian => "walking",
            _ => "driving"
        };

        var origin = $"{waypoints[0].Latitude.ToString(ci)},{waypoints[0].Longitude.ToString(ci)}";
        var destination = $"{waypoints[^1].Latitude.ToString(ci)},{waypoints[^1].Longitude.ToString(ci)}";

        var url = $"https://maps.googleapis.com/maps/api/directions/json?origin={origin}&destination={destination}&mode={mode}&key={_apiKey}";

        if (waypoints.Count > 2)
        {
            // Origin and destination are sent separately, so only the inner points go here: for
            // A,B,C,D, Skip(1).Take(2) yields "B|C".
            var viaPoints = string.Join("|", waypoints.Skip(1).Take(waypoints.Count - 2)
                .Select(w => $"{w.Latitude.ToString(ci)},{w.Longitude.ToString(ci)}"));
            url += $"&waypoints={viaPoints}";
        }

        if (options.AvoidTolls) url += "&avoid=tolls";
        if (options.AvoidHighways) url += "&avoid=highways";

        var response = await _http.GetAsync(url, cancellationToken);

        // Never treat an error response body as a route: a non-success status could otherwise parse into
        // a Status of "REQUEST_DENIED"/"OVER_QUERY_LIMIT" and silently render as an empty route.
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Google Maps error: {response.StatusCode}");

        var result = JsonSerializer.Deserialize<GoogleDirectionsResponse>(json);

        // This also catches a body that deserializes to null or has no status; the message then
        // ends with an empty status.
        if (result?.Status != "OK" || result.Routes == null || result.Routes.Count == 0)
            throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRoute", "No route found") + ": " + result?.Status);

        // Return every alternative Google Directions offers; each alternative's legs and steps are
        // concatenated into its own single route, dropping a duplicated junction point between steps.
        var routes = new List<RouteResult>(result.Routes.Count);
        foreach (var googleRoute in result.Routes)
        {
            var points = new List<GeoLocation>();
            var maneuvers = new List<RouteManeuver>();
            double totalDistance = 0;
            int totalSeconds = 0;

            foreach (var leg in googleRoute.Legs ?? new List<GoogleLeg>())
            {
                // A leg with no distance or duration adds 0, so the totals are sums over only the
                // values present.
                totalDistance += leg.Distance?.Value ?? 0;
                totalSeconds += leg.Duration?.Value ?? 0;

                foreach (var step in leg.Steps ?? new List<GoogleStep>())
                {
                    var decoded = DecodePolyline(step.Polyline?.Points ?? "");
                    // Only the first point of each step is tested, and only when both lists are
                    // non-empty. The list spans all legs, so a junction between legs is dropped
                    // too; for example, a step starting exactly where the previous one ended is
                    // added from index 1.
                    int start = points.Count > 0 && decoded.Count > 0 && points[^1].DistanceTo(decoded[0]) <= 1 ? 1 : 0;
                    for (int p = start; p < decoded.Count; p++) points.Add(decoded[p]);

                    maneuvers.Add(new RouteManeuver
                    {
                        Location = new GeoLocation(step.StartLocation?.Lat ?? 0, step.StartLocation?.Lng ?? 0),
                        Instruction = StripHtml(step.HtmlInstructions ?? ""),
                        DistanceMeters = step.Distance?.Value ?? 0,
                        Duration = TimeSpan.FromSeconds(step.Duration?.Value ?? 0),
                    });
                }
            }

            // An alternative whose steps decode to no points is dropped silently; the throw below
            // happens only when every alternative was dropped.
            if (points.Count == 0) continue;
            routes.Add(new RouteResult
            {
                Points = points,
                DistanceMeters = totalDistance,
                Duration = TimeSpan.FromSeconds(totalSeconds),
                Maneuvers = maneuvers,
            });
        }

        if (routes.Count == 0)
            throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRouteNoPoints", "No route found: response without route points"));
        return routes;
    }

    /// <summary>
    /// Each point is two delta-encoded integers added to running totals, then divided by 100000 to
    /// give degrees; a running latitude of 3850000 becomes 38.5. An empty string yields an empty
    /// list.
    /// </summary>
    private static List<GeoLocation> DecodePolyline(string encoded)
    {
        var points = new List<GeoLocation>();
        var index = 0;
        var lat = 0;
        var lng = 0;

        while (index < encoded.Length)
        {
            lat += DecodeNext(encoded, ref index);
            lng += DecodeNext(encoded, ref index);
            points.Add(new GeoLocation(lat / 100_000.0, lng / 100_000.0));
        }

        return points;
    }

    /// <summary>
    /// Each character minus 63 gives six bits: the low five are data placed at the current shift,
    /// and 0x20 means another chunk follows. A set low bit marks a negative value, so 4 decodes to
    /// 2 and 3 decodes to ~1, which is -2.
    /// </summary>
    private static int DecodeNext(string encoded, ref int index)
    {
        int result = 0, shift = 0, b;
        do
        {
            b = encoded[index++] - 63;
            result |= (b & 0x1f) << shift;
            shift += 5;
        } while (b >= 0x20);
        return (result & 1) == 0 ? (result >> 1) : ~(result >> 1);
    }

    /// <summary>
    /// The lazy match removes each tag separately, so "Turn &lt;b&gt;left&lt;/b&gt;" becomes "Turn
    /// left"; HTML entities are left unchanged.
    /// </summary>
    private static string StripHtml(string html) =>
        System.Text.RegularExpressions.Regex.Replace(html, "<.*?>", "");
}

/// <summary>
/// These records mirror the snake_case JSON through JsonPropertyName; fields missing from the
/// response stay null, or 0 for numbers.
/// </summary>
internal record GoogleDirectionsResponse
{
    [JsonPropertyName("status")]
    public string? Status { get; init; }
    [JsonPropertyName("routes")]
    public List<GoogleRoute>? Routes { get; init; }
}

internal record GoogleRoute
{
    [JsonPropertyName("legs")]
    public List<GoogleLeg>? Legs { get; init; }
}

internal record GoogleLeg
{
    [JsonPropertyName("distance")]
    public GoogleValue? Distance { get; init; }
    [JsonPropertyName("duration")]
    public GoogleValue? Duration { get; init; }
    [JsonPropertyName("steps")]
    public List<GoogleStep>? Steps { get; init; }
}

internal record GoogleStep
{
    [JsonPropertyName("html_instructions")]
    public string? HtmlInstructions { get; init; }
    [JsonPropertyName("distance")]
    public GoogleValue? Distance { get; init; }
    [JsonPropertyName("duration")]
    public GoogleValue? Duration { get; init; }
    [JsonPropertyName("start_location")]
    public GoogleLatLng? StartLocation { get; init; }
    [JsonPropertyName("polyline")]
    public GooglePolyline? Polyline { get; init; }
}

internal record GoogleValue
{
    [JsonPropertyName("value")]
    public int Value { get; init; }
}

internal record GoogleLatLng
{
    [JsonPropertyName("lat")]
    public double Lat { get; init; }
    [JsonPropertyName("lng")]
    public double Lng { get; init; }
}

internal record GooglePolyline
{
    [JsonPropertyName("points")]
    public string? Points { get; init; }
}
