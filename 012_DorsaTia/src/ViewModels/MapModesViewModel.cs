/*
 * Builds the list of map modes for the map-mode dialogs, switches the map control between them,
 * and keeps offline tile layers redrawing as tiles arrive. ActivateMapMode is the main path: it
 * narrows the request in the free edition and finds the entry in Modes. It then deactivates every
 * custom mode and either lets the entry set up its own layers or clears tile layers and sets a
 * built-in mode, before applying the offline zoom limit and broadcasting MapModeChangedMessage.
 * Activating the offline map subscribes once to tile-availability and interaction-end events, and
 * a one-second UI-thread timer turns counted tile notifications into throttled layer refreshes.
 * Modes is rebuilt from scratch when the free-edition flag changes, after the manage dialog closes
 * and after a factory reset.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.MapTileSystem;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class MapModesViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing list for Modes. It is created on first read and then only cleared and refilled,
        /// so bindings to the same collection instance see each rebuild.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<MapModeViewModel> modes;

        private MapModeViewModel selectedMapMode;
        /// <summary>
        /// Guards the one-time subscription to the offline tile and interaction events in
        /// ApplyOfflineMapConfiguration, so activating the offline map repeatedly does not add the
        /// same handler again.
        /// </summary>
        private bool isOfflineTileHandlerRegistered;

        /// <summary>
        /// Created on the first tile notification and bound to the map's dispatcher, so every Tick
        /// runs on the UI thread. It stops itself on the first tick that sees no new tiles and is
        /// restarted by EnsureOfflineRefreshTimer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer offlineRefreshTimer;

        // Meldungen kommen aus mehreren Threads, der Timer-Tick laeuft im UI-Thread.
        private int offlineTilesSinceLastTick;

        /// <summary>
        /// True while a burst of tile arrivals is being handled. The first tick of a burst
        /// refreshes at once, and the first quiet tick after a burst does one final refresh with
        /// renderingActive false.
        /// </summary>
        private bool wasRenderingOfflineTiles;

        private const int MaxRefreshesPerBatch = 2;
        /// <summary>
        /// During a burst, later refreshes happen once this many ticks have passed since the last
        /// one. With tiles arriving every second, refreshes fall on ticks 1, 4, 7 and so on.
        /// </summary>
        private const int SlowRefreshEveryTicks = 3;

        /// <summary>
        /// Counts refreshes since the current burst began. It is reset to zero when the burst ends.
        /// </summary>
        private int refreshesInCurrentBatch;
        /// <summary>
        /// Counts ticks with new tiles since the last refresh. It is compared against
        /// SlowRefreshEveryTicks.
        /// </summary>
        private int ticksSinceLastRefresh;
        private int offlineRefreshCounter;

        private ICommand showOnlineHelpCommand;
        private ICommand restoreFactoryDefaultsCommand;
        private ICommand enableAllMapModes;
        private ICommand disableAllMapModes;
        private ICommand closeDialogCommand;
        private ICommand editOfflineMapCommand;

        private ICommand editMapModeCommand;
        private ICommand activateMapModeCommand;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Set by the dialog that uses this view model. The close and activate commands invoke it,
        /// and calling it while null throws NullReferenceException.
        /// </summary>
        public Action CloseAction { get; set; }

        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// Captured once in the constructor from MainViewModel.Map. The offline refresh handlers
        /// read MainViewModel?.Map afresh on each call instead.
        /// </summary>
        private CustomMap Map { get; }

        public System.Collections.ObjectModel.ObservableCollection<MapModeViewModel> Modes
        {
            get
            {
                if (modes == null)
                {
                    modes = new System.Collections.ObjectModel.ObservableCollection<MapModeViewModel>();
                }

                return modes;
            }
        }

        /// <summary>
        /// Expects the OfflineMap entry to be present. First throws InvalidOperationException when
        /// it is not, for example while Modes is empty.
        /// </summary>
        public MapModeViewModel OfflineMapMode
        {
            get
            {
                return Modes.First(m => m.MapModeEnum == MapModeEnum.OfflineMap);
            }
        }

        public MapModeViewModel SelectedMapMode
        {
            get
            {
                return selectedMapMode;
            }
            set
            {
                SetProperty(ref selectedMapMode, value);
            }
        }

        /// <summary>
        /// Entries whose MapMode is not null. This is a fresh list on each read, so callers may run
        /// ForEach on it while Modes stays untouched.
        /// </summary>
        public List<MapModeViewModel> CustomModes
        {
            get
            {
                return Modes.Where(m => m.MapMode != null).ToList();
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Stores the main view model and its map, subscribes to its property changes and fills
        /// Modes. mainViewModel must not be null, because its Map and PropertyChanged are used at
        /// once.
        /// </summary>
        public MapModesViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            Map = mainViewModel.Map;

            MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;

            UpdateMapViewModels();
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Only a change of the free-edition property triggers a rebuild. Other property names on
        /// the main view model are ignored.
        /// </summary>
        private void MainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.IsFreeEditionProperty))
            {
                UpdateMapViewModels();
            }
        }

        /// <summary>
        /// Clears Modes first, so repeated calls never duplicate entries. Each call creates new
        /// MapModeViewModel instances, and SelectedMapMode is not reset here, so it may still point
        /// at an instance from an earlier build.
        /// </summary>
        internal void UpdateMapViewModels()
        {
            Modes.Clear();

            // The order of these Add calls is the display order and the order GetNextMapModeEnum
            // cycles through. OfflineMap is added first, so Modes.First() returns it after every
            // rebuild.
            Modes.Add(new MapModeViewModel(MapModeEnum.OfflineMap, Resources.MapMode_OfflineMap, Resources.MapModeDescription_UsedInOfflineMode, "/Assets/MapMode-OSM.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Road, Resources.MapMode_RoadMap, Resources.MapModeDescription_StandardRoadMap, "/Assets/MapMode-Road.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Aerial, Resources.MapMode_AerialMap, Resources.MapModeDescription_AerialMapWithLabels, "/Assets/MapMode-Aerial.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.AerialNoLabels, Resources.MapMode_AerialMapNoLabels, Resources.MapModeDescription_AerialMapWithoutLabels, "/Assets/MapMode-AerialNoLabels.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.BingMapsHybrid, Resources.MapMode_HybridMap, Resources.MapModeDescription_HybridModeWithRoadsAndTerrain, "/Assets/MapMode-Michelin.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.AzureRoad, Resources.MapMode_AzureRoadmap, Resources.MapModeDescription_AzureRoadMap, "/Assets/MapMode-AzureRoad.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.AzureSatellite, Resources.MapMode__AzureSatelliteWithLables, Resources.MapModeDescription_AzureAerialMapWithLabels, "/Assets/MapMode-AzureSatelliteLabels.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.AzureSatelliteNoLables, Resources.MapMode__AzureSatelliteNoLables, Resources.MapModeDescription_AzureAerialMapWithoutLabels, "/Assets/MapMode-AzureSatellite.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereStandard, Resources.MapMode_HEREStandard, Resources.MapModeDescription_StandardMapProvidedByHERE, "/Assets/MapMode-HereStandard.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereTraffic, Resources.MapMode_HERETraffic, Resources.MapModeDescription_RoadMapWithTrafficOverlayProvidedByHERE, "/Assets/MapMode-GoogleMapsTraffic.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereRoad, Resources.MapMode_HERERoad, Resources.MapModeDescription_RoadMapProvidedByHERE, "/Assets/MapMode-HereRoad.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereRoadPOIs, Resources.MapMode_HERERoadPOIs, Resources.MapModeDescription_RoadMapWithPOIsProvidedByHERE, "/Assets/MapMode-HereRoadPOIs.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereRoadVR, Resources.MapMode_HERERoadVR, Resources.MapModeDescription_RoadMapWithVehicleRestrictionsProvidedByHERE, "/Assets/MapMode-HereRoadVR.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereLogistics, Resources.MapMode_HERELogisticsVR, Resources.MapModeDescription_RoadMapForLargeVehicleProvidedByHERE, "/Assets/MapMode-HereLogisticsVR.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereRoadDark, Resources.MapMode_HERERoadDark, Resources.MapModeDescription_RoadMapInDarkStyleProvidedByHERE, "/Assets/MapMode-HereRoadDark.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereRoadLite, Resources.MapMode_HERERoadLite, Resources.MapModeDescription_RoadMapInLiteStyleProvidedByHERE, "/Assets/MapMode-HereRoadLight.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereSatellite, Resources.MapMode_HERESatellite, Resources.MapModeDescription_AerialMapProvidedByHERE, "/Assets/MapMode-HereSatellite.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.HereTopo, Resources.MapMode_HERETopo, Resources.MapModeDescription_TopoMapProvidedByHERE, "/Assets/MapMode-HereTopo.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.GoogleMapsRoadMode, Resources.MapMode_GoogleMapsRoad, Resources.MapModeDescription_BestForDrivingStoredLocallyBlocking, "/Assets/MapMode-GoogleMapsRoad.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.GoogleMapsTrafficMode, Resources.MapMode_GoogleMapsTraffic, Resources.MapModeDescription_GoogleRoadmapWithTrafficOverlayByHERE, "/Assets/MapMode-GoogleMapsRoad.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.GoogleMapsTerrain, Resources.MapMode_GoogleMapsTerrain, Resources.MapModeDescription_BestForOutdoorAdventuresStoredLocallyBlocking, "/Assets/MapMode-GoogleMapsTerrain.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.GoogleMapsHybrid, Resources.MapMode_GoogleMapsHybrid, Resources.MapModeDescription_BestForPlanningAndExploringStoredLocallyBlocking, "/Assets/MapMode-GoogleMapsHybrid.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.Michelin, Resources.MapMode_Michelin, Resources.MapModeDescription_Michelin, "/Assets/MapMode-Road.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.TopPlus, Resources.Text_TopPlusMap, Resources.MapModeDescription_TopPlus, "/Assets/MapMode-Road.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Transportation, Resources.MapMode_TransportationMap, Resources.MapModeDescription_BestForLargeVehiclesTrucksAndTrailers, "/Assets/MapMode-OSM.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.NatGeo, Resources.MapMode_NatGeoMap, Resources.MapModeDescription_BestForRenderingVideos, "/Assets/MapMode-NatGeo.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.WorldMap, Resources.MapMode_WorldMap, Resources.MapModeDescription_BestForDocumentationAndRederingVideos, "/Assets/MapMode-World.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Light, Resources.MapMode_LightMap, Resources.MapModeDescription_BestInEnvironmentsWithBrightLights, "/Assets/MapMode-Light.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.GrayScaleMap, Resources.MapMode_GrayscaleMap, Resources.MapModeDescription_BestForDocumentation, "/Assets/MapMode-Road.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Dark, Resources.MapMode_DarkMap, Resources.MapModeDescription_BestInEnvironmentsWithLowlights, "/Assets/MapMode-Dark.png", false));
            Modes.Add(new MapModeViewModel(MapModeEnum.WorldTopoMap, Resources.MapMode_WorldTopoMap, Resources.MapModeDescription_BestForHikingAndOutdoorActivies, "/Assets/MapMode-OSM-Topo.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.OpenStreetMap, Resources.MapMode_OpenStreetMap, Resources.MapModeDescription_BestForDriving, "/Assets/MapMode-OSM.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.OSMTopoMap, Resources.MapMode_TopoMap, Resources.MapModeDescription_BestForHikingAndOutdoorActivies, "/Assets/MapMode-OSM-Topo.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.OSMOutdoorMap, Resources.MapMode_OutdoorMap, Resources.MapModeDescription_BestForHikingCycling, "/Assets/MapMode-OSM-Outdoor.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.OSMHikingMap, Resources.MapMode_HikingMap, Resources.MapModeDescription_HikingTrailsWithSatelliteImages, "/Assets/MapMode-OSM-Hiking.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.OSMCyclingMap, Resources.MapMode_CyclingMap, Resources.MapModeDescription_BicycleTrailsWithRoadMap, "/Assets/MapMode-OSM-Cycling.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.OSMHorseRidingMap, Resources.MapMode_HorsebackRidingMap, Resources.MapModeDescription_HorsebackRidingTrailsWithSatelliteImages, "/Assets/MapMode-OSM-HorsebackRiding.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.WaterColor, Resources.MapMode_WaterColorMap, Resources.MapModeDescription_BestForRenderingVideos, "/Assets/MapMode-NatGeo.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Weather, Resources.MapMode_WeatherMap, Resources.MapModeDescription_CustomizableWeatherMapSeeOpenWeatherMapOrg, "/Assets/MapMode-Weather.png", true));
            Modes.Add(new MapModeViewModel(MapModeEnum.Generic, Resources.MapMode_GenericMap, Resources.MapModeDescription_GenericMapThatAllowsPersonalMapDesigns, "/Assets/MapMode-Road.png", true));
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Each IsEnabled_ property below is a read-only view computed by IsModeEnabled. They have
        /// no setters, so the view learns of changes only when RefreshMapModes raises
        /// PropertyChanged for every property whose name starts with IsEnabled_.
        /// </summary>
        public bool IsEnabled_AzureRoad
        {
            get
            {
                return IsModeEnabled(MapModeEnum.AzureRoad);
            }
        }

        public bool IsEnabled_AzureSatellite
        {
            get
            {
                return IsModeEnabled(MapModeEnum.AzureSatellite);
            }
        }

        public bool IsEnabled_AzureSatelliteNoLables
        {
            get
            {
                return IsModeEnabled(MapModeEnum.AzureSatelliteNoLables);
            }
        }

        public bool IsEnabled_HereStandard
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereStandard);
            }
        }

        public bool IsEnabled_HereTraffic
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereTraffic);
            }
        }

        public bool IsEnabled_HereRoad
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereRoad);
            }
        }

        public bool IsEnabled_HereRoadVR
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereRoadVR);
            }
        }

        public bool IsEnabled_HereRoadPOIs
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereRoadPOIs);
            }
        }

        public bool IsEnabled_HereRoadDark
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereRoadDark);
            }
        }

        public bool IsEnabled_HereRoadLite
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereRoadLite);
            }
        }

        public bool IsEnabled_HereLogistics
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereLogistics);
            }
        }

        public bool IsEnabled_HereSatellite
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereSatellite);
            }
        }

        public bool IsEnabled_HereTopo
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereTopo);
            }
        }

        /// <summary>
        /// UpdateMapViewModels adds no entry for HereTerrain. With only the entries it adds, the
        /// lookup finds nothing and this reads false.
        /// </summary>
        public bool IsEnabled_HereTerrain
        {
            get
            {
                return IsModeEnabled(MapModeEnum.HereTerrain);
            }
        }

        public bool IsEnabled_BingMapsHybrid
        {
            get
            {
                return IsModeEnabled(MapModeEnum.BingMapsHybrid);
            }
        }

        public bool IsEnabled_Michelin
        {
            get
            {
                return IsModeEnabled(MapModeEnum.Michelin);
            }
        }

        public bool IsEnabled_TopPlus
        {
            get
            {
                return IsModeEnabled(MapModeEnum.TopPlus);
            }
        }

        public bool IsEnabled_Transportation
        {
            get
            {
                return IsModeEnabled(MapModeEnum.Transportation);
            }
        }

        public bool IsEnabled_NatGeo
        {
            get
            {
                return IsModeEnabled(MapModeEnum.NatGeo);
            }
        }

        public bool IsEnabled_WorldMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.WorldMap);
            }
        }

        public bool IsEnabled_Light
        {
            get
            {
                return IsModeEnabled(MapModeEnum.Light);
            }
        }

        public bool IsEnabled_GrayScaleMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.GrayScaleMap);
            }
        }

        public bool IsEnabled_Dark
        {
            get
            {
                return IsModeEnabled(MapModeEnum.Dark);
            }
        }

        public bool IsEnabled_WorldTopoMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.WorldTopoMap);
            }
        }

        public bool IsEnabled_OpenStreetMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OpenStreetMap);
            }
        }

        public bool IsEnabled_OSMTopoMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OSMTopoMap);
            }
        }

        public bool IsEnabled_OSMOutdoorMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OSMOutdoorMap);
            }
        }

        public bool IsEnabled_OSMHikingMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OSMHikingMap);
            }
        }

        public bool IsEnabled_OSMCyclingMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OSMCyclingMap);
            }
        }

        public bool IsEnabled_OSMHorseRidingMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OSMHorseRidingMap);
            }
        }

        public bool IsEnabled_GoogleMapsRoadMode
        {
            get
            {
                return IsModeEnabled(MapModeEnum.GoogleMapsRoadMode);
            }
        }

        public bool IsEnabled_GoogleMapsTrafficMode
        {
            get
            {
                return IsModeEnabled(MapModeEnum.GoogleMapsTrafficMode);
            }
        }

        public bool IsEnabled_GoogleMapsTerrain
        {
            get
            {
                return IsModeEnabled(MapModeEnum.GoogleMapsTerrain);
            }
        }

        public bool IsEnabled_GoogleMapsHybrid
        {
            get
            {
                return IsModeEnabled(MapModeEnum.GoogleMapsHybrid);
            }
        }

        public bool IsEnabled_WaterColor
        {
            get
            {
                return IsModeEnabled(MapModeEnum.WaterColor);
            }
        }

        public bool IsEnabled_Weather
        {
            get
            {
                return IsModeEnabled(MapModeEnum.Weather);
            }
        }

        public bool IsEnabled_Generic
        {
            get
            {
                return IsModeEnabled(MapModeEnum.Generic);
            }
        }

        public bool IsEnabled_OfflineMap
        {
            get
            {
                return IsModeEnabled(MapModeEnum.OfflineMap);
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns false when Modes has no entry for the value. Otherwise the mode counts only when
        /// both IsEnabled and IsAvailableInFreeEdition are true.
        /// </summary>
        private bool IsModeEnabled(MapModeEnum mapMode)
        {
            MapModeViewModel modeViewModel = Modes.FirstOrDefault(m => m.MapModeEnum == mapMode);
            if (modeViewModel == null)
            {
                return false;
            }

            return modeViewModel.IsEnabled && modeViewModel.IsAvailableInFreeEdition;
        }

        // If the active mode is an offline map, limit zooming to its coverage;
        // otherwise remove the limit.
        private void ApplyZoomLimit(CustomMap map, MapModeViewModel mapModeToActivate)
        {
            try
            {
                // The gate is attached on every activation, including non-offline modes, before
                // deciding whether a zoom limit applies.
                MapInteractionGate.Attach(map);

                // Any mode whose MapMode is not an OfflineMapMode, including a null argument, has
                // its zoom limit removed, so switching away from the offline map restores free
                // zooming.
                if (!(mapModeToActivate?.MapMode is MapTileSystem.OfflineMapMode offlineMapMode))
                {
                    MapZoomLimiter.Remove(map);
                    return;
                }

                // When the coverage cannot be read, zero is passed for all four edges. MaxZoom is
                // still handed to the limiter.
                if (!offlineMapMode.TryGetCoverage(out double west, out double south, out double east, out double north))
                {
                    west = south = east = north = 0;
                }

                MapZoomLimiter.Apply(map, offlineMapMode.MaxZoom, west, south, east, north);
            }
            catch (Exception ex)
            {
                // A failure here is only traced, so the mode switch in ActivateMapMode still
                // completes.
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ApplyZoomLimit)} failed: {ex}", "Error");
            }
        }

        private void ApplyOfflineMapConfiguration(MapModeViewModel mapModeToActivate)
        {
            try
            {
                // Does nothing for any mode other than an OfflineMapMode. mapModeToActivate itself
                // must not be null, and the resulting exception is caught and traced.
                if (!(mapModeToActivate.MapMode is MapTileSystem.OfflineMapMode offlineMapMode))
                {
                    return;
                }

                // The configuration is loaded again on each activation, so changes saved since the
                // last activation reach the offline mode.
                OfflineMapsConfiguration configuration = OfflineMapsConfiguration.Load();
                offlineMapMode.ApplyConfiguration(configuration);

                if (isOfflineTileHandlerRegistered == false)
                {
                    // These are events on the types themselves, not on one layer instance, so a
                    // single subscription covers every tile layer those sources create.
                    MapInteractionGate.InteractionEnded += OnMapInteractionEnded;
                    PmTilesTileSource.TilesBecameAvailable += OnOfflineTilesBecameAvailable;
                    HillshadeTileSource.TilesBecameAvailable += OnOfflineTilesBecameAvailable;
                    CurvyTileSource.TilesBecameAvailable += OnOfflineTilesBecameAvailable;
                    isOfflineTileHandlerRegistered = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ApplyOfflineMapConfiguration)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// After the user stops panning or zooming, the offline layers are refreshed at once with
        /// renderingActive true, without waiting for the timer.
        /// </summary>
        private void OnMapInteractionEnded()
        {
            try
            {
                RequestOfflineTilesAgain(MainViewModel?.Map, renderingActive: true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(OnMapInteractionEnded)} failed: {ex}", "Error");
            }
        }

        // Meldung aus irgendeinem Thread - der Timer laeuft im UI-Thread.
        private void OnOfflineTilesBecameAvailable()
        {
            try
            {
                CustomMap map = MainViewModel?.Map;
                if (map == null)
                {
                    return;
                }

                // The count is raised before the timer is ensured. A tick that runs between these
                // two steps still picks up the notification.
                System.Threading.Interlocked.Increment(ref offlineTilesSinceLastTick);

                // Hands timer creation to the map's UI thread at Background priority, because
                // DispatcherTimer must be created and started on the dispatcher it belongs to.
                map.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    EnsureOfflineRefreshTimer(map);
                }));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(OnOfflineTilesBecameAvailable)} failed: {ex}", "Error");
            }
        }

        private void EnsureOfflineRefreshTimer(CustomMap map)
        {
            try
            {
                // Created lazily once. Later calls only restart it when it has stopped itself.
                if (offlineRefreshTimer == null)
                {
                    offlineRefreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, map.Dispatcher)
                    {
                        Interval = TimeSpan.FromSeconds(1)
                    };
                    offlineRefreshTimer.Tick += (s, e) => OnOfflineRefreshTick();
                }

                if (offlineRefreshTimer.IsEnabled == false)
                {
                    offlineRefreshTimer.Start();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(EnsureOfflineRefreshTimer)} failed: {ex}", "Error");
            }
        }

        private void OnOfflineRefreshTick()
        {
            try
            {
                // Atomically takes all notifications counted since the last tick and resets the
                // count. A result above zero means tiles arrived during the last second.
                if (System.Threading.Interlocked.Exchange(ref offlineTilesSinceLastTick, 0) > 0)
                {
                    ticksSinceLastRefresh++;

                    // Refreshes on the first tick of a burst, or if no refresh has happened yet in
                    // it, or once three ticks have passed. Example with tiles every second: tick 1
                    // refreshes, ticks 2 and 3 only raise ticksSinceLastRefresh to 1 and 2, and
                    // tick 4 reaches 3 and refreshes.
                    if (wasRenderingOfflineTiles == false || refreshesInCurrentBatch < 1 || ticksSinceLastRefresh >= SlowRefreshEveryTicks)
                    {
                        refreshesInCurrentBatch++;
                        ticksSinceLastRefresh = 0;
                        RequestOfflineTilesAgain(MainViewModel?.Map, renderingActive: true);
                    }

                    wasRenderingOfflineTiles = true;
                    return;
                }

                // First quiet tick after a burst: the throttle state is reset and one last refresh
                // runs with renderingActive false before the timer stops.
                if (wasRenderingOfflineTiles)
                {
                    wasRenderingOfflineTiles = false;
                    refreshesInCurrentBatch = 0;
                    ticksSinceLastRefresh = 0;
                    RequestOfflineTilesAgain(MainViewModel?.Map, renderingActive: false);
                    Offline.TileDiag.DumpCounters("Stapelende");
                }

                // The timer stops on any quiet tick, whether or not a burst just ended. The next
                // tile notification starts it again.
                offlineRefreshTimer?.Stop();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(OnOfflineRefreshTick)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Works on every offline tile layer currently on the map. A null map, which is possible
        /// when MainViewModel is null, returns at once.
        /// </summary>
        private void RequestOfflineTilesAgain(CustomMap map, bool renderingActive)
        {
            try
            {
                if (map == null)
                {
                    return;
                }

                offlineRefreshCounter++;

                // Iterates a copy of the children, because the loop body removes and reinserts
                // layers in map.Children, which would break a live enumeration.
                foreach (MapTileLayer tileLayer in map.Children.OfType<MapTileLayer>().ToList())
                {
                    TileSource currentTileSource = tileLayer.TileSource;

                    if (currentTileSource == null)
                    {
                        continue;
                    }

                    // Only layers backed by the three offline tile source types are touched.
                    // Online tile layers are skipped.
                    if (currentTileSource is PmTilesTileSource || currentTileSource is HillshadeTileSource || currentTileSource is CurvyTileSource)
                    {
                        // When DropMissingTiles reports false, the layer is taken out and put back
                        // at the same index. It is reattached at its place, which keeps its order
                        // among the other map children.
                        if (OfflineTileRefresher.DropMissingTiles(tileLayer, renderingActive) == false)
                        {
                            int index = map.Children.IndexOf(tileLayer);
                            if (index >= 0)
                            {
                                map.Children.RemoveAt(index);
                                map.Children.Insert(index, tileLayer);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(RequestOfflineTilesAgain)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Uses reflection over the public properties of the runtime type, so any new public
        /// property named with the IsEnabled_ prefix gets its change notification here without
        /// further edits.
        /// </summary>
        public void RefreshMapModes()
        {
            IEnumerable<System.Reflection.PropertyInfo> propertyInfos = GetType().GetProperties().Where(p => p.Name.StartsWith("IsEnabled_"));
            foreach (System.Reflection.PropertyInfo propertyInfo in propertyInfos)
            {
                OnPropertyChanged(propertyInfo.Name);
            }
        }

        #endregion Public Methods

        #region Public Methods

        /// <summary>
        /// Returns the mode that was actually activated, which can differ from the request.
        /// Example: in the free edition a request for HereTopo falls to the default branch and
        /// activates OpenStreetMap.
        /// </summary>
        public MapModeEnum ActivateMapMode(CustomMap map, MapModeEnum mapModeEnum)
        {
            // Reads the static free-edition flag on the MainViewModel type, not the instance held
            // by this class.
            if (DorsaTia.ViewModels.MainViewModel.IsFreeEdition)
            {
                switch (mapModeEnum)
                {
                    case MapModeEnum.Road:
                    case MapModeEnum.Aerial:
                    case MapModeEnum.AerialNoLabels:
                    case MapModeEnum.OpenStreetMap:
                    case MapModeEnum.BingMapsHybrid:
                    case MapModeEnum.OfflineMap:
                        break;
                    default:
                        mapModeEnum = MapModeEnum.OpenStreetMap;
                        break;
                }
            }

            // When no entry exists, the map keeps its current layers, because DeActivateAll runs
            // only after a successful lookup. The caller then gets the main view model's current
            // mode, or the requested value when there is no main view model.
            MapModeViewModel currentMapMode = Modes.FirstOrDefault(m => m.MapModeEnum == mapModeEnum);
            if (currentMapMode == null)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ActivateMapMode)}: Der Kartenmodus '{mapModeEnum}' wird von dieser Fassung nicht angeboten - die Karte bleibt unveraendert.", "Warning");

                return MainViewModel == null ? mapModeEnum : MainViewModel.MapMode;
            }

            // Every custom mode is deactivated before the new one is applied, so only one set of
            // custom layers stays active.
            DeActivateAll();

            if (currentMapMode.IsCustomMode)
            {
                // A custom entry sets up its own layers on the map. Only the offline map
                // additionally loads its configuration and hooks the refresh events.
                currentMapMode.Activate(map);

                if (mapModeEnum == MapModeEnum.OfflineMap)
                {
                    ApplyOfflineMapConfiguration(currentMapMode);
                }
            }
            else
            {
                // Built-in modes first drop all tile layers left by a custom mode, then set the
                // map culture from the UI culture.
                map.ClearChildren<MapTileLayer>();
                map.Culture = UiCulture.CurrentCulture.ISOCode;

                switch (mapModeEnum)
                {
                    case MapModeEnum.Road:
                        map.Mode = new RoadMode();
                        break;

                    case MapModeEnum.Aerial:
                    case MapModeEnum.AerialNoLabels:
                        // The constructor argument is true only for Aerial, so AerialNoLabels gets
                        // the same imagery mode with labels off.
                        map.Mode = new AerialMode(mapModeEnum == MapModeEnum.Aerial);
                        // With a Chinese UI culture, aerial labels use the English (US) culture
                        // name; every other UI culture uses its own ISO code.
                        if (UiCulture.CurrentCulture == UiCulture.UiCulture_Chinese)
                        {
                            map.Culture = UiCulture.EnglishUS.Name;
                        }
                        else
                        {
                            map.Culture = UiCulture.CurrentCulture.ISOCode;
                        }
                        break;

                    // Any other non-custom mode leaves the map with its tile layers cleared and
                    // its mode unchanged.
                    default:
                        break;
                }
            }

            // Selection, zoom limit and the broadcast message all run after the layers change, so
            // listeners see the new mode already in place.
            SelectedMapMode = currentMapMode;

            ApplyZoomLimit(map, currentMapMode);

            Messenger.Default.Send(new MapModeChangedMessage(currentMapMode.MapModeEnum));

            return currentMapMode.MapModeEnum;
        }

        public void DeActivateAll()
        {
            try
            {
                foreach (MapModeViewModel mode in CustomModes)
                {
                    mode.DeActivate();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(DeActivateAll)} failed: {ex}", "Error");
            }
        }

        public MapModeEnum GetNextMapModeEnum(MapModeEnum currentMapMode)
        {
            // Only modes that pass both flags take part in cycling, in the order of Modes.
            List<MapModeViewModel> availableModes = Modes.Where(m => m.IsEnabled && m.IsAvailableInFreeEdition).ToList();
            MapModeViewModel mapMode = availableModes.FirstOrDefault(m => m.MapModeEnum == currentMapMode);
            // Falls through to the first entry of Modes when the current mode is the last
            // available one, or is not available at all. Example: with available modes OfflineMap,
            // Road and OpenStreetMap, Road gives OpenStreetMap, and OpenStreetMap wraps to
            // OfflineMap. That first entry is taken from Modes, not from the available list.
            if (mapMode != null && !availableModes.IsLast(mapMode))
            {
                return availableModes.GetNext(mapMode).MapModeEnum;
            }
            return Modes.First().MapModeEnum;
        }

        /// <summary>
        /// Returns null when the value has no entry in Modes.
        /// </summary>
        public MapModeViewModel GetMapMode(MapModeEnum mapModeEnum)
        {
            return Modes.FirstOrDefault(m => m.MapModeEnum == mapModeEnum);
        }

        /// <summary>
        /// Shows the manage dialog modally with this instance as its data context, then rebuilds
        /// Modes so edits made in the dialog are read again.
        /// </summary>
        public void ManageMaps()
        {
            try
            {
                MapModesView mapModesView = new MapModesView
                {
                    DataContext = this,
                    Owner = MainViewModel.Parent
                };

                mapModesView.ShowDialog();

                UpdateMapViewModels();
                // SelectedMapMode is not cleared by the rebuild, so Road is set only when nothing
                // had been selected before.
                if (SelectedMapMode == null)
                {
                    MainViewModel.SetMapMode(MapModeEnum.Road, true);
                }
                RefreshMapModes();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ManageMaps)} failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message);
            }
        }

        /// <summary>
        /// Road, Aerial and AerialNoLabels come from the map control itself and have no edit
        /// dialog. For them this returns without showing anything.
        /// </summary>
        public void EditCurrentMapMode()
        {
            try
            {
                MapModeEnum mapMode = MainViewModel.MapMode;
                if (mapMode == MapModeEnum.Road || mapMode == MapModeEnum.Aerial || mapMode == MapModeEnum.AerialNoLabels)
                {
                    return;
                }

                // SelectedMapMode becomes null when the current mode has no entry, and then no
                // dialog opens.
                SelectedMapMode = Modes.FirstOrDefault(m => m.MapModeEnum == mapMode);

                if (SelectedMapMode != null)
                {
                    MapModeEditView mapModeEditView = new MapModeEditView
                    {
                        Owner = MainViewModel.Parent,
                        DataContext = new MapModeEditViewModel(SelectedMapMode)
                    };

                    mapModeEditView.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ManageMaps)} failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message);
            }
        }

        #endregion Public Methods

        #region Commands

        /// <summary>
        /// Each command is created on first read and cached. Its CanExecute always returns true.
        /// </summary>
        public ICommand ShowOnlineHelpCommand
        {
            get
            {
                return showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => true));
            }
        }

        private void ExecuteShowOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.mapsoftware.example/custom-maps");
        }

        public ICommand RestoreFactoryDefaultsCommand
        {
            get
            {
                return restoreFactoryDefaultsCommand ?? (restoreFactoryDefaultsCommand = new CommandHandler(() => ExecuteRestoreFactoryDefaultsCommand(), () => true));
            }
        }

        private void ExecuteRestoreFactoryDefaultsCommand()
        {
            try
            {
                // Nothing is removed unless the user answers Yes.
                if (MessageBoxEx.Show(Resources.Text_RestoreMapDefaultsQuestion, Resources.Text_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Modes is emptied before the cache is wiped and refilled, so no entry is shown
                // while its files are being replaced.
                Modes.Clear();

                // Alle MapMode-Definitionen entfernen, dann die
                // Werksvorgaben erneut bereitstellen.
                string mapCacheDirectory = PathHelper.GetMapCache();
                FileHelper.TryDeleteDirectoryContents(mapCacheDirectory);
                MainViewModel.TryCopyMapModeDefaults();

                UpdateMapViewModels();

                // The confirmation is shown only when at least one .json file is found in the
                // cache directory afterwards. Otherwise the reset ends without a message.
                if (Directory.Exists(mapCacheDirectory) && Directory.EnumerateFiles(mapCacheDirectory, "*.json").Any())
                {
                    MessageBoxEx.Show(Resources.Text_RestoreMapDefaultsDone, Resources.Text_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ExecuteRestoreFactoryDefaultsCommand)} failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message);
            }
        }

        public ICommand EnableAllMapModes
        {
            get
            {
                return enableAllMapModes ?? (enableAllMapModes = new CommandHandler(() => ExecuteEnableAllMapModes(), () => true));
            }
        }

        private void ExecuteEnableAllMapModes()
        {
            // Only entries with a MapMode are changed. The enable flags of the other entries are
            // left as they are.
            CustomModes.ForEach(m => m.IsEnabled = true);
        }

        public ICommand DisableAllMapModes
        {
            get
            {
                return disableAllMapModes ?? (disableAllMapModes = new CommandHandler(() => ExecuteDisableAllMapModes(), () => true));
            }
        }

        private void ExecuteDisableAllMapModes()
        {
            CustomModes.ForEach(m => m.IsEnabled = false);
        }

        public ICommand CloseDialogCommand
        {
            get
            {
                return closeDialogCommand ?? (closeDialogCommand = new CommandHandler(() => ExecuteCloseDialogCommand(), () => true));
            }
        }

        private void ExecuteCloseDialogCommand()
        {
            // Settings of every custom mode are saved before the dialog closes.
            CustomModes.ForEach(m => m.SaveSettings());
            CloseAction();
        }

        public ICommand EditOfflineMapCommand
        {
            get
            {
                return editOfflineMapCommand ?? (editOfflineMapCommand = new CommandHandler(() => ExecuteEditOfflineMapCommand(), () => true));
            }
        }

        private void ExecuteEditOfflineMapCommand()
        {
            try
            {
                this.MainViewModel?.ShowOfflineMapsWindow(View);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(MapModesViewModel)}.{nameof(ExecuteEditOfflineMapCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand EditMapModeCommand
        {
            get
            {
                // The command parameter must be a MapModeViewModel. The cast runs in the lambda,
                // before the try block in ExecuteEditMapModeCommand, so a wrong type throws
                // InvalidCastException to the caller.
                return editMapModeCommand ?? (editMapModeCommand = new CommandHandler(new Action<object>((mode) => { ExecuteEditMapModeCommand((MapModeViewModel)mode); }), () => true));
            }
        }

        private void ExecuteEditMapModeCommand(MapModeViewModel mode)
        {
            try
            {
                // The built-in modes have no edit dialog, the same rule as in EditCurrentMapMode.
                if (mode.MapModeEnum == MapModeEnum.Road || mode.MapModeEnum == MapModeEnum.Aerial || mode.MapModeEnum == MapModeEnum.AerialNoLabels)
                {
                    return;
                }

                MapModeEditView mapModeEditView = new MapModeEditView
                {
                    Owner = MainViewModel.Parent,
                    DataContext = new MapModeEditViewModel(mode)
                };

                mapModeEditView.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write($"{nameof(MapModesViewModel)}.{nameof(ExecuteEditMapModeCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand ActivateMapModeCommand
        {
            get
            {
                return activateMapModeCommand ?? (activateMapModeCommand = new CommandHandler(new Action<object>((mode) => { ExecuteActivateMapModeCommand((MapModeViewModel)mode); }), () => true));
            }
        }

        private void ExecuteActivateMapModeCommand(MapModeViewModel mode)
        {
            try
            {
                // The selection is set before the main view model switches the map, and the dialog
                // closes only when SetMapMode returns without throwing.
                SelectedMapMode = mode;
                MainViewModel.Current.SetMapMode(mode.MapModeEnum, true);
                CloseAction();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write($"{nameof(MapModesViewModel)}.{nameof(ActivateMapModeCommand)} failed: {ex}", "Error");
            }
        }
        #endregion Commands
    }
}
