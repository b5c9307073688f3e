/*
 * Computes routes through the HERE v8 routing REST service and turns its JSON reply into
 * RouteResult objects. CalculateRouteAsync passes the waypoints and RequestChunkAsync as a
 * callback to ChunkedRouteRequest.ExecuteAsync. RequestChunkAsync builds the query URL, sends one
 * GET request, deserializes the reply into the Here* records and hands each returned route to
 * BuildRoute. BuildRoute decodes each section's flexible-polyline string through
 * FlexiblePolylineDecode, DecodeSigned, DecodeUnsigned and DecodeChar, joins the sections and
 * attaches maneuvers and notice warnings. PruefeEndpunkte then checks every resulting route
 * against the requested start and destination before it is returned.
 */
using DorsaTia.Core;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.Api.HERE;

/// <summary>
/// Routing-Provider requesting HERE Maps (https://www.here.com/docs).
/// </summary>
public class HereRoutingProvider : IRoutingProvider
{
    private readonly string _apiKey;
    private readonly HttpClient _http;

    /// <summary>
    /// Used by every instance built without a message handler, so those instances share one client.
    /// </summary>
    private static readonly HttpClient SharedHttp = new();

    // 50 km Toleranz zwischen dem ersten/letzten Linienpunkt und dem eingegebenen
    // Start-/Zielpunkt. Ab dieser Abweichung scheitern, da der Track sonst
    // stillschweigend falsch waere.
    internal const double MaxEndpunktAbweichungMeter = 50_000;

    public HereRoutingProvider(string? apiKey = null, HttpMessageHandler? messageHandler = null)
    {
        // A null key becomes empty, which makes IsAvailable report false.
        _apiKey = apiKey ?? "";
        // Supplying a handler gives this instance its own client, so requests can be intercepted
        // without touching the shared one.
        _http = messageHandler is null ? SharedHttp : new HttpClient(messageHandler);
    }

    public string Name => "HERE";

    public string DisplayName => "HERE Maps";

    public bool IsAvailable => !string.IsNullOrEmpty(_apiKey);

    public Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // Fewer than two points give no origin and destination pair, so this fails before any
        // request is sent.
        if (waypoints.Count < 2) throw new ArgumentException("Need at least 2 waypoints");

        return ChunkedRouteRequest.ExecuteAsync(
            DisplayName,
            waypoints,
            41,
            (chunk, token) => RequestChunkAsync(chunk, options, token),
            cancellationToken);
    }

    private async Task<IReadOnlyList<RouteResult>> RequestChunkAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken)
    {
        // Invariant culture keeps the decimal point in coordinates; a German culture would write
        // 48.1 as "48,1" and break the comma-separated lat,lng pairs.
        var ci = CultureInfo.InvariantCulture;

        // Travel modes without their own case, including Car, are sent as "car".
        var transportMode = options.TravelMode switch
        {
            TravelMode.Truck => "truck",
            TravelMode.Bicycle => "bicycle",
            TravelMode.Pedestrian => "pedestrian",
            _ => "car",
        };

        var origin = $"{waypoints[0].Latitude.ToString(ci)},{waypoints[0].Longitude.ToString(ci)}";
        var destination = $"{waypoints[^1].Latitude.ToString(ci)},{waypoints[^1].Longitude.ToString(ci)}";

        var url = $"https://router.hereapi.com/v8/routes?apiKey={_apiKey}&transportMode={transportMode}&origin={origin}&destination={destination}&return=polyline,summary,actions,instructions&spans=names";

        // Every waypoint between the first and last becomes a via parameter, in list order. With
        // four waypoints, indexes 1 and 2 are added.
        for (int i = 1; i < waypoints.Count - 1; i++)
        {
            var via = $"{waypoints[i].Latitude.ToString(ci)},{waypoints[i].Longitude.ToString(ci)}";
            url += $"&via={via}";
        }

        if (options.AvoidTolls) url += "&avoid[features]=tollRoad";
        if (options.AvoidHighways) url += "&avoid[features]=controlledAccessHighway";

        // The routingMode parameter is added only for car and truck. For other modes, and for
        // optimization values not listed below, it is omitted and the service default applies.
        if (options.TravelMode is TravelMode.Car or TravelMode.Truck)
        {
            var routingMode = options.RawOptimization switch
            {
                RoutingOptimizationEnum.Shortest
                    or RoutingOptimizationEnum.BestCurviness
                    or RoutingOptimizationEnum.IncludeClimbLinks => "short",
                RoutingOptimizationEnum.Fastest
                    or RoutingOptimizationEnum.ShortestTimeConsiderDiff
                    or RoutingOptimizationEnum.ExcludeClimbLinks
                    or RoutingOptimizationEnum.BestScenicRoute => "fast",
                _ => null,
            };
            if (routingMode != null) url += $"&routingMode={routingMode}";
        }

        using var response = await _http.GetAsync(url, cancellationToken);
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        // The response body is read before the status check so the service's error text appears in
        // the exception message.
        if (!response.IsSuccessStatusCode) throw new HttpRequestException($"HERE API error: {response.StatusCode} - {json}");

        var data = System.Text.Json.JsonSerializer.Deserialize<HereResponse>(json);
        // A missing, empty or unparseable routes array counts as no route found.
        if (data?.Routes == null || data.Routes.Count == 0) throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRoute", "No route found"));

        // Alle von HERE gelieferten Routen (Alternativen) uebernehmen, nicht nur die erste.
        var results = new List<RouteResult>(data.Routes.Count);
        foreach (var route in data.Routes)
        {
            // BuildRoute returns null for routes with no decoded points, and those routes are
            // dropped here.
            var routeInfo = BuildRoute(route);
            if (routeInfo != null) results.Add(routeInfo);
        }

        // Throws only when every returned route lacked points. If at least one had points, the
        // empty ones are skipped silently.
        if (results.Count == 0) throw new InvalidOperationException(CoreLocalization.TrOr("Suite_NoRouteNoPoints", "No route found: response without route points"));

        foreach (var result in results)
        {
            // Each alternative is checked. A single route that misses its endpoints aborts the
            // whole chunk with an exception.
            PruefeEndpunkte(result, waypoints[0], waypoints[^1]);
        }

        return results;
    }

    /// <summary>
    /// Prueft, dass die gelieferte Linie auch wirklich an den eingegebenen Start- und
    /// Endpunkten beginnt und endet; ein abweichender Track waere fuer den Benutzer nutzlos.
    /// </summary>
    private static void PruefeEndpunkte(RouteResult route, GeoLocation start, GeoLocation ziel)
    {
        // A route with no points has no endpoints to compare, so it passes.
        if (route.Points.Count == 0) return;

        var abstandStart = route.Points[0].DistanceTo(start);
        var abstandZiel = route.Points[^1].DistanceTo(ziel);
        // Both ends must lie within 50 km. For example, a line starting 10 km from the start but
        // ending 60 km from the destination fails.
        if (abstandStart <= MaxEndpunktAbweichungMeter && abstandZiel <= MaxEndpunktAbweichungMeter) return;

        // The message reports both distances in whole kilometres but gives only the start
        // coordinates, requested and actual.
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
            "HERE-Antwort unplausibel: Die Linie beginnt {0:0} km neben dem Start und endet {1:0} km neben dem Ziel (Start {2:0.#####},{3:0.#####} / Linie {4:0.#####},{5:0.#####}).",
            abstandStart / 1000.0, abstandZiel / 1000.0,
            start.Latitude, start.Longitude,
            route.Points[0].Latitude, route.Points[0].Longitude));
    }

    private static RouteResult? BuildRoute(HereRoute route)
    {
        var points = new List<GeoLocation>();
        var maneuvers = new List<RouteManeuver>();
        var warnings = new List<DorsaTia.Core.Gpx.GpxWarning>();

        double totalDistance = 0;
        long totalDuration = 0;

        foreach (var section in route.Sections ?? [])
        {
            GeoLocation? abschnittsStart = null;
            // punktBasis is the index in the combined point list where this section's point 0 ends
            // up. Action offsets are resolved against it.
            int punktBasis = points.Count;

            if (section.Polyline != null)
            {
                var abschnittsPunkte = FlexiblePolylineDecode(section.Polyline);
                // The section's first decoded point is taken before deduplication, so notices get
                // a position even when that point is skipped below.
                if (abschnittsPunkte.Count > 0) abschnittsStart = abschnittsPunkte[0];

                // Aufeinanderfolgende Abschnitte teilen sich den Knoten am Uebergang: Liegt der
                // erste Punkt hoechstens 1 m vom bisher letzten entfernt, wird er nicht doppelt uebernommen.
                int erster = points.Count > 0 && abschnittsPunkte.Count > 0 && points[^1].DistanceTo(abschnittsPunkte[0]) <= 1 ? 1 : 0;
                // When the shared node is skipped, section point 0 is the point already stored
                // last. For example, with 10 points already present, punktBasis becomes 9 rather
                // than 10.
                if (erster == 1) punktBasis = points.Count - 1;

                for (int i = erster; i < abschnittsPunkte.Count; i++)
                {
                    points.Add(abschnittsPunkte[i]);
                }
            }

            // Sections without a summary add zero distance and zero duration.
            totalDistance += section.Summary?.Length ?? 0;
            totalDuration += section.Summary?.Duration ?? 0;

            foreach (var notice in section.Notices ?? [])
            {
                var gpxWarning = new DorsaTia.Core.Gpx.GpxWarning
                {
                    Text = notice.Title ?? notice.Code ?? "",
                    Severity = notice.Severity ?? "",
                    WarningType = MapNoticeCode(notice.Code),
                };

                if (abschnittsStart != null)
                {
                    gpxWarning.OriginCoordinate = new DorsaTia.Core.Gpx.GpxPoint
                    {
                        Latitude = abschnittsStart.Latitude,
                        Longitude = abschnittsStart.Longitude,
                    };
                }

                warnings.Add(gpxWarning);
            }

            foreach (var action in section.Actions ?? [])
            {
                // Actions cannot be placed before any point exists, so they are dropped.
                if (points.Count == 0) continue;
                maneuvers.Add(new RouteManeuver
                {
                    Location = points[Math.Min(punktBasis + action.Offset, points.Count - 1)],
                    Instruction = action.Instruction ?? "",
                    DistanceMeters = action.Length,
                    Duration = TimeSpan.FromSeconds(action.Duration),
                });
            }
        }

        if (points.Count == 0) return null;

        return new RouteResult
        {
            Points = points,
            DistanceMeters = totalDistance,
            Duration = TimeSpan.FromSeconds(totalDuration),
            Maneuvers = maneuvers,
            Warnings = warnings,
        };
    }

    /// <summary>
    /// Maps HERE v8 <c>notices[].code</c> / notice type names into our <see cref="DorsaTia.Core.Gpx.GpxWarningType"/>.
    /// </summary>
    public static DorsaTia.Core.Gpx.GpxWarningType MapNoticeCode(string? code)
    {
        // Null or empty codes fall back to Info.
        if (string.IsNullOrEmpty(code)) return DorsaTia.Core.Gpx.GpxWarningType.Info;

        // Codes are usually lowercase in HERE v8, but tolerate the CamelCase variant too.
        var c = code.ToLowerInvariant();
        if (c.Contains("toll")) return DorsaTia.Core.Gpx.GpxWarningType.Toll;
        if (c.Contains("seasonal")) return DorsaTia.Core.Gpx.GpxWarningType.SeasonalClosure;
        if (c.Contains("blocked") || c.Contains("closure") || c.Contains("closed")) return DorsaTia.Core.Gpx.GpxWarningType.ClosureOfRoad;
        if (c.Contains("construction")) return DorsaTia.Core.Gpx.GpxWarningType.Construction;
        if (c.Contains("weather")) return DorsaTia.Core.Gpx.GpxWarningType.WeatherWarning;
        if (c.Contains("unpaved") || c.Contains("dirtroad")) return DorsaTia.Core.Gpx.GpxWarningType.Unpaved;
        // A code containing both "restrict" and "violated" maps to Restricted, because this check
        // runs first.
        if (c.Contains("restrict")) return DorsaTia.Core.Gpx.GpxWarningType.Restricted;
        if (c.Contains("violated")) return DorsaTia.Core.Gpx.GpxWarningType.OverwriteOfRestrictionsOnRoad;

        return DorsaTia.Core.Gpx.GpxWarningType.Info;
    }

    private static List<GeoLocation> FlexiblePolylineDecode(string encoded)
    {
        var points = new List<GeoLocation>();
        int index = 0;

        // The stream starts with a format version and then a header, both as unsigned varints,
        // before any coordinates.
        long version = DecodeUnsigned(encoded, ref index);
        if (version != 1)
            throw new NotSupportedException($"Unbekannte Fassung der HERE-Polylinie: {version} (unterstuetzt wird 1).");

        long header = DecodeUnsigned(encoded, ref index);
        // Header bits 0–3 give the decimal precision, bits 4–6 the third-dimension type (0 means
        // none) and bits 7–10 that dimension's precision. With precision 5, factor is 100000.
        int precision = (int)(header & 15);
        int thirdDim = (int)((header >> 4) & 7);
        int thirdPrecision = (int)((header >> 7) & 15);
        double factor = Math.Pow(10, precision);
        double factorZ = Math.Pow(10, thirdPrecision);

        // Coordinates are delta-encoded, so each decoded value is added to a running total. With
        // factor 100000, a running latitude of 5012345 gives 50.12345.
        long lastLat = 0, lastLng = 0, lastZ = 0;

        while (index < encoded.Length)
        {
            lastLat += DecodeSigned(encoded, ref index);
            // A latitude without a following longitude means the string was truncated, so decoding
            // fails rather than returning a partial point.
            if (index >= encoded.Length) throw new FormatException("HERE-Polylinie endet mitten im Punkt (Laenge fehlt).");
            lastLng += DecodeSigned(encoded, ref index);
            if (thirdDim > 0)
            {
                if (index >= encoded.Length) throw new FormatException("HERE-Polylinie endet mitten im Punkt (dritte Dimension fehlt).");
                lastZ += DecodeSigned(encoded, ref index);
            }

            points.Add(new GeoLocation(
                lastLat / factor,
                lastLng / factor,
                thirdDim > 0 ? lastZ / factorZ : null));
        }

        return points;
    }

    private static long DecodeSigned(string encoded, ref int index)
    {
        long zigzag = DecodeUnsigned(encoded, ref index);
        // Zigzag decoding puts the sign in the lowest bit. Even values are non-negative (4 gives
        // 2), and odd values are negative (3 gives ~1, which is -2).
        return (zigzag & 1) == 0 ? zigzag >> 1 : ~(zigzag >> 1);
    }

    private static long DecodeUnsigned(string encoded, ref int index)
    {
        long result = 0;
        int shift = 0;
        while (index < encoded.Length)
        {
            int val = DecodeChar(encoded[index++]);
            // Each character carries 5 value bits, least significant first. Bit 0x20 means another
            // character follows. For example, 0x25 followed by 0x01 gives 5 + (1 << 5) = 37.
            result |= (long)(val & 0x1F) << shift;
            if ((val & 0x20) == 0) return result;
            shift += 5;
        }
        // Running out of characters while the continuation bit is still set means the number was
        // cut off.
        throw new FormatException("HERE-Polylinie endet mitten in einer Zahl.");
    }

    private static readonly int[] Tabelle = BaueTabelle();

    /// <summary>
    /// Builds a lookup table from ASCII code to the character's index in Alphabet. Characters not
    /// in Alphabet map to -1.
    /// </summary>
    private static int[] BaueTabelle()
    {
        var t = new int[128];
        Array.Fill(t, -1);
        for (int i = 0; i < Alphabet.Length; i++) t[Alphabet[i]] = i;
        return t;
    }

    private static int DecodeChar(char c)
    {
        // Characters outside ASCII cannot index the 128-entry table, so they are rejected
        // directly.
        int val = c < 128 ? Tabelle[c] : -1;
        if (val < 0) throw new FormatException($"Ungueltiges Zeichen '{c}' in der HERE-Polylinie.");
        return val;
    }

    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
}

/// <summary>
/// The following records mirror only the parts of the routing JSON that are read here. Other fields
/// are ignored during deserialization.
/// </summary>
internal record HereResponse
{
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

/// <summary>
/// The fields of each notice feed one GpxWarning, with Code also selecting the warning type through
/// MapNoticeCode.
/// </summary>
internal record HereNotice
{
    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("code")]
    public string? Code { get; init; }

    [JsonPropertyName("severity")]
    public string? Severity { get; init; }
}
