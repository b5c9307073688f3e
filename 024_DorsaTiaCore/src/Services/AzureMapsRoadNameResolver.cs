using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using DorsaTia.Core.Maps;

namespace DorsaTia.Core.Services;

/// <summary>
/// Straßenname zur Koordinate über die Rückwärtssuche von Azure Maps
/// (<c>search/address/reverse</c>), mit dem Schlüssel aus <see cref="MapApiKeys"/>.
/// Im Offline-Modus wird nichts abgefragt; jeder Fehler ergibt null.
/// </summary>
public sealed class AzureMapsRoadNameResolver : IRoadNameResolver
{
    private const string ReverseUrl = "https://atlas.microsoft.com/search/address/reverse/json";

    /// <summary>
    /// The 15-second timeout holds only for this shared client; an injected client keeps its own.
    /// </summary>
    private static readonly HttpClient SharedClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    private readonly HttpClient _http;

    /// <summary>
    /// Vom Host gesetzt, wenn die Anwendung offline arbeitet; dann fragt keine Komponente
    /// Online-Dienste für Straßennamen oder Länder ab.
    /// </summary>
    public static bool IsOfflineModeActive { get; set; }

    public AzureMapsRoadNameResolver() : this(SharedClient)
    {
    }

    public AzureMapsRoadNameResolver(HttpClient http)
    {
        _http = http ?? SharedClient;
    }

    public async Task<string?> GetRoadNameAsync(double latitude, double longitude, string? language = null, CancellationToken ct = default)
    {
        if (IsOfflineModeActive) return null;

        string key = MapApiKeys.Fuer(MapApiKeys.Dienst.AzureMaps);
        if (string.IsNullOrWhiteSpace(key)) return null;

        // "0.######" gives at most six decimals and drops trailing zeros, e.g. 48.137400 becomes
        // "48.1374". The key travels in the query string.
        string url = ReverseUrl + "?api-version=1.0&query="
                     + latitude.ToString("0.######", CultureInfo.InvariantCulture) + ","
                     + longitude.ToString("0.######", CultureInfo.InvariantCulture)
                     + (string.IsNullOrEmpty(language) ? string.Empty : "&language=" + Uri.EscapeDataString(language))
                     + "&subscription-key=" + Uri.EscapeDataString(key);
        try
        {
            using HttpResponseMessage resp = await _http.GetAsync(url, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            await using Stream body = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            using JsonDocument doc = await JsonDocument.ParseAsync(body, cancellationToken: ct).ConfigureAwait(false);
            if (!doc.RootElement.TryGetProperty("addresses", out JsonElement adressen) || adressen.ValueKind != JsonValueKind.Array)
                return null;
            // The first entry with a non-blank streetName wins. Entries without an address object
            // are skipped.
            foreach (JsonElement eintrag in adressen.EnumerateArray())
            {
                if (!eintrag.TryGetProperty("address", out JsonElement adresse)) continue;
                if (adresse.TryGetProperty("streetName", out JsonElement strasse) && strasse.ValueKind == JsonValueKind.String
                    && !string.IsNullOrWhiteSpace(strasse.GetString()))
                    return strasse.GetString();
            }
            return null;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch
        {
            return null;
        }
    }
}
