/*
 * Calculates routes by calling the Azure Maps route directions REST endpoint with plain GET
 * requests. CalculateRouteAsync checks the waypoint count and hands the list, a chunk size of 150
 * and a delegate to RequestChunkAsync to ChunkedRouteRequest. RequestChunkAsync builds the query
 * URL from the routing options, sends it and deserializes the reply into the Azure records.
 * BuildRouteResult then flattens each route's legs into one point list, summed distance and time,
 * maneuvers and bounds. Instances created without a message handler share one static HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.Api.AzureMaps;

/// <summary>
/// Azure Maps Routing API.
/// API key per consumer via constructor. GET, no SDK dependency.
/// </summary>
public class AzureMapsRoutingProvider : IRoutingProvider
{
    /// <summary>
    /// Shared client instance for connection pooling.
    /// </summary>
    private static readonly HttpClient SharedHttp = new();

    /// <summary>
    /// Empty when no key is given, which makes IsAvailable report false; the key goes into the
    /// query string as is.
    /// </summary>
    private readonly string _apiKey;
    private readonly HttpClient _http;

    public string Name => "AzureMaps";
    public string DisplayName => "Azure Maps";
    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey);

    /// <param name="apiKey">Azure Maps subscription key.</param>
    /// <param name="messageHandler">Optional handler (e.g. log all outgoing requests). When set, a new HttpClient is used with it.</param>
    public AzureMapsRoutingProvider(string? apiKey = null, HttpMessageHandler? messageHandler = null)
    {
        _apiKey = apiKey ?? "";
        // A handler gets its own HttpClient per instance, while every instance without one reuses
        // the static client.
        _http = messageHandler != null ? new HttpClient(messageHandler) : SharedHttp;
    }

    public Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // A start and an end are required, so fewer than two waypoints fail before any request is
        // sent.
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");

        // Requests are split into chunks of at most 150 waypoints via the shared helper.
        return ChunkedRouteRequest.ExecuteAsync(DisplayName, waypoints, 150,
            (chunk, token) => RequestChunkAsync(chunk, options, token),
            cancellationToken);
    }

    private async Task<IReadOnlyList<RouteResult>> RequestChunkAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken)
    {
        var ci = CultureInfo.InvariantCulture;
        // Any travel mode not listed here falls back to car.
        var travelMode = options.TravelMode switch
        {
            TravelMode.Truck => "truck",
            TravelMode.Bicycle => "bicycle",
            TravelMode.Pedestrian => "pedestrian",
            _ => "car"
        };

        // Waypoints become lat,lon pairs joined by colons, e.g. (52.5, 13.4) and (48.1, 11.6) give
        // 52.5,13.4:48.1,11.6; the invariant culture keeps a dot as the decimal separator even
        // where the current culture uses a comma.
        var routeParts = string.Join(":", waypoints.Select(w =>
            $"{w.Latitude.ToString(ci)},{w.Longitude.ToString(ci)}"));

        var url = $"https://atlas.microsoft.com/route/directions/json?api-version=1.0" +
                  $"&subscription-key={_apiKey}" +
                  $"&query={routeParts}" +
                  $"&travelMode={travelMode}" +
                  $"&routeRepresentation=polyline" +
                  $"&instructionsType=text";

        // Each flag appends its own avoid parameter, so with both set the URL carries avoid twice.
        if (options.AvoidTolls) url += "&avoid=tollRoads";
        if (options.AvoidHighways) url += "&avoid=motorways";

        // Optimization mapping to the Azure routeType. The windingness parameter
        // applies only to thrilling routes (format per API: windingness=low|normal|high).
        string? routeType = options.RawOptimization switch
        {
            RoutingOptimizationEnum.Eco or RoutingOptimizationEnum.EcoIgnoreTraffic
                or RoutingOptimizationEnum.Alternatives or RoutingOptimizationEnum.AlternativesIgnoreTraffic => "eco",
            RoutingOptimizationEnum.Fastest or RoutingOptimizationEnum.FastestIgnoreTraffic => "fastest",
            RoutingOptimizationEnum.Shortest or RoutingOptimizationEnum.ShortestIgnoreTraffic => "shortest",
            RoutingOptimizationEnum.Thrilling or RoutingOptimizationEnum.ThrillingIgnoreTraffic => "thrilling",
            _ => null
        };
        // Alternatives variants are sent as eco, and each IgnoreTraffic variant maps to the same
        // routeType as its plain counterpart; unmapped values leave routeType out of the URL.
        if (routeType != null) url += $"&routeType={routeType}";

        if (options.RawOptimization is RoutingOptimizationEnum.Thrilling or RoutingOptimizationEnum.ThrillingIgnoreTraffic)
        {
            // Low maps to low, Curvy to normal and VeryCurvy to high; any other value adds no
            // windingness parameter.
            string? windingness = options.Windingness switch
            {
                RouteWindingness.Low => "low",
                RouteWindingness.VeryCurvy => "high",
                RouteWindingness.Curvy => "normal",
                _ => null
            };
            if (windingness != null) url += $"&windingness={windingness}";
        }

        // The body is read before the status check so that an error reply's text can be included
        // in the exception message.
        var response = await _http.GetAsync(url, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Azure Maps error: {response.StatusCode} - {json}");

        // A body that deserializes to null or lists no routes counts as no route found; malformed
        // JSON throws from the deserializer instead.
        var maps = System.Text.Json.JsonSerializer.Deserialize<AzureResponse>(json);
        if (maps?.Routes == null || maps.Routes.Count == 0)
            throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRoute", "No route found"));

            // Routes that yield no points are dropped, and the chunk fails only when every route
            // was dropped.
            var results = new List<RouteResult>(maps.Routes.Count);
            foreach (var route in maps.Routes)
            {
                var r = BuildRouteResult(route);
                if (r != null) results.Add(r);
            }
            if (results.Count == 0)
                throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRouteNoPoints", "No route found: response without route points"));
            return results;
    }

    /// <summary>
    /// Returns null when no leg contributed a point, even if leg summaries or instructions were
    /// present; RequestChunkAsync skips such routes.
    /// </summary>
    internal static RouteResult? BuildRouteResult(AzureRoute route)
    {
        var points = new List<GeoLocation>();
        var maneuvers = new List<RouteManeuver>();
        double totalDistance = 0;
        int totalTime = 0;

        // A null Legs or Points list is treated as empty.
        foreach (var leg in route.Legs ?? new List<AzureLeg>())
        {
            var legPoints = leg.Points ?? new List<GeoPoint>();
            // Consecutive legs are appended; a boundary point identical to the
            // previous leg's last point (within 1 m) is skipped.
            if (points.Count > 0 && legPoints.Count > 0 &&
                points[^1].DistanceTo(new GeoLocation(
                    legPoints[0].Latitude, legPoints[0].Longitude)) <= 1.0)
            {
                // Leg starts where the previous one ended — skip the duplicate boundary point
                for (int j = 1; j < legPoints.Count; j++)
                    points.Add(new GeoLocation(legPoints[j].Latitude, legPoints[j].Longitude));
            }
            else
            {
                // The first leg, or a leg starting more than 1 m from the previous end, keeps all
                // its points; e.g. legs of 10 and 8 points sharing a boundary point give 17 points
                // in total.
                foreach (var p in legPoints)
                    points.Add(new GeoLocation(p.Latitude, p.Longitude));
            }

            // Distance and time come from the leg summaries, not from the geometry, and a leg
            // without a summary adds 0.
            totalDistance += leg.Summary?.LengthInMeters ?? 0;
            totalTime += leg.Summary?.TravelTimeInSeconds ?? 0;

            // An instruction without a point is placed at (0, 0), and a missing distance or travel
            // time becomes 0.
            foreach (var inst in leg.Guidance?.Instructions ?? new List<RouteInstruction>())
            {
                maneuvers.Add(new RouteManeuver
                {
                    Location = new GeoLocation(inst.Point?.Latitude ?? 0, inst.Point?.Longitude ?? 0),
                    Instruction = inst.Message ?? "",
                    DistanceMeters = inst.RouteLegDistance ?? 0,
                    Duration = TimeSpan.FromSeconds(inst.TravelTimeInSeconds ?? 0)
                });
            }
        }

        // Bounds stay null unless both corners are present; BoundingBox takes the south-west
        // corner first.
        BoundingBox? bounds = null;
        if (route.Summary != null)
        {
            var ne = route.Summary.NorthEast;
            var sw = route.Summary.SouthWest;
            if (ne != null && sw != null)
            {
                bounds = new BoundingBox(
                    new GeoLocation(sw.Latitude, sw.Longitude),
                    new GeoLocation(ne.Latitude, ne.Longitude));
            }
        }

        if (points.Count == 0)
            return null;

        // Duration comes from the summed leg seconds, e.g. legs of 600 s and 900 s give 25
        // minutes.
        return new RouteResult
        {
            Points = points,
            DistanceMeters = totalDistance,
            Duration = TimeSpan.FromSeconds(totalTime),
            Bounds = bounds,
            Maneuvers = maneuvers
        };
    }
}
