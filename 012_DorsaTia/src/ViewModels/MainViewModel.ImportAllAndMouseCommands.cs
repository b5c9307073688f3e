/*
 * Imports the contents of a synchronization folder into the running application and exposes
 * command properties for popups, list sorting and mouse input on the map. The import picks a
 * folder if the stored one is missing, asks for options, and then works through fixed subfolders:
 * Database, Tracks, Routes, POIs, Icons, RoutingProfiles, Garage, RoutingOverlays and
 * ExportRouteSettings. Each step is gated by a flag in Settings.Default and advances the shared
 * ProgressInfoManager.Current dialog, whose cancellation request is polled between steps. Imported
 * data goes into the DB context and into the Tracks, Routes and POIs collections shown on Map. The
 * commands are created lazily, cached, and some are disabled while other modes are active.
 */
namespace DorsaTia.ViewModels
{
    using Microsoft.Maps.MapControl.WPF;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using DorsaTia.Commands;
    using DorsaTia.Contracts;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Properties;
    using DorsaTia.Views;
    using ImportOptionsDialog = DorsaTia.Views.ImportOptionsDialog;

    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Private methods

        /// <summary>
        /// Executes the core logic of importing all data from the specified synchronization directory.
        /// This method imports POI types and categories (if enabled), tracks, routes and POIs from GPX files
        /// into the database, active tracks, routes and POIs from GPX files, icons, routing profiles, garage,
        /// routing overlays and export settings, with progress reporting and error handling.
        /// </summary>
        private async void ExecuteImportAllCoreAsync()
        {
            // The finally block runs on every return path, including the early returns made before
            // the progress dialog is opened. Any exception from any step ends the whole import, is
            // logged, and is reported as finished with errors.
            try
            {
                // Folder selection.
                if (!Directory.Exists(Settings.Default.SynchronizeAllDirectory))
                {
                    // The picker appears only when the stored synchronization directory does not
                    // exist; otherwise the stored path is used without asking.
                    CommonOpenFileDialog dialog = new CommonOpenFileDialog
                    {
                        Title = Resources.Text_SelectFolder,
                        IsFolderPicker = true,
                        InitialDirectory = ApplicationName
                    };

                    // Cancelling the picker leaves the stored setting unchanged and imports
                    // nothing.
                    if (CommonDialogHelper.ShowDialog(dialog) == CommonFileDialogResult.Ok)
                    {
                        // The chosen path is checked again before it is stored, so a nonexistent
                        // selection ends the import.
                        if (!Directory.Exists(dialog.FileName))
                        {
                            return;
                        }

                        // Storing the path here means the next import skips the picker while the
                        // folder still exists.
                        Settings.Default.SynchronizeAllDirectory = dialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                }

                // These four DirectoryInfo objects are built without checking that the folders
                // exist. EnumerateFiles on a missing folder throws DirectoryNotFoundException, so
                // an enabled step whose subfolder is absent ends the import in the catch block.
                DirectoryInfo databaseDir = new DirectoryInfo(Path.Combine(Settings.Default.SynchronizeAllDirectory, "Database"));
                DirectoryInfo tracksExportDir = new DirectoryInfo(Path.Combine(Settings.Default.SynchronizeAllDirectory, "Tracks"));
                DirectoryInfo routesExportDir = new DirectoryInfo(Path.Combine(Settings.Default.SynchronizeAllDirectory, "Routes"));
                DirectoryInfo poisExportDir = new DirectoryInfo(Path.Combine(Settings.Default.SynchronizeAllDirectory, "POIs"));

                // Check if the synchronization directory is empty.
                // Empty directories would cause unnecessary import processing.
                if (!Directory.GetFileSystemEntries(Settings.Default.SynchronizeAllDirectory).Any())
                {
                    // An empty root folder stops the import before the options dialog and the
                    // progress dialog are shown.
                    MessageDialog.Show(Parent, Resources.Hint_ExecuteImportDirectoryEmpty);
                    return;
                }

                // The import flags below are read from Settings.Default only after this dialog has
                // closed.
                ImportOptionsDialogViewModel importOptionsDialogViewModel = new ImportOptionsDialogViewModel();
                ImportOptionsDialog importOptionsDialog = new ImportOptionsDialog { Owner = Parent, DataContext = importOptionsDialogViewModel };
                // ShowDialog returns a nullable bool, and GetValueOrDefault turns null into false,
                // so any close other than a confirmation ends the import.
                if (!importOptionsDialog.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                // The progress dialog is opened only after every early exit that needs no progress
                // display.
                ProgressInfoManager.Current.Open(Parent, 0, 17, 0, Resources.Progress_ImportActive);

                // -------------------------------------------------------------------------------------

                FileInfo[]? databasePOITypeFileInfos = null;
                // POI types and categories are imported when either POI flag is set, and before
                // any of the GPX steps that add POIs.
                FileInfo[]? databasePOICategoryFileInfos = null;
                if (Settings.Default.IsImportActivePOIsEnabled || Settings.Default.IsImportDatabasePOIsEnabled)
                {
                    // The POI layer is made visible whenever either POI flag is set, even if no
                    // matching files are found.
                    IsPOIsVisible = true;

                    // Files are matched by suffix without regard to case, so "Shops.poitype"
                    // matches. Where never returns null, so the null check only guards an empty
                    // result. The bar advances only when matching files exist.
                    databasePOITypeFileInfos = databaseDir.EnumerateFiles().Where(f => f.Name.EndsWith(".POIType", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
                    if (databasePOITypeFileInfos != null && databasePOITypeFileInfos.Any())
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        // Cancellation is checked before a step starts; a step that is already
                        // running is not interrupted by these checks.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        // All matching file paths are passed in one call together with the DB
                        // context.
                        DatabaseViewModel.ImportPOITypes(databasePOITypeFileInfos.Select(f => f.FullName).ToArray(), DB);
                    }

                    // Categories follow the same pattern as types, with the ".POICategory" suffix.
                    databasePOICategoryFileInfos = databaseDir.EnumerateFiles().Where(f => f.Name.EndsWith(".POICategory", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
                    if (databasePOICategoryFileInfos != null && databasePOICategoryFileInfos.Any())
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        DatabaseViewModel.ImportPOICategories(databasePOICategoryFileInfos.Select(f => f.FullName).ToArray(), DB);
                    }
                }

                // The suffix "gpx" has no leading dot, so a name such as "trip.gpx" matches, and
                // so would any name ending in those three letters. The same GPX list feeds the
                // database track, route and POI steps.
                FileInfo[]? gpxFileInfos = databaseDir.EnumerateFiles().Where(f => f.Name.EndsWith("gpx", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
                if (gpxFileInfos != null && gpxFileInfos.Any())
                {
                    // Each of the three database steps checks its own flag, so any mix of tracks,
                    // routes and POIs can be taken from the same files.
                    if (Settings.Default.IsImportDatabaseTracksEnabled)
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        // Import tracks from GPS files into the database.
                        await DatabaseViewModel.ImportTracksCoreAsync(gpxFileInfos.Select(f => f.FullName).ToArray(), true);
                    }

                    // Routes are read from the same GPX paths as the tracks above.
                    if (Settings.Default.IsImportDatabaseRoutesEnabled)
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        // Import routes from GPS files into the database.
                        await DatabaseViewModel.ImportRoutesCoreAsync(gpxFileInfos.Select(f => f.FullName).ToArray(), true);
                    }

                    // Unlike the two steps above, this call is synchronous and takes a List and
                    // the parent window.
                    if (Settings.Default.IsImportDatabasePOIsEnabled)
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        // The GPX path list is rebuilt as a List because this helper takes a List
                        // rather than an array.
                        GpxHelper.ImportPOIsFromGpxFiles(Parent, gpxFileInfos.Select(f => f.FullName).ToList(), DB, true);
                    }
                }

                // The bar advances once for the whole active-tracks step, whatever the file count.
                // Cancellation is then checked after each file instead of before the step.
                if (Settings.Default.IsImportActiveTracksEnabled)
                {
                    // This increment runs before the Tracks folder is enumerated, so it counts
                    // even when the folder holds no GPX files.
                    ProgressInfoManager.Current.IncrementProgress();

                    // Searches for GPX tracks in 'tracksExportDir'.
                    FileInfo[]? trackFileInfos = tracksExportDir.EnumerateFiles().Where(f => f.Name.EndsWith("gpx", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
                    if (trackFileInfos != null && trackFileInfos.Any())
                    {
                        // Selects track -> gpx files.
                        foreach (string? trackFileInfo in trackFileInfos.Select(f => f.FullName))
                        {
                            // Each file is copied into the GPX cache under a unique name.
                            // File.Copy without the overwrite flag throws if the target exists,
                            // and the unique name keeps an existing cache file from being
                            // replaced.
                            string? fileName = FileHelper.GetUniqueFilename(Path.Combine(PathHelper.GetGpxCache(), Path.GetFileName(trackFileInfo)));
                            File.Copy(trackFileInfo, fileName);

                            // Gets GpxTrackViewModels from the track file.
                            List<TrackViewModel>? tracks = await GpxHelper.ReadTracksFromGpxFileAsync(fileName);
                            // The tracks are read from the cache copy, not from the
                            // synchronization folder.
                            if (tracks != null && tracks.Any())
                            {
                                // Before importing active tracks, update the GUIDs of existing tracks.
                                // Important for the display of synchronized files in the preview:
                                // This way, all GUIDs are up to date.
                                foreach (TrackViewModel t in Tracks.ToList()) { await t.UpdateIdentifier(); }

                                // Check if any tracks exits before importing
                                foreach (TrackViewModel? track in tracks)
                                {
                                    // Update the GUID of the current track.
                                    await track.UpdateIdentifier();
                                    // A track is added only when no track already in Tracks has
                                    // the same Identifier, so importing the same file twice adds
                                    // nothing the second time.
                                    if (!Tracks.Any(t => t.Identifier == track.Identifier))
                                    {
                                        // Ensure no overlap with existing colors.
                                        track.Color = ColorHelper.GetColor(Tracks.Count);
                                        // The color is chosen from the count before the add. With
                                        // three tracks loaded, the new one gets the color for
                                        // index 3.
                                        Tracks.Add(track);
                                    }
                                }
                            }

                            // The check comes after a file is fully processed, so a cancellation
                            // keeps every track already added.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                    }
                }

                // Active routes mirror the active-tracks step: one increment, a copy into the GPX
                // cache, and a duplicate check by Identifier.
                if (Settings.Default.IsImportActiveRoutesEnabled)
                {
                    // This increment runs before the Routes folder is enumerated, so it counts
                    // even when no route files are found.
                    ProgressInfoManager.Current.IncrementProgress();

                    // Searches for GPX routes in 'routesExportDir'.
                    FileInfo[]? routeFileInfos = routesExportDir.EnumerateFiles().Where(f => f.Name.EndsWith("gpx", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
                    if (routeFileInfos is not null && routeFileInfos.Length != 0)
                    {
                        // Selects route -> gpx files.
                        foreach (string? routeFileInfo in routeFileInfos.Select(f => f.FullName))
                        {
                            // A unique cache name is needed here too, because File.Copy without
                            // overwrite fails on an existing target.
                            string? fileName = FileHelper.GetUniqueFilename(Path.Combine(PathHelper.GetGpxCache(), Path.GetFileName(routeFileInfo)));
                            File.Copy(routeFileInfo, fileName);

                            // Gets GpxRouteViewModels from the route file.
                            List<RouteViewModel>? routes = await GpxHelper.ReadRoutesFromGpxFileAsync(fileName);
                            // Existing routes get fresh identifiers before the comparison, so the
                            // comparison uses current values on both sides.
                            if (routes is not null && routes.Count != 0)
                            {
                                // Before importing active routes, update the GUID of existing routes.
                                // Important for the display of synchronized files in the preview:
                                // This way, all GUIDs are up to date.
                                Routes.ToList().ForEach(t => t.UpdateIdentifier());

                                // Check if the routes already exist before importing them.
                                foreach (RouteViewModel? route in routes)
                                {
                                    // The incoming route gets its identifier before the check, so
                                    // both sides of the comparison are computed the same way.
                                    route.UpdateIdentifier();
                                    if (!Routes.Any(t => t.Identifier == route.Identifier))
                                    {
                                        // The new route's color is chosen from the routes
                                        // currently in Routes.
                                        route.Color = ColorHelper.GetNewRouteColor(Routes);
                                        Routes.Add(route);
                                    }
                                }
                            }

                            // The check runs after each file, so routes from files already read
                            // remain loaded.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                    }
                }

                // Active POI files are read in place from the POIs folder and are not copied into
                // the GPX cache.
                if (Settings.Default.IsImportActivePOIsEnabled)
                {
                    ProgressInfoManager.Current.IncrementProgress();

                    // Unlike the track and route steps, no cancellation check runs inside this
                    // step's loop.
                    FileInfo[]? poiFileInfos = poisExportDir.EnumerateFiles().Where(f => f.Name.EndsWith("gpx", StringComparison.InvariantCultureIgnoreCase))?.ToArray();
                    if (poiFileInfos != null && poiFileInfos.Any())
                    {
                        // Selects POI -> gpx files.
                        foreach (string poiFileInfo in poiFileInfos.Select(f => f.FullName))
                        {
                            // Reading here is synchronous and returns PoiViewModel objects for one
                            // file.
                            List<PoiViewModel> pois = GpxHelper.ReadPOIsFromGpxFile(poiFileInfo);
                            if (pois != null && pois.Any())
                            {
                                foreach (PoiViewModel poi in pois)
                                {
                                    // The database duplicate check needs an exact match of name,
                                    // latitude and longitude. A new POI is written to DB, while a
                                    // match takes over the existing record's GUID.
                                    if (!DB.POIs.Any(p => p.Name == poi.Name && p.Latitude == poi.Location.Latitude && p.Longitude == poi.Location.Longitude))
                                    {
                                        POIHelper.ImportPOI(poi, DB);
                                    }
                                    else
                                    {
                                        // First finds a row here because the same predicate
                                        // matched in the check above.
                                        poi.GUID = DB.POIs.First(p => p.Name == poi.Name && p.Latitude == poi.Location.Latitude && p.Longitude == poi.Location.Longitude).GUID;
                                    }

                                    // The map check uses IsMatch on locations instead of exact
                                    // equality. A POI already shown with the same name is not
                                    // drawn twice, but its database handling above still runs.
                                    if (!POIs.Any(p => p.Name == poi.Name && poi.Location.IsMatch(p.Location)))
                                    {
                                        // The pushpin is created before the POI is added to the
                                        // collection and to the map.
                                        poi.CreatePushPin(Parent);
                                        POIs.Add(poi);
                                        Map.TryAddPOI(poi);
                                    }

                                    // Synchronizes possible attachments, if there are any, and if they don't exist already.
                                    if (!string.IsNullOrEmpty(poi.Attachment) && !DatabaseFileHelper.Exists(DatabaseFileKind.POI, poi.Attachment))
                                    {
                                        // The attachment is looked up beside the GPX file it came
                                        // from, using the converted attachment value as a relative
                                        // name.
                                        string? sourceFilePath = Path.Combine(Path.GetDirectoryName(poiFileInfo), DatabaseFileHelper.ToAttachmentValue(poi.Attachment));
                                        // A missing source file is skipped without an error, and
                                        // the POI is still imported.
                                        if (File.Exists(sourceFilePath))
                                        {
                                            string? destinationFilePath = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.Attachment);
                                            // The copy overwrites any file already at the
                                            // destination path for the new attachment.
                                            File.Copy(sourceFilePath, destinationFilePath, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // -------------------------------------------------------------------------------------

                ProgressInfoManager.Current.IncrementProgress();
                // The increment before each of these five steps is unconditional, so they advance
                // the bar even when their flag is off.
                if (Settings.Default.IsImportIconsEnabled)
                {
                    // Each remaining step builds a fixed subfolder name under the synchronization
                    // root and hands it to the owning component's ImportAll.
                    string iconsDir = Path.Combine(Settings.Default.SynchronizeAllDirectory, "Icons");

                    // Synchronizes Icons.
                    POIIconManager.Current.ImportAll(iconsDir);
                }

                // Routing profiles are imported from the "RoutingProfiles" subfolder by the
                // routing profiles view model.
                ProgressInfoManager.Current.IncrementProgress();
                if (Settings.Default.IsImportRoutingProfilesEnabled)
                {
                    string routingProfilesDir = Path.Combine(Settings.Default.SynchronizeAllDirectory, "RoutingProfiles");

                    // Synchronizes Routing Profiles.
                    RoutingOptionsViewModel.RoutingProfilesViewModel.ImportAll(routingProfilesDir);
                }

                // The garage is imported from the "Garage" subfolder by the garage view model.
                ProgressInfoManager.Current.IncrementProgress();
                if (Settings.Default.IsImportGarageEnabled)
                {
                    string garageDir = Path.Combine(Settings.Default.SynchronizeAllDirectory, "Garage");

                    // Synchronizes Garage.
                    RoutingOptionsViewModel.GarageViewModel.ImportAll(garageDir);
                }

                // Routing overlays are imported from the "RoutingOverlays" subfolder.
                ProgressInfoManager.Current.IncrementProgress();
                if (Settings.Default.IsImportRoutingOverlaysEnabled)
                {
                    string routingOverlaysDir = Path.Combine(Settings.Default.SynchronizeAllDirectory, "RoutingOverlays");

                    // Synchronizes Routing Overlays.
                    RoutingOverlaysViewModel.ImportAll(routingOverlaysDir);
                }

                // Export route settings are imported from the "ExportRouteSettings" subfolder.
                ProgressInfoManager.Current.IncrementProgress();
                if (Settings.Default.IsImportExportSettingsEnabled)
                {
                    string exportRouteSettingsDir = Path.Combine(Settings.Default.SynchronizeAllDirectory, "ExportRouteSettings");

                    // Synchronizes ExportRouteSettings.
                    ExportRouteOptionsViewModel.ImportAll(exportRouteSettingsDir);
                }

                // -------------------------------------------------------------------------------------

                ProgressInfoManager.Current.IncrementProgress();

                // Hint: WE DON'T IMPORT THE REPORTS HERE.
                ShowInteractionNotification(Resources.Text_Success, Resources.Text_ImportFinished, Resources.Text_NoErrors);
            }
            catch (Exception ex)
            {
                // The full exception, including its stack trace, goes to Trace with the "Error"
                // category.
                Trace.WriteLine($"MainViewModel.ExecuteImportAllCommand failed: {ex}", "Error");
                // The failure path reuses the success title and text and differs only in the
                // with-errors message.
                ShowInteractionNotification(Resources.Text_Success, Resources.Text_ImportFinished, Resources.Text_WithErrors);
            }
            finally
            {
                // The progress dialog is closed here on success, failure, cancellation and every
                // early return.
                ProgressInfoManager.Current.Close();
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the command to open the Garage popup.
        /// </summary>
        public ICommand OpenGaragePopupCommand
        {
            // The handler is created on first access and cached in the backing field by ??=, so
            // bindings always get the same instance.
            get
            {
                return openGaragePopupCommand ??= new CommandHandler(() => ExecuteOpenGaragePopupCommand(), () =>
                {
                    // The garage popup is blocked while sharing, the settings view, video
                    // rendering, track animation or analysis is active.
                    return !IsSharingActive && !SettingsViewModel.IsSettingsViewActive && !IsRenderVideoActive
                        && !IsAnimateTrackActive && !AnalysisViewModel.IsAnalysisActive;
                });
            }
        }
        private void ExecuteOpenGaragePopupCommand()
        {
            // Before initialization the command does nothing, even when it is enabled.
            if (IsInitialized)
            {
                RoutingOptionsViewModel.GarageViewModel.IsGaragePopupVisible = true;
            }
        }

        /// <summary>
        /// Gets the command to open the RoutingProfiles popup.
        /// </summary>
        public ICommand OpenRoutingProfilesPopupCommand
        {
            get
            {
                // This predicate adds one condition to the garage predicate: no track may be
                // current.
                return openRoutingProfilesPopupCommand ??= new CommandHandler(() => ExecuteOpenRoutingProfilesPopupCommand(), () =>
                {
                    return CurrentTrack == default && !IsSharingActive && !SettingsViewModel.IsSettingsViewActive && !IsRenderVideoActive
                        && !IsAnimateTrackActive && !AnalysisViewModel.IsAnalysisActive;
                });
            }
        }
        private void ExecuteOpenRoutingProfilesPopupCommand()
        {
            // As with the garage, the popup flag is set only after initialization.
            if (IsInitialized)
            {
                RoutingOptionsViewModel.RoutingProfilesViewModel.IsRoutingProfilesPopupVisible = true;
            }
        }

        /// <summary>
        /// Gets the command to close all popups.
        /// </summary>
        public ICommand ClosePopupCommand
        {
            get
            {
                // The command is always enabled.
                return closePopupCommand ??= new CommandHandler(() => ExecuteClosePopupCommand(), () => true);
            }
        }

        /// <summary>
        /// Only the track and route preview flags are cleared; the garage and routing profile popup
        /// flags are not touched here.
        /// </summary>
        private void ExecuteClosePopupCommand()
        {
            IsGpxTrackPreviewVisible = false;
            IsGpxRoutePreviewVisible = false;
        }

        /// <summary>
        /// Gets the command to sort the tracks.
        /// </summary>
        public ICommand SortTracksCommand
        {
            get
            {
                // The command parameter is cast to string, so a parameter of any other non-null
                // type throws InvalidCastException.
                return sortTracksCommand ??= new CommandHandler(direction => ExecuteSortTracksCommand((string)direction), () => true);
            }
        }
        /// <summary>
        /// Each call flips the order and sorts again by the selected key, so two calls bring back
        /// the order the list started with.
        /// </summary>
        private void ExecuteSortTracksCommand(string direction)
        {
            // Toggle the sort order.
            IsTrackSortOrderAscending = !IsTrackSortOrderAscending;

            // Update the sorting of tracks.
            UpdateTrackSorting(SelectedTrackSorting, IsTrackSortOrderAscending);
        }

        /// <summary>
        /// Gets the command to sort the routes.
        /// </summary>
        public ICommand SortRoutesCommand
        {
            get
            {
                // Route sorting uses the same parameter cast as track sorting.
                return sortRoutesCommand ??= new CommandHandler(direction => ExecuteSortRoutesCommand((string)direction), () => true);
            }
        }
        /// <summary>
        /// Routes use their own order flag, independent of the track flag.
        /// </summary>
        private void ExecuteSortRoutesCommand(string direction)
        {
            // Toggle the sort order
            IsRouteSortOrderAscending = !IsRouteSortOrderAscending;

            // Update the sorting of routes.
            UpdateRouteSorting(SelectedRouteSorting, IsRouteSortOrderAscending);
        }

        /// <summary>
        /// Gets or sets the currently dragged pushpin.
        /// </summary>
        public Pushpin? DragDropPushPin { get; set; }

        /// <summary>
        /// Gets the command that handles mouse move over the map.
        /// </summary>
        public ICommand MouseMoveCommand
        {
            get
            {
                // The parameter must be a MouseEventArgs or the cast throws.
                return mouseMoveCommand ??= new CommandHandler(args => ExecuteMouseMoveCommand((MouseEventArgs)args), () => true);
            }
        }

        /// <summary>
        /// Pins are moved only while the left button is held; other mouse moves are ignored.
        /// </summary>
        private void ExecuteMouseMoveCommand(MouseEventArgs args)
        {
            // Drag&Drop pin
            if (args.LeftButton == MouseButtonState.Pressed)
            {
                // The route-point view models are collected from map pushpins whose DataContext is
                // an EditGpxRoutePointViewModel.
                List<EditGpxRoutePointViewModel> editGpxRoutePointViewModels = Map.Children.OfType<Pushpin>().Where(p => p.DataContext is EditGpxRoutePointViewModel).Select(p => p.DataContext).Cast<EditGpxRoutePointViewModel>().ToList();
                if (editGpxRoutePointViewModels.Any(p => p.DragPin))
                {
                    // When more than one point is flagged, the first one found is moved.
                    DragDropPushPin = editGpxRoutePointViewModels.First(p => p.DragPin).Pushpin;
                    // The stored MouseToMarker offset is added to the mouse position before
                    // conversion, so the pin keeps its grab offset. A mouse at (100, 50) with an
                    // offset of (-5, 10) places the pin at viewport point (95, 60).
                    DragDropPushPin!.Location = Map.ViewportPointToLocation(Point.Add(args.GetPosition(Map), editGpxRoutePointViewModels.First(p => p.DragPin).MouseToMarker));
                    // Marking the event handled stops later handlers along the route from acting
                    // on this move.
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Gets the command to handle right mouse button clicks on the map.
        /// </summary>
        public ICommand OnMapMouseRightButtonCommand
        {
            get
            {
                return onMapMouseRightButtonCommand ??= new CommandHandler(args => OnMapMouseRightButton((MouseButtonEventArgs)args), () => true);
            }
        }

        /// <summary>
        /// Handles the right mouse button click event on the map.
        /// </summary>
        /// <param name="args">Event arguments containing the click position.</param>
        public void OnMapMouseRightButton(MouseButtonEventArgs args)
        {
            // The location is cleared first, so a click that cannot be converted leaves it null
            // instead of keeping the previous value.
            LastClickedMapLocation = null;

            // The runtime type of the clicked element is stored, for example a pushpin rather than
            // the map surface.
            LastClickedMapItemType = args.OriginalSource.GetType();

            // The click position is taken relative to Map and then converted to a geographic
            // location.
            Location location = Map.ViewportPointToLocation(args.GetPosition(Map));
            // Location is a reference type, so default here is null.
            if (location != default)
            {
                LastClickedMapLocation = location;
            }
        }

        private Point? MousePosition { get; set; }

        /// <summary>
        /// Gets the command to handle left mouse button down events on the map.
        /// </summary>
        public ICommand OnMapMouseLeftButtonDownCommand
        {
            get
            {
                // The left-button command follows the same pattern and casts its parameter to
                // MouseButtonEventArgs.
                return onMapMouseLeftButtonDownCommand ??= new CommandHandler(args => OnMapMouseLeftButtonDown((MouseButtonEventArgs)args), () => true);
            }
        }
        #endregion
    }
}
