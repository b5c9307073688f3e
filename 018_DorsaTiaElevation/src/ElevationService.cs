/*
 * Looks up elevations for lists of coordinates. When the local ETOPO file exists it is read in
 * parallel through TiffElevationReader; if that throws, the lookup falls back to the web in
 * batches of 100, trying Open-Meteo first and then Open-Elevation for each batch. Every result
 * list has the same length and order as the input, with null where no source gave a value. The
 * single-point, point-filling and enrich methods all build on GetElevationsAsync or the local
 * reader.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Elevation;

public class ElevationService
{
    /// <summary>
    /// One static client is shared by all instances and calls; the 30-second timeout applies per
    /// request, and timeouts or network errors become exceptions that the two query methods turn
    /// into null.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        DefaultRequestHeaders = { { "User-Agent", "CalleLin/1.0" } },
        Timeout = TimeSpan.FromSeconds(30)
    };

    private const string OpenMeteoUrl = "https://api.open-meteo.com/v1/elevation";
    private const string OpenElevationUrl = "https://api.open-elevation.com/api/v1/lookup";
    /// <summary>
    /// Example: 250 locations give batches starting at 0, 100 and 200, holding 100, 100 and 50
    /// locations.
    /// </summary>
    private const int BatchSize = 100;

    /// <summary>
    /// Shared instance for callers that use the service as a singleton.
    /// </summary>
    public static ElevationService Instance { get; } = new();

    /// <summary>
    /// Height from the local ETOPO file (in steep terrain the highest neighbouring pixel); null
    /// without a valid local file or outside its area.
    /// </summary>
    public double? TryGetElevationSmart(double latitude, double longitude)
    {
        // The try below also covers open and header errors, such as a big-endian file, which then
        // yield null instead of an exception.
        if (!ElevationDataConfiguration.IsElevationDataValid) return null;
        try
        {
            using var reader = new TiffElevationReader(ElevationDataConfiguration.ElevationDataFilePath);
            return reader.GetElevationSmart(latitude, longitude);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Sets the elevation of each point from the local ETOPO file; points the file has no value
    /// for keep theirs.
    /// </summary>
    public void FillElevations(IEnumerable<GpxPoint> points)
    {
        // Materialised once so that the index of each value lines up with the point it came from.
        var list = points.ToList();
        if (list.Count == 0 || !ElevationDataConfiguration.IsElevationDataValid) return;

        var values = FillFromLocalTiff(list.Select(p => new GeoLocation(p.Latitude, p.Longitude)).ToList());
        for (var i = 0; i < list.Count; i++)
        {
            // Points with no local value keep their previous elevation; ocean depths arrive here
            // already clamped to 0.
            if (values[i].HasValue) list[i].Elevation = values[i];
        }
    }

    public async Task<double?> GetElevationAsync(GeoLocation location, CancellationToken cancellationToken = default)
    {
        var result = await GetElevationsAsync([location], cancellationToken);
        return result.FirstOrDefault();
    }

    public async Task<IReadOnlyList<double?>> GetElevationsAsync(
        IReadOnlyList<GeoLocation> locations,
        CancellationToken cancellationToken = default)
    {
        // Empty input returns at once, without touching the file or the network.
        if (locations.Count == 0) return [];

        // Wenn das lokale ETOPO-TIFF vorhanden ist: lokaler Lookup.
        // Schlägt er fehl, wird auf die Web-API zurückgegriffen.
        if (ElevationDataConfiguration.IsElevationDataValid)
        {
            try
            {
                // Any exception from the local lookup is swallowed here, and control continues to
                // the web path below.
                return await Task.Run(() => FillFromLocalTiff(locations), cancellationToken);
            }
            catch
            {
            }
        }

        // Web-API-Fallback (Open-Meteo, dann Open-Elevation mit 100er-Batches).
        var allResults = new double?[locations.Count];
        for (var batch = 0; batch < locations.Count; batch += BatchSize)
        {
            var chunk = locations.Skip(batch).Take(BatchSize).ToList();

            // A null from Open-Meteo (error, non-success status or empty list) sends the same
            // chunk to Open-Elevation.
            var chunkResult = await QueryOpenMeteoAsync(chunk, cancellationToken)
                              ?? await QueryOpenElevationAsync(chunk, cancellationToken);

            if (chunkResult is not null)
            {
                // The Min guards against a service returning a different number of values; adding
                // the batch start maps chunk positions back to input positions.
                for (var i = 0; i < Math.Min(chunkResult.Count, chunk.Count); i++)
                    allResults[batch + i] = chunkResult[i];
            }
        }
        // A chunk where both services failed leaves its slots null.
        return allResults;
    }

    /// <summary>
    /// Lokales TIFF (via <see cref="TiffElevationReader"/> + Parallel.ForEach).
    /// Negative Höhen (Ozean) werden als `0` geliefert.
    /// </summary>
    private static IReadOnlyList<double?> FillFromLocalTiff(IReadOnlyList<GeoLocation> locations)
    {
        var results = new double?[locations.Count];
        // Pro Worker-Thread eine eigene Reader-Instanz: BinaryReader ist nicht thread-safe,
        // ohne eigene Instanz wäre der Read-Cursor korrumpiert.
        Parallel.ForEach(
            Partitioner.Create(0, locations.Count, 16),
            () => new TiffElevationReader(ElevationDataConfiguration.ElevationDataFilePath),
            (range, _, localReader) =>
            {
                // Each partition covers up to 16 consecutive indices and uses its own reader,
                // created by the init delegate and disposed by the final delegate.
                for (var i = range.Item1; i < range.Item2; i++)
                {
                    var elev = localReader.GetElevation(locations[i].Latitude, locations[i].Longitude);
                    // Example: -35.2 becomes 0, while 12.3 stays 12.3; indices without a value
                    // stay null.
                    if (elev.HasValue) results[i] = elev.Value > 0 ? elev.Value : 0;
                }
                return localReader;
            },
            localReader => localReader.Dispose());

        // Each index is written by exactly one partition, so the shared array needs no lock.
        return results;
    }

    private static async Task<IReadOnlyList<double?>?> QueryOpenMeteoAsync(
        IReadOnlyList<GeoLocation> chunk, CancellationToken ct)
    {
        try
        {
            var ci = CultureInfo.InvariantCulture;
            // Invariant culture keeps the decimal point a dot, because commas separate the list;
            // 47.25 becomes "47.250000".
            var lats = string.Join(",", chunk.Select(l => l.Latitude.ToString("F6", ci)));
            var lons = string.Join(",", chunk.Select(l => l.Longitude.ToString("F6", ci)));

            var url = $"{OpenMeteoUrl}?latitude={lats}&longitude={lons}";
            var response = await Http.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode) return null;

            var data = await response.Content.ReadFromJsonAsync<OpenMeteoResponse>(ct);
            // An empty elevation list is treated as failure so that the caller tries the other
            // service.
            if (data?.Elevation is null || data.Elevation.Count == 0) return null;

            // Values are taken in response order and assumed to match the request order.
            return data.Elevation.Select(e => (double?)e).ToList();
        }
        catch { return null; }
    }

    private static async Task<IReadOnlyList<double?>?> QueryOpenElevationAsync(
        IReadOnlyList<GeoLocation> chunk, CancellationToken ct)
    {
        try
        {
            // Anonymous objects serialise with exactly these lowercase property names as the JSON
            // keys.
            var requestLocations = chunk.Select(l => new { latitude = l.Latitude, longitude = l.Longitude }).ToList();
            var json = JsonSerializer.Serialize(new { locations = requestLocations });
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await Http.PostAsync(OpenElevationUrl, content, ct);
            if (!response.IsSuccessStatusCode) return null;

            var data = await response.Content.ReadFromJsonAsync<OpenElevationResponse>(ct);
            if (data?.Results is null) return null;

            // Only the elevation of each result is used; its position in the list decides which
            // point it belongs to.
            return data.Results.Select(r => (double?)r.Elevation).ToList();
        }
        catch { return null; }
    }

    public async Task<IReadOnlyList<GeoLocation>> EnrichWithElevation(
        IReadOnlyList<GeoLocation> points,
        CancellationToken cancellationToken = default)
    {
        var elevations = await GetElevationsAsync(points, cancellationToken);

        // Where the lookup returned null, the point keeps its existing altitude.
        return points.Select((p, i) => new GeoLocation(
            p.Latitude, p.Longitude, elevations[i] ?? p.Altitude)).ToList();
    }
}

/// <summary>
/// Maps the Open-Meteo reply, whose "elevation" array holds one value per requested coordinate.
/// </summary>
internal record OpenMeteoResponse
{
    [JsonPropertyName("elevation")]
    public List<double>? Elevation { get; init; }
}

internal record OpenElevationResponse
{
    [JsonPropertyName("results")]
    public List<OpenElevationResult>? Results { get; init; }
}

internal record OpenElevationResult
{
    [JsonPropertyName("elevation")]
    public double Elevation { get; init; }

    [JsonPropertyName("latitude")]
    public double Latitude { get; init; }

    [JsonPropertyName("longitude")]
    public double Longitude { get; init; }
}
