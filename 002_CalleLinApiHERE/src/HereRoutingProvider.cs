/*
 * Computes a route through the HERE routing service and turns the JSON reply into the app's
 * RouteResult. CalculateRouteAsync builds a query URL from the waypoints and options, sends it on
 * one static HttpClient shared by every instance, and deserializes the body into the internal
 * Here* records. Each route section's encoded polyline is decoded by FlexiblePolylineDecode, which
 * relies on DecodeSigned, DecodeUnsigned and DecodeChar, and the section's points are appended to
 * a single list. Sections also add to the distance and duration totals, turn their notices into
 * warnings via MapNoticeCode, and turn their actions into maneuvers.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using CalleLin.Core.Gpx;
using CalleLin.Core.Licensing;
using CalleLin.Core.Models;
using CalleLin.Core.Routing;

namespace CalleLin.Api.HERE;

/// <summary>
/// HERE Maps routing provider.
/// </summary>
public class HereRoutingProvider : IRoutingProvider
{
    private readonly string _apiKey;

    private static readonly HttpClient Http = new();

    public string Name => "HERE";
    public string DisplayName => "HERE Maps";
    /// <summary>
    /// Both a non-empty key and the Pro edition are required; a null key passed to the constructor
    /// is stored as an empty string, so it reports unavailable.
    /// </summary>
    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey) && LicenseGate.IsProEdition;

    public HereRoutingProvider(string? apiKey = null)
    {
        _apiKey = apiKey ?? "";
    }

    /// <summary>Map HERE notice codes to GpxWarningType.</summary>
    public static GpxWarningType MapNoticeCode(string? code)
    {
        if (string.IsNullOrEmpty(code))
            return GpxWarningType.Generic;
        // Checks run in order and the first match wins, so a code containing both "restrict" and
        // "violated" maps to Restriction, not RestrictionViolated. Null, empty or unmatched codes
        // fall back to Generic.
        var c = code.ToLowerInvariant();
        if (c.Contains("toll"))
            return GpxWarningType.Toll;
        if (c.Contains("seasonal"))
            return GpxWarningType.Seasonal;
        if (c.Contains("blocked") || c.Contains("closure") || c.Contains("closed"))
            return GpxWarningType.RoadBlock;
        if (c.Contains("construction"))
            return GpxWarningType.Construction;
        if (c.Contains("weather"))
            return GpxWarningType.Weather;
        if (c.Contains("unpaved") || c.Contains("dirtroad"))
            return GpxWarningType.DirtRoad;
        if (c.Contains("restrict"))
            return GpxWarningType.Restriction;
        if (c.Contains("violated"))
            return GpxWarningType.RestrictionViolated;
        return GpxWarningType.Generic;
    }

    public async Task<RouteResult> CalculateRouteAsync(IReadOnlyList<GeoLocation> waypoints, RoutingOptions options, CancellationToken cancellationToken = default)
    {
        LicenseGate.EnsurePro("HERE");
        if (waypoints.Count < 2)
        {
            throw new ArgumentException("Need at least 2 waypoints");
        }

        // Invariant formatting keeps "." as the decimal separator in coordinates whatever the
        // machine's locale, so 48.5 is never sent as "48,5".
        var inv = CultureInfo.InvariantCulture;
        var mode = options.TravelMode switch
        {
            TravelMode.Bicycle => "bicycle",
            TravelMode.Pedestrian => "pedestrian",
            TravelMode.Truck => "truck",
            _ => "car"
        };

        var origin = waypoints[0].Latitude.ToString(inv) + "," + waypoints[0].Longitude.ToString(inv);
        var destination = waypoints[^1].Latitude.ToString(inv) + "," + waypoints[^1].Longitude.ToString(inv);

        // The first and last waypoints become origin and destination; everything between is
        // appended below as via points in list order.
        var url = $"https://router.hereapi.com/v8/routes?apiKey={_apiKey}&transportMode={mode}&origin={origin}&destination={destination}" + "&return=polyline,summary,actions,instructions&spans=names";

        for (var i = 1; i < waypoints.Count - 1; i++)
        {
            var via = waypoints[i].Latitude.ToString(inv) + "," + waypoints[i].Longitude.ToString(inv);
            url += "&via=" + via;
        }

        if (options.AvoidTolls)
            url += "&avoid[features]=tollRoad";
        if (options.AvoidHighways)
            url += "&avoid[features]=controlledAccessHighway";

        if (options.TravelMode is TravelMode.Car or TravelMode.Truck)
        {
            // The routing mode is only added for car and truck; for other travel modes, or
            // optimizations not listed here, no routingMode parameter is sent.
            var hereMode = options.RawOptimization switch
            {
                RoutingOptimizationEnum.Shortest or RoutingOptimizationEnum.EfficientScoot or RoutingOptimizationEnum.EfficientEBike => "short",
                RoutingOptimizationEnum.Fastest or RoutingOptimizationEnum.FastestScoot or RoutingOptimizationEnum.FastestTruck or RoutingOptimizationEnum.FastestEBike => "fast",
                _ => null
            };
            if (hereMode != null)
                url += "&routingMode=" + hereMode;
        }

        var response = await Http.GetAsync(url, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            // The response body is included in the message so the service's error text reaches the
            // caller.
            throw new HttpRequestException($"HERE API error: {response.StatusCode} - {json}");
        }

        var result = System.Text.Json.JsonSerializer.Deserialize<HereResponse>(json);
        // Only the first route in the reply is used; a body that deserializes to null or holds no
        // routes ends in the same "No route found" error.
        var route = result?.Routes?.FirstOrDefault();
        if (route == null)
        {
            throw new InvalidOperationException("No route found");
        }

        var allPoints = new List<GeoLocation>();
        var allManeuvers = new List<RouteManeuver>();
        var warnings = new List<GpxWarning>();
        double totalDistance = 0;
        long totalDuration = 0;

        foreach (var section in route.Sections ?? [])
        {
            GeoLocation? sectionOrigin = null;
            // Index in allPoints where this section's points begin; action offsets are relative to
            // the section, so this turns them into positions in the combined list.
            var sectionStart = allPoints.Count;

            if (section.Polyline != null)
            {
                var points = FlexiblePolylineDecode(section.Polyline);
                // Notices in this section are pinned to its first decoded point; without a
                // polyline they get no coordinate.
                if (points.Count > 0)
                    sectionOrigin = points[0];
                allPoints.AddRange(points);
            }

            // A missing summary adds zero to the totals.
            totalDistance += section.Summary?.Length ?? 0;
            totalDuration += section.Summary?.Duration ?? 0;

            foreach (var notice in section.Notices ?? [])
            {
                var gpxWarning = new GpxWarning
                {
                    Text = notice.Title ?? notice.Code ?? "",
                    Severity = notice.Severity ?? "",
                    WarningType = MapNoticeCode(notice.Code)
                };
                if (sectionOrigin != null)
                {
                    gpxWarning.OriginCoordinate = new GpxPoint
                    {
                        Latitude = sectionOrigin.Latitude,
                        Longitude = sectionOrigin.Longitude
                    };
                }
                warnings.Add(gpxWarning);
            }

            // Parse actions (maneuvers) with routing points
            foreach (var action in section.Actions ?? [])
            {
                if (allPoints.Count > 0)
                {
                    allManeuvers.Add(new RouteManeuver
                    {
                        Location = allPoints[System.Math.Min(sectionStart + action.Offset, allPoints.Count - 1)],
                        Instruction = action.Instruction ?? "",
                        DistanceMeters = action.Length,
                        Duration = System.TimeSpan.FromSeconds(action.Duration)
                    });
                }
            }
        }

        return new RouteResult
        {
            Points = allPoints,
            DistanceMeters = totalDistance,
            Duration = TimeSpan.FromSeconds(totalDuration),
            Maneuvers = allManeuvers,
            Warnings = warnings
        };
    }

    /// <summary>HERE Flexible Polyline decoding.</summary>
    private static List<GeoLocation> FlexiblePolylineDecode(string encoded)
    {
        var points = new List<GeoLocation>();
        var index = 0;

        var header = DecodeUnsigned(encoded, ref index);
        // The header packs three fields: bits 0–3 are the decimal precision, bits 4–6 say whether
        // a third dimension exists, bits 7–10 its precision.
        var precision = header & 0xF;
        var thirdDim = (header >> 4) & 0x7;
        var thirdPrecision = (header >> 7) & 0xF;

        // Example: precision 5 gives a factor of 0.00001, so an accumulated value of 5012345
        // becomes 50.12345 degrees.
        var factorDegree = System.Math.Pow(10, -precision);
        var thirdFactor = thirdDim > 0 ? System.Math.Pow(10, -thirdPrecision) : 0d;

        long lastLat = 0, lastLon = 0, lastThird = 0;

        // Each point is stored as deltas from the previous one, so the running totals are summed
        // before scaling.
        while (index < encoded.Length)
        {
            lastLat += DecodeSigned(encoded, ref index);
            lastLon += DecodeSigned(encoded, ref index);
            // The third value is only read when the header declares one and characters remain;
            // otherwise the point's third coordinate is null.
            if (thirdDim > 0 && index < encoded.Length)
                lastThird += DecodeSigned(encoded, ref index);

            points.Add(new GeoLocation(
                lastLat * factorDegree,
                lastLon * factorDegree,
                thirdDim > 0 ? lastThird * thirdFactor : (double?)null));
        }

        return points;
    }

    private static long DecodeSigned(string encoded, ref int index)
    {
        var result = DecodeUnsigned(encoded, ref index);
        // Undoes the sign folding: an even value v gives v/2, an odd value gives the bitwise
        // complement of v>>1. Example: 4 gives 2, 3 gives -2.
        return (result & 1) == 0 ? (long)(result >> 1) : ~(long)(result >> 1);
    }

    private static int DecodeUnsigned(string encoded, ref int index)
    {
        var result = 0;
        var shift = 0;
        // Each character carries five data bits, least significant group first; a chunk of 0x20 or
        // more means another chunk follows. Example: chunks 0x21 then 0x01 give 1 | (1 << 5) = 33.
        while (index < encoded.Length)
        {
            var b = DecodeChar(encoded[index++]);
            result |= (b & 0x1F) << shift;
            if (b < 0x20)
                break;
            shift += 5;
        }
        return result;
    }

    private static int DecodeChar(char c)
    {
        // Characters are offset by 63, mapping the encoding alphabet onto 6-bit chunk values.
        return c - 63;
    }
}

// HERE JSON models
internal record HereResponse
{
    /// <summary>
    /// These records mirror only the JSON fields read above; anything else in the reply is ignored,
    /// and absent objects or lists deserialize as null.
    /// </summary>
    [JsonPropertyName("routes")]
    public List<HereRoute>? Routes { get; init; }
}

internal record HereRoute
{
    [JsonPropertyName("sections")]
    public List<HereSection>? Sections { get; init; }
}

internal record HereSection
{
    [JsonPropertyName("polyline")]
    public string? Polyline { get; init; }

    [JsonPropertyName("summary")]
    public HereSummary? Summary { get; init; }

    [JsonPropertyName("actions")]
    public List<HereAction>? Actions { get; init; }

    [JsonPropertyName("notices")]
    public List<HereNotice>? Notices { get; init; }
}

internal record HereNotice
{
    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("code")]
    public string? Code { get; init; }

    [JsonPropertyName("severity")]
    public string? Severity { get; init; }
}

internal record HereSummary
{
    /// <summary>
    /// Length and Duration are value types, so a summary missing either field yields zero;
    /// CalculateRouteAsync treats them as meters and seconds.
    /// </summary>
    [JsonPropertyName("length")]
    public double Length { get; init; }

    [JsonPropertyName("duration")]
    public long Duration { get; init; }
}
