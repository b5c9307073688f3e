/*
 * Backs the offline map dialog: it edits the tile server settings held by MapModeViewModel and
 * downloads map tiles for the visible area into a cache folder. The constructor copies the main
 * map's view and the current settings into its own properties. The OnPropertyChanged override
 * writes edits to the scheme, user agent and API key straight back to that settings object.
 * StartDownloadCommand walks zoom levels from 0 up to the chosen quality and works out the tile
 * columns and rows covering the CustomMap's bounding rectangle. It hands each tile to
 * DownloadTile, which builds the URL and cache path and fetches only tiles not yet on disk.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Maps.MapControl.WPF.Core;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DorsaTia.Commands;
using System.Diagnostics;
using DorsaTia.Views;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.Models;
using DorsaTia.Managers;
using System.IO;
using DorsaTia.MapTileSystem;
using DorsaTia.CustomControls;

namespace DorsaTia.ViewModels
{
    public class MapOfflineModeEditViewModel : ViewModelBase
    {
        #region Public Properties

        public Action CloseAction { get; set; }
        public Action CancelAction { get; set; }

        public MapModeViewModel MapModeViewModel { get; }
        public MainViewModel MainViewModel { get; }
        /// <summary>
        /// We need to store it here to make it accessible from its view.
        /// Otherwise the view doesn't know it.
        /// </summary>
        public CredentialsProvider CredentialsProvider
        {
            get => credentialsProvider;
            set => SetProperty(ref credentialsProvider, value);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Both arguments and mainViewModel.Map must be non-null. The dialog map starts at the main
        /// map's center and zoom, read once here; later moves of the main map are not followed.
        /// </summary>
        public MapOfflineModeEditViewModel(MapModeViewModel mapModeViewModel, MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            this.MapModeViewModel = mapModeViewModel;

            MapCenter = MainViewModel.Map.Center;
            MapZoomLevel = MainViewModel.Map.ZoomLevel;

            // CacheFolderPath is copied like the others, but the override below never writes it
            // back, so an edit to it stays in this view model.
            TileServerUriScheme = mapModeViewModel.Settings.UriFormat;
            CacheFolderPath = mapModeViewModel.Settings.CacheFolderPath;
            UserAgent = mapModeViewModel.Settings.UserAgent;
            ApiKey = mapModeViewModel.Settings.ApiKey;
        }
        #endregion

        #region OnPropertyChanged
        /// <summary>
        /// Edits reach MapModeViewModel.Settings as soon as the change is announced, not only on
        /// commit. Commit just saves them, and cancel does not restore the earlier values. The base
        /// call comes last, so listeners already see the updated settings.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(TileServerUriScheme))
            {
                MapModeViewModel.Settings.UriFormat = TileServerUriScheme;
            }
            if (propertyName == nameof(UserAgent))
            {
                MapModeViewModel.Settings.UserAgent = UserAgent;
            }
            if (propertyName == nameof(ApiKey))
            {
                MapModeViewModel.Settings.ApiKey = ApiKey;
            }

            base.OnPropertyChanged(propertyName);
        }
        #endregion

        #region Properties
        private CredentialsProvider credentialsProvider;

        public CustomMap CustomMap
        {
            get => customMap;
            set => SetProperty(ref customMap, value);
        }
        private CustomMap customMap;

        public Location MapCenter
        {
            get => mapCenter;
            set => SetProperty(ref mapCenter, value);
        }
        private Location mapCenter;

        public double MapZoomLevel
        {
            get => mapZoomLevel;
            set => SetProperty(ref mapZoomLevel, value);
        }
        private double mapZoomLevel;

        public LocationRect MapBoundingRectangle
        {
            get => mapBoundingRectangle;
            set => SetProperty(ref mapBoundingRectangle, value);
        }
        private LocationRect mapBoundingRectangle;

        public string TileServerUriScheme
        {
            get => tileServerUriScheme;
            set => SetProperty(ref tileServerUriScheme, value);
        }
        private string tileServerUriScheme;

        public string CacheFolderPath
        {
            get => cacheFolderPath;
            set => SetProperty(ref cacheFolderPath, value);
        }
        private string cacheFolderPath;

        /// <summary>
        /// Auswählbare Qualitäten.
        /// </summary>
        public Dictionary<OfflineMapQualityEnum, string> OfflineMapDownloadQualityList
        {
            get
            {
                // Built once on first read: the keys are the quality levels offered, the values
                // their display texts from resources.
                if (offlineMapDownloadQualityList == null)
                {
                    offlineMapDownloadQualityList = new Dictionary<OfflineMapQualityEnum, string>
                    {
                        { OfflineMapQualityEnum.Low, Resources.OfflineMapQuality_Low },
                        { OfflineMapQualityEnum.Medium, Resources.OfflineMapQuality_Medium },
                        { OfflineMapQualityEnum.High, Resources.OfflineMapQuality_High },
                        { OfflineMapQualityEnum.Higher, Resources.OfflineMapQuality_Higher },
                        { OfflineMapQualityEnum.SuperHigh, Resources.OfflineMapQuality_SuperHigh }
                    };
                }
                return offlineMapDownloadQualityList;
            }
        }
        private Dictionary<OfflineMapQualityEnum, string> offlineMapDownloadQualityList;

        /// <summary>
        /// Stored in the application settings as an int; the setter writes and notifies only when
        /// the value actually changes. Its integer value is also the highest zoom level that gets
        /// downloaded.
        /// </summary>
        public OfflineMapQualityEnum OfflineMapDownloadQuality
        {
            get => (OfflineMapQualityEnum)Settings.Default.OfflineMapDownloadQuality;
            set
            {
                if (Settings.Default.OfflineMapDownloadQuality != (int)value)
                {
                    Settings.Default.OfflineMapDownloadQuality = (int)value; OnPropertyChanged();
                }
            }
        }

        public string UserAgent
        {
            get => userAgent;
            set => SetProperty(ref userAgent, value);
        }
        private string userAgent;

        public string ApiKey
        {
            get => apiKey;
            set => SetProperty(ref apiKey, value);
        }
        private string apiKey;
        #endregion

        #region ShowTileHelpCommand
        public ICommand ShowTileHelpCommand => showTileHelpCommand ?? (showTileHelpCommand = new CommandHandler(() => ExecuteShowTileHelpCommand(), () => true));

        private void ExecuteShowTileHelpCommand()
        {
            // Opens an external help page through the shell.
            Process.Start("https://openglobus.org/examples/examples/canvasTiles/canvasTiles.html");
        }
        private ICommand showTileHelpCommand;
        #endregion

        #region BrowseTileServerCommand
        public ICommand BrowseCacheFolderPathCommand => browseCacheFolderPathCommand ?? (browseCacheFolderPathCommand = new CommandHandler(() => ExecuteBrowseCacheFolderPathCommand(), () => true));

        private void ExecuteBrowseCacheFolderPathCommand()
        {
            // The path goes straight to Process.Start with no try, so any exception reaches the
            // command caller.
            Process.Start(CacheFolderPath);
        }
        private ICommand browseCacheFolderPathCommand;
        #endregion

        #region CommitChangesCommand
        /// <summary>
        /// Save current settings
        /// </summary>
        public ICommand CommitChangesCommand => commitChangesCommand ?? (commitChangesCommand = new CommandHandler(() => ExecuteCommitChangesCommand(), () => true));

        private void ExecuteCommitChangesCommand()
        {
            // Settings are saved before the dialog closes; CloseAction must have been set by the
            // view.
            MapModeViewModel.SaveSettings();
            CloseAction();
        }
        private ICommand commitChangesCommand;
        #endregion

        #region CancelChangesCommand
        /// <summary>
        /// Cancel / Close dialog
        /// </summary>
        public ICommand CancelChangesCommand => cancelChangesCommand ?? (cancelChangesCommand = new CommandHandler(() => ExecuteCancelChangesCommand(), () => true));

        private void ExecuteCancelChangesCommand()
        {
            // No settings are touched here; edits that OnPropertyChanged already pushed into
            // MapModeViewModel.Settings stay there.
            CancelAction();
        }
        private ICommand cancelChangesCommand;
        #endregion

        #region StartDownloadCommand
        /// <summary>
        /// Download map tile pictures to the designates folder
        /// </summary>
        public ICommand StartDownloadCommand => startDownloadCommand ?? (startDownloadCommand = new CommandHandler(() => ExecuteStartDownloadCommand(), () => true));

        private void ExecuteStartDownloadCommand()
        {
            // Without a scheme no tile URL can be built, so the user is told and nothing starts.
            if (string.IsNullOrEmpty(TileServerUriScheme))
            {
                MessageDialog.Show(Resources.Message_PleaseEnterAValidTileServerUriScheme);
                return;
            }

            try
            {
                // CustomMap must have been assigned by the view. If it is null, this throws, the
                // catch traces it, and finally still calls Close although Open was never reached.
                LocationRect locationRect = CustomMap.BoundingRectangle;
                // The levels run from 0 to the quality's integer value inclusive; for example, a
                // value of 3 gives 0, 1, 2 and 3, four passes.
                List<int> zoomLevels = Enumerable.Range(0, (int)OfflineMapDownloadQuality + 1).ToList();

                // Text suffixes cycled per tile, so the progress line keeps changing while the
                // reported value, zoomLevel, stays the same.
                List<string> states = new List<string> { ".", "..", "...", "....", ".....", "......", ".......", "........", "........", ".........." };
                int stateIndex = 0;

                // The range is 0 to the number of levels. Progress is reported as the current zoom
                // level, so the bar moves once per level, not once per tile.
                ProgressInfoManager.Current.Open(View, 0, zoomLevels.Count, 0, string.Empty);
                foreach (int zoomLevel in zoomLevels)
                {
                    int tileSize = 256;
                    //-- Center
                    TileMath.PositionToTileXY(locationRect.Center.GetLonLatArray(), zoomLevel, tileSize, out int x0, out int y0);

                    //-- Corners
                    TileMath.PositionToTileXY(locationRect.Northwest.GetLonLatArray(), zoomLevel, tileSize, out int x1, out int y1);
                    // The northwest corner gives the first column and row, the northeast corner
                    // the last column, and the southwest corner the last row.
                    TileMath.PositionToTileXY(locationRect.Northeast.GetLonLatArray(), zoomLevel, tileSize, out int x2, out int y2);
                    TileMath.PositionToTileXY(locationRect.Southwest.GetLonLatArray(), zoomLevel, tileSize, out int x3, out int y3);
                    TileMath.PositionToTileXY(locationRect.Southeast.GetLonLatArray(), zoomLevel, tileSize, out int x4, out int y4);

                    // Both ranges are inclusive: x1 = 4 and x2 = 6 give columns 4, 5 and 6, and y1
                    // = 10 and y3 = 11 give rows 10 and 11, six tiles in all. If x2 were below x1,
                    // the count would be negative and Enumerable.Range would throw, ending the
                    // whole download through the catch.
                    List<int> xValues = Enumerable.Range(x1, 1 + x2 - x1).ToList();
                    List<int> yValues = Enumerable.Range(y1, 1 + y3 - y1).ToList();

                    foreach (int x in xValues)
                    {
                        foreach (int y in yValues)
                        {
                            // Incremented before use and wrapped at the list length, so with ten
                            // suffixes the index runs 1 to 9, then 0, 1 and on.
                            stateIndex++;
                            if (stateIndex == states.Count())
                                stateIndex = 0;

                            //-- show progress
                            string state = $"{Resources.Progress_DownloadingMapTiles} {zoomLevel}/{(int)OfflineMapDownloadQuality} {states[stateIndex]}";
                            ProgressInfoManager.Current.ReportProgress(state, zoomLevel);
                            // Checked once per tile before its download; returning here still runs
                            // finally, which closes the progress window.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                                return;

                            DownloadTile(x, y, zoomLevel);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapOfflineModeEditViewModel.ExecuteStartDownloadCommand failed: {exc}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Fetches one tile (column x, row y, zoom z) into the cache unless a file for it already
        /// exists. Every failure is traced, never thrown, so one bad tile does not stop the
        /// caller's loop. Placeholders are replaced ignoring case: the scheme
        /// "tiles/{z}/{x}/{y}.png" with x 5, y 3 and z 4 gives "tiles/4/5/3.png".
        /// </summary>
        private void DownloadTile(int x, int y, int z)
        {
            try
            {
                //-- Prepare url
                string url = TileServerUriScheme
                    .Replace("{x}", x.ToString(), StringComparison.OrdinalIgnoreCase)
                    .Replace("{y}", y.ToString(), StringComparison.OrdinalIgnoreCase)
                    .Replace("{z}", z.ToString(), StringComparison.OrdinalIgnoreCase);

                // A quadkey replaces the x/y/z text; it is built from the original scheme with a
                // case-sensitive match, so the quadkey placeholder must be written in lowercase.
                if (TileServerUriScheme.Contains("{quadkey}"))
                {
                    string quadKey = TileMath.TileXYToQuadKey(x, y, z);
                    // An empty quadkey skips this tile without any trace entry.
                    if (string.IsNullOrEmpty(quadKey))
                        return;
                    url = TileServerUriScheme
                        .Replace("{quadkey}", quadKey);
                }

                //-- Prepare cacheFileName
                Uri uri = new Uri(url);
                // The finished URL must be absolute, or new Uri throws and the catch traces it.
                // The cache name is derived from the URI and CacheFolderPath.
                string cacheFileName = TileCacheFilenameParser.GetCacheFileName(uri, CacheFolderPath);
                // Forward slashes become backslashes, so the name forms a Windows path.
                cacheFileName = cacheFileName.Replace("/", "\\");

                TileDownloadItem tileDownloadItem = new TileDownloadItem(uri, cacheFileName);
                // An existing cache file counts as done, so running the download again fetches
                // only the missing tiles.
                if (File.Exists(tileDownloadItem.Filename))
                {
                    tileDownloadItem.Status = TileDownloadItem.StatusEnum.FinishedSuccessFully;
                    return;
                }

                //-- Download file if file doesn't exist
                TileLoader.DownloadBitmap(tileDownloadItem, false);
                // A failed tile is traced as a warning with its URI path and error, and the caller
                // moves on to the next tile.
                if (tileDownloadItem.Status != TileDownloadItem.StatusEnum.FinishedSuccessFully)
                {
                    Trace.WriteLine($"MapOfflineModeEditViewModel.DownloadTile failed: {tileDownloadItem.Uri.AbsolutePath} - {tileDownloadItem.Error}", "Warning");
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapOfflineModeEditViewModel.DownloadTile failed: {exc}", "Error");
            }
        }
        private ICommand startDownloadCommand;
        #endregion

        #region ShowOnlineHelpCommand
        public ICommand ShowOnlineHelpCommand => showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => true));

        private void ExecuteShowOnlineHelpCommand()
        {
            // Opens the offline-mode help topic through HelpManager.
            HelpManager.DisplayHelpTopic(@"https://www.route-help.example/offline-modus");
        }
        private ICommand showOnlineHelpCommand;
        #endregion
    }
}
