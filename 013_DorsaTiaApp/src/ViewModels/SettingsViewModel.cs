/*
 * Backs the settings screen. The MVVM toolkit generates observable properties from the attributed
 * fields, and computed lists turn localized text into option items a view can bind to. The
 * Selected* properties map between those items and the stored keys or numbers. A few properties
 * (animation speed, animation symbol, offline maps folder) write to the settings service directly
 * and save at once. Device setup from templates, known devices or detected devices always ends in
 * the same five device fields. Dispose detaches the handlers this object holds from the license
 * gate, the localization instance and the offline download coordinator.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;
using DorsaTia.App.Platform;

namespace DorsaTia.App.ViewModels;

/// <summary>ViewModel for the settings screen.</summary>
public partial class SettingsViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Store used by the properties that persist directly; each of their writes is followed by Save
    /// so the change reaches storage immediately.
    /// </summary>
    private readonly ISettingsService _settings;

    /// <summary>
    /// Public constant holding the default text for the supported device name.
    /// </summary>
    public const string SupportedDeviceDefault = "BMW Motorrad Navigator VI";

    /// <summary>
    /// Handler instances are kept so Dispose can remove exactly the same delegates it subscribed; a
    /// null handler is skipped or passed to the event removal unchanged.
    /// </summary>
    private readonly Action? _licenseStateChanged;
    private readonly PropertyChangedEventHandler? _locChanged;
    private readonly Action? _downloadsChanged;
    private readonly Action<string, long, long>? _downloadProgress;

    /// <summary>
    /// Each [ObservableProperty] field gets a generated public property (underscore dropped, first
    /// letter upper-cased) that raises PropertyChanged when its value changes; views bind to those
    /// properties, never to the fields.
    /// </summary>
    [ObservableProperty] private double _homeLatitude;
    [ObservableProperty] private double _homeLongitude;
    [ObservableProperty] private string _distanceUnit;
    [ObservableProperty] private string _lastExportPath;
    [ObservableProperty] private string _graphHopperApiKey;
    [ObservableProperty] private string _hereApiKey;
    [ObservableProperty] private string _azureMapsApiKey;
    /// <summary>
    /// May be null; AppDataFolder then yields "" and every folder path derived from it falls back
    /// accordingly.
    /// </summary>
    private readonly IPlatformService? _platform;
    /// <summary>
    /// Raw user choice for the maps folder; the effective path comes from
    /// OfflineMapsFolder.ResolveBase combining it with the app data folder.
    /// </summary>
    [ObservableProperty] private string _offlineMapsFolderSetting = "";
    /// <summary>
    /// The general section starts expanded and the offline section starts collapsed.
    /// </summary>
    [ObservableProperty] private bool _isGeneralSectionExpanded = true;
    [ObservableProperty] private bool _isOfflineSectionExpanded;
    /// <summary>
    /// Matched against the preset numbers in TrackConversionWayPointNumbers; a stored number
    /// outside that list leaves the selection null.
    /// </summary>
    [ObservableProperty] private int _trackConversionWayPointNumber;
    [ObservableProperty] private int _routingPointsMaximum;
    /// <summary>
    /// Compared to the presets with a 0.001 tolerance, not exact equality, so small floating-point
    /// drift still matches.
    /// </summary>
    [ObservableProperty] private double _routingMinimumDistance;
    [ObservableProperty] private int _strokeThickness;
    /// <summary>
    /// Set only by the UserProfile setter when "0" is chosen; while true the getter reports "0"
    /// whatever the service's mode is.
    /// </summary>
    private bool _profilWahlGewaehlt;

    public const string KeyIsOnlineManagementEnabled = "IsOnlineManagementEnabled";

    public const string KeyIsAidenEnabled = "IsAidenEnabled";

    [ObservableProperty] private string _language;
    [ObservableProperty] private string _locationServices;
    [ObservableProperty] private string _homeAddressLine1;
    [ObservableProperty] private string _homeAddressLine2;
    [ObservableProperty] private bool _instantSharingOneDriveEnabled;
    [ObservableProperty] private string _instantSharingOneDrivePath;
    [ObservableProperty] private bool _instantSharingGoogleDriveEnabled;
    [ObservableProperty] private string _instantSharingGoogleDrivePath;
    [ObservableProperty] private bool _instantSharingICloudDriveEnabled;
    [ObservableProperty] private string _instantSharingICloudDrivePath;
    [ObservableProperty] private string _trackDisplay;
    [ObservableProperty] private string _routeDisplay;
    [ObservableProperty] private bool _cacheMapsLocally;
    [ObservableProperty] private bool _onlineTerrainReliefEnabled;

    [ObservableProperty]
    private bool _isOfflineMapModeActive;

    [ObservableProperty] private bool _curvyRoadsOverlayEnabled;
    [ObservableProperty] private string _curvyDataPath;
    [ObservableProperty] private bool _showCoverageFrames;
    /// <summary>
    /// Child view model whose Coordinator events this object unsubscribes from in Dispose.
    /// </summary>
    public OfflineMapsViewModel OfflineMaps { get; }
    public OfflineExtrasViewModel OfflineExtras { get; }
    public event Action? OnlineTerrainReliefToggled;
    public event Action? CurvyRoadsOverlayToggled;
    /// <summary>
    /// "" when there is no platform service or it returns null.
    /// </summary>
    private string AppDataFolder => _platform?.GetAppDataFolder() ?? "";
    public string OfflineMapsFolderPath => OfflineMapsFolder.ResolveBase(OfflineMapsFolderSetting, AppDataFolder);
    /// <summary>
    /// Case-insensitive, so paths that differ only in letter case still count as the default
    /// folder.
    /// </summary>
    public bool IsDefaultMapsFolder => string.Equals(OfflineMapsFolderPath, AppDataFolder, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Returns "" rather than building a surface data path on an empty base; the second argument
    /// passed is false.
    /// </summary>
    public string SurfaceDataFolder => string.IsNullOrEmpty(AppDataFolder)
        ? ""
        : DesktopPlatformService.SurfaceDataFolderOf(AppDataFolder, false);
    /// <summary>
    /// Null is normalized to "" first, then the property is updated so bindings refresh, and the
    /// same normalized value is stored under "OfflineMapsFolder" and saved at once.
    /// </summary>
    internal void PersistOfflineMapsFolder(string settingValue)
    {
        OfflineMapsFolderSetting = settingValue ?? "";
        _settings.Set("OfflineMapsFolder", OfflineMapsFolderSetting);
        _settings.Save();
    }

    public string? NavigationSectionKey { get; init; }

    public event Action? CurvyDataPathChanged;
    /// <summary>
    /// Shows the user's path when one is set; otherwise asks the app's service container for a
    /// DisplayMapCatalog and shows its default path, or "" when no container or catalog is
    /// available.
    /// </summary>
    public string CurvyDataPathDisplay =>
        !string.IsNullOrWhiteSpace(CurvyDataPath)
            ? CurvyDataPath
            : App.Services?.GetService(typeof(DorsaTia.Core.OfflineMaps.DisplayMapCatalog))
                is DorsaTia.Core.OfflineMaps.DisplayMapCatalog dc
                ? DorsaTia.App.Maps.CurvyDataLocator.DefaultPath(dc) : "";
    public bool IsCurvyDataPathDefault => string.IsNullOrWhiteSpace(CurvyDataPath);
    /// <summary>
    /// Raises CurvyDataPathChanged without touching the path, so listeners reload from the current
    /// location.
    /// </summary>
    public void ReloadCurvyData() => CurvyDataPathChanged?.Invoke();
    /// <summary>
    /// Clearing the path makes IsCurvyDataPathDefault true and CurvyDataPathDisplay fall back to
    /// the catalog default.
    /// </summary>
    public void ResetCurvyDataPath() => CurvyDataPath = "";
    public event Action? CoverageFramesToggled;

    public IReadOnlyList<DeviceTemplate> DeviceTemplates { get; } = DeviceTemplateCatalog.All;
    public ObservableCollection<KnownDevice> KnownDevices { get; } = new();
    public bool HasKnownDevices => KnownDevices.Count > 0;
    public bool CanApplyDevice => !string.IsNullOrWhiteSpace(SupportedDevice);

    /// <summary>
    /// Replaces the contents in place, so a view keeps its binding to the same collection;
    /// duplicates are kept as given, and an empty input leaves the list empty with HasKnownDevices
    /// false.
    /// </summary>
    public void SetKnownDevices(IEnumerable<KnownDevice> devices)
    {
        KnownDevices.Clear();
        foreach (var device in devices)
            KnownDevices.Add(device);
        // HasKnownDevices is computed, so it needs its own notification after the collection
        // changes.
        OnPropertyChanged(nameof(HasKnownDevices));
    }

    /// <summary>
    /// Copies all five values to the observable properties, each of which raises its own change
    /// notification.
    /// </summary>
    private void ApplyDeviceFields(DeviceFields fields)
    {
        SupportedDevice = fields.SupportedDevice;
        SupportedDeviceGpxFolder = fields.GpxFolder;
        SupportedDevicePoiFolder = fields.PoiFolder;
        SupportedDeviceScreenshotFolder = fields.ScreenshotFolder;
        SupportedDeviceMemoryCardFolder = fields.MemoryCardFolder;
    }

    /// <summary>Selects a template without copying its folders into the device fields.</summary>
    private void SetTemplateWithoutFill(DeviceTemplate template)
    {
        // The finally block resets the flag even if a change handler throws, so the flag cannot
        // stay set for later template selections.
        _suppressTemplateFill = true;
        try { SelectedDeviceTemplate = template; }
        finally { _suppressTemplateFill = false; }
    }

    /// <summary>
    /// Null is ignored. The template is switched to the empty one without fill before the device's
    /// own values are applied, so the applied values are the known device's, not a template's.
    /// </summary>
    public void SelectKnownDevice(KnownDevice? device)
    {
        if (device is null) return;
        SetTemplateWithoutFill(DeviceTemplateCatalog.Empty);
        ApplyDeviceFields(DeviceFields.FromKnownDevice(device));
    }

    /// <summary>
    /// Reverse of SelectKnownDevice: packs the five current field values into a KnownDevice.
    /// </summary>
    public KnownDevice BuildKnownDeviceFromFields() =>
        new DeviceFields(SupportedDevice, SupportedDeviceGpxFolder, SupportedDevicePoiFolder,
            SupportedDeviceScreenshotFolder, SupportedDeviceMemoryCardFolder).ToKnownDevice();

    /// <summary>
    /// A label that matches a non-empty catalog template just selects that template, and the
    /// detected folders are ignored. Otherwise the empty template is selected without fill and the
    /// detected values are used. Example: an unmatched label with gpxFolder "X:\GPX" and a null
    /// poiFolder gives (label, "X:\GPX", "", "", ""). Nulls become "", and the screenshot and
    /// memory-card folders are cleared.
    /// </summary>
    public void ApplyDetectedDevice(string? label, string? gpxFolder, string? poiFolder)
    {
        var template = DeviceTemplateCatalog.MatchDetected(label, null);
        if (template is not null && !template.IsEmpty)
        {
            SelectedDeviceTemplate = template;
            return;
        }
        SetTemplateWithoutFill(DeviceTemplateCatalog.Empty);
        ApplyDeviceFields(new DeviceFields(label ?? "", gpxFolder ?? "", poiFolder ?? "", "", ""));
    }

    [ObservableProperty] private DorsaTia.Core.Services.DeviceTemplate _selectedDeviceTemplate = null!;
    /// <summary>
    /// True only while SetTemplateWithoutFill is assigning SelectedDeviceTemplate.
    /// </summary>
    private bool _suppressTemplateFill;

    [ObservableProperty] private string _supportedDevice = null!;
    [ObservableProperty] private string _supportedDeviceGpxFolder = null!;
    [ObservableProperty] private string _supportedDevicePoiFolder = null!;
    [ObservableProperty] private string _supportedDeviceScreenshotFolder = null!;
    [ObservableProperty] private string _supportedDeviceMemoryCardFolder = null!;
    [ObservableProperty] private bool _isDeviceAutoDetectEnabled;
    /// <summary>
    /// Despite its name this is an int: it is used as an index into TrackColoringYesNoItems, where
    /// 0 means fixed color (see IsFixedTrackColorEnabled) and 1 means automatic coloring.
    /// </summary>
    [ObservableProperty] private int _isTrackColoringEnabled;
    [ObservableProperty] private int _currentTrackColorIndex;
    [ObservableProperty] private string _localCacheFolder = null!;
    /// <summary>
    /// Holds one of the values 0, 1 or 2 listed in RouteConversionOptions.
    /// </summary>
    [ObservableProperty] private int _routeConversionOption;
    /// <summary>
    /// Each of these key strings is matched against the Key of its option list by the Selected*
    /// properties further down.
    /// </summary>
    [ObservableProperty] private string _roundTripTargetKey = null!;
    [ObservableProperty] private string _shapingPointOptionKey = null!;
    [ObservableProperty] private string _rangeMarkerDistanceKey = null!;
    [ObservableProperty] private string _automaticRoutingKey = null!;
    [ObservableProperty] private bool _isAllanexEnabled;
    [ObservableProperty] private bool _isTrackVersioningEnabled;
    [ObservableProperty] private bool _isRouteVersioningEnabled;
    [ObservableProperty] private bool _isHighliteWarningsEnabled;

    [ObservableProperty] private bool _isRenameRoutePointsAutomaticallyEnabled;
    [ObservableProperty] private bool _isCustomRoutePointColorsEnabled;
    [ObservableProperty] private string _routingTimeoutKey = null!;

    [ObservableProperty] private bool _isAutoCollapseMainMenuEnabled;
    [ObservableProperty] private bool _isAutoSaveChangesEnabled;
    [ObservableProperty] private bool _isMainMenuEnabled;
    [ObservableProperty] private bool _isRegionalOffersEnabled;

    // Per-service API keys. Empty = not used.
    [ObservableProperty] private string _googleMapsApiKey;
    [ObservableProperty] private string _cesiumAccessToken;

    /// <summary>
    /// One visibility flag per key or token field, so each can be revealed independently.
    /// </summary>
    [ObservableProperty] private bool _isAzureKeyVisible;
    [ObservableProperty] private bool _isHereKeyVisible;
    [ObservableProperty] private bool _isGoogleKeyVisible;
    [ObservableProperty] private bool _isGraphHopperKeyVisible;
    [ObservableProperty] private bool _isCesiumKeyVisible;

    public const string UrlAzureMapsKey = "https://azure.microsoft.com/services/azure-maps/";
    public const string UrlHereMapsKey = "https://developer.here.com/";
    public const string UrlGoogleMapsKey = "https://developers.google.com/maps/get-started";
    public const string UrlGraphHopperKey = "https://www.graphhopper.com/dashboard/";
    public const string UrlCesiumToken = "https://cesium.com/ion/tokens";

    [ObservableProperty] private string _wayPointImportOptionKey;
    [ObservableProperty] private bool _isSkipDuplicatePoisEnabled;
    [ObservableProperty] private string _actionButtonSizeKey;
    [ObservableProperty] private bool _isSynchronizeAllEnabled;
    [ObservableProperty] private string _synchronizeAllDirectory;
    [ObservableProperty] private bool _isSyncAdditionalDataEnabled;
    [ObservableProperty] private bool _isClipboardMonitorAvailable;
    [ObservableProperty] private bool _isTracingEnabled;
    [ObservableProperty] private bool _isWindowPositionManagerEnabled;
    [ObservableProperty] private bool _isMultipleModelessWindowsEnabled;
    [ObservableProperty] private bool _isTrafficMapEnabled;
    [ObservableProperty] private bool _isWeatherMapEnabled;
    [ObservableProperty] private bool _isGasStationFinderEnabled;
    [ObservableProperty] private bool _isCampSiteFinderAvailable;
    [ObservableProperty] private bool _isRvParkingPitchFinderAvailable;
    [ObservableProperty] private bool _isSpeedCameraFinderEnabled;
    [ObservableProperty] private bool _isPoiPowerSearchEnabled;
    [ObservableProperty] private bool _isGeoCachingEnabled;
    [ObservableProperty] private bool _is3DTerrainViewerEnabled;
    [ObservableProperty] private bool _isGoogleEarthViewerEnabled;
    [ObservableProperty] private bool _isGoogleMapsViewerEnabled;
    /// <summary>
    /// Enabled by default, unlike the other feature switches, which start false.
    /// </summary>
    [ObservableProperty] private bool _isOnlineShopEnabled = true;

    #region Localized option lists (a view binds to these; we populate from Loc keys)

    /// <summary>
    /// Looks the key up in the current localization instance at the moment of the call, so the
    /// result follows the active language.
    /// </summary>
    private static string L(string key) => Loc.Instance[key];
    /// <summary>
    /// Leading space so the hint reads as a suffix after each language name.
    /// </summary>
    private static string RestartSuffix => " " + L("Hint_RestartAfterChangingTheLanguage");

    /// <summary>
    /// Built anew on every get, so a view that rebinds after a language change picks up the new
    /// text; each access returns a fresh array.
    /// </summary>
    public IReadOnlyList<SettingsOption> DistanceUnitOptions => new[]
    {
        new SettingsOption("km", L("Settings_DistanceUnitKM")),
        new SettingsOption("mi", L("Settings_DistanceUnitMI")),
    };

    /// <summary>
    /// Keys are culture names; the language names are fixed text and only the restart hint is
    /// localized.
    /// </summary>
    public IReadOnlyList<SettingsOption> LanguageOptions => new[]
    {
        new SettingsOption("en-US", "English (United States)" + RestartSuffix),
        new SettingsOption("de-DE", "Deutsch (Deutschland)" + RestartSuffix),
        new SettingsOption("fr-FR", "Français (France)" + RestartSuffix),
        new SettingsOption("es-ES", "Español (España)" + RestartSuffix),
        new SettingsOption("it-IT", "Italiano (Italia)" + RestartSuffix),
        new SettingsOption("pt-PT", "Português (Portugal)" + RestartSuffix),
        new SettingsOption("nl-NL", "Nederlands (Nederland)" + RestartSuffix),
    };

    /// <summary>0 = switch (show the profile list), 1/2/3 = profile level.</summary>
    public IReadOnlyList<SettingsOption> UserProfileOptions => new[]
    {
        new SettingsOption("0", Loc.Instance["TextUserProfiles_SWITCH"]),
        new SettingsOption("1", Loc.Instance["TextUserProfile_BEGINNER"]),
        new SettingsOption("2", Loc.Instance["TextUserProfiles_ADVANCED"]),
        new SettingsOption("3", Loc.Instance["TextUserProfiles_EXPERT"]),
    };

    /// <summary>The user profile as the radio-list value: "0" while the switch is chosen, otherwise the level's number ('1' / '2' / '3').</summary>
    public string UserProfile
    {
        // Example: with the switch not chosen and the service mode at level 2, the getter returns
        // "2".
        get => _profilWahlGewaehlt ? "0" : ((int)UserProfileService.Instance.Mode).ToString();
        set
        {
            // A non-numeric value is ignored and raises no notification.
            if (!int.TryParse(value, out var code)) return;
            var svc = UserProfileService.Instance;
            // Choosing 0 turns the switch on but leaves the service's current mode untouched; any
            // other number turns the switch off and becomes the mode.
            if (code == 0) { _profilWahlGewaehlt = true; svc.IsSwitchEnabled = true; }
            else { _profilWahlGewaehlt = false; svc.IsSwitchEnabled = false; svc.Mode = (UserProfileMode)code; }
            // Notifies under the caller's name, UserProfile, so the radio list re-reads the value.
            OnPropertyChanged();
        }
    }

    public IReadOnlyList<SettingsOption> LocationServicesOptions => new[]
    {
        new SettingsOption("0", L("Settings_LocationServicesNo")),
        new SettingsOption("1", L("Settings_LocationServicesYes")),
    };

    /// <summary>
    /// Keys are numeric strings compared against the string stored in TrackDisplay; RouteDisplay
    /// uses the same key set.
    /// </summary>
    public IReadOnlyList<SettingsOption> TrackDisplayOptions => new[]
    {
        new SettingsOption("5000", L("TrackDisplayOption_Max5000")),
        new SettingsOption("10000", L("TrackDisplayOption_Max10000")),
        new SettingsOption("20000", L("TrackDisplayOption_Max20000")),
        new SettingsOption("50000", L("TrackDisplayOption_Max50000")),
        new SettingsOption("100000", L("TrackDisplayOption_Max100000")),
    };

    public IReadOnlyList<SettingsOption> RouteDisplayOptions => new[]
    {
        new SettingsOption("5000", L("RouteDisplayOption_Max5000")),
        new SettingsOption("10000", L("RouteDisplayOption_Max10000")),
        new SettingsOption("20000", L("RouteDisplayOption_Max20000")),
        new SettingsOption("50000", L("RouteDisplayOption_Max50000")),
        new SettingsOption("100000", L("RouteDisplayOption_Max100000")),
    };

    /// <summary>Path of the installed terrain elevation file, or "" if none is valid.</summary>
    public string ElevationDataFilename =>
        DorsaTia.Elevation.ElevationDataConfiguration.IsElevationDataValid
            ? DorsaTia.Elevation.ElevationDataConfiguration.ElevationDataFilePath
            : "";

    /// <summary>Re-evaluates the installed-file path after the elevation data folder is set.</summary>
    public void RefreshElevationDataFilename() => OnPropertyChanged(nameof(ElevationDataFilename));
    #endregion

    #region Track color options — Settings → Tracks

    /// <summary>Radio options for the track coloring mode.</summary>
    public string[] TrackColoringYesNoItems { get; } = { L("Text_NoTrackAutoColoring"), L("Text_YesTrackAutoColoring") };

    /// <summary>
    /// True only for coloring mode 0, the "no automatic coloring" choice.
    /// </summary>
    public bool IsFixedTrackColorEnabled => IsTrackColoringEnabled == 0;

    /// <summary>Fixed track color presets.</summary>
    public List<TrackColorItem> TrackColoringItems { get; } = RouteColorPalette.Colors
        .Select(c => new TrackColorItem(Avalonia.Media.Color.FromRgb(c.r, c.g, c.b), L("TrackColoring_ExportFixedColor"))).ToList();
    #endregion

    #region Track / route conversion (settings page "Conversions")

    public string ConversionsHint => L("Hint_TrackRouteConversions");

    /// <summary>The way point counts offered for a track → route conversion.</summary>
    public IReadOnlyList<TrackConversionPreset> TrackConversionWayPointNumbers => new[]
    {
        new TrackConversionPreset(10, L("Settings_RoutingTrackConversion_10")),
        new TrackConversionPreset(16, L("Settings_RoutingTrackConversion_16")),
        new TrackConversionPreset(22, L("Settings_RoutingTrackConversion_22")),
        new TrackConversionPreset(29, L("Settings_RoutingTrackConversion_29")),
        new TrackConversionPreset(49, L("Settings_RoutingTrackConversion_49")),
        new TrackConversionPreset(50, L("Settings_RoutingTrackConversion_50")),
        new TrackConversionPreset(100, L("Settings_RoutingTrackConversion_100")),
    };

    public TrackConversionPreset? SelectedTrackConversionPreset
    {
        // Returns null when the stored number is not one of the presets, for example 30.
        get => TrackConversionWayPointNumbers.FirstOrDefault(p => p.Number == TrackConversionWayPointNumber);
        // Null and unchanged values are ignored, so no redundant change notification is raised.
        set { if (value is not null && value.Number != TrackConversionWayPointNumber) TrackConversionWayPointNumber = value.Number; }
    }

    /// <summary>0 = none, 1 = as block, 2 = waypoints to route points.</summary>
    public IReadOnlyList<RouteConversionOption> RouteConversionOptions { get; } = new[]
    {
        new RouteConversionOption(0, L(LocalizationKeys.Settings_routeconversion_none)),
        new RouteConversionOption(1, L(LocalizationKeys.Settings_routeconversion_asblock)),
        new RouteConversionOption(2, L(LocalizationKeys.Settings_routeconversion_waypointstoroutepoints)),
    };

    /// <summary>"Routing Point Minimum Distance" choices (km).</summary>
    public IReadOnlyList<RoutingDistancePreset> RoutingMinimumDistanceList { get; } = new[]
    {
        new RoutingDistancePreset(1), new RoutingDistancePreset(5), new RoutingDistancePreset(10),
    };

    public RoutingDistancePreset? SelectedRoutingMinimumDistance
    {
        // Falls back to the 1 km preset when the stored distance matches none; for example, a
        // stored 2.5 shows as 1 km while the stored value stays 2.5 until the user picks one.
        get => RoutingMinimumDistanceList.FirstOrDefault(p => Math.Abs(p.Distance - RoutingMinimumDistance) < 0.001)
               ?? RoutingMinimumDistanceList.FirstOrDefault(p => Math.Abs(p.Distance - 1) < 0.001);
        // Writes only when the new distance differs by more than the same 0.001 tolerance.
        set { if (value is not null && Math.Abs(value.Distance - RoutingMinimumDistance) > 0.001) RoutingMinimumDistance = value.Distance; }
    }

    /// <summary>Where a round trip starts and ends — "Round trip target" (Tracks).</summary>
    public IReadOnlyList<RoundTripTarget> RoundTripTargets { get; } = new[]
    {
        new RoundTripTarget("road",    "Road — snap to the nearest roadway"),
        new RoundTripTarget("car",     "Car — snap to the car network (no walk/bike paths)"),
        new RoundTripTarget("walking", "Walking path"),
        new RoundTripTarget("bicycle", "Bicycle path"),
    };

    public RoundTripTarget? SelectedRoundTripTarget
    {
        get => RoundTripTargets.FirstOrDefault(r => r.Key == RoundTripTargetKey);
        // Writes only a non-null option whose key differs from the stored one.
        set { if (value is not null && value.Key != RoundTripTargetKey) RoundTripTargetKey = value.Key!; }
    }

    /// <summary>Animation speed as a skip factor — higher factor = fewer animation steps = faster playback.</summary>
    public IReadOnlyList<SettingsOption> AnimationSpeedOptions => new[]
    {
        new SettingsOption("1", L("Set_Speed_Slowest")),
        new SettingsOption("2", L("Set_Speed_VerySlow")),
        new SettingsOption("3", L("Set_Speed_Slower")),
        new SettingsOption("5", L("Set_Speed_Slow")),
        new SettingsOption("10", L("Set_Speed_Medium")),
        new SettingsOption("20", L("Set_Speed_Fast")),
        new SettingsOption("30", L("Set_Speed_SuperFast")),
    };

    /// <summary>The currently selected animation speed — the stored skip factor as its matching option key.</summary>
    public SettingsOption? SelectedAnimationSpeed
    {
        get
        {
            // Reads the stored factor (default 5), passes it through GueltigerSkipFaktor and
            // matches its text against the option keys; a result other than 1, 2, 3, 5, 10, 20 or
            // 30 leaves the selection null.
            var faktor = Animationsschritte.GueltigerSkipFaktor(_settings.Get("AnimationSkipFactor", 5));
            return AnimationSpeedOptions.FirstOrDefault(o => o.Key == faktor.ToString());
        }
        set
        {
            // A null option or a non-numeric key is ignored; otherwise the value goes through the
            // same helper as the getter, so what is stored is what the getter would read back.
            if (value is null || !int.TryParse(value.Key, out var faktor)) return;
            faktor = Animationsschritte.GueltigerSkipFaktor(faktor);
            _settings.Set("AnimationSkipFactor", faktor);
            _settings.Save();
            OnPropertyChanged();
        }
    }

    /// <summary>The symbols offered as the moving marker during route/track animations.</summary>
    public IReadOnlyList<AnimationSymbolOption> AnimationSymbolOptions =>
        AnimationSymbols.Alle().Select(n => new AnimationSymbolOption(n)).ToList();

    /// <summary>The currently selected animation symbol, from the stored CurrentAnimationSymbol name.</summary>
    public AnimationSymbolOption? SelectedAnimationSymbol
    {
        get
        {
            // The stored name (default null) is passed through Normalisieren and matched
            // case-insensitively against the offered symbol names.
            var name = AnimationSymbols.Normalisieren(_settings.Get("CurrentAnimationSymbol", (string?)null));
            return AnimationSymbolOptions.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        set
        {
            // Null is ignored; otherwise the name is stored and saved at once, without a check
            // that it differs from the current one.
            if (value is null) return;
            _settings.Set("CurrentAnimationSymbol", value.Name);
            _settings.Save();
            OnPropertyChanged();
        }
    }
    /// <summary>Shaping-points choices (Routing, "Shaping Points").</summary>
    public IReadOnlyList<ShapingPointOption> ShapingPointOptions { get; } = new[]
    {
        new ShapingPointOption("none",    "None — snap as you drag; no VIA points (also what a provider that cannot honour shaping points gets)"),
        new ShapingPointOption("all",     "All — every VIA point stays a shaping point"),
        new ShapingPointOption("none_mid","None except stop points — keep each stop as a shaping point so the route passes through verbatim"),
    };

    public ShapingPointOption? SelectedShapingPointOption
    {
        // Returns null when the stored key matches none of the three options.
        get => ShapingPointOptions.FirstOrDefault(s => s.Key == ShapingPointOptionKey);
        set { if (value is not null && value.Key != ShapingPointOptionKey) ShapingPointOptionKey = value.Key!; }
    }

    public RouteConversionOption? SelectedRouteConversionOption
    {
        // Matches on the numeric Value, the same number RouteConversionOption holds.
        get => RouteConversionOptions.FirstOrDefault(o => o.Value == RouteConversionOption);
        set { if (value is not null && value.Value != RouteConversionOption) RouteConversionOption = value.Value; }
    }
    #endregion

    #region License state

    /// <summary>True when no valid license is present on this device.</summary>
    public bool HasNoValidLicense => !(LicenseGate.Current?.HasValidLicense ?? false);

    /// <summary>True when a valid license is present.</summary>
    public bool HasValidLicense => !HasNoValidLicense;

    /// <summary>Days left on the trial (0 when none is running).</summary>
    public int LicenseDaysRemaining => LicenseGate.Current?.RemainingDays ?? 0;

    #endregion

    public void Dispose()
    {
        // Both the handler and the current gate must exist before removal is attempted.
        if (_licenseStateChanged is not null && LicenseGate.Current is not null)
            LicenseGate.Current.StateChanged -= _licenseStateChanged;
        if (_locChanged is not null)
            Loc.Instance.PropertyChanged -= _locChanged;
        // The pattern skips removal when OfflineMaps or its Coordinator is null; otherwise both
        // download handlers are removed from the same coordinator.
        if (OfflineMaps?.Coordinator is { } downloads)
        {
            downloads.StateChanged -= _downloadsChanged;
            downloads.ProgressChanged -= _downloadProgress;
        }
    }
}
