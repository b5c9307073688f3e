/*
 * Backs the settings page: the constructor reads every stored setting, repairs values that older
 * configurations saved as display labels and writes the repaired form back, then wires license,
 * offline-download and language events to property notifications posted on the UI thread. The
 * option lists are rebuilt from localized strings on each read, so the language handler only needs
 * to raise change notifications for them. Database, BaseCamp and folder actions are exposed as
 * events for the view to handle. The handler delegates are kept in fields so the same instances
 * can later be detached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Import;
using DorsaTia.App.Services;
using DorsaTia.Core.Services;
using DorsaTia.Core.Video;
using DorsaTia.Data;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// At least 1 even if the license reports zero or negative days; 365 when there is no current
    /// license or it reports no validity period.
    /// </summary>
    public int LicenseMaxDuration => Math.Max(1, LicenseGate.Current?.ValidDays ?? 365);

    // Registrierungsdatum des Lizenzschlüssels mit Resttagen bzw. Hinweis auf
    // abgelaufene Lizenz.
    public string LicenseKeyInfo
    {
        get
        {
            // Returns the "no valid key" text when there is no license, its key is empty or it has
            // no install date. Otherwise the date is formatted in the current culture's short date
            // pattern, e.g. "Registered at: 03.02.2024 - Remaining days: 12".
            var loc = Localization.Loc.Instance;
            var lic = LicenseGate.Current;
            if (lic is null || string.IsNullOrEmpty(lic.LicenseKey) || lic.InstalledAt is not { } reg)
                return loc["AbEinst_Text_NoValidLicenseKeyFound"];
            // A missing RemainingDays counts as 0 and therefore shows the expired text.
            var days = lic.RemainingDays ?? 0;
            var text = $"{loc["AbEinst_Text_LicenseRegisteredAt"]}: {reg.ToString("d", CultureInfo.CurrentCulture)}";
            if (days <= 0)
                return $"{text} - {loc["AbEinst_Text_LicenseHasExpired"]}";
            return $"{text} - {loc["AbEinst_Text_RemainingDays"]}: {days}";
        }
    }

    // Label-Farbe nach Ablauftermin: > 14 Tage grün, sonst rot.
    public IBrush LicenseExpirationBrush =>
        LicenseDaysRemaining > 14
            ? new SolidColorBrush(Color.FromRgb(0, 128, 0))
            : new SolidColorBrush(Color.FromRgb(200, 0, 0));

    // Aktualisiert die Lizenzanzeige; vom Lizenz-Event über den UI-Thread aufgerufen.
    public void RefreshLicenseInfo()
    {
        // One notification per derived license property, including the brush, which only changes
        // through LicenseDaysRemaining; leaving one out leaves that binding showing the old state.
        OnPropertyChanged(nameof(HasNoValidLicense));
        OnPropertyChanged(nameof(HasValidLicense));
        OnPropertyChanged(nameof(LicenseDaysRemaining));
        OnPropertyChanged(nameof(LicenseMaxDuration));
        OnPropertyChanged(nameof(LicenseKeyInfo));
        OnPropertyChanged(nameof(LicenseExpirationBrush));
    }

    public string Author { get; } = "Dipl.-Ing. Jonas Beispiel";
    /// <summary>
    /// ToString(3) gives major.minor.build, e.g. "2.4.1"; empty when the assembly carries no
    /// version.
    /// </summary>
    public string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "";

    public SettingsViewModel(ISettingsService settings)
    {
        _settings = settings;
        // Each field is set directly rather than through its property, so loading raises no change
        // notifications and writes nothing back.
        _homeLatitude = settings.Get("HomeLatitude", 48.14);
        _homeLongitude = settings.Get("HomeLongitude", 11.58);
        // Migration pattern: the stored value is normalized, then compared with what Get returns
        // for an empty default; when they differ the normalized form is written. For example, a
        // stored "Imperial" becomes "mi" and is saved, while an already valid "km" causes no
        // write.
        _distanceUnit = MigrateDistanceUnit(settings.Get("DistanceUnit", "km") ?? "km");
        if (_distanceUnit != settings.Get("DistanceUnit", "")) settings.Set("DistanceUnit", _distanceUnit);
        _lastExportPath = settings.Get("LastExportPath", "") ?? "";
        _graphHopperApiKey = settings.Get("GraphHopperApiKey", "") ?? "";
        _hereApiKey = settings.Get("HereApiKey", "") ?? "";
        _azureMapsApiKey = settings.Get("AzureMapsApiKey", "") ?? "";
        _trackConversionWayPointNumber = settings.Get("TrackConversionWayPointNumber", 29);
        _routingPointsMaximum = settings.Get("RoutingPointsMaximum", 29);
        _routingMinimumDistance = settings.Get("RoutingMinimumDistance", 1.0);
        _strokeThickness = settings.Get("StrokeThickness", 4);
        _language = MigrateLanguage(settings.Get("Language", "en-US") ?? "en-US");
        if (_language != settings.Get("Language", "")) settings.Set("Language", _language);
        _locationServices = MigrateLocationServices(settings.Get("LocationServices", "0") ?? "0");
        if (_locationServices != settings.Get("LocationServices", ""))
            settings.Set("LocationServices", _locationServices);
        _homeAddressLine1 = settings.Get("HomeAddressLine1", "") ?? "";
        _homeAddressLine2 = settings.Get("HomeAddressLine2", "") ?? "";
        _instantSharingOneDriveEnabled = settings.Get("InstantSharingOneDriveEnabled", false);
        _instantSharingOneDrivePath = settings.Get("InstantSharingOneDrivePath", "") ?? "";
        _instantSharingGoogleDriveEnabled = settings.Get("InstantSharingGoogleDriveEnabled", false);
        _instantSharingGoogleDrivePath = settings.Get("InstantSharingGoogleDrivePath", "") ?? "";
        _instantSharingICloudDriveEnabled = settings.Get("InstantSharingICloudDriveEnabled", false);
        _instantSharingICloudDrivePath = settings.Get("InstantSharingICloudDrivePath", "") ?? "";
        _trackDisplay = MigratePointCount(settings.Get("TrackDisplay", "20000") ?? "20000");
        if (_trackDisplay != settings.Get("TrackDisplay", "")) settings.Set("TrackDisplay", _trackDisplay);
        _routeDisplay = MigratePointCount(settings.Get("RouteDisplay", "20000") ?? "20000");
        if (_routeDisplay != settings.Get("RouteDisplay", "")) settings.Set("RouteDisplay", _routeDisplay);
        _cacheMapsLocally = settings.Get("CacheMapsLocally", false);
        _onlineTerrainReliefEnabled = settings.Get("OnlineTerrainReliefEnabled", false);
        _curvyRoadsOverlayEnabled = settings.Get("CurvyRoadsOverlayEnabled", true);
        _curvyDataPath = settings.Get("CurvyDataPath", "") ?? "";
        _showCoverageFrames = settings.Get("ShowCoverageFrames", true);
        _selectedDeviceTemplate = Core.Services.DeviceTemplateCatalog.FindByName(
            settings.Get("DeviceTemplate", ""));
        _supportedDevice = settings.Get("SupportedDevice", SupportedDeviceDefault) ?? "";
        _supportedDeviceGpxFolder = settings.Get("SupportedDeviceGpxFolder", @"\Internal Storage\GPX") ?? "";
        _supportedDevicePoiFolder = settings.Get("SupportedDevicePoiFolder", @"\Internal Storage\POI") ?? "";
        _supportedDeviceScreenshotFolder = settings.Get("SupportedDeviceScreenshotFolder", @"\Internal Storage\Screenshot") ?? "";
        _supportedDeviceMemoryCardFolder = settings.Get("SupportedDeviceMemoryCardFolder", @"\Memory Card\Garmin\GPX") ?? "";
        _isDeviceAutoDetectEnabled = settings.Get("IsDeviceAutoDetectEnabled", false);
        // Stored as an int flag; anything outside 0..1 is clamped, e.g. 5 becomes 1.
        _isTrackColoringEnabled = Math.Clamp(settings.Get("IsTrackColoringEnabled", 1), 0, 1);
        // Keeps the saved color index inside the current list, so a stored index past its end
        // falls back to the last entry.
        _currentTrackColorIndex = Math.Clamp(settings.Get("CurrentTrackColorIndex", 0),
                                              0, TrackColoringItems.Count - 1);
        _localCacheFolder = settings.Get("LocalCacheFolder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorsatia", "Cache")) ?? "";
        _routeConversionOption = settings.Get("RouteConversionOption", 0);
        _roundTripTargetKey = settings.Get("RoundTripTargetKey", "Route") ?? "Route";
        _shapingPointOptionKey = settings.Get("ShapingPointOptionKey", "AUTO") ?? "AUTO";

        // Live-Update des Abschnitts "Lizenz". UI-Thread marshalln!
        if (LicenseGate.Current is { } lic)
        {
            // The license raises StateChanged possibly off the UI thread; posting
            // RefreshLicenseInfo keeps the notifications on the dispatcher.
            _licenseStateChanged = () => Avalonia.Threading.Dispatcher.UIThread.Post(RefreshLicenseInfo);
            lic.StateChanged += _licenseStateChanged;
        }

        // Diese Singletons werden als Dienst vom App-Container geholt - ohne
        // Container sind die Getter null; dann bleiben die Unterbereiche aus.
        if (App.Services?.GetService(typeof(ValhallaTileCatalog)) is ValhallaTileCatalog catalog &&
            App.Services.GetService(typeof(DisplayMapCatalog)) is DisplayMapCatalog displayCatalog)
        {
            // Only created when both catalogs resolve; otherwise OfflineMaps stays unset and the
            // page shows no offline-map section. The engine check is passed as a method group, not
            // called here.
            OfflineMaps = new OfflineMapsViewModel(catalog, displayCatalog,
                App.Services.GetService(typeof(OfflineDownloadService)) as OfflineDownloadService,
                NativeOfflineEngineAvailable);
            // Die Liste folgt dem Download-Dienst: Zustand und Fortschritt, im UI-Thread.
            if (OfflineMaps.Coordinator is { } downloads)
            {
                // Captured as a local so the posted lambdas keep talking to this instance even if
                // the property is reassigned later.
                var maps = OfflineMaps;
                _downloadsChanged = () => Avalonia.Threading.Dispatcher.UIThread.Post(maps.NotifyChanged);
                // Closes over id, done and total so each post delivers the values of its own
                // progress event.
                _downloadProgress = (id, done, total) => Avalonia.Threading.Dispatcher.UIThread.Post(() => maps.ReportProgress(id, done, total));
                downloads.StateChanged += _downloadsChanged;
                downloads.ProgressChanged += _downloadProgress;
            }
        }
        // Offline-Setup-Unterbereich
        if (App.Services?.GetService(typeof(OfflineSetupService)) is OfflineSetupService setup &&
            App.Services.GetService(typeof(DisplayMapCatalog)) is DisplayMapCatalog)
        {
            // The catalog was already type-checked in the condition, so the cast after the second
            // lookup is expected to succeed.
            OfflineExtras = new OfflineExtrasViewModel(setup,
                (DisplayMapCatalog)App.Services.GetService(typeof(DisplayMapCatalog))!, settings);
        }
        _platform = App.Services?.GetService(typeof(IPlatformService)) as IPlatformService;
        _offlineMapsFolderSetting = settings.Get("OfflineMapsFolder", "") ?? "";

        // Runs after the sub-view-models and platform service are set, so extended settings can
        // rely on them.
        LoadExtendedSettings(settings);

        // Each listed property builds its labels with L(...) on every read; raising these names
        // after a language switch makes bound lists and hints re-read in the new language.
        _locChanged = (_, _) =>
        {
            OnPropertyChanged(nameof(DistanceUnitOptions));
            OnPropertyChanged(nameof(LanguageOptions));
            OnPropertyChanged(nameof(UserProfileOptions));
            OnPropertyChanged(nameof(LocationServicesOptions));
            OnPropertyChanged(nameof(TrackDisplayOptions));
            OnPropertyChanged(nameof(RouteDisplayOptions));
            OnPropertyChanged(nameof(AnimationSpeedOptions));
            OnPropertyChanged(nameof(SelectedAnimationSpeed));
            OnPropertyChanged(nameof(TrackConversionWayPointNumbers));
            OnPropertyChanged(nameof(ConversionsHint));
            OnPropertyChanged(nameof(RangeMarkerOptions));
            OnPropertyChanged(nameof(AutomaticRoutingOptions));
            OnPropertyChanged(nameof(RoutingTimeoutOptions));
            OnPropertyChanged(nameof(WayPointImportOptions));
            OnPropertyChanged(nameof(ActionButtonSizeOptions));
            OnPropertyChanged(nameof(ApiKeysHint));
            OnPropertyChanged(nameof(DatabaseHint));
            OnPropertyChanged(nameof(LicenseKeyInfo));
            OnPropertyChanged(nameof(VideoSpeedOptions));
            OnPropertyChanged(nameof(VideoBitrateOptions));
            OnPropertyChanged(nameof(VideoBitrateMaxOptions));
            OnPropertyChanged(nameof(VideoBufferSizeOptions));
            OnPropertyChanged(nameof(VideoStillImageOptions));
            OnPropertyChanged(nameof(VideoCockpitOptions));
        };
        Loc.Instance.PropertyChanged += _locChanged;
    }

    private static bool NativeOfflineEngineAvailable()
    {
        // Any exception while constructing the engine or querying it is reported as "not
        // available" instead of breaking the settings page.
        try { return new NativeValhallaEngine().IsAvailable; }
        catch { return false; }
    }

    // Storage-value migration: older configurations hold the full language label
    // instead of the culture code.
    internal static string MigrateLanguage(string stored) => stored switch
    {
        "en-US" or "de-DE" or "fr-FR" or "es-ES" or "it-IT" or "pt-PT" or "nl-NL" => stored,
        _ when stored.StartsWith("English", StringComparison.OrdinalIgnoreCase) => "en-US",
        _ when stored.StartsWith("Deutsch", StringComparison.OrdinalIgnoreCase) => "de-DE",
        _ when stored.StartsWith("Français", StringComparison.OrdinalIgnoreCase) ||
               stored.StartsWith("Francais", StringComparison.OrdinalIgnoreCase) => "fr-FR",
        _ when stored.StartsWith("Español", StringComparison.OrdinalIgnoreCase) ||
               stored.StartsWith("Espanol", StringComparison.OrdinalIgnoreCase) => "es-ES",
        _ when stored.StartsWith("Italiano", StringComparison.OrdinalIgnoreCase) => "it-IT",
        _ when stored.StartsWith("Português", StringComparison.OrdinalIgnoreCase) ||
               stored.StartsWith("Portugues", StringComparison.OrdinalIgnoreCase) => "pt-PT",
        _ when stored.StartsWith("Nederlands", StringComparison.OrdinalIgnoreCase) => "nl-NL",
        _ => "en-US",
    };

    /// <summary>
    /// Exact "0"/"1" pass through; old labels map by prefix, case-insensitive, e.g. "Don't use" →
    /// "0", "Use location" → "1"; anything else turns location services off.
    /// </summary>
    internal static string MigrateLocationServices(string stored) => stored switch
    {
        "0" or "1" => stored,
        _ when stored.StartsWith("Use", StringComparison.OrdinalIgnoreCase) => "1",
        _ when stored.StartsWith("Don", StringComparison.OrdinalIgnoreCase) => "0",
        _ => "0",
    };

    // Older configurations hold the unit label instead of "km" / "mi".
    internal static string MigrateDistanceUnit(string stored) => stored switch
    {
        "km" or "mi" => stored,
        _ when stored.StartsWith("Imperial", StringComparison.OrdinalIgnoreCase) ||
               stored.StartsWith("Anglo", StringComparison.OrdinalIgnoreCase) ||
               stored.StartsWith("Mile", StringComparison.OrdinalIgnoreCase) => "mi",
        _ => "km",
    };

    // Older configurations hold a label; only its leading number is kept and must be one of
    // "5000", "10000", "20000", "50000" or "100000", otherwise "20000" is used.
    internal static string MigratePointCount(string stored)
    {
        // Valid keys return unchanged. Otherwise the leading run of digits and dots is taken and
        // the dots dropped: "20.000 points" → "20.000" → "20000". "1,000,000" stops at the comma
        // giving "1", which is not listed, so the result is "20000".
        if (stored is "5000" or "10000" or "20000" or "50000" or "100000") return stored;
        var n = new string(stored.TakeWhile(c => char.IsDigit(c) || c == '.').Where(char.IsDigit).ToArray());
        return n switch { "5000" => "5000", "10000" => "10000", "20000" => "20000", "50000" => "50000", "100000" => "100000", _ => "20000" };
    }

    private void PersistComboKey(string key, string value)
    {
        // An empty selection, e.g. while a combo box is cleared, leaves the stored value
        // untouched.
        if (string.IsNullOrEmpty(value)) return;
        _settings.Set(key, value);
    }

    public event Action<string>? CloudDriveUnavailable;

    /// <summary>Die View öffnet den Ordnerdialog für den lokalen Google-Drive-Ordner.</summary>
    public event Action? GoogleDriveFolderPickRequested;

    /// <summary>Setzt Schalter und Pfad der OneDrive-Freigabe zurück.</summary>
    public void ResetOneDriveSharing()
    {
        InstantSharingOneDrivePath = "";
        InstantSharingOneDriveEnabled = false;
        // Unlike the Google Drive and iCloud resets, this also clears the separate
        // OneDriveRootDirectory key.
        _settings.Set("OneDriveRootDirectory", "");
    }

    public void ResetGoogleDriveSharing()
    {
        InstantSharingGoogleDrivePath = "";
        InstantSharingGoogleDriveEnabled = false;
    }

    public void ResetICloudSharing()
    {
        InstantSharingICloudDrivePath = "";
        InstantSharingICloudDriveEnabled = false;
    }

    /// <summary>
    /// The toolkit generates a SaveCommand for binding; it flushes everything set through
    /// _settings.
    /// </summary>
    [RelayCommand]
    private void Save() => _settings.Save();

    /// <summary>
    /// Keys stay kilometres in invariant form, such as "100", whatever the display unit; only the
    /// label switches. A new list is built on every read.
    /// </summary>
    public IReadOnlyList<SettingsOption> RangeMarkerOptions =>
        new[] { 25, 50, 75, 100, 125, 150, 175, 200, 250, 300, 400, 500 }
            .Select(km => new SettingsOption(km.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                             Radiustext(km))).ToList();

    // Im Imperial-Modus wird der Radius in Meilen angezeigt.
    private string Radiustext(int km) =>
        Einheiten.Meilen ? $"{Einheiten.DistanzWert(km):0} {L("Set_MiRadiusAroundHome")}" : $"{km} {L("Set_KmRadiusAroundHome")}";

    // "0" = no automatic calculation / "1" = automatic calculation.
    public IReadOnlyList<SettingsOption> AutomaticRoutingOptions => [new SettingsOption("0", L("Set_AutomaticRoutingOff")), new SettingsOption("1", L("Set_AutomaticRoutingOn"))];

    public event Action<bool>? AutomaticRoutingToggled;

    // Routing timeout from 5 to 30 seconds in steps of 5.
    public IReadOnlyList<SettingsOption> RoutingTimeoutOptions =>
        new[] { 5000, 10000, 15000, 20000, 25000, 30000 }
            .Select(ms => new SettingsOption(ms.ToString(System.Globalization.CultureInfo.InvariantCulture),
                (ms / 1000).ToString() + " " + L("Set_Seconds"))).ToList();

    public string ApiKeysHint => L("Set_Hint_ApiKeys");

    public string DatabaseHint => L("Set_Db_Hint");

    public string DatabaseFilePath => Database?.FilePath ?? "";

    public string DatabaseSizeInfo
    {
        get
        {
            var db = Database;
            // Empty when no database is registered or its file does not exist yet.
            if (db is null || !db.FileExists) return "";
            try
            {
                long bytes = new System.IO.FileInfo(db.FilePath).Length;
                // Shows the total across all tables returned by CountRows.
                long rows = db.CountRows().Values.Sum();
                return string.Format(L("Set_Db_SizeFormat"), FormatBytes(bytes), rows);
            }
            catch (Exception ex)
            { DebugLog.Write($"SettingsViewModel.DatabaseSizeInfo failed: {ex.Message}"); return ""; }
        }
    }

    /// <summary>
    /// Resolved from the container on every access; null when there is no container or no
    /// registered database.
    /// </summary>
    internal Data.TdDatabase? Database => App.Services?.GetService(typeof(Data.TdDatabase)) as Data.TdDatabase;

    public void RefreshDatabaseInfo()
    {
        OnPropertyChanged(nameof(DatabaseFilePath));
        OnPropertyChanged(nameof(DatabaseSizeInfo));
    }

    // Human-readable file size, formatted in the current culture.
    internal static string FormatBytes(long bytes)
    {
        string[] units = { "Bytes", "KB", "MB", "GB" };
        double v = bytes;
        int u = 0;
        // Divides by 1024 until below 1024 or the GB unit is reached: 1536 → "1.5 KB" (decimal
        // separator by culture), 500 → "500 Bytes", and 5 TB stays "5120.0 GB".
        while (v >= 1024 && u < units.Length - 1) { v /= 1024; u++; }
        return v.ToString(u == 0 ? "F0" : "F1", CultureInfo.CurrentCulture) + " " + units[u];
    }

    public event Action? ExportDatabaseRequested;
    public event Action? ImportDatabaseRequested;
    public event Action? OpenDatabaseViewerRequested;
    /// <summary>Import einer BaseCamp-Datenbank angefordert.</summary>
    public event Action? ImportBaseCampRequested;

    /// <summary>Fordert den BaseCamp-Import an.</summary>
    public void RequestImportBaseCamp() => ImportBaseCampRequested?.Invoke();

    /// <summary>Status der gefundenen BaseCamp-Fassung.</summary>
    public string BaseCampStatusText
    {
        get
        {
            // Searches for an installation on every read, so the text reflects the current machine
            // state whenever the binding refreshes.
            var best = BaseCampFund.Suchen();
            return best == null
                ? Localization.Loc.Instance["Bc_NotFound"]
                : string.Format(Localization.Loc.Instance["Bc_Found"], best.Fassung ?? string.Empty).Trim();
        }
    }

    public void RequestExportDatabase() => ExportDatabaseRequested?.Invoke();
    public void RequestImportDatabase() => ImportDatabaseRequested?.Invoke();
    public void RequestOpenDatabaseViewer() => OpenDatabaseViewerRequested?.Invoke();

    // Handling of imported waypoints: ask the user / ignore / waypoints as POIs /
    // waypoints as Tracks / waypoints as Routes.
    public IReadOnlyList<SettingsOption> WayPointImportOptions => [new SettingsOption(4.ToString(), L("Set_WpAskUser")), new SettingsOption(0.ToString(), L("Set_WpIgnore")),
         new SettingsOption(1.ToString(), L("Set_WpAsPois")), new SettingsOption(2.ToString(), L("Set_WpAsTracks")), new SettingsOption(3.ToString(), L("Set_WpAsRoutes"))];

    // Action button sizes 70/120/150/240, default 120.
    public IReadOnlyList<SettingsOption> ActionButtonSizeOptions => [new SettingsOption("70", L("Set_ActionButtonCompact")), new SettingsOption("120", L("Set_ActionButtonStandard")),
         new SettingsOption("150", L("Set_ActionButtonLarger")), new SettingsOption("240", L("Set_ActionButtonLarge"))];

    public void ResetSynchronizeAll()
    {
        // Clears the path before switching off, matching the cloud-drive reset methods.
        SynchronizeAllDirectory = "";
        IsSynchronizeAllEnabled = false;
    }

    /// <summary>
    /// Path of the debug log file.
    /// </summary>
    public string LogFilePath => DebugLog.FilePath;

    /// <summary>Raised when the weather map option is toggled.</summary>
    public event Action? WeatherMapToggled;

    /// <summary>
    /// Static, so one handler set anywhere serves every instance.
    /// </summary>
    public static Func<Task>? ManageRegionalOffersHandler { get; set; }

    /// <summary>
    /// The generated command is disabled while no handler is set; without one, executing just
    /// completes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanManageRegionalOffers))]
    private Task ManageRegionalOffers() => ManageRegionalOffersHandler?.Invoke() ?? Task.CompletedTask;

    private bool CanManageRegionalOffers() => ManageRegionalOffersHandler != null;

    private void PersistComboInt(string key, string value)
    {
        if (string.IsNullOrEmpty(value)) return;
        // Non-numeric values are ignored; valid ones are stored as ints, e.g. "120" is saved as
        // 120, not as text.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            _settings.Set(key, n);
    }
}
