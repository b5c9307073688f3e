using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.Services.HashTags;
using DorsaTia.App.Services.Pois;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.CacheExplorer
{
    /// <summary>
    /// View model of the cache explorer window. Lists all the GPX files found
    /// in the TD cache folder, presents preview (display the tracks, routes
    /// and waypoints on the map), import (into the main window) and database
    /// import commands.
    /// </summary>
    public partial class CacheExplorerViewModel : ViewModelBase, IDisposable
    {
        private readonly DatabaseChangeDebouncer _debouncer;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="main">the main window view model.</param>
        public CacheExplorerViewModel(MainWindowViewModel main)
        {
            Main = main;

            // Initialize the item type options - the index has to match CacheItemTypes.
            CacheItemTypes = new ObservableCollection<CacheItemTypeOption>
            {
                new CacheItemTypeOption(CacheItemTypeFilter.All, Loc.Instance["Ce_TypeNoFilter"]),
                new CacheItemTypeOption(CacheItemTypeFilter.Track, Loc.Instance["Ce_TypeTracksOnly"]),
                new CacheItemTypeOption(CacheItemTypeFilter.Route, Loc.Instance["Ce_TypeRoutesOnly"]),
                new CacheItemTypeOption(CacheItemTypeFilter.Waypoint, Loc.Instance["Ce_TypeWaypointsOnly"]),
                new CacheItemTypeOption(CacheItemTypeFilter.RoutingOverlay, Loc.Instance["Ce_TypeRoutingOverlaysOnly"]),
            };
            // The backing field is set directly so the change handler, which calls ApplyFilter,
            // does not run before the lists are ready.
            _selectedCacheItemType = CacheItemTypes[0];

            // The debouncer only refreshes the status bar while IsActive is true; database changes
            // that arrive while hidden stay pending until OnShown flushes them. 400 is passed as
            // the debounce delay.
            _debouncer = new DatabaseChangeDebouncer(main.Database, () => IsActive, RefreshStatusBar, 400);
        }

        /// <summary>
        /// The main window view model.
        /// </summary>
        public MainWindowViewModel Main { get; }

        /// <summary>
        /// True if this instance is visible - either as a dialog window replacing
        /// the main window's map, or detached in its own window. The status bar
        /// needs database change updates only then.
        /// </summary>
        public bool IsActive => Main.IsCacheExplorerViewActive || IsUndocked;

        /// <summary>
        /// Override of the cache folder. Null means the TD cache folder.
        /// </summary>
        public string CacheFolderOverride { get; set; }

        /// <summary>
        /// The cache folder - either the override, or the TD cache folder.
        /// </summary>
        public string CacheFolder => CacheFolderOverride ?? TdPaths.CacheFolder;

        private static System.Collections.Generic.IEnumerable<string> GpxFilesIn(string folder)
        {
            if (!Directory.Exists(folder))
            {
                // A missing folder reads as empty instead of throwing, so Refresh and CleanUp just
                // show an empty list.
                return System.Linq.Enumerable.Empty<string>();
            }
            // Only the top level is searched, and the extension test ignores case, so ".GPX" files
            // are listed too.
            return Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly)
                .Where(f => f.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The cache folder to display.
        /// </summary>
        public string CachePath => CacheFolder;

        /// <summary>
        /// All the cached items before filtering.
        /// </summary>
        private readonly ObservableCollection<CacheItemViewModel> _allItems = new ObservableCollection<CacheItemViewModel>();

        /// <summary>
        /// The cache item types to filter by.
        /// </summary>
        public ObservableCollection<CacheItemTypeOption> CacheItemTypes { get; }

        /// <summary>
        /// The cache items to display.
        /// </summary>
        public ObservableCollection<CacheItemViewModel> CacheItems { get; } = new ObservableCollection<CacheItemViewModel>();

        /// <summary>
        /// All the cache items currently loaded.
        /// </summary>
        public ObservableCollection<CacheItemViewModel> AllCacheItems => _allItems;

        /// <summary>
        /// The selected cache item.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSelectedCacheItem))]
        private CacheItemViewModel _selectedCacheItem;

        /// <summary>
        /// True if a cache item is selected - used to enable the item specific commands.
        /// </summary>
        public bool HasSelectedCacheItem => SelectedCacheItem != null;

        /// <summary>
        /// The item type filter selection.
        /// </summary>
        [ObservableProperty]
        private CacheItemTypeOption _selectedCacheItemType;

        /// <summary>
        /// The search parameters.
        /// </summary>
        [ObservableProperty]
        private string _searchParameters = string.Empty;

        /// <summary>
        /// The status bar info.
        /// </summary>
        [ObservableProperty]
        private string _statusBarInfo = string.Empty;

        /// <summary>
        /// The selected item inside a multi item cache file.
        /// </summary>
        [ObservableProperty]
        private CacheSubItemInfo _selectedSubItem;

        /// <summary>
        /// True if the view is currently undocked into its own window.
        /// </summary>
        [ObservableProperty]
        private bool _isUndocked;

        /// <summary>
        /// True if this view has already been shown once.
        /// </summary>
        private bool _shownOnce;

        /// <summary>
        /// Called when this view has just become visible.
        /// </summary>
        public virtual void OnShown()
        {
            // The first showing, or a showing with nothing loaded, needs a full disk read; later
            // showings keep the loaded list and only catch up on the status bar.
            if (!_shownOnce || _allItems.Count == 0)
            {
                _shownOnce = true;
                // Refresh already rewrites the status bar, so a pending debounced update is not
                // flushed here.
                Refresh();   // the initial table read happens here
                return;
            }

            // Catch up on the database changes that happened while hidden.
            _debouncer.FlushIfPending();
        }

        /// <summary>
        /// Asks the item commands to re-evaluate its execute state - used when a
        /// property they do not bind to has changed.
        /// </summary>
        private void NotifyItemCommands()
        {
            PreviewCacheItemCommand.NotifyCanExecuteChanged();
            EditCacheItemCommand.NotifyCanExecuteChanged();
            ImportCacheItemCommand.NotifyCanExecuteChanged();
            ImportToDatabaseCommand.NotifyCanExecuteChanged();
            DeleteCacheItemCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Reloads the cache list.
        /// </summary>
        [RelayCommand]
        public void Refresh()
        {
            try
            {
                ClearPreview();
                _allItems.Clear();

                var files = GpxFilesIn(CacheFolder)
                    .Select(f => new FileInfo(f))
                    .ToList();

                if (files.Count > 0)
                {
                    var progress = ProgressInfoManager.Current.Open(Loc.Instance["Ce_ProgressReadingCacheItems"], 0, files.Count, 0, "Refresh");
                    try
                    {
                        int counter = 0;
                        // Files are listed newest first by creation time; cancelling stops the
                        // loop, so the list holds only the newest files read so far.
                        foreach (var file in files.OrderByDescending(f => f.CreationTime))
                        {
                            ProgressInfoManager.Current.Report(++counter, progress);
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                break;
                            }
                            _allItems.Add(new CacheItemViewModel(file));
                        }
                    }
                    finally
                    {
                        ProgressInfoManager.Current.Close(progress);
                    }
                }

                // The filter runs even after a cancel or an empty folder, so the displayed list
                // always mirrors the loaded one.
                ApplyFilter();
                RefreshStatusBar();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"CacheExplorerViewModel.Refresh failed: {ex}");
                StatusBarInfo = ex.Message;
            }
        }

        /// <summary>
        /// Fills the displayed items from the loaded ones, using the selected
        /// type filter and the search parameters.
        /// </summary>
        private void ApplyFilter()
        {
            // The selection is kept before the clear, because clearing the bound list can reset
            // SelectedCacheItem; it is restored only when the item still passes the filter.
            var selected = SelectedCacheItem;
            CacheItems.Clear();

            CacheItemTypeFilter typeFilter = SelectedCacheItemType?.Type ?? CacheItemTypeFilter.All;
            foreach (var item in _allItems)
            {
                if (item.MatchesTypeFilter(typeFilter) && item.MatchesSearchParameters(SearchParameters))
                {
                    CacheItems.Add(item);
                }
            }

            // An item that no longer matches the filter stays unselected, which disables the item
            // commands through OnSelectedCacheItemChanged.
            if (selected != null && CacheItems.Contains(selected))
            {
                SelectedCacheItem = selected;
            }
        }

        /// <summary>
        /// Updates the status bar with the totals of the loaded items and the
        /// last refresh time.
        /// </summary>
        private void RefreshStatusBar()
        {
            // The totals cover all loaded items, not only the filtered ones, so the counts do not
            // change with the type or search filter.
            StatusBarInfo = $"{Loc.Instance["Ce_LastRefresh"]}: {DateTime.Now.ToString("T", CultureInfo.CurrentCulture)}" +
                            $"   -   {Loc.Instance["Ce_TracksFound"]}: {_allItems.Sum(i => i.NumberOfTracks)}" +
                            $"   -   {Loc.Instance["Ce_RoutesFound"]}: {_allItems.Sum(i => i.NumberOfRoutes)}" +
                            $"   -   {Loc.Instance["Ce_WaypointsFound"]}: {_allItems.Sum(i => i.NumberOfWayPoints)}";
        }

        /// <summary>
        /// Filters the list by the search parameters.
        /// </summary>
        [RelayCommand]
        private void StartSearch()
        {
            ClearPreview();
            ApplyFilter();
        }

        /// <summary>
        /// Clears the search parameters and refreshes the list.
        /// </summary>
        [RelayCommand]
        private void ClearSearch()
        {
            ClearPreview();
            SearchParameters = string.Empty;
            ApplyFilter();
        }

        /// <summary>
        /// Can execute filter for item specific commands.
        /// </summary>
        private bool HasItem(CacheItemViewModel item)
        {
            // The command parameter wins; the selection is only the fallback, the same order the
            // command bodies use.
            return (item ?? SelectedCacheItem) != null;
        }

        /// <summary>
        /// Clears the preview display.
        /// </summary>
        private void ClearPreview()
        {
            Main.RemovePreviewPoisFromMap();
            Main.SetCloudPreview();
        }

        /// <summary>
        /// Displays the selected item in the GPX Cloud layer.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasItem))]
        private async Task PreviewCacheItem(CacheItemViewModel item)
        {
            if (item == null)
            {
                item = SelectedCacheItem;
            }

            if (item == null)
            {
                return;
            }

            try
            {
                if (!File.Exists(item.FullName))
                {
                    return;
                }

                // A sub item is previewed only when it belongs to this file; a stale selection
                // left from another file falls through to the whole file preview.
                if (item.HasMultipleItems && SelectedSubItem != null && item.SubItems.Contains(SelectedSubItem))
                {
                    await PreviewSubItem(SelectedSubItem);
                    return;
                }

                ClearPreview();

                // Tracks, routes and overlays all share one line preview; waypoints are shown on
                // top of it, so a mixed file shows both.
                if (item.NumberOfTracks > 0 || item.NumberOfRoutes > 0 || item.NumberOfRoutingOverlays > 0)
                {
                    PreviewFirstLine(item.FullName);
                }

                if (item.NumberOfWayPoints > 0)
                {
                    PreviewWayPoints(item);
                }
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.Preview", ex);
            }
        }

        /// <summary>
        /// Reads the tracks and routes of the file and displays the first track,
        /// or failing that the first non routing overlay route.
        /// </summary>
        /// <param name="file">the absolute path of the file.</param>
        private void PreviewFirstLine(string file)
        {
            var (tracks, routes) = ReadTracksAndRoutes(file);
            string fileName = System.IO.Path.GetFileName(file);

            if (tracks.Count > 0)
            {
                Main.SetCloudPreview(track: tracks[0], fileName: fileName);
                return;
            }

            // A route that is not a routing overlay is preferred; a null flag counts as not an
            // overlay. If all routes are overlays the first one is shown.
            var route = routes.FirstOrDefault(r => !r.IsRoutingOverlay.GetValueOrDefault()) ?? routes.FirstOrDefault();
            if (route != null)
            {
                Main.SetCloudPreview(route: route, fileName: fileName);
            }
        }

        /// <summary>
        /// Displays the selected item of a multi item file.
        /// </summary>
        [RelayCommand]
        private async Task PreviewSubItem(CacheSubItemInfo subItem)
        {
            if (subItem == null)
            {
                return;
            }

            try
            {
                // The path match ignores case so the owning file is found the same way GpxFilesIn
                // matched it.
                var item = _allItems.FirstOrDefault(i => string.Equals(i.FullName, subItem.FullName, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    SelectedCacheItem = item;
                }

                // Waypoint sub items skip ClearPreview, so any line preview already shown stays on
                // the map with the points.
                if (subItem.IsWayPoints)
                {
                    if (item != null)
                    {
                        PreviewWayPoints(item);
                    }
                    return;
                }

                ClearPreview();

                var (tracks, routes) = ReadTracksAndRoutes(subItem.FullName);
                if (subItem.IsTrack)
                {
                    // A name match is preferred; with no match, or duplicate names, the first
                    // track is used. Route sub items follow the same rule.
                    var track = tracks.FirstOrDefault(x => x.Name == subItem.Name) ?? tracks.FirstOrDefault();
                    if (track != null)
                    {
                        Main.SetCloudPreview(track: track, fileName: subItem.FileName);
                    }
                }
                else
                {
                    var route = routes.FirstOrDefault(x => x.Name == subItem.Name) ?? routes.FirstOrDefault();
                    if (route != null)
                    {
                        Main.SetCloudPreview(route: route, fileName: subItem.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.PreviewSubItem", ex);
            }
        }

        /// <summary>
        /// Displays the selected items entire waypoint set.
        /// </summary>
        private void PreviewWayPoints(CacheItemViewModel item)
        {
            // Points without a location are dropped; the preview needs at least one, since the map
            // is centred on the plain average of their coordinates.
            var pois = GpxPoiMapper.ReadWayPoints(item.FullName)
                .Select(wp => GpxPoiMapper.ToPoi(wp))
                .Where(p => p.HasLocation)
                .ToList();

            if (pois.Count == 0)
            {
                return;
            }

            Main.AddPoisToMap(pois, true);
            // The centre is the arithmetic mean, for example points at latitudes 10 and 20 centre
            // at 15.
            Main.CenterMapAt(pois.Average(p => p.Latitude.Value), pois.Average(p => p.Longitude.Value));
        }

        /// <summary>
        /// Reads all the tracks and routes of the file.
        /// </summary>
        private static (List<GpxTrack> Tracks, List<GpxRoute> Routes) ReadTracksAndRoutes(string file)
        {
            var tracks = new List<GpxTrack>();
            var routes = new List<GpxRoute>();
            using (FileStream stream = File.OpenRead(file))
            using (var reader = new GpxReader(stream))
            {
                while (reader.Read())
                {
                    if (reader.ObjectType == GpxObjectType.Track && reader.Track != null)
                    {
                        tracks.Add(reader.Track);
                    }
                    else if (reader.ObjectType == GpxObjectType.Route && reader.Route != null)
                    {
                        routes.Add(reader.Route);
                    }
                }
            }
            return (tracks, routes);
        }

        /// <summary>
        /// Hook for opening a text file - null means the platform service.
        /// </summary>
        public Action<string> OpenTextFileHandler { get; set; }

        /// <summary>
        /// Opens the selected item as a text file.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasItem))]
        private async Task EditCacheItem(CacheItemViewModel item)
        {
            if (item == null)
            {
                item = SelectedCacheItem;
            }

            if (item == null)
            {
                return;
            }

            try
            {
                if (!File.Exists(item.FullName))
                {
                    return;
                }

                (OpenTextFileHandler ?? new Action<string>(Plattform().OpenTextFile)).Invoke(item.FullName);
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.Edit", ex);
            }
        }

        /// <summary>
        /// The platform service.
        /// </summary>
        private static IPlatformService Plattform()
        {
            // Without a registered service a desktop platform service is built on each call.
            return App.Services?.GetService(typeof(IPlatformService)) as IPlatformService ?? new DesktopPlatformService();
        }

        /// <summary>
        /// Imports the selected item into the main window - track / route into the
        /// GPX layer, waypoints as POIs.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasItem))]
        private async Task ImportCacheItem(CacheItemViewModel item)
        {
            if (item == null)
            {
                item = SelectedCacheItem;
            }

            if (item == null)
            {
                return;
            }

            try
            {
                ClearPreview();
                ImportIntoMainWindow(item);
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.Import", ex);
            }
        }

        /// <summary>
        /// Displays the item content in the main window.
        /// </summary>
        private void ImportIntoMainWindow(CacheItemViewModel item)
        {
            if (!File.Exists(item.FullName))
            {
                return;
            }

            // Lines and waypoints are loaded independently, so a file with both lands in the GPX
            // layer and as POIs.
            if (item.NumberOfTracks > 0 || item.NumberOfRoutes > 0 || item.NumberOfRoutingOverlays > 0)
            {
                Main.LoadGpxFromFile(item.FullName);
            }

            if (item.NumberOfWayPoints > 0)
            {
                var pois = GpxPoiMapper.ReadWayPoints(item.FullName)
                    .Select(wp => GpxPoiMapper.ToPoi(wp, db: Main.Database))
                    .Where(p => p.HasLocation)
                    .ToList();

                Main.AddPoisToMap(pois, false);
            }
        }

        /// <summary>
        /// Displays all the items content in the main window.
        /// </summary>
        [RelayCommand]
        private async Task ImportAllCacheItems()
        {
            // A snapshot is iterated because importing can change the displayed list; only the
            // filtered items are imported.
            var snapshot = CacheItems.ToList();
            if (snapshot.Count == 0)
            {
                return;
            }

            string progress = ProgressInfoManager.Current.Open(Loc.Instance["Ce_ProgressImportActive"], 0, snapshot.Count, 0, "ImportAllCacheItems");
            try
            {
                ClearPreview();
                int counter = 0;
                foreach (var item in snapshot)
                {
                    ProgressInfoManager.Current.Report(++counter, progress);
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                    ImportIntoMainWindow(item);
                }
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.ImportAll", ex);
            }
            finally
            {
                // The progress is closed even after an error or a cancel.
                await ProgressInfoManager.Current.CloseAsync(progress);
            }
        }

        /// <summary>
        /// Imports the selected item into the database - tracks, routes and routing
        /// overlays into the GPX tables, waypoints as POIs.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasItem))]
        private async Task ImportToDatabase(CacheItemViewModel item)
        {
            if (item == null)
            {
                item = SelectedCacheItem;
            }

            if (item == null || Main.Database == null || Main.GpxDatabase == null)
            {
                return;
            }

            try
            {
                ClearPreview();
                // The three flags are passed the same way as in ImportAllToDatabase so single and
                // bulk imports behave alike.
                var (tracks, routes, routingOverlays) = Main.GpxDatabase.AddGpxFile(item.FullName, true, true, true);
                int waypoints = ImportPoisFromFile(item.FullName);

                await Main.RequestMessageAsync(Loc.Instance.Format("Ce_ImportedToDatabase", tracks, routes, waypoints, routingOverlays), Loc.Instance["Ce_Title"], MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.ImportToDatabase", ex);
            }
        }

        /// <summary>
        /// Imports all the items into the database.
        /// </summary>
        [RelayCommand]
        private async Task ImportAllToDatabase()
        {
            var snapshot = CacheItems.ToList();
            if (snapshot.Count == 0 || Main.Database == null || Main.GpxDatabase == null)
            {
                return;
            }

            // The totals outlive the try block, so after a failure or a cancel the message still
            // reports the files imported before it stopped.
            string progress = ProgressInfoManager.Current.Open(Loc.Instance["Ce_ProgressReadingCacheItems"], 0, snapshot.Count, 0, "ImportAllToDatabase");
            int totalRoutes = 0;
            int totalTracks = 0;
            int totalWaypoints = 0;
            int totalRoutingOverlays = 0;
            try
            {
                ClearPreview();
                int counter = 0;
                foreach (var item in snapshot)
                {
                    ProgressInfoManager.Current.Report(++counter, progress);
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }
                    var (tracks, routes, routingOverlays) = Main.GpxDatabase.AddGpxFile(item.FullName, true, true, true);
                    totalRoutes += routes;
                    totalTracks += tracks;
                    totalRoutingOverlays += routingOverlays;
                    totalWaypoints += ImportPoisFromFile(item.FullName);
                }
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.ImportAllToDatabase", ex);
            }
            finally
            {
                await ProgressInfoManager.Current.CloseAsync(progress);
            }

            // This message appears even after an error report, showing the partial totals.
            await Main.RequestMessageAsync(Loc.Instance.Format("Ce_ImportedToDatabase", totalTracks, totalRoutes, totalWaypoints, totalRoutingOverlays), Loc.Instance["Ce_Title"], MessageBoxIcon.Information);
        }

        /// <summary>
        /// Imports the waypoints of the GPX file as POIs, skipping the ones whose
        /// GUID is already in the table or already taken by the same file.
        /// </summary>
        /// <param name="gpxFile">the absolute path of the GPX file.</param>
        /// <returns>the number of POIs inserted.</returns>
        public int ImportPoisFromFile(string gpxFile)
        {
            var db = Main.Database;
            if (db == null || !File.Exists(gpxFile))
            {
                return 0;
            }

            var waypoints = GpxPoiMapper.ReadWayPoints(gpxFile);
            if (waypoints.Count == 0)
            {
                return 0;
            }

            var newPois = new List<POI>();
            foreach (var wp in waypoints)
            {
                var poi = GpxPoiMapper.ToPoi(wp, db);
                // A POI is kept only when it has a location, its GUID is not in the table, and it
                // is not already taken earlier in this file; the in file check ignores case.
                if (poi.HasLocation && !db.Pois.ExistsByGuid(poi.GUID)
                    && !newPois.Any(f => string.Equals(f.GUID, poi.GUID, StringComparison.OrdinalIgnoreCase)))
                {
                    newPois.Add(poi);
                }
            }

            // InsertMany is skipped for an empty batch, and its result is returned as the inserted
            // count.
            return newPois.Count == 0 ? 0 : db.Pois.InsertMany(newPois);
        }

        /// <summary>
        /// Deletes the selected cache file.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasItem))]
        private async Task DeleteCacheItem(CacheItemViewModel item)
        {
            if (item == null)
            {
                item = SelectedCacheItem;
            }

            if (item == null)
            {
                return;
            }

            // Confirmation happens before the try, so a declined or failed dialog changes nothing.
            bool confirmed = await Main.RequestConfirmAsync(Loc.Instance.Format("Ce_QuestionDeleteFile", item.FileName), Loc.Instance["Ht_Warning"]);
            if (!confirmed)
            {
                return;
            }

            try
            {
                ClearPreview();
                // A file already gone from disk is still dropped from both lists, keeping the list
                // in step with the folder.
                if (File.Exists(item.FullName))
                {
                    File.Delete(item.FullName);
                }

                _allItems.Remove(item);
                CacheItems.Remove(item);
                // Removing from the bound list may already clear the selection; the check avoids a
                // second change notice.
                if (SelectedCacheItem == item)
                {
                    SelectedCacheItem = null;
                }

                RefreshStatusBar();
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.Delete", ex);
            }
        }

        /// <summary>
        /// Deletes all the cache files.
        /// </summary>
        [RelayCommand]
        private async Task CleanUp()
        {
            bool confirmed = await Main.RequestConfirmAsync(Loc.Instance["Ce_HintCacheCleanup"], Loc.Instance["Ht_Warning"]);
            if (!confirmed)
            {
                return;
            }

            try
            {
                ClearPreview();
                int counter = 0;
                // The file list is materialised first so the folder is not enumerated while files
                // are being deleted.
                var files = GpxFilesIn(CacheFolder).ToList();
                foreach (var file in files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        counter++;
                    }
                }

                // Refresh rewrites the status bar, so the cleanup count is prefixed after it, not
                // before.
                Refresh();
                StatusBarInfo = Loc.Instance.Format("Ce_CleanupFinished", counter) + "   -   " + StatusBarInfo;
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.CleanUp", ex);
            }
        }

        /// <summary>
        /// Opens the cache folder with the system explorer.
        /// </summary>
        [RelayCommand]
        private async Task OpenCacheInExplorer()
        {
            try
            {
                // This always opens the TD cache folder, even when CacheFolderOverride is set.
                Plattform().OpenFile(TdPaths.CacheFolder);
            }
            catch (Exception ex)
            {
                await ReportAsync("CacheExplorerViewModel.OpenCacheInExplorer", ex);
            }
        }

        /// <summary>
        /// Undocking is allowed only while docked.
        /// </summary>
        private bool CanUndock()
        {
            return !IsUndocked;
        }

        /// <summary>
        /// Moves the view out of the main window into its own window.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanUndock))]
        private void UnDock()
        {
            // The docked view is hidden before IsUndocked is set, so IsActive stays true through
            // the switch and the new window is requested last.
            Main.HideCacheExplorerView();
            IsUndocked = true;
            Main.RequestUndockCacheExplorer();
        }

        /// <summary>
        /// Called when the undocked window has been closed.
        /// </summary>
        public void OnUndockedWindowClosed()
        {
            IsUndocked = false;
            ClearPreview();
        }

        /// <summary>
        /// Closes the view and restores the main window.
        /// </summary>
        [RelayCommand]
        private void Close()
        {
            ClearPreview();
            if (IsUndocked)
            {
                // Clearing IsUndocked alone is the close step here; the undocked window itself is
                // not closed in this method.
                IsUndocked = false;
            }
            else
            {
                Main.HideCacheExplorerView();
            }
        }

        /// <summary>
        /// Shows the exception into the main window and the debug log.
        /// </summary>
        private async Task ReportAsync(string where, Exception ex)
        {
            DebugLog.Write($"{where} failed: {ex}");
            await Main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
        }

        /// <summary>
        /// Disposes the managed resources.
        /// </summary>
        public void Dispose()
        {
            _debouncer.Dispose();
        }

        /// <summary>
        /// Removes the preview POIs from the map and notifies the item commands
        /// about the changed selection.
        /// </summary>
        partial void OnSelectedCacheItemChanged(CacheItemViewModel value)
        {
            // Only the preview POIs are removed; the cloud line preview stays until another
            // preview or ClearPreview.
            Main.RemovePreviewPoisFromMap();
            NotifyItemCommands();
        }

        /// <summary>
        /// Re-applies the filter when the type filter changes.
        /// </summary>
        partial void OnSelectedCacheItemTypeChanged(CacheItemTypeOption value)
        {
            ApplyFilter();
        }

        /// <summary>
        /// Re-evaluates the UnDock command when the docked state changes.
        /// </summary>
        partial void OnIsUndockedChanged(bool value)
        {
            // The generated command cannot see IsUndocked changes on its own, so its CanUndock
            // state is refreshed here.
            UnDockCommand.NotifyCanExecuteChanged();
        }
    }
}
