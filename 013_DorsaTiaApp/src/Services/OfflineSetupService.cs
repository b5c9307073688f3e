using System.Diagnostics;
using System.Net.Http;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Services;
using DorsaTia.Elevation;
using DorsaTia.Valhalla;
using DorsaTia.App.Helpers;
using DorsaTia.App.Maps;

namespace DorsaTia.App.Services;

/// <summary>
/// Installer-Backend: prüft Internet, ermittelt das Land der IP, schlägt
/// ein Offline-Paket vor und lädt ausgewählte Komponenten per Hintergrund-Download.
/// </summary>
public sealed class OfflineSetupService(
    DisplayMapCatalog display, ValhallaTileCatalog routing, ISettingsService settings)
{
    /// <summary>
    /// Percent is -1 when the total size is unknown (Total &lt;= 0), so listeners must not treat it
    /// as a real percentage.
    /// </summary>
    public sealed record SetupProgress(OfflineSetupItem Item, int Percent, long DoneBytes, long TotalBytes);

    /// <summary>
    /// Settings keys; DeclinedKeys stores component keys joined by ';', so a key containing ';'
    /// would be split apart on reading.
    /// </summary>
    public const string KeyDeclined = "OfflineSetupDeclined";
    public const string KeyNeverAsk = "OfflineSetupNeverAsk";

    /// <summary>Nie wieder von allein fragen.</summary>
    public bool NeverAskAgain
    {
        get => settings.Get<bool>(KeyNeverAsk, false);
        set { settings.Set(KeyNeverAsk, value); settings.Save(); }
    }

    /// <summary>Einmal abgelehnte Komponenten (Keys).</summary>
    public IReadOnlyCollection<string> DeclinedKeys =>
        (settings.Get<string>(KeyDeclined, "") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Replaces the whole stored list rather than adding to it, so callers must pass every key that
    /// should stay declined.
    /// </summary>
    public void RememberDeclined(IEnumerable<string> keys)
    {
        settings.Set(KeyDeclined, string.Join(";", keys.Distinct()));
        settings.Save();
    }

    // Eigener, kurzer Timeout.
    private static readonly HttpClient _probe = new() { Timeout = TimeSpan.FromSeconds(8) };

    /// <summary>
    /// Internet erreichbar? Nicht nur „Adapter aktiv“, sondern ein Mini-HEAD auf
    /// den Karten-Server – lebt der nicht, ist der Nutzer faktisch offline.
    /// </summary>
    public async Task<bool> IsInternetAvailableAsync(CancellationToken ct = default)
    {
        try
        {
            // Cheap local check first: with no active adapter the HEAD request and its 8-second
            // timeout are skipped.
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()) return false;
            using var req = new HttpRequestMessage(HttpMethod.Head, display.BaseUrl + "/map-index.json");
            // Only headers are read; any non-success status counts as offline, and any exception,
            // including cancellation, also yields false.
            using var resp = await _probe.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    /// <summary>Schon installiert?</summary>
    public bool IsInstalled(OfflineSetupItemKind kind, string? regionId) => kind switch
    {
        OfflineSetupItemKind.Region => regionId != null && display.IsInstalled(regionId) && routing.IsInstalled(regionId),
        OfflineSetupItemKind.WorldMap => display.IsInstalled("world"),
        OfflineSetupItemKind.CurvyData => display.IsInstalled("curvy"),
        OfflineSetupItemKind.HillshadeData => OfflineHillshadeTileSource.InstalledPath(display) != null,
        OfflineSetupItemKind.ElevationData => ElevationDataConfiguration.IsElevationDataValid,
        _ => true, // Hinweise tun nichts – gelten immer als „vorhanden“
    };

    /// <summary>
    /// Estimates for the plan only; a region sums display and routing sizes, and an id missing from
    /// a catalog counts as 0. The fixed numbers for curvy, hillshade and elevation are not read
    /// from any catalog.
    /// </summary>
    private long SizeOf(OfflineSetupItemKind kind, string? regionId) => kind switch
    {
        OfflineSetupItemKind.Region => (display.Catalog.FirstOrDefault(r => r.Id == regionId)?.ApproxSizeBytes ?? 0)
            + (routing.Catalog.FirstOrDefault(r => r.Id == regionId)?.ApproxSizeBytes ?? 0),
        OfflineSetupItemKind.WorldMap => display.Catalog.FirstOrDefault(r => r.Id == "world")?.ApproxSizeBytes ?? 0,
        OfflineSetupItemKind.CurvyData => 377_487_360L,
        OfflineSetupItemKind.HillshadeData => 374_341_632L,
        OfflineSetupItemKind.ElevationData => 477_102_080L,
        _ => 0,
    };

    /// <summary>
    /// Baut den Vorschlag: Land der IP (oder der übergebene Standort, falls gesetzt) →
    /// Region samt Namen. Holt vorher den aktuellen Karten-Katalog.
    /// </summary>
    public async Task<IReadOnlyList<OfflineSetupItem>> BuildPlanAsync(
        double? centerLon = null, double? centerLat = null, CancellationToken ct = default)
    {
        // frischer Katalog – best-effort (Nutzer ist evtl. offline): alter/kein Katalog reicht sonst
        try { await display.RefreshCatalogAsync(ct); } catch { }
        // Failures are swallowed, so the plan below may be built from an older or empty catalog.
        try { await routing.RefreshCatalogAsync(ct); } catch { }

        string? regionId;
        // A location is only used when both coordinates are set; the filter keeps region ids that
        // neither catalog offers.
        if (centerLon is { } lon && centerLat is { } lat)
            regionId = OfflineSetupPlanner.RegionIdAt(OfflineBoundsAsset.Load(), lon, lat,
                id => display.Catalog.Any(r => r.Id == id) || routing.Catalog.Any(r => r.Id == id));
        else
        {
            // ohne Standort: Versuch über die IP
            var country = await IpGeolocator.TryGetCountryCodeAsync(ct);
            // Country may be unknown here, so regionId can end up null and the plan then has no
            // region.
            regionId = OfflineSetupPlanner.RegionIdForCountry(country);
        }

        // Falls back to the raw id when the display catalog lacks the region, e.g. when it exists
        // only for routing.
        var name = regionId == null ? null : display.Catalog.FirstOrDefault(r => r.Id == regionId)?.Name ?? regionId;
        // IsInstalled and SizeOf are passed as delegates so the planner can query them per item.
        return OfflineSetupPlanner.BuildPlan(regionId, name, IsInstalled, SizeOf);
    }

    /// <summary>Curvy-Datensatz-Update prüfen.</summary>
    public Task<CurvyUpdateResult> CheckCurvyUpdateAsync(CancellationToken ct)
        => display.CheckCurvyUpdateAsync(ct);

    /// <summary>
    /// Lädt die gewählten Komponenten nacheinander und meldet je Komponente den Fortschritt.
    /// Gibt die erfolgreich geladenen Komponenten zurück –
    /// abgebrochene Downloads (Cancel) kommen so nicht als „fertig“ zurück.
    /// </summary>
    public async Task<IReadOnlyList<OfflineSetupItem>> RunAsync(
        IEnumerable<OfflineSetupItem> items, IProgress<SetupProgress>? progress, CancellationToken ct,
        bool ersetzen = false)
    {
        var done = new List<OfflineSetupItem>();
        foreach (var item in items)
        {
            // Checked before each item; a cancelled run returns what finished so far instead of
            // throwing.
            if (ct.IsCancellationRequested) break;

            // Übersprungene (schon vorhandene) Komponenten gelten als fertig –
            // außer bei „Ersetzen“ (dann kommen auch vorhandene frisch herunter).
            if (!ersetzen && IsInstalled(item.Kind, item.RegionId))
            {
                done.Add(item);
                continue;
            }

            // Wraps per-item progress; the percentage is computed in long, so Done * 100 cannot
            // overflow int first. Example: 150 of 600 bytes gives 25.
            var p = new Progress<(long Done, long Total)>(r => progress?.Report(
                new SetupProgress(item, r.Total > 0 ? (int)(r.Done * 100 / r.Total) : -1, r.Done, r.Total)));

            bool ok;
            // Cancellation stops the whole loop; any other failure only drops this item and the
            // loop moves on to the next one.
            try { ok = await DownloadItemAsync(item, p, ct); }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineSetup: '{item.Key}' fehlgeschlagen: {ex.Message}");
                ok = false;
            }
            if (ok) done.Add(item);
        }
        return done;
    }

    private async Task<bool> DownloadItemAsync(OfflineSetupItem item, IProgress<(long, long)> progress, CancellationToken ct)
    {
        switch (item.Kind)
        {
            case OfflineSetupItemKind.Region:
            {
                // Land-Sets haben zwei gleichnamige Komponenten (Anzeige + Routing) – beide laden, dann
                // für Routing/Navigation aktivieren.
                bool okDisplay = true, okRouting = true;
                var dr = display.Catalog.FirstOrDefault(r => r.Id == item.RegionId);
                // Each half is downloaded only if listed and missing, so a region present in just
                // one catalog can still succeed.
                if (dr is not null && !display.IsInstalled(item.RegionId!))
                    okDisplay = await display.DownloadAsync(dr, progress, ct);
                var rr = routing.Catalog.FirstOrDefault(r => r.Id == item.RegionId);
                if (rr is not null && !routing.IsInstalled(item.RegionId!))
                    okRouting = await routing.DownloadAsync(rr, progress, ct);
                // Activation happens only after both halves succeed, so a half-finished region
                // never becomes active.
                if (okDisplay && okRouting)
                {
                    // Nur aktivieren, was wirklich da ist.
                    try
                    {
                        // Activation failures are logged but do not turn a successful download
                        // into a failure.
                        if (display.IsInstalled(item.RegionId!)) display.ActiveRegionId = item.RegionId!;
                        if (routing.IsInstalled(item.RegionId!)) routing.ActiveRegionId = item.RegionId!;
                    }
                    catch (Exception ex) { Trace.WriteLine($"OfflineSetup: Region '{item.RegionId}' nicht aktivierbar: {ex.Message}"); }
                }
                return (dr is not null || rr is not null) && okDisplay && okRouting;
            }
            case OfflineSetupItemKind.WorldMap:
            {
                var wr = display.Catalog.FirstOrDefault(r => r.Id == "world");
                // A missing world entry in the catalog means failure, not success.
                return wr != null && await display.DownloadAsync(wr, progress, ct);
            }
            case OfflineSetupItemKind.CurvyData:
            {
                // Size 0 here; the fixed estimate only appears in SizeOf. The id "curvy" matches
                // the IsInstalled check.
                var curvy = new DisplayMapRegion("curvy", item.DisplayName, display.CurvyPackageUrl, 0);
                return await display.DownloadAsync(curvy, progress, ct);
            }
            case OfflineSetupItemKind.HillshadeData:
            {
                // Built from BaseUrl rather than looked up in the catalog.
                var relief = new DisplayMapRegion("hillshade", item.DisplayName,
                    display.BaseUrl + "/hillshade/map.pmtiles", 0);
                return await display.DownloadAsync(relief, progress, ct);
            }
            case OfflineSetupItemKind.ElevationData:
                // The helper reports no result itself, so success is checked afterwards through
                // IsElevationDataValid.
                await AzureStorageHelper.DownloadElevationDataToAsync(ElevationDataConfiguration.DownloadURL, progress, ct);
                // Erfolg nur melden, wenn die Datei wirklich gültig da ist
                return ElevationDataConfiguration.IsElevationDataValid;
            default:
                return false;
        }
    }
}
