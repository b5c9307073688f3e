/*
 * Drives a dialog that finds connected Garmin GPS storages, lists the loaded region extracts with
 * size estimates, and builds and copies the chosen maps onto one storage. The constructor wires
 * the commands, loads the regions and subscribes to device-list and Pro-licence changes; Dispose
 * undoes the subscriptions. Choosing a target starts ReloadDeviceMapsAsync, which reads the
 * storage's file list into storageFiles, marks regions already on the device and calls
 * UpdateSpace, whose result decides CanTransfer. TransferAsync handles the selected regions one
 * after another with a fixed quality, a time estimate and one cancellation token, then reloads
 * device maps and sizes. Generation counters drop results from size and map reloads that a newer
 * call has overtaken, because these async calls can overlap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services.Garmin;
using DorsaTia.Core.Licensing;
using DorsaTia.GarminExport;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Dialog "Karte auf GPS übertragen".
/// Erkennt aktuell verbundene Garmin-GPS, listet Regionsextrakte und
/// überträgt gewählte Karten – mit Fortschritt, Abbruch und Protokoll.
/// </summary>
public sealed class GarminExportViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Source of the device list, the loaded regions and the export service; its DevicesChanged
    /// event is subscribed in the constructor and removed in Dispose.
    /// </summary>
    private readonly GarminExportManager manager;

    /// <summary>
    /// Only TransferAsync creates this, once per run, and its finally block disposes it and sets it
    /// back to null. CancelCommand cancels it. RemoveAsync does not use it, so a removal cannot be
    /// cancelled.
    /// </summary>
    private CancellationTokenSource? cancellation;

    /// <summary>
    /// Set by the first Dispose call so that later calls return at once.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Each RefreshSizesAsync call raises this and keeps its own copy. After every await, a run
    /// whose copy no longer matches stops, so an older run cannot overwrite sizes computed for a
    /// newer quality or style.
    /// </summary>
    private int sizesGeneration;

    /// <summary>
    /// preselect is stored before LoadRegions because LoadRegions calls ApplyPreselection. The
    /// quality field takes the stored setting without the licence check that the Quality setter
    /// applies. The constructor does not load targets; SearchAsync or a DevicesChanged event fills
    /// them.
    /// </summary>
    public GarminExportViewModel(GarminExportManager manager, string? preselectRegion)
    {
        this.manager = manager;
        preselect = preselectRegion;
        quality = GarminExportManager.Quality;
        // The command lambdas start async work through Fire, so a faulted task is traced rather
        // than lost. The can-execute predicates read IsBusy, IsSearching and CanTransfer, and
        // Requery re-evaluates them whenever those change.
        RefreshDevicesCommand = new RelayCommand(() => Fire(SearchAsync()), () => !IsBusy && !IsSearching);
        TransferCommand = new RelayCommand(() => Fire(TransferAsync()), () => CanTransfer);
        CancelCommand = new RelayCommand(() => cancellation?.Cancel(), () => IsBusy);
        HelpCommand = new RelayCommand(() => OpenHelp());
        ChooseFolderCommand = new RelayCommand(() => Fire(ChooseFolderAsync()), () => !IsBusy && !IsSearching);
        // No target exists yet at this point, so the single-region auto-selection in
        // ApplyPreselection cannot happen here; it happens once ReloadDeviceMapsAsync runs for a
        // target.
        LoadRegions();
        UpdateToolsHint();
        manager.DevicesChanged += OnDevicesChanged;
        ProFeatures.ProStateChanged += OnProStateChanged;
    }

    /// <summary>
    /// Cancels a running transfer and stops the time display. Disposing the token source is left to
    /// TransferAsync's finally block.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;
        manager.DevicesChanged -= OnDevicesChanged;
        ProFeatures.ProStateChanged -= OnProStateChanged;
        cancellation?.Cancel();
        etaTimer?.Stop();
    }

    /// <summary>
    /// The licence event may be raised on any thread. The handler posts itself back to the UI
    /// thread before it touches bound properties and the quality field. It then raises every
    /// licence-dependent property and pulls in the stored quality, which may have been changed
    /// elsewhere.
    /// </summary>
    private void OnProStateChanged(object? sender, EventArgs e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnProStateChanged(sender, e));
            return;
        }
        OnPropertyChanged(nameof(IsPro));
        OnPropertyChanged(nameof(IsProMissing));
        OnPropertyChanged(nameof(CanChooseHigherQuality));
        OnPropertyChanged(nameof(HigherQualityToolTip));
        OnPropertyChanged(nameof(CanTransfer));
        SyncQualityFromLicense();
        Requery();
    }

    /// <summary>
    /// ReloadTargetsAsync reads manager.Devices afresh, so the new device list reaches Targets only
    /// through this handler or through SearchAsync.
    /// </summary>
    private void OnDevicesChanged(object? sender, EventArgs e)
    {
        // Während eines Transfers keine Geräteliste unter dem Benutzer tauschen.
        if (!IsBusy)
            Fire(ReloadTargetsAsync());
    }

    /// <summary>
    /// Also re-evaluates each device map's remove command, whose predicate depends on IsBusy.
    /// </summary>
    private void Requery()
    {
        RefreshDevicesCommand.NotifyCanExecuteChanged();
        TransferCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
        ChooseFolderCommand.NotifyCanExecuteChanged();
        foreach (var map in DeviceMaps)
            map.RemoveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Yes/no prompt supplied by the host. When it is null, AskAsync answers false, so replacements
    /// and removals are refused without a UI.
    /// </summary>
    public System.Func<string, Task<bool>>? Confirm { get; set; }

    /// <summary>Wählt einen Ordner als GPS-Ziel (Datenträger ohne WPD-Erkennung).</summary>
    public System.Func<Task<string?>>? PickFolder { get; set; }

    /// <summary>
    /// Message display supplied by the host. When it is null, folder errors and the device-restart
    /// hint are silently skipped.
    /// </summary>
    public System.Func<string, Task>? Inform { get; set; }

    /// <summary>Öffnet das passende Hilfe-Kapitel zur Garmin-Karte (plattformabhängig).</summary>
    public System.Action OpenHelp { get; set; } = static () => DorsaTia.App.Helpers.Hilfe.Kapitel(
        "garmin", OperatingSystem.IsWindows() ? "offline-karte" : "offline-karte-mac");

    /// <summary>
    /// One entry per storage of each device, rebuilt by ReloadTargetsAsync. The entries are new
    /// objects each time, so the selection is carried over by TargetKey.
    /// </summary>
    public ObservableCollection<GarminTargetChoice> Targets { get; } = new();

    /// <summary>
    /// Filled only by LoadRegions, from the manager's loaded regions.
    /// </summary>
    public ObservableCollection<GarminRegionItem> Regions { get; } = new();

    /// <summary>Zuletzt gelesene GPS-Dateiliste – Grundlage für Platzbedarf und Ersatzanzeige.</summary>
    private IReadOnlyList<GarminFileEntry> storageFiles = Array.Empty<GarminFileEntry>();

    /// <summary>
    /// Own map files on the selected storage, each with its own remove command; rebuilt by
    /// ReloadDeviceMapsAsync.
    /// </summary>
    public ObservableCollection<GarminDeviceMapItem> DeviceMaps { get; } = new();

    /// <summary>
    /// When true, CreateRequest passes GarminExportManager.CurrentTypStyle(); when false, the
    /// request's Style stays null.
    /// </summary>
    private bool useTdStyle = true;

    /// <summary>
    /// Read from static manager state, so changes arrive only through ProStateChanged, which raises
    /// the dependent properties.
    /// </summary>
    public bool IsPro => GarminExportManager.IsPro;

    public bool IsProMissing => !IsPro;

    /// <summary>Hinweisbanner, wenn keine MTP-Unterstützung vorhanden ist.</summary>
    public bool ShowNoMtpHint => !GarminExportManager.HasMtp;

    public string RoutingHintText => GarminExportTexts.L("GarminExport_RoutingHint");

    private GarminTargetChoice? selectedTarget;

    /// <summary>
    /// Acts only on a real change. UpdateSpace runs at once with the new target's free bytes but
    /// still with the old storageFiles; the device map reload it fires replaces storageFiles and
    /// calls UpdateSpace again.
    /// </summary>
    public GarminTargetChoice? SelectedTarget
    {
        get => selectedTarget;
        set
        {
            if (SetProperty(ref selectedTarget, value))
            {
                OnPropertyChanged(nameof(HasTarget));
                OnPropertyChanged(nameof(HasNoTarget));
                OnPropertyChanged(nameof(CanTransfer));
                UpdateSpace();
                Fire(ReloadDeviceMapsAsync());
            }
        }
    }

    public bool HasTarget => SelectedTarget != null;

    /// <summary>
    /// False while a search runs, so the "no device" state is not shown while the search is still
    /// in progress.
    /// </summary>
    public bool HasNoTarget => SelectedTarget == null && !IsSearching;

    private bool isSearching;

    /// <summary>
    /// The setter raises HasNoTarget and requeries the commands, because Refresh and ChooseFolder
    /// are disabled while a search runs.
    /// </summary>
    public bool IsSearching
    {
        get => isSearching;
        set
        {
            if (SetProperty(ref isSearching, value))
            {
                OnPropertyChanged(nameof(HasNoTarget));
                Requery();
            }
        }
    }

    public IRelayCommand RefreshDevicesCommand { get; }
    public IRelayCommand ChooseFolderCommand { get; }

    /// <summary>
    /// Refreshes the manager's devices first, then rebuilds Targets from them. ConfigureAwait(true)
    /// keeps the continuations on the UI context because the bound collections are changed
    /// afterwards. The finally block resets the flag even when the refresh throws.
    /// </summary>
    public async Task SearchAsync()
    {
        IsSearching = true;
        try
        {
            await manager.RefreshDevicesAsync().ConfigureAwait(true);
            await ReloadTargetsAsync().ConfigureAwait(true);
        }
        finally
        {
            IsSearching = false;
            Requery();
        }
    }

    /// <summary>
    /// Returns quietly when there is no picker or the user picks nothing. If the manager rejects
    /// the folder, the message shown depends on the cause: a folder that has a Garmin subfolder but
    /// fails IsSafeChosenFolder gets the unsafe-folder text, and any other rejection gets the
    /// no-Garmin-folder text.
    /// </summary>
    public async Task ChooseFolderAsync()
    {
        if (PickFolder == null)
            return;
        string? path = await PickFolder().ConfigureAwait(true);
        if (string.IsNullOrEmpty(path))
            return;
        if (!manager.AddChosenFolder(path))
        {
            string key = Directory.Exists(Path.Combine(path, "Garmin"))
                         && !GarminExportManager.IsSafeChosenFolder(path)
                ? "GarminExport_UnsafeFolder"
                : "GarminExport_NoGarminFolder";
            if (Inform != null)
                await Inform(Localization.Loc.Instance[key]).ConfigureAwait(true);
            return;
        }
        // After the search, the target whose folder root equals the picked path is selected,
        // ignoring trailing slashes and letter case. For example, "D:\Maps\" and "d:\maps" match,
        // while a USB device that happens to be selected keeps no priority.
        await SearchAsync().ConfigureAwait(true);
        // Den gerade gewählten Ordner vorauswählen, kein umgesteuertes USB-Gerät.
        GarminTargetChoice? chosen = Targets.FirstOrDefault(t => t.Storage is FolderGarminStorage
            && string.Equals(((FolderGarminStorage)t.Storage).RootPath.TrimEnd('\\', '/'),
                path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase));
        if (chosen != null)
            SelectedTarget = chosen;
    }

    /// <summary>
    /// Takes a snapshot of manager.Devices on the UI thread, then collects the choices on the
    /// thread pool. It clears and refills Targets on the UI context before choosing the selection.
    /// </summary>
    private async Task ReloadTargetsAsync()
    {
        // WMI-/Dateiabfragen nie auf dem UI-Thread.
        IReadOnlyList<GarminDevice> devices = manager.Devices;
        var previous = SelectedTarget;
        List<GarminTargetChoice> list = await Task.Run(() => CollectTargets(devices)).ConfigureAwait(true);
        Targets.Clear();
        foreach (GarminTargetChoice target in list)
            Targets.Add(target);
        // Keeps the previous selection when a new choice has the same TargetKey, because
        // CollectTargets always creates new objects.
        var keep = list.FirstOrDefault(c => previous != null && TargetKey(c) == TargetKey(previous));
        // Otherwise the device's preferred storage is chosen, then the first choice, and finally
        // null when there are no targets.
        keep ??= list.FirstOrDefault(c => ReferenceEquals(c.Storage, c.Device.PreferredStorage)) ?? list.FirstOrDefault();
        // SetProperty compares with the type's default equality. If that counts keep as equal to
        // previous, the old instance stays and no reload starts, which the check below makes up
        // for.
        SelectedTarget = keep;
        // Der Setter startet die Maps-Aktualisierung nur bei echtem Wechsel.
        if (ReferenceEquals(SelectedTarget, previous) && previous != null)
            await ReloadDeviceMapsAsync().ConfigureAwait(true);
        // Raised even when SelectedTarget did not change, for example null before and after, so
        // the view re-reads the empty state once the search has ended.
        OnPropertyChanged(nameof(HasNoTarget));
    }

    /// <summary>Alle wählbaren Ziele, Speicherkarten vor dem internen Speicher.</summary>
    private static List<GarminTargetChoice> CollectTargets(IReadOnlyList<GarminDevice> devices)
    {
        // OrderByDescending on a bool puts memory cards (true) before internal storage (false).
        // Reading FreeBytes may throw; free space then stays null, which UpdateSpace treats as
        // unknown and shows no free-space text for.
        var list = new List<GarminTargetChoice>();
        foreach (GarminDevice device in devices)
        {
            foreach (IGarminStorage storage in device.Storages.OrderByDescending(x => x.IsMemoryCard))
            {
                long? free = null;
                try { free = storage.FreeBytes; } catch (Exception) { }
                list.Add(new GarminTargetChoice(device, storage, free));
            }
        }
        return list;
    }

    // ------------------------------------------------------------------ Regionen

    public bool HasRegions => Regions.Count > 0;

    public bool HasNoRegions => Regions.Count == 0;

    /// <summary>
    /// Rebuilds Regions from the manager's candidates. For each region, DataText shows the oldest
    /// cache time among the region's extract paths. For example, paths cached at t1 and at a later
    /// t2 show t1, so a region built from several extracts reports its stalest part.
    /// </summary>
    private void LoadRegions()
    {
        Regions.Clear();
        foreach (GarminRegionCandidate candidate in manager.LoadedRegions())
        {
            var item = new GarminRegionItem(this, candidate);
            GarminRegionSource? source = GarminRegionCatalog.Find(candidate.Key);
            // Wie frisch der Datenstand ist.
            DateTime? newest = null;
            try
            {
                // When the catalog has no source, the null-conditional leaves times null and the
                // pattern test below fails, so newest stays null.
                List<DateTime>? times = source?.GeofabrikPaths.Select(p => manager.Service.Extracts.CachedAtUtc(p))
                    .Where(x => x.HasValue).Select(x => x!.Value).ToList();
                if (times is { Count: > 0 })
                    newest = times.Min();
            }
            catch (Exception) { /* Datenstand anzeigen ist Zugabe, kein Fehler */ }
            // Both a null value and default(DateTime) give null text; otherwise the UTC time is
            // shown as a local short date.
            item.DataText = newest is { } at && at != default
                ? string.Format(Localization.Loc.Instance["GarminExport_DataCached"], at.ToLocalTime().ToString("d"))
                : null;
            Regions.Add(item);
        }
        OnPropertyChanged(nameof(HasRegions));
        OnPropertyChanged(nameof(HasNoRegions));
        // Selection is applied before the sizes are fetched. The size refresh runs without being
        // awaited and can finish after this method returns.
        ApplyPreselection();
        Fire(RefreshSizesAsync());
    }

    /// <summary>
    /// Region key requested from outside; null means no region was requested.
    /// </summary>
    private string? preselect;

    /// <summary>
    /// Can be called after construction; it re-applies the selection to the current Regions list
    /// straight away.
    /// </summary>
    public void Preselect(string? regionKey)
    {
        preselect = regionKey;
        ApplyPreselection();
    }

    /// <summary>
    /// With a key, exactly the regions whose key matches case-insensitively are selected and all
    /// others are deselected, including those already on the device. Without a key, regions already
    /// on the device are deselected and the rest keep their state. When exactly one region exists,
    /// it is not on the device and a target is set, that region is then selected.
    /// </summary>
    private void ApplyPreselection()
    {
        foreach (GarminRegionItem item in Regions)
        {
            if (preselect != null)
                item.IsSelected = string.Equals(item.Key, preselect, StringComparison.OrdinalIgnoreCase);
            else if (item.IsOnDevice)
                item.IsSelected = false; // nie von sich aus als Ersatz auswählen
        }
        // Einzige Region ohne Vorauswahl und noch nicht auf dem Gerät: gleich auswählen.
        if (preselect == null && Regions.Count == 1 && !Regions[0].IsOnDevice && HasTarget)
            Regions[0].IsSelected = true;
    }

    /// <summary>Bei Auswahl die angezeigte Mindestgröße aktualisieren.</summary>
    internal void OnSelectionChanged()
    {
        UpdateSpace();
        OnPropertyChanged(nameof(CanTransfer));
        Requery();
    }

    /// <summary>
    /// Works through a snapshot of Regions one after another. A first estimate runs on the thread
    /// pool. When it is not exact, not estimated from OSM, has a catalog source and is not cropped
    /// to bounds, the remote extract size is fetched and the estimate is recomputed with it. After
    /// each await a newer call makes this one stop.
    /// </summary>
    internal async Task RefreshSizesAsync()
    {
        int generation = ++sizesGeneration;
        GarminExportService service = manager.Service;
        var regions = Regions.ToList();
        foreach (GarminRegionItem region in regions)
        {
            GarminMapRequest request = CreateRequest(region);
            GarminRegionSource? source = GarminRegionCatalog.Find(region.Key);
            // A zero or negative offline map size is passed as null, meaning "not known".
            long? offlineBytes = region.Candidate.OfflineMapBytes > 0L ? region.Candidate.OfflineMapBytes : null;
            GarminSizeEstimate estimate = await Task.Run(() => service.EstimateMapSize(request, null, offlineBytes)).ConfigureAwait(true);
            if (generation != sizesGeneration) return;
            region.Size = estimate;
            UpdateSpace();
            if (!estimate.IsExact && estimate.Kind != GarminSizeKind.EstimatedFromOsm
                && source != null && !source.CropToBounds)
            {
                long? remote = null;
                // A failed size query is only traced; the first estimate stays in place.
                try { remote = await service.Extracts.RemoteSizeAsync(source, CancellationToken.None).ConfigureAwait(true); }
                catch (Exception ex) { Trace.WriteLine("GarminExportViewModel.RefreshSizesAsync: " + ex.Message, "Warning"); }
                if (generation != sizesGeneration) return;
                if (remote != null)
                {
                    GarminSizeEstimate exact = await Task.Run(() => service.EstimateMapSize(request, remote, offlineBytes)).ConfigureAwait(true);
                    region.Size = exact;
                    UpdateSpace();
                }
            }
        }
    }

    public string? SelectionSizeText
    {
        get => selectionSizeText;
        private set
        {
            if (SetProperty(ref selectionSizeText, value))
                OnPropertyChanged(nameof(HasSelectionSize));
        }
    }

    private string? selectionSizeText;

    public bool HasSelectionSize => !string.IsNullOrEmpty(SelectionSizeText);

    /// <summary>
    /// A non-empty text blocks CanTransfer, so the setter also requeries the commands.
    /// </summary>
    public string? SpaceProblemText
    {
        get => spaceProblemText;
        private set
        {
            if (SetProperty(ref spaceProblemText, value))
            {
                OnPropertyChanged(nameof(HasSpaceProblem));
                OnPropertyChanged(nameof(CanTransfer));
                Requery();
            }
        }
    }

    private string? spaceProblemText;

    public bool HasSpaceProblem => !string.IsNullOrEmpty(SpaceProblemText);

    /// <summary>Letztes Platzergebnis, damit der Übertragungsvorgang nicht abweichend rechnet.</summary>
    internal GarminSpaceCheck.Result? LastSpaceCheck { get; private set; }

    /// <summary>
    /// Builds one pair per selected region: the estimated bytes and the size of a file on the
    /// storage whose name exactly (ordinal) matches the region's map file name, or 0 when there is
    /// none. GarminSpaceCheck.Check gets these pairs and the target's free bytes, which are null
    /// when unknown. The text calls the total approximate unless every selected size is exact, then
    /// adds unknown sizes, bytes to be replaced and free space. It reports a space problem only
    /// when a target exists and the check does not fit.
    /// </summary>
    internal void UpdateSpace()
    {
        var selected = Regions.Where(r => r.IsSelected).ToList();
        // With nothing selected, all three outputs are cleared, so no space problem can block the
        // transfer.
        if (selected.Count == 0)
        {
            SelectionSizeText = null;
            SpaceProblemText = null;
            LastSpaceCheck = null;
            return;
        }
        Localization.Loc loc = Localization.Loc.Instance;
        GarminTargetChoice? target = SelectedTarget;

        IReadOnlyList<GarminFileEntry> files = storageFiles;
        GarminSpaceCheck.Result check = GarminSpaceCheck.Check(
            selected.Select(r =>
            {
                GarminFileEntry? existing = files.FirstOrDefault(f =>
                    string.Equals(f.Name, GarminMapNaming.FileNameFor(r.Key), StringComparison.Ordinal));
                return (r.Size.Bytes, existing != null && existing.Size > 0L ? existing.Size : 0L);
            }),
            target?.FreeBytes);
        LastSpaceCheck = check;

        bool exact = selected.All(r => r.Size.IsExact);
        string totalText = OfflineMapsViewModel.FormatSize(check.TotalBytes);
        string text = string.Format(loc["GarminExport_SelectionTotal"], exact ? totalText : string.Format(loc["GarminExport_Approx"], totalText));
        if (check.HasUnknown)
            text += " + " + loc["GarminExport_SizeUnknown"];
        if (check.ReplacedBytes > 0)
            text += " · " + string.Format(loc["GarminExport_SelectionReplaced"], OfflineMapsViewModel.FormatSize(check.ReplacedBytes));
        if (target?.FreeBytes is { } free)
            text += " · " + string.Format(loc["GarminExport_SelectionFree"], TargetName(target), OfflineMapsViewModel.FormatSize(free));
        SelectionSizeText = text;

        SpaceProblemText = target != null && !check.Fits
            ? string.Format(loc["GarminExport_NotEnoughSpace"], TargetName(target),
                OfflineMapsViewModel.FormatSize(check.RequiredBytes), OfflineMapsViewModel.FormatSize(check.FreeBytes ?? 0))
            : null;
    }

    /// <summary>
    /// Shows as "model – storage name", for example the device model followed by its memory card's
    /// name.
    /// </summary>
    private static string TargetName(GarminTargetChoice target)
        => target.Device.Model + " – " + target.Storage.StorageName;

    /// <summary>
    /// Quality comes from EffectiveQuality, so requests built during a transfer use the quality
    /// fixed at its start.
    /// </summary>
    internal GarminMapRequest CreateRequest(GarminRegionItem region)
        => new()
        {
            RegionKey = region.Key,
            RegionDisplayName = region.Name,
            Bounds = region.Candidate.Bounds,
            Style = UseTdStyle ? GarminExportManager.CurrentTypStyle() : null,
            JavaMaxHeapMb = GarminExportManager.JavaHeapMb,
            Quality = EffectiveQuality,
        };

    /// <summary>
    /// Die Haupteinstellung. Ein Wert, den die Lizenz nicht erlaubt, wird nicht übernommen;
    /// die Oberfläche liest dann den bisherigen Wert erneut.
    /// </summary>
    public DorsaTia.GarminExport.GarminMapQuality Quality
    {
        // A value the licence does not allow is refused. The setter raises the quality
        // notifications anyway so that the radio buttons re-read the old value. An allowed change
        // is saved to GarminExportManager.Quality and the sizes are refreshed, because the
        // estimates depend on quality.
        get => quality;
        set
        {
            if (!GarminQualityPolicy.IsAllowed(value, IsPro))
            {
                RaiseQualityChanged();
                return;
            }
            if (SetProperty(ref quality, value))
            {
                GarminExportManager.Quality = value;
                OnPropertyChanged(nameof(IsQualityCompact));
                OnPropertyChanged(nameof(IsQualityStandard));
                OnPropertyChanged(nameof(IsQualityDetailed));
                Fire(RefreshSizesAsync());
            }
        }
    }

    /// <summary>Grenze auch in der Nutzerschnittstelle: erneut lesen, kein Status behalten.</summary>
    private void RaiseQualityChanged()
    {
        OnPropertyChanged(nameof(Quality));
        OnPropertyChanged(nameof(IsQualityCompact));
        OnPropertyChanged(nameof(IsQualityStandard));
        OnPropertyChanged(nameof(IsQualityDetailed));
    }

    /// <summary>
    /// Set when the licence changes while a transfer or removal runs. CatchUpQualitySync applies
    /// the change once the run has ended.
    /// </summary>
    private bool qualitySyncPending;

    /// <summary>
    /// Änderung außerhalb dieses Fensters: die gespeicherte Qualität wurde verstellt. Solange ein
    /// Vorgang unseren Stand nutzt, merken, danach nachziehen – sonst bleiben Oberfläche und
    /// gespeicherter Wert auseinander.
    /// </summary>
    private void SyncQualityFromLicense()
    {
        if (IsBusy)
        {
            qualitySyncPending = true;
            return;
        }
        GarminMapQuality stored = GarminExportManager.Quality;
        if (quality != stored)
        {
            quality = stored;
            RaiseQualityChanged();
            Fire(RefreshSizesAsync());
        }
    }

    /// <summary>
    /// Set at the start of TransferAsync and cleared in its finally block. While it is null,
    /// EffectiveQuality works out the quality from the setting and the licence on each read.
    /// </summary>
    private GarminMapQuality? runQuality;

    /// <summary>Qualität des laufenden Auftrags (fixiert); sonst die aktuelle Einstellung.</summary>
    internal GarminMapQuality EffectiveQuality => runQuality ?? GarminQualityPolicy.Effective(Quality, IsPro);

    /// <summary>
    /// Called from the finally blocks after IsBusy is set back to false; otherwise
    /// SyncQualityFromLicense would only defer the change again.
    /// </summary>
    private void CatchUpQualitySync()
    {
        if (qualitySyncPending)
        {
            qualitySyncPending = false;
            SyncQualityFromLicense();
        }
    }

    /// <summary>
    /// Starts with the stored setting copied in the constructor.
    /// </summary>
    private GarminMapQuality quality;

    public bool CanChooseHigherQuality => IsPro;

    public string? HigherQualityToolTip => IsProMissing ? GarminExportTexts.L("GarminExport_ProHint") : null;

    /// <summary>
    /// Radio-button binding: false assignments are ignored because the group clears the other
    /// options itself; only setting one to true changes Quality.
    /// </summary>
    public bool IsQualityCompact
    {
        get => Quality == GarminMapQuality.Compact;
        set { if (value) Quality = GarminMapQuality.Compact; }
    }

    public bool IsQualityStandard
    {
        get => Quality == GarminMapQuality.Standard;
        set { if (value) Quality = GarminMapQuality.Standard; }
    }

    public bool IsQualityDetailed
    {
        get => Quality == GarminMapQuality.Detailed;
        set { if (value) Quality = GarminMapQuality.Detailed; }
    }

    // ------------------------------------------------------------- Karten auf dem Gerät

    public bool HasDeviceMaps => DeviceMaps.Count > 0;

    /// <summary>
    /// Shown only when a target exists, so "no maps on the device" does not appear without a
    /// device.
    /// </summary>
    public bool HasNoDeviceMaps => DeviceMaps.Count == 0 && HasTarget;

    /// <summary>Erneutes Laden verwirft veraltete Antworten.</summary>
    private int deviceMapsGeneration;

    /// <summary>
    /// Built from the device name, the storage name and an identifier that depends on the storage
    /// type (device path, root path or device id), or empty for other types. This lets the same
    /// storage be recognised across reloads that create new choice objects.
    /// </summary>
    internal static string TargetKey(GarminTargetChoice c)
        => c.Device.Name + "|" + c.Storage.StorageName + "|"
           + ((c.Storage as WindowsMtpGarminStorage)?.DevicePath
              ?? (c.Storage as FolderGarminStorage)?.RootPath
              ?? (c.Storage as MacMtpGarminStorage)?.DeviceId
              ?? "");

    /// <summary>
    /// Starts a task without awaiting it. Only a faulted task is handled: its base exception is
    /// traced with the "Error" category, which also observes the exception. Successful and
    /// cancelled tasks leave no trace.
    /// </summary>
    private static void Fire(Task task)
    {
        task.ContinueWith(t => Trace.WriteLine($"GarminExportViewModel: {t.Exception?.GetBaseException()}", "Error"),
            TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Two reads on the thread pool: GarminFilesOf gives the device's Garmin files, used for
    /// IsOnDevice, and ListGarminFolder gives the selected storage's listing, used for DeviceMaps
    /// and storageFiles. Either failure gives an empty list. Results are dropped if a newer reload
    /// started or the selection changed during the awaits.
    /// </summary>
    internal async Task ReloadDeviceMapsAsync()
    {
        int generation = ++deviceMapsGeneration;
        GarminTargetChoice? target = SelectedTarget;
        IReadOnlyList<GarminFileEntry> files = Array.Empty<GarminFileEntry>();
        if (target != null)
        {
            try
            {
                files = await Task.Run(() => GarminDeviceHint.GarminFilesOf(target.Device)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GarminExportViewModel.ReloadDeviceMapsAsync: " + ex.Message, "Warning");
            }
        }
        IReadOnlyList<GarminFileEntry> listed = Array.Empty<GarminFileEntry>();
        if (target != null)
        {
            listed = await Task.Run<IReadOnlyList<GarminFileEntry>>(() =>
            {
                try { return target.Storage.ListGarminFolder(); }
                catch (Exception) { return Array.Empty<GarminFileEntry>(); }
            }).ConfigureAwait(true);
        }
        if (generation != deviceMapsGeneration || !ReferenceEquals(target, SelectedTarget))
            return;
        storageFiles = listed;
        DeviceMaps.Clear();
        if (target != null)
        {
            // Only files that OwnMapsOf accepts are listed. A file is matched to a region by map
            // file name regardless of case; a file with no match shows an empty name.
            foreach (GarminFileEntry file in GarminDeviceHint.OwnMapsOf(listed))
            {
                GarminRegionItem? match = Regions.FirstOrDefault(r =>
                    string.Equals(GarminMapNaming.FileNameFor(r.Key), file.Name, StringComparison.OrdinalIgnoreCase));
                // The entry is captured for the remove command, which checks IsBusy before it can
                // run.
                GarminFileEntry entry = file;
                DeviceMaps.Add(new GarminDeviceMapItem(file, match?.Name ?? "",
                    new RelayCommand(() => Fire(RemoveAsync(entry)), () => !IsBusy)));
            }
        }
        // IsOnDevice comes from the device file list (files), not from the storage listing, and is
        // false for every region when there is no target.
        foreach (GarminRegionItem region in Regions)
            region.IsOnDevice = target != null && GarminDeviceHint.IsOnDevice(region.Key, files);
        // Preselection runs again because it depends on IsOnDevice and HasTarget. Space is checked
        // again with the new storageFiles.
        ApplyPreselection();
        UpdateSpace();
        OnPropertyChanged(nameof(HasDeviceMaps));
        OnPropertyChanged(nameof(HasNoDeviceMaps));
        OnPropertyChanged(nameof(CanTransfer));
        Requery();
    }

    // --------------------------------------------------------------------- Stil

    public bool UseTdStyle
    {
        // A style change alters the request's Style, so the sizes are estimated again.
        get => useTdStyle;
        set
        {
            if (SetProperty(ref useTdStyle, value))
            {
                OnPropertyChanged(nameof(UseGarminStyle));
                Fire(RefreshSizesAsync());
            }
        }
    }

    /// <summary>
    /// Inverse of UseTdStyle, for the second radio button.
    /// </summary>
    public bool UseGarminStyle
    {
        get => !useTdStyle;
        set => UseTdStyle = !value;
    }

    public string CurrentStyleText
        => string.Format(Localization.Loc.Instance["GarminExport_StyleCurrent"], GarminExportManager.CurrentStyleName);

    private string? toolsHint;

    public string? ToolsHint
    {
        get => toolsHint;
        private set
        {
            if (SetProperty(ref toolsHint, value))
                OnPropertyChanged(nameof(HasToolsHint));
        }
    }

    public bool HasToolsHint => !string.IsNullOrEmpty(ToolsHint);

    /// <summary>
    /// Sums the sizes of the packages still missing; when none are missing the hint is null and the
    /// banner is hidden. It runs in the constructor and again after each build in TransferAsync,
    /// since a build may have downloaded the tools.
    /// </summary>
    private void UpdateToolsHint()
    {
        // Ein Fehler hier (z. B. kaputtes Paket-Manifest) blendet nur den Hinweis aus.
        try
        {
            var missing = manager.Service.Tools.MissingPackages();
            ToolsHint = missing.Count == 0
                ? null
                : string.Format(Localization.Loc.Instance["GarminExport_ToolsHint"],
                    OfflineMapsViewModel.FormatSize(missing.Sum(p => p.Size)));
        }
        catch (Exception)
        {
            ToolsHint = null;
        }
    }

    // ----------------------------------------------------------------- Laufzustand

    private bool isBusy;

    /// <summary>
    /// A change raises IsIdle and CanTransfer and requeries the commands: Cancel is enabled only
    /// while busy, and everything else only while idle.
    /// </summary>
    public bool IsBusy
    {
        get => isBusy;
        private set
        {
            if (SetProperty(ref isBusy, value))
            {
                OnPropertyChanged(nameof(IsIdle));
                OnPropertyChanged(nameof(CanTransfer));
                Requery();
            }
        }
    }

    public bool IsIdle => !IsBusy;

    private double progressPercent;

    // Raw-Setter: die Begrenzung auf 0–100 erfolgt im Aufrufer.
    public double ProgressPercent
    {
        get => progressPercent;
        private set => SetProperty(ref progressPercent, value);
    }

    private bool isIndeterminate;

    public bool IsIndeterminate
    {
        get => isIndeterminate;
        private set => SetProperty(ref isIndeterminate, value);
    }

    private string? statusText;

    public string? StatusText
    {
        get => statusText;
        private set
        {
            if (SetProperty(ref statusText, value))
                OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrEmpty(StatusText);

    private bool statusIsError;

    public bool StatusIsError
    {
        get => statusIsError;
        private set => SetProperty(ref statusIsError, value);
    }

    /// <summary>
    /// All four conditions must hold. For example, a selected region on a storage with too little
    /// free space keeps the transfer disabled through HasSpaceProblem.
    /// </summary>
    public bool CanTransfer
        => !IsBusy && SelectedTarget != null && Regions.Any(r => r.IsSelected) && !HasSpaceProblem;

    public IRelayCommand TransferCommand { get; }
    public IRelayCommand CancelCommand { get; }
    public IRelayCommand HelpCommand { get; }

    /// <summary>
    /// Progress&lt;T&gt; captures the synchronization context that was current when TransferAsync
    /// created it, so these updates to bound properties go through that context. Stages not listed
    /// give null and are ignored before any text or progress changes.
    /// </summary>
    private void Report(GarminExportProgress p, string regionName)
    {
        Localization.Loc loc = Localization.Loc.Instance;
        string? stage = p.Stage switch
        {
            GarminExportStage.Tools => loc["GarminExport_StageTools"],
            GarminExportStage.Download => string.Format(loc["GarminExport_StageDownload"], regionName),
            GarminExportStage.Split => string.Format(loc["GarminExport_StageSplit"], regionName),
            GarminExportStage.Build => string.Format(loc["GarminExport_StageBuild"], regionName),
            GarminExportStage.Transfer => string.Format(loc["GarminExport_StageTransfer"], regionName),
            GarminExportStage.Verify => loc["GarminExport_StageVerify"],
            GarminExportStage.Remove => loc["GarminExport_StageRemove"],
            _ => null
        };
        if (stage == null)
            return;
        // Adds "bytes / total" when the total is known, only the bytes when they alone are
        // positive, and nothing otherwise.
        if (p.TotalBytes > 0)
            stage += "  " + OfflineMapsViewModel.FormatSize(p.Bytes) + " / " + OfflineMapsViewModel.FormatSize(p.TotalBytes);
        else if (p.Bytes > 0)
            stage += "  " + OfflineMapsViewModel.FormatSize(p.Bytes);
        StatusText = stage;
        StatusIsError = false;

        // During a transfer the bar follows the time estimate's step percentage. Without an
        // estimate it follows p.Percent, clamped to 0–100, and becomes indeterminate when no
        // percentage is given.
        if (eta != null)
        {
            eta.Report(p);
            UpdateEta();
        }
        else
        {
            IsIndeterminate = !p.Percent.HasValue;
            if (p.Percent.HasValue) ProgressPercent = Math.Clamp(p.Percent.Value, 0, 100);
        }
    }

    // -------------------------------------------------------------- Auftragszeit

    /// <summary>Zeitschätzung dieses Auftrags (nur während eines Transfers).</summary>
    private GarminExportEta? eta;

    /// <summary>Aktualisiert die Zeitanzeige jede Sekunde.</summary>
    private DispatcherTimer? etaTimer;

    public string? EtaText
    {
        get => etaText;
        private set
        {
            if (SetProperty(ref etaText, value))
                OnPropertyChanged(nameof(HasEta));
        }
    }

    public bool HasEta => !string.IsNullOrEmpty(EtaText);

    private string? etaText;

    /// <summary>Gespeicherte Durchsätze als Vorgabe für die erste Schätzung.</summary>
    private GarminRateStore? rateStore;

    /// <summary>
    /// Created on first use, from a "rates.txt" file in the service's root folder.
    /// </summary>
    private GarminRateStore Rates
        => rateStore ??= new GarminRateStore(Path.Combine(manager.Service.RootFolder, "rates.txt"));

    /// <remarks>Test-Haken.</remarks>
    internal void SetEtaForTests(GarminExportEta? value)
    {
        eta = value;
        UpdateEta();
    }

    /// <summary>Vorbereitung: zählt nur, was der Vorgang wirklich holt.</summary>
    private async Task<GarminExportEta> CreateEtaAsync(GarminRegionItem region)
    {
        // Missing tool packages count toward the estimate; if they cannot be listed, the tools
        // step counts as 0 bytes.
        GarminExportService service = manager.Service;
        long tools = 0;
        try { tools = service.Tools.MissingPackages().Sum(x => x.Size); } catch (Exception) { }

        GarminRegionSource? source = GarminRegionCatalog.Find(region.Key);
        long download = 0;
        long pbf = 0;
        if (source != null)
        {
            // If every extract path is fresh in the cache, there is no download and the input size
            // is the sum of the cached files. Otherwise the remote size counts as both download
            // and input, or 0 when it is unknown.
            bool cached = await Task.Run(() => source.GeofabrikPaths.All(service.Extracts.IsFresh)).ConfigureAwait(true);
            if (cached)
                pbf = source.GeofabrikPaths.Sum(p => new FileInfo(service.Extracts.CachePathFor(p)).Length);
            else
            {
                long? remote = null;
                try { remote = await service.Extracts.RemoteSizeAsync(source, CancellationToken.None).ConfigureAwait(true); }
                catch (Exception) { }
                pbf = download = remote ?? 0;
            }
        }
        // Uses the region's estimated map size when present; otherwise the size is worked out from
        // the input bytes at the effective quality.
        long roughImg = region.Size.Bytes ?? GarminSizeEstimator.FromPbf(pbf, EffectiveQuality);
        return new GarminExportEta(Rates, tools, download, pbf, roughImg, EffectiveQuality,
            region.Size.IsExact, null);
    }

    /// <summary>
    /// The timer is created once and reused for each region. Its one-second tick keeps the elapsed
    /// time moving even when no progress arrives.
    /// </summary>
    private void StartEtaTimer()
    {
        if (etaTimer == null)
        {
            etaTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            etaTimer.Tick += (_, _) => UpdateEta();
        }
        etaTimer.Start();
    }

    /// <summary>
    /// Only stops the timer and clears the estimate and its text; the timer object stays for the
    /// next transfer.
    /// </summary>
    private void StopEta()
    {
        etaTimer?.Stop();
        eta = null;
        EtaText = null;
    }

    /// <summary>
    /// Formats step number, step count, step name, remaining and total minutes and elapsed time.
    /// When the step has no percentage, it adds the "running" note and makes the bar indeterminate.
    /// </summary>
    private void UpdateEta()
    {
        if (eta == null) return;
        Localization.Loc loc = Localization.Loc.Instance;
        GarminEtaSnapshot snap = eta.Snapshot();
        EtaText = string.Format(loc["GarminExport_EtaLine"], snap.Step, snap.StepCount,
            StepName(snap.Stage), FormatMinutes(snap.Remaining), FormatMinutes(snap.Total), FormatElapsed(snap.Elapsed))
            + (snap.StepPercent != null ? "" : " · " + loc["GarminExport_EtaRunning"]);
        IsIndeterminate = snap.StepPercent == null;
        if (snap.StepPercent != null) ProgressPercent = Math.Clamp(snap.StepPercent.Value, 0, 100);
    }

    /// <summary>
    /// Every stage other than the first four, including Verify and Remove, is shown with the
    /// transfer step name.
    /// </summary>
    internal static string StepName(GarminExportStage stage)
    {
        Localization.Loc loc = Localization.Loc.Instance;
        return stage switch
        {
            GarminExportStage.Tools => loc["GarminExport_StepTools"],
            GarminExportStage.Download => loc["GarminExport_StepDownload"],
            GarminExportStage.Split => loc["GarminExport_StepSplit"],
            GarminExportStage.Build => loc["GarminExport_StepBuild"],
            _ => loc["GarminExport_StepTransfer"],
        };
    }

    /// <summary>
    /// Null or under 60 seconds gives the under-a-minute text. Otherwise minutes are rounded to
    /// even on halves: 150 s = 2.5 min shows 2, and 210 s = 3.5 min shows 4.
    /// </summary>
    internal static string FormatMinutes(TimeSpan? t)
    {
        Localization.Loc loc = Localization.Loc.Instance;
        if (t == null || t.Value.TotalSeconds < 60)
            return loc["GarminExport_EtaUnderMinute"];
        return string.Format(loc["GarminExport_EtaMinutes"], Math.Round(t.Value.TotalMinutes).ToString("0"));
    }

    /// <summary>Dauerzähler m:ss bzw. h:mm:ss.</summary>
    internal static string FormatElapsed(TimeSpan t)
        => t.TotalHours >= 1
            ? ((int)t.TotalHours) + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00")
            : ((int)t.TotalMinutes) + ":" + t.Seconds.ToString("00");

    /// <summary>
    /// Without a Confirm callback every question is answered no.
    /// </summary>
    private Task<bool> AskAsync(string message)
        => Confirm != null ? Confirm(message) : Task.FromResult(false);

    /// <summary>
    /// Takes a snapshot of the target and the selected regions first; since OnDevicesChanged skips
    /// reloads while busy, the target stays fixed for the run. Regions already on the device are
    /// replaced only after confirmation, with one bulleted name per line.
    /// </summary>
    public async Task TransferAsync()
    {
        if (!CanTransfer)
            return;
        GarminTargetChoice target = SelectedTarget!;
        List<GarminRegionItem> selected = Regions.Where(r => r.IsSelected).ToList();
        Localization.Loc loc = Localization.Loc.Instance;

        var replacing = selected.Where(r => r.IsOnDevice).ToList();
        if (replacing.Count > 0 && !await AskAsync(string.Format(loc["GarminExport_ConfirmReplace"],
                Environment.NewLine, string.Join(Environment.NewLine, replacing.Select(r => "• " + r.Name)))).ConfigureAwait(true))
            return;

        cancellation = new CancellationTokenSource();
        CancellationToken ct = cancellation.Token;
        // Für den ganzen Auftrag fest – keine Qualität, die zwischen zwei Schritten wechselt.
        runQuality = GarminQualityPolicy.Effective(Quality, IsPro);
        IsBusy = true;
        GarminExportManager.TransferRunning = true;
        var done = new List<string>();
        var warnings = new List<string>();
        try
        {
            // The regions run one after another. Each gets its own time estimate, and a work lock
            // on its key under the service root folder is held during build and transfer. A region
            // is deselected only when it is finished, so after a failure or cancel only the
            // unfinished regions stay selected.
            foreach (GarminRegionItem region in selected)
            {
                string name = region.Name;
                var progress = new Progress<GarminExportProgress>(p => Report(p, name));
                GarminMapRequest request = CreateRequest(region);
                GarminExportEta regionEta = await CreateEtaAsync(region).ConfigureAwait(true);
                eta = regionEta;
                StartEtaTimer();
                UpdateEta();
                using (GarminWorkLock.ForRegion(manager.Service.RootFolder, region.Key))
                {
                    string img = await manager.Service.BuildAsync(request, false, progress, ct).ConfigureAwait(true);
                    UpdateToolsHint();
                    // region.IsOnDevice tells the transfer to replace an existing map. The
                    // protocol is written for each region, and verification warnings are collected
                    // for the final message.
                    GarminTransferResult result = await manager.Service.TransferAsync(target.Storage, img, region.IsOnDevice, progress, ct).ConfigureAwait(true);
                    WriteProtocol(result, "uebertragung");
                    warnings.AddRange(result.Diff.Warnings);
                }
                eta?.Complete();
                done.Add(region.Name);
                region.IsSelected = false;
            }
            IsIndeterminate = false;
            ProgressPercent = 100;
            StatusText = string.Format(GarminExportTexts.L("GarminExport_Done"), string.Join(", ", done));
            // Shows at most five warnings, followed by an ellipsis when there are more, and points
            // to the protocol folder.
            if (warnings.Count > 0)
                StatusText += Environment.NewLine + string.Format(loc["GarminExport_VerifyWarning"],
                    string.Join(", ", warnings.Take(5)) + (warnings.Count > 5 ? " …" : ""), GarminExportManager.ProtocolFolder);
        }
        catch (OperationCanceledException)
        {
            // Cancellation resets the bar and shows the cancelled text instead of an error.
            IsIndeterminate = false;
            ProgressPercent = 0;
            StatusText = loc["GarminExport_Cancelled"];
        }
        catch (GarminVerificationException ex)
        {
            string protocol = WriteProtocol(ex.Result, "abweichung");
            Fail(string.Format(loc["GarminExport_Error_Verify"], protocol), ex);
        }
        catch (GarminExportException ex)
        {
            Fail(TextFor(ex.Error), ex);
            // Kann ein hängendes Gerät die Ursache sein: Hinweis statt nur Fehlertext.
            await OfferDeviceRestartHintAsync(ex.Error).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Fail(ex.Message, ex);
        }
        finally
        {
            // IsBusy is cleared before CatchUpQualitySync so that a deferred licence change is
            // applied now rather than deferred again. The device maps are then reloaded to show
            // the new state, and sizes are refreshed because runQuality is gone.
            StopEta();
            runQuality = null;
            IsBusy = false;
            GarminExportManager.TransferRunning = false;
            cancellation?.Dispose();
            cancellation = null;
            CatchUpQualitySync();
            await RefreshAfterChangeAsync().ConfigureAwait(true);
            Fire(RefreshSizesAsync());
        }
    }

    /// <summary>Nimmt eine eigene Karte vom Gerät, nach Rückfrage.</summary>
    private async Task RemoveAsync(GarminFileEntry entry)
    {
        // Checks again that a target exists, nothing is running and the file name is one of this
        // program's own map files, even though the command's predicate already covers IsBusy.
        GarminTargetChoice? target = SelectedTarget;
        if (target == null || IsBusy || !GarminMapNaming.IsOwnMapFile(entry.Name))
            return;
        Localization.Loc loc = Localization.Loc.Instance;
        if (!await AskAsync(string.Format(loc["GarminExport_ConfirmRemove"], entry.Name)).ConfigureAwait(true))
            return;
        IsBusy = true;
        GarminExportManager.TransferRunning = true;
        IsIndeterminate = true;
        StatusText = loc["GarminExport_StageRemove"];
        try
        {
            // Runs with CancellationToken.None, so the Cancel command has no effect on a removal.
            GarminTransferResult result = await manager.Service.RemoveAsync(target.Storage, entry.Name, CancellationToken.None).ConfigureAwait(true);
            WriteProtocol(result, "entfernen");
            StatusText = string.Format(loc["GarminExport_Removed"], entry.Name);
            StatusIsError = false;
        }
        catch (GarminVerificationException ex)
        {
            string protocol = WriteProtocol(ex.Result, "abweichung");
            Fail(string.Format(loc["GarminExport_Error_Verify"], protocol), ex);
        }
        catch (GarminExportException ex)
        {
            Fail(TextFor(ex.Error), ex);
            await OfferDeviceRestartHintAsync(ex.Error).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Fail(ex.Message, ex);
        }
        finally
        {
            // Same order as in TransferAsync: IsBusy is cleared before the deferred quality sync,
            // and the device state is reloaded last.
            IsIndeterminate = false;
            IsBusy = false;
            GarminExportManager.TransferRunning = false;
            CatchUpQualitySync();
            await RefreshAfterChangeAsync().ConfigureAwait(true);
        }
    }

    /// <summary>Geräteliste neu lesen und Ersatzkennzeichnung aktualisieren.</summary>
    private async Task RefreshAfterChangeAsync()
    {
        // Called from finally blocks, so exceptions are only traced; an exception here would
        // otherwise escape the finally block and replace the outcome already shown.
        try
        {
            await ReloadDeviceMapsAsync().ConfigureAwait(true);
            GarminTargetChoice? target = SelectedTarget;
            if (target != null)
            {
                IReadOnlyList<GarminFileEntry> files = await Task.Run(
                    () => DorsaTia.GarminExport.GarminDeviceHint.GarminFilesOf(target.Device)).ConfigureAwait(true);
                // Passes the fresh device file list to the manager so its view of the device
                // matches what the last operation left on it.
                manager.UpdateDeviceFiles(files);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("GarminExportViewModel.RefreshAfterChangeAsync: " + ex.Message, "Warning");
        }
    }

    /// <summary>
    /// Traces the full exception and, when present, the last build output; the user sees only the
    /// formatted message with the error flag set.
    /// </summary>
    private void Fail(string message, Exception ex)
    {
        Trace.WriteLine($"GarminExport: {ex}", "Error");
        // Java-Fehler sind das Einzige, was wirklich hilft; nicht der UI-Text allein.
        if (!string.IsNullOrEmpty(manager.Service.LastBuildLog))
            Trace.WriteLine("GarminExport Java-Ausgabe:\n" + manager.Service.LastBuildLog, "Info");
        IsIndeterminate = false;
        StatusText = string.Format(Localization.Loc.Instance["GarminExport_Failed"], message);
        StatusIsError = true;
    }

    /// <summary>
    /// The name starts with a "yyyyMMdd-HHmmss" local timestamp, then the kind and the map file
    /// name without extension. It returns the folder even when writing failed, so messages can
    /// still point to it.
    /// </summary>
    private static string WriteProtocol(GarminTransferResult result, string kind)
    {
        // Zeitstempel vorn: die Dateien ordnen sich chronologisch über alle Vorgänge.
        string folder = GarminExportManager.ProtocolFolder;
        try
        {
            GarminExportService.WriteProtocol(result, folder,
                DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + kind + "-" + Path.GetFileNameWithoutExtension(result.FileName));
        }
        catch (Exception ex)
        {
            Trace.WriteLine("GarminExport: Protokoll nicht schreibbar: " + ex.Message, "Warning");
        }
        return folder;
    }

    /// <summary>
    /// Fehler, nach denen ein Neustart des Geräts helfen kann – nur bei dieser Verbindungsart.
    /// </summary>
    internal static bool SuggestsDeviceRestart(GarminExportError error, GarminConnectionKind kind)
        => kind == GarminConnectionKind.Mtp
            && error is GarminExportError.Unknown
                or GarminExportError.TransferTimeout
                or GarminExportError.TransferFailed
                or GarminExportError.PartialFileLeft;

    private async Task OfferDeviceRestartHintAsync(GarminExportError error)
    {
        // Reads the current selection's connection kind; with no selection, no Inform callback or
        // a non-matching error, it returns without a message.
        var kind = SelectedTarget?.Device.Kind;
        if (Inform == null || kind is not { } k || !SuggestsDeviceRestart(error, k))
            return;
        await Inform(Localization.Loc.Instance["GarminExport_DeviceHangHint"]).ConfigureAwait(true);
    }

    /// <summary>
    /// Maps each error code to its message; the verification text also names the protocol folder.
    /// Unlisted codes such as Unknown fall back to the build error text.
    /// </summary>
    internal static string TextFor(GarminExportError error)
    {
        Localization.Loc loc = Localization.Loc.Instance;
        return error switch
        {
            GarminExportError.ToolsDownloadFailed => loc["GarminExport_Error_Tools"],
            GarminExportError.ToolsChecksumMismatch => loc["GarminExport_Error_Checksum"],
            GarminExportError.OsmDownloadFailed or GarminExportError.OsmDataInvalid => loc["GarminExport_Error_Osm"],
            GarminExportError.RegionNotSupported => loc["GarminExport_Error_Region"],
            GarminExportError.JavaNotStartable => loc["GarminExport_Error_Java"],
            GarminExportError.BuildFailed => loc["GarminExport_Error_Build"],
            GarminExportError.DeviceGone => loc["GarminExport_Error_DeviceGone"],
            GarminExportError.NotEnoughSpace => loc["GarminExport_Error_Space"],
            GarminExportError.TransferTimeout => loc["GarminExport_Error_Timeout"],
            GarminExportError.TargetExists => loc["GarminExport_Error_TargetExists"],
            GarminExportError.ForbiddenFileName => loc["GarminExport_Error_Forbidden"],
            GarminExportError.OldMapRemovedNewMissing => loc["GarminExport_Error_OldRemoved"],
            GarminExportError.VerificationFailed => string.Format(
                loc["GarminExport_Error_Verify"], GarminExportManager.ProtocolFolder),
            GarminExportError.BuildInProgressElsewhere => loc["GarminExport_Error_Busy"],
            GarminExportError.TransferFailed => loc["GarminExport_Error_TransferFailed"],
            GarminExportError.FileTooLargeForFat32 => loc["GarminExport_Error_TooLarge"],
            GarminExportError.DeleteNeedsWpd => loc["GarminExport_Error_DeleteNeedsWpd"],
            GarminExportError.PartialFileLeft => loc["GarminExport_Error_PartialLeft"],
            _ => loc["GarminExport_Error_Build"],
        };
    }
}
