using System.Diagnostics.CodeAnalysis;
using DorsaTia.App.Helpers;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Services;

/// <summary>
/// Offline downloads queue and background worker. Works out what to do in order to download a
/// region and forwards “now doing region X (k of N), Y MB done of Z MB” to IOfflineDownloadProgress
/// which shows the progress window.
///
/// Public strings:
/// - “OfflineMaps_ProgressDownloading”: single region. "{0}" = region name.
/// - “OfflineMaps_ProgressQueue”: used when the run has 2+ regions. {0} = name, {1} = idx, {2} = total.
/// - “OfflineMaps_ProgressLine”: progress line. {0} = name, {1} = done, {2} = total, {3} = pct.
/// </summary>
[SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
public sealed class OfflineDownloadService
{
    private readonly object _gate = new();
    private readonly Queue<string> _queue = new();
    // Remember queued/active region ids so Enqueue can dedupe, it prevents same region be double downloaded.
    private readonly HashSet<string> _known = new(StringComparer.Ordinal);

    private readonly ValhallaTileCatalog _routing;
    private readonly DisplayMapCatalog _display;
    private readonly IOfflineDownloadProgress _progress;
    private readonly Dictionary<string, OfflineDownloadScope> _scopes = new(StringComparer.Ordinal);

    /// <summary>
    /// Downloads one region; the regions of the queue run through it in sequence on a single background loop.
    /// </summary>
    private readonly Func<string, IProgress<(long, long)>, CancellationToken, Task<bool>> _downloadOne; // off Core dependencies so XUnit can inject fake downloader for tests.
    /// <summary>Raised whenever the queue or the active download changes.</summary>
    public event Action? StateChanged;
    /// <summary>Raised with region id, bytes done and bytes total when the progress percentage moves.</summary>
    public event Action<string, long, long>? ProgressChanged;
    private string? _currentRegionId;
    private CancellationTokenSource? _currentCts;
    private bool _pumpRunning;
    private int _runTotal;
    private int _runIndex;
    private string _currentPhase = "";

    /// <summary>A download is running right now.</summary>
    public bool IsBusy
    {
        get { lock (_gate) return _currentRegionId != null; }
    }

    public string? CurrentRegionId
    {
        get { lock (_gate) return _currentRegionId; }
    }

    /// <summary>Regions still queued</summary>
    public int QueueCount
    {
        get { lock (_gate) return _queue.Count; }
    }

    public OfflineDownloadService(ValhallaTileCatalog routing, DisplayMapCatalog display,
        IOfflineDownloadProgress? progress = null,
        Func<string, IProgress<(long, long)>, CancellationToken, Task<bool>>? downloadOverride = null)
    {
        _routing = routing;
        _display = display;
        _progress = progress ?? new ProgressInfoDownloadProgress();
        _downloadOne = downloadOverride ?? DownloadBothPacksAsync;
    }

    public bool IsQueuedOrActive(string regionId)
    {
        if (string.IsNullOrWhiteSpace(regionId))
            return false;

        lock (_gate)
        {
            return _known.Contains(regionId);
        }
    }
    public int QueuePosition(string regionId)
    {
        lock (_gate)
        {
            // 0 means downloading now, 1 is next in line, -1 means neither queued nor active.
            if (_currentRegionId == regionId)
                return 0;

            var i = 1;
            foreach (var q in _queue)
            {
                if (q == regionId)
                    return i;
                i++;
            }

            return -1;
        }
    }

    /// <summary>
    /// Queue a region for download. Returns false when it is already queued or active, or when nothing needs loading.
    /// </summary>
    public bool Enqueue(string regionId, OfflineDownloadScope scope = OfflineDownloadScope.MissingOnly)
    {
        if (string.IsNullOrWhiteSpace(regionId))
            return false;

        var startPump = false;
        lock (_gate)
        {
            if (_known.Contains(regionId))
                return false; // already queued or active, dedupe is intentional

            // Only queue the half still wanted: a display-only "missing" fetch must not grab the routing
            // pack, and Update must not reinstall the half that's fresh.
            var (loadRouting, loadDisplay) = PartsToLoad(regionId, scope);
            if (!loadRouting && !loadDisplay)
                return false; // everything is installed and fresh

            _scopes[regionId] = scope;
            _known.Add(regionId);
            _queue.Enqueue(regionId);
            // N counts every region added during this run, so a region queued mid-run shows as,
            // say, "3 of 4" rather than restarting the count.
            _runTotal++; // grow the (i of N) tally as items are added to the queue
            if (!_pumpRunning)
            {
                _pumpRunning = true;
                startPump = true;
            }
        }

        RaiseStateChanged();
        // Started outside the lock and not awaited; the pump runs until the queue drains. The
        // _pumpRunning flag set above keeps a second Enqueue from starting a parallel loop.
        if (startPump) PumpAsync();
        return true;
    }

    /// <summary> Queue several regions, skipping those already queued or active. </summary>
    public void EnqueueMany(IEnumerable<string> regionIds, OfflineDownloadScope scope = OfflineDownloadScope.MissingOnly)
    {
        if (regionIds == null)
            return;

        foreach (var id in regionIds)
            Enqueue(id, scope);
    }

    /// <summary>Drop every region still waiting in the queue and try to stop the active download.</summary>
    public void RequestCancelAll()
    {
        CancellationTokenSource? cts;
        lock (_gate)
        {
            // Queued regions are dropped, but the active one stays in _known so Enqueue still
            // rejects it until the pump's finally block removes it.
            _queue.Clear();  // so the finished item does not kick off the next download.
            _scopes.Clear();
            _known.Clear();
            if (_currentRegionId != null)
                _known.Add(_currentRegionId);
            cts = _currentCts;
        }

        // Cooperative cancel of the running download.
        try { cts?.Cancel(); } catch { }

        RaiseStateChanged();
    }

    /// <summary>
    /// Drop one region from the waiting queue and, if it's the region downloaded right now, cancel the running download.
    /// </summary>
    public bool RequestCancel(string regionId)
    {
        if (string.IsNullOrWhiteSpace(regionId))
            return false;

        CancellationTokenSource? outerCts = null;
        var cancelled = false;
        lock (_gate)
        {
            if (_currentRegionId == regionId)
            {
                // Let the running download wind down itself: the pump's
                // `finally` cleans up _scopes / _known, we just stop it.
                outerCts = _currentCts;
                cancelled = true;
            }
            else if (_known.Contains(regionId))
            {
                // Queue has no remove-by-value, so it is rebuilt without this id, keeping the
                // order of the rest.
                var keep = _queue.Where(q => q != regionId).ToList();
                _queue.Clear();
                foreach (var q in keep)
                    _queue.Enqueue(q);

                _known.Remove(regionId);
                _scopes.Remove(regionId);
                // Shrinks N so the "(k of N)" line stays right; guarded so a stray cancel never
                // drives it below zero.
                if (_runTotal > 0)
                    _runTotal--;
                cancelled = true;
            }
        }

        if (!cancelled)
            return false;

        try { outerCts?.Cancel(); } catch { }
        RaiseStateChanged();
        return true;
    }

    /// <summary>Cancel each region in turn.</summary>
    public void RequestCancelMany(IEnumerable<string> regionIds)
    {
        if (regionIds == null)
            return;

        foreach (var id in regionIds.ToList()) RequestCancel(id);
    }

    /// <summary>Notify whoever's listening to the service state change. The download window reads queue size, current region, and "IsBusy" directly.</summary>
    private void RaiseStateChanged()
    {
        StateChanged?.Invoke();
    }

    // ---------
    // Pump state to avoid two simultaneous downloads
    // ---------

    /// <summary>
    /// Background loop that takes one queue item at a time and runs it all the way to finish.
    /// Each item downloads the routing graph first, then the display map.
    /// </summary>
    private async Task PumpAsync()
    {
        var opened = false;
        while (true)
        {
            string? id;
            int idx, tot;
            string name;
            CancellationToken token;
            lock (_gate)
            {
                // Empty queue ends the run: clearing _pumpRunning under the same lock that Enqueue
                // checks means a region added right after this starts a new pump instead of being
                // stranded. The (k of N) tally restarts at zero for the next run.
                if (_queue.Count == 0)
                {
                    _pumpRunning = false;
                    _runTotal = 0;
                    _runIndex = 0;
                    break;
                }

                id = _queue.Dequeue();
                _runIndex++;
                idx = _runIndex;
                tot = _runTotal;
                // Only the pump sets _currentRegionId and only its finally clears it, so at most
                // one region is active at a time.
                _currentRegionId = id;
                // A fresh token source per item: cancelling one region never touches the token the
                // next queued region gets, and the finally block disposes this one once the item
                // ends.
                _currentCts = new CancellationTokenSource();
                token = _currentCts.Token;
            }

            RaiseStateChanged();
            name = ResolveName(id);
            // One window per download run: after the first item, report into the open window instead of reopening it.
            if (!opened)
            {
                _progress.Open(OpenText(name, idx, tot));
                opened = true;
            }
            else
            {
                _progress.Report(OpenText(name, idx, tot), 0);
            }

            bool freshDownload;
            // Read before the download because the finally block removes the scope; a region with
            // no recorded scope counts as MissingOnly.
            lock (_gate) freshDownload = ScopeOf(id) == OfflineDownloadScope.MissingOnly;
            var ok = false;
            try
            {
                ok = await _downloadOne(id, MakeProgress(id, name), token).ConfigureAwait(true);
            }
            catch
            {
                // swallow
            }
            finally
            {
                CancellationTokenSource? cts;
                lock (_gate)
                {
                    _scopes.Remove(id);
                    _known.Remove(id);
                    cts = _currentCts;
                    _currentCts = null;
                    _currentRegionId = null;
                }
                cts?.Dispose();

                // A successful download of a missing region that wasn't cancelled
                // makes that region the active one.
                if (ok && freshDownload && !token.IsCancellationRequested)
                    AutoActivate(id);

                RaiseStateChanged();
            }

            // Did the user press Cancel on the window?
            if (_progress.IsCancellationRequested)
            {
                // Throw away the items from the waiting line.
                RequestCancelAll();
            }
        }

        if (opened)
            _progress.Close();

        RaiseStateChanged();
    }
    // ───────────────────────────────────────────────────────────────────────
    // Progress and lines of text.
    // ───────────────────────────────────────────────────────────────────────

    private IProgress<(long,long)> MakeProgress(string id, string name)
    {
        var lastPct = -1;
        return new Progress<(long, long)>(t =>
        {
            if (_progress.IsCancellationRequested)
            {
                RequestCancelAll();
                return;
            }

            var (done, total) = t;
            // 100L keeps the multiply in long for multi-gigabyte totals; e.g. done 150 MB of 600
            // MB gives 25. With an unknown total (0) it stays at 0 rather than dividing by zero.
            var pct = total > 0 ? (int)Math.Clamp(100L * done / total, 0, 100) : 0;
            // Reports only when the whole percent changes, so a burst of byte callbacks doesn't
            // flood the window and the listeners.
            if (pct == lastPct)
                return;

            lastPct = pct;
            _progress.Report(LineText(name, done, total, pct), pct);
            try
            {
                ProgressChanged?.Invoke(id, done, total);
            }
            catch
            {
                // swallow
            }

            return;
        });
    }
    public string CurrentPhase
    {
        get { lock (_gate) return _currentPhase; }
    }
    private static string Loc(string key) => Localization.Loc.Instance[key];
    private static string OpenText(string name, int idx, int total) =>
        total <= 1 ? string.Format(Loc("OfflineMaps_ProgressDownloading"), name)
            : string.Format(Loc("OfflineMaps_ProgressQueue"), name, idx, total);
    private static string LineText(string name, long done, long total, int pct) =>
        string.Format(Loc("OfflineMaps_ProgressLine"), name,
            ViewModels.OfflineMapsViewModel.FormatSize(done),
            ViewModels.OfflineMapsViewModel.FormatSize(total), pct);

    /// <summary>
    /// After finished download, switch the Valhalla router route graph and map display palette to the new region.
    /// </summary>
    private void AutoActivate(string id)
    {
        // Each part switches only if the region is in that catalogue and is installed, so a region
        // with only one part installed changes only that one.
        if (RoutingRegion(id) is not null && _routing.IsInstalled(id))
            _routing.ActiveRegionId = id;

        if (DisplayRegion(id) is not null && _display.IsInstalled(id))
            _display.ActiveRegionId = id;
    }

    // Catalogue look up. Internally the download service records ids rather than full regions. Used when switching active region needs the full region object:
    private ValhallaRegion? RoutingRegion(string id) => _routing.Catalog.FirstOrDefault(r => r.Id == id);
    private DisplayMapRegion? DisplayRegion(string id) => _display.Catalog.FirstOrDefault(r => r.Id == id);
    private OfflineDownloadScope ScopeOf(string id) =>
        _scopes.TryGetValue(id, out var s) ? s : OfflineDownloadScope.MissingOnly;

    /// <summary>
    /// Selects which halves of the pack this download needs, for example:
    /// - The whole thing is missing — download it all.
    /// - Only the older half is stale; download that, keep the fresher half.
    /// </summary>
    public (bool Routing, bool Display) PartsToLoad(string id, OfflineDownloadScope scope)
    {
        var now = DateTime.UtcNow;
        var routingRegion = RoutingRegion(id);
        var displayRegion = DisplayRegion(id);
        var routing = OfflineDownloadPlan.Part(
            routingRegion is not null, routingRegion is not null && _routing.IsInstalled(id),
            routingRegion?.BuiltAtUtc, () => _routing.InstalledAtUtc(id), now);
        var display = OfflineDownloadPlan.Part(
            displayRegion is not null, displayRegion is not null && _display.IsInstalled(id),
            displayRegion?.BuiltAtUtc, () => _display.InstalledAtUtc(id), now);

        return (OfflineDownloadPlan.ShouldLoad(scope, routing),
            OfflineDownloadPlan.ShouldLoad(scope, display));
    }
    /// <summary>
    /// Picks the title for the item being downloaded: the name localized for the UI culture,
    /// falling back to the region's English name, and if the region is gone from the catalogue the raw id.
    /// </summary>
    private string ResolveName(string id)
    {
        var region = RoutingRegion(id);
        var displayRegion = DisplayRegion(id);
        var names = region?.Names ?? displayRegion?.Names;
        // Falls back to the raw id when neither catalogue lists the region.
        var english = region?.Name ?? displayRegion?.Name ?? id;
        return OfflineRegionName.Resolve(names, english);
    }

    /// <summary>
    /// Downloads the packs needed for a single region, routing graph first, then the display map.
    /// One combined progress is reported: bytes done and bytes total over both packs.
    /// </summary>
    /// <returns>
    /// <c>true</c> when every pack that needed loading downloaded successfully.
    /// </returns>
    private async Task<bool> DownloadBothPacksAsync(string id, IProgress<(long, long)> progress, CancellationToken ct)
    {
        ValhallaRegion? routingRegion;
        DisplayMapRegion? displayRegion;
        OfflineDownloadScope activeScope;
        lock (_gate) activeScope = ScopeOf(id);
        var (loadRouting, displayPending) = PartsToLoad(id, activeScope);

        long routingTotal, displayTotal;
        var routingDone = 0L;
        var displayDone = 0L;

        routingRegion = RoutingRegion(id);
        displayRegion = DisplayRegion(id);

        // Before the download starts, the total is the installed size when updating an existing
        // pack, or the catalogue estimate when missing; a part not being loaded adds 0 to the
        // combined total.
        routingTotal = !loadRouting ? 0L
            : _routing.IsInstalled(id) ? _routing.InstalledSizeBytes(id) : routingRegion.ApproxSizeBytes;
        displayTotal = !displayPending ? 0L
            : _display.IsInstalled(id) ? _display.InstalledSizeBytes(id) : displayRegion.ApproxSizeBytes;
        routingDone = 0L;
        displayDone = 0L;
        Report();

        var status = true;
        try
        {
            if (loadRouting)
            {
                lock (_gate) _currentPhase = "routing";
                // Totals are estimates until the download reports its real length.
                var p = new Progress<(long, long)>(t =>
                {
                    routingDone = t.Item1;
                    // A reported length of 0 means unknown, so the estimate is kept rather than
                    // dropping the total to zero.
                    if (t.Item2 > 0)
                        routingTotal = t.Item2;
                    Report();
                });

                var ok = await _routing.DownloadAsync(routingRegion, p, ct).ConfigureAwait(true);
                // One failed part makes the whole item report false, and then AutoActivate is
                // skipped.
                status &= ok;
                // Snap to the installed size once the pack is on disk.
                if (_routing.IsInstalled(id))
                    routingTotal = routingDone = _routing.InstalledSizeBytes(id);
            }

            // After a cancelled routing fetch the map part is skipped entirely.
            if (!ct.IsCancellationRequested && displayPending)
            {
                lock (_gate) _currentPhase = "map";
                var p = new Progress<(long, long)>(t =>
                {
                    displayDone = t.Item1;
                    if (t.Item2 > 0)
                        displayTotal = t.Item2;
                    Report();
                });

                var ok = await _display.DownloadAsync(displayRegion, p, ct).ConfigureAwait(true);
                status &= ok;
                if (_display.IsInstalled(id))
                    displayTotal = displayDone = _display.InstalledSizeBytes(id);
            }

            Report(); // final report
        }
        finally
        {
            // Cleared even when a download throws, so CurrentPhase never shows a stale phase after
            // the item ends.
            lock (_gate) _currentPhase = "";
        }

        return status;

        // Progress of both parts combined, e.g. 200 MB routing plus 50 of 100 MB map reports (250
        // MB, 300 MB).
        void Report() => progress!.Report((routingDone + displayDone, routingTotal + displayTotal));
    }
}
