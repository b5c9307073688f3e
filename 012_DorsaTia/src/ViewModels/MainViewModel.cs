/*
 * Main view model of the map application: it holds the window, map, editor and popup state behind
 * the UI, the backing fields for the commands the views bind to, and the pushpin template keys. It
 * is also the single access point to the local GPX database. The DB getter builds a GpxDataModel
 * and opens its connection whenever none exists or the current one is not open, then hands that
 * context to the POI type, category and icon managers. CloseDatabase undoes this: it closes the
 * three managers, runs the database view model's close command, closes the connection and drops
 * both the context and the view model, so the next DB access starts from a fresh context.
 * ShowException is a static helper that clears any progress display and reports the innermost of
 * up to two nested exceptions in an error box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Maps.MapControl.WPF;
using System.Net.Http;
using DorsaTia.Core.Gpx;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Threading;
using DorsaTia.AzureMaps.Api;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.HERE.Api;
using DorsaTia.Managers;
using DorsaTia.MapRendering;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Notifications.Core.Configuration;
using DorsaTia.Notifications.Services;
using DorsaTia.TdmFormat;
using DorsaTia.Views;
using DorsaTia.Valhalla;
using DorsaTia.VideoPlayer;
using FontAwesome.WPF;
using DorsaTia.Helpers;


namespace DorsaTia.ViewModels
{
    [System.ComponentModel.Localizable(true)]
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Members

        #region Private Members
        /// <summary>
        /// Entity context behind the DB property; it is replaced whenever its connection is found
        /// not open, so read it through DB rather than directly.
        /// </summary>
        private GpxDataModel db;
        /// <summary>
        /// Created lazily by the DatabaseViewModel getter and set back to null by CloseDatabase.
        /// </summary>
        private DatabaseViewModel databaseViewModel;

        /// <summary>
        /// Flags for the database, cache explorer, smart folders and inspector views; each has its
        /// own open and hide command fields below.
        /// </summary>
        private bool isDatabaseViewActive;
        private bool isCacheExplorerViewActive;
        private bool isSmartFoldersViewActive;
        private bool isInspectorViewActive;

        private ICommand setHomeAtLocationCommand;
        private ICommand displayRangeMarkerCommand;
        private ICommand hideRangeMarkerCommand;

        private ICommand searchLocationInDatabaseCommand;
        private ICommand openDatabaseViewCommand;
        private ICommand hideDatabaseViewCommand;
        private ICommand openSmartFolderViewCommand;
        private ICommand hideSmartFolderViewCommand;
        private ICommand openCacheExplorerViewCommand;
        private ICommand hideCacheExplorerViewCommand;
        private ICommand openInspectorViewCommand;
        private ICommand hideInspectorViewCommand;
        private ICommand showRouteOverviewCommand;
        private ICommand addTrackToLocalDatabase;
        private ICommand changeTrackColorCommand;
        private ICommand resetTrackColorCommand;
        private ICommand resetRouteColorCommand;
        private ICommand showGpxPreviewCommand;
        private ICommand openTrackInGoogleMapsCommand;
        private ICommand openRouteInGoogleMapsCommand;
        private ICommand openRouteInKurvigerCommand;
        private ICommand openTrackInTomTomPlanCommand;
        private ICommand openRouteInTomTomPlanCommand;
        private ICommand openRouteInMapChannelsCommand;
        private ICommand changeRouteColorCommand;
        private ICommand createPOISnapshotCommand;
        private ICommand readPOISnapshotCommand;
        private ICommand runPowerSearchCommand;
        private ICommand startPOISearchCommand;
        private ICommand addAllTracksToLocalDatabase;
        private ICommand addRouteToLocalDatabase;
        private ICommand addAllRoutesToLocalDatabase;
        #endregion

        #region GPI Private members

        /// <summary>
        /// Public, static and mutable, so one value is shared by every MainViewModel instance and
        /// any code that can reach the type can overwrite it.
        /// </summary>
        public static string cloudBaseUrl;
        /// <summary>
        /// Both dictionaries map the same enum to a display string; one holds the long text and the
        /// other, shapingPointOptionsShort, the shortened text.
        /// </summary>
        private Dictionary<ShapingPointOptionEnum, string> shapingPointOptions;
        private Dictionary<ShapingPointOptionEnum, string> shapingPointOptionsShort;
        #endregion

        private ICommand deactivateOfflineModeCommand;

        #region Map Visual Pushpin DataTemplates
        // Map Visual Pushpin DataTemplates
        public const string StandardPushpinTemplate                 = "StandardPushpinTemplate";
        /// <summary>
        /// Like every constant in this block, the value is exactly the constant's own name, so a
        /// template key reads the same in code as in any string-based lookup that uses it.
        /// </summary>
        public const string SelectedPushpinTemplate                 = "SelectedPushpinTemplate";
        public const string ViaPointPushpinTemplate                 = "ViaPointPushpinTemplate";
        public const string SelectedViaPointPushpinTemplate         = "SelectedViaPointPushpinTemplate";
        public const string ShapingPointPushpinTemplate             = "ShapingPointPushpinTemplate";
        public const string ShapingPointPushpinThinTemplate         = "ShapingPointPushpinThinTemplate";
        public const string ShapingPointPushpinMediumTemplate       = "ShapingPointPushpinMediumTemplate";
        public const string ShapingPointPushpinBoldTemplate         = "ShapingPointPushpinBoldTemplate";
        public const string SelectedShapingPointPushpinTemplate     = "SelectedShapingPointPushpinTemplate";
        public const string RubberbandPushpinTemplate               = "RubberbandPushpinTemplate";

        /// <summary>
        /// Start, stop and special markers such as home and street view; the Small groups further
        /// down are smaller variants for POIs and for track and route ends.
        /// </summary>
        public const string StartPushpinTemplate                    = "StartPushpinTemplate";
        public const string StopPushpinTemplate                     = "StopPushpinTemplate";
        public const string StreetViewPushpinTemplate               = "StreetViewPushpinTemplate";
        public const string WellKnownPushpinTemplate                = "WellKnownPushpinTemplate";
        public const string WellKnownRoutePointPushpinTemplate      = "WellKnownRoutePointPushpinTemplate";
        public const string HomePushpinTemplate                     = "HomePushpinTemplate";
        public const string MotorcyclePushpinTemplate               = "MotorcyclePushpinTemplate";

        public const string GoogleMapsPOIPushpinTemplateSmall       = "GoogleMapsPOIPushpinTemplateSmall";
        public const string AllanexPOIPushpinTemplateSmall         = "AllanexPOIPushpinTemplateSmall";
        public const string StreetviewPOIPushpinTemplateSmall       = "StreetviewPOIPushpinTemplateSmall";
        public const string ContactPOIPushpinTemplateSmall          = "ContactPOIPushpinTemplateSmall";

        public const string TrackStartPushpinTemplateSmall          = "TrackStartPushpinTemplateSmall";
        public const string TrackStopPushpinTemplateSmall           = "TrackStopPushpinTemplateSmall";
        public const string RouteStartPushpinTemplateSmall          = "RouteStartPushpinTemplateSmall";
        public const string RouteStopPushpinTemplateSmall           = "RouteStopPushpinTemplateSmall";

        public const string PoiPushpinTemplate                      = "PoiPushpinTemplate";
        public const string PoiNamedPushpinTemplate                 = "PoiNamedPushpinTemplate";
        public const string PoiPushpinTemplateHotel                 = "PoiPushpinTemplateHotel";
        public const string PoiPushpinTemplatePhoto                 = "PoiPushpinTemplatePhoto";

        public const string PoiPushpinTemplateSmall                 = "PoiPushpinTemplateSmall";
        public const string PoiPushpinTemplateThumnail              = "PoiPushpinTemplateThumnail";
        public const string SimplePoiPushpinTemplateThumnail        = "SimplePoiPushpinTemplateThumnail";
        public const string PhotoPushpinTemplateSmall               = "PhotoPushpinTemplateSmall";
        public const string HotelPushpinTemplateSmall               = "HotelPushpinTemplateSmall";


        #endregion

        #region Timers
        /// <summary>
        /// DispatcherTimer ticks are raised on the dispatcher's thread, so tick handlers may touch
        /// UI-bound state without marshalling.
        /// </summary>
        private DispatcherTimer backgroundWorkTimer;
        private DispatcherTimer refreshMapTimer;
        private DispatcherTimer crossFadeMapLayerTimer;
        #endregion

        #region Lock
        /// <summary>
        /// Held as an int rather than a bool because the Interlocked methods that take a value by
        /// reference have no bool overload; 0 is its starting state.
        /// </summary>
        int UpdateMapModesInterlock = 0;
        #endregion

        /// <summary>
        /// Public constants, reachable from other classes as MainViewModel.ApplicationName and so
        /// on.
        /// </summary>
        public const string ApplicationName = "Dorsatia";
        public const string ApplicationNamePrefix = "TD";
        public const string BMW_Navigator = "BMW Motorrad Navigator";
        public const string BMW_Connected = "BMW Motorrad Connected";

        // Don't use the following Member variables directly, use the Properties to apply graphicals effects if the values change
        private bool isMapHeadingLocked;
        private GpxTrackPoint currentTrackPoint;
        private EditGpxRoutePointViewModel currentRoutePoint;

        /// <summary>
        /// Map location and item type of the last click on the map, kept for commands that act at
        /// the clicked spot, such as the ClickedLocation commands declared below.
        /// </summary>
        private Microsoft.Maps.MapControl.WPF.Location lastClickedMapLocation;
        private Type lastClickedMapItemType;
        /// <summary>
        /// Window geometry and state values held next to the full-screen flag, so the window's
        /// size, position and WindowState can be tracked separately from it.
        /// </summary>
        private bool isFullScreen;
        private double mainWindowHeight;
        private double mainWindowWidth;
        private double mainWindowTop;
        private double mainWindowLeft;
        private GridLength editorWidth;
        private double editorMinWidth;
        private double editorMaxWidth;

        private bool isEditorVisible;
        private WindowState mainWindowState;

        private GridLength mapHeight;
        private GridLength gridSplitterHeight;
        private GridLength webBrowserHeight;

        private bool isZoomLocked;
        private bool isRubberbandModeEnabled;

        /// <summary>
        /// A double factor applied to UI zoom; it is unset here and therefore starts at 0.0 until
        /// assigned.
        /// </summary>
        private double uiZoomFactor;

        private ElevationInfoViewModel elevationInfoViewModel;
        private RoutingResultsViewModel routingResultsViewModel;
        private CacheExplorerViewModel cacheExplorerViewModel;
        private InspectorViewModel inspectorViewModel;
        private SmartFoldersViewModel smartFoldersViewModel;

        private GridLength actionButtonGridHeight;
        private double actionButtonWidth;
        private double actionButtonHeight;
        private int actionButtonGridColumns;
        private int actionButtonGridRows;
        /// <summary>
        /// Both are Bing Maps WPF Location values, the same type as lastClickedMapLocation.
        /// </summary>
        private Microsoft.Maps.MapControl.WPF.Location myLocation;
        private TrackVersionsViewModel trackVersions;
        private RouteVersionsViewModel routeVersions;
        private WeatherForecastViewModel weatherForecast;
        /// <summary>
        /// Another DispatcherTimer, so its ticks also arrive on the dispatcher's thread.
        /// </summary>
        private DispatcherTimer updateStreetViewTimer;
        private bool isCommonDialogActive;

        private BitmapImage animationSymbol;
        private double animationBearing;
        private StreetViewOrientationViewModel streetViewOrientationViewModel;

        private Pushpin streetViewPushpin;
        private Pushpin streetViewTrackPointPushpin;
        private Pushpin streetViewRoutePointPushpin;
        private Pushpin homePushpin;
        private Pushpin hotelPushpin;
        private Pushpin rubberBandPushpin;
        private string applicationTitle;
        private bool isDeviceConnected;
        private POIDisplayTypeEnum poiDisplayType;

        private CockpitViewModel cockpit;
        private WatermarkViewModel watermark;
        private TrackInfoViewModel trackInfo;
        private RouteInfoViewModel routeInfo;
        private TrackOrRouteInfoPreviewViewModel trackOrRouteInfoPreview;
        private QuickRoutingInfoViewModel quickRoutingInfo;

        private CurrentTrackViewModel currentTrack;
        private TrackEditorViewModel trackEditor;
        private RouteEditorViewModel routeEditor;
        private AllanexViewModel allanex;

        private ICollectionView tracksCollectionView;
        /// <summary>
        /// tracks is the full observable list and tracksCollectionView the view over it;
        /// selectedTracks holds multi-selection separately from the single selectedTrack.
        /// </summary>
        private ObservableCollection<TrackViewModel> tracks;
        private TrackViewModel selectedTrack;
        private ObservableCollection<TrackViewModel> selectedTracks;
        /// <summary>
        /// Separate ascending flags let tracks and routes keep independent sort directions for
        /// sortTracksCommand and sortRoutesCommand.
        /// </summary>
        private bool isTrackSortOrderAscending;
        private bool isRouteSortOrderAscending;

        private ICollectionView routesCollectionView;
        private ObservableCollection<RouteViewModel> routes;

        private ObservableCollection<PoiViewModel> pois;
        private POILiveViewModel poiLiveViewModel;
        private MeasureDistancesViewModel measureDistanceViewModel;

        /// <summary>
        /// The import queue is observable and raises change notifications when files are added or
        /// removed, while the USB change queue is a plain List that raises none;
        /// poiImportQueueTimer is the timer paired with the import queue.
        /// </summary>
        private ObservableCollection<string> poiImportQueue;
        private List<USBDevicesChangedMessage> usbDevicesChangesQueue;
        private DispatcherTimer poiImportQueueTimer;

        private bool hasPOIs;
        private bool isPOIsVisible;
        private bool isBreaksVisible;
        private bool isGpxTrackPreviewVisible;
        private string gpxTrackPreviewText;
        private bool isGpxRoutePreviewVisible;
        private string gpxRoutePreviewText;

        /// <summary>
        /// Keyed by int with a display string per option.
        /// </summary>
        private Dictionary<int, string> rangeMarkerOptions;

        private ColorPickerViewModel colorPickerViewModel;
        private SearchTextBoxViewModel searchTextBoxViewModel;
        private SelectRoutePopupViewModel selectRoutePopupViewModel;
        private InfoPopupViewModel infoPopupViewModel;
        PhotoPopupViewModel photoPopupViewModel;
        private TrafficIncidentPopupViewModel trafficIncidentPopupViewModel;
        private StreetViewPopupViewModel streetviewPopupViewModel;
        private StreetViewPopupViewModel streetviewSnapshotPopupViewModel;

        private RouteViewModel currentRoute;
        private bool isTrackEditorVisible;
        private bool isRouteEditorVisible;
        private bool isSharingActive;
        private bool isInfoSitesViewActive;
        private string infoSiteUrl;

        private bool isAnimateTrackActive;
        private bool isRenderVideoActive;
        private bool isTrackOrRouteInfoVisible;
        private bool isMultiTrackInfoVisible;
        private bool isSpeedMappingActive;
        private bool isElevationMappingActive;
        private bool isHotelMapActive;
        private bool isStreetViewActive;
        private bool isExternalStreetViewActive;
        private bool isStreetViewUrlValid;
        private QuickRoutingPopupViewModel quickRoutingPopupViewModel;
        private bool isQuickRoutingActive;

        private BrowserViewModel2 streetViewBrowserViewModel;
        private BrowserViewModel2 hotelSearchBrowserViewModel;
        private BrowserViewModel2 infoSitesBrowserViewModel;

        private Map3DViewModel map3DViewModel;

        private bool isMap3DViewActive;
        private SettingsViewModel settingsViewModel;

        private RoutingOverlaysViewModel routingOverlaysViewModel;
        private RoutingOptionsViewModel routingOptionsViewModel;
        private MapModesViewModel mapModesViewModel;
        private RegionalOfferViewModel regionalOfferViewModel;
        private TrackOrRouteDescriptionDialogViewModel trackOrRouteDescriptionDialogViewModel;

        private SharingViewModel sharingViewModel;
        private AnalysisViewModel analysisViewModel;
        private bool isPushpinsEnabled;
        private string streetViewUrl;
        private MouseActionsViewModel routeMouseActions;

        /// <summary>
        /// Street view, hotel map and info-site URLs are held as plain strings;
        /// isStreetViewUrlValid is a separate flag rather than a computed check.
        /// </summary>
        private Microsoft.Maps.MapControl.WPF.Location currentLocation;
        private string hotelMapUrl;
        private BrowserFavorite infoSitesFavorite;
        private ICommand activateOfflineModeCommand;
        private ICommand toggleAutoShapingCommand;
        private ICommand exportAllCommand;
        private ICommand openExportAllDirectoryCommand;
        private ICommand importAllCommand;
        private ICommand openGaragePopupCommand;
        private ICommand openRoutingProfilesPopupCommand;
        private ICommand closePopupCommand;
        private ICommand sortTracksCommand;
        private ICommand sortRoutesCommand;
        private ICommand mouseMoveCommand;
        private ICommand onMapMouseRightButtonCommand;
        private ICommand onMapMouseLeftButtonDownCommand;
        private ICommand onMapTouchDownCommand;
        private ICommand onMapTouchUpCommand;
        private ICommand onMapSizeChangedCommand;
        private ICommand onViewChangeEndCommand;
        private ICommand onMapMouseLeftButtonCommand;
        private ICommand toggleSideMenuCommand;
        private ICommand toggleMainMenuCommand;
        private ICommand resetZoomCommand;
        private ICommand zoomOutCommand;
        private ICommand zoomInCommand;
        private ICommand minimizeCommand;
        private ICommand maximizeCommand;
        private ICommand restoreCommand;
        private ICommand closeCommand;
        private ICommand createPrecedingRouteFromLocationCommand;
        private ICommand createSubsequentRouteToLocationCommand;
        private ICommand createRouteFromClickedLocationCommand;
        private ICommand splitTrackAtClickedLocationCommand;
        private ICommand splitRouteAtClickedLocationCommand;
        private ICommand mergeMultiTrackCommand;
        private ICommand createRouteToClickedLocationCommand;
        private ICommand addViaPointAtClickedLocationCommand;
        private ICommand addShapingPointAtClickedLocationCommand;
        private ICommand moveWayPointToClickedLocationCommand;
        private ICommand removeDeadEndsCommand;
        private ICommand convertTrackToRouteCommand;
        private ICommand convertAllTracksToRoutesCommand;
        private ICommand convertRouteToTrackCommand;
        private ICommand convertAllRoutesToTracksCommand;
        private ICommand showRoutingResultsCommand;
        private ICommand hideRoutingResultsCommand;
        private ICommand reverseTrackCommand;
        private ICommand renameTrackCommand;
        private ICommand renameRouteCommand;
        private ICommand reverseRouteCommand;
        private ICommand refineRouteCommand;
        private ICommand duplicateSelectedRouteOrTrackCommand;
        private ICommand calculateElevationDataCommand;
        private ICommand deleteElevationDataCommand;
        private ICommand generateRoundTripCommand;
        private ICommand generateRoundTripAtLocationCommand;
        private ICommand displayInspectorCommand;
        private ICommand measureDistancesCommand;
        private ICommand setRoundtripStartCommand;
        private ICommand exportRouteCommand;
        private ICommand exportAllRoutesCommand;
        private ICommand showHotelMapCommand;
        private ICommand hideHotelMapCommand;
        private ICommand showPOIsCommand;
        private ICommand removePOIsCommand;
        private ICommand showSmallPOIIconsCommand;
        private ICommand showStandardPOIIconsCommand;
        private ICommand findPOIsAlongTheTrackCommand;
        private ICommand findPOIsAlongTheRouteCommand;
        private ICommand findTracksInMapSectionCommand;
        private ICommand findRoutesInMapSectionCommand;
        private ICommand showTrafficIncidents;
        private ICommand hideTrafficIncidents;
        private ICommand findPOIsInMapSectionCommand;
        private ICommand hidePOIsCommand;
        private ICommand showNamedPOIsCommand;
        private ICommand showStandardPOIsCommand;
        private ICommand showSurfaceTilesCommand;
        private ICommand abortShowSurfaceTilesCommand;
        private ICommand hideSurfaceTilesCommand;
        private ICommand openJumpstartCommand;
        private ICommand selectedTracksChangedCommand;
        private ICommand selectedRoutesChangedCommand;
        private ICommand importTracksViaUSB;
        private ICommand instantSharingExportCommand;
        private ICommand instantSharingImportCommand;
        private ICommand instantSharingCleanupCommand;
        private ICommand readGpxFilesCommand;
        private ICommand refreshTrack;
        private ICommand refreshRoute;
        private ICommand deleteTrack;
        private ICommand deleteRoute;
        private ICommand createRouteCommand;
        private ICommand collectAllWindowsCommand;
        private ICommand openBrowserCommand;
        private ICommand toggleMap3DCommand;
        private ICommand openTdPortalCommand;
        private ICommand checkVersionCommand;
        private ICommand openRouteInTdmCommand;
        private ICommand shareSelectedTrackOrRoute;
        private ICommand saveAllCommand;
        private ICommand createAiRouteCommand;
        private ICommand showInfosCommand;
        private ICommand togglePushpinsCommand;
        private ICommand showSettingsCommand;
        private ICommand useOfflineMapCommand;
        private ICommand manageOfflineMapsCommand;
        /// <summary>
        /// Window and view instances are kept in fields so a single instance of each can be
        /// referred to again.
        /// </summary>
        private OfflineMapsWindow offlineMapsWindow;
        private ICommand toggleOfflineCoverageCommand;
        private ICommand showHillshadingCommand;
        private ICommand hideHillshadingCommand;
        private ICommand togglePassesCommand;
        private PassesManageView passesManageView;
        private ICommand managePassesCommand;
        private ICommand toggleStreetViewCoverageCommand;
        /// <summary>
        /// State for the quick offline region picker: the selected region id plus installed,
        /// outdated and missing flags, and a separate set of download progress fields.
        /// </summary>
        private ObservableCollection<QuickOfflineRegion> quickOfflineRegions;
        private string selectedQuickOfflineRegionId;
        private bool isQuickOfflineVisible;
        private bool isOfflineMapActive;
        private bool isSelectedQuickRegionInstalled;
        private bool isSelectedQuickRegionOutdated;
        private ICommand quickOfflineUpdateCommand;
        private bool isSelectedQuickRegionMapMissing;
        private bool isQuickOfflineDownloadRunning;
        private string quickOfflineDownloadPreparingRegionId;
        private bool isQuickOfflineDownloadPreparing;
        private bool isQuickOfflineDownloadVisible;
        private bool isQuickOfflineDownloadIndeterminate;
        private double quickOfflineDownloadValue;
        private const int QuickOfflineHintWidth = 46;
        private ICommand quickOfflineToggleCommand;
        private bool isQuickOfflineDownloadHooked;
        private bool isOfflineTileProgressVisible;
        private bool isOfflineTileProgressIndeterminate;
        private double offlineTileProgressValue;
        /// <summary>
        /// Starts at long.MinValue, the lowest value a long can hold, so no sequence number can
        /// compare below it.
        /// </summary>
        private long lastOfflineTileProgressSequence = long.MinValue;
        /// <summary>
        /// 1200 milliseconds, i.e. 1.2 seconds; the nearby shown-at timestamp is in UTC, so
        /// comparisons against it should also use UTC time.
        /// </summary>
        private const int OfflineTileProgressMinVisibleMs = 1200;
        private DateTime offlineTileProgressShownAtUtc;
        private DispatcherTimer offlineTileProgressHideTimer;
        private ICommand toggleMapControlsCommand;
        private ICommand closeAllTracksAndRoutesCommand;
        private ICommand addTracksCommand;
        private ICommand editTrackOrRouteCommand;
        private ICommand undoTrackChangesCommand;
        private ICommand redoTrackChangesCommand;
        private ICommand shareTrackCommand;
        private ICommand shareRouteCommand;
        private ICommand openTrackVersionsCommand;
        private ICommand undoRouteChangesCommand;
        private ICommand redoRouteChangesCommand;
        private ICommand openRouteVersionsCommand;
        private ICommand editTrackCommand;
        private ICommand closeTrackEditorCommand;
        private ICommand manageHashTagsTrackCommand;
        private ICommand manageHashTagsRouteCommand;
        private ICommand refreshHashTagsCommand;
        private ICommand selectAllTracksCommand;
        private ICommand unselectAllTracksCommand;
        private ICommand removeAllTracksExceptThisCommand;
        private ICommand removeAllRoutesExceptThisCommand;
        private ICommand editRouteCommand;
        private ICommand closeRouteEditorCommand;
        private ICommand enableConnectedRoutesCommand;
        private ICommand enableClipboardMonitorCommand;
        private ICommand disableClipboardMonitorCommand;
        private ICommand showStickyNotesCommand;
        private ICommand disableConnectedRoutesCommand;
        private ICommand mergeRouteCommand;
        private ICommand clipPointsCommand;
        private ICommand centerTrackOnMapCommand;
        private ICommand jumpToStartCommand;
        private ICommand jumpToEndCommand;
        private ICommand jumpToPrevCommand;
        private ICommand jumpToNextCommand;
        private ICommand toggleMapModeCommand;
        private ICommand setMapModeCommand;
        private ICommand manageMapsCommand;
        private ICommand toggleStrokeThicknessCommand;
        private ICommand toggleStrokeOpacityCommand;
        private ICommand displaySpeedMappingCommand;
        private ICommand displayElevationMappingCommand;
        private ICommand displayTrackPreviewCommand;
        private ICommand toggleBreaksCommand;
        private ICommand convertBreaksToPOIsCommand;
        private ICommand toggelPOIsCommand;
        private ICommand streetViewCommand;
        private ICommand showStreetViewCommand;
        private ICommand hideStreetViewCommand;
        private ICommand analysisCommand;
        private ICommand renderVideoCommand;
        private ICommand changeLanguageCommand;
        private ICommand helpCommand;
        private ICommand openOfflineHelpCommand;
        private ICommand feedbackCommand;
        private ICommand enableQuickRoutingCommand;
        private ICommand disableQuickRoutingCommand;
        private ICommand travelTimeSplittingCommand;
        private ICommand createAiTrackDescriptionCommand;
        private ICommand createAiRouteDescriptionCommand;
        private ICommand getWeatherAlongRouteCommand;
        private ICommand getAIWeatherCommand;
        private ICommand copyLocationToClipboardCommand;
        private ICommand showWeatherMapCommand;
        private ICommand showAlongTrackOrRouteCommand;
        private ICommand managePOIsCommand;

        /// <summary>
        /// Public mutable field, unlike the surrounding private fields, so no change notification
        /// is raised when it is set.
        /// </summary>
        public int streetViewAngle;

        /// <summary>
        /// Each entry pairs a string with a GpxWayPoint.
        /// </summary>
        private List<Tuple<string, GpxWayPoint>> transientWayPointList;
        private DispatcherTimer refreshTrackTimer;
        private DispatcherTimer refreshRouteTimer;
        /// <summary>
        /// Separate element managers for routing overlays, tracks and routes, plus a pushpin
        /// manager for POIs; the track and route managers each sit next to a list of PolylineSource
        /// values.
        /// </summary>
        private MapElementManager routingOverlayManager;
        private MapElementManager trackManager;
        private List<PolylineSource> lastTrackSources;
        private MapElementManager routeManager;
        private List<PolylineSource> lastRouteSources;
        private MapPushpinManager poiManager;
        private bool isMapClearedHandlerRegistered;
        private List<RoutingOverlayViewModel> lastRoutingOverlays;
        private DispatcherTimer viewportRefreshTimer;
        /// <summary>
        /// Hashtag filter items plus the current filter string.
        /// </summary>
        private ObservableCollection<string> hashTagFilterItems;
        private string hashTagFilter;
        /// <summary>
        /// Notification service and its configuration are held together, since the service is one
        /// part and its settings another.
        /// </summary>
        private NotificationDialogService interactionNotification;
        private NotificationConfiguration interactionNotificationConfiguration;
        #endregion

        #region Properties

        #region Database
        /// <summary>
        /// ex must not be null: the progress display is closed first, and ex.InnerException is then
        /// read without a check, which would throw. The deepest message up to two levels is shown;
        /// e.g. an outer exception wrapping a middle one wrapping a SQL error reports the SQL
        /// error's text, while a third nested level would not be reached and the middle one's text
        /// would stop at depth two.
        /// </summary>
        public static void ShowException(Exception ex)
        {
            // Progress display is closed before the modal box so it does not stay open while the
            // message box waits for the user.
            ProgressInfoManager.Current.Close(true, "ShowException");

            // Chooses which message to show by walking inner exceptions at most two levels down.
            if (ex.InnerException != null)
            {
                if (ex.InnerException.InnerException != null)
                {
                    // Owner is the main window, so the box is modal to it; the caption comes from
                    // the localized resources.
                    MessageBoxEx.Show(MainViewModel.GetMainWindow(), ex.InnerException.InnerException.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBoxEx.Show(MainViewModel.GetMainWindow(), ex.InnerException.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBoxEx.Show(MainViewModel.GetMainWindow(), ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Every read checks the connection state, so callers always get a context with an open
        /// connection or an exception.
        /// </summary>
        public GpxDataModel DB
        {
            get
            {
                try
                {
                    // Any state other than Open, such as Closed or Broken, leads to a brand-new
                    // context rather than reopening the old one; e.g. after CloseDatabase set db
                    // to null, the first read rebuilds it here.
                    if (db == null || db.Database.Connection.State != System.Data.ConnectionState.Open)
                    {
                        // A new context is created even when db is non-null; only the field is
                        // replaced, nothing else is done with the previous instance here.
                        db = new GpxDataModel();
                        // Opening the connection explicitly means Entity Framework leaves it open
                        // across queries instead of opening and closing it per operation, which is
                        // what makes the Open state check above meaningful.
                        db.Database.Connection.Open();

                        // Managers are opened only after the connection is open, and again each
                        // time a new context is created, so they always point at the current
                        // context.
                        POITypeManager.Current.Open(db);
                        POICategoryManager.Current.Open(db);
                        POIIconManager.Current.Open(db);
                    }

                    return db;
                }
                catch (Exception ex)
                {
                    // Failure is traced with the "Error" category before it propagates.
                    Trace.WriteLine(string.Format("MainViewModel.DB.Get failed: {0}", ex), "Error");

                    // Rethrow keeps the original stack; db may now hold a context whose open
                    // failed, and since its state is not Open the next read tries again with a new
                    // one.
                    throw;
                }
            }
        }

        /// <summary>
        /// Never throws: any exception is traced and swallowed, but steps after the failing one are
        /// skipped, so db or databaseViewModel may stay set.
        /// </summary>
        public void CloseDatabase()
        {
            try
            {
                // Managers are closed in the order icon, type, category, before the connection
                // they were opened with goes away.
                POIIconManager.Current.Close();
                POITypeManager.Current.Close();
                POICategoryManager.Current.Close();

                // Reading DatabaseViewModel creates a view model when none exists, so this may
                // build one only to close it and then drop it a few lines later.
                if (DatabaseViewModel.CloseCommand.CanExecute(null))
                    DatabaseViewModel.CloseCommand.Execute(null);

                // Each level is checked for null; db is set back to null only when a connection
                // object exists, otherwise the field keeps its value.
                if (db != null)
                {
                    if (db.Database != null)
                    {
                        if (db.Database.Connection != null)
                        {
                            // Only an Open connection is closed; a connection in another state,
                            // e.g. Broken, is left as is but still released by clearing db.
                            if (db.Database.Connection.State == System.Data.ConnectionState.Open)
                            {
                                Trace.WriteLine("MainViewModel.CloseDatabase: DataSource: " + db.Database.Connection.DataSource, "Info");
                                db.Database.Connection.Close();
                            }

                            // With db null, the next DB read creates a new context and reopens the
                            // managers.
                            db = null;
                        }
                    }
                }

                // Cleared so the next DatabaseViewModel read builds a new view model bound to the
                // new context.
                databaseViewModel = null;
            }
            catch (Exception ex)
            {
                // Trace category "Error" matches the DB getter's failure trace.
                Trace.WriteLine(string.Format("MainViewModelDatabase.CloseDatabase failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Lazily created on first read and recreated after CloseDatabase clears it; the view model
        /// receives this instance as its parent.
        /// </summary>
        public DatabaseViewModel DatabaseViewModel
        {
            get
            {
                if (databaseViewModel == null)
                    databaseViewModel = new DatabaseViewModel(this);

                return databaseViewModel;
            }
        }

        /// <summary>
        /// Flag for the database view, separate from the view model; its setter goes through
        /// SetProperty.
        /// </summary>
        public bool IsDatabaseViewActive
        {
            get
            {
                return isDatabaseViewActive;
            }
            set
            {
                // nameof keeps the name passed to SetProperty in step with the property name if it
                // is renamed.
                SetProperty(ref this.isDatabaseViewActive, value, nameof(IsDatabaseViewActive));
            }
        }

        /// <summary>
        /// Same pattern as IsDatabaseViewActive, for the cache explorer view.
        /// </summary>
        public bool IsCacheExplorerViewActive
        {
            get
            {
                return isCacheExplorerViewActive;
            }
            set
            {
                SetProperty(ref this.isCacheExplorerViewActive, value, nameof(IsCacheExplorerViewActive));
            }
        }
        #endregion

        #endregion
    }
}
