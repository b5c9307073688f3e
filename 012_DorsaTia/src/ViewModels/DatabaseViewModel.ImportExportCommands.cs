/*
 * Commands that import, export and upload the database's routes, tracks and POIs. Each command
 * handler asks the user for files or a folder, then hands the work to a core routine that loops
 * over the items. These routines open the shared ProgressInfoManager window, check its
 * cancellation flag between items, and close it in a finally block. Route import reads GPX files
 * and inserts each route through MainViewModel. Export copies each item's attachment file into the
 * chosen folder and stores that folder in settings as the next dialogs' starting directory.
 * Uploads hand the selected items to CloudManager and broadcast a GpxItemsChangedMessage once
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class DatabaseViewModel : ViewModelBase, Contracts.IWindowPersistance
    {
        #region ICommand

        /// <summary>
        /// The method is async void, so it catches every exception itself; one escaping here could
        /// not be observed by the caller.
        /// </summary>
        async void ExecuteImportRoutesCommand()
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Title = Resources.Title_SelectRoutesToImport,
                    Filter = Resources.Filter_GPXFiles,
                    DefaultExt = "gpx",
                    CheckPathExists = true,
                    Multiselect = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                };

                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // Only names ending in .gpx (case-insensitive) that still exist on disk are
                    // kept. If none remain, the empty array reaches ImportRoutesCoreAsync, which
                    // then opens no progress window.
                    var files = dlg.FileNames.Where(f => f.EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                    await ImportRoutesCoreAsync(files);

                    // Runs after the import has finished, been cancelled or swallowed its own
                    // error, so the view always reflects whatever was added.
                    RefreshView();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(DatabaseViewModel)}.{nameof(ExecuteImportRoutesCommand)} failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Also runs when the dialog or the filtering throws before ImportRoutesCoreAsync
                // could open or close the progress window.
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Errors are only traced and never rethrown, so a caller awaiting this cannot tell a
        /// failed import from a successful one. With skipExistingRoutes set, routes whose
        /// identifier already exists in DB.Routes are dropped silently.
        /// </summary>
        internal async Task ImportRoutesCoreAsync(string[] files, bool skipExistingRoutes = false)
        {
            try
            {
                if (files?.Any() == true)
                {
                    var index = 1;
                    var max = files.Count();
                    // The progress range is the file count, not the route count. A file holding
                    // several routes advances the bar only once. The instanceName ties the
                    // IncrementProgress calls below to this window.
                    ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, max, 0, Resources.Progress_ImportingRoutes, instanceName: nameof(ImportRoutesCoreAsync));

                    var helper = new RouteHelper();
                    foreach (var file in files)
                    {
                        // The bar advances before the file is read. With 3 files, the bar shows 1
                        // of 3 while the first file is still being processed.
                        ProgressInfoManager.Current.IncrementProgress(nameof(ImportRoutesCoreAsync));

                        // Cancellation is checked once per file here and once per route below;
                        // break leaves the loop and the finally block closes the window.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                            break;

                        index++;

                        // A null result, for a file the helper could not read, is skipped and the
                        // next file is processed.
                        var routes = await GpxHelper.ReadRoutesFromGpxFileAsync(file);
                        if (routes != null)
                        {
                            foreach (var route in routes)
                            {
                                // UpdateIdentifier is called before the lookup so that the
                                // comparison uses the route's refreshed Identifier rather than
                                // whatever it held after parsing.
                                if (skipExistingRoutes)
                                {
                                    route.UpdateIdentifier();
                                    if (DB.Routes.Any(r => r.Identifier == route.Identifier))
                                        continue;
                                }

                                // Metrics are recalculated only for routes that report calculated
                                // points; the rest are inserted as read.
                                if (route.HasCalculatedPoints)
                                    await RouteHelper.CalculateRouteMetricsAsync(route, true);

                                // Each route is always added as a new database element, so
                                // importing the same file twice without skipExistingRoutes creates
                                // duplicates.
                                await MainViewModel.AddRouteToDatabaseCoreAsync(null, route, new AddRouteToDatabaseAction(AddItemToDatabaseActionEnum.InsertAsNewElement));

                                // Checking inside the inner loop stops a file with many routes
                                // midway. Return leaves both loops at once, and finally still
                                // closes the window.
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                    return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(DatabaseViewModel)}.{nameof(ImportRoutesCoreAsync)} failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(true);
            }
        }

        #endregion

        #region ImportPOIs

        /// <summary>
        /// The command is created once, cached in its backing field, and always enabled.
        /// </summary>
        public ICommand ImportPOIsCommand => importPOIsCommand ?? (importPOIsCommand = new CommandHandler(() => ExecuteImportPOIsCommand(), () => true));
        void ExecuteImportPOIsCommand()
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Title = Resources.Title_SelectPOIsToImport,
                    Filter = Resources.Filter_AllFilesGPXFilesGpxGarminCSVFilesCsvGeoJSONFilesJsonALLANEXFilesKakGarminPOIFilesGpi,
                    DefaultExt = "gpx",
                    CheckPathExists = true,
                    Multiselect = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                };

                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // Unlike route import, the names are passed on unfiltered; the filter offers
                    // several formats and POIHelper receives every selected file.
                    var files = dlg.FileNames;
                    POIHelper.ImportPOIsFromFiles(MainViewModel, files);

                    // Refresh goes through RefreshCommand so that its own CanExecute rule decides
                    // whether the view reloads.
                    if (RefreshCommand.CanExecute(null))
                        RefreshCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(DatabaseViewModel)}.{nameof(ExecuteImportPOIsCommand)} failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region ExportAllTracks
        /// <summary>
        /// CanExecute depends on Tracks being non-empty, so the command is disabled for an empty
        /// list.
        /// </summary>
        public ICommand ExportAllTracksCommand => exportAllTracksCommand ?? (exportAllTracksCommand = new CommandHandler(() => ExecuteExportAllTracksCommand(), () => Tracks.Any()));

        /// <summary>
        /// Export failures are caught and reported inside ExportTracksCore. This handler only shows
        /// the folder picker.
        /// </summary>
        async void ExecuteExportAllTracksCommand()
        {
            var dlg = new CommonOpenFileDialog
            {
                Title = Resources.Text_SelectFolder,
                IsFolderPicker = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
            };

            // With IsFolderPicker set, FileName holds the chosen folder path, which becomes the
            // export target directory.
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                await ExportTracksCore(Tracks.OfType<Track>().ToList(), dlg.FileName, true);
        }
        #endregion

        #region UploadToCloud

        /// <summary>
        /// Enabled only when tracks exist and at least one is selected.
        /// </summary>
        public ICommand UploadTrackToCloudCommand => uploadTrackToCloudCommand ?? (uploadTrackToCloudCommand = new CommandHandler(() => ExecuteUploadTrackToCloudCommand(), () => Tracks.Any() && SelectedTracks.Count > 0));
        async void ExecuteUploadTrackToCloudCommand()
        {
            try
            {
                // max counts every selected item, but the loop visits only Track instances. With 3
                // selected items of which one is not a Track, progress reads 1/3 and 2/3 and never
                // 3/3.
                var max = SelectedTracks.Count;
                var index = 1;
                var trackUploaded = false;

                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, max, 0, Resources.Progress_UploadingTrack, true);

                foreach (var track in SelectedTracks.OfType<Track>())
                {
                    ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_UploadingTrack} {index}/{max}", index, max);
                    // Progress is suspended while the upload is awaited and resumed afterwards. A
                    // cancellation break skips the resume, which is harmless because finally
                    // closes the window.
                    ProgressInfoManager.Current.SuspendProgress();

                    index++;

                    await CloudManager.Current.UploadTrackAsync(track);
                    // Set only after an upload completes. If a later upload throws, control jumps
                    // to catch and no change message is sent, even for tracks already uploaded.
                    trackUploaded = true;

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                        break;

                    ProgressInfoManager.Current.ResumeProgress();
                }

                // A single message after the loop, rather than one per track, tells listeners that
                // tracks changed.
                if (trackUploaded)
                    Messenger.Default.Send<GpxItemsChangedMessage>(new GpxItemsChangedMessage(Contracts.GpxItemType.Track));
            }
            catch (Exception ex)
            {
                // Closing first keeps the progress window from covering the error box; finally
                // calls Close again afterwards.
                ProgressInfoManager.Current.Close();

                MessageBoxEx.Show(MainViewModel.Parent, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Mirrors the track upload for routes, with the same counting, suspend/resume and error
        /// handling.
        /// </summary>
        public ICommand UploadRouteToCloudCommand => uploadRouteToCloudCommand ?? (uploadRouteToCloudCommand = new CommandHandler(() => ExecuteUploadRouteToCloudCommand(), () => Routes.Any() && SelectedRoutes.Count > 0));
        async void ExecuteUploadRouteToCloudCommand()
        {
            try
            {
                // As with tracks, max counts every selected item while the loop visits only Route
                // instances.
                var max = SelectedRoutes.Count;
                var index = 1;
                var routeUploaded = false;

                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, max, 0, Resources.Progress_UploadingRoute);

                foreach (var route in SelectedRoutes.OfType<Route>())
                {
                    ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_UploadingRoute} {index}/{max}", index, max);
                    ProgressInfoManager.Current.SuspendProgress();

                    index++;

                    await CloudManager.Current.UploadRouteAsync(route);
                    routeUploaded = true;

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                        break;

                    ProgressInfoManager.Current.ResumeProgress();
                }

                // Sent only when at least one route upload completed and no later upload threw.
                if (routeUploaded)
                    Messenger.Default.Send<GpxItemsChangedMessage>(new GpxItemsChangedMessage(Contracts.GpxItemType.Route));
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close();

                MessageBoxEx.Show(MainViewModel.Parent, Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }
        #endregion

        #region ExportSelectedTracks

        /// <summary>
        /// Enabled when the selection holds at least one Track, which matches exactly what the
        /// handler exports.
        /// </summary>
        public ICommand ExportSelectedTracksCommand => exportSelectedTracksCommand ?? (exportSelectedTracksCommand = new CommandHandler(() => ExecuteExportSelectedTracksCommand(), () => SelectedTracks.OfType<Track>().Any()));

        async void ExecuteExportSelectedTracksCommand()
        {
            var dlg = new CommonOpenFileDialog
            {
                Title = Resources.Text_SelectFolder,
                IsFolderPicker = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
            };

            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                await ExportTracksCore(SelectedTracks.OfType<Track>().ToList(), dlg.FileName, true);
        }
        #endregion

        #region ExportTracks

        /// <summary>
        /// Returns the number of tracks counted for export. It returns 0 for an empty list or after
        /// an exception, and in those cases the settings are not touched. Tracks are processed in
        /// name order.
        /// </summary>
        async Task<int> ExportTracksCore(List<Track> tracksToExport, string targetDirectory, bool showMessage = false)
        {
            try
            {
                if (tracksToExport.Any())
                {
                    // Saved before copying starts, so the folder is remembered even if the export
                    // later fails or is cancelled.
                    Settings.Default.LastExportFolder = targetDirectory;
                    Settings.Default.Save();

                    var tracks = tracksToExport.OrderBy(p => p.Name).ToList();
                    var exportCount = 0;
                    ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, tracks.Count, 0, Resources.Progress_ExportingTracks, 200);

                    foreach (Track track in tracksToExport.OrderBy(p => p.Name).ToList())
                    {
                        var file = DatabaseFileHelper.ResolveTrackFile(track.Attachment);

                        // Tracks whose attachment cannot be resolved, or whose file is missing,
                        // are skipped without counting or advancing progress.
                        if (!string.IsNullOrEmpty(file) && File.Exists(file))
                        {
                            // The count rises before the cancellation check. Cancelling at the
                            // third existing file returns 3 although only 2 files were copied.
                            exportCount++;

                            ProgressInfoManager.Current.IncrementProgress(nameof(ExportTracksCore));

                            if (ProgressInfoManager.Current.IsCancellationRequested)
                                break;

                            // Hashtag synchronization is awaited for each exported track before
                            // its attachment is copied.
                            await track.SynchronizeHashtagsAsync();

                            // Builds the name from today's date in yyyy.MM.dd form, then
                            // -Track-Export[Id].gpx. For Id 42 the name is the date followed by
                            // -Track-Export[42].gpx. Because Copy overwrites, exporting the same
                            // track twice on the same day replaces the earlier file.
                            var filePath = Path.Combine(targetDirectory, string.Format("{0}-Track-Export[{1}].gpx", DateTime.Now.ToString("yyyy.MM.dd"), track.Id));
                            File.Copy(file, filePath, true);
                        }
                    }

                    // Closed before the summary dialog so the two windows do not overlap; finally
                    // calls Close again.
                    ProgressInfoManager.Current.Close();

                    if (showMessage)
                    {
                        var message = $"{Resources.Text_ExportFinished}: {exportCount} {Resources.Text_TracksExported}";
                        MessageDialog.Show(MainViewModel.Parent, message);
                        Trace.WriteLine(message, "Info");
                    }

                    return exportCount;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(DatabaseViewModel)}.ExecuteExportTracksCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }

            // Reached only for an empty list or after a caught exception.
            return 0;
        }
        #endregion

        #region ExportAllRoutes
        public ICommand ExportAllRoutesCommand => exportAllRoutesCommand ?? (exportAllRoutesCommand = new CommandHandler(() => ExecuteExportAllRoutesCommand(), () => Routes.OfType<Route>().Any()));

        async void ExecuteExportAllRoutesCommand()
        {
            var dlg = new CommonOpenFileDialog
            {
                Title = Resources.Text_SelectFolder,
                IsFolderPicker = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
            };

            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                await ExportRoutesCoreAsync(Routes.OfType<Route>().ToList(), dlg.FileName, true);
        }
        #endregion

        #region ExportSelectedRoutes

        public ICommand ExportSelectedRoutesCommand => exportSelectedRoutesCommand ?? (exportSelectedRoutesCommand = new CommandHandler(() => ExecuteSelectedExportRoutesCommand(), () => SelectedRoutes.OfType<Route>().Any()));

        async void ExecuteSelectedExportRoutesCommand()
        {
            var dlg = new CommonOpenFileDialog
            {
                Title = Resources.Text_SelectFolder,
                IsFolderPicker = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
            };

            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                await ExportRoutesCoreAsync(SelectedRoutes.OfType<Route>().ToList(), dlg.FileName, true);
        }
        #endregion

        #region ExportRoutes

        /// <summary>
        /// Same flow as ExportTracksCore, but the loop runs over the sorted copy. The progress
        /// window is closed here only when showMessage is set; otherwise finally closes it.
        /// </summary>
        async Task<int> ExportRoutesCoreAsync(List<Route> routesToExport, string targetDirectory, bool showMessage = false)
        {
            try
            {
                if (routesToExport.Any())
                {
                    Settings.Default.LastExportFolder = targetDirectory;
                    Settings.Default.Save();

                    var routes = routesToExport.OrderBy(p => p.Name).ToList();
                    var exportCount = 0;
                    ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, routes.Count, 0, Resources.Progress_ExportingRoutes, 200);

                    foreach (var route in routes)
                    {
                        var file = DatabaseFileHelper.ResolveRouteFile(route.Attachment);

                        // As with tracks, routes without an existing attachment file are neither
                        // counted nor copied.
                        if (!string.IsNullOrEmpty(file) && File.Exists(file))
                        {
                            exportCount++;

                            ProgressInfoManager.Current.IncrementProgress(nameof(ExportRoutesCoreAsync));

                            // exportCount was already incremented, so a route interrupted here
                            // still counts toward the returned total.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                                break;

                            await route.SynchronizeHashtagsAsync();

                            // Same naming scheme as for tracks, with -Route-Export[Id].gpx and
                            // same-day overwrite.
                            var filePath = Path.Combine(targetDirectory, string.Format("{0}-Route-Export[{1}].gpx", DateTime.Now.ToString("yyyy.MM.dd"), route.Id));
                            File.Copy(file, filePath, true);
                        }
                    }

                    if (showMessage)
                    {
                        ProgressInfoManager.Current.Close();

                        var message = $"{Resources.Text_ExportFinished}: {exportCount} {Resources.Text_RoutesExported}";
                        MessageDialog.Show(MainViewModel.Parent, message);
                        Trace.WriteLine(message, "Info");
                    }

                    return exportCount;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(DatabaseViewModel)}.ExecuteExportRoutesCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Ensures the window closes when showMessage is false or an exception occurred.
                ProgressInfoManager.Current.Close();
            }

            return 0;
        }
        #endregion

        #region ExportAllPOIs
        /// <summary>
        /// Unlike the other commands, the handler returns a Task and is awaited inside an async
        /// lambda.
        /// </summary>
        public ICommand ExportAllPOIsCommand => exportAllPOIsCommand ?? (exportAllPOIsCommand = new CommandHandler(async () => await ExecuteExportAllPOIsCommand(), () => POIs.OfType<POI>().Any()));

        async Task ExecuteExportAllPOIsCommand()
        {
            var dlg = new CommonOpenFileDialog
            {
                Title = Resources.Text_SelectFolder,
                IsFolderPicker = true,
                InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
            };

            // The chosen folder and the flag are passed to ExportAllPOIsCore, which receives the
            // folder path but not the POI list.
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                await ExportAllPOIsCore(dlg.FileName, true);
        }
        #endregion
    }
}
