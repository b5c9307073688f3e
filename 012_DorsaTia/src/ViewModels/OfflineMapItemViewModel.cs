using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.Valhalla;
using CommandHandler = DorsaTia.Commands.CommandHandler;

namespace DorsaTia.ViewModels;

/// <summary>One row in the Offline maps section: a region with download/update/delete controls.</summary>
public class OfflineMapItemViewModel : ViewModelBase
{
    /// <summary>
    /// Unlike the extra pack, this caches install state per part. Every path that changes files on
    /// disk must end in RefreshState, or the UI keeps showing stale answers.
    /// </summary>
    private readonly DisplayMapCatalog displayCatalog;
    private readonly ValhallaTileCatalog routingCatalog;
    /// <summary>The host used to activate or delete this region.</summary>
    private readonly IOfflineMapsHost? host;
    /// <summary>
    /// The display map package; nullable, a region the display source does not cover simply has none.
    /// </summary>
    private readonly DisplayMapRegion? mapRegion;

    /// <summary>
    /// The offline routing tile package; nullable, a region the routing source does not cover
    /// simply has none.
    /// </summary>
    private readonly ValhallaRegion? routingRegion;

    public OfflineMapItemViewModel(string id, string displayName, DisplayMapRegion? mapRegion, ValhallaRegion? routingRegion,
        DisplayMapCatalog displayCatalog, ValhallaTileCatalog routingCatalog, IOfflineMapsHost? host)
    {
        Id = id;
        Name = displayName;
        this.mapRegion = mapRegion;
        this.routingRegion = routingRegion;
        this.displayCatalog = displayCatalog;
        this.routingCatalog = routingCatalog;
        this.host = host;
    }

    public string Id { get; }

    public string Name { get; }

    private bool isVisible = true;

    public bool IsVisible
    {
        get => isVisible;
        set => SetProperty(ref isVisible, value);
    }

    /// <summary>The installed state each catalog reports, computed the first time something asks,
    /// then held until <see cref="RefreshState"/> so repeated bindings read one answer.</summary>
    private bool? istKarteInstalliert;

    private bool? istRoutingInstalliert;

    /// <summary>The Display part of this region (the display catalog's installed verdict).</summary>
    public bool IsMapInstalled
    {
        get
        {
            istKarteInstalliert ??= displayCatalog.IsInstalled(Id);
            return istKarteInstalliert.Value;
        }
    }

    /// <summary>The Routing part, computed the same way.</summary>
    public bool IsRoutingInstalled
    {
        get
        {
            istRoutingInstalliert ??= routingCatalog.IsInstalled(Id);
            return istRoutingInstalliert.Value;
        }
    }

    /// <summary><b>Any</b> part of this region is on disk; <see cref="IsMapInstalled"/> and
    /// <see cref="IsRoutingInstalled"/> say which.</summary>
    public bool IsInstalled => IsMapInstalled || IsRoutingInstalled;

    /// <summary>The Download button is offered when nothing is installed yet, or when a part is missing.</summary>
    public bool IsDownloadOffered => IsNotInstalled || HasMissingParts;

    public bool IsNotInstalled => !IsInstalled;

    /// <summary>
    /// At least one part this region offers (display package or routing tiles) is not installed.
    /// </summary>
    public bool HasMissingParts =>
        (mapRegion != null && !IsMapInstalled) || (routingRegion != null && !IsRoutingInstalled);

    /// <summary>
    /// Whether a remote build stamp is newer than the installed one. An unknown stamp on either side, or a
    /// remote stamp in the future, never counts as an update.
    /// </summary>
    private static bool IsNewerThanInstalled(DateTime? builtAtUtc, DateTime? installedAtUtc, DateTime nowUtc)
    {
        // A remote stamp later than now is treated as clock skew, not as an update.
        if (builtAtUtc is null || installedAtUtc is null) return false;
        if (builtAtUtc > nowUtc) return false;
        return builtAtUtc > installedAtUtc;
    }

    /// <summary>
    /// Whether an installed part of this region has a newer upstream build than the one installed.
    /// </summary>
    public bool HasUpdate
    {
        get
        {
            try
            {
                if (!IsInstalled)
                {
                    return false;
                }

                var nowUtc = DateTime.UtcNow;
                if (IsMapInstalled && mapRegion != null
                    && mapRegion.BuiltAtUtc is not null
                    && IsNewerThanInstalled(mapRegion.BuiltAtUtc, displayCatalog.InstalledAtUtc(Id), nowUtc))
                {
                    return true;
                }
                if (IsRoutingInstalled && routingRegion != null
                    && routingRegion.BuiltAtUtc is not null
                    && IsNewerThanInstalled(routingRegion.BuiltAtUtc, routingCatalog.InstalledAtUtc(Id), nowUtc))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"OfflineMapItemViewModel.HasUpdate failed: {e}", "Error");
                return false;
            }
        }
    }

    /// <summary>
    /// The Update button is offered when an update is waiting, no download is running and the
    /// Download button is not offered instead.
    /// </summary>
    public bool IsUpdateOffered => HasUpdate && !IsBusy && !IsDownloadOffered;

    /// <summary>Only the routing part of this region is installed, no display map.</summary>
    public bool IsRoutingOnly => IsRoutingInstalled && !IsMapInstalled;

    public string RoutingOnlyHint => OfflineRegionInfo.RoutingOnlyHint;

    /// <summary>
    /// The region id is compared case-insensitively against the host's active id.
    /// </summary>
    public bool IsActive => host != null && string.Equals(host.ActiveRegionId, Id, StringComparison.OrdinalIgnoreCase);

    public bool CanActivate => IsInstalled && !IsActive;

    /// <summary>On-disk size of the installed parts, or the approximate download size when nothing is installed.</summary>
    public string SizeText
    {
        get
        {
            if (IsInstalled)
            {
                // Both catalog sizes are added. A part that is not installed is expected to
                // contribute zero.
                var installedBytes = displayCatalog.InstalledSizeBytes(Id) + routingCatalog.InstalledSizeBytes(Id);
                return Resources.OfflineMaps_Installed + " · " + FormatSize(installedBytes);
            }
            var downloadBytes = (mapRegion?.ApproxSizeBytes ?? 0) + (routingRegion?.ApproxSizeBytes ?? 0);
            // When neither catalog reports a size, the text is empty rather than "~0 MB".
            return downloadBytes > 0 ? "~" + FormatSize(downloadBytes) : string.Empty;
        }
    }

    /// <summary>“Download” normally; “Resume” after an interruption, when a partial file is waiting;
    /// “Download missing part” when only one part is installed.</summary>
    public string DownloadButtonText
    {
        get
        {
            // Partial bytes take priority, so an interrupted download shows Resume even while a
            // part is also missing.
            var partialBytes = displayCatalog.PartialSizeBytes(Id) + routingCatalog.PartialSizeBytes(Id);
            if (partialBytes > 0)
                return Resources.OfflineMaps_Resume;
            return IsInstalled && HasMissingParts ? Resources.OfflineMaps_DownloadMissingPart : Resources.OfflineMaps_Download;
        }
    }

    /// <summary>Formats a byte count as whole megabytes, or as gigabytes with one decimal from 1024 MB on.</summary>
    public static string FormatSize(long bytes)
    {
        // Binary units are used. For example, 1,610,612,736 bytes is 1536 MB and shows as "1.5
        // GB", while 524,288,000 bytes shows as "500 MB".
        double megabytes = bytes / 1024d / 1024d;
        if (megabytes >= 1024d)
        {
            return (megabytes / 1024d).ToString("F1") + " GB";
        }
        return megabytes.ToString("F0") + " MB";
    }

    private bool isBusy;

    /// <summary>True while a download is under way.</summary>
    public bool IsBusy
    {
        get => isBusy;
        private set
        {
            SetProperty(ref isBusy, value);
            OnPropertyChanged(nameof(CanDownload));
            OnPropertyChanged(nameof(IsUpdateOffered));
        }
    }

    /// <summary>
    /// Download is only possible when at least one catalog offers a package for this region.
    /// </summary>
    public bool CanDownload => !IsBusy && (mapRegion != null || routingRegion != null);

    private double progressPercent;

    public double ProgressPercent
    {
        get => progressPercent;
        private set => SetProperty(ref progressPercent, value);
    }

    /// <summary>The downloadable remainder (<c>ApproxSizeBytes</c> of the sub-parts not yet installed);
    /// zero once both are installed.</summary>
    public long PendingApproxSizeBytes
    {
        get
        {
            long total = 0;
            if (mapRegion != null && !IsMapInstalled) total += mapRegion.ApproxSizeBytes;
            if (routingRegion != null && !IsRoutingInstalled) total += routingRegion.ApproxSizeBytes;
            return total;
        }
    }

    /// <summary>The full catalogue size (<c>ApproxSizeBytes</c> of both sub-parts) <b>regardless</b> of what
    /// is installed — the size a forced redownload (<see cref="RedownloadAsync"/>) fetches.</summary>
    public long ForcedApproxSizeBytes
    {
        get
        {
            long total = 0;
            if (mapRegion != null) total += mapRegion.ApproxSizeBytes;
            if (routingRegion != null) total += routingRegion.ApproxSizeBytes;
            return total;
        }
    }

    /// <summary>Partial bytes on disk across both sub-parts; <c>0</c> when nothing is partial.</summary>
    public long PartialSizeBytes => displayCatalog.PartialSizeBytes(Id) + routingCatalog.PartialSizeBytes(Id);

    /// <summary>
    /// Maps the currently downloading sub-part's progress (which resets to 0 at the start of each
    /// sub-part, since the display and routing catalogs report independently) onto one monotonically
    /// increasing, combined progress bar/text. The current part's estimate drives the bar until that
    /// part reports its real total (<paramref name="partTotal"/> > 0), which then takes over.
    /// </summary>
    private void ReportCombinedProgress(string label, long partDone, long partTotal)
    {
        // A total of zero or less means the size is still unknown, and the previous known total is
        // kept.
        if (partTotal > 0)
        {
            currentPartTotal = partTotal;
        }
        var partKnownTotal = currentPartTotal > 0 ? currentPartTotal : currentPartApprox;

        // Worked example: the map estimate is 300 MB, routing is 100 MB, and the map is halfway.
        // That gives 150 MB of 400 MB, or 37.5%. If the map then reports 320 MB, the total becomes
        // 420 MB.
        var progressBytes = combinedBase + partDone;
        var displayKnownTotal = combinedBase + partKnownTotal + combinedTail;
        DownloadedBytes = progressBytes;
        TotalBytes = displayKnownTotal;
        if (displayKnownTotal > 0)
        {
            // If the combined total differs from the up-front estimate, clamp to 100%.
            ProgressPercent = Math.Min(100.0, 100.0 * progressBytes / displayKnownTotal);
            StatusText = $"{label}  {FormatSize(progressBytes)} / {FormatSize(displayKnownTotal)}";
        }
        else
        {
            ProgressPercent = 0;
            StatusText = $"{label}  {FormatSize(progressBytes)}";
        }
    }

    /// <summary>
    /// Rolls the progress counter forward by the just-finished sub-part's size (its real total, if known;
    /// its approximate expected size otherwise), so the next sub-part's own 0%-reset is measured on top
    /// of it, and makes the next sub-part's estimate the current one.
    /// </summary>
    private void AdvanceToNextPart(long nextPartApprox)
    {
        // When routing starts, this shifts the map's size into the base. Routing's own progress,
        // which starts again from 0, is then added on top of it.
        combinedBase += currentPartTotal > 0 ? currentPartTotal : currentPartApprox;
        currentPartTotal = 0;
        currentPartApprox = nextPartApprox;
        // The tail becomes zero because only two parts exist. After advancing, nothing remains
        // beyond the current part.
        combinedTail = 0;
    }

    private string statusText = string.Empty;

    public string StatusText
    {
        get => statusText;
        private set
        {
            SetProperty(ref statusText, value);
            OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrEmpty(StatusText);

    private long downloadedBytes;

    /// <summary>Bytes received so far (all sub-parts combined).</summary>
    public long DownloadedBytes
    {
        get => downloadedBytes;
        private set => SetProperty(ref downloadedBytes, value);
    }

    private long totalBytes;

    /// <summary>The combined total size to download, shown as the progress text's max; refined as
    /// each sub-part reports its real size.</summary>
    public long TotalBytes
    {
        get => totalBytes;
        private set => SetProperty(ref totalBytes, value);
    }

    /// <summary>
    /// Bytes of the sub-parts already finished, the estimate of the parts still to come, and the
    /// estimated and reported size of the sub-part currently downloading.
    /// </summary>
    private long combinedBase;

    private long combinedTail;
    private long currentPartApprox;
    private long currentPartTotal;

    /// <summary>Cancels the running download.</summary>
    private CancellationTokenSource? cancellation;

    /// <summary>
    /// Each catalog's cancellation generation, taken when a download/redownload starts, so a cancellation
    /// made through a catalog during the run is noticed.
    /// </summary>
    private int displayCancelGenerationAtStart;

    private int routingCancelGenerationAtStart;

    /// <summary>Whether this running download/redownload request was cancelled after it started.</summary>
    private bool WasCancelledMeanwhile
    {
        get
        {
            // Cancellation counts when this row's token is set or when either catalog has bumped
            // its generation since the run started.
            if (cancellation is { IsCancellationRequested: true })
            {
                return true;
            }

            return displayCatalog.CancelGeneration != displayCancelGenerationAtStart
                || routingCatalog.CancelGeneration != routingCancelGenerationAtStart;
        }
    }

    private ICommand? downloadCommand;

    private async void ExecuteDownload()
    {
        try
        {
            await RunDownloadAsync(force: false).ConfigureAwait(true);
        }
        catch (Exception e)
        {
            // ExecuteDownload is the ICommand.Execute delegate, so nothing else would observe an exception here.
            Trace.WriteLine($"OfflineMapItemViewModel.ExecuteDownload failed: {e}", "Error");
        }
    }

    public ICommand DownloadCommand => downloadCommand ??= new CommandHandler(() => ExecuteDownload(), () => CanDownload);

    private ICommand? updateCommand;

    public ICommand UpdateCommand => updateCommand ??= new CommandHandler(() => ExecuteUpdate(), () => CanDownload);

    private async void ExecuteUpdate()
    {
        try
        {
            await RedownloadAsync().ConfigureAwait(true);
        }
        catch (Exception e)
        {
            Trace.WriteLine($"OfflineMapItemViewModel.ExecuteUpdate failed: {e}", "Error");
        }
    }

    /// <summary>
    /// Downloads every part of this region again, even when it already reports installed.
    /// </summary>
    public Task RedownloadAsync() => RunDownloadAsync(force: true);

    private async Task RunDownloadAsync(bool force)
    {
        // The cancellation source and the generation snapshots are replaced on each run, so the
        // busy guard must come first.
        if (IsBusy) return;

        cancellation = new CancellationTokenSource();
        displayCancelGenerationAtStart = displayCatalog.CancelGeneration;
        routingCancelGenerationAtStart = routingCatalog.CancelGeneration;
        IsBusy = true;
        ProgressPercent = 0;
        DownloadedBytes = 0;
        StatusText = Resources.OfflineMaps_Starting;

        // Stage whichever parts aren't installed yet (or every part when forced); installedSomething
        // tracks any part that actually installed this run.
        var needsMap = mapRegion != null && (force || !IsMapInstalled);
        var needsRouting = routingRegion != null && (force || !IsRoutingInstalled);

        // Both parts report their own download progress independently (each from 0), but the visible
        // progress bar/text is a single combined measure, seeded with both parts' catalog estimates up
        // front and refined as each part's real size becomes known.
        var mapApprox = needsMap ? mapRegion!.ApproxSizeBytes : 0;
        var routingApprox = needsRouting ? routingRegion!.ApproxSizeBytes : 0;
        combinedBase = 0;
        currentPartTotal = 0;
        // If the map is not needed, routing becomes the first and only part and there is no tail.
        currentPartApprox = needsMap ? mapApprox : routingApprox;
        combinedTail = needsMap ? routingApprox : 0;
        TotalBytes = mapApprox + routingApprox;
        var installedSomething = false;

        try
        {
            if (needsMap)
            {
                if (await DownloadPartAsync(Resources.OfflineMaps_MapAvailable,
                        (progress, token) => displayCatalog.DownloadAsync(mapRegion!, progress, token)).ConfigureAwait(true))
                {
                    installedSomething = true;
                }
                // This step runs even when the map download returns false, so routing progress is
                // measured after the map's share.
                AdvanceToNextPart(routingApprox);
            }
            // Routing is skipped once a cancellation is seen, so cancelling the map does not go on
            // to start routing.
            if (needsRouting && !WasCancelledMeanwhile)
            {
                if (await DownloadPartAsync(Resources.OfflineMaps_RoutingAvailable,
                        (progress, token) => routingCatalog.DownloadAsync(routingRegion!, progress, token)).ConfigureAwait(true))
                {
                    installedSomething = true;
                }
            }

            StatusText = WasCancelledMeanwhile ? Resources.OfflineMaps_Cancelled : string.Empty;
        }
        catch (OperationCanceledException)
        {
            StatusText = Resources.OfflineMaps_Cancelled;
        }
        catch (Exception e)
        {
            Trace.WriteLine($"OfflineMapItemViewModel.RunDownloadAsync failed: {e}", "Error");
            StatusText = Resources.OfflineMaps_DownloadFailed;
        }
        finally
        {
            IsBusy = false;
            RefreshState();

            // The host is notified and asked to activate the region only when some part actually
            // installed. A run that was cancelled or failed completely leaves the active region
            // unchanged.
            if (installedSomething)
            {
                host?.OnMapsChanged();
                host?.TryActivateAfterDownload(Id);
            }
        }
    }

    private async Task<bool> DownloadPartAsync(string label, Func<IProgress<(long Received, long Total)>, CancellationToken, Task<bool>> download)
    {
        var progress = new Progress<(long Received, long Total)>(p => ReportCombinedProgress(label, p.Received, p.Total));
        // The cancellation source is always set by RunDownloadAsync before this is called.
        return await download(progress, cancellation!.Token).ConfigureAwait(true);
    }

    private ICommand? cancelCommand;
    private ICommand? activateCommand;
    private ICommand? deleteCommand;

    public ICommand CancelCommand => cancelCommand ??= new CommandHandler(() =>
    {
        try
        {
            cancellation?.Cancel();
        }
        catch (Exception e)
        {
            Trace.WriteLine($"OfflineMapItemViewModel.Cancel failed: {e}", "Error");
        }
    }, () => IsBusy);

    public ICommand ActivateCommand =>
        activateCommand ??= new CommandHandler(() => host?.ActivateRegion(Id), () => CanActivate);

    public ICommand DeleteCommand =>
        deleteCommand ??= new CommandHandler(() => host?.DeleteRegion(Id, Name), () => IsInstalled);

    /// <summary>Re-reads the catalogs' on-disk state and notifies the UI.</summary>
    public void RefreshState()
    {
        // Clearing the cache makes the next property read query the catalogs again.
        istKarteInstalliert = null;
        istRoutingInstalliert = null;
        OnPropertyChanged(nameof(IsMapInstalled));
        OnPropertyChanged(nameof(IsRoutingInstalled));
        OnPropertyChanged(nameof(IsInstalled));
        OnPropertyChanged(nameof(IsNotInstalled));
        OnPropertyChanged(nameof(HasMissingParts));
        OnPropertyChanged(nameof(IsDownloadOffered));
        OnPropertyChanged(nameof(HasUpdate));
        OnPropertyChanged(nameof(IsUpdateOffered));
        OnPropertyChanged(nameof(IsRoutingOnly));
        OnPropertyChanged(nameof(RoutingOnlyHint));
        OnPropertyChanged(nameof(IsActive));
        OnPropertyChanged(nameof(CanActivate));
        OnPropertyChanged(nameof(CanDownload));
        OnPropertyChanged(nameof(SizeText));
        OnPropertyChanged(nameof(DownloadButtonText));
        OnPropertyChanged(nameof(PendingApproxSizeBytes));
        OnPropertyChanged(nameof(ForcedApproxSizeBytes));
        OnPropertyChanged(nameof(PartialSizeBytes));
    }
}
