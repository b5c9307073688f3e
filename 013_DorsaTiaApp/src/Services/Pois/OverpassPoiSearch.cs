using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Power search for points of interest via the OpenStreetMap Overpass API: fixed categories around a
/// point, along a route or inside a map area, returned as <see cref="PoiImportItem"/>s.
/// The interpreter URL is configurable; mirror servers are tried when it does not answer.
/// </summary>
public sealed class OverpassPoiSearch
{
    /// <summary>Public Overpass endpoint; used as the default.</summary>
    public const string DefaultEndpoint = "https://overpass-api.de/api/interpreter";

    private readonly HttpClient _http;

    /// <summary>The Overpass endpoint this search posts to. Defaults to the public instance.</summary>
    public string Endpoint { get; set; } = DefaultEndpoint;

    public OverpassPoiSearch(HttpClient? http = null)
    {
        // Without an injected client, a 120-second client timeout applies; it matches the upper
        // clamp in FristFuer, so the per-request linked token always fires first or together with
        // it.
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        // The header is added only when missing, so an injected client keeps its own User-Agent;
        // the public Overpass servers may reject requests without one.
        if (!_http.DefaultRequestHeaders.Contains("User-Agent"))
            _http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "DorsaTia-Mac/8.0 (POI power search)");
    }

    /// <summary>
    /// Weitere Overpass-Server, die nach dem eingestellten gefragt werden.
    /// </summary>
    public static readonly IReadOnlyList<string> MirrorEndpoints = new[]
    {
        "https://overpass.kumi.systems/api/interpreter",
    };

    /// <summary>Wartezeit vor einer zweiten Runde gegen die Server.</summary>
    private static readonly TimeSpan PauseVorWiederholung = TimeSpan.FromSeconds(3);

    /// <summary>Anzahl der Runden über alle Server.</summary>
    public const int Durchlaeufe = 2;

    /// <summary>POI categories offered by the power search.</summary>
    public static readonly IReadOnlyList<OverpassCategory> Categories = new[]
    {
        new OverpassCategory("fuel", "Poi_Ps_GasStations",
            "node[\"amenity\"=\"fuel\"]", "Gas station", "Gas stations"),
        new OverpassCategory("charging", "Poi_Ps_ChargingStations",
            "node[\"amenity\"=\"charging_station\"]", "EV Charging station", "Charging stations"),
        new OverpassCategory("restaurant", "Poi_Ps_Restaurants",
            "node[\"amenity\"~\"^(restaurant|fast_food|biergarten)$\"]", "Restaurant", "Restaurants"),
        new OverpassCategory("cafe", "Poi_Ps_Cafes",
            "node[\"amenity\"~\"^(cafe|ice_cream)$\"]", "Restaurant", "Cafés"),
        new OverpassCategory("hotel", "Poi_Ps_Hotels",
            "node[\"tourism\"~\"^(hotel|motel|guest_house|hostel)$\"]", "Hotel", "Hotels"),
        new OverpassCategory("camping", "Poi_Ps_Campsites",
            "node[\"tourism\"~\"^(camp_site|caravan_site)$\"]", "Camping", "Campsites"),
        new OverpassCategory("parking", "Poi_Ps_Parking",
            "node[\"amenity\"=\"parking\"]", "Parking", "Parking"),
        new OverpassCategory("viewpoint", "Poi_Ps_Viewpoints",
            "node[\"tourism\"=\"viewpoint\"]", "Tourist attraction", "Viewpoints"),
        new OverpassCategory("attraction", "Poi_Ps_Attractions",
            "node[\"tourism\"~\"^(attraction|museum|castle)$\"]", "Tourist attraction", "Attractions"),
        new OverpassCategory("motorcycle", "Poi_Ps_MotorcycleShops",
            "node[\"shop\"=\"motorcycle\"]", "Shopping", "Motorcycle shops"),
        new OverpassCategory("bank", "Poi_Ps_Banks",
            "node[\"amenity\"~\"^(bank|atm)$\"]", "Bank", "Banks"),
        new OverpassCategory("speedcamera", "Poi_Ps_SpeedCameras",
            "node[\"highway\"=\"speed_camera\"]", "Speed camera", "Speed cameras"),
    };

    /// <summary>Builds an Overpass QL query for POIs around a point.</summary>
    public static string BuildAroundQuery(OverpassCategory category, double lat, double lon,
        double radiusMeters, int maxResults)
    {
        // Invariant culture keeps the decimal point; a German culture would emit commas and break
        // the comma-separated Overpass coordinate list.
        var la = lat.ToString("0.000000", CultureInfo.InvariantCulture);
        var lo = lon.ToString("0.000000", CultureInfo.InvariantCulture);
        // The radius is rounded to whole metres; the server returns all matches uncapped, so the
        // caller can sort by distance and keep the nearest ones.
        return $"[out:json][timeout:45];{category.OsmFilter}(around:{radiusMeters.ToString("0", CultureInfo.InvariantCulture)},{la},{lo});out body;";
    }

    /// <summary>Builds an Overpass QL query for POIs around a (simplified) route.</summary>
    public static string BuildAlongLineQuery(OverpassCategory category, IReadOnlyList<GeoLocation> line,
        double radiusMeters, int maxResults)
    {
        // The route is thinned to at most 200 points to keep the query small; five decimals is
        // still roughly metre precision.
        var simplified = PoiCorridorSearch.ReducePoints(line, 200);
        var coords = string.Join(",", simplified.Select(p =>
            p.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + "," +
            p.Longitude.ToString("0.00000", CultureInfo.InvariantCulture)));
        // A longer server timeout than the around query, because a polyline "around" filter is
        // more costly to evaluate.
        return $"[out:json][timeout:60];{category.OsmFilter}(around:{radiusMeters.ToString("0", CultureInfo.InvariantCulture)},{coords});out body {maxResults};";
    }

    /// <summary>Baut eine Overpass-Abfrage für einen Kartenausschnitt; Flächen liefern ihren Schwerpunkt.</summary>
    public static string BuildBoundingBoxQuery(string osmFilter, double south, double west,
        double north, double east, int limit)
    {
        static string N(double v) => v.ToString("0.000000", CultureInfo.InvariantCulture);
        // Overpass bounding boxes are ordered south, west, north, east; "out center" gives ways
        // and relations a centre point that ParseResponse reads.
        return $"[out:json][timeout:90];{osmFilter}({N(south)},{N(west)},{N(north)},{N(east)});out center {limit};";
    }

    /// <summary>Sucht POIs in einem Kartenausschnitt.</summary>
    public async Task<List<PoiImportItem>> SearchInBoundingBoxAsync(string osmFilter, string typeName,
        string categoryName, double south, double west, double north, double east, int limit,
        CancellationToken ct = default)
    {
        // The ad-hoc category carries only the filter and names, so parsed items get the caller's
        // type and category.
        var json = await PostAsync(BuildBoundingBoxQuery(osmFilter, south, west, north, east, limit), ct);
        // Overpass liefert für Ausschnittsanfragen je Element den Schwerpunkt "center".
        var category = new OverpassCategory("raw", "", osmFilter, typeName, categoryName);
        return ParseResponse(json, category);
    }

    /// <summary>Searches POIs of a category around a point and returns them nearest-first.</summary>
    public async Task<List<PoiImportItem>> SearchAroundAsync(OverpassCategory category,
        double lat, double lon, double radiusMeters, int maxResults, CancellationToken ct = default)
    {
        var json = await PostAsync(BuildAroundQuery(category, lat, lon, radiusMeters, maxResults), ct);
        var items = ParseResponse(json, category);
        var center = new GeoLocation(lat, lon, null);
        // Overpass returns elements in its own order, not by distance; the sort happens here and
        // Take keeps the nearest maxResults.
        return items.OrderBy(i => center.DistanceTo(new GeoLocation(i.Latitude, i.Longitude, null)))
            .Take(maxResults).ToList();
    }

    /// <summary>Searches POIs of a category along a route and returns them in result order.</summary>
    public async Task<List<PoiImportItem>> SearchAlongLineAsync(OverpassCategory category,
        IReadOnlyList<GeoLocation> line, double radiusMeters, int maxResults, CancellationToken ct = default)
    {
        var json = await PostAsync(BuildAlongLineQuery(category, line, radiusMeters, maxResults), ct);
        return ParseResponse(json, category).Take(maxResults).ToList();
    }

    /// <summary>
    /// Eine Statusmeldung für die Oberfläche, gemeldet vor jeder Anfrage mit dem Namen des Servers.
    /// </summary>
    public static Action<string>? Statusmeldung { get; set; }

    /// <summary>
    /// Example: "[timeout:60]" gives 75 seconds; a query without a timeout assumes 45 and gives 60;
    /// the result always stays within 20 to 120 seconds.
    /// </summary>
    internal static TimeSpan FristFuer(string query)
    {
        // Die HTTP-Frist ist die Laufzeit, die sich die Abfrage selbst setzt, plus Reserve.
        var match = System.Text.RegularExpressions.Regex.Match(query, @"\[timeout:(\d+)\]");
        const int voreingestellt = 45;
        // A timeout value too large for int fails TryParse and falls back to the default.
        var laufzeit = match.Success && int.TryParse(match.Groups[1].Value, out var s) ? s : voreingestellt;
        return TimeSpan.FromSeconds(Math.Clamp(laufzeit + 15, 20, 120));
    }

    private async Task<string> PostAsync(string query, CancellationToken ct)
    {
        // Erst der bewährte Server, dann der eingestellte, dann die Spiegel – ohne Doppelte.
        var server = new List<string>();
        // The last server that answered goes first, so later searches skip a server known to be
        // failing.
        if (_bewaehrterServer != null) server.Add(_bewaehrterServer);
        // Servers are compared case-insensitively so the same URL is not asked twice in one round.
        if (!server.Contains(Endpoint, StringComparer.OrdinalIgnoreCase)) server.Add(Endpoint);
        foreach (var m in MirrorEndpoints) if (!server.Contains(m, StringComparer.OrdinalIgnoreCase)) server.Add(m);

        Exception? letzter = null;

        // Each round asks every server once; with two rounds and two servers that is at most four
        // requests, plus one pause.
        for (var runde = 1; runde <= Durchlaeufe; runde++)
        {
            if (runde > 1)
            {
                DebugLog.Write($"Overpass: Durchlauf {runde} von {Durchlaeufe} nach kurzer Pause.");
                // The pause also honours the caller's token, so a cancel during the wait ends the
                // search.
                await Task.Delay(PauseVorWiederholung, ct);
            }

            for (var i = 0; i < server.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                // After the last server of the last round the loop is left, and the stored error
                // is raised below.
                var letzterVersuch = runde == Durchlaeufe && i == server.Count - 1;
                // Der Host des Servers genügt als Fortschrittsmeldung.
                Statusmeldung?.Invoke(runde == 1 ? new Uri(server[i]).Host
                    : $"{new Uri(server[i]).Host} ({runde}/{Durchlaeufe})");
                HttpResponseMessage response;
                // Die Frist bemisst sich nach dem Auftrag, nicht nach einem festen Wert.
                using var uhr = CancellationTokenSource.CreateLinkedTokenSource(ct);
                uhr.CancelAfter(FristFuer(query));
                try
                {
                    using var content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("data", query) });
                    response = await _http.PostAsync(server[i], content, uhr.Token);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    throw; // der Aufrufer hat gestoppt
                }
                catch (Exception ex) when (ex is System.Net.Http.HttpRequestException
                                              or TaskCanceledException or OperationCanceledException)
                {
                    DebugLog.Write($"Overpass {server[i]} nicht erreichbar ({ex.GetType().Name}).");
                    letzter = ex;
                    if (letzterVersuch) break;
                    continue;
                }

                using (response)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Remembering the server makes it the first one tried on the next call on
                        // this instance.
                        _bewaehrterServer = server[i];
                        return await response.Content.ReadAsStringAsync(ct);
                    }

                    // Eine ungültige Anfrage wird nicht besser, indem man sie woanders wiederholt.
                    if (!IstVoruebergehend(response.StatusCode))
                        throw new HttpRequestException(CoreLocalization.TrOr(
                            "Suite_ServiceAnswered", "{0} antwortete {1}.",
                            "Overpass", $"{(int)response.StatusCode} ({response.StatusCode})"));

                    DebugLog.Write($"Overpass {server[i]} antwortete {(int)response.StatusCode}.");
                    letzter = new HttpRequestException(CoreLocalization.TrOr(
                        "Suite_ServiceAnswered", "{0} antwortete {1}.", "Overpass", (int)response.StatusCode));
                    if (letzterVersuch) break;
                }
            }
        }

        // When the last failure was a timeout, the caller gets an HttpRequestException with a
        // timeout message and the original as inner exception.
        if (letzter is TaskCanceledException)
            throw new HttpRequestException(CoreLocalization.TrOr(
                "Suite_ServiceTimeout", "{0} hat nicht rechtzeitig geantwortet.", "Overpass"), letzter);
        // The fallback message is used only if no attempt left an error, which cannot happen with
        // at least one server.
        throw letzter ?? new HttpRequestException(CoreLocalization.TrOr(
            "Suite_ServiceUnreachable", "{0} nicht erreichbar.", "Overpass"));
    }

    /// <summary>Der Server, der zuletzt erfolgreich geantwortet hat; er wird zuerst gefragt.</summary>
    private string? _bewaehrterServer;

    /// <summary>Wiederholung lohnt sich: der Server war ausgelastet, nicht die Anfrage falsch.</summary>
    private static bool IstVoruebergehend(System.Net.HttpStatusCode code)
        => code == System.Net.HttpStatusCode.TooManyRequests
           || code is System.Net.HttpStatusCode.BadGateway
               or System.Net.HttpStatusCode.GatewayTimeout
               or System.Net.HttpStatusCode.ServiceUnavailable;

    /// <summary>Parses an Overpass JSON response into POI items carrying category metadata.</summary>
    public static List<PoiImportItem> ParseResponse(string json, OverpassCategory category)
    {
        var results = new List<PoiImportItem>();
        using var doc = JsonDocument.Parse(json);
        // A response without "elements" gives an empty list instead of an error.
        if (!doc.RootElement.TryGetProperty("elements", out var elements)) return results;
        foreach (var element in elements.EnumerateArray())
        {
            double lat, lon;
            // Nodes carry lat/lon directly; ways and relations from "out center" carry them under
            // "center"; elements with neither are skipped.
            if (element.TryGetProperty("lat", out var latEl) && element.TryGetProperty("lon", out var lonEl))
            {
                lat = latEl.GetDouble();
                lon = lonEl.GetDouble();
            }
            else if (element.TryGetProperty("center", out var center)
                && center.TryGetProperty("lat", out var centerLat)
                && center.TryGetProperty("lon", out var centerLon))
            {
                lat = centerLat.GetDouble();
                lon = centerLon.GetDouble();
            }
            else continue;

            // Unnamed POIs fall back to brand, then operator, then the category's type name, so
            // Name is never null.
            var name = Tag(element, "name") ?? Tag(element, "brand") ?? Tag(element, "operator") ?? category.TypeName;
            var street = Tag(element, "addr:street");
            var number = Tag(element, "addr:housenumber");
            var postcode = Tag(element, "addr:postcode");
            var city = Tag(element, "addr:city");
            var parts = new[] { street, number };
            var streetLine = string.Join(" ", parts.Where(s => !string.IsNullOrWhiteSpace(s)));
            var cityLine = string.Join(" ", new[] { postcode, city }.Where(s => !string.IsNullOrWhiteSpace(s)));
            // Example: street "Main", number "5", city "Berlin" with no postcode gives "Main 5,
            // Berlin"; with no parts at all the address becomes null.
            var address = string.Join(", ", new[] { streetLine, cityLine }.Where(s => !string.IsNullOrWhiteSpace(s)));

            // The raw JSON text of the numeric id is used so large ids are not altered by a number
            // conversion.
            var osmId = element.TryGetProperty("id", out var idEl) ? idEl.GetRawText() : null;
            var osmType = element.TryGetProperty("type", out var typeEl) ? typeEl.GetString() : "node";

            var item = new PoiImportItem
            {
                Name = name,
                Latitude = lat,
                Longitude = lon,
                Address = address.Length > 0 ? address : null,
                Phone = Tag(element, "phone") ?? Tag(element, "contact:phone"),
                WebSite = Tag(element, "website") ?? Tag(element, "contact:website")
                          ?? (osmId != null ? $"https://www.openstreetmap.org/{osmType}/{osmId}" : null),
                Comment = Tag(element, "opening_hours"),
                Description = Tag(element, "description") ?? Tag(element, "cuisine"),
                TypeName = category.TypeName,
                CategoryName = category.CategoryName,
                Source = PoiSearchQuellen.Name(PoiSearchSourceKind.OpenStreetMap),
            };
            if (item.HasLocation) results.Add(item);
        }
        return results;
    }

    private static string? Tag(JsonElement element, string key)
    {
        // Elements without tags, or without this key, give null so the ?? chains above can fall
        // through.
        if (!element.TryGetProperty("tags", out var tags) || !tags.TryGetProperty(key, out var v))
            return null;
        return v.GetString();
    }
}
