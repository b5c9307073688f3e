/*
 * Wraps one selectable map mode for binding. Built-in modes (Road, Aerial, AerialNoLabels) switch
 * the map control's own Mode. Any enum value above AerialNoLabels counts as custom: it loads its
 * settings from a JSON file in the map cache folder and builds a tile-based ICustomMapMode from
 * them. The constructor reads the settings before it creates MapMode, because every mode object is
 * built around that settings instance. Activate hands the map to the chosen mode, then moves
 * polylines and pushpins above the tile layers. OnPropertyChanged keeps IsEnabled and the settings
 * object in step, and SaveSettings writes the settings back under the same file name GetSettings
 * reads.
 */
using GalaSoft.MvvmLight.Messaging;

using Microsoft.Maps.MapControl.WPF;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.MapTileSystem;
using DorsaTia.Messages;
using DorsaTia.Models;



namespace DorsaTia.ViewModels
{
    public class MapModeViewModel : ViewModelBase
    {
        #region Private Fields

        private CustomMapSettings settings;
        private TileCacheStatusViewModel tileCacheStatus;
        private string displayName;
        private string description;
        private bool isAvailableInFreeEdition;
        private bool isEnabled;
        private bool isCustomMode;
        private bool isBackgroundCachingEnabled;
        private string thumbnailPath;
        private ICommand editMapCommand;
        private ICommand refreshMapCommand;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Settings must be assigned before CreateMapMode runs, because CreateMapMode passes
        /// this.Settings to the new mode object; in the other order every custom mode would receive
        /// the lazily created default settings instead of the ones read from disk.
        /// </summary>
        public MapModeViewModel(MapModeEnum mapModeEnum, string displayName, string description = null, string thumbnailPath = null, bool isAvailableInFreeEdition = false)
        {
            this.MapModeEnum = mapModeEnum;
            this.DisplayName = displayName;
            this.Description = description;
            this.ThumbnailPath = thumbnailPath;


            // In the free edition the caller's flag decides availability; in any other edition
            // every mode is available regardless of the argument.
            if (MainViewModel.IsFreeEdition)
            {
                this.IsAvailableInFreeEdition = isAvailableInFreeEdition;
            }
            else
            {
                this.IsAvailableInFreeEdition = true;
            }

            // Relies on enum declaration order: every value declared after AerialNoLabels is
            // custom. For example, Road gives false, so IsEnabled becomes true and MapMode stays
            // null, while OpenStreetMap gives true and gets settings plus a mode object.
            this.IsCustomMode = mapModeEnum > MapModeEnum.AerialNoLabels;
            if (this.IsCustomMode == true)
            {
                this.Settings = this.GetSettings(mapModeEnum);
                this.MapMode = this.CreateMapMode(mapModeEnum);
            }
            else
            {
                this.IsEnabled = true;
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public MainViewModel MainViewModel => MainViewModel.Current;

        /// <summary>
        /// Holds the properties of the custom maps.
        /// </summary>
        public CustomMapSettings Settings
        {
            get
            {
                if (this.settings == null)
                {
                    this.settings = new CustomMapSettings();
                }
                return this.settings;
            }

            set => this.SetProperty(ref this.settings, value);
        }

        /// <summary>
        /// Created lazily on first read and then reused for the life of this view model.
        /// </summary>
        public TileCacheStatusViewModel TileCacheStatus
        {
            get
            {
                if (this.tileCacheStatus == null)
                {
                    this.tileCacheStatus = new TileCacheStatusViewModel();
                }

                return this.tileCacheStatus;
            }
        }

        public MapModeEnum MapModeEnum { get; }

        public bool IsOfflineMap => this.MapModeEnum == MapModeEnum.OfflineMap;
        /// <summary>
        /// Assigned only in the constructor and left null for built-in modes, which is why
        /// RefreshMapCommand checks it with null-conditional access.
        /// </summary>
        public ICustomMapMode MapMode { get; }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.SetProperty(ref this.displayName, value);
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.SetProperty(ref this.description, value);
            }
        }

        /// <summary>Maps enabled in the free edition.</summary>
        public bool IsAvailableInFreeEdition
        {
            get
            {
                return this.isAvailableInFreeEdition;
            }
            set
            {
                this.SetProperty(ref this.isAvailableInFreeEdition, value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.SetProperty(ref this.isEnabled, value);
            }
        }

        public bool IsCustomMode
        {
            get
            {
                return this.isCustomMode;
            }
            set
            {
                this.SetProperty(ref this.isCustomMode, value);
            }
        }
        public bool IsBackgroundCachingEnabled
        {
            get
            {
                return this.isBackgroundCachingEnabled;
            }
            set
            {
                this.SetProperty(ref this.isBackgroundCachingEnabled, value);
            }
        }

        public string ThumbnailPath
        {
            get
            {
                return this.thumbnailPath;
            }
            set
            {
                this.SetProperty(ref this.thumbnailPath, value);
            }
        }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Syncs state in both directions before raising the notification. A Settings change copies
        /// Settings.IsEnabled into IsEnabled, and an IsEnabled change writes the value back into
        /// Settings so that SaveSettings persists it. Example: assigning settings whose IsEnabled
        /// is true sets IsEnabled to true, and that notification writes true back into the same
        /// settings object.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(this.Settings))
            {
                this.IsEnabled = this.Settings?.IsEnabled ?? false;
            }
            // MapModeEnum has only a getter, so this branch runs only when a notification with
            // that name is raised explicitly.
            if (propertyName == nameof(this.MapModeEnum))
            {
                this.Settings.MapModeEnum = this.MapModeEnum;
            }
            if (propertyName == nameof(this.IsEnabled))
            {
                this.Settings.IsEnabled = this.IsEnabled;
            }

            // The base notification is raised last, so bindings observe the already synchronised
            // values.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Create the map mode.
        /// </summary>
        /// <param name="mapModeEnum">The map mode enumeration.</param>
        private ICustomMapMode CreateMapMode(MapModeEnum mapModeEnum)
        {
            // Maps each custom enum value to its mode class, and every case passes the shared
            // Settings instance. AzureSatellite and AzureSatelliteNoLables both use
            // AzureSatelliteMapMode, so any difference between them has to come from the settings.
            // The three built-in values have no case and would throw; the constructor only calls
            // this method for custom values.
            switch (mapModeEnum)
            {
                #region Azure

                case MapModeEnum.AzureRoad:
                    return new AzureRoadMapMode(this.Settings);

                case MapModeEnum.AzureSatellite:
                    return new AzureSatelliteMapMode(this.Settings);

                case MapModeEnum.AzureSatelliteNoLables:
                    return new AzureSatelliteMapMode(this.Settings);

                #endregion Azure

                #region Here

                case MapModeEnum.HereStandard:
                    return new HereStandardMapMode(this.Settings);

                case MapModeEnum.HereTraffic:
                    return new HereTrafficMapMode(this.Settings);

                case MapModeEnum.HereRoad:
                    return new HereRoadMapMode(this.Settings);

                case MapModeEnum.HereRoadVR:
                    return new HereRoadVRMapMode(this.Settings);

                case MapModeEnum.HereRoadPOIs:
                    return new HereRoadPOIsMapMode(this.Settings);

                case MapModeEnum.HereRoadDark:
                    return new HereRoadDarkMapMode(this.Settings);

                case MapModeEnum.HereRoadLite:
                    return new HereRoadLiteMapMode(this.Settings);

                case MapModeEnum.HereSatellite:
                    return new HereSatelliteMapMode(this.Settings);

                case MapModeEnum.HereTopo:
                    return new HereTopoMapMode(this.Settings);

                case MapModeEnum.HereLogistics:
                    return new HereRoadLogisticsMapMode(this.Settings);

                #endregion Here

                #region GoogleMaps

                case MapModeEnum.NatGeo:
                    return new NatGeoMapMode(this.Settings);
                case MapModeEnum.GoogleMapsHybrid:
                    return new GoogleMapsHybridMode(this.Settings);

                case MapModeEnum.GoogleMapsRoadMode:
                    return new GoogleMapsRoadMapMode(this.Settings);

                case MapModeEnum.GoogleMapsTrafficMode:
                    return new GoogleMapsTrafficMapMode(this.Settings);

                case MapModeEnum.GoogleMapsTerrain:
                    return new GoogleMapsTerrainMode(this.Settings);

                #endregion GoogleMaps

                #region OSM

                case MapModeEnum.OpenStreetMap:
                    return new OpenStreetMapMode(this.Settings);

                case MapModeEnum.OSMCyclingMap:
                    return new OSMCyclingMapMode(this.Settings);

                case MapModeEnum.OSMHikingMap:
                    return new OSMHikingMapMode(this.Settings);

                case MapModeEnum.OSMHorseRidingMap:
                    return new OSMHorseRidingMapMode(this.Settings);

                case MapModeEnum.OSMOutdoorMap:
                    return new OSMOutdoorMapMode(this.Settings);

                case MapModeEnum.OSMTopoMap:
                    return new OSMTopoMapMode(this.Settings);

                #endregion OSM

                #region Other

                case MapModeEnum.Generic:
                    return new GenericMapMode(this.Settings);

                case MapModeEnum.Transportation:
                    return new TransportationMapMode(this.Settings);

                case MapModeEnum.WaterColor:
                    return new WaterColorMapMode(this.Settings);

                case MapModeEnum.Light:
                    return new LightMapMode(this.Settings);

                case MapModeEnum.Dark:
                    return new DarkMapMode(this.Settings);

                case MapModeEnum.BingMapsHybrid:
                    return new BingHybridMode(this.Settings);
                case MapModeEnum.WorldTopoMap:
                    return new WorldTopoMapMode(this.Settings);
                case MapModeEnum.GrayScaleMap:
                    return new GrayScaleMapMode(this.Settings);

                case MapModeEnum.WorldMap:
                    return new WorldMapMode(this.Settings);
                case MapModeEnum.Weather:
                    return new WeatherMapMode(this.Settings);
                case MapModeEnum.TopPlus:
                    return new TopPlusMapMode(this.Settings);
                case MapModeEnum.OfflineMap:
                    return new OfflineMapMode(this.Settings);

                case MapModeEnum.Michelin:
                    return new MichelinMapMode(this.Settings);
                #endregion Other

                default:
                    // The exception is not caught in the constructor, so a custom enum value
                    // without a case here makes construction of the view model fail.
                    throw new NotSupportedException(mapModeEnum.ToString());
            }
        }

        /// <summary>
        /// Activate the map mode.
        /// </summary>
        /// <param name="map"></param>
        public void Activate(CustomMap map)
        {
            // Exceptions are logged and not rethrown, so a failed activation leaves the map in
            // whatever state it had reached.
            try
            {
                if (this.IsCustomMode == true)
                {
                    // When no tile service token is cached, one is fetched synchronously, and the
                    // calling thread blocks until the request finishes before the mode is
                    // activated.
                    if (LicenseManager.Current.TileServiceAuthToken == null)
                    {
                        LicenseManager.Current.GetTileServiceAuthTokenAsync(false).GetAwaiter().GetResult();
                    }
                    this.MapMode.Activate(map);
                    // Mirrors the mode's caching setting into the bindable flag; built-in modes
                    // never set it, so it stays false for them.
                    this.IsBackgroundCachingEnabled = this.MapMode.Settings.CachingMode == MapCachingModeEnum.FullBackgroundCaching;
                    // Runs after the mode has added its tile layers, so the overlays that already
                    // exist end up drawn above the new tiles.
                    this.RefreshMapChildren(map);
                }
                else
                {
                    // Removes tile layers left by a previously active custom mode; otherwise they
                    // would keep covering the built-in imagery.
                    map.ClearChildren<MapTileLayer>();

                    switch (this.MapModeEnum)
                    {
                        case MapModeEnum.Road:
                            map.Mode = new Microsoft.Maps.MapControl.WPF.RoadMode();
                            break;

                        case MapModeEnum.Aerial:
                            map.Mode = new Microsoft.Maps.MapControl.WPF.AerialMode(true);
                            break;

                        case MapModeEnum.AerialNoLabels:
                            map.Mode = new Microsoft.Maps.MapControl.WPF.AerialMode(false);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapModeViewModel.Activate failed: {ex}", "Error");
            }
        }

        /// <summary>Moves track(s) and Pushins before the map tile layers.</summary>
        /// <param name="map">The map.</param>
        private void RefreshMapChildren(CustomMap map)
        {
            // Map children are drawn in collection order, with later children over earlier ones,
            // so moving an element to the end brings it to the top. Polylines are handled first
            // and pushpins second, which leaves pushpins above polylines.
            EnsurePolylinesAboveTileLayers(map);

            // The list is a snapshot, which allows the loop to remove and re-add items from
            // map.Children without changing the sequence it iterates.
            List<Pushpin> pushpins = map.Children.OfType<Pushpin>().ToList();
            if (pushpins != null && pushpins.Any())
            {
                // Removing and re-adding each pushpin moves all of them to the end while keeping
                // their original relative order.
                foreach (Pushpin pushpin in pushpins)
                {
                    map.Children.Remove(pushpin);
                    map.Children.Add(pushpin);
                }
            }

            // Asks the main view model to display the range marker once the children have been
            // reordered.
            MainViewModel.DisplayRangeMarker();
        }

        /// <summary>Ensures that map polylines are rendered above map tile layers.</summary>
        /// <param name="map">The map.</param>
        private static void EnsurePolylinesAboveTileLayers(CustomMap map)
        {
            // Static and self-contained; any failure is logged and otherwise ignored, so
            // RefreshMapChildren still goes on to reorder the pushpins.
            try
            {
                if (map == null || map.Children.Count == 0)
                {
                    return;
                }

                // Determine highest tile layer index.
                int highestTileLayerIndex = -1;
                // Scans backwards so the first match found is the topmost tile layer.
                for (int tileLayerCounter = map.Children.Count - 1; tileLayerCounter >= 0; tileLayerCounter--)
                {
                    if (map.Children[tileLayerCounter] is MapTileLayer)
                    {
                        highestTileLayerIndex = tileLayerCounter;
                        break;
                    }
                }

                // A value of -1 means there is no tile layer, and 0 means the tile layer is the
                // first child with nothing beneath it; in both cases nothing needs moving.
                if (highestTileLayerIndex <= 0)
                {
                    return;
                }

                // Collect polylines that are below the highest tile layer.
                List<MapPolyline> polylines = null;
                // Only polylines below the topmost tile layer are collected; polylines already
                // above it keep their place. They are gathered first and moved afterwards because
                // moving them during the indexed scan would shift the indices. Example: [Polyline,
                // TileLayer, Pushpin] gives index 1, collects the polyline at 0 and ends as
                // [TileLayer, Pushpin, Polyline].
                for (int polylineCounter = 0; polylineCounter < highestTileLayerIndex; polylineCounter++)
                {
                    if (map.Children[polylineCounter] is MapPolyline polyline)
                    {
                        if (polylines == null)
                        {
                            polylines = new List<MapPolyline>();
                        }

                        polylines.Add(polyline);
                    }
                }

                if (polylines == null)
                {
                    return;
                }

                // Move the polylines to the end of the children list.
                foreach (MapPolyline polyline in polylines)
                {
                    map.Children.Remove(polyline);
                    map.Children.Add(polyline);
                }

                // Logs how many polylines were moved; nothing is logged when none were found.
                Trace.WriteLine($"MapModeViewModel.EnsurePolylinesAboveTileLayers: {polylines.Count} Linie(n) ueber die Kachelebenen geholt.", "Information");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapModeViewModel.EnsurePolylinesAboveTileLayers failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Deactivate the map mode.
        /// </summary>
        public void DeActivate()
        {
            // Delegates to the mode object created in the constructor for custom modes.
            MapMode.DeActivate();
        }

        /// <summary>Read the map mode settings form a file.</summary>
        public CustomMapSettings GetSettings(MapModeEnum mapModeEnum)
        {
            // The file name is the enum name, so OpenStreetMap is read from "OpenStreetMap.json"
            // in the map cache folder. FileShare.ReadWrite lets the file be read even while
            // another handle has it open for writing.
            try
            {
                string fileName = Path.Combine(PathHelper.GetMapCache(), $"{mapModeEnum}.json");

                if (File.Exists(fileName))
                {
                    string json;
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader streamReader = new StreamReader(fileStream))
                        {
                            json = streamReader.ReadToEnd();
                        }
                    }
                    CustomMapSettings read = JsonConvert.DeserializeObject<CustomMapSettings>(json);
                    // The enum value from the argument overrides whatever the file contains, so a
                    // copied or renamed file still binds to this mode.
                    read.MapModeEnum = mapModeEnum;
                    // The stored URI template is rewritten on every load, and because SaveSettings
                    // serializes this same object, the next save persists the rewritten template.
                    read.UriFormat = AzureRenderMigration.UpgradeUriFormat(read.UriFormat);
                    read.UriFormat = KnownOutdatedTileServers.Normalize(read.UriFormat);
                    return read;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapModeViewModel.ReadSettings failed: {ex}", "Error");
            }

            return new CustomMapSettings(mapModeEnum);
        }

        /// <summary>Save the map mode settings to a file.</summary>
        public void SaveSettings()
        {
            // Built-in modes have no MapMode, so they never write a settings file.
            if (this.MapMode == null)
            {
                return;
            }

            try
            {
                string cacheFolder = PathHelper.GetMapCache();
                // The cache folder is not created here; if it does not exist, the settings are
                // silently not saved.
                if (Directory.Exists(cacheFolder))
                {
                    string fileName = Path.Combine(cacheFolder, $"{this.MapModeEnum}.json");
                    if (File.Exists(fileName))
                    {
                        // The old file is removed, and the settings are then written out in full
                        // under the same name that GetSettings reads.
                        File.Delete(fileName);
                    }

                    if (this.Settings == null)
                    {
                        this.Settings = new CustomMapSettings(this.MapModeEnum);
                    }

                    File.WriteAllText(fileName, JsonConvert.SerializeObject(this.Settings, Newtonsoft.Json.Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapModeViewModel.SaveSettings failed: {ex}", "Error");
            }
        }

        #region EditMapCommand

        /// <summary>
        /// Created once on first access. CanExecute uses the same enum-order rule as IsCustomMode,
        /// so editing is offered only for custom modes.
        /// </summary>
        public ICommand EditMapCommand => this.editMapCommand ?? (this.editMapCommand = new CommandHandler(new Action(() => ExecuteEditMapCommand()), new Func<bool>(() => CanExecuteEditMapCommand())));

        /// <summary>Determines whether the edit map command can execute.</summary>
        /// <returns>
        ///   <c>true</c> if the edit map command can execute, otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteEditMapCommand()
        {
            return this.MapModeEnum > MapModeEnum.AerialNoLabels;
        }

        /// <summary>Executes the edit map command.</summary>
        private void ExecuteEditMapCommand()
        {
            try
            {
                // Broadcasts through the default Messenger; whichever component registered for
                // EditMapModeMessage handles the editing, and this view model does not wait for a
                // result.
                Messenger.Default.Send(new EditMapModeMessage());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapModeViewModel.ExecuteEditMapCommand failed: {ex}", "Error");
            }
        }

        #endregion EditMapCommand

        #region RefreshMapCommand

        public ICommand RefreshMapCommand => this.refreshMapCommand ?? (this.refreshMapCommand = new CommandHandler(new Action(() => ExecuteRefreshMapCommand()), new Func<bool>(() => CanExecuteRefreshMapCommand())));

        /// <summary>Determines whether the refresh map command can execute.</summary>
        /// <returns>
        ///   <c>true</c> if the refresh map command can execute, otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteRefreshMapCommand()
        {
            // Only custom modes with full background caching can be refreshed; for built-in modes
            // MapMode is null and the comparison yields false.
            return MapMode?.Settings?.CachingMode == MapCachingModeEnum.FullBackgroundCaching;
        }

        /// <summary>Executes the refresh map command.</summary>
        private void ExecuteRefreshMapCommand()
        {
            // The refresh itself is done by the main view model's tile layer refresh.
            this.MainViewModel.RefreshMapTileLayer();
        }

        #endregion RefreshMapCommand

        #endregion Public Methods

        public override string ToString()
        {
            // Diagnostic text; for example, a built-in mode named Road in the full edition gives
            // "Road - True - False - False".
            return $"{DisplayName} - {IsAvailableInFreeEdition} - {IsCustomMode} - {IsBackgroundCachingEnabled}";
        }
    }
}
