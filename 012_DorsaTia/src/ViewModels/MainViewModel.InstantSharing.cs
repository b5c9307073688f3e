/*
 * Keeps the main view model's current track or route in step with list selection, and moves GPX
 * data in and out of the shared Tracks and Routes collections. Exports write the selected tracks
 * and routes into each enabled instant-sharing folder (OneDrive, Google Drive, iCloud Drive).
 * Imports read GPX files back from those folders, from a USB device, or from an open-file dialog,
 * and then merge them. Long operations open ProgressInfoManager.Current and report to it under a
 * per-operation key string, which must match in Open, ReportProgress and Close. Items whose data
 * could not be loaded are named to the user through ReportFailedHydration, and the free edition
 * without credits is cut back to a single route.
 */
namespace DorsaTia.ViewModels
{
    using Contracts;
    using CustomControls;
    using GalaSoft.MvvmLight.Messaging;
    using Helpers;
    using Microsoft.Win32;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using DorsaTia.Managers;
    using DorsaTia.Messages;
    using DorsaTia.Properties;
    using DorsaTia.Views;

    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        // Event Handlers
        private void SelectedTracksChanged(object args)
        {

            // Runs when the track list's selection changes; args is expected to be the ListView
            // itself. Any exception here, including a failed cast, ends up in the error box below
            // rather than reaching the caller.
            try
            {
                // While IsInitializing is set, nothing is recomputed and no selection message is
                // sent.
                if (IsInitializing)
                {
                    return;
                }
                
                if (IsInfoSitesViewActive)
                {
                    IsInfoSitesViewActive = false;
                }

                // StreetView validity starts as false on every selection change. It becomes true
                // again only if the pushpin lies on one of the newly selected tracks.
                IsStreetViewUrlValid = false;

                CurrentTrackPoint = null;

                // Sync the StreetView url validity (if any) with the updated selection
                if (IsStreetViewActive && ((ListView)args).SelectedItems.Count > 0)
                {
                    // Without a pushpin location there is nothing to match, so the URL stays
                    // invalid.
                    if (StreetViewTrackPointPushpin.Location != null)
                    {
                        var location = StreetViewTrackPointPushpin.Location;

                        foreach (var track in ((ListView)args).SelectedItems.OfType<TrackViewModel>())
                        {
                            // The first selected track with a point matching the pushpin location
                            // (tolerance argument 0.5) ends the search. The URL then counts as
                            // valid only if it is non-null and differs from the initial browser
                            // URL.
                            if (GpxPointHelper.TryGetFirstMatchingTrackPoint(location, track.TrackPoints, 0.5) != null)
                            {
                                IsStreetViewUrlValid = StreetViewUrl != Settings.Default.InitialBrowserUrl && StreetViewUrl != null;
                                break;
                            }
                        }
                    }
                }

                // The editor stays open for zero or one selected track and closes once two or more
                // are selected.
                if (IsTrackEditorVisible)
                {
                    // [2775] Close editor if more than 1 selected
                    if (Tracks.Count(t => t.IsSelected) > 1)
                    {
                        IsTrackEditorVisible = false;
                    }
                }
                
                // CurrentTrack is rebuilt from a ToList snapshot of all tracks, selected and
                // unselected. Later changes to the Tracks collection do not change the list handed
                // over here.
                CurrentTrack = new CurrentTrackViewModel(Tracks.ToList());
             
                // Only one warning is shown per selection change: the first selected track in
                // Tracks order whose hydration failed. For example, with three selected tracks of
                // which the second and third failed, only the second is named. With none failed,
                // FirstOrDefault gives null and no box appears.
                ReportFailedHydration(Tracks
                    .Where(t => t.IsSelected && t.HasHydrationFailed)
                    .Select(t => t.Name).FirstOrDefault());

                // The message carries the CurrentTrack just built. The property change then makes
                // bindings re-read IsTrackOrRouteInfoVisible.
                Messenger.Default.Send(new SelectedTrackChangedMessage(CurrentTrack));
                OnPropertyChanged(nameof(IsTrackOrRouteInfoVisible));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles a change in the route list's selection. Unlike tracks, only the single
        /// SelectedValue matters, and CurrentTrack is cleared so that a route alone is current.
        /// </summary>
        private void SelectedRoutesChanged(object args)
        {
            try
            {
                if (IsInitializing)
                {
                    return;
                }

                if (IsInfoSitesViewActive)
                {
                    IsInfoSitesViewActive = false;
                }

                CurrentTrack = null;

                var lv = (ListView)args;
                if (lv.SelectedValue != null)
                {
                    // The selected value is cast to RouteViewModel. DoAutoShaping runs every time
                    // a route becomes selected, before its hydration state is checked.
                    CurrentRoute = (RouteViewModel)lv.SelectedValue;
                    CurrentRoute.DoAutoShaping();

                    if (CurrentRoute.HasHydrationFailed)
                    {
                        ReportFailedHydration(CurrentRoute.Name);
                    }
                }
                else
                {
                    // An empty selection clears CurrentRoute. The message below is still sent,
                    // carrying null.
                    CurrentRoute = null;
                }

                Messenger.Default.Send(new SelectedRouteChangedMessage(CurrentRoute));
                OnPropertyChanged(nameof(IsTrackOrRouteInfoVisible));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows a warning naming one item whose GPX data could not be loaded; a null or empty name
        /// shows nothing. The box is owned by Parent, and its text is the resource format with the
        /// name inserted.
        /// </summary>
        internal void ReportFailedHydration(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            MessageBoxEx.Show(
                Parent, string.Format(Resources.Error_GpxFileCouldNotBeLoaded, name),
                Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Imports from a USB device only while IsDeviceConnected is set; otherwise the command
        /// silently does nothing. Being async void, it catches exceptions from its awaited steps in
        /// its own try block.
        /// </summary>
        private async void ExecuteImportTracksViaUSB()
        {
            try
            {
                if (IsDeviceConnected)
                {
                    var dataContext = new ImportUSBOptionsDialogViewModel();
                    var owner = Parent;
                    var importUSBDlg = new ImportUSBOptionsDialog
                    {
                        Owner = owner,
                        DataContext = dataContext
                    };

                    // ShowDialog returns a nullable bool, and only an explicit false stops the
                    // import. A null result goes on to import.
                    var showDialogResult = importUSBDlg.ShowDialog();
                    if (showDialogResult == false)
                    {
                        return;
                    }

                    // GPX data is imported first. POIs follow only when the POI import setting is
                    // on, and the database view is refreshed last, only if it is showing.
                    await TryImportGpxViaUsbAsync();

                    if (Settings.Default.IsImportUSBPOIsEnabled)
                    {
                        await TryImportPOIsViaUsbAsync();
                    }

                    if (IsDatabaseViewActive == true)
                    {
                        DatabaseViewModel.RefreshView();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(
                    Resources.Text_ImportFailed + " " + ex.Message,
                    Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Exports the selected tracks, then the selected routes, into every enabled
        /// instant-sharing folder. If no folder is enabled, it falls back to a full export when
        /// synchronize-all is on; otherwise it does nothing.
        /// </summary>
        private async Task ExecuteInstantSharingExportCommand()
        {
            // Holds the name of the first track or route that failed to hydrate, across both
            // loops. The finally block reports it once, even after an exception or an early
            // return.
            string failedTrackOrRoute = null;
            try
            {
                if (Settings.Default.IsInstantSharingEnabledOneDrive   ||
                    Settings.Default.IsInstantSharingEnabledGoogleDrive ||
                    Settings.Default.IsInstantSharingEnabledICloudDrive)
                {
                    if (Tracks.Count(t => t.IsSelected) > 0)
                    {
                        // The progress maximum is the number of selected tracks, and each loop
                        // pass reports one step.
                        ProgressInfoManager.Current.Open(Parent, 0, Tracks.Count(t => t.IsSelected), 0, Resources.Text_Exporting, null,  "ExecuteInstantSharingExportCommand");
                        foreach (var track in Tracks.Where(t => t.IsSelected).ToList())
                        {
                            ProgressInfoManager.Current.ReportProgress(
                                Resources.Text_Exporting + " " + track.FilenameGPX,
                                "ExecuteInstantSharingExportCommand");
                            // A track that cannot be hydrated is skipped for all folders and
                            // traced. Only the first failing name is kept for the final warning.
                            if (!track.EnsureHydrated())
                            {
                                Trace.WriteLine($"MainViewModel.ExecuteInstantSharingExportCommand: '{track.Name}' wurde NICHT geteilt: {track.GpxSourceFilePath}", "Error");
                                if (failedTrackOrRoute == null)
                                {
                                    failedTrackOrRoute = track.Name;
                                }
                            }
                            else
                            {
                                if (Settings.Default.IsInstantSharingEnabledOneDrive)
                                {
                                    // Each enabled folder gets its own file, named by
                                    // GetUniqueFilename from the folder path plus FilenameGPX. One
                                    // track with OneDrive and iCloud Drive both enabled therefore
                                    // produces two files.
                                    string safeFilenameGPX = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationOneDrive, track.FilenameGPX));
                                    GpxHelper.ExportTrackCore(track, safeFilenameGPX);
                                }

                                if (Settings.Default.IsInstantSharingEnabledGoogleDrive)
                                {
                                    string safeFilenameGPX = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationGoogleDrive, track.FilenameGPX));
                                    GpxHelper.ExportTrackCore(track, safeFilenameGPX);
                                }

                                if (Settings.Default.IsInstantSharingEnabledICloudDrive)
                                {
                                    string safeFilenameGPX = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationICloudDrive, track.FilenameGPX));
                                    GpxHelper.ExportTrackCore(track, safeFilenameGPX);
                                }
                            }                            
                        }
                        ProgressInfoManager.Current.Close(false, "ExecuteInstantSharingExportCommand");
                    }

                    // The options dialog is shown only for the first selected route, but its
                    // answer governs the export of every selected route.
                    if (Routes.Count(r => r.IsSelected) > 0)
                    {
                        var route = Routes.FirstOrDefault(r => r.IsSelected);
                        var exportRouteTarget = ShowExportSingleRouteOptionsDialog(route, false);

                        // Undefined means the dialog was canceled. The method returns before any
                        // route progress is opened, though tracks exported above stay exported.
                        if (exportRouteTarget == ExportRouteTargetEnum.Undefined)
                        {
                            return; // User canceled
                        }

                        // Any target other than InstantSharing is refused with an error box, and
                        // no route is written.
                        if (exportRouteTarget != ExportRouteTargetEnum.InstantSharing)
                        {
                            MessageBoxEx.Show(
                                Parent, Resources.Error_NoInstantSharingExportTarget,
                                Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        // Route progress is opened separately under the same key, with a maximum
                        // equal to the number of selected routes.
                        ProgressInfoManager.Current.Open(Parent, 0, Routes.Count(t => t.IsSelected), 0, Resources.Text_Exporting, null,  "ExecuteInstantSharingExportCommand");
                        foreach (var route1 in Routes.Where(t => t.IsSelected).ToList())
                        {
                            ProgressInfoManager.Current.ReportProgress(
                                Resources.Text_Exporting + " " + route1.FilenameGPX,
                                "ExecuteInstantSharingExportCommand");
                            if (!route1.EnsureHydrated())
                            {
                                Trace.WriteLine($"MainViewModel.ExecuteInstantSharingExportCommand: '{route1.Name}' wurde NICHT geteilt: {route1.GpxSourceFilePath}", "Error");
                                if (failedTrackOrRoute == null)
                                {
                                    failedTrackOrRoute = route1.Name;
                                }
                            }
                            else
                            {
                                if (Settings.Default.IsInstantSharingEnabledOneDrive)
                                {
                                    string safeFilenameGPX = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationOneDrive, route1.FilenameGPX));
                                    // The file format follows the ExportRouteFormat setting. ITN
                                    // is written synchronously by ExportITN; every other value
                                    // goes through ExportRouteAsync with the embed-POIs and
                                    // append-POI-name flags.
                                    if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
                                    {
                                        GpxHelper.ExportITN(route1, safeFilenameGPX, MainViewModel.IsAppendPOINameToRoutePointsEnabled);
                                    }
                                    else
                                    {
                                        await GpxHelper.ExportRouteAsync(route1, safeFilenameGPX, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, null, false);
                                    }
                                }

                                // The Google Drive copy of a route also requires that folder to
                                // exist; when it is missing, that copy is skipped without a
                                // message.
                                if (Settings.Default.IsInstantSharingEnabledGoogleDrive && Directory.Exists(Settings.Default.InstantSharingLocationGoogleDrive))
                                {
                                    string safeFilenameGPX = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationGoogleDrive, route1.FilenameGPX));
                                    if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
                                    {
                                        GpxHelper.ExportITN(route1, safeFilenameGPX, MainViewModel.IsAppendPOINameToRoutePointsEnabled);
                                    }
                                    else
                                    {
                                        await GpxHelper.ExportRouteAsync(route1, safeFilenameGPX, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, null, false);
                                    }
                                }

                                if (Settings.Default.IsInstantSharingEnabledICloudDrive)
                                {
                                    string safeFilenameGPX = FileHelper.GetUniqueFilename(Path.Combine(Settings.Default.InstantSharingLocationICloudDrive, route1.FilenameGPX));
                                    if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
                                    {
                                        GpxHelper.ExportITN(route1, safeFilenameGPX, MainViewModel.IsAppendPOINameToRoutePointsEnabled);
                                    }
                                    else
                                    {
                                        await GpxHelper.ExportRouteAsync(route1, safeFilenameGPX, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, null, false);
                                    }
                                }
                            }                            
                        }
                        ProgressInfoManager.Current.Close(false, "ExecuteInstantSharingExportCommand");                        
                    }
                }
                else if (Settings.Default.IsSynchronizeAllEnabled)
                {
                    await ExportAllCoreAsync(false);
                }
            }
            catch (Exception ex)
            {
                // Closes whichever progress window this command opened before showing the failure
                // text.
                ProgressInfoManager.Current.Close(false, "ExecuteInstantSharingExportCommand");
                MessageBoxEx.Show(
                    Resources.Text_ExportFailed + " " + ex.Message,
                    Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);                
            }
            finally
            {
                if (failedTrackOrRoute != null)
                {
                    ReportFailedHydration(failedTrackOrRoute);
                }                
            }
        }

        /// <summary>
        /// Imports the GPX files found in the enabled instant-sharing folders and merges new items
        /// into Tracks and Routes. When synchronize-all is on, it then runs the import-all command.
        /// </summary>
        private async void ExecuteInstantSharingImportCommand()
        {
            try
            {
                #region clear selection of current import

                // Existing selections are cleared first, so afterwards only the item chosen in the
                // selection step below is selected.
                TrackViewModel.ClearSelection(Tracks);
                RouteViewModel.ClearSelection(Routes);

                #endregion
                #region add gpx files from other devices

                // The progress runs from 0 to 4 and starts at 1. Steps 2, 3 and 4 mark the end of
                // file collection, of creator filtering and of reading.
                ProgressInfoManager.Current.Open(Parent, 0, 4, 1, Properties.Resources.Text_Importing, null, "ExecuteInstantSharingImportCommand");
                var pathsToGpxFiles = new List<string>();
                var fileInfos = new List<FileInfo>();

                if (Settings.Default.IsInstantSharingEnabledOneDrive)
                {
                    // EnumerateFiles with a pattern searches only the top level of each folder, so
                    // GPX files in subfolders are not picked up.
                    pathsToGpxFiles.AddRange(Directory.EnumerateFiles(Settings.Default.InstantSharingLocationOneDrive, "*.gpx"));
                }

                if (Settings.Default.IsInstantSharingEnabledGoogleDrive && Directory.Exists(Settings.Default.InstantSharingLocationGoogleDrive))
                {
                    pathsToGpxFiles.AddRange(Directory.EnumerateFiles(Settings.Default.InstantSharingLocationGoogleDrive, "*.gpx"));
                }

                if (Settings.Default.IsInstantSharingEnabledICloudDrive)
                {
                    pathsToGpxFiles.AddRange(Directory.EnumerateFiles(Settings.Default.InstantSharingLocationICloudDrive, "*.gpx"));
                }

                // A path is dropped when a file already kept has the same name and length. For
                // example, a 10 KB tour.gpx present in both the OneDrive and iCloud Drive folders
                // is read once, as the OneDrive copy, because the folders are scanned in that
                // order.
                foreach (var path in pathsToGpxFiles)
                {
                    var fi = new FileInfo(path);
                    if (!fileInfos.Any(f => f.Name == fi.Name && f.Length == fi.Length && f.CreationTime == f.CreationTime))
                    {
                        fileInfos.Add(fi);
                    }
                }

                // GetCreators yields key/value pairs keyed by file path, with the file's creator
                // string as value. Only the keys of files that pass the creator filter below are
                // read.
                var creators = GpxHelper.GetCreators(fileInfos.Select(f => f.FullName).ToArray());
                var tracks = new ObservableCollection<TrackViewModel>();
                var routes = new ObservableCollection<RouteViewModel>();

                ProgressInfoManager.Current.ReportProgress(2, "ExecuteInstantSharingImportCommand");

                #endregion
                #region skip tracks and routes from BMW devices

                // Files whose creator begins with either of the two creator prefix constants are
                // left out of the import.
                var filteredCreators = creators.Where(c => !c.Value.StartsWith(BMW_Navigator) && !c.Value.StartsWith(BMW_Connected)).Select(c => c.Key);

                #endregion

                ProgressInfoManager.Current.ReportProgress(3, "ExecuteInstantSharingImportCommand");
                // Reading fills the two fresh collections, not Tracks and Routes directly. Items
                // reach the lists only through the identifier-based merge below.
                await GpxHelper.ReadGpxFilesAsync(
                    filteredCreators.ToArray(),
                    tracks,
                    routes,
                    GpxDataTypeEnum.Undefined,
                    null);
                ProgressInfoManager.Current.ReportProgress(4, "ExecuteInstantSharingImportCommand");

                #region merge instant sharing items into current import

                if (tracks != null)
                {
                    // Existing tracks get fresh identifiers before the incoming ones are compared
                    // against them, so an item already in the list is not added a second time.
                    foreach (TrackViewModel t in Tracks.ToList()) { await t.UpdateIdentifier(); }
                    foreach (var track in tracks)
                    {
                        await track.UpdateIdentifier();
                        if (!Tracks.Any(t => t.Identifier == track.Identifier))
                        {
                            // The color is chosen from Tracks as it is at that moment, so each new
                            // track sees the colors of tracks added earlier in this loop.
                            track.Color = ColorHelper.GetNewTrackColor(Tracks);
                            Tracks.Add(track);
                        }
                    }
                }

                if (routes != null)
                {
                    // Routes are merged the same way as tracks. Identifiers are refreshed on
                    // existing and incoming routes, a route matching any existing Identifier is
                    // dropped, and a new one gets a fresh color before being added.
                    Routes.ToList().ForEach(r => r.UpdateIdentifier());
                    foreach (var route in routes)
                    {
                        route.UpdateIdentifier();

                        if (!Routes.Any(t => t.Identifier == route.Identifier))
                        {
                            route.Color = ColorHelper.GetNewRouteColor(Routes);
                            Routes.Add(route);
                        }
                    }
                }

                #endregion
                #region ensure items are selected / don't exceed max. count

                // The first track becomes selected and current. The first route is selected only
                // when there are no tracks at all.
                if (Tracks?.Count > 0)
                {
                    Tracks.First().IsSelected = true;
                    CurrentTrack = new CurrentTrackViewModel(Tracks.ToList());
                }
                else if (Routes?.Count > 0)
                {
                    Routes.First().IsSelected = true;
                    CurrentRoute = Routes.First();
                }

                // Without credits, the free edition keeps only the first route. For example, three
                // routes after the merge become one, re-added through AddRouteToRoutes; tracks are
                // not limited.
                if (!CreditsManager.Current.HasCredits)
                {
                    if (LicenseManager.Current.IsFreeEdition)
                    {
                        if (Routes.Count > 1)
                        {
                            var firstRoute = Routes.First();
                            Routes.Clear();
                            AddRouteToRoutes(firstRoute);
                        }
                    }
                }

                #endregion

                ProgressInfoManager.Current.Close(false, "ExecuteInstantSharingImportCommand");


                // The sync-all import runs after this import's progress has been closed, and only
                // if the command's CanExecute allows it.
                if (Settings.Default.IsSynchronizeAllEnabled)
                {
                    if (ImportAllCommand.CanExecute(null))
                    {
                        ImportAllCommand.Execute(null);
                    }                    
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, "ExecuteInstantSharingImportCommand");

                MessageBoxEx.Show(
                    Resources.Text_ImportFailed + " " + ex.Message, 
                    Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// This string overload runs InstantSharingHelper.CleanupAsync for the matching item type.
        /// Only the exact, case-sensitive values All, Tracks and Routes are accepted; anything
        /// else, including null, throws NotSupportedException, which is caught and shown.
        /// </summary>
        private async void ExecuteInstantSharingImportCommand(string param)
        {
            try
            {
                switch (param)
                {
                    case "All":
                        await InstantSharingHelper.CleanupAsync(ItemTypeEnum.All);
                        break;

                    case "Tracks":
                        await InstantSharingHelper.CleanupAsync(ItemTypeEnum.Tracks);
                        break;

                    case "Routes":
                        await InstantSharingHelper.CleanupAsync(ItemTypeEnum.Routes);
                        break;

                    default:
                        throw new NotSupportedException($"Item type '{param}' is not supported");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Resources.Error_SomethingWentWrong + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Opens GPX files chosen in a file dialog and replaces the current tracks and routes with
        /// their contents.
        /// </summary>
        private async Task ReadGpxFilesAsync()
        {
            try
            {
                // The map is initialized and both lists are cleared and both editors hidden before
                // the dialog opens. Canceling the dialog therefore still leaves the lists empty.
                await InitMap(true);

                Tracks.Clear();
                Routes.Clear();

                IsTrackEditorVisible = false;
                IsRouteEditorVisible = false;

                var ofd = new OpenFileDialog
                {
                    Title = Properties.Resources.Text_SelectGpxFilesToOpen,
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles,
                    DefaultExt = "gpx",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = true
                };
            
                // The dialog starts in the last GPX folder only when that folder still exists.
                if (Directory.Exists(LastGpxDataFolder))
                {
                    ofd.InitialDirectory = PathHelper.GetDirectoryOrDefault(LastGpxDataFolder);
                }

                if (CommonDialogHelper.ShowDialog(ofd) == true)
                {
                    // Every selected file name is read in one call. Afterwards the first track, if
                    // any, is selected and CurrentTrack is rebuilt from all tracks.
                    await ReadGpxFilesCoreAsync(ofd.FileNames, GpxDataTypeEnum.Undefined, true);
                
                    if (Tracks?.Count > 0)
                    {
                        Tracks.First().IsSelected = true;
                        CurrentTrack = new CurrentTrackViewModel(Tracks.ToList());
                    }

                    // The same free-edition limit as in the instant-sharing import trims Routes to
                    // its first route.
                    if (!CreditsManager.Current.HasCredits)
                    {
                        if (LicenseManager.Current.IsFreeEdition)
                        {
                            if (Routes.Count > 1)
                            {
                                var firstRoute = Routes.First();
                                Routes.Clear();
                                AddRouteToRoutes(firstRoute);
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, "ReadGpxFilesAsync");

                MessageBoxEx.Show(Resources.Text_ImportFailed + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // The progress window under this key is closed on every path, whether the dialog
                // was confirmed, canceled or an exception occurred.
                ProgressInfoManager.Current.Close(false, "ReadGpxFilesAsync");
            }
        }
    }
}
