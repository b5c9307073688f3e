using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// A region as one row in the offline-maps list. Binds to whichever catalog
/// parts exist: <c>HasRouting</c> and/or <c>HasDisplay</c>. The view gates each
/// action by availability, since the catalogs are independent.
/// <c>IsLocalOnly</c> (no <c>url</c>) hides downloading.
/// </summary>
public partial class OfflineRegionItemViewModel : ObservableObject
{
    private readonly ValhallaRegion? _routingRegion;      // Null: no routing part
    private readonly DisplayMapRegion? _displayRegion;    // Null: no map part
    private readonly ValhallaTileCatalog _routing;
    private readonly DisplayMapCatalog _display;
    private readonly OfflineMapsViewModel _parent;

    [ObservableProperty]
    private bool _isInstalled;

    [ObservableProperty]
    private bool _isAnyInstalled;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _hasUpdate;

    [ObservableProperty]
    private bool _isUpdateOffered;

    [ObservableProperty]
    private bool _isRoutingOnly;

    [ObservableProperty]
    private double _progressPercent;

    [ObservableProperty]
    private string _sizeText = "";

    [ObservableProperty]
    private string _routingOnlyHint = "";

    [ObservableProperty]
    private string _statusText = "";

    public OfflineRegionItemViewModel(string id,
                                      ValhallaRegion? routingRegion,
                                      DisplayMapRegion? displayRegion,
                                      ValhallaTileCatalog routing,
                                      DisplayMapCatalog display,
                                      OfflineMapsViewModel parent)
    {
        Id = id;
        _routingRegion = routingRegion;
        _displayRegion = displayRegion;
        _routing = routing;
        _display = display;
        _parent = parent;
        // Routing catalog first, then the display catalog, then the raw id.
        Name = OfflineRegionName.Resolve(
            _routingRegion?.Names ?? _displayRegion?.Names,
            _routingRegion?.Name ?? _displayRegion?.Name ?? id, null);
        // Sets the initial flags and texts so the row is correct before any refresh comes from the
        // parent.
        RefreshState();
    }

    public string Id { get; }
    public string Name { get; }
    public bool HasRouting => _routingRegion is not null;
    public bool HasDisplay => _displayRegion is not null;
    public bool HasStatus => !string.IsNullOrEmpty(StatusText);

    private bool RoutingInstalled => HasRouting && _routing.IsInstalled(Id);
    private bool DisplayInstalled => HasDisplay && _display.IsInstalled(Id);

    /// <summary>The action is a resume when any part is in the configured
    /// download dir.</summary>
    public string DownloadButtonText
    {
        get
        {
            var loc = Loc.Instance;
            var partial = PartialSizeBytes;
            if (partial > 0)
                return string.Format(loc["OfflineMaps_Resume"], OfflineMapsViewModel.FormatSize(partial));

            // Some parts installed, others not: say only the missing part is fetched.
            return IsAnyInstalled && !IsInstalled
                ? loc["OfflineMaps_DownloadMissingPart"]
                : loc["OfflineMaps_Download"];
        }
    }

    /// <summary>Bytes already in the configured download dir, across both
    /// parts; 0 when nothing is staged.</summary>
    public long PartialSizeBytes =>
        (HasRouting ? _routing.PartialSizeBytes(Id) : 0) +
        (HasDisplay ? _display.PartialSizeBytes(Id) : 0);

    /// <summary>Approximate download size for the given scope.</summary>
    public long DownloadApproxSizeBytes(OfflineDownloadScope scope) =>
        (OfflineDownloadPlan.ShouldLoad(scope, RoutingPart(DateTime.UtcNow))
             ? _routingRegion!.ApproxSizeBytes : 0) +
        (OfflineDownloadPlan.ShouldLoad(scope, DisplayPart(DateTime.UtcNow))
             ? _displayRegion!.ApproxSizeBytes : 0);

    // Which state each part is in, against the catalog's build date.
    private OfflinePartState RoutingPart(DateTime nowUtc) =>
        OfflineDownloadPlan.Part(HasRouting, RoutingInstalled,
                                 _routingRegion?.BuiltAtUtc, () => _routing.InstalledAtUtc(Id), nowUtc);

    private OfflinePartState DisplayPart(DateTime nowUtc) =>
        OfflineDownloadPlan.Part(HasDisplay, DisplayInstalled,
                                 _displayRegion?.BuiltAtUtc, () => _display.InstalledAtUtc(Id), nowUtc);

    /// <summary>Set as current, where installed.</summary>
    public bool CanActivate => IsAnyInstalled && !IsActive;

    /// <summary>Re-read on-disk state - call after download/update/delete and
    /// whenever a highlight must switch off.</summary>
    public void RefreshState()
    {
        var loc = Loc.Instance;

        var routingInstalled = RoutingInstalled;
        var displayInstalled = DisplayInstalled;
        // Required parts only: a region lacking a part is complete without it.
        bool all = (!HasRouting || routingInstalled) && (!HasDisplay || displayInstalled);
        IsInstalled = all;
        IsAnyInstalled = routingInstalled || displayInstalled;
        // Each installed part must point at this region for the row to count as current; a part
        // that isn't installed doesn't block it, so a routing-only region can still be active.
        bool activeComplete = (!routingInstalled || _routing.ActiveRegionId == Id)
                              && (!displayInstalled || _display.ActiveRegionId == Id);
        IsActive = IsAnyInstalled && activeComplete;

        // Show what's on disk / will be on disk in total.
        long bytes = (HasRouting ? (routingInstalled ? _routing.InstalledSizeBytes(Id)
                                                     : _routingRegion!.ApproxSizeBytes) : 0)
                   + (HasDisplay ? (displayInstalled ? _display.InstalledSizeBytes(Id)
                                                     : _displayRegion!.ApproxSizeBytes) : 0);
        SizeText = IsInstalled
            ? string.Format(loc["OfflineMaps_InstalledSize"], OfflineMapsViewModel.FormatSize(bytes))
            : string.Format(loc["OfflineMaps_ApproxSize"], OfflineMapsViewModel.FormatSize(bytes));

        // A region that carries routing but whose map part is missing on disk is
        // still usable for turn-by-turn, just not as the displayed map.
        IsRoutingOnly = routingInstalled && !displayInstalled;
        // Point at the world map when one is around.
        RoutingOnlyHint = _display.IsInstalled("world")
            ? loc["OfflineMaps_RoutingOnlyHint"]
            : loc["OfflineMaps_RoutingOnlyNoWorldHint"];

        // An installed part that differs from the catalog's current build is
        // offered an update.
        var now = DateTime.UtcNow;
        // Each part is checked against the same timestamp, so one refresh sees both parts as of a
        // single moment.
        HasUpdate = RoutingPart(now).Outdated || DisplayPart(now).Outdated;

        // Transition handling: entering the queue → reset bar and show the
        // Starting state; leaving it (done, cancelled or failed) → cleanup,
        // so a bar or status can't be left stuck on any terminal path.
        bool wasBusy = IsBusy;
        // With no coordinator the row is never busy, and the Download, Update and Cancel guards
        // then fail too.
        bool coordBusy = _parent.Coordinator?.IsQueuedOrActive(Id) ?? false;
        IsBusy = coordBusy;
        // Only transitions reset the bar: a RefreshState while still busy keeps the progress and
        // status that ReportProgress last set.
        if (coordBusy && !wasBusy)
        {
            ProgressPercent = 0;
            StatusText = loc["OfflineMaps_Starting"];
        }
        else if (!coordBusy && wasBusy)
        {
            ProgressPercent = 0;
            // "Cancelled" only while staged bytes are left for a later Resume; a region that left
            // the queue with nothing staged and not installed failed to download.
            StatusText = PartialSizeBytes > 0 ? loc["OfflineMaps_Cancelled"]
                : IsInstalled ? string.Empty : loc["OfflineMaps_DownloadFailed"];
        }

        // Update prompt with an explicit action rather than a silent re-download.
        IsUpdateOffered = HasUpdate && !IsBusy && IsInstalled;

        // These properties are computed, not stored, so nothing else would tell the view to
        // re-read them.
        OnPropertyChanged(nameof(DownloadButtonText));
        OnPropertyChanged(nameof(CanActivate));
        OnPropertyChanged(nameof(PartialSizeBytes));
        RaiseCommandStates();
    }

    /// <summary>
    /// Progress + phase from an active download. <paramref name="phase"/> is
    /// "map" or "routing"; the status text names it.
    /// </summary>
    public void ReportProgress(long done, long total, string phase)
    {
        var loc = Loc.Instance;
        // Any other phase string gets no label, and no leading gap either.
        string label = phase == "map"
            ? loc["OfflineMaps_MapAvailable"]
            : phase == "routing" ? loc["OfflineMaps_RoutingAvailable"] : string.Empty;
        string pre = label.Length > 0 ? label + "  " : string.Empty;
        // A zero or negative total means no known size, so there is no division by zero.
        if (total > 0)
        {
            // Capped at 100 in case done runs past total, e.g. 120 MB of 100 MB shows 100 rather
            // than 120.
            ProgressPercent = Math.Min(100.0, 100.0 * done / total);
            StatusText = pre + OfflineMapsViewModel.FormatSize(done) + " / " + OfflineMapsViewModel.FormatSize(total);
        }
        else
        {
            // Without a total no percentage can be computed: show bytes only.
            ProgressPercent = 0;
            StatusText = pre + OfflineMapsViewModel.FormatSize(done);
        }
        // Progress can arrive before RefreshState has seen the queue entry; marking busy here lets
        // Cancel run, and a later refresh then sees the busy-to-idle edge and clears the bar.
        if (!IsBusy) IsBusy = true;
    }

    internal void RaiseCommandStates()
    {
        DownloadCommand.NotifyCanExecuteChanged();
        UpdateCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
        ActivateCommand.NotifyCanExecuteChanged();
        DeleteCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// True when any present part has no <c>url</c>: it can only be built
    /// locally, so download is hidden.
    /// </summary>
    public bool IsLocalOnly =>
        (HasRouting && string.IsNullOrEmpty(_routingRegion!.Url))
        || (HasDisplay && string.IsNullOrEmpty(_displayRegion!.Url));

    /// <summary>
    /// Installed regions use Update instead; a region already in the coordinator's queue can't be
    /// enqueued twice.
    /// </summary>
    private bool CanDownload() =>
        !IsInstalled && !IsLocalOnly && _parent.Coordinator != null
        && !_parent.Coordinator.IsQueuedOrActive(Id);

    [RelayCommand(CanExecute = nameof(CanDownload))]
    private void Download()
    {
        // MissingOnly fetches just the parts that aren't on disk, which the button text reflects
        // when one part is already installed.
        _parent.Coordinator?.Enqueue(Id, OfflineDownloadScope.MissingOnly);
        RefreshState();
    }

    /// <summary>
    /// Update: fetch the parts whose builds are outdated or missing.
    /// Not gated on installed state.
    /// </summary>
    private bool CanUpdate() =>
        !IsLocalOnly && _parent.Coordinator != null
        && !_parent.Coordinator.IsQueuedOrActive(Id);

    [RelayCommand(CanExecute = nameof(CanUpdate))]
    private void Update()
    {
        // Guarded only by the queue and url checks, so this also works as a plain download for a
        // region not yet installed.
        _parent.Coordinator?.Enqueue(Id, OfflineDownloadScope.OutdatedAndMissing);
        RefreshState();
    }

    /// <summary>
    /// Stop this region: asks the coordinator to cancel it.
    /// </summary>
    private bool CanCancel() => IsBusy;

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel()
    {
        _parent.Coordinator?.RequestCancel(Id);
        RefreshState();
    }

    /// <summary>
    /// Set as current for any part that is installed. A region lacking a part
    /// is left as it was.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanActivate))]
    private void Activate()
    {
        if (RoutingInstalled) _routing.ActiveRegionId = Id;
        if (DisplayInstalled) _display.ActiveRegionId = Id;
        // The parent refreshes the rows, so the previously active row can drop its highlight.
        _parent.NotifyChanged();
    }

    private bool CanDelete() => IsAnyInstalled;

    /// <summary>
    /// Remove the region's installed part(s). If the map part can't be removed,
    /// the routing part is left in place.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDelete))]
    private async Task Delete()
    {
        // ConfigureAwait(true) brings the catalog calls and NotifyChanged back onto the UI context
        // after the dialog.
        if (!await _parent.RequestDeleteConfirmationAsync(Name).ConfigureAwait(true)) return;

        // The map part goes first so a failed map removal leaves routing installed; routing is
        // removed only after the map part is gone or was never installed.
        bool displayRemoved = !DisplayInstalled || _display.TryDeleteRegion(Id);
        if (displayRemoved && RoutingInstalled) _routing.TryDeleteRegion(Id);

        _parent.NotifyChanged();
    }

    /// <summary>
    /// The CanExecute guards read these properties, so bound buttons must re-query whenever they
    /// change.
    /// </summary>
    partial void OnIsInstalledChanged(bool value) => RaiseCommandStates();

    partial void OnIsAnyInstalledChanged(bool value) => RaiseCommandStates();

    partial void OnIsBusyChanged(bool value) => RaiseCommandStates();

    /// <summary>
    /// HasStatus derives from StatusText and has no change notification of its own.
    /// </summary>
    partial void OnStatusTextChanged(string value) => OnPropertyChanged(nameof(HasStatus));
}
