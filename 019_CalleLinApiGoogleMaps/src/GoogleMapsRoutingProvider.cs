/*
 * Calculates a route through the Google Directions web service and turns its JSON answer into the
 * program's own route model. CalculateRouteAsync builds the request URL from the waypoints and
 * options, sends it through one HttpClient that all instances share, and deserializes the body
 * into the small records at the end of the file. It then walks the legs and steps of the first
 * route. The encoded polyline of each step is decoded into points, and each step also becomes a
 * maneuver. The totals for distance and duration are summed per leg.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using CalleLin.Core.Models;
using CalleLin.Core.Routing;
using CalleLin.Core.Licensing;

namespace CalleLin.Api.GoogleMaps;

public class GoogleMapsRoutingProvider : IRoutingProvider
{
    private readonly string _apiKey;
    private static readonly HttpClient Http = new();

    public string Name => "GoogleMaps";
    public string DisplayName => "Google Maps";
    /// <summary>
    /// Both a non-empty key and the Pro edition are needed; a provider built without a key always
    /// reports itself unavailable.
    /// </summary>
    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey) && LicenseGate.IsProEdition;

    /// <summary>
    /// A null key is stored as an empty string, so IsAvailable can test it without a null check.
    /// </summary>
    public GoogleMapsRoutingProvider(string apiKey = null) => _apiKey = apiKey ?? "";

    public async Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        LicenseGate.EnsurePro("Google Maps");
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");

        // The invariant culture keeps the decimal point a dot, so 52.5 never becomes "52,5" and
        // clashes with the comma between latitude and longitude.
        var ci = CultureInfo.InvariantCulture;
        // Any travel mode other than Cycling or Walking falls back to driving.
        var mode = options.TravelMode switch
        {
            TravelMode.Cycling => "bicycling",
            TravelMode.Walking => "walking",
            _ => "driving"
        };

        var origin = $"{waypoints[0].Latitude.ToString(ci)},{waypoints[0].Longitude.ToString(ci)}";
        var dest = $"{waypoints[^1].Latitude.ToString(ci)},{waypoints[^1].Longitude.ToString(ci)}";

        var url = $"https://maps.googleapis.com/maps/api/directions/json?origin={origin}&destination={dest}&mode={mode}&key={_apiKey}";

        if (waypoints.Count > 2)
        {
            // Only the inner points go here: with four waypoints, Skip(1).Take(2) picks indices 1
            // and 2 and joins them with a pipe.
            var wps = string.Join("|",
                waypoints.Skip(1).Take(waypoints.Count - 2)
                    .Select(w => $"{w.Latitude.ToString(ci)},{w.Longitude.ToString(ci)}"));
            url += $"&waypoints={wps}";
        }

        var avoid = new List<string>();
        if (options.AvoidTolls) avoid.Add("tolls");
        if (options.AvoidHighways) avoid.Add("highways");
        if (avoid.Count > 0) url += "&avoid=" + string.Join("|", avoid);

        var response = await Http.GetAsync(url, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);

        // The body is read before the status check, but on failure only the status code goes into
        // the exception.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Google Maps error: {response.StatusCode}");

        var data = JsonSerializer.Deserialize<GoogleDirectionsResponse>(json);
        // A null result, any status other than "OK", or an empty route list all end here; with a
        // null result the message shows an empty status.
        if (data?.Status != "OK" || data.Routes == null || data.Routes.Count == 0)
            throw new InvalidOperationException("No route found: " + data?.Status);

        // Only the first route is used, even if the service offers alternatives.
        var route = data.Routes[0];
        var points = new List<GeoLocation>();
        var maneuvers = new List<RouteManeuver>();
        double totalDistance = 0;
        int totalDuration = 0;

        // Leg values are taken as metres and seconds, and a missing distance or duration counts as
        // zero.
        foreach (var leg in route.Legs ?? [])
        {
            totalDistance += leg.Distance?.Value ?? 0;
            totalDuration += leg.Duration?.Value ?? 0;

            foreach (var step in leg.Steps ?? [])
            {
                // Step points are appended in order, so Points runs from start to end across every
                // leg.
                var stepPoints = DecodePolyline(step.Polyline?.Points ?? "");
                points.AddRange(stepPoints);

                maneuvers.Add(new RouteManeuver
                {
                    Location = new GeoLocation(step.StartLocation?.Lat ?? 0, step.StartLocation?.Lng ?? 0),
                    Instruction = StripHtml(step.HtmlInstructions ?? ""),
                    DistanceMeters = step.Distance?.Value ?? 0,
                    Duration = TimeSpan.FromSeconds(step.Duration?.Value ?? 0)
                });
            }
        }

        return new RouteResult
        {
            Points = points,
            DistanceMeters = totalDistance,
            Duration = TimeSpan.FromSeconds(totalDuration),
            Maneuvers = maneuvers
        };
    }

    /// <summary>
    /// Each decoded value is a difference from the previous point, added to running integer totals
    /// and scaled by 1e5: deltas of 1 and -2 give 0.00001, -0.00002.
    /// </summary>
    private static List<GeoLocation> DecodePolyline(string encoded)
    {
        var points = new List<GeoLocation>();
        int index = 0, lat = 0, lng = 0;

        while (index < encoded.Length)
        {
            lat += DecodeNext(encoded, ref index);
            lng += DecodeNext(encoded, ref index);
            points.Add(new GeoLocation(lat / 1e5, lng / 1e5));
        }
        return points;
    }

    private static int DecodeNext(string encoded, ref int index)
    {
        int result = 0, shift = 0, b;
        do
        {
            // Subtracting 63 yields a chunk whose low five bits are data and whose 0x20 bit means
            // another chunk follows; 'A' gives 2, which is data 2 and ends the value.
            b = encoded[index++] - 63;
            result |= (b & 0x1f) << shift;
            shift += 5;
        } while (b >= 0x20);
        // The lowest bit holds the sign: 2 becomes 1, while 3 (from 'B') becomes ~1, which is -2.
        return (result & 1) != 0 ? ~(result >> 1) : result >> 1;
    }

    /// <summary>
    /// The lazy pattern removes each tag on its own, so "&lt;b&gt;Left&lt;/b&gt;" becomes "Left";
    /// HTML entities stay as they are.
    /// </summary>
    private static string StripHtml(string html) =>
        System.Text.RegularExpressions.Regex.Replace(html, "<.*?>", "");
}

// Google Maps response models
internal record GoogleDirectionsResponse
{
    [JsonPropertyName("status")] public string Status { get; init; }
    [JsonPropertyName("routes")] public List<GoogleDirectionsRoute> Routes { get; init; }
}
internal record GoogleDirectionsRoute
{
    [JsonPropertyName("legs")] public List<GoogleRouteLeg> Legs { get; init; }
}
internal record GoogleRouteLeg
{
    [JsonPropertyName("distance")] public GoogleNumericValue Distance { get; init; }
    [JsonPropertyName("duration")] public GoogleNumericValue Duration { get; init; }
    [JsonPropertyName("steps")] public List<GoogleRouteStep> Steps { get; init; }
}
internal record GoogleRouteStep
{
    [JsonPropertyName("html_instructions")] public string HtmlInstructions { get; init; }
    [JsonPropertyName("distance")] public GoogleNumericValue Distance { get; init; }
    [JsonPropertyName("duration")] public GoogleNumericValue Duration { get; init; }
    [JsonPropertyName("start_location")] public GoogleLatLng StartLocation { get; init; }
    [JsonPropertyName("polyline")] public GooglePolyline Polyline { get; init; }
}
/// <summary>
/// A missing "value" leaves the default of zero.
/// </summary>
internal record GoogleNumericValue { [JsonPropertyName("value")] public int Value { get; init; } }
internal record GoogleLatLng
{
    [JsonPropertyName("lat")] public double Lat { get; init; }
    [JsonPropertyName("lng")] public double Lng { get; init; }
}
internal record GooglePolyline { [JsonPropertyName("points")] public string Points { get; init; } }
