/*
 * Holds feature switches, key strings and visibility flags as backing fields, and the
 * CommunityToolkit source generator turns each one into a bindable public property for the
 * settings view. Setting a generated property raises change notifications only when the new value
 * differs from the stored one. Bindings, and any partial On...Changed hooks the class implements,
 * therefore react only to real changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Models;
using DorsaTia.App.Services;
namespace DorsaTia.App.ViewModels
{
    public partial class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The generated property drops the leading underscore and capitalizes the next letter, so
        /// this field becomes IsHighliteWarningsEnabled, spelled as the field is.
        /// </summary>
        [ObservableProperty]
        private bool _isHighliteWarningsEnabled;

        [ObservableProperty]
        private bool _isRenameRoutePointsAutomaticallyEnabled;

        [ObservableProperty]
        private bool _isCustomRoutePointColorsEnabled;

        /// <summary>
        /// These string fields have no initializer, so each holds null until it is first set, and
        /// bindings read null before that.
        /// </summary>
        [ObservableProperty]
        private string _routingTimeoutKey;

        [ObservableProperty]
        private string _googleMapsApiKey;

        [ObservableProperty]
        private string _cesiumAccessToken;

        /// <summary>
        /// These five flags are plain booleans, and nothing in this declaration links them to the
        /// key strings above.
        /// </summary>
        [ObservableProperty]
        private bool _isAzureKeyVisible;

        [ObservableProperty]
        private bool _isHereKeyVisible;

        [ObservableProperty]
        private bool _isGoogleKeyVisible;

        [ObservableProperty]
        private bool _isGraphHopperKeyVisible;

        [ObservableProperty]
        private bool _isCesiumKeyVisible;

        [ObservableProperty]
        private string _wayPointImportOptionKey;

        [ObservableProperty]
        private bool _isSkipDuplicatePoisEnabled;

        [ObservableProperty]
        private string _actionButtonSizeKey;

        [ObservableProperty]
        private bool _isSynchronizeAllEnabled;

        [ObservableProperty]
        private string _synchronizeAllDirectory;

        [ObservableProperty]
        private bool _isSyncAdditionalDataEnabled;

        [ObservableProperty]
        private bool _isClipboardMonitorAvailable;

        [ObservableProperty]
        private bool _isTracingEnabled;

        [ObservableProperty]
        private bool _isWindowPositionManagerEnabled;

        [ObservableProperty]
        private bool _isMultipleModelessWindowsEnabled;

        [ObservableProperty]
        private bool _isTrafficMapEnabled;

        [ObservableProperty]
        private bool _isWeatherMapEnabled;

        [ObservableProperty]
        private bool _isGasStationFinderEnabled;

        [ObservableProperty]
        private bool _isCampSiteFinderAvailable;

        [ObservableProperty]
        private bool _isRvParkingPitchFinderAvailable;

        [ObservableProperty]
        private bool _isSpeedCameraFinderEnabled;

        [ObservableProperty]
        private bool _isPoiPowerSearchEnabled;

        [ObservableProperty]
        private bool _isGeoCachingEnabled;

        /// <summary>
        /// The digit stays in the generated name, which gives Is3DTerrainViewerEnabled.
        /// </summary>
        [ObservableProperty]
        private bool _is3DTerrainViewerEnabled;

        [ObservableProperty]
        private bool _isGoogleEarthViewerEnabled;

        [ObservableProperty]
        private bool _isGoogleMapsViewerEnabled;
    }
}
