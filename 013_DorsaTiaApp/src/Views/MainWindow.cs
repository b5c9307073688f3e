/*
 * Holds the main window's state fields and connects the view model's animation toggle to starting
 * and stopping a track animation on the map. WireAnimationHooks subscribes ToggleAnimation to the
 * view model's request event. It also ends any running animation, clearing it, when the window
 * closes, the map's layers change, the current item, editor, settings or database view changes, or
 * the track or route list selection changes. ToggleAnimation treats a non-null _animationTimer as
 * a running animation and stops it. Otherwise it starts one, but only for a current item that
 * MainWindowViewModel.IstAnimierbar accepts. Both methods do nothing while _vm is null.
 */
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views.Archive;
using DorsaTia.Api.GraphHopper;
using DorsaTia.Api.Valhalla;
using DorsaTia.Core;
using DorsaTia.Core.Models;
using DorsaTia.App.ViewModels.Garage;
using DorsaTia.App.Views.Garage;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Logging;
using Mapsui.Nts;
using Mapsui.Providers;
using Mapsui.Tiling;
using Mapsui.Tiling.Layers;
using Mapsui.Fetcher;
using Mapsui.Styles;
using Mapsui.Styles.Thematics;
using Mapsui.UI.Avalonia;
using Mapsui.Widgets;
using Mapsui.Widgets.ScaleBar;
using NetTopologySuite.Geometries;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Core.Video;
using static DorsaTia.Core.Helpers.Animationsschritte;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels.SmartFolders;
using DorsaTia.App.Views.SmartFolders;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.Maps;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views.Pois;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// ToggleAnimation reads a non-null timer here as "an animation is running" and null as idle.
    /// Whatever stops an animation must therefore leave this field in the matching state, or the
    /// next toggle picks the wrong branch.
    /// </summary>
    private DispatcherTimer? _animationTimer;
	/// <summary>
	/// The remaining _animation fields hold the state of the current animation run next to the
	/// timer. They are set and used by the start and stop logic rather than by the hooks below.
	/// </summary>
	private TrackAnimationLayerManager? _animationLayers;
	private Animationsplan? _animationPlan;
	private int _animationBild;
	private Mapsui.Styles.Color _animationFarbe;
	private double _animationBreite;
	private float _animationDeckkraft;
	private string _animationNadelBild = "";
	private ArchiveWindow? _archiveWindow;
	private bool _archiveWired;
	private const string FormatEintraege = "DorsaTia.Eintraege";
	private const string FormatArchivDatei = "DorsaTia.ArchivDatei";
	private MainWindowViewModel? _vm;
    private bool _suppressAutoZoom;
    private int? _dragRoutePointIndex;
    private bool _appendClickInProgress;
	private DispatcherTimer? _previewRenderPump;
	private DateTime _previewPumpUntil;
	private Avalonia.Point _dragLastScreenPos;
	private bool _dragHadMovement;
    private PixelPoint _lastNormalPosition;
	private double _lastNormalWidth;
	private double _lastNormalHeight;
	private OfflineCoverageLayerManager? _coverage;
	private OfflineMapsViewModel? _coverageOfflineMaps;
	private bool _coverageCatalogRefreshRequested;
	private OfflineDownloadService? _offlineDownloads;
	private bool _lastOfflineDownloadBusy;
	private IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds>? _quickToggleBounds;
	private DispatcherTimer? _quickOfflineDebounce;
	private bool _quickOfflineSyncing;
	/// <summary>
	/// Tile URL template with {z}, {y} and {x} placeholders. The row {y} comes before the column
	/// {x} in the path, so a tile source filling it must substitute by name and not by position.
	/// For z=3, y=2, x=5 the path ends in tile/3/2/5.
	/// </summary>
	private const string EsriHillshadeUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/Elevation/World_Hillshade/MapServer/tile/{z}/{y}/{x}";
	private Avalonia.Size _lastMapViewportSize;
	private StreetViewCoverageHitTest? _streetViewCoverageHitTest;
	private ScaleBarWidget? _massstab;
	private bool _sidebarVisible;
	private bool _titleBarHidden;
	private bool _ziehgabeProtokolliert;
	private SearchResultWindow? _searchResultWindow;
	private InternalBrowserWindow? _internalBrowserWindow;
	private GeoLocation? _letzterKlickOrt;
	private bool _klickPopupIstLinksModus;
	private (RouteItemViewModel Item, int Index)? _selectedRoutePointOnMap;
	private DispatcherTimer? _mapPopupCloseTimer;
	private bool _mapPopupRemainOpen;
	private readonly TrafficIncidentPopupViewModel _trafficPopupVm;
	private StreetViewWindow? _streetViewWindow;
	private InspectorWindow? _inspectorWindow;
	private bool _qrSavedSidebarVisible;
	private WindowState _qrSavedWindowState;
	private bool _qrPopupDragging;
	private Avalonia.Point _qrPopupDragOffset;
	private int? _dragQuickPointIndex;
	private AiRoutingWindow? _aiRoutingWindow;
	private TdCloudWindow? _tdCloudWindow;
	private MeasureDistancesWindow? _measureWindow;
	private DorsaTia.App.ViewModels.MeasureDistancesViewModel? _measureVm;
	private TrafficIncidentManager? _trafficIncidents;
	private PassLayerManager? _passes;
	private PassesManageWindow? _passesWindow;
	private WarningFilterStore? _warningFilter;
	private bool _databasePanelHooksWired;
	private EditorWindow? _editorWindow;
	private bool _editorUndockWired;
	private const string GesamtaustauschFortschritt = "Gesamtaustausch";
	private SmartFoldersWindow? _smartFoldersWindow;
	private DorsaTia.App.Views.CacheExplorer.CacheExplorerWindow? _cacheExplorerWindow;
	private HotelDockViewModel? _hotelVm;
	private bool _hotelAktiv;
	private double _hotelHoehe;
	/// <summary>
	/// Created empty with the window and never reassigned, so lookups need no null check. Entries
	/// are keyed by string, one browser window per key.
	/// </summary>
	private readonly Dictionary<string, InternalBrowserWindow> _infoBrowser = new();
	private Terrain3DWindow? _terrain3D;
	private bool _infoseitenHooksWired;
	private RouteItemViewModel? _terrainGpxItem;
	private IReadOnlyList<GeoLocation>? _terrainGpxPunkteListe;
	private string? _terrainGpx;
	private bool _allanexWach;
	private bool _allanexProfilVerdrahtet;
	private bool _allanexLaeuft;
	private Map3DWindow? _karte3D;
	private bool _kartenstilAngemeldet;
	private MainWindowViewModel? _menueTexteVm;
	private const int HoechsteStoppzahl = 8;
	private const string TrackInfoPinEbene = "TrackInfoPin";
    private bool _letzterKartenKlickWarRechts;
    private const double LinienSchwelle = 12.0;
	private bool _klickPopupBereitsGesetzt;
	private bool _mapControlsWired;
	/// <summary>
	/// A single readonly instance for the window's lifetime, so every user of the zoom lock shares
	/// the same state.
	/// </summary>
	private readonly MapZoomLock _mapZoomLock = new();
	private double _mapHeadingDegrees;
    internal const double SchieberAbHoehe = 1000.0;
	internal const double LeistenAbHoehe = 370.0;
    internal const double AbstandUnterDerInfozeile = 8.0;
	internal const double OhneInfozeileObenRand = 8.0;
	private bool _kartenhoeheVerdrahtet;
    private bool _streetViewMenuHooked;
	private PoiLayerManager? _poiLayer;
	private PoiInfoPopupViewModel? _poiPopupVm;
	private PoiInfoPopupView? _poiPopup;
	private PoiDetailLargeView? _poiPopupLarge;
	private PoiItemViewModel? _poiPopupItem;
	private PoiLiveViewWindow? _poiLiveViewWindow;
	private PoiPowerSearchWindow? _poiPowerSearchWindow;
	private PoiExportWindow? _poiExportWindow;
	private DispatcherTimer? _loadedPoisWatcher;
	private DispatcherTimer? _poiViewportDebounce;
	private bool _poiHooksWired;
	private bool _poiMapIntegrationDone;
	private bool _wayPointDialogOpen;
	private DispatcherTimer? _supersucheBremse;
	private bool _supersucheFolgtKarte;
	private PoiItemViewModel? _schnappschussZiel;
    private RangeMarkerLayerManager? _rangeMarker;
	private RoutingOverlayLayerManager? _routingOverlayLayer;
	private RoutingOverlayStore? _routingOverlayStore;
    private const string RoutingResultsLayerName = "RoutingResultsWarnings";
	private RoutingResultsWindow? _routingResultsWindow;
	private RoutingResultsViewModel? _routingResultsVm;
	private GpxRoute? _routingResultsLetzteRoute;
	private const string SchluesselSeitenspalte = "MainMenuWidth";
	private const double SeitenspalteVorgabe = 300.0;
	private bool _seitenspaltenSplitterVerdrahtet;
	private const string TeilenFortschritt = "Teilen";
	private bool _shellHooksWired;
	private const double StandardKnopfbreite = 140.0;
    private const double SystemknopfLuft = 14.0;
	private const double AmpelzoneBreite = 70.0;
    private const double AmpelzoneLuft = 6.0;
	private const double RootBorderRand = 5.0;
    private bool _streetViewWired;
	private bool _streetViewActive;
	private double _streetViewHeight;
	private bool _streetViewCoupling;
	private StreetViewPegmanLayer? _streetViewPegman;
	/// <summary>
	/// Created eagerly and readonly, so the orientation view model exists before any Street View
	/// window or pegman layer is opened.
	/// </summary>
	private readonly StreetViewOrientationViewModel _streetViewOrientationVm = new();
	private GeoLocation? _streetViewCurrentLocation;
    private DispatcherTimer? _streetViewSaveTimer;
	private System.Threading.CancellationTokenSource? _umkreisSuche;
    internal const int StreetViewSammelMs = 200;
	private (GeoLocation Location, double HeadingDegrees)? _streetViewNaechstesZiel;
	private DispatcherTimer? _streetViewSammelTakt;
    private DorsaTia.Core.Maps.SurfaceTileAnzeige? _oberflaechenKacheln;
	private double _bottomPanelHeight;
	private bool _inspektorHaeltDieZeile;
	private VersionsWindow? _routeVersionsWindow;
	private VersionsWindow? _trackVersionsWindow;
	private GarageEditDialogWindow? _garageWindow;
	private bool _vehicleHooksWired;
	private bool _connectedRoutesWired;
	/// <summary>
	/// Pairs each tile layer with the DataChanged handler attached to it, so the exact handler
	/// instance stays available together with its layer.
	/// </summary>
	private readonly List<(TileLayer Layer, DataChangedEventHandler Handler)> _videoKachelAbos = new();
	private int _videoKachelFehler;
	private string? _videoLetzterKachelFehler;
	private DorsaTia.Core.Video.KachelWaechter? _videoKachelWaechter;
	private Action<LogLevel, string?, Exception?>? _videoAlterLogger;
	private int _videoLeerBilder;
	private Dictionary<string, bool>? _videoEbenenVorher;
	private Mapsui.Layers.LayerCollection.LayerCollectionChangedEventHandler? _videoEbenenWache;
	private int _videoKameraBilder;
	private (MPoint Mitte, double Resolution)? _videoAnsichtVorher;
	private DorsaTia.App.Services.Video.VideoBilderKontext? _videoBilderKontext;
	private const string VideoFortschrittName = "VideoRendern";
	private System.Threading.CancellationTokenSource? _videoCts;
	private System.Threading.Tasks.Task? _videoLauf;
    private DorsaTia.App.ViewModels.Video.CockpitViewModel? _videoCockpit;
    private Grid? _videoCockpitHost;
	private readonly List<Control> _videoVerborgen = new();
	private WeatherWindow? _weatherWindow;
	private DispatcherTimer? _weatherDebounce;
	private bool _weatherFollowHooked;
	private WeatherForecastWindow? _weatherForecastWindow;
	private DorsaTia.App.ViewModels.WeatherForecastViewModel? _weatherForecastVm;
	private DispatcherTimer? _zwischenablageTakt;
	private string? _zwischenablageZuletztGesehen;
	private GeoLocation? _zwischenablageZuletzterOrt;
	private bool _zwischenablageWirdGeprueft;
	private bool _zwischenablageStartet;
	private bool _zwischenablageHooksWired;
    internal const int ZwischenablageTaktMs = 1000;
	private bool _mapOverlayWired;

    /// <summary>
    /// Each call attaches every handler again, so this must run once, after _vm is assigned. A
    /// second call would make every toggle request reach ToggleAnimation twice.
    /// </summary>
    private void WireAnimationHooks()
        {
            // When the view model is not yet set nothing is wired, and this method does not retry
            // later.
            if (_vm is null) return;

            // Method group subscription: the request event carries no data, and ToggleAnimation
            // decides from the current state whether to start or stop.
            _vm.AnimationToggleRequested += ToggleAnimation;

            // Beim Schließen keine Zeituhr offen lassen.
            Closing += (_, _) => StopAnimation(leeren: true);

            // Eine neue Karte oder ein neues Ziel beendet den laufenden Ablauf.
            _vm.Map.LayerChanged += () => StopAnimation(leeren: true);
            // A PropertyChanged with a null PropertyName, the "everything changed" signal, matches
            // none of the names below, so it does not stop the animation.
            _vm.PropertyChanged += (_, args) =>
            {
                // The "is ... or ..." pattern matches any one of the four property names. For
                // example, a change to CurrentItem stops the run, while a change to any other
                // view-model property leaves it playing.
                if (args.PropertyName is nameof(MainWindowViewModel.CurrentItem)
                    or nameof(MainWindowViewModel.IsEditorOpen)
                    or nameof(MainWindowViewModel.IsSettingsVisible)
                    or nameof(MainWindowViewModel.IsDatabaseViewActive))
                {
                    // Stopping with leeren: true here too, as on close and map change, so
                    // every forced stop leaves the map in the same state.
                    StopAnimation(leeren: true);
                    // Called only after StopAnimation has returned, so the view model is notified
                    // once the stop has taken effect.
                    _vm.MeldeAnimationKommando();
                }
            };
            // Track and route lists are watched separately because a selection change in either
            // list may not raise a CurrentItem change on the view model.
            _vm.TrackList.PropertyChanged += (_, args) =>
            {
                // nameof on the closed generic type yields just "SelectedItem". The type argument
                // does not affect the string, so this matches SelectedItem changes on this list.
                if (args.PropertyName == nameof(ItemListViewModel<RouteItemViewModel>.SelectedItem))
                {
                    StopAnimation(leeren: true);
                    _vm.MeldeAnimationKommando();
                }
            };
            // Mirrors the track-list handler, so the route list follows the same stop-then-notify
            // order.
            _vm.RoutesList.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(ItemListViewModel<RouteItemViewModel>.SelectedItem))
                {
                    StopAnimation(leeren: true);
                    _vm.MeldeAnimationKommando();
                }
            };
        }

    /// <summary>
    /// Acts as a single start/stop switch. Its result depends only on whether a timer exists and on
    /// the current item at the moment of the call.
    /// </summary>
    private void ToggleAnimation()
        {
            if (_vm is null) return;

            // A running animation is stopped and cleared whatever item is current now. So toggling
            // after switching items stops the old run and does not start a new one in the same
            // call.
            if (_animationTimer is not null)
            {
                StopAnimation(leeren: true);
                return;
            }

            // The item is read once and passed on, so StartAnimation works with the item that
            // passed the check below even if CurrentItem changes afterwards.
            var einziges = _vm.CurrentItem;
            // With no current item, or one IstAnimierbar rejects, the toggle returns silently and
            // leaves no timer behind, so the next toggle again tries to start.
            if (einziges is null || !MainWindowViewModel.IstAnimierbar(einziges))
            {
                return;
            }

            StartAnimation(einziges);
        }
}
