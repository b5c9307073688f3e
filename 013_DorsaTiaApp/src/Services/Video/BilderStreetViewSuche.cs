/*
 * Fetches Street View pictures for a list of points and stores them as local JPEG files. For each
 * point, a local file larger than 1024 bytes is reused as it is. Otherwise a metadata request is
 * made first, and the image is only downloaded if the status is OK and the panorama differs from
 * the one checked just before. Images are written to a side file and then moved into place. The
 * license and key are read again for each point, and the license once more before each image
 * request. The counters and Abgebrochen live on the instance and are never reset.
 */
using System.Globalization;
using System.Text.Json;

using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Services.Video;

/// <summary>Ein Suchpunkt der Street-View-Suche.</summary>
public readonly record struct StreetViewSuchPunkt(double Latitude, double Longitude, int Heading);

/// <summary>Ein gefundenes Street-View-Bild mit Fundort, Blickrichtung und lokalem Dateinamen.</summary>
public sealed record StreetViewTreffer(string Datei, double Latitude, double Longitude,
    int Heading, string? PanoId);

/// <summary>
/// Street-View-Suche über die Google-REST-Schnittstelle. Erst die Metadaten-Anfrage klärt, ob
/// eine Aufnahme existiert; nur vorhandene Panoramen werden als Bild geholt
/// (<c>https://maps.googleapis.com/maps/api/streetview/metadata</c>).
///
/// Der Pro-Schutz gilt vor jedem Schritt: ohne Pro-Lizenz
/// oder ohne Schlüssel werden keine Google-Anfragen gestellt.
/// </summary>
public sealed class BilderStreetViewSuche
{
    /// <summary>
    /// A single client is shared by every instance created without its own handler.
    /// </summary>
    private static readonly HttpClient Gemeinsam = new()
    {
        Timeout = TimeSpan.FromSeconds(20),
    };

    private readonly HttpClient _http;
    private readonly Func<string?> _schluessel;
    private readonly Func<bool> _istPro;
    private readonly string _ordner;

    /// <summary>Anzahl ausgeführter Bild-Anfragen (Debug-Meldung und Tests).</summary>
    public int BildAbrufe { get; private set; }

    /// <summary>Anzahl ausgeführter Metadaten-Anfragen (Debug-Meldung und Tests).</summary>
    public int MetadatenAbrufe { get; private set; }

    /// <summary>True, sobald die Suche abgebrochen wurde.</summary>
    public bool Abgebrochen { get; private set; }

    public BilderStreetViewSuche(HttpMessageHandler? handler = null, Func<string?>? schluessel = null,
        Func<bool>? istPro = null, string? ordner = null)
    {
        // With a handler, for example in tests, the instance gets its own client; disposeHandler:
        // false leaves the handler owned by the caller.
        _http = handler == null ? Gemeinsam : new HttpClient(handler, disposeHandler: false) { Timeout = TimeSpan.FromSeconds(20) };
        // Both defaults are delegates that are called on every point, so a change to the key or
        // license takes effect during a running search.
        _schluessel = schluessel ?? new Func<string?>(() => MapApiKeys.Fuer(MapApiKeys.Dienst.GoogleMaps));
        _istPro = istPro ?? (() => ProFeatures.IsAllowedWithOwnKey(MapApiKeys.PersonalGoogleKey));
        _ordner = ordner ?? StandardOrdner;
    }

    /// <summary>Standardordner der heruntergeladenen Bilder (<c>&lt;Daten&gt;/VideoBilder/StreetView</c>).</summary>
    public static string StandardOrdner => Path.Combine(
        new DorsaTia.App.Platform.DesktopPlatformService().GetAppDataFolder(), "VideoBilder", "StreetView");

    /// <summary>
    /// Six decimals in invariant culture give a dot separator in any locale, e.g. 48.1 becomes
    /// "48.100000"; URLs and file names therefore match for the same point.
    /// </summary>
    internal static string F(double d) => d.ToString("0.000000", CultureInfo.InvariantCulture);

    /// <summary>Metadaten-Anfrage mit 50-m-Radius auf Außenaufnahmen.</summary>
    internal static string MetadatenAdresse(double lat, double lon, string key) =>
        $"https://maps.googleapis.com/maps/api/streetview/metadata?location={F(lat)},{F(lon)}"
        + $"&radius=50&source=outdoor&key={key}";

    /// <summary>Bild-Anfrage: 600×400, Blickfeld 120°, Nickwinkel 0.</summary>
    internal static string BildAdresse(double lat, double lon, int heading, string key) =>
        $"https://maps.googleapis.com/maps/api/streetview?size=600x400&location={F(lat)},{F(lon)}"
        + $"&fov=120&heading={heading}&pitch=0&radius=50&source=outdoor&key={key}";

    /// <summary>Dateiname nach Schema <c>sv_{lat}_{lon}_{heading}.jpg</c>; Minus wird zu <c>m</c>.</summary>
    internal static string Dateiname(double lat, double lon, int heading) =>
        $"sv_{F(lat)}_{F(lon)}_{heading}.jpg".Replace('-', 'm');

    /// <summary>
    /// Wertet die Antwort der Metadaten-Anfrage aus. Gibt <c>vorhanden</c>, die Panorama-ID
    /// (für den Duplikat-Abgleich) und die Position des Panoramas zurück.
    /// </summary>
    internal static (bool Vorhanden, string? PanoId, double? Lat, double? Lon) LeseMetadaten(string json)
    {
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            JsonElement root = doc.RootElement;
            // A missing status or any status other than OK counts as no picture found, just like
            // malformed JSON does.
            if (!root.TryGetProperty("status", out JsonElement status) ||
                status.GetString() != "OK") return (false, null, null, null);
            string? pano = root.TryGetProperty("pano_id", out JsonElement p) ? p.GetString() : null;
            double? lat = null, lon = null;
            if (root.TryGetProperty("location", out JsonElement loc))
            {
                if (loc.TryGetProperty("lat", out JsonElement la)) lat = la.GetDouble();
                if (loc.TryGetProperty("lng", out JsonElement lg)) lon = lg.GetDouble();
            }
            return (true, pano, lat, lon);
        }
        catch (JsonException)
        {
            return (false, null, null, null);
        }
    }

    /// <summary>
    /// Holt für jeden Punkt das Bild in dessen Blickrichtung, sofern eine Aufnahme existiert.
    /// Bereits geladene Bilder werden wiederverwendet; direkt aufeinanderfolgende gleiche
    /// Panoramen werden nur einmal geholt.
    /// </summary>
    public async Task<IReadOnlyList<StreetViewTreffer>> SucheAsync(
        IReadOnlyList<StreetViewSuchPunkt> punkte, IProgress<int>? fortschritt, CancellationToken ct)
    {
        var treffer = new List<StreetViewTreffer>();
        // Only updated after a successful metadata request; reusing a cached file leaves it
        // unchanged.
        string? letztesPano = null;
        // Runs outside the try, so a failure to create the folder ends the whole call with an
        // exception.
        Directory.CreateDirectory(_ordner);
        for (int i = 0; i < punkte.Count; i++)
        {
            // Checked before each point; breaking here skips the finally below, so this point is
            // not reported as progress.
            if (ct.IsCancellationRequested)
            {
                Abgebrochen = true;
                break;
            }
            // A missing license stops the whole search rather than skipping the point, and
            // Abgebrochen stays false.
            if (!_istPro())
            {
                DebugLog.Write("[Video] Street-View-Suche: keine Pro-Lizenz — abgebrochen.");
                break;
            }
            string? key = _schluessel();
            if (string.IsNullOrWhiteSpace(key))
            {
                DebugLog.Write("[Video] Street-View-Suche: kein Google-Schluessel.");
                break;
            }
            var punkt = punkte[i];
            try
            {
                string datei = Path.Combine(_ordner,
                    Dateiname(punkt.Latitude, punkt.Longitude, punkt.Heading));
                // A local file over 1024 bytes counts as a valid picture: it is returned with the
                // search point's position and no PanoId, with no network request.
                if (File.Exists(datei) && new FileInfo(datei).Length > 1024)
                {
                    treffer.Add(new StreetViewTreffer(datei, punkt.Latitude, punkt.Longitude,
                        punkt.Heading, null));
                    continue;
                }
                MetadatenAbrufe++;
                string meta = await _http.GetStringAsync(
                    MetadatenAdresse(punkt.Latitude, punkt.Longitude, key), ct).ConfigureAwait(false);
                var (vorhanden, pano, mlat, mlon) = LeseMetadaten(meta);
                if (!vorhanden) continue;
                // Points with panoramas X, X, Y fetch images only for the first and third points;
                // a null ID never matches, so it is always fetched.
                if (pano != null && pano == letztesPano) continue;
                // Set before the download, so the next point on the same panorama is skipped even
                // if this download fails or is too small.
                letztesPano = pano;
                if (!_istPro()) break;
                BildAbrufe++;
                var antwort = await _http.GetByteArrayAsync(
                    BildAdresse(punkt.Latitude, punkt.Longitude, punkt.Heading, key)).ConfigureAwait(false);
                // Responses under 1024 bytes are dropped, the same size limit the cache check
                // uses.
                if (antwort.Length < 1024) continue;
                string neben = datei + ".neu";
                await File.WriteAllBytesAsync(neben, antwort).ConfigureAwait(false);
                // The final name only ever points to a fully written file, because the cache check
                // above trusts any file of sufficient size.
                File.Move(neben, datei, overwrite: true);
                // The panorama position from the metadata is preferred over the search point.
                treffer.Add(new StreetViewTreffer(datei, mlat ?? punkt.Latitude, mlon ?? punkt.Longitude,
                    punkt.Heading, pano));
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only cancellation of ct gets here; other cancellations, such as the 20-second
                // timeout, go to the general catch and are logged.
                Abgebrochen = true;
                break;
            }
            catch (Exception ex)
            {
                // The index is logged 1-based and the loop goes on with the next point.
                DebugLog.Write($"[Video] Street-View-Abruf {i + 1}/{punkte.Count} fehlgeschlagen: {ex.Message}");
            }
            finally
            {
                // Also runs for continue and for the break at the second license check, but not
                // for the breaks before the try.
                fortschritt?.Report(i + 1);
            }
        }
        // The counts here are totals across all calls on this instance.
        DebugLog.Write($"[Video] Street-View-Suche: {punkte.Count} Punkte, {MetadatenAbrufe} Metadaten-, {BildAbrufe} Bildabrufe, {treffer.Count} Bilder.");
        return treffer;
    }
}
