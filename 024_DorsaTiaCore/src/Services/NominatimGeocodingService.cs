/*
 * Turns place names into coordinates and coordinates into addresses or country names by calling
 * the Nominatim search and reverse endpoints through one static HttpClient. SearchAsync maps up to
 * eight hits to GeocodingResult, ReverseAsync returns one address result or null, and
 * ReverseCountryNameAsync answers from a static cache keyed by 0.1° cells, sending requests one at
 * a time at least 1.1 seconds apart. Responses are deserialized into the private NominatimResult
 * and NominatimAddress records.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Services;

/// <summary>
/// Implementierung von <see cref="IGeocodingService"/> auf Basis von OpenStreetMap Nominatim.
/// Nutzt einen prozessweit gemeinsamen <see cref="HttpClient"/> mit
/// eigenem User-Agent gemäß den Nominatim-Nutzungsrichtlinien.
/// </summary>
/// <remarks>
/// Für <see cref="ReverseCountryNameAsync"/> sorgen ein prozesseigener Zwischenspeicher
/// (Zellen zu gerundeten 0,1°) plus eine serialisierte Warteschlange mit 1,1-s-Takt dafür,
/// dass höchstens eine Länder-Abfrage pro Sekunde gesendet wird.
/// </remarks>
public class NominatimGeocodingService : IGeocodingService
{
    /// <summary>
    /// Static so that all instances share one client and its User-Agent header, which goes out with
    /// every request.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        DefaultRequestHeaders = { { "User-Agent", "CalleLin/1.0 (https://www.callelin.example)" } }
    };

    public async Task<IReadOnlyList<GeocodingResult>> SearchAsync(string query, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return Array.Empty<GeocodingResult>();
        }

        // The query is escaped as a single parameter value; limit=8 caps the number of hits and
        // addressdetails=1 requests the address block.
        var url = $"https://nominatim.openstreetmap.org/search?q={Uri.EscapeDataString(query)}&format=jsonv2&limit=8&addressdetails=1";
        // No try/catch here: HTTP, JSON and number parsing errors reach the caller, unlike in the
        // two reverse methods.
        var results = await Http.GetFromJsonAsync<NominatimResult[]>(url, ct);

        if (results == null)
        {
            return Array.Empty<GeocodingResult>();
        }

        return results.Select(r =>
        {
            var location = new GeoLocation(
                double.Parse(r.Lat, CultureInfo.InvariantCulture),
                double.Parse(r.Lon, CultureInfo.InvariantCulture));

            BoundingBox? box = null;
            // Any other array length leaves the result without a bounding box.
            if (r.BoundingBox is { Length: 4 })
            {
                // Nominatim-Reihenfolge: [south, north, west, east] → unser [minLat, maxLat, minLon, maxLon]
                box = new BoundingBox(
                    new GeoLocation(
                        double.Parse(r.BoundingBox[0], CultureInfo.InvariantCulture),
                        double.Parse(r.BoundingBox[2], CultureInfo.InvariantCulture)),
                    new GeoLocation(
                        double.Parse(r.BoundingBox[1], CultureInfo.InvariantCulture),
                        double.Parse(r.BoundingBox[3], CultureInfo.InvariantCulture)));
            }

            return new GeocodingResult(r.DisplayName ?? "", location, r.Type ?? "", box);
        }).ToList();
    }

    public async Task<GeocodingResult?> ReverseAsync(double latitude, double longitude, CancellationToken ct = default)
    {
        var ci = CultureInfo.InvariantCulture;
        // Invariant formatting keeps the decimal point, e.g. 48.137 rather than 48,137 under a
        // German culture.
        var url = $"https://nominatim.openstreetmap.org/reverse?lat={latitude.ToString(ci)}&lon={longitude.ToString(ci)}&format=jsonv2&addressdetails=1";

        try
        {
            var result = await Http.GetFromJsonAsync<NominatimResult>(url, ct);
            if (result == null || string.IsNullOrEmpty(result.DisplayName))
            {
                return null;
            }

            var location = new GeoLocation(
                double.Parse(result.Lat, ci),
                double.Parse(result.Lon, ci));

            // Reverse results carry no bounding box; the address fields stay null when the
            // response has no address block.
            return new GeocodingResult(
                result.DisplayName ?? "",
                location,
                result.Type ?? "",
                null,
                result.Address?.CountryCode,
                result.Address?.Locality,
                result.Address?.Country);
        }
        catch
        {
            // Network, JSON and parse failures all end in null, so callers cannot tell a failure
            // from a missing result.
            return null;
        }
    }

    /// <summary>
    /// Static and shared by all instances, and entries are only ever added; every access takes a
    /// lock because Dictionary is not safe for concurrent writes.
    /// </summary>
    private static readonly Dictionary<(double Zelle0_1Lat, double Zelle0_1Lon), string?> LandZwischenspeicher = new();
    private static readonly SemaphoreSlim LandTor = new(1, 1);
    /// <summary>
    /// Start time of the previous country request; read and written only while LandTor is held.
    /// </summary>
    private static DateTime _letzteLandAbfrage = DateTime.MinValue;

    /// <summary>Länder-Name (Nominatim, englisch) eines Trackpunkts – gecacht und höchstens 1 Abfrage/s.</summary>
    public async Task<string?> ReverseCountryNameAsync(double latitude, double longitude, CancellationToken ct = default)
    {
        // Länder ändern sich praktisch nie innerhalb einer 0,1°-Zelle.
        var schluessel = (Zelle0_1Lat: Math.Round(latitude, 1), Zelle0_1Lon: Math.Round(longitude, 1));
        // Rounding maps e.g. 48.137, 11.58 to the cell (48.1, 11.6); a cached null also counts as
        // a hit, so a cell without a country is not asked again.
        lock (LandZwischenspeicher)
        {
            if (LandZwischenspeicher.TryGetValue(schluessel, out var bekannt))
            {
                return bekannt;
            }
        }

        var ci = CultureInfo.InvariantCulture;
        var url = $"https://nominatim.openstreetmap.org/reverse?lat={latitude.ToString(ci)}&lon={longitude.ToString(ci)}&format=jsonv2&addressdetails=1&zoom=3&accept-language=en";

        // LandTor admits one country request at a time, so the timestamp check below cannot race.
        await LandTor.WaitAsync(ct);
        try
        {
            // Throttle: if the last request started 300 ms ago, this one waits 800 ms; after 2 s
            // it is sent at once.
            var seit = DateTime.UtcNow - _letzteLandAbfrage;
            if (seit < TimeSpan.FromMilliseconds(1100))
            {
                await Task.Delay(TimeSpan.FromMilliseconds(1100) - seit, ct);
            }

            // The timestamp is set before sending, so even a failed request holds back the next
            // one.
            _letzteLandAbfrage = DateTime.UtcNow;
            var result = await Http.GetFromJsonAsync<NominatimResult>(url, ct);
            var land = result?.Address?.Country;
            // A null country is cached too; failures throw before this point and are not cached,
            // so that cell is queried again later.
            lock (LandZwischenspeicher)
            {
                LandZwischenspeicher[schluessel] = land;
            }

            return land;
        }
        catch
        {
            // eine fehlerhafte Antwort oder ein Abbruch darf nie zum Aufrufer durchschlagen
            return null;
        }
        finally
        {
            // Released in finally so a failed or cancelled request does not block later lookups.
            LandTor.Release();
        }
    }

    private record NominatimResult
    {
        [JsonPropertyName("display_name")]
        public string? DisplayName { get; init; }

        /// <summary>
        /// The default "0" keeps double.Parse from receiving null when lat or lon is missing.
        /// </summary>
        [JsonPropertyName("lat")]
        public string Lat { get; init; } = "0";

        [JsonPropertyName("lon")]
        public string Lon { get; init; } = "0";

        [JsonPropertyName("type")]
        public string? Type { get; init; }

        [JsonPropertyName("boundingbox")]
        public string[]? BoundingBox { get; init; }

        [JsonPropertyName("address")]
        public NominatimAddress? Address { get; init; }
    }

    private record NominatimAddress
    {
        [JsonPropertyName("country_code")]
        public string? CountryCode { get; init; }

        [JsonPropertyName("country")]
        public string? Country { get; init; }

        [JsonPropertyName("city")]
        public string? City { get; init; }

        [JsonPropertyName("town")]
        public string? Town { get; init; }

        [JsonPropertyName("village")]
        public string? Village { get; init; }

        [JsonPropertyName("municipality")]
        public string? Municipality { get; init; }

        /// <summary>Ortsname: erster nicht leerer Wert aus City → Town → Village → Municipality.</summary>
        public string? Locality =>
            !string.IsNullOrWhiteSpace(City) ? City
            : !string.IsNullOrWhiteSpace(Town) ? Town
            : !string.IsNullOrWhiteSpace(Village) ? Village
            : !string.IsNullOrWhiteSpace(Municipality) ? Municipality
            : null;
    }
}
