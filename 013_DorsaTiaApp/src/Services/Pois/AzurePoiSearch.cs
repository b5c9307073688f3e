/*
 * Builds an Azure Maps POI search URL around a coordinate, sends it with the instance's HttpClient
 * and turns the JSON reply into PoiImportItems. SearchAroundAsync fetches the key on every call,
 * passes the entity type's category ID and display text to BuildSearchUrl, and after a success
 * status hands the body to Parse. LastFailure is cleared at the start of each search. It then
 * holds either the missing-key error or the request exception, while a cancellation requested
 * through the caller's token is rethrown without being recorded.
 */
using System.Net.Http;
using System.Globalization;
using System.Text.Json;

namespace DorsaTia.App.Services.Pois;

/// <summary>POI-Bereichssuche über die Azure-Maps-POI-Suche.
/// Der Schlüssel wird pro Anfrage geholt: fehlt er, liefert die Suche eine leere Liste;
/// Fehler der Anfrage werden in <see cref="LastFailure"/> festgehalten und weitergeworfen.</summary>
public sealed class AzurePoiSearch
{
    public const string Host = "atlas.microsoft.com";
    /// <summary>
    /// Upper bound for the limit parameter. BuildSearchUrl clamps any requested count into 1..100,
    /// so 250 becomes 100 and 0 becomes 1.
    /// </summary>
    public const int MaxLimitPerRequest = 100;
    private readonly HttpClient _http;

    public AzurePoiSearch(HttpMessageHandler? handler = null)
    {
        // The timeout and User-Agent header below are set on the same client whether or not a
        // custom handler was passed in.
        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        _http.Timeout = TimeSpan.FromSeconds(30);
        if (!_http.DefaultRequestHeaders.Contains("User-Agent"))
            _http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "DorsaTia-Mac/8.0 (POI power search)");
    }

    /// <summary>Fehlerobjekt des letzten Aufrufs.</summary>
    public Exception? LastFailure { get; private set; }

    /// <summary>Azure-Kategorie-IDs (<c>categorySet</c>) für eine konfigurierte Kategorie-ID;
    /// <c>null</c>, wenn keine Zuordnung besteht.</summary>
    public static string? CategorySetFor(string? categoryId) => categoryId switch
    {
        "700-7600-0000" or "700-7600-0116" => "7311",
        "500-5000-0053" => "7314",
        "500-5000-0054" => "7314",
        "500-5100-0056" or "550-5510-0378" => "7314003",
        "550-5510-0242" => "7376",
        "300-3000-0023" => "7376",
        "700-7000-0107" => "7328",
        "100-1000-0009" => "7315",
        "100-1100-0010" => "9376",
        "400-4300-0000" => "7311005",
        "700-7800-0120" => "7517",
        _ => null
    };

    /// <summary>Such-URL (api-version=1.0, radius in Metern, limit ≤ 100,
    /// subscription-key in der URL).</summary>
    public static string BuildSearchUrl(string? categoryId, string? suchbegriff, double lat, double lon,
                                        double radiusMeters, int limit, string apiKey)
    {
        // A blank search term falls back to the generic query "poi", and any other term is
        // trimmed.
        string query = string.IsNullOrWhiteSpace(suchbegriff) ? "poi" : suchbegriff.Trim();
        // Coordinates are written with six decimals in invariant culture, so a decimal-comma
        // locale cannot produce "47,3". The radius is cast to whole metres with a floor of 1, e.g.
        // 0.4 gives 1 and 1500.9 gives 1500.
        string url = $"https://{Host}/search/poi/json?api-version=1.0" +
                     $"&query={Uri.EscapeDataString(query)}&lat={lat.ToString("0.000000", CultureInfo.InvariantCulture)}" +
                     $"&lon={lon.ToString("0.000000", CultureInfo.InvariantCulture)}" +
                     $"&radius={(int)Math.Max(1, radiusMeters)}&limit={Math.Clamp(limit, 1, MaxLimitPerRequest)}" +
                     $"&subscription-key={Uri.EscapeDataString(apiKey)}";
        // categorySet is appended only when CategorySetFor has a mapping for the ID, so an
        // unmapped or null ID searches by query text alone.
        string? cs = CategorySetFor(categoryId);
        if (cs != null) url += "&categorySet=" + cs;
        return url;
    }

    /// <summary>JSON → PoiImportItems (Name aus poi.name, Koordinaten aus position,
    /// Beschreibung aus address.freeformAddress). Einträge ohne Koordinaten fallen still weg.</summary>
    public static List<PoiImportItem> Parse(string json, string? kategorieName)
    {
        var list = new List<PoiImportItem>();
        // Blank input yields an empty list instead of a parse error, and a reply without a results
        // property does the same.
        if (string.IsNullOrWhiteSpace(json)) return list;
        using var doc = JsonDocument.Parse(json);
        if (!doc.RootElement.TryGetProperty("results", out var results)) return list;
        foreach (var r in results.EnumerateArray())
        {
            // A result is skipped unless position.lat and position.lon are both present and
            // numeric.
            if (!r.TryGetProperty("position", out var pos) || !pos.TryGetProperty("lat", out var latE)
                || !pos.TryGetProperty("lon", out var lonE)
                || !latE.TryGetDouble(out double lat) || !lonE.TryGetDouble(out double lon)) continue;
            // A missing or blank poi.name falls back to the category name, then to "POI".
            string? name = r.TryGetProperty("poi", out var poi) && poi.TryGetProperty("name", out var nm)
                ? nm.GetString() : null;
            list.Add(new PoiImportItem
            {
                Name = string.IsNullOrWhiteSpace(name) ? (kategorieName ?? "POI") : name!,
                Latitude = lat,
                Longitude = lon,
                Description = Adresse(r),
                Source = PoiSearchQuellen.Name(PoiSearchSourceKind.AzureMaps)
            });
        }
        return list;
    }

    private static string? Adresse(JsonElement r)
        => r.TryGetProperty("address", out var a) && a.TryGetProperty("freeformAddress", out var fa) ? fa.GetString() : null;

    /// <summary>Suche um einen Punkt über Azure Maps; ohne Schlüssel leer.</summary>
    public async Task<List<PoiImportItem>> SearchAroundAsync(PoiEntityType? entityType, double lat, double lon,
                                                             double radiusMeters, int maxResults, CancellationToken ct = default)
    {
        LastFailure = null;
        string? key = DorsaTia.Core.Maps.MapApiKeys.Fuer(DorsaTia.Core.Maps.MapApiKeys.Dienst.AzureMaps);
        if (string.IsNullOrWhiteSpace(key))
        {
            // The missing key is recorded but not thrown. Callers get an empty list and can tell
            // this case apart from "no results" through LastFailure.
            LastFailure = new InvalidOperationException("Kein Azure-Maps-Schluessel vorhanden.");
            return new List<PoiImportItem>();
        }
        // With a null entity type there is no category ID and no display text, so the URL has no
        // categorySet and queries "poi". The display text also serves as Parse's fallback name.
        string url = BuildSearchUrl(entityType?.CategoryId, entityType?.DisplayText ?? "poi",
                                    lat, lon, radiusMeters, maxResults, key);
        try
        {
            var resp = await _http.GetAsync(url, ct).ConfigureAwait(false);
            // A non-success status throws HttpRequestException, which the general catch records
            // and rethrows.
            resp.EnsureSuccessStatusCode();
            return Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false), entityType?.DisplayText);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            // Any other exception is stored, logged and rethrown unchanged. This includes an
            // HttpClient timeout, which surfaces as a cancellation while the caller's token is not
            // cancelled.
            LastFailure = ex;
            DebugLog.Write("Azure-POI-Suche fehlgeschlagen: " + ex.Message);
            throw;
        }
    }
}
