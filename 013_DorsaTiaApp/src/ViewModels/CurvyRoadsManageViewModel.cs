/*
 * Drives the settings panel for the curvy-roads data. It works out which file is in effect (a
 * stored override or the catalog's default package), reports its size and date, and runs the
 * update check, download, import and delete through the DisplayMapCatalog. Five level toggles are
 * mirrored to and from the settings service, and every change to data or levels ends by invoking
 * OverlayRefreshRequested so the host can rebuild the overlay. The host wires UI behaviour through
 * the callback properties, and each one left null has a fallback. IsBusy and _downloadCts are
 * shared by the update check, the download and both cancel entry points.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.Core.Maps;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Verwaltung des Curvy-Roads-Layers im Settings-Bereich: Status/Größe, In-App-Download,
/// optionales Override per Datei, Löschen und die Auswahl der angezeigten Level.
/// </summary>
public partial class CurvyRoadsManageViewModel : ViewModelBase
{
    private readonly DisplayMapCatalog _catalog;
    private readonly Func<string?> _overridePathGetter;
    private readonly Core.Services.ISettingsService? _settings;
    /// <summary>
    /// Set only while LoadTiersFromSettings copies stored values into the toggles, so the change
    /// handlers do not write them straight back or trigger an overlay rebuild.
    /// </summary>
    private bool _loadingTiers;

    /// <summary>Bestätigungs-Callback, bekommt den Lösch-Text und antwortet mit Ja/Nein.</summary>
    public Func<string, Task<bool>>? ConfirmDeleteAsync { get; set; }

    /// <summary>Bestätigungs-Callback für eine erkannte neue Version (Text mit Größe); nicht
    /// gesetzt gilt als «ja».</summary>
    public Func<string, Task<bool>>? ConfirmUpdateAsync { get; set; }

    /// <summary>Vor dem Löschen: Overlay abräumen.</summary>
    public Action? OverlayTeardownRequested { get; set; }

    /// <summary>Nach jeder Daten- oder Level-Änderung: Overlay neu aufbauen.</summary>
    public Action? OverlayRefreshRequested { get; set; }

    /// <summary>Datei-Auswahl für «Daten importieren…».</summary>
    public Func<Task<string?>>? PickCurvyDataFileAsync { get; set; }

    /// <summary>Übernimmt einen explizit gewählten Pfad. Nicht gesetzt → der Pfad wird direkt in den
    /// Settings gespeichert.</summary>
    public Action<string?>? CurvyDataPathSetter { get; set; }

    [ObservableProperty] private string _statusText = string.Empty;
    [ObservableProperty] private string _effectivePath = string.Empty;

    // Level-Auswahl. Jede Änderung wird sofort gespeichert, danach werden die Hinweise neu berechnet
    // und der Overlay-Neuaufbau (OverlayRefreshRequested) angestoßen.
    [ObservableProperty] private bool _tier1Enabled = true;
    [ObservableProperty] private bool _tier2Enabled = true;
    [ObservableProperty] private bool _tier3Enabled = true;
    [ObservableProperty] private bool _scenicTopEnabled = true;

    /// <summary>Prüft, ob der Layer Scenic-Features enthält. Injizierbar für Tests.</summary>
    public Func<string, bool> ScenicLayerProbe { get; set; } = CurvyScenicLayer.IsPresent;

    /// <summary>
    /// Defaults to false, unlike the other levels, but the constructor overwrites all five from
    /// settings right away.
    /// </summary>
    [ObservableProperty] private bool _scenicGoodEnabled;

    [ObservableProperty] private string _progressText = string.Empty;
    /// <summary>
    /// Toggling busy re-evaluates cancel, download and delete availability, so those buttons flip
    /// as soon as a check or download starts or ends.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CancelDownloadCommand)), NotifyCanExecuteChangedFor(nameof(DownloadCommand)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private bool _isBusy;

    /// <summary>
    /// Only the catalog's own package counts here: it switches the button between download and
    /// update and gates deletion, whereas an override file makes IsInstalled true without setting
    /// this.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(DownloadButtonText)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private bool _isDefaultInstalled;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DownloadButtonText))]
    private bool _isInstalled;

    [ObservableProperty] private double _progressPercent;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] private string _errorText = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUpdateHint))] private string _updateHintText = string.Empty;

    /// <summary>
    /// Exists only while an update check or download is running; both cancel methods act through it
    /// and do nothing when it is null.
    /// </summary>
    private CancellationTokenSource? _downloadCts;

    /// <param name="overridePathGetter">Liefert den gespeicherten Pfad-Override zur Laufzeit (kann null sein);
    /// wird bei <see cref="RefreshStatus"/> neu gelesen.</param>
    public CurvyRoadsManageViewModel(DisplayMapCatalog catalog, Func<string?>? overridePathGetter = null, Core.Services.ISettingsService? settings = null)
    {
        _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        // A missing getter becomes one that always returns null, so the effective path then comes
        // only from the catalog.
        _overridePathGetter = overridePathGetter ?? (() => null);
        _settings = settings;
        // Levels load before the status is read, with _loadingTiers set, so construction writes
        // nothing back to settings.
        LoadTiersFromSettings();
        RefreshStatus();
    }

    /// <summary>Standard-Ablageort der Daten.</summary>
    public string DefaultDataPath => CurvyDataLocator.DefaultPath(_catalog);

    /// <summary>Aktuell gewählte Level (aus den Toggles).</summary>
    public CurvyTierSelection Tiers => new(Tier1Enabled, Tier2Enabled, Tier3Enabled, ScenicTopEnabled, ScenicGoodEnabled);

    /// <summary>
    /// Hint visibility depends on IsInstalled, so each install-state change re-announces the three
    /// hint properties.
    /// </summary>
    partial void OnIsInstalledChanged(bool value)
    {
        RefreshHiddenHints();
    }

    partial void OnTier1EnabledChanged(bool value)
    {
        PersistTier(1, value);
    }

    partial void OnTier2EnabledChanged(bool value)
    {
        PersistTier(2, value);
    }

    partial void OnTier3EnabledChanged(bool value)
    {
        PersistTier(3, value);
    }

    partial void OnScenicTopEnabledChanged(bool value)
    {
        PersistTier(4, value);
    }

    partial void OnScenicGoodEnabledChanged(bool value)
    {
        PersistTier(5, value);
    }

    /// <summary>
    /// Levels are numbered 1 to 3 for the curvy tiers, 4 for scenic top and 5 for scenic good.
    /// </summary>
    private void PersistTier(int tier, bool enabled)
    {
        if (_loadingTiers)
        {
            return;
        }

        // The write comes first because the hint properties read levels back from settings rather
        // than from the toggles.
        CurvyTierSettings.Write(_settings, tier, enabled);
        RefreshHiddenHints();
        OverlayRefreshRequested?.Invoke();
    }

    /// <summary>Hinweis bei installierten Daten: Layer nicht aktiv oder kein Curvy-Level ausgewählt → der
    /// Pin-Popover zeigt keine Wertung.</summary>
    public bool IsCurvyHiddenHintVisible =>
        _settings is not null && IsInstalled
        && (!CurvyTierSettings.IsCurvyActive(_settings) || !CurvyTierSettings.Read(_settings).IsAnyEnabled);

    /// <summary>Hinweis bei Layer mit Scenic-Geometrie: Scenic nicht aktiv oder kein Scenic-Level gewählt → der
    /// Pin-Popover zeigt nie «Angenehmer Kurvenabschnitt».</summary>
    public bool IsScenicHiddenHintVisible =>
        _settings is not null && IsInstalled && HasScenicLayer
        && (!CurvyTierSettings.IsScenicActive(_settings) || !ScenicLevelChosen);

    /// <summary>Hinweis: Daten installiert, aber der Layer enthält keine Scenic-Geometrie.</summary>
    public bool IsScenicLayerMissingHintVisible => IsInstalled && !HasScenicLayer;

    /// <summary>
    /// Probes EffectivePath, which falls back to the default location when no file is in effect.
    /// </summary>
    private bool HasScenicLayer => ScenicLayerProbe(EffectivePath);

    private bool ScenicLevelChosen
    {
        get
        {
            var tiers = CurvyTierSettings.Read(_settings);
            return tiers.ScenicTop || tiers.ScenicGood;
        }
    }

    /// <summary>Berechnete Hint-Sichtbarkeit neu melden.</summary>
    public void RefreshHiddenHints()
    {
        OnPropertyChanged(nameof(IsCurvyHiddenHintVisible));
        OnPropertyChanged(nameof(IsScenicHiddenHintVisible));
        OnPropertyChanged(nameof(IsScenicLayerMissingHintVisible));
    }

    private void LoadTiersFromSettings()
    {
        _loadingTiers = true;
        try
        {
            var tiers = CurvyTierSettings.Read(_settings);
            Tier1Enabled = tiers.Tier1;
            Tier2Enabled = tiers.Tier2;
            Tier3Enabled = tiers.Tier3;
            ScenicTopEnabled = tiers.ScenicTop;
            ScenicGoodEnabled = tiers.ScenicGood;
        }
        finally
        {
            _loadingTiers = false;
        }
    }

    [RelayCommand]
    private async Task BrowseCurvyDataAsync()
    {
        if (PickCurvyDataFileAsync is null)
        {
            return;
        }

        var filePath = await PickCurvyDataFileAsync();
        // A cancelled picker or a blank path leaves settings and status untouched.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        // The injected setter takes precedence; without it the path goes to the CurvyDataPath
        // setting, and without settings it is not stored.
        if (CurvyDataPathSetter is not null)
        {
            CurvyDataPathSetter(filePath);
        }
        else
        {
            _settings?.Set<string>("CurvyDataPath", filePath);
        }

        RefreshStatus();
        OverlayRefreshRequested?.Invoke();
    }

    public bool HasError => !string.IsNullOrEmpty(ErrorText);

    /// <summary>Hinweis «aktuell / Server nicht erreichbar» nach der Update-Prüfung.</summary>
    public bool HasUpdateHint => !string.IsNullOrEmpty(UpdateHintText);

    /// <summary>
    /// The text is looked up on each read, and IsDefaultInstalled raises a change for it, so the
    /// label follows the install state.
    /// </summary>
    public string DownloadButtonText => Loc.Instance[IsDefaultInstalled ? "CurvyManage_Update" : "CurvyManage_Download"];

    /// <summary>Datenstatus lesen: Default-Datei oder Override, Größe/Änderungsdatum.</summary>
    public void RefreshStatus()
    {
        IsDefaultInstalled = _catalog.IsInstalled("curvy");

        // EffectivePath falls back to the default location so the panel can still show where data
        // would go; IsInstalled additionally requires the resolved file to exist on disk.
        var effective = CurvyDataLocator.ResolveEffectivePath(_overridePathGetter(), _catalog.CurvyPmtilesPath());
        EffectivePath = effective ?? CurvyDataLocator.DefaultPath(_catalog);
        IsInstalled = effective is not null && File.Exists(effective);

        if (IsInstalled)
        {
            // Size is shown in MiB with one decimal, e.g. 3,145,728 bytes gives 3.0, followed by
            // the last-write time in the current culture's general short format.
            var info = new FileInfo(EffectivePath);
            StatusText = string.Format(
                Loc.Instance["CurvyManage_StatusInstalled"],
                (info.Length / (double)(1024 * 1024)).ToString("F1"),
                info.LastWriteTime.ToString("g"));
        }
        else
        {
            StatusText = Loc.Instance["CurvyManage_StatusNotInstalled"];
        }
    }

    private bool CanDownload() => !IsBusy;

    /// <summary>Prüft, ob auf dem Server neue Daten liegen. Aktuell oder nicht erreichbar → Hinweis und kein
    /// Download; sonst Rückfrage mit der Größe.</summary>
    private async Task<bool> NeueDatenGewuenschtAsync()
    {
        // The check reuses the busy flag and token so Cancel works during it; the finally block
        // clears both before the switch, so the confirmation dialog runs while the view model is
        // not busy.
        IsBusy = true;
        ProgressPercent = 0;
        ProgressText = Loc.Instance["CurvyUpdate_Searching"];
        _downloadCts = new CancellationTokenSource();
        CurvyUpdateResult info;
        try
        {
            info = await _catalog.CheckCurvyUpdateAsync(_downloadCts.Token);
        }
        catch (OperationCanceledException)
        {
            // A cancelled check means no download; the finally block still resets the busy state
            // and token.
            return false;
        }
        finally
        {
            _downloadCts?.Dispose();
            _downloadCts = null;
            IsBusy = false;
            ProgressText = string.Empty;
        }

        // Any state other than up-to-date or not checkable is treated as an available update.
        switch (info.State)
        {
            case CurvyUpdateState.UpToDate:
                UpdateHintText = Loc.Instance["CurvyUpdate_UpToDate"];
                return false;
            case CurvyUpdateState.NotCheckable:
                UpdateHintText = Loc.Instance["CurvyUpdate_ServerUnreachable"];
                return false;
            default:
                // When the server reports no size, the installed package size is used for the
                // confirmation text.
                var bytes = info.RemoteBytes ?? _catalog.InstalledSizeBytes("curvy");
                var text = string.Format(Loc.Instance["CurvyUpdate_Confirm"], OfflineMapsViewModel.FormatSize(bytes));
                // A missing confirmation callback counts as consent.
                return ConfirmUpdateAsync is null || await ConfirmUpdateAsync(text);
        }
    }

    [RelayCommand(CanExecute = nameof(CanDownload))]
    private async Task DownloadAsync()
    {
        ErrorText = string.Empty;
        UpdateHintText = string.Empty;

        // The update check runs only when the default package is installed; a first download, or
        // one over an override, goes straight ahead.
        if (IsDefaultInstalled && !await NeueDatenGewuenschtAsync())
        {
            return;
        }

        IsBusy = true;
        ProgressPercent = 0;
        ProgressText = string.Empty;
        _downloadCts = new CancellationTokenSource();

        try
        {
            var region = new DisplayMapRegion(
                "curvy",
                Loc.Instance["Settings_CurvyRoads"],
                _catalog.CurvyPackageUrl,
                0);

            // Progress<T> posts reports to the context captured at construction here, so the bound
            // properties change on the caller's thread.
            var progress = new Progress<(long Bytes, long Total)>(p =>
            {
                // Bytes are multiplied before dividing, e.g. 52,428,800 of 209,715,200 bytes gives
                // 25; an unknown total of 0 shows 0 instead of dividing by zero.
                var pct = p.Total > 0 ? (int)(p.Bytes * 100 / p.Total) : 0;
                ProgressPercent = pct;
                ProgressText = string.Format(
                    Loc.Instance["CurvyManage_Progress"],
                    (p.Bytes / (double)(1024 * 1024)).ToString("F0"),
                    (p.Total / (double)(1024 * 1024)).ToString("F0"),
                    pct);
            });

            var ok = await _catalog.DownloadAsync(region, progress, _downloadCts.Token);
            // A false result after a cancel request is not reported as a failure.
            if (!ok && !_downloadCts.IsCancellationRequested)
            {
                ErrorText = Loc.Instance["CurvyManage_DownloadFailed"];
            }
        }
        finally
        {
            // Runs on success, failure, cancel or exception: the token is dropped, busy ends, and
            // status and overlay are refreshed from what is now on disk.
            _downloadCts?.Dispose();
            _downloadCts = null;
            IsBusy = false;
            RefreshStatus();
            OverlayRefreshRequested?.Invoke();
        }
    }

    private bool CanCancelDownload() => IsBusy;

    [RelayCommand(CanExecute = nameof(CanCancelDownload))]
    private void CancelDownload()
    {
        _downloadCts?.Cancel();
    }

    /// <summary>Abbruch von außen; der laufende Aufrufer räumt selbst auf.</summary>
    public void CancelPendingDownload()
    {
        // Same effect as the cancel command, but callable regardless of whether that command is
        // currently enabled.
        _downloadCts?.Cancel();
    }

    /// <summary>
    /// Deletion targets only the catalog package, so an override file alone never enables it.
    /// </summary>
    private bool CanDelete() => IsDefaultInstalled && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanDelete))]
    private async Task DeleteAsync()
    {
        ErrorText = string.Empty;
        // Integer division truncates to whole MiB, e.g. 15,728,640 bytes gives 15 and anything
        // under 1,048,576 bytes gives 0.
        var sizeMb = _catalog.InstalledSizeBytes("curvy") / (1024 * 1024);
        var text = string.Format(Loc.Instance["CurvyManage_DeleteConfirm"], sizeMb);
        var confirmed = ConfirmDeleteAsync is null || await ConfirmDeleteAsync(text);
        if (!confirmed)
        {
            return;
        }

        // The overlay is torn down before the package is removed and rebuilt only after the status
        // reflects the new state.
        OverlayTeardownRequested?.Invoke();
        _catalog.Delete("curvy");
        // Success is judged by asking the catalog again after Delete, and a package still present
        // sets the error text.
        if (_catalog.IsInstalled("curvy"))
        {
            ErrorText = Loc.Instance["CurvyManage_DeleteFailed"];
        }

        RefreshStatus();
        OverlayRefreshRequested?.Invoke();
    }
}
