/*
 * Lists the GPX files found in the application's cache folder and lets the user filter and search
 * them. It can preview a whole file, or one of its tracks, routes or waypoints, on the main map,
 * and import files into the main view model's collections or its database. The loaded items live
 * in a lazily built collection whose shared WPF collection view filters by the selected type and
 * the search text. Every command reaches the map, the database and the progress display through
 * MainViewModel, so that reference must be set before any command runs. Pins added for a preview
 * are marked as preview items, so selection changes, refreshes, imports and closing can remove
 * them again.
 */
namespace DorsaTia.ViewModels
{
    using GalaSoft.MvvmLight.Messaging;
    using DorsaTia.Core.Gpx;
    using Microsoft.Maps.MapControl.WPF;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using DorsaTia.Commands;
    using DorsaTia.Contracts;
    using DorsaTia.CustomControls;
    using DorsaTia.DataModel;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Messages;
    using DorsaTia.Models;
    using DorsaTia.Properties;

    /// <summary>
    /// Implements IWindowPersistance only through the PersistanceName key at the end of the class;
    /// the rest is bindable state and commands for the cache explorer view.
    /// </summary>
    public class CacheExplorerViewModel : ViewModelBase, IWindowPersistance
    {
        #region Variables

        /// <summary>
        /// Filter choices shown in the view; built on the first read of CacheItemTypes.
        /// </summary>
        private ObservableCollection<CacheItemType> cacheItemTypes = null;
        private CacheItemType selectedCacheItemType = null;
        /// <summary>
        /// Default collection view over cacheItems; it stays null until CacheItems is first read,
        /// which is why OnPropertyChanged checks it before refreshing.
        /// </summary>
        private ICollectionView cacheItemsCollectionView = null;
        private ObservableCollection<CacheItemViewModel> cacheItems = null;
        private CacheItemViewModel selectedCacheItem = null;
        private bool isVisible = false;
        private bool isUndocked = false;
        private string searchParameters = null;
        private string statusBarInfo = null;
        private CacheSubItemInfo selectedSubItem = null;
        /// <summary>
        /// Each command field starts null and is filled on the first read of its property, so the
        /// view always binds to one cached CommandHandler per command.
        /// </summary>
        private ICommand refreshCommand = null;
        private ICommand previewCacheItemCommand = null;
        private ICommand editCacheItemCommand = null;
        private ICommand importCacheItemCommand = null;
        private ICommand importAllCacheItemsCommand = null;
        private ICommand importToDatabaseCommand = null;
        private ICommand importAllToDatabaseCommand = null;
        private ICommand importPOIsFromCacheItemsCommand = null;
        private ICommand deleteCacheItemCommand = null;
        private ICommand cleanUpCommand = null;
        private ICommand openCacheInExplorerCommand = null;
        private ICommand previewSubItemCommand = null;
        private ICommand startSearchCommand = null;
        private ICommand clearSearchCommand = null;
        private ICommand unDockCommand = null;
        private ICommand closeCommand = null;

        #endregion

        #region Constructor

        public CacheExplorerViewModel(MainViewModel mainViewModel)
        {
            // Stored first because everything else goes through the main view model, including the
            // preview cleanup that property changes trigger.
            this.MainViewModel = mainViewModel;

            // Selecting the first entry, the no-filter type, ensures the collection filter never
            // reads a null SelectedCacheItemType. At this point cacheItemsCollectionView is still
            // null, so the change notification does not try to refresh a view.
            this.SelectedCacheItemType = this.CacheItemTypes.First();
        }

        #endregion

        #region Presentation Properties

        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Attaches side effects to change notifications by property name, then passes every
        /// notification on to the base class.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (propertyName == "IsVisible")
            {
                // Loads the file list the first time the view is shown; later showings keep the
                // existing list, because a non-empty list skips the reload, until Refresh is used.
                if (this.IsVisible && this.CacheItems.IsNullOrEmpty())
                {
                    this.RefreshCacheItems();
                }
            }

            if (propertyName == "SelectedCacheItem")
            {
                // A new selection removes any pins left over from previewing the previous item.
                CleanupPreviewElements();
            }

            if (propertyName == "SelectedCacheItemType")
            {
                // The filter reads SelectedCacheItemType itself, so a refresh is enough to reapply
                // it; the null check covers changes made before CacheItems has ever been read.
                if (this.cacheItemsCollectionView != null)
                {
                    this.cacheItemsCollectionView.Refresh();
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Removes from the map every pushpin whose data context is a PoiViewModel marked
        /// IsPreviewItem; pins with any other data context are left in place.
        /// </summary>
        private void CleanupPreviewElements()
        {
            // Materialized with ToList so that the removals below do not change Map.Children while
            // it is being enumerated.
            List<Pushpin> previewItems = this.MainViewModel.Map.Children
               .OfType<Pushpin>().Where(p => (p.DataContext as PoiViewModel)?.IsPreviewItem ?? false).ToList();

            if (previewItems != null && previewItems.Any())
            {
                // Removal goes by GUID through the map helper rather than by removing the pushpin
                // objects directly.
                foreach (string guid in previewItems.Select(p => (p.DataContext as PoiViewModel).GUID))
                {
                    this.MainViewModel.Map.TryRemovePOIByGUID(guid);
                }
            }
        }

        /// <summary>
        /// Resolved through PathHelper on every read; nothing is cached here.
        /// </summary>
        public string CachePath
        {
            get
            {
                return PathHelper.GetGpxCache();
            }
        }

        /// <summary>
        /// Lazily built list of five filters; the no-filter entry must stay first because the
        /// constructor selects CacheItemTypes.First().
        /// </summary>
        public ObservableCollection<CacheItemType> CacheItemTypes
        {
            get
            {
                if (this.cacheItemTypes == null)
                {
                    this.cacheItemTypes = new ObservableCollection<CacheItemType>();
                    this.cacheItemTypes.Add(new CacheItemType() { Type = CacheItemTypeEnum.Undefined, Name = Resources.CacheItemType_NoFilter });
                    this.cacheItemTypes.Add(new CacheItemType() { Type = CacheItemTypeEnum.Track, Name = Resources.CacheItemType_TracksOnly });
                    this.cacheItemTypes.Add(new CacheItemType() { Type = CacheItemTypeEnum.Route, Name = Resources.CacheItemType_RoutesOnly });
                    this.cacheItemTypes.Add(new CacheItemType() { Type = CacheItemTypeEnum.Waypoint, Name = Resources.CacheItemType_WaypointsOnly });
                    this.cacheItemTypes.Add(new CacheItemType() { Type = CacheItemTypeEnum.RoutingOverlay, Name = Resources.CacheItemType_RoutingOverlaysOnly });
                }

                return this.cacheItemTypes;
            }
        }

        public CacheItemType SelectedCacheItemType
        {
            get
            {
                return this.selectedCacheItemType;
            }

            set
            {
                this.SetProperty(ref this.selectedCacheItemType, value);
            }
        }

        /// <summary>
        /// Creates the collection and its default view together on first access, so the filter is
        /// attached exactly once and every binding to this collection sees it.
        /// </summary>
        public ObservableCollection<CacheItemViewModel> CacheItems
        {
            get
            {
                if (this.cacheItems == null)
                {
                    this.cacheItems = new ObservableCollection<CacheItemViewModel>();

                    this.cacheItemsCollectionView = CollectionViewSource.GetDefaultView(this.cacheItems);
                    // The filter keeps an item when it has at least one element of the selected
                    // kind and, if search text is present, also matches that text. For example,
                    // with Routes only selected, an item with NumberOfRoutes 0 is hidden whatever
                    // the search text; with No filter selected, the default case leaves result
                    // true and only the search decides.
                    this.cacheItemsCollectionView.Filter = p =>
                    {
                        bool result = true;

                        CacheItemViewModel cacheItem = p as CacheItemViewModel;

                        switch (this.SelectedCacheItemType.Type)
                        {
                            case CacheItemTypeEnum.Track:
                                result = cacheItem.NumberOfTracks != 0 ? true : false;
                                break;

                            case CacheItemTypeEnum.Route:
                                result = cacheItem.NumberOfRoutes != 0 ? true : false;
                                break;

                            case CacheItemTypeEnum.Waypoint:
                                result = cacheItem.NumberOfWayPoints != 0 ? true : false;
                                break;

                            case CacheItemTypeEnum.RoutingOverlay:
                                result = cacheItem.NumberOfRoutingOverlays != 0 ? true : false;
                                break;

                            default:
                                break;
                        }

                        // The search is checked only for items that passed the type test; a null
                        // or empty SearchParameters lets all of them through.
                        if (result && !string.IsNullOrEmpty(this.SearchParameters))
                        {
                            if (!cacheItem.MatchesSearchParameters(this.SearchParameters))
                            {
                                result = false;
                            }
                        }

                        return result;
                    };
                }

                return this.cacheItems;
            }
        }

        /// <summary>
        /// A change here triggers the preview cleanup in OnPropertyChanged.
        /// </summary>
        public CacheItemViewModel SelectedCacheItem
        {
            get
            {
                return this.selectedCacheItem;
            }

            set
            {
                this.SetProperty(ref this.selectedCacheItem, value);
            }
        }

        /// <summary>
        /// Changes are handled in OnPropertyChanged, where becoming visible with an empty list
        /// triggers a load.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                this.SetProperty(ref this.isVisible, value);
            }
        }

        public bool IsUndocked
        {
            get
            {
                return this.isUndocked;
            }

            set
            {
                this.SetProperty(ref this.isUndocked, value);
            }
        }

        /// <summary>
        /// Setting this alone does not re-filter; the view is refreshed only by the search and
        /// clear-search commands.
        /// </summary>
        public string SearchParameters
        {
            get
            {
                return this.searchParameters;
            }

            set
            {
                this.SetProperty(ref this.searchParameters, value);
            }
        }

        public string StatusBarInfo
        {
            get
            {
                return this.statusBarInfo;
            }

            set
            {
                this.SetProperty(ref this.statusBarInfo, value);
            }
        }

        /// <summary>
        /// Used by the preview command to pick a single track or route out of a file that holds
        /// several.
        /// </summary>
        public CacheSubItemInfo SelectedSubItem
        {
            get
            {
                return this.selectedSubItem;
            }

            set
            {
                this.SetProperty(ref this.selectedSubItem, value);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return this.refreshCommand ?? (this.refreshCommand = new CommandHandler(() => this.ExecuteRefreshCommand(), () => true));
            }
        }

        /// <summary>
        /// A manual refresh reloads even when the list already has items, unlike showing the view.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            this.RefreshCacheItems();
        }

        /// <summary>
        /// Rebuilds CacheItems from the .gpx files directly in the cache folder, newest creation
        /// time first, and writes a summary to StatusBarInfo.
        /// </summary>
        private void RefreshCacheItems()
        {
            try
            {
                // Preview pins belong to items that are about to be discarded, so they are removed
                // before the list is cleared.
                CleanupPreviewElements();

                this.CacheItems.Clear();
                // The extension test lowercases the path, so ".GPX" and ".gpx" both match;
                // subfolders are not searched.
                List<string> cacheItems = Directory.EnumerateFiles(PathHelper.GetGpxCache()).Where(f => f.ToLowerInvariant().EndsWith(".gpx")).ToList();

                if (cacheItems.Any())
                {
                    ProgressInfoManager.Current.Open(this.MainViewModel.Parent, 0, cacheItems.Count, 0, Resources.Progress_ReadingCacheItems);

                    List<FileInfo> cacheItemFileInfos = new List<FileInfo>();
                    foreach (string cacheItem in cacheItems)
                    {
                        cacheItemFileInfos.Add(new FileInfo(cacheItem));
                    }

                    // Each step increments progress and then checks for cancellation, so a cancel
                    // leaves the list holding only the newer files read so far.
                    foreach (FileInfo cacheItemFile in cacheItemFileInfos.OrderByDescending(f => f.CreationTime))
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            break;
                        }

                        this.CacheItems.Add(new CacheItemViewModel(cacheItemFile));
                    }
                }

                // The totals sum over all loaded items, not only the filtered ones, and routing
                // overlays are not counted. With two files holding 3 and 1 tracks, the tracks
                // figure reads 4.
                this.StatusBarInfo = Resources.Text_LastRefresh + ": " + DateTime.Now.ToString("HH:mm:ss") + "   -   " + string.Format("{0}: {1}   -   ", Resources.Text_TracksFound, this.CacheItems.Sum(i => i.NumberOfTracks)) + string.Format("{0}: {1}   -   ", Resources.Text_RoutesFound, this.CacheItems.Sum(i => i.NumberOfRoutes)) + string.Format("{0}: {1}", Resources.Text_WaypointsFound, this.CacheItems.Sum(i => i.NumberOfWayPoints));
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteRefreshCommand failed: {0}", exc), "Error");
            }
            finally
            {
                // Closes the progress display whether the load finished, was cancelled or threw.
                ProgressInfoManager.Current.Close();
            }
        }

        public ICommand PreviewCacheItemCommand
        {
            get
            {
                // The command parameter is cast to CacheItemViewModel, so the view must pass the
                // item itself.
                return this.previewCacheItemCommand ?? (this.previewCacheItemCommand = new CommandHandler((cacheItem) => this.ExecutePreviewCacheItemCommand((CacheItemViewModel)cacheItem), () => true));
            }
        }

        /// <summary>
        /// Shows a single track, route or routing overlay from the file on the map without
        /// importing it into any collection.
        /// </summary>
        private void ExecutePreviewCacheItemCommand(CacheItemViewModel cacheItem)
        {
            try
            {
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 2, 1, Resources.Progress_PreparingPreview, 500);

                // A sub-item is used only when the file holds more than one track and route
                // combined and the selected sub-item belongs to this file. A file with one track
                // and one route, with its route selected, gives 2 > 1 and previews that route by
                // name; a file with a single track falls through to the else branch.
                if ((cacheItem.NumberOfTracks + cacheItem.NumberOfRoutes) > 1 && this.SelectedSubItem != null && cacheItem.SubItems.Contains(this.SelectedSubItem))
                {
                    if (this.SelectedSubItem.IsTrack)
                    {
                        List<GpxTrack> gpxTracks = GpxHelper.ReadGpxTracksFromGpxFile(cacheItem.FullName);
                        if (gpxTracks != null && gpxTracks.Any())
                        {
                            // First throws if no track bears the sub-item's name; the catch below
                            // traces the exception and no preview is shown.
                            TrackViewModel track = new TrackViewModel(gpxTracks.Where(t => t.Name == this.SelectedSubItem.Name).First());
                            if (track.IsValid)
                            {
                                this.MainViewModel.PreviewTrackOnMap(track);
                            }
                        }
                    }
                    else if (this.SelectedSubItem.IsRoute)
                    {
                        List<GpxRoute> gpxRoutes = GpxHelper.ReadGpxRoutesFromGpxFile(cacheItem.FullName);
                        if (gpxRoutes != null && gpxRoutes.Any())
                        {
                            RouteViewModel route = new RouteViewModel(gpxRoutes.Where(r => r.Name == this.SelectedSubItem.Name).First());
                            if (route.IsValid)
                            {
                                this.MainViewModel.PreviewRouteOnMap(route);
                            }
                        }
                    }
                }
                else
                {
                    // Falls back to the first track; routes are tried only when the file has no
                    // tracks.
                    List<GpxTrack> gpxTracks = GpxHelper.ReadGpxTracksFromGpxFile(cacheItem.FullName);
                    if (gpxTracks != null && gpxTracks.Any())
                    {
                        TrackViewModel track = new TrackViewModel(gpxTracks.First());
                        if (track.IsValid)
                        {
                            this.MainViewModel.PreviewTrackOnMap(track);
                        }
                    }
                    else
                    {
                        List<GpxRoute> gpxRoutes = GpxHelper.ReadGpxRoutesFromGpxFile(cacheItem.FullName);
                        // Any non-overlay route leads to a plain route preview of the first route;
                        // a file whose routes are all routing overlays is shown as a routing
                        // overlay instead.
                        if (gpxRoutes != null && gpxRoutes.Any(r => r.IsRoutingOverlay != true))
                        {
                            RouteViewModel route = new RouteViewModel(gpxRoutes.First());
                            if (route.IsValid)
                            {
                                this.MainViewModel.PreviewRouteOnMap(route);
                            }
                        }
                        else if (gpxRoutes != null && gpxRoutes.Any(r => r.IsRoutingOverlay == true))
                        {
                            this.MainViewModel.PreviewRoutingOverlayOnMap(new RoutingOverlayViewModel(gpxRoutes.First(), cacheItem.FullName, true));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecutePreviewCacheItemCommand failed: {0}", exc), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        public ICommand EditCacheItemCommand
        {
            get
            {
                return this.editCacheItemCommand ?? (this.editCacheItemCommand = new CommandHandler((cacheItem) => this.ExecuteEditCacheItemCommand((CacheItemViewModel)cacheItem), () => true));
            }
        }

        /// <summary>
        /// Opens the file in a separate editor process only if it still exists on disk; a failure
        /// to start the process is traced.
        /// </summary>
        private void ExecuteEditCacheItemCommand(CacheItemViewModel cacheItem)
        {
            try
            {
                if (File.Exists(cacheItem.FullName))
                {
                    Process.Start("notepad.exe", cacheItem.FullName);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteEditCacheItemCommand failed: {0}", exc), "Error");
            }
        }

        public ICommand ImportCacheItemCommand
        {
            get
            {
                return this.importCacheItemCommand ?? (this.importCacheItemCommand = new CommandHandler((cacheItem) => this.ExecuteImportCacheItemCommand((CacheItemViewModel)cacheItem), () => true));
            }
        }

        /// <summary>
        /// Because the method is async void, the command invocation returns at the first await, and
        /// the remaining steps run later on the captured context; exceptions are caught by the
        /// handler's own try.
        /// </summary>
        private async void ExecuteImportCacheItemCommand(CacheItemViewModel cacheItem)
        {
            // Captured before the try so the finally can restore the user's choice after it is
            // overridden below.
            WayPointImportOptionEnum importWayPointOption = (WayPointImportOptionEnum)Settings.Default.WayPointImportOption;

            try
            {
                this.CleanupPreviewElements();

                // Cleared before the reads so the check after the waypoint pass sees only this
                // file's waypoints.
                this.MainViewModel.TransientWayPointList.Clear();

                this.MainViewModel.TransientWayPointList.Clear();

                if (File.Exists(cacheItem.FullName))
                {
                    ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 2, 0, Resources.Progress_ImportActive, 500);

                    // Routing overlay files are handed to the routing overlay view model as a
                    // whole instead of being parsed into tracks and routes.
                    if (cacheItem.IsRoutingOverlay)
                    {
                        this.MainViewModel.RoutingOverlaysViewModel.AddRoutingOverlay(cacheItem.FullName);
                    }
                    else
                    {
                        ProgressInfoManager.Current.IncrementProgress();

                        // Forces AskUser for this import only; the finally
                        // block puts the user's setting back even when the import fails.
                        Settings.Default.WayPointImportOption = (int)WayPointImportOptionEnum.AskUser;

                        // Three passes read the same file for tracks, routes and waypoints into
                        // the main view model's collections.
                        await GpxHelper.ReadGpxFileAsync(cacheItem.FullName, this.MainViewModel.Tracks, this.MainViewModel.Routes, GpxDataTypeEnum.Track);
                        await GpxHelper.ReadGpxFileAsync(cacheItem.FullName, this.MainViewModel.Tracks, this.MainViewModel.Routes, GpxDataTypeEnum.Route);
                        await GpxHelper.ReadGpxFileAsync(cacheItem.FullName, this.MainViewModel.Tracks, this.MainViewModel.Routes, GpxDataTypeEnum.WayPoint);

                        // The file's POIs are passed to HandleImportOfEmbeddPOIs only when the
                        // transient waypoint list holds entries after the reads.
                        if (this.MainViewModel.TransientWayPointList.Any())
                        {
                            this.MainViewModel.HandleImportOfEmbeddPOIs(new string[] { cacheItem.FullName });
                        }
                    }

                    ProgressInfoManager.Current.IncrementProgress();
                    // Blocks the calling thread for half a second, with the progress display at
                    // its last step, before the finally closes it.
                    Thread.Sleep(500);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteImportCacheItemCommand failed: {0}", exc), "Error");
            }
            finally
            {
                Settings.Default.WayPointImportOption = (int)importWayPointOption;
                ProgressInfoManager.Current.Close();
            }
        }

        public ICommand ImportAllCacheItemsCommand
        {
            get
            {
                return this.importAllCacheItemsCommand ?? (this.importAllCacheItemsCommand = new CommandHandler(() => this.ExecuteImportAllCacheItemsCommand(), () => true));
            }
        }

        /// <summary>
        /// Imports every loaded item, not just the ones the filter shows, because it walks
        /// CacheItems rather than the collection view. The waypoint import option keeps the value
        /// the user set.
        /// </summary>
        private async void ExecuteImportAllCacheItemsCommand()
        {
            try
            {
                this.CleanupPreviewElements();

                this.MainViewModel.TransientWayPointList.Clear();

                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, cacheItems.Count + 1, 0, Resources.Progress_ImportActive);
                foreach (CacheItemViewModel cacheItem in this.CacheItems)
                {
                    // Cancellation is checked before and after each file's track and route import,
                    // so a cancel stops before that file's POIs are read.
                    ProgressInfoManager.Current.IncrementProgress();
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    await ImportTracksAndRoutesAsync(cacheItem, this.MainViewModel.Tracks, this.MainViewModel.Routes);
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    // Cleared for each item so that the check in ImportPOIsAsync sees only
                    // waypoints from the current file.
                    this.MainViewModel.TransientWayPointList.Clear();
                    await ImportPOIsAsync(cacheItem);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteImportAllCacheItemsCommand failed: {0}", exc), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        public ICommand ImportToDatabaseCommand
        {
            get
            {
                return this.importToDatabaseCommand ?? (this.importToDatabaseCommand = new CommandHandler((cacheItem) => this.ExecuteImportToDatabaseCommand((CacheItemViewModel)cacheItem), () => true));
            }
        }

        /// <summary>
        /// Imports one item's tracks and routes into the database and then offers its embedded
        /// POIs. The waypoint option is forced to AskUser meanwhile and restored in the finally.
        /// </summary>
        private async void ExecuteImportToDatabaseCommand(CacheItemViewModel cacheItem)
        {
            WayPointImportOptionEnum importWayPointOption = (WayPointImportOptionEnum)Settings.Default.WayPointImportOption;

            try
            {
                this.CleanupPreviewElements();

                this.MainViewModel.TransientWayPointList.Clear();

                Settings.Default.WayPointImportOption = (int)WayPointImportOptionEnum.AskUser;

                if (File.Exists(cacheItem.FullName))
                {
                    ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, 2, 1, Resources.Progress_ReadingCacheItems);

                    // Tracks, routes and POIs are imported one after another; each helper traces
                    // its own failures, so a failing step does not stop the later ones.
                    await ImportTracksIntoDBAsync(this.MainViewModel.DB, cacheItem);
                    await ImportRoutesIntoDBAsync(this.MainViewModel.DB, cacheItem);
                    await ImportPOIsAsync(cacheItem);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteImportToDatabaseCommand failed: {0}", exc), "Error");
            }
            finally
            {
                Settings.Default.WayPointImportOption = (int)importWayPointOption;
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Reads one cache file into the supplied track and route collections, or registers it as a
        /// routing overlay. The reader used depends on the creator string that
        /// GpxHelper.GetCreators returns for the file.
        /// </summary>
        private async Task ImportTracksAndRoutesAsync(CacheItemViewModel cacheItem, ObservableCollection<TrackViewModel> tracks, ObservableCollection<RouteViewModel> routes)
        {
            try
            {
                if (cacheItem.IsRoutingOverlay)
                {
                    this.MainViewModel.RoutingOverlaysViewModel.AddRoutingOverlay(cacheItem.FullName);
                }
                else
                {
                    TrackHelper trackHelper = new TrackHelper();

                    Dictionary<string, string> creators = GpxHelper.GetCreators(new string[] { cacheItem.FullName });

                    // Files whose creator starts with either of the two listed prefixes go through
                    // the split reader with all three flags set; every other file goes through the
                    // plain reader.
                    IEnumerable<string> fileNamesBMWMotorrad = creators.Where(c => c.Value.StartsWith("BMW Motorrad Navigator") || c.Value.StartsWith("BMW Motorrad Connected")).Select(c => c.Key);

                    if (fileNamesBMWMotorrad.Any())
                    {
                        await GpxHelper.ReadGpxFilesSplittedAsync(fileNamesBMWMotorrad.ToArray(), tracks, routes, GpxDataTypeEnum.Track, true, true, true);
                    }

                    // Because GetCreators receives a single file, at most one of the two branches
                    // gets it.
                    IEnumerable<string> fileNames = creators.Where(c => !c.Value.StartsWith("BMW Motorrad Navigator") && !c.Value.StartsWith("BMW Motorrad Connected")).Select(c => c.Key);
                    if (fileNames.Any())
                    {
                        await GpxHelper.ReadGpxFilesAsync(fileNames.ToArray(), tracks, routes, GpxDataTypeEnum.Track);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ImportTracks failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Reads the file's tracks into private collections, so nothing appears in the main track
        /// list. Only tracks whose identifier is not already stored are added to the database.
        /// </summary>
        private async Task ImportTracksIntoDBAsync(GpxDataModel db, CacheItemViewModel cacheItem)
        {
            try
            {
                TrackHelper trackHelper = new TrackHelper();
                ObservableCollection<TrackViewModel> tracks = new ObservableCollection<TrackViewModel>();
                ObservableCollection<RouteViewModel> routes = new ObservableCollection<RouteViewModel>();

                Dictionary<string, string> creators = GpxHelper.GetCreators(new string[] { cacheItem.FullName });

                IEnumerable<string> fileNamesBMWMotorrad = creators.Where(c => c.Value.StartsWith("BMW Motorrad Navigator") || c.Value.StartsWith("BMW Motorrad Connected")).Select(c => c.Key);

                if (fileNamesBMWMotorrad.Any())
                {
                    await GpxHelper.ReadGpxFilesSplittedAsync(fileNamesBMWMotorrad.ToArray(), tracks, routes, GpxDataTypeEnum.Track, true, true, true);
                }

                IEnumerable<string> fileNames = creators.Where(c => !c.Value.StartsWith("BMW Motorrad Navigator") && !c.Value.StartsWith("BMW Motorrad Connected")).Select(c => c.Key);
                if (fileNames.Any())
                {
                    await GpxHelper.ReadGpxFilesAsync(fileNames.ToArray(), tracks, routes, GpxDataTypeEnum.Track);
                }

                if (tracks?.Any() ?? false)
                {
                    foreach (TrackViewModel track in tracks)
                    {
                        // The identifier has to be computed before the duplicate check, since the
                        // check compares it with db.Tracks.
                        await track.UpdateIdentifier();

                        // A track whose identifier already exists is skipped, so importing the
                        // same file twice adds nothing the second time. Metrics are calculated
                        // only for tracks that will be stored.
                        if (!db.Tracks.Any(t => t.Identifier == track.Identifier))
                        {
                            await trackHelper.CalculateTrackMetricsAsync(this.MainViewModel.Parent, track);

                            this.MainViewModel.AddTrackToDatabaseCore(null, track);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ImportTracksIntoDB failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Route import is delegated to the database view model with this single file path; errors
        /// are traced and not rethrown, so the caller goes on.
        /// </summary>
        private async Task ImportRoutesIntoDBAsync(GpxDataModel db, CacheItemViewModel cacheItem)
        {
            try
            {
                await this.MainViewModel.DatabaseViewModel.ImportRoutesCoreAsync(new string[] { cacheItem.FullName }, true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ImportRoutesIntoDB failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Reads only waypoints, into throwaway collections, and uses the transient waypoint list
        /// on the main view model to see what was found. Callers clear that list beforehand so the
        /// check below reflects this file alone.
        /// </summary>
        private async Task ImportPOIsAsync(CacheItemViewModel cacheItem)
        {
            try
            {
                ObservableCollection<TrackViewModel> tracks = new ObservableCollection<TrackViewModel>();
                ObservableCollection<RouteViewModel> routes = new ObservableCollection<RouteViewModel>();

                await GpxHelper.ReadGpxFileAsync(cacheItem.FullName, tracks, routes, GpxDataTypeEnum.WayPoint);
                if (this.MainViewModel.TransientWayPointList.Any())
                {
                    this.MainViewModel.HandleImportOfEmbeddPOIs(new string[] { cacheItem.FullName });
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ImportPOIsIntoDB failed: {0}", exc), "Error");
            }
        }

        public ICommand ImportAllToDatabaseCommand
        {
            get
            {
                return this.importAllToDatabaseCommand ?? (this.importAllToDatabaseCommand = new CommandHandler(() => this.ExecuteImportAllToDatabaseCommand(), () => true));
            }
        }

        /// <summary>
        /// Imports all loaded items into the database in three full passes: tracks for every file,
        /// then routes, then POIs. Each pass increments progress once per file and stops at the
        /// first cancellation check that reports true.
        /// </summary>
        private async void ExecuteImportAllToDatabaseCommand()
        {
            WayPointImportOptionEnum importWayPointOption = (WayPointImportOptionEnum)Settings.Default.WayPointImportOption;

            try
            {
                // The progress range is ten steps per loaded file.
                int maxProgress = this.CacheItems.Count * 10;

                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, maxProgress, 0, Resources.Progress_ReadingCacheItems);
                this.CleanupPreviewElements();

                this.MainViewModel.TransientWayPointList.Clear();

                Settings.Default.WayPointImportOption = (int)WayPointImportOptionEnum.AskUser;

                foreach (CacheItemViewModel nextCacheItem in this.CacheItems)
                {
                    ProgressInfoManager.Current.IncrementProgress();
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    await this.ImportTracksIntoDBAsync(this.MainViewModel.DB, nextCacheItem);
                }

                foreach (CacheItemViewModel nextCacheItem in this.CacheItems)
                {
                    ProgressInfoManager.Current.IncrementProgress();
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    await this.ImportRoutesIntoDBAsync(this.MainViewModel.DB, nextCacheItem);
                }

                this.MainViewModel.TransientWayPointList.Clear();
                foreach (CacheItemViewModel nextCacheItem in this.CacheItems)
                {
                    ProgressInfoManager.Current.IncrementProgress();
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    // The list is cleared before each file, so when the loop ends it holds at most
                    // what the last file's waypoint pass left.
                    this.MainViewModel.TransientWayPointList.Clear();
                    await this.ImportPOIsAsync(nextCacheItem);
                }

                // Any remaining waypoints are handed over together with every loaded file path,
                // not only the last one.
                if (this.MainViewModel.TransientWayPointList.Any())
                {
                    this.MainViewModel.HandleImportOfEmbeddPOIs(this.CacheItems.Select(i => i.FullName).ToArray());
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteImportCacheItemCommand failed: {0}", exc), "Error");
            }
            finally
            {
                // Closes the progress display and then restores the waypoint option that was
                // replaced with AskUser.
                ProgressInfoManager.Current.Close();

                Settings.Default.WayPointImportOption = (int)importWayPointOption;
            }
        }

        public ICommand ImportPOIsFromCacheItemsCommand
        {
            get
            {
                return this.importPOIsFromCacheItemsCommand ?? (this.importPOIsFromCacheItemsCommand = new CommandHandler(() => this.ExecuteImportPOIsFromCacheItemsCommand(), () => true));
            }
        }

        /// <summary>
        /// Passes every loaded file path to GpxHelper together with the database, ignoring the
        /// filter; nothing happens when the list is empty.
        /// </summary>
        private void ExecuteImportPOIsFromCacheItemsCommand()
        {
            try
            {
                this.CleanupPreviewElements();

                if (this.CacheItems.Any())
                {
                    GpxHelper.ImportPOIsFromGpxFiles(this.MainViewModel.Parent, this.CacheItems.Select(i => i.FullName).ToList(), this.MainViewModel.DB, true);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteImportPOIsFromCacheItemsCommand failed: {0}", exc), "Error");
            }
        }

        public ICommand DeleteCacheItemCommand
        {
            get
            {
                return this.deleteCacheItemCommand ?? (this.deleteCacheItemCommand = new CommandHandler((cacheItem) => this.ExecuteDeleteCacheItemCommand((CacheItemViewModel)cacheItem), () => true));
            }
        }

        /// <summary>
        /// Deletes the file and then removes its entry. If the file is already gone, the entry
        /// stays; if deletion throws, the entry also stays and the error is traced.
        /// </summary>
        private void ExecuteDeleteCacheItemCommand(CacheItemViewModel cacheItem)
        {
            try
            {
                this.CleanupPreviewElements();

                if (File.Exists(cacheItem.FullName))
                {
                    File.Delete(cacheItem.FullName);

                    this.CacheItems.Remove(cacheItem);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteDeleteCacheItemCommand failed: {0}", exc), "Error");
            }
        }

        public ICommand CleanUpCommand
        {
            get
            {
                return this.cleanUpCommand ?? (this.cleanUpCommand = new CommandHandler(() => this.ExecuteCleanUpCommand(), () => true));
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes every .gpx file directly in the cache folder. The
        /// file list is read afresh from disk rather than taken from CacheItems.
        /// </summary>
        private void ExecuteCleanUpCommand()
        {
            try
            {
                this.CleanupPreviewElements();

                MessageBoxResult unlockResult = MessageBoxEx.Show(this.MainViewModel.Parent, Resources.Hint_GpxCleanup, Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (unlockResult == MessageBoxResult.Yes)
                {
                    List<string> cacheItems = Directory.EnumerateFiles(PathHelper.GetGpxCache()).Where(f => f.ToLowerInvariant().EndsWith(".gpx")).ToList();
                    foreach (string cacheItem in cacheItems)
                    {
                        if (File.Exists(cacheItem))
                        {
                            File.Delete(cacheItem);
                        }
                    }
                }

                // Reloads the list whether or not the user confirmed.
                this.RefreshCacheItems();
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteCleanUpCommand failed: {0}", exc), "Error");
            }
        }

        public ICommand OpenCacheInExplorerCommand
        {
            get
            {
                return this.openCacheInExplorerCommand ?? (this.openCacheInExplorerCommand = new CommandHandler(() => this.ExecuteOpenCacheInExplorerCommand(), () => true));
            }
        }

        /// <summary>
        /// Starts a process on the cache folder path, which the shell opens as a folder window.
        /// </summary>
        private void ExecuteOpenCacheInExplorerCommand()
        {
            Process.Start(PathHelper.GetGpxCache());
        }

        public ICommand PreviewSubItemCommand
        {
            get
            {
                return this.previewSubItemCommand ?? (this.previewSubItemCommand = new CommandHandler((subItem) => this.ExecutePreviewSubItemCommand((CacheSubItemInfo)subItem), () => true));
            }
        }

        /// <summary>
        /// Previews one track, one route or the waypoints of a file, finding the file by the
        /// sub-item's file name among the loaded items.
        /// </summary>
        private void ExecutePreviewSubItemCommand(CacheSubItemInfo subItem)
        {
            try
            {
                CacheItemViewModel cacheItem = this.CacheItems.FirstOrDefault(i => i.FileName == subItem.FileName);
                if (cacheItem != null)
                {
                    // Selecting the owning item also clears older preview pins through
                    // OnPropertyChanged when the selection actually changes.
                    this.SelectedCacheItem = cacheItem;
                }

                if (subItem.IsTrack)
                {
                    CacheItemViewModel tmpCacheItem = this.CacheItems.FirstOrDefault(i => i.FileName == subItem.FileName);
                    if (tmpCacheItem != null)
                    {
                        List<GpxTrack> gpxTracks = GpxHelper.ReadGpxTracksFromGpxFile(tmpCacheItem.FullName);
                        if (gpxTracks != null && gpxTracks.Any())
                        {
                            // The track is chosen by name; a missing name throws, and the empty
                            // catch ends the preview without any message.
                            TrackViewModel track = new TrackViewModel(gpxTracks.Where(t => t.Name == subItem.Name).First());
                            if (track.IsValid)
                            {
                                this.MainViewModel.PreviewTrackOnMap(track);
                            }
                        }
                    }
                }
                else if (subItem.IsRoute)
                {
                    CacheItemViewModel tmpCacheItem = this.CacheItems.FirstOrDefault(i => i.FileName == subItem.FileName);
                    if (tmpCacheItem != null)
                    {
                        List<GpxRoute> gpxRoutes = GpxHelper.ReadGpxRoutesFromGpxFile(tmpCacheItem.FullName);
                        if (gpxRoutes != null && gpxRoutes.Any())
                        {
                            RouteViewModel route = new RouteViewModel(gpxRoutes.Where(r => r.Name == subItem.Name).First());
                            if (route.IsValid)
                            {
                                this.MainViewModel.PreviewRouteOnMap(route);
                            }
                        }
                    }
                }
                else if (subItem.IsWayPoints)
                {
                    CacheItemViewModel tmpCacheItem = this.CacheItems.FirstOrDefault(i => i.FileName == subItem.FileName);
                    if (tmpCacheItem != null)
                    {
                        List<PoiViewModel> pois = GpxHelper.ReadPOIsFromGpxFile(tmpCacheItem.FullName);
                        if (pois != null && pois.Any())
                        {
                            foreach (var poi in pois)
                            {
                                // Marked as preview items so CleanupPreviewElements can find and
                                // remove these pins later.
                                poi.IsPreviewItem = true;
                                this.MainViewModel.Map.TryAddPOI(poi);
                            }

                            // Fits the map view to the POIs just added.
                            this.MainViewModel.SetMapBoundsToPOIs(pois);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public ICommand StartSearchCommand
        {
            get
            {
                return this.startSearchCommand ?? (this.startSearchCommand = new CommandHandler(() => this.ExecuteStartSearchCommand(), () => true));
            }
        }

        /// <summary>
        /// Re-runs the filter with the current search text and selected type.
        /// </summary>
        private void ExecuteStartSearchCommand()
        {
            try
            {
                this.CleanupPreviewElements();

                this.cacheItemsCollectionView.Refresh();
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteStartSearchCommand failed: {0}", exc), "Error");
            }
        }

        public ICommand ClearSearchCommand
        {
            get
            {
                return this.clearSearchCommand ?? (this.clearSearchCommand = new CommandHandler(() => this.ExecuteClearSearchCommand(), () => true));
            }
        }

        private void ExecuteClearSearchCommand()
        {
            try
            {
                CleanupPreviewElements();

                // A null search text makes the filter skip the search test, so after the refresh
                // only the type filter applies.
                this.SearchParameters = null;
                this.cacheItemsCollectionView.Refresh();
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("CacheExplorerViewModel.ExecuteClearSearchCommand failed: {0}", exc), "Error");
            }
        }

        public ICommand UnDockCommand
        {
            get
            {
                // Can execute only while the view is docked, judged from the backing field.
                return this.unDockCommand ?? (this.unDockCommand = new CommandHandler(() => this.ExecuteUnDockCommand(), () => !this.isUndocked));
            }
        }

        /// <summary>
        /// Closes the docked view first, then marks it undocked and sends an Undock message through
        /// the MVVM Light default messenger to any registered recipient. Errors are shown to the
        /// user in a message box.
        /// </summary>
        private void ExecuteUnDockCommand()
        {
            try
            {
                this.ExecuteCloseCommand();

                this.IsUndocked = true;
                Messenger.Default.Send<CacheExplorerViewMessage>(new CacheExplorerViewMessage(CacheExplorerViewMessage.ActionEnum.Undock));
            }
            catch (Exception excp)
            {
                MessageBoxEx.Show(excp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => true));
            }
        }

        /// <summary>
        /// Removes preview pins and clears both visibility flags; becoming invisible never triggers
        /// a reload.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            this.CleanupPreviewElements();

            this.MainViewModel.IsCacheExplorerViewActive = false;
            this.IsVisible = false;
        }

        #endregion

        #region IWindowPersistance

        /// <summary>
        /// Fixed name this view reports through IWindowPersistance.
        /// </summary>
        string IWindowPersistance.PersistanceName => "CacheExplorerWindowView";

        #endregion
    }
}
