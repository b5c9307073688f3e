using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Abschaltbare Online-POI-Suche: Google Places "Nearby Search" rund um eine Position. Reines Abruf- und
/// Parse-Werk ohne Oberflaeche/Datenbank. Die Kategorie wird auf einen Places-"type" abgebildet, ohne
/// Abbildung wird der Suchtext als Stichwortsuche (<c>keyword=</c>) gesendet.
/// </summary>
public sealed class GooglePoiSearch
{
    public const string Host = "maps.googleapis.com";
    public const int MaxLimitPerRequest = 20;

    private readonly HttpClient _http;

    public GooglePoiSearch(HttpMessageHandler? handler = null)
    {
        // Both branches set a 30-second timeout; without a handler the client uses the default
        // handler. The User-Agent is added only when the headers do not already carry one.
        _http = handler != null ? new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) } : new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        if (!_http.DefaultRequestHeaders.Contains("User-Agent"))
            _http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "DorsaTia-Mac/8.0 (POI power search)");
    }

    /// <summary>Fehler des letzten <see cref="SearchAroundAsync"/>-Aufrufs - null: Erfolg. Wird bei fehlendem
    /// Schluessel gesetzt sowie vor dem Weiterwerfen einer Ausnahme.</summary>
    public Exception LastFailure { get; private set; } = null!;

    /// <summary>Google-Places-"type" fuer eine POI-Kategorie-ID; <c>null</c>, wenn keine Zuordnung besteht -
    /// dann faellt <see cref="BuildSearchUrl"/> auf den Suchtext als <c>keyword=</c> zurueck.</summary>
    public static string? PlaceTypeFor(string? categoryId)
    {
        switch (categoryId)
        {
            case "700-7600-0000": case "700-7600-0116": return "gas_station";
            case "500-5000-0053": return "lodging";
            case "500-5000-0054": return "lodging";
            case "500-5100-0056": case "550-5510-0378": return "campground";
            case "550-5510-0242": return "tourist_attraction";
            case "300-3000-0023": return "tourist_attraction";
            case "700-7000-0107": return "bank";
            case "100-1000-0009": return "restaurant";
            case "100-1100-0010": return "cafe";
            case "700-7800-0120": return "store";
            default: return null;
        }
    }

    /// <summary>Die vollstaendige Places-"Nearby Search"-Anfrage: Position, Umkreis in Metern (mindestens 1),
    /// Schluessel sowie optional <c>type=</c> (<see cref="PlaceTypeFor"/>) bzw. Suchtext als <c>keyword=</c>.</summary>
    public static string BuildSearchUrl(string? categoryId, string suchbegriff, double lat, double lon, double radiusMeters, string apiKey)
    {
        // Coordinates always use six decimals with invariant culture, so a comma locale cannot
        // break the query; e.g. 48.1 becomes "48.100000".
        var url = $"https://{Host}/maps/api/place/nearbysearch/json" +
            $"?location={lat.ToString("0.000000", CultureInfo.InvariantCulture)},{lon.ToString("0.000000", CultureInfo.InvariantCulture)}" +
            $"&radius={(int)Math.Max(1, radiusMeters)}&key={Uri.EscapeDataString(apiKey)}";
        var type = PlaceTypeFor(categoryId);
        // A mapped type takes precedence and the search text is then never sent; keyword is only a
        // fallback for unmapped or null category IDs.
        if (type != null)
            url += "&type=" + type;
        else if (!string.IsNullOrWhiteSpace(suchbegriff))
            url += "&keyword=" + Uri.EscapeDataString(suchbegriff.Trim());
        return url;
    }

    /// <summary>"results[]" (geometry.location.lat/lng, name, vicinity) eines Places-"Nearby Search"-Ergebnisses.
    /// Fehlerhafte/fehlende Koordinaten werden uebersprungen.</summary>
    public static List<PoiImportItem> Parse(string? json, string? kategorieName)
    {
        var list = new List<PoiImportItem>();
        if (string.IsNullOrWhiteSpace(json))
            return list;
        // Invalid JSON throws JsonException here; unlike FehlerAusStatus this method does not
        // catch it.
        using var doc = JsonDocument.Parse(json);
        if (!doc.RootElement.TryGetProperty("results", out var results))
            return list;
        // EnumerateArray throws if "results" is not an array.
        foreach (var place in results.EnumerateArray())
        {
            // A place whose coordinates are missing or not numeric is dropped silently instead of
            // failing the whole result.
            if (!place.TryGetProperty("geometry", out var geometry) || !geometry.TryGetProperty("location", out var location)
                || !location.TryGetProperty("lat", out var latEl) || !location.TryGetProperty("lng", out var lngEl)
                || !latEl.TryGetDouble(out var lat) || !lngEl.TryGetDouble(out var lng))
                continue;
            var name = place.TryGetProperty("name", out var nameEl) ? nameEl.GetString() : null;
            list.Add(new PoiImportItem
            {
                Name = !string.IsNullOrWhiteSpace(name) ? name! : (kategorieName ?? "POI"),
                Latitude = lat,
                Longitude = lng,
                Description = place.TryGetProperty("vicinity", out var vicinityEl) ? vicinityEl.GetString() : null,
                Source = PoiSearchQuellen.Name(PoiSearchSourceKind.GoogleMaps)
            });
        }
        return list;
    }

    /// <summary>Fehlertext aus dem Places-"status"-Feld: null bei "OK", "ZERO_RESULTS", fehlendem Status oder
    /// unlesbarem JSON; sonst der Status, wo vorhanden ergaenzt um "error_message".</summary>
    public static string? FehlerAusStatus(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            using var doc = JsonDocument.Parse(json);
            // A missing status, a null status, "OK" and "ZERO_RESULTS" all count as success; an
            // empty result is therefore not an error.
            if (!doc.RootElement.TryGetProperty("status", out var statusEl) || statusEl.GetString() is "OK" or "ZERO_RESULTS" or null)
                return null;
            // status != OK/ZERO_RESULTS: error_message (verstaendlich, z.B. Abrechnung/Gueltigkeit) uebernehmen
            var errorMessage = doc.RootElement.TryGetProperty("error_message", out var msgEl) ? msgEl.GetString() : null;
            // With an error_message the text reads "STATUS: message", otherwise it is the bare
            // status.
            return string.IsNullOrWhiteSpace(errorMessage) ? statusEl.GetString() : statusEl.GetString() + ": " + errorMessage;
        }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Sets LastFailure when the key is missing (and then returns an empty list) and before every
    /// rethrown failure; it is reset to null at the start of each call.
    /// </summary>
    public async Task<List<PoiImportItem>> SearchAroundAsync(PoiEntityType entityType, double lat, double lon,
        double radiusMeters, int maxResults, CancellationToken ct = default)
    {
        LastFailure = null!;
        var key = MapApiKeys.Fuer(MapApiKeys.Dienst.GoogleMaps);
        if (string.IsNullOrWhiteSpace(key)) { LastFailure = new InvalidOperationException("Kein Google-Maps-Schluessel vorhanden."); return new List<PoiImportItem>(); }
        // A null entity type gives a null category ID and empty search text, so only location,
        // radius and key are sent.
        var url = BuildSearchUrl(entityType?.CategoryId, entityType?.DisplayText ?? string.Empty, lat, lon, radiusMeters, key);
        try
        {
            var resp = await _http.GetAsync(url, ct).ConfigureAwait(false);
            // HTTP errors throw here and are recorded in LastFailure by the general catch below.
            resp.EnsureSuccessStatusCode();
            var json = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            var fehler = FehlerAusStatus(json);
            // A Places status error arrives with HTTP 200, so it has to be turned into an
            // exception here.
            if (fehler != null) throw new InvalidOperationException("Google Places: " + fehler);
            var parsed = Parse(json, entityType?.DisplayText);
            // The result is trimmed to maxResults only after parsing; a negative maxResults makes
            // GetRange throw.
            return parsed.Count > maxResults ? parsed.GetRange(0, maxResults) : parsed;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex) { LastFailure = ex; DebugLog.Write("Google-POI-Suche fehlgeschlagen: " + ex.Message); throw; }
    }
}
