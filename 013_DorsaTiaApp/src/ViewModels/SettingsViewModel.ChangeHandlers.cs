/*
 * These partial methods are the change hooks that the MVVM toolkit's generated property setters
 * call after a settings property takes a new value. Most of them write the new value to _settings
 * under a fixed key, so the page saves while the user edits. Some also raise PropertyChanged for
 * derived properties that depend on the changed one, or fire events so other parts of the app can
 * react. The cloud-drive toggles check their folder when switched on: they either look one up or
 * ask for a folder pick, and they switch themselves back off when no folder exists. Combo-box
 * values go through PersistComboKey or PersistComboInt instead of a direct Set.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Each home coordinate is stored as a double under its own key; the generated setter calls
    /// this hook only when the new value differs from the old one.
    /// </summary>
    partial void OnHomeLatitudeChanged(double value)
    {
        _settings.Set("HomeLatitude", value);
    }

    partial void OnHomeLongitudeChanged(double value)
    {
        _settings.Set("HomeLongitude", value);
    }

    partial void OnDistanceUnitChanged(string value)
    {
        // If the key has never been stored, "km" is the default passed on to Einheiten.Setze.
        PersistComboKey("DistanceUnit", value);
        // The value is saved first and the stored setting is applied through Einheiten.Setze, so the
        // two stay the same (an empty value of a combo box between two lists changes neither).
        Einheiten.Setze(_settings.Get("DistanceUnit", "km"));
    }

    /// <summary>
    /// API keys and tokens are written as typed, so clearing the field stores an empty string.
    /// </summary>
    partial void OnGraphHopperApiKeyChanged(string value) =>
        _settings.Set("GraphHopperApiKey", value);

    partial void OnHereApiKeyChanged(string value) =>
        _settings.Set("HereApiKey", value);

    partial void OnAzureMapsApiKeyChanged(string value) =>
        _settings.Set("AzureMapsApiKey", value);

    /// <summary>
    /// Nothing is persisted here; the handler only re-announces the two properties computed from
    /// this setting so the shown path and the default-folder flag refresh.
    /// </summary>
    partial void OnOfflineMapsFolderSettingChanged(string value)
    {
        OnPropertyChanged(nameof(OfflineMapsFolderPath));
        OnPropertyChanged(nameof(IsDefaultMapsFolder));
    }

    /// <summary>
    /// The preset selection is derived from this number, so it is re-announced after a direct edit
    /// of the count.
    /// </summary>
    partial void OnTrackConversionWayPointNumberChanged(int value)
    {
        _settings.Set("TrackConversionWayPointNumber", value);
        OnPropertyChanged(nameof(SelectedTrackConversionPreset));
    }

    partial void OnRoutingPointsMaximumChanged(int value) =>
        _settings.Set("RoutingPointsMaximum", value);

    partial void OnRoutingMinimumDistanceChanged(double value)
    {
        _settings.Set("RoutingMinimumDistance", value);
        // The selected minimum-distance entry is derived from the stored double, so it is
        // refreshed in the same way.
        OnPropertyChanged(nameof(SelectedRoutingMinimumDistance));
    }

    partial void OnStrokeThicknessChanged(int value) =>
        _settings.Set("StrokeThickness", value);

    /// <summary>
    /// Language and location services come from combo boxes and are saved through PersistComboKey.
    /// </summary>
    partial void OnLanguageChanged(string value) => PersistComboKey("Language", value);

    partial void OnLocationServicesChanged(string value) => PersistComboKey("LocationServices", value);

    partial void OnHomeAddressLine1Changed(string value) => _settings.Set("HomeAddressLine1", value);
    partial void OnHomeAddressLine2Changed(string value) => _settings.Set("HomeAddressLine2", value);

    partial void OnInstantSharingOneDriveEnabledChanged(bool value)
    {
        // The flag is stored before the folder check, so on failure the store holds true until the
        // nested reset below re-enters this method with false, stores false and returns at the
        // next check.
        _settings.Set("InstantSharingOneDriveEnabled", value);
        if (!value)
            return;

        // An existing folder is kept; a lookup happens only when the path is empty or the
        // directory no longer exists.
        if (string.IsNullOrEmpty(InstantSharingOneDrivePath) ||
            !Directory.Exists(InstantSharingOneDrivePath))
        {
            var onedrivePath = CloudDrivePaths.InstantSharingFolderOneDrive(_settings);
            if (onedrivePath == null)
            {
                // Nothing to write into: switch the toggle back off and tell the user
                // in the existing alert lane instead of promising a path that's not there.
                InstantSharingOneDriveEnabled = false;
                CloudDriveUnavailable?.Invoke(Loc.Instance["Settings_OneDriveNotAvailable"]);
                return;
            }
            // Assigning the path runs OnInstantSharingOneDrivePathChanged, which persists it.
            InstantSharingOneDrivePath = onedrivePath;
        }
    }

    partial void OnInstantSharingOneDrivePathChanged(string value)
    {
        _settings.Set("InstantSharingOneDrivePath", value);
    }

    /// <summary>
    /// Unlike OneDrive and iCloud, no folder is looked up here. The toggle stays on and
    /// GoogleDriveFolderPickRequested is raised so a subscriber can choose the folder. With no
    /// subscriber, the old or empty path remains.
    /// </summary>
    partial void OnInstantSharingGoogleDriveEnabledChanged(bool value)
    {
        _settings.Set("InstantSharingGoogleDriveEnabled", value);
        if (!value)
            return;

        if (string.IsNullOrEmpty(InstantSharingGoogleDrivePath) ||
            !Directory.Exists(InstantSharingGoogleDrivePath))
        {
            GoogleDriveFolderPickRequested?.Invoke();
        }
    }

    partial void OnInstantSharingGoogleDrivePathChanged(string value)
    {
        _settings.Set("InstantSharingGoogleDrivePath", value);
    }

    /// <summary>
    /// This follows the OneDrive pattern, except that the lookup takes no settings. On failure the
    /// toggle is reset to false and the localized iCloud message goes to CloudDriveUnavailable.
    /// </summary>
    partial void OnInstantSharingICloudDriveEnabledChanged(bool value)
    {
        _settings.Set("InstantSharingICloudDriveEnabled", value);
        if (!value)
            return;

        if (string.IsNullOrEmpty(InstantSharingICloudDrivePath) ||
            !Directory.Exists(InstantSharingICloudDrivePath))
        {
            var path = CloudDrivePaths.InstantSharingFolderICloudDrive();
            if (path == null)
            {
                InstantSharingICloudDriveEnabled = false;
                CloudDriveUnavailable?.Invoke(Loc.Instance["Settings_ICloudNotAvailable"]);
                return;
            }
            InstantSharingICloudDrivePath = path;
        }
    }

    partial void OnInstantSharingICloudDrivePathChanged(string value)
    {
        _settings.Set("InstantSharingICloudDrivePath", value);
    }

    partial void OnTrackDisplayChanged(string value) => PersistComboKey("TrackDisplay", value);

    partial void OnRouteDisplayChanged(string value) => PersistComboKey("RouteDisplay", value);

    partial void OnCacheMapsLocallyChanged(bool value) =>
        _settings.Set("CacheMapsLocally", value);

    /// <summary>
    /// The setting is stored before the event fires, so a handler that reads it sees the new value;
    /// the curvy-roads, coverage-frame and weather toggles keep the same order.
    /// </summary>
    partial void OnOnlineTerrainReliefEnabledChanged(bool value)
    {
        _settings.Set("OnlineTerrainReliefEnabled", value);
        OnlineTerrainReliefToggled?.Invoke();
    }

    partial void OnCurvyRoadsOverlayEnabledChanged(bool value)
    {
        _settings.Set("CurvyRoadsOverlayEnabled", value);
        CurvyRoadsOverlayToggled?.Invoke();
    }

    /// <summary>
    /// The path is stored first, then the display text and default flag computed from it are
    /// refreshed, and finally CurvyDataPathChanged is raised.
    /// </summary>
    partial void OnCurvyDataPathChanged(string value)
    {
        _settings.Set("CurvyDataPath", value);
        OnPropertyChanged(nameof(CurvyDataPathDisplay));
        OnPropertyChanged(nameof(IsCurvyDataPathDefault));
        CurvyDataPathChanged?.Invoke();
    }

    partial void OnShowCoverageFramesChanged(bool value)
    {
        _settings.Set("ShowCoverageFrames", value);
        CoverageFramesToggled?.Invoke();
    }

    /// <summary>
    /// A null selection is ignored and leaves the stored template name unchanged. The name is saved
    /// even while _suppressTemplateFill is set; that flag only skips copying the template's fields
    /// through ApplyDeviceFields. Code that sets the flag can therefore select a template without
    /// overwriting the current device fields.
    /// </summary>
    partial void OnSelectedDeviceTemplateChanged(DeviceTemplate value)
    {
        if (value is null)
            return;

        _settings.Set("DeviceTemplate", value.Name);
        if (_suppressTemplateFill)
            return;

        ApplyDeviceFields(DeviceFields.FromTemplate(value));
    }

    /// <summary>
    /// CanApplyDevice depends on this value and is re-announced so anything bound to it updates.
    /// </summary>
    partial void OnSupportedDeviceChanged(string value)
    {
        _settings.Set("SupportedDevice", value);
        OnPropertyChanged(nameof(CanApplyDevice));
    }

    partial void OnSupportedDeviceGpxFolderChanged(string value) =>
        _settings.Set("SupportedDeviceGpxFolder", value);

    partial void OnSupportedDevicePoiFolderChanged(string value) =>
        _settings.Set("SupportedDevicePoiFolder", value);

    partial void OnSupportedDeviceScreenshotFolderChanged(string value) =>
        _settings.Set("SupportedDeviceScreenshotFolder", value);

    partial void OnSupportedDeviceMemoryCardFolderChanged(string value) =>
        _settings.Set("SupportedDeviceMemoryCardFolder", value);

    partial void OnIsDeviceAutoDetectEnabledChanged(bool value) =>
        _settings.Set("IsDeviceAutoDetectEnabled", value);

    /// <summary>
    /// The value is an int and is stored as an int; IsFixedTrackColorEnabled is derived from it and
    /// refreshed.
    /// </summary>
    partial void OnIsTrackColoringEnabledChanged(int value)
    {
        _settings.Set("IsTrackColoringEnabled", value);
        OnPropertyChanged(nameof(IsFixedTrackColorEnabled));
    }

    partial void OnCurrentTrackColorIndexChanged(int value) =>
        _settings.Set("CurrentTrackColorIndex", value);

    partial void OnLocalCacheFolderChanged(string value) =>
        _settings.Set("LocalCacheFolder", value);

    /// <summary>
    /// The conversion option, round-trip target and shaping-point option each re-announce their
    /// matching Selected property after storing.
    /// </summary>
    partial void OnRouteConversionOptionChanged(int value)
    {
        _settings.Set("RouteConversionOption", value);
        OnPropertyChanged(nameof(SelectedRouteConversionOption));
    }

    partial void OnRoundTripTargetKeyChanged(string value)
    {
        _settings.Set("RoundTripTargetKey", value);
        OnPropertyChanged(nameof(SelectedRoundTripTarget));
    }

    partial void OnShapingPointOptionKeyChanged(string value)
    {
        _settings.Set("ShapingPointOptionKey", value);
        OnPropertyChanged(nameof(SelectedShapingPointOption));
    }

    /// <summary>
    /// String keys from combo boxes are passed to PersistComboInt under a stored key name that can
    /// differ from the property name, as with "ActionButtonGridHeight" below.
    /// </summary>
    partial void OnRangeMarkerDistanceKeyChanged(string value) => PersistComboInt("RangeMarkerDistance", value);

    /// <summary>
    /// The combo key maps to a bool: "1" means enabled, and any other non-empty value means
    /// disabled. An empty value means nothing is selected, so it is ignored and leaves the stored
    /// flag alone. For example, "0" stores false under IsAutomaticRoutingEnabled and passes false
    /// to AutomaticRoutingToggled.
    /// </summary>
    partial void OnAutomaticRoutingKeyChanged(string value)
    {
        if (string.IsNullOrEmpty(value))
            return;

        var enabled = value == "1";
        _settings.Set("IsAutomaticRoutingEnabled", enabled);
        AutomaticRoutingToggled?.Invoke(enabled);
    }

    partial void OnIsAllanexEnabledChanged(bool value) =>
        _settings.Set("IsAllanexEnabled", value);

    partial void OnIsTrackVersioningEnabledChanged(bool value)
    {
        _settings.Set("IsTrackVersioningEnabled", value);
        // Both versioning toggles call the same VersionsManager.NotifyEnabledChanged after
        // storing, whether tracks or routes changed.
        VersionsManager.NotifyEnabledChanged();
    }

    partial void OnIsRouteVersioningEnabledChanged(bool value)
    {
        _settings.Set("IsRouteVersioningEnabled", value);
        VersionsManager.NotifyEnabledChanged();
    }

    partial void OnIsHighliteWarningsEnabledChanged(bool value) =>
        _settings.Set("IsHighliteWarningsEnabled", value);

    partial void OnIsRenameRoutePointsAutomaticallyEnabledChanged(bool value) =>
        _settings.Set("IsRenameRoutePointsAutomaticallyEnabled", value);

    partial void OnIsCustomRoutePointColorsEnabledChanged(bool value) =>
        _settings.Set("IsCustomRoutePointColorsEnabled", value);

    partial void OnRoutingTimeoutKeyChanged(string value) => PersistComboInt("RoutingTimeout", value);

    partial void OnGoogleMapsApiKeyChanged(string value) =>
        _settings.Set("GoogleMapsApiKey", value);

    partial void OnCesiumAccessTokenChanged(string value) =>
        _settings.Set("CesiumAccessToken", value);

    partial void OnWayPointImportOptionKeyChanged(string value) => PersistComboInt("WayPointImportOption", value);

    /// <summary>
    /// The stored key's casing ("POIs") differs from the property name; later keys such as
    /// "IsRVParkingPitchFinderAvailable" and "IsPOIPowerSearchEnabled" do the same. Keys must stay
    /// as written for existing values to be found.
    /// </summary>
    partial void OnIsSkipDuplicatePoisEnabledChanged(bool value) =>
        _settings.Set("IsSkipDuplicatePOIsEnabled", value);

    partial void OnActionButtonSizeKeyChanged(string value) => PersistComboInt("ActionButtonGridHeight", value);

    partial void OnIsSynchronizeAllEnabledChanged(bool value) =>
        _settings.Set("IsSynchronizeAllEnabled", value);

    partial void OnSynchronizeAllDirectoryChanged(string value) =>
        _settings.Set("SynchronizeAllDirectory", value);

    partial void OnIsSyncAdditionalDataEnabledChanged(bool value) =>
        _settings.Set("IsSyncAdditionalDataEnabled", value);

    partial void OnIsClipboardMonitorAvailableChanged(bool value) =>
        _settings.Set("IsClipboardMonitorAvailable", value);

    partial void OnIsTracingEnabledChanged(bool value) =>
        _settings.Set("IsTracingEnabled", value);

    partial void OnIsWindowPositionManagerEnabledChanged(bool value)
    {
        _settings.Set("IsWindowPositionManagerEnabled", value);
        // Besides being stored, the flag takes effect at once on the current WindowPositionManager
        // through Eingeschaltet.
        WindowPositionManager.Current.Eingeschaltet = value;
    }

    partial void OnIsMultipleModelessWindowsEnabledChanged(bool value) =>
        _settings.Set("IsMultipleModelessWindowsEnabled", value);

    /// <summary>
    /// The traffic map and the toggles after the weather map only store their value and do nothing
    /// else here.
    /// </summary>
    partial void OnIsTrafficMapEnabledChanged(bool value) =>
        _settings.Set("IsTrafficMapEnabled", value);

    partial void OnIsWeatherMapEnabledChanged(bool value)
    {
        _settings.Set("IsWeatherMapEnabled", value);
        WeatherMapToggled?.Invoke();
    }

    partial void OnIsGasStationFinderEnabledChanged(bool value) =>
        _settings.Set("IsGasStationFinderEnabled", value);

    partial void OnIsCampSiteFinderAvailableChanged(bool value) =>
        _settings.Set("IsCampSiteFinderAvailable", value);

    partial void OnIsRvParkingPitchFinderAvailableChanged(bool value) =>
        _settings.Set("IsRVParkingPitchFinderAvailable", value);

    partial void OnIsSpeedCameraFinderEnabledChanged(bool value) =>
        _settings.Set("IsSpeedCameraFinderEnabled", value);

    partial void OnIsPoiPowerSearchEnabledChanged(bool value) =>
        _settings.Set("IsPOIPowerSearchEnabled", value);

    partial void OnIsGeoCachingEnabledChanged(bool value) =>
        _settings.Set("IsGeoCachingEnabled", value);

    partial void OnIs3DTerrainViewerEnabledChanged(bool value) =>
        _settings.Set("Is3DTerrainViewerEnabled", value);

    partial void OnIsGoogleEarthViewerEnabledChanged(bool value) =>
        _settings.Set("IsGoogleEarthViewerEnabled", value);

    partial void OnIsGoogleMapsViewerEnabledChanged(bool value) =>
        _settings.Set("IsGoogleMapsViewerEnabled", value);

    partial void OnIsOnlineShopEnabledChanged(bool value) =>
        _settings.Set("IsOnlineShopEnabled", value);

    partial void OnIsAutoCollapseMainMenuEnabledChanged(bool value) =>
        _settings.Set("IsAutoCollapseMainMenuEnabled", value);

    partial void OnIsAutoSaveChangesEnabledChanged(bool value) =>
        _settings.Set("IsAutoSaveChangesEnabled", value);

    partial void OnIsMainMenuEnabledChanged(bool value) =>
        _settings.Set("IsMainMenuEnabled", value);
}
