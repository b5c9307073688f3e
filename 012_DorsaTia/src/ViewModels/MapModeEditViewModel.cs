/*
 * Backs the dialog that edits one map mode's settings: the tile server URI scheme, the base map,
 * caching, the background color, the layer opacity, the user agent, the API key and labels. The
 * constructor copies the mode's stored settings into bindable properties and keeps a snapshot of
 * them. The commands then either write the edited values back (Commit, Preview), write the
 * snapshot back (Cancel), or leave settings alone and only act outside them (the URL test, help,
 * folder browsing, offline maps). Preview saves settings and reloads the map before the user
 * confirms, and Cancel restores the snapshot only when a preview happened. The URL test borrows
 * the live map mode's URI format for a moment, downloads one tile of the foreground layer and one
 * of the base layer, and reports the outcome in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.MapTileSystem;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Inherits SetProperty and OnPropertyChanged from ViewModelBase. Each editable property raises
    /// change notification through SetProperty, so bound controls refresh when a value is set in
    /// code, as the constructor does.
    /// </summary>
    public class MapModeEditViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Snapshot of the edited values as they stood when the dialog opened. HasChanges compares
        /// against it and RestoreSettings writes it back. CacheFolderPath is not part of the
        /// snapshot, because this class never writes it to settings.
        /// </summary>
        private readonly string originalUriFormat;
        private readonly BaseMapModeEnum originalBaseMapMode;
        private readonly MapCachingModeEnum originalCachingMode;
        private readonly Color originalBackgroundColor;
        private readonly double originalMapLayerOpacity;
        private readonly string originalUserAgent;
        private readonly string originalApiKey;
        private readonly bool originalIsMapLayerLabelsEnabled;

        /// <summary>
        /// Set by Preview and never cleared. Commit reads it to force a reload, and Cancel reads it
        /// to decide whether the stored settings must be rolled back.
        /// </summary>
        private bool isPreviewApplied = false;

        #endregion Private Fields

        /// <summary>
        /// Invoked without a null check by Commit, as is CancelAction by Cancel. The owner of the
        /// dialog must assign both before either command can run.
        /// </summary>
        public Action CloseAction { get; set; }

        public Action CancelAction { get; set; }

        /// <summary>
        /// The mode being edited. Its Settings object is what ApplyToSettings and RestoreSettings
        /// overwrite, and its MapModeEnum selects the map to reload.
        /// </summary>
        public MapModeViewModel MapModeViewModel { get; }

        /// <summary>
        /// Opacity and background color are set after the other properties so their fallbacks can
        /// replace unset values before the snapshot is taken. The snapshot is always taken last, so
        /// it holds the values after the fallbacks.
        /// </summary>
        public MapModeEditViewModel(MapModeViewModel mapModeViewModel)
        {
            MapModeViewModel = mapModeViewModel;

            TileServerUriScheme = mapModeViewModel.Settings.UriFormat;
            CacheFolderPath = mapModeViewModel.Settings.CacheFolderPath;
            BaseMapMode = mapModeViewModel.Settings.BaseMapMode;
            CachingMode = mapModeViewModel.Settings.CachingMode;
            UserAgent = mapModeViewModel.Settings.UserAgent;
            ApiKey = mapModeViewModel.Settings.ApiKey;
            IsMapLayerLabelsEnabled = mapModeViewModel.Settings.IsMapLayerLabelsEnabled;

            MapLayerOpacity = mapModeViewModel.Settings.MapLayerOpacity;
            // A negative stored opacity is treated as unset and replaced by the first entry the
            // opacity dictionary enumerates, so the combo box starts on a listed value.
            if (MapLayerOpacity < 0)
                MapLayerOpacity = MapLayerOpacityList.First().Key;

            BackgroundColor = mapModeViewModel.Settings.BackgroundColor;

            // Color.FromArgb(0,0,0,0) equals default(Color), i.e. a color that was never set. That
            // case falls back to the first listed background color. Opaque black (255,0,0,0) is a
            // real choice from the list and is kept.
            if (BackgroundColor == Color.FromArgb(0, 0, 0, 0))
                BackgroundColor = BackgroundColors.First().Key;

            // Any null along the chain (no map mode, layer or tile source) gives false, which
            // marks caching as unsupported.
            IsCachingSupported = mapModeViewModel.MapMode?.TileLayer?.TileSource?.IsCachingSupported ?? false;

            // aktuellen Zustand sichern
            originalUriFormat = TileServerUriScheme;
            // The snapshot must come after the fallbacks above. Otherwise a defaulted opacity or
            // color would count as a user change in HasChanges.
            originalBaseMapMode = BaseMapMode;
            originalCachingMode = CachingMode;
            originalBackgroundColor = BackgroundColor;
            originalMapLayerOpacity = MapLayerOpacity;
            originalUserAgent = UserAgent;
            originalApiKey = ApiKey;
            originalIsMapLayerLabelsEnabled = IsMapLayerLabelsEnabled;
        }

        /// <summary>
        /// True when any of the eight snapshotted values differs. Opacity is compared with != on
        /// doubles; this stays exact because the values come from dictionary keys rather than from
        /// arithmetic.
        /// </summary>
        private bool HasChanges =>
            TileServerUriScheme != originalUriFormat ||
            BaseMapMode != originalBaseMapMode ||
            CachingMode != originalCachingMode ||
            BackgroundColor != originalBackgroundColor ||
            MapLayerOpacity != originalMapLayerOpacity ||
            UserAgent != originalUserAgent ||
            ApiKey != originalApiKey ||
            IsMapLayerLabelsEnabled != originalIsMapLayerLabelsEnabled;

        /// <summary>
        /// Copies all eight edited values into the shared settings object and mirrors the URI
        /// format into the live map mode, if there is one. Saving and reloading are left to the
        /// caller.
        /// </summary>
        private void ApplyToSettings()
        {
            var settings = MapModeViewModel.Settings;

            settings.BaseMapMode = BaseMapMode;
            settings.CachingMode = CachingMode;
            settings.BackgroundColor = BackgroundColor;
            settings.MapLayerOpacity = MapLayerOpacity;
            settings.UriFormat = TileServerUriScheme;
            settings.UserAgent = UserAgent;
            settings.ApiKey = ApiKey;
            settings.IsMapLayerLabelsEnabled = IsMapLayerLabelsEnabled;

            // The map mode can be null, for example when no mode object exists for these settings.
            // In that case only the settings object is updated.
            if (MapModeViewModel.MapMode != null)
                MapModeViewModel.MapMode.UriFormat = TileServerUriScheme;
        }

        /// <summary>
        /// Inverse of ApplyToSettings: writes the constructor snapshot to the same eight settings
        /// and the same live URI format. Persisting is left to the caller.
        /// </summary>
        private void RestoreSettings()
        {
            var settings = MapModeViewModel.Settings;

            settings.BaseMapMode = originalBaseMapMode;
            settings.CachingMode = originalCachingMode;
            settings.BackgroundColor = originalBackgroundColor;
            settings.MapLayerOpacity = originalMapLayerOpacity;
            settings.UriFormat = originalUriFormat;
            settings.UserAgent = originalUserAgent;
            settings.ApiKey = originalApiKey;
            settings.IsMapLayerLabelsEnabled = originalIsMapLayerLabelsEnabled;

            if (MapModeViewModel.MapMode != null)
                MapModeViewModel.MapMode.UriFormat = originalUriFormat;
        }

        /// <summary>
        /// True only when the main window exists and currently shows the mode being edited. Commit
        /// and Cancel use it so they reload the map only when the change is visible.
        /// </summary>
        private bool IsEditedMapModeActive
        {
            get
            {
                return MainViewModel.Current != null &&
                    MainViewModel.Current.MapMode == MapModeViewModel.MapModeEnum;
            }
        }

        public string TileServerUriScheme
        {
            get { return tileServerUriScheme; }
            set { SetProperty(ref tileServerUriScheme, value); }
        }
        private string tileServerUriScheme;

        /// <summary>
        /// Read from settings and used only by the browse command; none of the commands write it
        /// back.
        /// </summary>
        public string CacheFolderPath
        {
            get { return cacheFolderPath; }
            set { SetProperty(ref cacheFolderPath, value); }
        }
        private string cacheFolderPath;

        /// <summary>
        /// Built on first access and then reused, so every binding sees the same instance. The key
        /// is the stored enum value and the value is localized display text.
        /// </summary>
        public Dictionary<BaseMapModeEnum, string> BaseMapModes
        {
            get
            {
                if (baseMapModes == null)
                {
                    // this list defines the combo box elements of Tools/Options/Map
                    baseMapModes = new Dictionary<BaseMapModeEnum, string>
                    {
                        { BaseMapModeEnum.Mercator, Resources.RoadTypeEnum_MercatorNoBasemap },
                        { BaseMapModeEnum.OpenStreetMap, Resources.RoadTypesEnum_OpenStreetMapOSM },

                        { BaseMapModeEnum.AzureRoad, Resources.BaseMapModes_AzureRoadmap },
                        { BaseMapModeEnum.AzureSatellite, Resources.BaseMapModes_AzureSatelliteMap },
                        { BaseMapModeEnum.HereStandard, Resources.BaseMapModes_HEREStandard },
                        { BaseMapModeEnum.HereRoad, Resources.BaseMapModes_HERERoadmap },
                        { BaseMapModeEnum.HereSatellite, Resources.BaseMapModes_HERESatelliteMap },

                        { BaseMapModeEnum.World, Resources.BaseMapModes_WorldBasemap },
                        { BaseMapModeEnum.HillShading, Resources.BaseMapModes_HillshadingBasemap },
                        { BaseMapModeEnum.Ocean, Resources.BaseMapModes_OceanBasemap },
                        { BaseMapModeEnum.Dark, Resources.BaseMapModes_DarkBasemap },

                        { BaseMapModeEnum.GoogleRoad, Resources.BaseMapModes_GoogleRoadmap },
                    };
                }

                return baseMapModes;
            }
        }
        private Dictionary<BaseMapModeEnum, string> baseMapModes;

        public BaseMapModeEnum BaseMapMode
        {
            get { return baseMapMode; }
            set
            {
                SetProperty(ref baseMapMode, value);
                // IsBackgroundColorEnabled is derived from BaseMapMode and has no setter of its
                // own. Its change notification has to be raised here, or the color picker would
                // keep its old enabled state after the base map changes.
                OnPropertyChanged(nameof(IsBackgroundColorEnabled));
            }
        }
        private BaseMapModeEnum baseMapMode;

        /// <summary>
        /// The background color only matters when no base map is drawn, which is the Mercator
        /// entry. For every other base map the color control is disabled.
        /// </summary>
        public bool IsBackgroundColorEnabled => (BaseMapMode == BaseMapModeEnum.Mercator);

        /// <summary>
        /// Lazily built list of background color choices, keyed by opaque Color values. Because
        /// Color compares by value, a stored color shows as selected only if it exactly matches one
        /// of these keys.
        /// </summary>
        public Dictionary<Color, string> BackgroundColors
        {
            get
            {
                if (backgroundColors == null)
                {
                    backgroundColors = new Dictionary<Color, string>();
                    backgroundColors.Add(Color.FromRgb(128, 128, 128), Resources.BackgroundColors_NeutralGray);
                    backgroundColors.Add(Color.FromRgb(0, 255, 0), Resources.Text_ColorGreen);
                    backgroundColors.Add(Color.FromRgb(0, 0, 255), Resources.Text_ColorBlue);
                    backgroundColors.Add(Color.FromRgb(255, 0, 255), Resources.BackgroundColors_Magenta);
                    backgroundColors.Add(Color.FromRgb(255, 0, 0), Resources.Text_ColorRed);
                    backgroundColors.Add(Color.FromRgb(255, 255, 255), Resources.BackgroundColors_White);
                    backgroundColors.Add(Color.FromRgb(0, 0, 0), Resources.BackgroundColors_Black);
                }

                return backgroundColors;
            }
        }
        private Dictionary<Color, string> backgroundColors;

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { SetProperty(ref backgroundColor, value); }
        }
        private Color backgroundColor;

        public Dictionary<double, string> MapLayerOpacityList
        {
            get
            {
                if (mapLayerOpacityList == null)
                {
                    // Keys run from 1.00 down to 0.00 in steps of 0.05, each paired with its
                    // percentage label; 0.35, for example, shows as "35%". The constructor falls
                    // back to First() of this dictionary when the stored opacity is negative.
                    mapLayerOpacityList = new Dictionary<double, string>();
                    mapLayerOpacityList.Add(1.00, "100%");
                    mapLayerOpacityList.Add(0.95, "95%");
                    mapLayerOpacityList.Add(0.90, "90%");
                    mapLayerOpacityList.Add(0.85, "85%");
                    mapLayerOpacityList.Add(0.80, "80%");
                    mapLayerOpacityList.Add(0.75, "75%");
                    mapLayerOpacityList.Add(0.70, "70%");
                    mapLayerOpacityList.Add(0.65, "65%");
                    mapLayerOpacityList.Add(0.60, "60%");
                    mapLayerOpacityList.Add(0.55, "55%");
                    mapLayerOpacityList.Add(0.50, "50%");
                    mapLayerOpacityList.Add(0.45, "45%");
                    mapLayerOpacityList.Add(0.40, "40%");
                    mapLayerOpacityList.Add(0.35, "35%");
                    mapLayerOpacityList.Add(0.30, "30%");
                    mapLayerOpacityList.Add(0.25, "25%");
                    mapLayerOpacityList.Add(0.20, "20%");
                    mapLayerOpacityList.Add(0.15, "15%");
                    mapLayerOpacityList.Add(0.10, "10%");
                    mapLayerOpacityList.Add(0.00, "0%");
                }

                return mapLayerOpacityList;
            }
        }
        private Dictionary<double, string> mapLayerOpacityList;

        /// <summary>
        /// Holds one of the MapLayerOpacityList keys when set through the combo box. The
        /// constructor may instead copy any non-negative stored value.
        /// </summary>
        public double MapLayerOpacity
        {
            get { return mapLayerOpacity; }
            set { SetProperty(ref mapLayerOpacity, value); }
        }
        private double mapLayerOpacity;

        /// <summary>
        /// Display text for the three caching modes, built once on first access.
        /// </summary>
        public Dictionary<MapCachingModeEnum, string> CachingModes
        {
            get
            {
                if (cachingModes == null)
                {
                    cachingModes = new Dictionary<MapCachingModeEnum, string>();
                    cachingModes.Add(MapCachingModeEnum.NoCaching, Resources.CachingModes_NoCaching);
                    cachingModes.Add(MapCachingModeEnum.WhenTileIsRequested, Resources.CachingModes_WhenTileIsRequested);
                    cachingModes.Add(MapCachingModeEnum.FullBackgroundCaching, Resources.CachingModes_FullBackgroundCaching);
                }

                return cachingModes;
            }
        }
        private Dictionary<MapCachingModeEnum, string> cachingModes;

        /// <summary>
        /// Taken once in the constructor from the live tile source. It does not follow later
        /// changes made in the dialog.
        /// </summary>
        public bool IsCachingSupported
        {
            get { return isCachingSupported; }
            set { SetProperty(ref isCachingSupported, value); }
        }
        private bool isCachingSupported;

        public MapCachingModeEnum CachingMode
        {
            get { return cachingMode; }
            set { SetProperty(ref cachingMode, value); }
        }
        private MapCachingModeEnum cachingMode;

        public string UserAgent
        {
            get { return userAgent; }
            set { SetProperty(ref userAgent, value); }
        }
        private string userAgent;

        public string ApiKey
        {
            get { return apiKey; }
            set { SetProperty(ref apiKey, value); }
        }
        private string apiKey;

        public bool IsMapLayerLabelsEnabled
        {
            get { return isMapLayerLabelsEnabled; }
            set { SetProperty(ref isMapLayerLabelsEnabled, value); }
        }
        private bool isMapLayerLabelsEnabled;

        #region ShowTileHelpCommand

        /// <summary>
        /// Gets the ShowTileHelpCommand.
        /// </summary>
        public ICommand ShowTileHelpCommand
        {
            get
            {
                // Every command in this class follows the same pattern: a CommandHandler is
                // created on the first get and cached in a field, with an execute delegate and a
                // can-execute delegate. Here the can-execute delegate always returns true.
                return showTileHelpCommand ?? (showTileHelpCommand = new CommandHandler(
                    () =>
                    {
                        ExecuteShowTileHelpCommand();
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        private void ExecuteShowTileHelpCommand()
        {
            // Process.Start with a web address hands it to the system's default handler, which
            // opens it outside the application.
            Process.Start("https://openglobus.org/examples/examples/canvasTiles/canvasTiles.html");
        }
        private ICommand showTileHelpCommand;

        #endregion ShowTileHelpCommand

        #region BrowseCacheFolderPathCommand

        /// <summary>
        /// Gets the BrowseCacheFolderPathCommand.
        /// </summary>
        public ICommand BrowseCacheFolderPathCommand
        {
            get
            {
                // Browsing passes CacheFolderPath to Process.Start, which asks the shell to open
                // that folder. The path is not checked first, so a missing folder surfaces as an
                // exception from Process.Start.
                return browseCacheFolderPathCommand ?? (browseCacheFolderPathCommand = new CommandHandler(
                            () =>
                            {
                                ExecuteBrowseCacheFolderPathCommand();
                            },
                            () =>
                            {
                                return true;
                            }));
            }
        }

        /// <summary>
        /// Method to invoke when the BrowseCacheFolderPathCommand command is executed.
        /// </summary>
        private void ExecuteBrowseCacheFolderPathCommand()
        {
            // Folder oeffnen
            Process.Start(CacheFolderPath);
        }
        private ICommand browseCacheFolderPathCommand;

        #endregion BrowseCacheFolderPathCommand

        #region CommitChangesCommand

        /// <summary>
        /// Gets the CommitChangesCommand.
        /// </summary>
        public ICommand CommitChangesCommand
        {
            get
            {
                return commitChangesCommand ?? (commitChangesCommand = new CommandHandler(
                    () =>
                    {
                        ExecuteCommitChangesCommand();
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        private void ExecuteCommitChangesCommand()
        {
            // The reload below runs if the user changed something or if a preview was applied.
            // Consider a preview that changed the opacity, followed by resetting it to its
            // original value: HasChanges is false, but the map is still drawn with the previewed
            // opacity, so isPreviewApplied forces a reload.
            bool hasChanges = HasChanges;

            // Einstellungen übernehmen
            ApplyToSettings();
            // Settings are written and saved on every commit, even without changes. Only the map
            // reload depends on the conditions that follow.
            MapModeViewModel.SaveSettings();

            // aktive Karte ggf. neu laden
            if (hasChanges || isPreviewApplied)
                if (IsEditedMapModeActive)
                    MainViewModel.Current.SetMapMode(MapModeViewModel.MapModeEnum, true);

            // Dialog schließen
            CloseAction();
        }
        private ICommand commitChangesCommand;

        #endregion CommitChangesCommand

        #region CancelChangesCommand

        /// <summary>
        /// Gets the CancelChangesCommand.
        /// </summary>
        public ICommand CancelChangesCommand
        {
            get
            {
                return cancelChangesCommand ?? (cancelChangesCommand = new CommandHandler(
                    () =>
                    {
                        ExecuteCancelChangesCommand();
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Without a preview, nothing has touched the shared settings, because edits live only in
        /// this view model, so closing is enough. After a preview, the saved settings and the map
        /// hold the previewed values and must be rolled back.
        /// </summary>
        private void ExecuteCancelChangesCommand()
        {
            // bisher nur bei Live-Preview erforderlich
            if (isPreviewApplied)
            {
                // urspruengliche Einstellungen wiederherstellen
                RestoreSettings();
                // Saving the restored snapshot undoes the save that Preview made, so a cancelled
                // dialog leaves the stored settings as they were when it opened.
                MapModeViewModel.SaveSettings();

                // aktive Karte ggf. auf den Originalzustand zurücksetzen
                if (IsEditedMapModeActive)
                    MainViewModel.Current.SetMapMode(MapModeViewModel.MapModeEnum, true);
            }

            // Dialog schließen
            CancelAction();
        }
        private ICommand cancelChangesCommand;

        #endregion CancelChangesCommand

        #region PreviewChangesCommand

        /// <summary>
        /// Gets the PreviewChangesCommand.
        /// </summary>
        public ICommand PreviewChangesCommand
        {
            get
            {
                return previewChangesCommand ?? (previewChangesCommand = new CommandHandler(
                    () =>
                    {
                        ExecutePreviewChangesCommand();
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Applies and saves the edits right away so the user can see them on the map. The map is
        /// reloaded by Settings.MapModeEnum without the IsEditedMapModeActive check that Commit and
        /// Cancel use, so the main window switches to the edited mode even if another mode was
        /// shown.
        /// </summary>
        private void ExecutePreviewChangesCommand()
        {
            // Einstellungen übernehmen
            ApplyToSettings();

            // merken, dass sich was geändert hat
            isPreviewApplied = true;

            // in den Settings speichern
            MapModeViewModel.SaveSettings();

            // Karte neu laden
            MainViewModel.Current.SetMapMode(MapModeViewModel.Settings.MapModeEnum, true);
        }
        private ICommand previewChangesCommand;

        #endregion PreviewChangesCommand

        #region RunTileServerUrlTestCommand

        /// <summary>
        /// Gets the RunTileServerUrlTestCommand.
        /// </summary>
        public ICommand RunTileServerUrlTestCommand
        {
            get
            {
                return runTileServerUrlTestCommand ?? (runTileServerUrlTestCommand = new CommandHandler(
                    () =>
                    {
                        ExecuteRunTileServerUrlTestCommand();
                    },
                    CanExecuteRunTileServerUrlTestCommand));
            }
        }

        /// <summary>
        /// Enables the test unless the edited settings belong to the offline map mode. When there
        /// is no view model the command stays enabled.
        /// </summary>
        private bool CanExecuteRunTileServerUrlTestCommand()
        {
            MapModeViewModel mapModeViewModel = MapModeViewModel;
            if (mapModeViewModel == null)
                return true;

            // A null Settings makes the nullable expression null, and GetValueOrDefault then
            // yields the enum's default value, which is compared against OfflineMap like any other
            // value.
            return (mapModeViewModel.Settings?.MapModeEnum).GetValueOrDefault() != MapModeEnum.OfflineMap;
        }

        /// <summary>
        /// Tests the edited URI scheme and the chosen base map by fetching one real tile of each at
        /// zoom 10, located under the current center of the main map. The stored settings are never
        /// changed here: the live URI format is swapped only for the duration of building the URI.
        /// </summary>
        private void ExecuteRunTileServerUrlTestCommand()
        {
            // Every catch below sets this flag after it has already shown its own error dialog.
            // The success message at the end appears only when the flag is still false, i.e. when
            // no step failed.
            bool testSucceeded = false;

            try
            {
                // Karten-Center in Kachel umrechnen; Zoomstufe 10
                Location center = MainViewModel.Current.Map.Center;
                // The center is converted to global pixel coordinates at level 10 and then to the
                // tile that contains that pixel. The same tile coordinates are used for both
                // layers, so both requests target the same area.
                TileSystem.LatLongToPixelXY(center.Latitude, center.Longitude, 10, out int pixelX, out int pixelY);
                TileSystem.PixelXYToTileXY(pixelX, pixelY, out int tileX, out int tileY);

                // Finds the live view model for the edited mode among the main window's modes. If
                // none matches, FirstOrDefault returns null, the next line throws, and the outer
                // catch reports the test as failed.
                MapModeViewModel mapModeViewModel = MainViewModel.Current.MapModesViewModel.Modes
                    .FirstOrDefault(m => m.MapModeEnum == MapModeViewModel.Settings.MapModeEnum);

                // The tile source must be a TileSourceBase for GetUri to be called. Any other type
                // leaves tileSource null, and the call fails into the outer catch.
                var customMapMode = mapModeViewModel.MapMode;
                TileSourceBase tileSource = customMapMode.TileLayer.TileSource as TileSourceBase;

                // Uri-Format wird später zurückgesetzt; TileSource-Uri kommt dann direkt aus den Tiefen der Ebene 
                string originalUriFormat = mapModeViewModel.MapMode.UriFormat;

                // Test Vordergrundebene - Uri vollständig lesen
                Uri uri = null;
                // The editor's scheme is written into the live map mode only long enough for the
                // tile source to build the URI. The finally block restores the previous format
                // even when GetUri throws, so a failed test does not leave the live map pointing
                // at an untested server.
                try
                {
                    // Editoreinstellung zur Überprüfung in MapModeViewModel eintragen
                    mapModeViewModel.MapMode.UriFormat = TileServerUriScheme;

                    // Uri wird in Vordergrundkarte transformiert
                    uri = tileSource.GetUri(tileX, tileY, 10);
                }
                finally
                {
                    // Uri-Format im originalen Zustand zurücksetzen
                    if (originalUriFormat != null)
                        mapModeViewModel.MapMode.UriFormat = originalUriFormat;
                }

                // Tile temporär speichern
                string fileName = Path.GetTempFileName();
                // Download, write and image load share one try block, so a timeout, an HTTP or
                // network error, a file error or an image that cannot be read all end in the same
                // failure dialog.
                try
                {
                    // eine Tile herunterladen mit Timeout von 5000ms
                    byte[] buffer = null;
                    // The blocking DownloadData call runs on a thread-pool task, so the UI thread
                    // can stop waiting after five seconds instead of relying on a WebClient
                    // timeout.
                    var backgroundTask = Task.Run(() => new WebClient().DownloadData(uri));
                    // Wait returns false when the five seconds run out, and that is turned into a
                    // TimeoutException with a localized message. If the download itself failed,
                    // Wait throws an AggregateException instead, which Klartext unwraps for the
                    // dialog.
                    if (!backgroundTask.Wait(TimeSpan.FromSeconds(5)))
                        throw new TimeoutException(Resources.Error_TileServerDidNotRespondInTime);
                    // Result is read only after the task has completed successfully, so it does
                    // not block here.
                    buffer = backgroundTask.Result;

                    // Tile speichern
                    File.WriteAllBytes(fileName, buffer);

                    // Tile einlesen
                    var frozenImage = BitmapHelper.GetBitmapSourceFromFile(fileName);
                }
                catch (Exception exception)
                {
                    // A foreground failure is reported but does not stop the method, so the base
                    // layer is still tested afterwards. One run can therefore show up to two error
                    // dialogs.
                    testSucceeded = true;
                    Trace.WriteLine($"MapModeEditViewModel: Vordergrundebene im Test fehlgeschlagen: {exception}", "Error");
                    MessageDialog.Show(View, Resources.Error_TestingConfiguredMapModeFailed + "\n\n" + Klartext(exception));
                }
                finally
                {
                    // Temporäre Datei löschen
                    if (File.Exists(fileName))
                    {
                        // Deletion errors are swallowed on purpose, because leaving a temporary
                        // file behind should not turn a passed test into a failure.
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch
                        {
                        }
                    }
                }

                // Hintergrundebene prüfen
                var backgroundTileLayer = CustomMapModeBase.GetMapTileLayerByEnum(BaseMapMode);

                // A base map with no tile layer (null here) has nothing to download, so only the
                // foreground test counts. The base layer's URI comes from its own tile source and
                // does not use the edited scheme.
                if (backgroundTileLayer != null)
                {
                    // Test Hintergrundebene - Uri vollständig lesen
                    try
                    {
                        // Uri wird in Hintergrundkarte transformiert
                        uri = backgroundTileLayer.TileSource.GetUri(tileX, tileY, 10);

                        // eine Tile herunterladen mit Timeout von 5000ms
                        byte[] buffer = null;
                        // Same five-second download pattern as the foreground test. It writes to
                        // the same temporary file name, which was deleted above and is created
                        // again by WriteAllBytes.
                        var backgroundTask = Task.Run(() => new WebClient().DownloadData(uri));
                        if (!backgroundTask.Wait(TimeSpan.FromSeconds(5)))
                            throw new TimeoutException(Resources.Error_TileServerDidNotRespondInTime);
                        buffer = backgroundTask.Result;

                        // Tile speichern
                        File.WriteAllBytes(fileName, buffer);

                        // Tile einlesen
                        var frozenImage = BitmapHelper.GetBitmapSourceFromFile(fileName);
                    }
                    catch (Exception exception)
                    {
                        testSucceeded = true;
                        Trace.WriteLine($"MapModeEditViewModel: Hintergrundebene im Test fehlgeschlagen: {exception}", "Error");
                        MessageDialog.Show(View, Resources.Error_TestingConfiguredMapModeFailed + "\n\n" + Klartext(exception));
                    }
                    finally
                    {
                        // Temporäre Datei löschen
                        if (File.Exists(fileName))
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches failures outside the per-layer blocks: reading the map center, finding
                // the mode, building the foreground URI, or creating the temporary file. When one
                // of these fails, neither download runs.
                testSucceeded = true;
                Trace.WriteLine($"MapModeEditViewModel.ExecuteRunTileServerUrlTestCommand failed: {exception}", "Error");
                MessageDialog.Show(View, Resources.Error_TestingConfiguredMapModeFailed + "\n" + Klartext(exception));
            }

            // Reached after every path. The flag is still false only when every attempted download
            // and image load finished without an exception.
            if (!testSucceeded)
            {
                MessageDialog.Show(View, Resources.Sucess_TestingConfiguredMapModeSucceeded);
            }
        }

        /// <summary>
        /// eine Exception im Klartext zurückgeben
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static string Klartext(Exception ex)
        {
            // intere Exceptions
            while (ex is AggregateException exception)
            {
                // Walks down chains of AggregateException, as produced by Task.Wait, to the first
                // exception that is not an aggregate or has no inner exception. For example, an
                // AggregateException wrapping a WebException yields the WebException's message,
                // not the generic aggregate text.
                if (exception.InnerException == null)
                    break;

                ex = exception.InnerException;
            }

            // Only the message is returned. The full exception, including its stack trace, goes to
            // Trace in the callers.
            return ex.Message;
        }

        private ICommand runTileServerUrlTestCommand;

        #endregion RunTileServerUrlTestCommand

        #region ShowOnlineHelpCommand

        /// <summary>
        /// Gets the ShowOnlineHelpCommand.
        /// </summary>
        public ICommand ShowOnlineHelpCommand
        {
            get
            {
                return showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(
                    () =>
                    {
                        ExecuteShowOnlineHelpCommand();
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        private void ExecuteShowOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.maps-help.example/custom-maps");
        }
        private ICommand showOnlineHelpCommand;

        #endregion ShowOnlineHelpCommand

        #region EditOfflineMapCommand

        /// <summary>
        /// Gets the EditOfflineMapCommand.
        /// </summary>
        public ICommand EditOfflineMapCommand
        {
            get
            {
                return editOfflineMapCommand ?? (editOfflineMapCommand = new CommandHandler(
                    () =>
                    {
                        ExecuteEditOfflineMapCommand();
                    },
                    () =>
                    {
                        // Editing offline maps is disabled while the application runs in offline
                        // mode. CanExecute is evaluated by the command handler, not inside
                        // ExecuteEditOfflineMapCommand.
                        return !MainViewModel.Current.IsOfflineModeActive;
                    }));
            }
        }

        /// <summary>
        /// Opens the offline maps window with this dialog's View passed as the window argument. Any
        /// exception is written to Trace and not shown to the user.
        /// </summary>
        private void ExecuteEditOfflineMapCommand()
        {
            try
            {
                var mainVM = MainViewModel.Current;
                if (mainVM == null) return;
                // A missing main view model returns silently on the line above, so the window is
                // only requested when the main window exists.
                mainVM.ShowOfflineMapsWindow(View);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MapModeEditViewModel.ExecuteEditOfflineMapCommand failed: {ex}", "Error");
            }
        }

        private ICommand editOfflineMapCommand;

        #endregion EditOfflineMapCommand
    }
}
