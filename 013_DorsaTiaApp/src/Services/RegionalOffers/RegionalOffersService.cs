using System.Text;
using DorsaTia.App.Platform;
using DorsaTia.Core.Helpers;
using Newtonsoft.Json;

namespace DorsaTia.App.Services.RegionalOffers;

/// <summary>
/// Der Regionalangebots-Dienst. Die Angebote kommen von Azure (Cache-Datei)
/// sowie die manuell angelegten Angebote aus CustomRegions.json — eigene
/// Angebote stehen oben, ein gleiches Azure-Angebot (Abstand ≤ 10 m) entfällt.
/// Im Offline-Modus wird die Liste gar nicht geöffnet.
/// </summary>
public sealed class RegionalOffersService
{
    internal const string OffersUrl =
        "https://offers-storage.example/offers/RegionalOffers.json"
        + "?se=2031-10-05T00%3A00Z&sp=r&spr=https&sv=2026-02-06&sr=f"
        + "&sig=YOUR_SAS_SIGNATURE";

    public const string ServerFileName = "RegionalOffers.json";
    public const string CustomFileName = "CustomRegions.json";
    private readonly object _gate = new();
    private List<RegionalOffer> _offers = new();
    static RegionalOffersService? _current;
    /// <summary>
    /// Created lazily on first use without a lock; tests build their own instance with their own
    /// paths.
    /// </summary>
    public static RegionalOffersService Current => _current ??=
        new(
            cacheFile: Path.Combine(
                Path.GetTempPath(), "DorsaTia-Mac", ServerFileName),
            customFile: Path.Combine(
                new DesktopPlatformService().GetAppDataFolder(), "Regions", CustomFileName));

    public string CacheFile { get; }
    public string CustomFile { get; }

    /// <summary>
    /// Downloader — in der App der Azure-Abruf, im Test ersetzbar.
    /// </summary>
    public Func<CancellationToken, Task<string?>> Downloader { get; set; }

    public Random Random { get; set; } = new();

    /// <summary>
    /// Eigene + Azure-Angebote (gemergt). Nach OpenAsync mindestens 
    /// CustomRegions.json + Cache.
    /// </summary>
    public IReadOnlyList<RegionalOffer> Offers
    {
        // A copy under the lock, so callers can enumerate while Refresh or Save replace or edit
        // the list.
        get { lock (_gate) return _offers.ToList(); }
    }

    /// <summary>
    /// Geöffnet (nach erfolgreichem OpenAsync).
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Die Liste ist wieder geöffnet, neu gemergt oder mit 
    /// eigenen Angebotseinträgen aktualisiert — Region-Einstellungsseite nachladen.
    /// </summary>
    public event EventHandler? OffersChanged;

    public RegionalOffersService(string cacheFile, string customFile)
    {
        CacheFile = cacheFile;
        CustomFile = customFile;
        Downloader = DownloadFromAzureAsync;
    }

    /// <summary>
    /// Öffnet die Liste — nicht im Offline-Modus. CustomRegions.json lesen
    /// und die Azure-Angebote aus dem Cache (solange frisch) oder per
    /// Downloader holen.
    /// </summary>
    public async Task OpenAsync(
        bool isOfflineModeActive,
        CancellationToken ct = default)
    {
        // A second call does nothing once open; after Close it loads everything again.
        if (isOfflineModeActive || IsOpen)
            return;

        try
        {
            var custom = ReadCustomOffers();
            var server = await GetServerOffersAsync(forceDownload: false, ct)
                .ConfigureAwait(false);

            lock (_gate)
                _offers = RegionalOfferLogic.Merge(custom, server);

            // Reads through Offers to get a copy instead of the shared list outside the lock.
            foreach (var o in Offers)
                DebugLog.Write($"[RegionalOffers] {o}");

            IsOpen = true;
            OffersChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // On failure IsOpen stays false and the list is unchanged, so a later call tries
            // again.
            DebugLog.Write($"[RegionalOffers] Open failed: {ex}");
        }
    }

    /// <summary>
    /// Manuell aktualisieren — immer frisch von Azure ziehen, am Erfolg
    /// stehen die eigenen (zwischenzeitlich angelegten) Angebote obenan.
    /// </summary>
    public async Task<bool> RefreshAsync(CancellationToken ct = default)
    {
        if (!IsOpen)
            return false;

        try
        {
            var server = await GetServerOffersAsync(
                    forceDownload: true, ct)
                .ConfigureAwait(false);
            // An empty or failed download keeps the current list instead of dropping every server
            // offer.
            if (server is not { Count: > 0 })
                return false;

            lock (_gate)
            {
                // Custom offers come from memory, not from the file, so unsaved edits survive the
                // refresh.
                var custom = _offers.Where(o => o.IsCustom).ToList();
                _offers = RegionalOfferLogic.Merge(custom, server);
            }

            OffersChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[RegionalOffers] Refresh failed: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Clears only the flag; the list stays in memory and is merged again on the next OpenAsync.
    /// </summary>
    public void Close()
    {
        IsOpen = false;
    }

    public RegionalOffer? FindMatchingOffer(string? isoCode, double lat, double lon)
    {
        if (!IsOpen)
            return null;

        return RegionalOfferLogic.FindMatchingOffer(Offers, isoCode, lat, lon, Random);
    }

    /// <summary>
    /// Die eigenen Angebote in CustomRegions.json speichern; eine leere
    /// Liste löscht die Datei.
    /// </summary>
    public void SaveCustomOffers(IReadOnlyList<RegionalOffer> customOffers)
    {
        // The file is deleted first, so an empty list leaves no file behind.
        if (File.Exists(CustomFile))
            File.Delete(CustomFile);

        lock (_gate)
        {
            // Contains compares references, so only instances passed in here survive as custom
            // offers.
            _offers.RemoveAll(o => o.IsCustom && !customOffers.Contains(o));
            foreach (var offer in customOffers) offer.IsCustom = true;

            if (customOffers.Count > 0)
            {
                // Custom offers are put at the end, not at the front; the next Merge restores the
                // order.
                _offers.RemoveAll(o => o.IsCustom);
                _offers.AddRange(customOffers);
            }
        }

        if (customOffers.Count > 0)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CustomFile)!);
            File.WriteAllText(
                CustomFile,
                RegionalOfferLogic.Serialize(customOffers),
                new UTF8Encoding(true));
        }
        
        OffersChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// CustomRegions.json lesen — fehlt die Datei oder ist sie unlesbar,
    /// ist die Liste leer. 
    /// </summary>
    public List<RegionalOffer> ReadCustomOffers()
    {
        try
        {
            if (!File.Exists(CustomFile))
                return new();
            // A parse error is caught below, and the user's offers then count as empty.
            return RegionalOfferLogic.Parse(File.ReadAllText(CustomFile));
        }
        catch (Exception ex)
        {
            DebugLog.Write("[RegionalOffers] CustomRegions.json unlesbar: " + ex.Message);
            return new();
        }
    }

    private async Task<List<RegionalOffer>?> GetServerOffersAsync(
        bool forceDownload,
        CancellationToken ct)
    {
        // The file's last write time counts as its creation time, so every download rewrites the
        // file and starts a new week.
        DateTime? cacheCreated = File.Exists(CacheFile)
            ? File.GetLastWriteTime(CacheFile) : null;

        if (RegionalOfferLogic.IsCacheFresh(cacheCreated, DateTime.Today, forceDownload))
        {
            var cached = RegionalOfferLogic.Parse(
                await File.ReadAllTextAsync(CacheFile, ct).ConfigureAwait(false));
            // A fresh but empty or unparseable cache falls through to a download.
            if (cached.Count > 0)
                return cached;
        }

        var json = await Downloader(ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(json))
        {
            // Fallback: Download fehlgeschlagen — vorhandene Cache-Datei verwenden
            return File.Exists(CacheFile)
                ? RegionalOfferLogic.Parse(await File.ReadAllTextAsync(CacheFile, ct).ConfigureAwait(false))
                : null;
        }

        // Parsing before writing means invalid JSON throws before it can replace the old cache
        // file.
        var parsed = RegionalOfferLogic.Parse(json);

        // Cache-Datei schreiben; ein unlesbarer Download wirft schon in
        // RegionalOfferLogic.Parse, die alte Cache-Datei bleibt dann erhalten.
        Directory.CreateDirectory(Path.GetDirectoryName(CacheFile)!);
        await File.WriteAllTextAsync(CacheFile, json, ct).ConfigureAwait(false);

        return parsed;
    }

    static async Task<string?> DownloadFromAzureAsync(CancellationToken ct)
    {
        try
        {
            // One client per call with a 30-second timeout; cancelling through ct also ends the
            // request.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            using var resp = await http.GetAsync(OffersUrl, ct)
                .ConfigureAwait(false);

            if (!resp.IsSuccessStatusCode)
            {
                // Abgelaufenes SAS-Token oder Serverfehler — die App arbeitet
                // dann mit dem alten Cache oder ohne Angebote.
                DebugLog.Write($"[RegionalOffers] Abruf abgelehnt: "
                    + $"HTTP {(int)resp.StatusCode} (SAS abgelaufen?) — keine Angebote.");
                return null;
            }

            return await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[RegionalOffers] Download fehlgeschlagen: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Protokolliert den Werbelink-Klick … im (nicht awaitenden) Hintergrund.
    /// </summary>
    public static void ReportAdClick(string? url, string? licenseKey, string? isoCode, bool isOffline)
    {
        if (isOffline)
            return;

        // Only the hash of the license key is sent; with no key no click is reported.
        var key = RegionalOfferLogic.Sha1Hex(licenseKey);
        if (string.IsNullOrEmpty(key))
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                var inner = JsonConvert.SerializeObject(
                    new
                    {
                        ApiKey = 1,
                        LicenseKey = key,
                        Url = url,
                        ISOCode = isoCode
                    });
                // The object is serialized twice, so the body is a JSON string containing JSON,
                // not an object.
                var body = JsonConvert.SerializeObject(inner);

                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                var resp = await http.PostAsync(
                        "https://ads-backend.example/api/adclick/", content)
                    .ConfigureAwait(false);

                // Any status is only logged; there is no retry.
                DebugLog.Write($"[RegionalOffers] adclick → {(int)resp.StatusCode}");
            }
            catch (Exception ex)
            {
                DebugLog.Write("[RegionalOffers] adclick fehlgeschlagen: " + ex.Message);
            }
        });
    }
}
