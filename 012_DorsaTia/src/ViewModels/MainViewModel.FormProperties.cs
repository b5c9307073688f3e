/*
 * Holds the main window view model's map refresh logic and most of its bindable form properties.
 * RefreshMapElements draws one kind of content per call, in the order track, route, routing
 * overlays, POIs and quick route. If there is none, it clears the map except its tile layers, and
 * RestoreCustomMapLayers then puts the pass, offline coverage and Street View coverage layers
 * back. Many properties read and write Settings.Default directly, while layout values such as the
 * editor and title row sizes are derived from visibility and full-screen flags. MyLocation and
 * ValidateMyLocationAsync share the cached myLocation field and the stored home location setting,
 * so a refresh through the async method changes what the getter returns next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Elevation;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Display Map Elements

        /// <summary>
        /// Display the tracks and POIs on the map
        /// </summary>
        internal void RefreshMapElements(bool isClearChildrenEnabled = true)
        {
            // Everything, including the layer restore at the end, runs inside this try. An
            // exception from any display call is written to the trace with the Error category and
            // swallowed, and the custom layers are then not restored for that call.
            try
            {
                // Only one kind of content is drawn per call, chosen by priority: a current track
                // wins over a current route, which wins over routing overlays, then POIs, then a
                // quick route alone. For example, with both a track and POIs loaded, only
                // DisplayTrackOnMap runs.
                if (CurrentTrack != null)
                {
                    DisplayTrackOnMap(CurrentTrack);
                }
                else
                {
                    if (CurrentRoute != null)
                    {
                        DisplayRouteOnMap(CurrentRoute);
                    }
                    else
                    {
                        if (RoutingOverlaysViewModel.HasRoutingOverlays)
                        {
                            // ToList hands the display method a separate list, so it does not
                            // iterate the overlay collection itself.
                            DisplayRoutingOverlaysOnMap(RoutingOverlaysViewModel.RoutingOverlays.ToList());
                        }
                        else
                        {
                            if (POIs.Any())
                            {
                                DisplayPOIsOnMap(POIs.ToList());

                                // When POIs are present, an active quick route is drawn after them
                                // as well.
                                if (IsQuickRoutingActive)
                                {
                                    QuickRoutingManager.Current.DisplayQuickRouteOnMap();
                                }
                            }

                            else
                            {
                                // Without POIs, an active quick route is drawn on its own and the
                                // map is not cleared.
                                if (IsQuickRoutingActive)
                                {
                                    QuickRoutingManager.Current.DisplayQuickRouteOnMap();
                                }
                                else
                                {
                                    // Reached only when there is no track, route, overlay, POI or
                                    // active quick route. Passing false leaves the map children
                                    // untouched in this case.
                                    if (isClearChildrenEnabled)
                                    {
                                        //Do not remove the MapTileLayers
                                        List<MapTileLayer> mapTileLayers = Map.Children.OfType<MapTileLayer>()
                                            .ToList();
                                        // The tile layers were collected into a list first because
                                        // Clear removes them too. They are re-added below in the
                                        // order OfType found them, so the base imagery stays while
                                        // all other children are dropped.
                                        Map.Children.Clear();

                                        if (!mapTileLayers.IsNullOrEmpty())
                                        {
                                            foreach (MapTileLayer mapTileLayer in mapTileLayers)
                                            {
                                                Map.Children.Add(mapTileLayer);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Restore pass layers after any Map.Children.Clear() operations
                RestoreCustomMapLayers();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.RefreshMapElements failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Restores custom map layers after Map.Children.Clear() operations
        /// </summary>
        private void RestoreCustomMapLayers()
        {
            // The three layer calls share one try, so if one throws, the ones after it are skipped
            // for this call and the error goes to the trace.
            try
            {
                // Restore pass layers if they exist
                PassLayerManager.Current.EnsureVisible();

                // Restore offline coverage layer if it exists
                OfflineCoverageViewer.Instance.EnsureVisible();

                // Restore Street View coverage layer if it exists
                StreetViewCoverageManager.Current.EnsureVisible();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.RestoreCustomMapLayers failed: {ex}", "Error");
            }
        }


        private bool IsRefreshMapRequired { get; set; }

        #endregion

        #region Public FormProperties

        public bool IsMapHeadingLocked
        {
            get => isMapHeadingLocked;
            set => SetProperty(ref isMapHeadingLocked, value);
        }

        /// <summary>
        /// Passes through to TrackVersions.IsVisible instead of holding its own field. The setter
        /// raises the change notification on every assignment, even when the value is the same.
        /// </summary>
        public bool IsTrackVersionsViewVisible
        {
            get => TrackVersions.IsVisible;
            set
            {
                TrackVersions.IsVisible = value;
                OnPropertyChanged(nameof(IsTrackVersionsViewVisible));
            }
        }

        /// <summary>
        /// Same pass-through as IsTrackVersionsViewVisible, but for RouteVersions.
        /// </summary>
        public bool IsRouteVersionsViewVisible
        {
            get => RouteVersions.IsVisible;
            set
            {
                RouteVersions.IsVisible = value;
                OnPropertyChanged(nameof(IsRouteVersionsViewVisible));
            }
        }

        /// <summary>
        /// Marks the waypoints/routepoints in the GPX file as connected or not
        /// <remarks>
        /// When a GPX file is created in Garmin BaseCamp, or Basecamp route planning, some waypoints/routepoints are connected to a route/track
        /// and will share the same color as the route/track (e.g. Burgundy). If this property is enabled, this connected waypoints/routepoints
        /// will be displayed in TOTD as a square with the color of the assigned category.
        /// </remarks>
        /// </summary>
        public bool IsConnectedRoutesEnabled
        {
            get => Settings.Default.IsConnectedRoutesEnabled;
            set
            {
                Settings.Default.IsConnectedRoutesEnabled = value;
                // Each assignment is saved immediately and notified, even when the value did not
                // change.
                Settings.Default.Save();
                OnPropertyChanged(nameof(IsConnectedRoutesEnabled));
            }
        }

        public bool IsClipboardMonitorEnabled
        {
            get => Settings.Default.IsClipboardMonitorEnabled;
            set
            {
                // When the clipboard monitor is not available, the assignment is dropped entirely.
                // The setting stays as it was and no notification is raised, so bound controls are
                // not told to re-read it.
                if (Settings.Default.IsClipboardMonitorAvailable)
                {
                    Settings.Default.IsClipboardMonitorEnabled = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(IsClipboardMonitorEnabled));
                }
            }
        }

        public GpxTrackPoint CurrentTrackPoint
        {
            get => currentTrackPoint;
            set => SetProperty(ref currentTrackPoint, value);
        }

        public EditGpxRoutePointViewModel CurrentRoutePoint
        {
            get => currentRoutePoint;
            set => SetProperty(ref currentRoutePoint, value);
        }

        public Location LastClickedMapLocation
        {
            get => lastClickedMapLocation;
            set
            {
                //Get the elevation of the clicked point
                if (value != null && Elevation.ElevationDataConfiguration.IsElevationDataValid)
                {
                    // The elevation lookup runs only for a non-null location and only when
                    // elevation data is marked valid. If it returns no value, Altitude keeps
                    // whatever the caller set.
                    double? trackPointElevation = ElevationService.Instance.TryGetElevationSmart(value.Latitude, value.Longitude);

                    if (trackPointElevation.HasValue)
                    {
                        // Writes into the passed Location object itself, so the caller's instance
                        // also carries the new altitude once this setter returns.
                        value.Altitude = trackPointElevation.Value;
                    }
                }

                SetProperty(ref lastClickedMapLocation, value);
            }
        }

        public Type LastClickedMapItemType
        {
            get => lastClickedMapItemType;
            set => SetProperty(ref lastClickedMapItemType, value);
        }

        public string LastGpxDataFolder
        {
            get
            {
                // An empty or null stored folder is replaced by the app data folder on first read.
                // The getter writes that default into Settings.Default but does not call Save,
                // whereas the setter saves right away.
                if (string.IsNullOrEmpty(Settings.Default.LastGpxDataFolder))
                {
                    Settings.Default.LastGpxDataFolder = PathHelper.GetAppDataFolder();
                }

                return Settings.Default.LastGpxDataFolder;
            }
            set
            {
                Settings.Default.LastGpxDataFolder = value;
                Settings.Default.Save();
            }
        }

        public bool IsFullScreen
        {
            get => isFullScreen;
            set => SetProperty(ref isFullScreen, value);
        }

        /// <summary>
        /// Computed on each read with no backing field: 70 when windowed with the main menu, 35
        /// when windowed without it, and 0 in full screen whatever the menu setting.
        /// </summary>
        public GridLength TitleRowHeight
        {
            get
            {
                if (!IsFullScreen && IsMainMenuEnabled)
                {
                    return new GridLength(70);
                }
                if(!IsFullScreen && !IsMainMenuEnabled)
                {
                    return new GridLength(35);
                }

                return new GridLength(0);
            }
        }

        public double MainWindowHeight
        {
            get => mainWindowHeight;
            set => SetProperty(ref mainWindowHeight, value);
        }

        public double MainWindowWidth
        {
            get => mainWindowWidth;
            set => SetProperty(ref mainWindowWidth, value);
        }

        public double MainWindowTop
        {
            get => mainWindowTop;
            set => SetProperty(ref mainWindowTop, value);
        }

        public double MainWindowLeft
        {
            get => mainWindowLeft;
            set => SetProperty(ref mainWindowLeft, value);
        }

        /// <summary>
        /// Returns a new zero-pixel GridLength on each read. EditorWidth reports it while the
        /// editor is hidden.
        /// </summary>
        public GridLength GridLengthZero => new GridLength(0, GridUnitType.Pixel);

        /// <summary>
        /// The hidden state is applied only when reading. While IsEditorVisible is false, width,
        /// minimum and maximum all report zero, but editorWidth, editorMinWidth and editorMaxWidth
        /// keep their values and the setters still update them. Showing the editor again therefore
        /// brings back the last stored sizes.
        /// </summary>
        public GridLength EditorWidth
        {
            get => !IsEditorVisible ? GridLengthZero : editorWidth;
            set => SetProperty(ref editorWidth, value);
        }

        public double EditorMinWidth
        {
            get => !IsEditorVisible ? 0 : editorMinWidth;
            set => SetProperty(ref editorMinWidth, value);
        }

        public double EditorMaxWidth
        {
            get => !IsEditorVisible ? 0 : editorMaxWidth;
            set => SetProperty(ref editorMaxWidth, value);
        }

        public bool IsEditorVisible
        {
            get => isEditorVisible;
            set => SetProperty(ref isEditorVisible, value);
        }

        public GridLength EditorGridSplitterWidth
        {
            get => editorGridSplitterWidth;
            set => SetProperty(ref editorGridSplitterWidth, value);
        }

        public WindowState MainWindowState
        {
            get => mainWindowState;
            set => SetProperty(ref mainWindowState, value);
        }

        public GridLength MapHeight
        {
            get => mapHeight;
            set => SetProperty(ref mapHeight, value);
        }

        public GridLength GridSplitterHeight
        {
            get => gridSplitterHeight;
            set => SetProperty(ref gridSplitterHeight, value);
        }

        public GridLength WebBrowserHeight
        {
            get => webBrowserHeight;
            set => SetProperty(ref webBrowserHeight, value);
        }

        public bool IsZoomLocked
        {
            get => isZoomLocked;
            set => SetProperty(ref isZoomLocked, value);
        }

        /// <summary>
        /// Like the settings flags after it, this one reads and writes Settings.Default directly
        /// and keeps no field of its own. It raises the notification only when the value actually
        /// changes. The setter does not call Save itself, unlike IsConnectedRoutesEnabled.
        /// </summary>
        public bool IsWindowPositionManagerEnabled
        {
            get => Settings.Default.IsWindowPositionManagerEnabled;
            set
            {
                if (Settings.Default.IsWindowPositionManagerEnabled != value)
                {
                    Settings.Default.IsWindowPositionManagerEnabled = value;

                    OnPropertyChanged(nameof(IsWindowPositionManagerEnabled));
                }
            }
        }

        public bool IsMultipleModelessWindowsEnabled
        {
            get => Settings.Default.IsMultipleModelessWindowsEnabled;
            set
            {
                if (Settings.Default.IsMultipleModelessWindowsEnabled != value)
                {
                    Settings.Default.IsMultipleModelessWindowsEnabled = value;

                    OnPropertyChanged(nameof(IsMultipleModelessWindowsEnabled));
                }
            }
        }

        public bool IsCampSiteFinderAvailable
        {
            get => Settings.Default.IsCampSiteFinderAvailable;
            set
            {
                if (Settings.Default.IsCampSiteFinderAvailable != value)
                {
                    Settings.Default.IsCampSiteFinderAvailable = value;

                    OnPropertyChanged(nameof(IsCampSiteFinderAvailable));
                }
            }
        }

        /// <summary>
        /// Always reports true and has no setter.
        /// </summary>
        public bool IsDisableRegionalOffersEnabled => true;


        public bool IsRegionalOffersEnabled
        {
            get
            {
                // Offline mode overrides the stored choice: the getter reports false while
                // offline. The setter still compares against and writes the stored setting, so the
                // stored choice is reported again as soon as offline mode is no longer active.
                if (Current.IsOfflineModeActive)
                {
                    return false;
                }

                return Settings.Default.IsRegionalOffersEnabled;
            }
            set
            {
                if (Settings.Default.IsRegionalOffersEnabled != value)
                {
                    Settings.Default.IsRegionalOffersEnabled = value;

                    OnPropertyChanged(nameof(IsRegionalOffersEnabled));
                }
            }
        }

        public bool IsAutoSaveChangesEnabled
        {
            get => Settings.Default.IsAutoSaveChangesEnabled;
            set
            {
                if (Settings.Default.IsAutoSaveChangesEnabled != value)
                {
                    Settings.Default.IsAutoSaveChangesEnabled = value;

                    OnPropertyChanged(nameof(IsAutoSaveChangesEnabled));
                }
            }
        }

        public bool IsRVParkingPitchFinderAvailable
        {
            get => Settings.Default.IsRVParkingPitchFinderAvailable;
            set
            {
                if (Settings.Default.IsRVParkingPitchFinderAvailable != value)
                {
                    Settings.Default.IsRVParkingPitchFinderAvailable = value;

                    OnPropertyChanged(nameof(IsRVParkingPitchFinderAvailable));
                }
            }
        }

        public bool IsOnlineManagementEnabled
        {
            // Same offline rule as IsRegionalOffersEnabled, but checked with the unqualified
            // IsOfflineModeActive rather than Current.IsOfflineModeActive. Setting true while
            // offline stores true, yet the getter keeps returning false.
            get => Settings.Default.IsOnlineManagementEnabled && !IsOfflineModeActive;
            set
            {
                if (Settings.Default.IsOnlineManagementEnabled != value)
                {
                    Settings.Default.IsOnlineManagementEnabled = value;

                    OnPropertyChanged(nameof(IsOnlineManagementEnabled));
                }
            }
        }

        public bool IsAidenEnabled
        {
            get => Settings.Default.IsAidenEnabled;
            set
            {
                if (Settings.Default.IsAidenEnabled != value)
                {
                    Settings.Default.IsAidenEnabled = value;

                    OnPropertyChanged(nameof(IsAidenEnabled));
                }
            }
        }

        /// <summary>
        /// Show the AI window
        /// </summary>
        public void ShowAiden()
        {
            try
            {
                // Open is called, with this view model passed in, only while the manager reports
                // that it is not open. Show is reached on every call, whether the window was just
                // opened or already open.
                if (!AIManager.Current.IsOpen)
                {
                    AIManager.Current.Open(this);
                }
                AIManager.Current.Show();
            }
            catch (Exception ex)
            {
                // Any failure in Open or Show is reported to the user as the exception message in
                // a message box and not rethrown.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool IsTrafficMapEnabled
        {
            get => Settings.Default.IsTrafficMapEnabled;
            set
            {
                if (Settings.Default.IsTrafficMapEnabled != value)
                {
                    Settings.Default.IsTrafficMapEnabled = value;

                    OnPropertyChanged(nameof(IsTrafficMapEnabled));
                }
            }
        }

        public bool IsWeatherMapEnabled
        {
            get => Settings.Default.IsWeatherMapEnabled;
            set
            {
                if (Settings.Default.IsWeatherMapEnabled != value)
                {
                    Settings.Default.IsWeatherMapEnabled = value;

                    OnPropertyChanged(nameof(IsWeatherMapEnabled));
                }
            }
        }

        public bool IsGasStationFinderEnabled
        {
            get => Settings.Default.IsGasStationFinderEnabled;
            set
            {
                if (Settings.Default.IsGasStationFinderEnabled != value)
                {
                    Settings.Default.IsGasStationFinderEnabled = value;

                    OnPropertyChanged(nameof(IsGasStationFinderEnabled));
                }
            }
        }

        public bool IsSpeedCameraFinderEnabled
        {
            get => Settings.Default.IsSpeedCameraFinderEnabled;
            set
            {
                if (Settings.Default.IsSpeedCameraFinderEnabled != value)
                {
                    Settings.Default.IsSpeedCameraFinderEnabled = value;

                    OnPropertyChanged(nameof(IsSpeedCameraFinderEnabled));
                }
            }
        }

        public bool IsPOIPowerSearchEnabled
        {
            get => Settings.Default.IsPOIPowerSearchEnabled;
            set
            {
                if (Settings.Default.IsPOIPowerSearchEnabled != value)
                {
                    Settings.Default.IsPOIPowerSearchEnabled = value;

                    OnPropertyChanged(nameof(IsPOIPowerSearchEnabled));
                }
            }
        }

        public bool Is3DTerrainViewerEnabled
        {
            get => Settings.Default.Is3DTerrainViewerEnabled;
            set
            {
                if (Settings.Default.Is3DTerrainViewerEnabled != value)
                {
                    Settings.Default.Is3DTerrainViewerEnabled = value;

                    OnPropertyChanged(nameof(Is3DTerrainViewerEnabled));
                }
            }
        }

        public bool IsGoogleEarthViewerEnabled
        {
            get => Settings.Default.IsGoogleEarthViewerEnabled;
            set
            {
                if (Settings.Default.IsGoogleEarthViewerEnabled != value)
                {
                    Settings.Default.IsGoogleEarthViewerEnabled = value;

                    OnPropertyChanged(nameof(IsGoogleEarthViewerEnabled));
                }
            }
        }

        public bool IsGoogleMapsViewerEnabled
        {
            get => Settings.Default.IsGoogleMapsViewerEnabled;
            set
            {
                if (Settings.Default.IsGoogleMapsViewerEnabled != value)
                {
                    Settings.Default.IsGoogleMapsViewerEnabled = value;

                    OnPropertyChanged(nameof(IsGoogleMapsViewerEnabled));
                }
            }
        }

        public bool IsOnlineShopEnabled
        {
            get => Settings.Default.IsOnlineShopEnabled;
            set
            {
                if (Settings.Default.IsOnlineShopEnabled != value)
                {
                    Settings.Default.IsOnlineShopEnabled = value;

                    OnPropertyChanged(nameof(IsOnlineShopEnabled));
                }
            }
        }

        public bool IsAutoCollapseMainMenuEnabled
        {
            get => Settings.Default.IsAutoCollapseMainMenuEnabled;
            set
            {
                if (Settings.Default.IsAutoCollapseMainMenuEnabled != value)
                {
                    Settings.Default.IsAutoCollapseMainMenuEnabled = value;

                    OnPropertyChanged(nameof(IsAutoCollapseMainMenuEnabled));
                }
            }
        }

        public bool IsRubberbandModeEnabled
        {
            get => isRubberbandModeEnabled;
            set => SetProperty(ref isRubberbandModeEnabled, value);
        }

        public double UIZoomFactor
        {
            get => uiZoomFactor;
            set
            {
                // The display text is derived from UIZoomFactor, so its notification is raised
                // here too, on every assignment.
                SetProperty(ref uiZoomFactor, value);

                OnPropertyChanged(nameof(UIZoomFactorDisplayText));
            }
        }

        /// <summary>
        /// Multiplies by 100 and rounds with Math.Round's default to-even rule at midpoints. For
        /// example, 1.25 shows as 125%, while 1.125 gives 112.5, which rounds down to 112%.
        /// </summary>
        public string UIZoomFactorDisplayText => $@"{Math.Round(UIZoomFactor * 100)}%";

        public bool IsInstantSharingEnabled
        {
            get
            {
                // True when at least one target is both switched on in SettingsViewModel and has a
                // non-empty path. The targets are the OneDrive, Google Drive or iCloud Drive
                // sharing locations and the synchronize-all directory. A switched-on target with
                // an empty path does not count. The value is computed on each read, and no change
                // notification is raised for it here.
                if ((SettingsViewModel.IsInstantSharingEnabledOneDrive &&
                     !string.IsNullOrEmpty(Settings.Default.InstantSharingLocationOneDrive))
                    || (
                        SettingsViewModel.IsInstantSharingEnabledGoogleDrive &&
                        !string.IsNullOrEmpty(Settings.Default.InstantSharingLocationGoogleDrive)) || (
                        SettingsViewModel.IsInstantSharingEnabledICloudDrive &&
                        !string.IsNullOrEmpty(Settings.Default.InstantSharingLocationICloudDrive)) || (
                        SettingsViewModel.IsSynchronizeAllEnabled &&
                        !string.IsNullOrEmpty(Settings.Default.SynchronizeAllDirectory)))
                {
                    return true;
                }

                return false;
            }
        }

        public ElevationInfoViewModel ElevationInfoViewModel
        {
            get
            {
                // Created on first read with this view model passed in, then reused. The routing
                // results, cache explorer, inspector and smart folders view models below follow
                // the same lazy pattern.
                if (elevationInfoViewModel == null)
                {
                    elevationInfoViewModel = new ElevationInfoViewModel(this);
                }

                return elevationInfoViewModel;
            }
        }

        public RoutingResultsViewModel RoutingResultsViewModel
        {
            get
            {
                if (routingResultsViewModel == null)
                {
                    routingResultsViewModel = new RoutingResultsViewModel(this);
                }

                return routingResultsViewModel;
            }
        }

        public CacheExplorerViewModel CacheExplorerViewModel
        {
            get
            {
                if (cacheExplorerViewModel == null)
                {
                    cacheExplorerViewModel = new CacheExplorerViewModel(this);
                }

                return cacheExplorerViewModel;
            }
        }

        public InspectorViewModel InspectorViewModel
        {
            get
            {
                if (inspectorViewModel == null)
                {
                    inspectorViewModel = new InspectorViewModel(this);
                }

                return inspectorViewModel;
            }
        }

        public SmartFoldersViewModel SmartFoldersViewModel
        {
            get
            {
                if (smartFoldersViewModel == null)
                {
                    smartFoldersViewModel = new SmartFoldersViewModel(this);
                }

                return smartFoldersViewModel;
            }
        }

        public GridLength ActionButtonGridHeight
        {
            get => actionButtonGridHeight;
            set => SetProperty(ref actionButtonGridHeight, value);
        }

        public double ActionButtonWidth
        {
            get => actionButtonWidth;
            set => SetProperty(ref actionButtonWidth, value);
        }

        public double ActionButtonHeight
        {
            get => actionButtonHeight;
            set => SetProperty(ref actionButtonHeight, value);
        }

        public double ActionButtonFontSize
        {
            get => actionButtonFontSize;
            set => SetProperty(ref actionButtonFontSize, value);
        }

        public int ActionButtonGridColumns
        {
            get => actionButtonGridColumns;
            set => SetProperty(ref actionButtonGridColumns, value);
        }

        public int ActionButtonGridRows
        {
            get => actionButtonGridRows;
            set => SetProperty(ref actionButtonGridRows, value);
        }

        /// <summary>
        /// Picks a button grid layout from the container height in four tiers: up to 70, up to 120,
        /// up to 180, and above 180. Taller containers get fewer columns, more rows and larger
        /// fonts. Boundaries are inclusive, so a height of exactly 70 uses the 9-by-2 tier. Each
        /// property assignment raises its own notification.
        /// </summary>
        private void UpdateActionButtons(double containerHeight, double containerWidth)
        {
            if (containerHeight <= 70)
            {
                // Only this tier divides the width without subtracting 1. For a container 60 high
                // and 900 wide, the width is 900 / 9 = 100 and the height is 60 / 2 - 2 = 28.
                ActionButtonWidth = containerWidth / 9;
                ActionButtonHeight = (containerHeight / 2) - 2;
                ActionButtonGridColumns = 9;
                ActionButtonGridRows = 2;
                ActionButtonFontSize = 14;
            }
            else
            {
                if (containerHeight <= 120)
                {
                    // For a container 100 high and 600 wide, the width is 600 / 6 - 1 = 99 and the
                    // height is 100 / 3 - 2, about 31.3. The grid has six columns and three rows
                    // with font size 18.
                    ActionButtonWidth = (containerWidth / 6) - 1;
                    ActionButtonHeight = (containerHeight / 3) - 2;
                    ActionButtonGridColumns = 6;
                    ActionButtonGridRows = 3;
                    ActionButtonFontSize = 18;
                }
                else
                {
                    if (containerHeight <= 180)
                    {
                        ActionButtonWidth = (containerWidth / 5) - 1;
                        ActionButtonHeight = (containerHeight / 4) - 2;
                        ActionButtonGridColumns = 5;
                        ActionButtonGridRows = 4;
                        ActionButtonFontSize = 24;
                    }
                    else
                    {
                        // Above 180 the layout stays four columns by five rows however tall the
                        // container gets. For 250 high and 400 wide, the width is 400 / 4 - 1 = 99
                        // and the height is 250 / 5 - 2 = 48.
                        ActionButtonWidth = (containerWidth / 4) - 1;
                        ActionButtonHeight = (containerHeight / 5) - 2;
                        ActionButtonGridColumns = 4;
                        ActionButtonGridRows = 5;
                        ActionButtonFontSize = 32;
                    }
                }
            }
        }

        public bool IsTrackColoringEnabled
        {
            get
            {
                // The setting is compared against 1, so only the value 1 enables coloring. Zero
                // and any other value report false.
                if (Settings.Default.IsTrackColoringEnabled == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds a new Location at latitude 0, longitude 0 and altitude 0 on each read, so callers
        /// never share one instance.
        /// </summary>
        public static Location LocationEmpty => new Location(0, 0, 0);

        /// <summary>
        /// The current location of the user. If the user has enabled location services, this will be the current GPS location.
        /// Otherwise, it will be the home location set in the app settings.
        /// Check the settings in the following order:
        /// 1. If location services are enabled, use the current GPS location.
        /// 2. If location services are disabled, use the home location set in the app settings.
        /// </summary>
        public Location MyLocation
        {
            get
            {
                // The result is cached in myLocation. A new lookup happens only while the cached
                // value is not valid, so once a valid location is held, later reads return it
                // without touching the GPS or the settings.
                try
                {
                    //Set the current location to zoom into with the map control
                    if (!myLocation.IsValid() && Settings.Default.IsLocationServicesEnabled)
                    {
                        //Set my location as the current GPS location
                        myLocation = LocationHelper.GetMyLocation();

                        // A valid GPS result also sets the zoom level to 10 and is saved as the
                        // home location setting, so it becomes the stored fallback.
                        if (myLocation.IsValid())
                        {
                            myLocationZoomLevel = 10;

                            Settings.Default.HomeLocation = myLocation.ToFormattedString();
                            Settings.Default.Save();
                        }
                        else
                        {
                            // If the GPS gives nothing valid, the stored home location is parsed
                            // with FromFormattedString, the same format ToFormattedString writes
                            // just above.
                            if (!string.IsNullOrEmpty(Settings.Default.HomeLocation))
                            {
                                myLocation = LocationHelper.FromFormattedString(Settings.Default.HomeLocation);
                            }
                        }
                    }
                    else
                    {
                        // With location services off, the saved home location is parsed only
                        // when no valid location is cached yet. If a valid location is already
                        // cached, this block is skipped and the cached location is kept.
                        if (!myLocation.IsValid() && !Settings.Default.IsLocationServicesEnabled &&
                            !string.IsNullOrEmpty(Settings.Default.HomeLocation))
                        {
                            //Parse the HomeLocation from settings
                            List<double> values = CSVHelper.TryGetDoubles(Settings.Default.HomeLocation);
                            // This path parses with CSVHelper.TryGetDoubles instead and uses the
                            // result only when exactly two numbers come back, taken as latitude
                            // then longitude. A string yielding one or three numbers leaves
                            // myLocation unchanged.
                            if (values is {Count: 2})
                            {
                                myLocation = new Location(values[0], values[1]);
                            }
                        }
                    }

                    // Whichever path ran, a result that is still not valid is replaced by the
                    // culture's default location, and that default is stored in myLocation.
                    if (!myLocation.IsValid())
                    {
                        myLocation = UiCulture.DefaultLocation;
                    }

                    return myLocation;
                }
                catch (Exception ex)
                {
                    // On an exception the error is traced, and the default location is returned
                    // without being assigned to myLocation.
                    Trace.WriteLine($"MainViewModel.MyLocation failed: {ex}", "Error");
                }

                return UiCulture.DefaultLocation;
            }
        }

        
        /// <summary>
        /// Validates the user location by checking if it matches the current location of the user.
        /// If the user has enabled location services, and the current location does not match the stored location,
        /// the method resets the stored location and fetches the current location from the GPS.
        /// If the user has disabled location services, and there is a stored location, the method returns the stored location.
        /// </summary>
        /// <returns>
        /// user location
        /// </returns>
        internal async Task<Location> ValidateMyLocationAsync(bool forceRefresh = false)
        {
            //If the user has enabled location services
            if (Settings.Default.IsLocationServicesEnabled)
            {
                //Attempt to get the current location from the GPS
                Location currentLocation = LocationHelper.GetCurrentLocation();

                //Check if the current location does not match the stored location, or if the user has set the ForceRefresh passed in parameter to true
                if ((currentLocation != null && !currentLocation.IsMatch(MyLocation)) ||
                    (currentLocation != null && forceRefresh))
                {
                    //Get the address of the current location by converting the lat/lon to an address
                    WayPointResolver resolver = new WayPointResolver();
                    // Reached only with location services on and a non-null current location that
                    // either differs from MyLocation or comes with a forced refresh. Reading
                    // MyLocation in that condition can itself run the GPS or settings lookup and
                    // fill the cache. When the location matches and no refresh is forced, the
                    // method falls through to return null even with services on.
                    string myLocationAddress =
                        await resolver.TryFindLocationAddressAsync(currentLocation.Latitude,
                            currentLocation.Longitude);

                    // The stored location is replaced only when the reverse lookup yields a
                    // non-empty address. Otherwise a stored home location is returned instead. If
                    // there is none, the current location is still returned, and the settings are
                    // left as they were.
                    if (!string.IsNullOrEmpty(myLocationAddress))
                    {
                        // Reset the previously stored location & address
                        myLocation = null;
                        // The cache field is cleared along with both settings before
                        // SettingsViewModel receives the new address and the formatted current
                        // location, so the old cached value is dropped.
                        Settings.Default.HomeLocation = null;
                        Settings.Default.HomeAddress = null;

                        // Update the settings with the new location
                        SettingsViewModel.HomeAddress = myLocationAddress;
                        SettingsViewModel.HomeLocation = currentLocation.ToFormattedString();
                    }
                    else
                    {
                        //Use the stored location if present

                        //Otherwise, if the current location is not found, use the stored location,
                        //if the home location is available
                        if (!string.IsNullOrEmpty(Settings.Default.HomeLocation))
                        {
                            //Update the user location
                            return LocationHelper.FromFormattedString(Settings.Default.HomeLocation);
                        }
                    }

                    //Return the current location
                    return currentLocation;
                }
            }

            //If there is no current location or location services are disabled, return null
            return null;
        }

        /// <summary>
        /// Reports 10 after MyLocation has cached a valid GPS result; otherwise it returns whatever
        /// value myLocationZoomLevel already holds. Reading it does not trigger a location lookup.
        /// </summary>
        public double MyLocationZoomLevel => myLocationZoomLevel;

        #endregion
    }
}
