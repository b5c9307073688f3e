/*
 * Merges the routing-tile catalog and the display-map catalog into one name-sorted list of rows
 * keyed by region id, adds rows for regions installed locally but absent from either catalog, and
 * filters that list by search text. Row actions and the bulk commands queue work on an optional
 * download coordinator. After any change, NotifyChanged refreshes each row, then the status line,
 * the bulk-series state and the summary properties, and finally raises MapsChanged. Confirmation
 * and message dialogs are host-supplied delegates; when a confirmation delegate is unset, the
 * request counts as confirmed.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.ViewModels;

/// <summary>Offline maps panel: routing and display catalogs merged into rows, plus bulk actions.</summary>
public partial class OfflineMapsViewModel : ViewModelBase
{
    private readonly ValhallaTileCatalog _routing;
    private readonly DisplayMapCatalog _display;
    /// <summary>
    /// Optional: without it StartDownload queues nothing, the bulk series commands stay disabled
    /// through CanSeries, and ReportProgress passes an empty phase.
    /// </summary>
    private readonly OfflineDownloadService? _coordinator;
    private readonly Func<bool> _engineAvailable;

    public Func<string, Task<bool>>? ConfirmDeleteAsync { get; set; }
    public Func<string, Task<bool>>? ConfirmActionAsync { get; set; }
    public Func<string, string, bool, Task>? ShowMessageAsync { get; set; }
    
    [ObservableProperty]
    public partial string FilterText { get; set; } = "";

    [ObservableProperty]
    public partial string StatusText { get; set; } = "";

    [ObservableProperty]
    public partial bool IsUpdatingAllMaps { get; set; }

    partial void OnIsUpdatingAllMapsChanged(bool value)
    {
        UpdateAllCommand.NotifyCanExecuteChanged();
        RedownloadAllCommand.NotifyCanExecuteChanged();
        CancelUpdateAllMapsCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(OutdatedSummaryText));
        OnPropertyChanged(nameof(HasOutdatedSummary));
    }

    public ObservableCollection<OfflineRegionItemViewModel> Maps { get; } = new();
    public ObservableCollection<OfflineRegionItemViewModel> FilteredMaps { get; } = new();
    public string LastMessage { get; private set; } = "";

    /// <summary>True when both catalogs have their remote index loaded.</summary>
    public bool IsRemoteCatalogLoaded => _routing.IsRemoteCatalogLoaded && _display.IsRemoteCatalogLoaded;

    /// <summary>Raised after any change to installed or active maps.</summary>
    public event Action? MapsChanged;

    public OfflineMapsViewModel(ValhallaTileCatalog routing, DisplayMapCatalog display,
                                OfflineDownloadService? coordinator = null,
                                Func<bool>? engineAvailable = null)
    {
        _routing = routing;
        _display = display;
        _coordinator = coordinator;
        // With no probe supplied, the status line always reports the engine as unavailable.
        _engineAvailable = engineAvailable ?? (() => false);
        // Builds rows only from what the catalogs already hold; remote data appears after
        // RefreshCatalogAsync.
        BuildFromDefaultCatalog();
    }

    internal OfflineDownloadService? Coordinator => _coordinator;
    internal DisplayMapCatalog DisplayCatalog => _display;

    public void BuildFromDefaultCatalog()
    {
        BuildList();
        UpdateStatus();
    }

    /// <summary>Pulls the remote catalogs, then rebuilds rows.</summary>
    public async Task RefreshCatalogAsync()
    {
        if (Maps.Count == 0)
            StatusText = Loc.Instance["OfflineMaps_Loading"];
        // ConfigureAwait(true) resumes on the captured context, so BuildList can change the bound
        // collections afterwards. The catalogs refresh one after the other, so an exception from
        // the routing refresh skips the display refresh and the rebuild.
        await _routing.RefreshCatalogAsync().ConfigureAwait(true);
        await _display.RefreshCatalogAsync().ConfigureAwait(true);
        BuildList();
        UpdateStatus();
    }

    // ── Catalog rows ─────────────────────────────────────────────────────

    private void BuildList()
    {
        // Duplicate ids in a catalog keep their first entry instead of throwing.
        var routingById = ByFirstId(_routing.Catalog);
        var displayById = ByFirstId(_display.Catalog);

        // Regions installed locally without a catalog row.
        foreach (var id in _routing.InstalledRegionIds())
        {
            if (!routingById.ContainsKey(id))
                routingById[id] = new ValhallaRegion(id, LocalRegionName(id), string.Empty,
                                                     _routing.InstalledSizeBytes(id));
        }
        foreach (var id in _display.InstalledRegionIds())
        {
            if (!displayById.ContainsKey(id))
                displayById[id] = new DisplayMapRegion(id, LocalRegionName(id), string.Empty,
                                                       _display.InstalledSizeBytes(id));
        }

        // Each id from either side becomes one row, and the side it lacks is passed as null.
        // Pseudo-regions are dropped, and rows sort by display name, ignoring case, in the current
        // culture.
        var all = routingById.Keys.Union(displayById.Keys)
                    .Where(id => !DisplayMapCatalog.IsPseudoRegion(id))
                    .Select(id => new OfflineRegionItemViewModel(
                        id,
                        routingById.GetValueOrDefault(id),
                        displayById.GetValueOrDefault(id),
                        _routing, _display, this))
                    .OrderBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

        // Maps is get-only, so it is refilled in place. Earlier row instances are discarded, and
        // the filtered view is rebuilt from the new rows.
        Maps.Clear();
        foreach (var m in all) Maps.Add(m);
        OnPropertyChanged(nameof(HasMaps));
        RaiseSummaryStates();
        ApplyFilter();
    }

    /// <summary>Name for a locally installed region that has no catalog entry.</summary>
    internal static string LocalRegionName(string id) => Helpers.OfflineRegionName.ForLocalId(id);

    private static Dictionary<string, ValhallaRegion> ByFirstId(IReadOnlyList<ValhallaRegion> list)
    {
        var map = new Dictionary<string, ValhallaRegion>(StringComparer.Ordinal);
        foreach (var r in list) map.TryAdd(r.Id, r);
        return map;
    }

    private static Dictionary<string, DisplayMapRegion> ByFirstId(IReadOnlyList<DisplayMapRegion> list)
    {
        var map = new Dictionary<string, DisplayMapRegion>(StringComparer.Ordinal);
        foreach (var r in list) map.TryAdd(r.Id, r);
        return map;
    }

    public bool HasMaps => Maps.Count > 0;

    /// <summary>Rows with anything installed in either catalog.</summary>
    public int InstalledCount => Maps.Count(m => m.IsAnyInstalled);

    public bool HasInstalledMaps => InstalledCount > 0;

    /// <summary>Tooltip for the Garmin export open button.</summary>
    public static string GarminOpenToolTip => Loc.Instance["GarminExport_OpenTooltip"];

    /// <summary>All installed region ids (display ∪ routing).</summary>
    public IReadOnlyList<string> InstalledRegionIds =>
        Maps.Where(m => m.IsAnyInstalled).Select(m => m.Id).ToList();

    /// <summary>
    /// A blank filter never counts as "no match", even when the list is empty.
    /// </summary>
    public bool HasNoMatch => Maps.Count > 0 && FilteredMaps.Count == 0 && !string.IsNullOrWhiteSpace(FilterText);

    partial void OnFilterTextChanged(string value) => ApplyFilter();

    private void ApplyFilter()
    {
        FilteredMaps.Clear();
        var needle = (FilterText ?? string.Empty).Trim();
        var compare = CultureInfo.CurrentCulture.CompareInfo;
        foreach (var m in Maps)
        {
            // The match is a substring anywhere in the name, ignoring case and diacritics, so
            // "cote" finds "Côte d'Ivoire". A trimmed empty filter keeps every row.
            if (needle.Length == 0 || compare.IndexOf(m.Name, needle, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
                FilteredMaps.Add(m);
        }
        OnPropertyChanged(nameof(HasNoMatch));
    }

    private void UpdateStatus()
    {
        var loc = Loc.Instance;
        if (Maps.Count == 0)
        {
            StatusText = loc["OfflineMaps_Empty"];
            return;
        }
        // Only the routing catalog's active id names the active region; the display catalog's
        // active id is not consulted here.
        string? activeId = _routing.ActiveRegionId;
        string? activeName = Maps.FirstOrDefault(m => m.Id == activeId)?.Name;
        string engine = _engineAvailable() ? loc["OfflineMaps_EngineAvailable"]
                                           : loc["OfflineMaps_EngineUnavailable"];
        string region = string.IsNullOrEmpty(activeName)
            ? loc["OfflineMaps_NoActiveRegion"]
            : string.Format(loc["OfflineMaps_ActiveRegion"], activeName);
        // Produces, for example, the engine text and the active-region text joined by a bullet
        // with two spaces on each side.
        StatusText = $"{engine}  •  {region}";
    }

    // ── Actions used by rows ─────────────────────────────────────────────

    public void StartDownload(string regionId)
    {
        if (string.IsNullOrWhiteSpace(regionId)) return;
        // Single-row downloads fetch only missing parts. Rows refresh even when no coordinator
        // exists.
        _coordinator?.Enqueue(regionId, OfflineDownloadScope.MissingOnly);
        NotifyChanged();
    }

    public OfflineRegionItemViewModel? FindById(string regionId)
        => Maps.FirstOrDefault(m => m.Id == regionId);

    public void Activate(string regionId)
    {
        if (string.IsNullOrWhiteSpace(regionId)) return;
        var vm = Maps.FirstOrDefault(m => m.Id == regionId);
        if (vm == null) return;
        // Refreshing first lets CanExecute see the current install state. An unknown id or a
        // disabled command ends the call silently.
        vm.RefreshState();
        if (vm.ActivateCommand.CanExecute(null))
            vm.ActivateCommand.Execute(null);
    }

    public void Deactivate()
    {
        // Clears the active region in both catalogs at once so they cannot disagree.
        _routing.ActiveRegionId = null;
        _display.ActiveRegionId = null;
        NotifyChanged();
    }

    [RelayCommand]
    private async Task RefreshCatalog()
    {
        // Every exception is swallowed here. Callers of RefreshCatalogAsync itself still see
        // failures.
        try
        {
            await RefreshCatalogAsync().ConfigureAwait(true);
        }
        catch
        {
            // Non-fatal: the current rows stay visible in the panel.
        }
    }

    /// <summary>Rows with a newer version available.</summary>
    public int OutdatedMapCount => Maps.Count(m => m.HasUpdate);

    public bool HasUpdateAllStatus => !string.IsNullOrEmpty(UpdateAllStatusText);

    /// <summary>Rows still on an old version — the Update-all scope, shown as "N of M".</summary>
    public string OutdatedSummaryText
    {
        get
        {
            if (IsUpdatingAllMaps) return string.Empty;
            int outdated = OutdatedMapCount;
            if (outdated <= 0) return string.Empty;
            // Shows outdated rows against all rows installed in either catalog, for example 2 of
            // 5.
            return string.Format(Loc.Instance["OfflineMaps_OutdatedSummary"], outdated, InstalledCount);
        }
    }

    public bool HasOutdatedSummary => !IsUpdatingAllMaps && OutdatedMapCount > 0;

    [ObservableProperty]
    public partial string UpdateAllStatusText { get; set; } = "";

    partial void OnUpdateAllStatusTextChanged(string value) => OnPropertyChanged(nameof(HasUpdateAllStatus));

    /// <summary>
    /// Ids of the running bulk series. ExecuteSeriesDownloadAsync fills it, CancelUpdateAllMaps
    /// cancels from it, and RefreshSeriesState clears it once none of its ids is queued or active.
    /// </summary>
    private readonly List<string> _seriesIds = new();

    /// <summary>Update-all / Redownload enabled when at least one map is installed and no series is running.</summary>
    private bool CanSeries() => HasInstalledMaps && !IsUpdatingAllMaps && _coordinator != null;

    [RelayCommand(CanExecute = nameof(CanSeries))]
    private Task UpdateAll() => ExecuteSeriesDownloadAsync(onlyOutdated: true);

    [RelayCommand(CanExecute = nameof(CanSeries))]
    private Task RedownloadAll() => ExecuteSeriesDownloadAsync(onlyOutdated: false);

    /// <summary>Cancels every region of the running series.</summary>
    [RelayCommand(CanExecute = nameof(IsUpdatingAllMaps))]
    private void CancelUpdateAllMaps()
    {
        if (_coordinator == null) return;
        _coordinator.RequestCancelMany(_seriesIds);
        NotifyChanged();
    }

    private async Task ExecuteSeriesDownloadAsync(bool onlyOutdated)
    {
        // Repeats the CanExecute conditions, so a direct call cannot start a second series.
        if (_coordinator == null || IsUpdatingAllMaps) return;

        var loc = Loc.Instance;
        var scope = onlyOutdated ? OfflineDownloadScope.OutdatedAndMissing
                                 : OfflineDownloadScope.Everything;

        // Refreshing first makes HasUpdate reflect the latest remote index. A failure here
        // propagates out of the command.
        await RefreshCatalogAsync().ConfigureAwait(true);

        // Only rows with something installed and not flagged local-only qualify; Update-all
        // further limits them to rows with an update.
        var targets = Maps.Where(m => m.IsAnyInstalled && !m.IsLocalOnly
                                      && (!onlyOutdated || m.HasUpdate)).ToList();
        if (targets.Count == 0)
        {
            // Only Update-all explains an empty result; Redownload-all returns silently. If the
            // remote index did not load, "nothing to update" is unproven, so a warning replaces
            // the information message.
            if (onlyOutdated)
            {
                bool catalogLoaded = IsRemoteCatalogLoaded;
                string key = catalogLoaded ? "OfflineMaps_NothingToUpdate" : "OfflineMaps_UpdateCheckFailed";
                string message = string.Format(loc[key], loc["OfflineMaps_RedownloadAll"]);
                string kind = catalogLoaded ? "Text_Information" : "Text_Warning";
                LastMessage = message;
                if (ShowMessageAsync != null) await ShowMessageAsync(message, loc[kind], !catalogLoaded).ConfigureAwait(true);
            }
            return;
        }

        // Sizes depend on scope. For example, three rows of 400 MB each total 1,258,291,200 bytes,
        // which FormatSize shows as "1.2 GB".
        long totalBytes = targets.Sum(m => m.DownloadApproxSizeBytes(scope));
        var confirmKey = onlyOutdated ? "OfflineMaps_ConfirmUpdateOutdated" : "OfflineMaps_ConfirmUpdateAll";
        string confirm = string.Format(loc[confirmKey], targets.Count, FormatSize(totalBytes));
        if (!await RequestActionConfirmAsync(confirm).ConfigureAwait(true)) return;

        // Ids are recorded before queuing, so the NotifyChanged that follows lets
        // RefreshSeriesState see them and set IsUpdatingAllMaps.
        _seriesIds.Clear();
        _seriesIds.AddRange(targets.Select(m => m.Id));
        _coordinator.EnqueueMany(_seriesIds, scope);
        NotifyChanged();
    }

    /// <summary>Forwards byte progress of a download to its row.</summary>
    public void ReportProgress(string regionId, long done, long total)
    {
        var row = FindById(regionId);
        // Progress for an id with no row is dropped.
        row?.ReportProgress(done, total, _coordinator?.CurrentPhase ?? "");
    }

    private void RefreshSeriesState()
    {
        // With nothing recorded, any stale running flag and progress text are reset.
        if (_coordinator == null || _seriesIds.Count == 0)
        {
            IsUpdatingAllMaps = false;
            UpdateAllStatusText = string.Empty;
            return;
        }

        var queue = _seriesIds;
        if (!queue.Any(id => _coordinator.IsQueuedOrActive(id)))
        {
            _seriesIds.Clear();
            IsUpdatingAllMaps = false;
            UpdateAllStatusText = string.Empty;
            return;
        }

        IsUpdatingAllMaps = true;
        var currentId = _coordinator.CurrentRegionId;
        // Series [a, b, c] with b downloading gives index 1 and text such as "2 of 3". If the
        // current download is not part of the series, the text stays empty while the series counts
        // as running.
        var index = currentId == null ? -1 : queue.IndexOf(currentId);
        UpdateAllStatusText = index < 0
            ? string.Empty
            : string.Format(Loc.Instance["OfflineMaps_UpdateAllProgress"], index + 1, queue.Count, FindById(currentId)?.Name ?? currentId);
    }

    private bool CanDeleteAll() => HasInstalledMaps;

    [RelayCommand(CanExecute = nameof(CanDeleteAll))]
    private async Task DeleteAll()
    {
        // The id list is copied before deleting, so removals cannot disturb the loop.
        var ids = InstalledRegionIds;
        if (ids.Count < 1) return;
        if (!await RequestActionConfirmAsync(Loc.Instance["OfflineMaps_ConfirmDeleteAll"]).ConfigureAwait(true)) return;
        foreach (var id in ids)
        {
            // The display data goes first. The routing data is removed only when no display data
            // was installed or its deletion succeeded, so a failed display delete keeps the
            // routing tiles. The routing delete result is ignored.
            if (!_display.IsInstalled(id) || _display.TryDeleteRegion(id))
                if (_routing.IsInstalled(id)) _routing.TryDeleteRegion(id);
        }
        NotifyChanged();
    }

    internal void NotifyChanged()
    {
        // Rows refresh first because the counts, the status line and the series state all read row
        // state. Series state comes before the summary so command availability sees the current
        // IsUpdatingAllMaps.
        foreach (var m in Maps) m.RefreshState();
        UpdateStatus();
        RefreshSeriesState();
        RaiseSummaryStates();
        MapsChanged?.Invoke();
    }

    // Downloaded / Update-all states shift whenever rows change state.
    private void RaiseSummaryStates()
    {
        OnPropertyChanged(nameof(InstalledCount));
        OnPropertyChanged(nameof(HasInstalledMaps));
        OnPropertyChanged(nameof(OutdatedMapCount));
        OnPropertyChanged(nameof(OutdatedSummaryText));
        OnPropertyChanged(nameof(HasOutdatedSummary));
        UpdateAllCommand.NotifyCanExecuteChanged();
        RedownloadAllCommand.NotifyCanExecuteChanged();
        CancelUpdateAllMapsCommand.NotifyCanExecuteChanged();
        DeleteAllCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// With no dialog attached, deletion proceeds unconfirmed.
    /// </summary>
    internal Task<bool> RequestDeleteConfirmationAsync(string mapName)
        => ConfirmDeleteAsync?.Invoke(mapName) ?? Task.FromResult(true);

    private Task<bool> RequestActionConfirmAsync(string message)
        => ConfirmActionAsync?.Invoke(message) ?? Task.FromResult(true);

    public static string FormatSize(long bytes)
    {
        // Zero or negative sizes show "0 MB". From 1 GiB upward one decimal place in GB is used.
        // Below that, MB rounds half to even, so 5.5 MiB shows "6 MB" and under 0.5 MiB shows "0
        // MB".
        if (bytes <= 0)
            return "0 MB";
        if (bytes >= 1024L * 1024 * 1024)
            return $"{bytes / (1024.0 * 1024 * 1024):0.0} GB";
        return $"{Math.Round(bytes / (1024.0 * 1024)):0} MB";
    }

}
