/*
 * Holds the settings screen's state as private fields marked [ObservableProperty]. The
 * CommunityToolkit.Mvvm source generator turns each field into a public property that raises
 * change notifications, so bound views update when a value changes. The generated name drops the
 * underscore and capitalizes the first letter, so _trackDisplay becomes TrackDisplay. No methods
 * are declared here, and every string starts empty and every bool starts false.
 */
using Avalonia.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using DorsaTia.App.Logging;
using DorsaTia.Core.Models;
using DorsaTia.Core.Preferences;
using DorsaTia.Core.Services;
using DorsaTia.Data.CrossingCountries;
using DorsaTia.Data.Streaming;

namespace DorsaTia.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase, IDisposable
{
    [ObservableProperty]
    private string _instantSharingOneDrivePath = string.Empty;

    /// <summary>
    /// Google Drive and iCloud Drive each pair an enabled flag with a folder path.
    /// </summary>
    [ObservableProperty]
    private bool _instantSharingGoogleDriveEnabled;

    [ObservableProperty]
    private string _instantSharingGoogleDrivePath = string.Empty;

    [ObservableProperty]
    private bool _instantSharingICloudDriveEnabled;

    [ObservableProperty]
    private string _instantSharingICloudDrivePath = string.Empty;


    [ObservableProperty]
    private string _trackDisplay = string.Empty;

    [ObservableProperty]
    private string _routeDisplay = string.Empty;

    [ObservableProperty]
    private bool _cacheMapsLocally = false;

    /// <summary>
    /// Enables the online terrain relief background.
    /// </summary>
    [ObservableProperty]
    private bool _onlineTerrainReliefEnabled = false;

    [ObservableProperty]
    private bool _isOfflineMapModeActive = false;

    [ObservableProperty]
    private bool _curvyRoadsOverlayEnabled = false;

    [ObservableProperty]
    private string _curvyDataPath = string.Empty;

    [ObservableProperty]
    private bool _showCoverageFrames = false;


    /// <summary>
    /// Nullable, so code reading SelectedDeviceTemplate must handle the case where no template is
    /// set.
    /// </summary>
    [ObservableProperty]
    private DeviceTemplate? _selectedDeviceTemplate;

    [ObservableProperty]
    private string _supportedDevice = string.Empty;

    [ObservableProperty]
    private string _supportedDeviceGpxFolder = string.Empty;

    [ObservableProperty]
    private string _supportedDevicePoiFolder = string.Empty;

    [ObservableProperty]
    private string _supportedDeviceScreenshotFolder = string.Empty;

    [ObservableProperty]
    private string _supportedDeviceMemoryCardFolder = string.Empty;

    [ObservableProperty]
    private bool _isDeviceAutoDetectEnabled;

    /// <summary>
    /// Declared as an int rather than a bool, so bindings and code compare it as a number.
    /// </summary>
    [ObservableProperty]
    private int _isTrackColoringEnabled = 0;

    [ObservableProperty]
    private int _currentTrackColorIndex = 0;

    [ObservableProperty]
    private string _localCacheFolder = string.Empty;

    #region Extra 4 settings

    //------- Route Conversion-------
    [ObservableProperty]
    private int _routeConversionOption = 0;

    /// <summary>
    /// These four route conversion values are strings holding keys, next to the int
    /// RouteConversionOption above.
    /// </summary>
    [ObservableProperty]
    private string _roundTripTargetKey = string.Empty;

    [ObservableProperty]
    private string _shapingPointOptionKey = string.Empty;

    [ObservableProperty]
    private string _rangeMarkerDistanceKey = string.Empty;

    [ObservableProperty]
    private string _automaticRoutingKey = string.Empty;

    #endregion

    [ObservableProperty]
    private bool _isAllanexEnabled;

    /// <summary>
    /// Track and route versioning are kept as separate flags, so each can be switched on or off on
    /// its own.
    /// </summary>
    [ObservableProperty]
    private bool _isTrackVersioningEnabled;

    [ObservableProperty]
    private bool _isRouteVersioningEnabled;
}
