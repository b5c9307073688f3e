/*
 * Handles the messages that open a stored route, preview database POIs, tracks and routes on the
 * map, refresh or edit POIs, show info popups and export POIs to a folder or a device. The
 * handlers share the view model's state: the Routes and POIs collections, the Map's children, the
 * DB context and the export settings in Settings.Default. OnDisplayDatabaseItemsOnMap hands each
 * message to PreviewPOIs or PreviewTracksOrRoutes, and OnStartExportPOIsToDevice picks one export
 * path from the export procedure and the target device type. Both POI exports first sort POIs by
 * name, then group them by category and write one GPX file per group; the export directory setting
 * is resolved before any file is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Microsoft.Maps.MapControl.WPF;

using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Methods

        /// <summary>
        /// Runs as async void, so callers can't await it and every failure is caught below. It
        /// records which routes are open, loads the route's GPX file when the route isn't open yet,
        /// works out which route view model to select, and makes it the current route.
        /// </summary>
        private async void OpenRouteFromDatabaseCore(Route route)
        {
            try
            {
                // The cache path is taken before any loading, because the File.Exists check on it
                // further down decides whether the selected route's source path is replaced.
                string gpxSourceFilePath = CachedFileHelper.GetCachedRouteFilePath();

                // Identifiers on the open routes are refreshed before route.Identifier is compared
                // with them in the check below.
                RouteViewModel.UpdateIdentifiers(Routes.ToList());

                // This snapshot of GUIDs is compared after the read to find the route that the
                // read added.
                List<string> routeGUIDsBeforeRead = Routes.Select(r => r.GUID).ToList();

                // If the route is not currently open, we must open it first
                if (!Routes.Any(t => t.Identifier == route.Identifier))
                {
                    // The file named "<GUID>.gpx" is tried first; when it is not there, every
                    // route file is listed and the first path that contains the GUID is used, and
                    // the route's Attachment is set to that file.
                    string gpxFilename = DatabaseFileHelper.ResolveRouteFile(route.GUID + ".gpx");
                    if (!File.Exists(gpxFilename))
                    {
                        List<string> filenames = DatabaseFileHelper.EnumerateFiles(DatabaseFileKind.Route, true);
                        if (filenames.Any(f => f.Contains(route.GUID)))
                        {
                            gpxFilename = filenames.FirstOrDefault(f => f.Contains(route.GUID));
                            route.Attachment = DatabaseFileHelper.ToAttachmentValue(gpxFilename);
                        }
                    }

                    // When neither lookup finds a file, nothing is read and the selection falls
                    // back to the identifier match below.
                    if (File.Exists(gpxFilename))
                    {
                        // The file is copied to a cache path of its own for this call; the
                        // selected route's GpxSourceFilePath is set to this copy, not to the
                        // database file.
                        File.Copy(gpxFilename, gpxSourceFilePath, true);

                        // Load the recorded routes file
                        await Task.WhenAll(ReadAdditionalGpxFilesCoreAsync(
                            [gpxFilename],
                            GpxDataTypeEnum.Route));
                    }
                }

                // Refreshed again so routes added by the read carry identifiers before the
                // identifier fallback lookup.
                RouteViewModel.UpdateIdentifiers(Routes.ToList());
                var newRouteGUIDs = Routes.Select(r => r.GUID).ToList();

                RouteViewModel click = null;

                // With before [A, B] and after [A, B, C], diffs is [C] and C is selected. When
                // exactly one route is open after the read, that route is chosen even if it was
                // open already. When the read added no route or several, the count isn't 1 and the
                // identifier lookup is used.
                var diffs = newRouteGUIDs.Count == 1
                    ? newRouteGUIDs
                    : newRouteGUIDs.Except(routeGUIDsBeforeRead).ToList();

                if (diffs != null && diffs.Count() == 1)
                {
                    // First is enough here, because the GUID in diffs was taken from Routes
                    // itself.
                    click = Routes.First(r => r.GUID == diffs.First());
                }
                else
                {
                    // Returns null when the route could not be loaded; then nothing is selected
                    // and no property changes are raised.
                    click = Routes.FirstOrDefault(t => t.Identifier == route.Identifier);
                }

                if (click != null)
                {
                    // The path moves to the cache copy only when this call wrote one; a route
                    // that was open already keeps the file it is loaded from.
                    if (File.Exists(gpxSourceFilePath))
                    {
                        click.GpxSourceFilePath = gpxSourceFilePath;
                    }

                    // The hashtags come from the database route, so the view model shows the
                    // stored tags.
                    click.HashTags = route.HashTags;

                    // Unselect all other track entries
                    RouteViewModel.ClearSelection(Routes);

                    click.IsSelected = true;

                    // IsHashTagMatch returning false or null both count as no match; in that case
                    // the active filter is dropped, otherwise a change notification for
                    // HashTagFilter is raised so its bindings read it again.
                    if (IsHashTagFilterActive && HashTagFilter.IsHashTagMatch(click.HashTags) != true)
                    {
                        HashTagFilter = null;
                    }
                    else
                    {
                        OnPropertyChanged(nameof(HashTagFilter));
                    }

                    click.IsSelected = true;

                    // Set last, after selection and filter handling, so the current route is
                    // already selected.
                    this.CurrentRoute = click;

                    // Select the current sorting
                    OnPropertyChanged(nameof(SelectedRouteSorting));
                }
            }
            catch (Exception ex)
            {
                // No exception leaves this method; the user only sees the message text.
                MessageBoxEx.Show("Loading the route failed: " + ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// POIs are checked first, so a message carrying both lists only previews POIs; a message
        /// with neither does nothing.
        /// </summary>
        private void OnDisplayDatabaseItemsOnMap(DisplayDatabaseItemsOnMapMessage message)
        {
            if (message.POIs != null)
            {
                this.PreviewPOIs(message);
            }
            else if (message.PushpinViewModels != null)
            {
                this.PreviewTracksOrRoutes(message);
            }
        }

        /// <summary>
        /// IsDatabaseItemPreviewActive chooses the direction: true adds each POI to the map, false
        /// removes each one by GUID.
        /// </summary>
        private void PreviewPOIs(DisplayDatabaseItemsOnMapMessage message)
        {
            if (message.IsDatabaseItemPreviewActive)
            {
                foreach (var poi in message.POIs)
                {
                    // The flag is set before TryAddPOI, so the POI is already marked as a preview
                    // item when the map receives it.
                    poi.IsPreviewItem = true;

                    Map.TryAddPOI(poi);
                }
            }
            else
            {
                foreach (var poi in message.POIs)
                {
                    Map.TryRemovePOIByGUID(poi.GUID);
                }
            }
        }

        /// <summary>
        /// Each pushpin view model toggles: a matching pushpin on the map is removed whatever the
        /// preview flag says, a missing one is added only while preview is active.
        /// </summary>
        private void PreviewTracksOrRoutes(DisplayDatabaseItemsOnMapMessage message)
        {
            foreach (var pushpinViewModel in message.PushpinViewModels)
            {
                // Null entries in the list are skipped.
                if (pushpinViewModel == null)
                {
                    continue;
                }

                // Items whose GUID belongs to a loaded POI are left alone, so a preview never adds
                // or removes a POI's pushpin.
                if (POIs.Any(p => p.GUID == pushpinViewModel.GUID))
                {
                    continue;
                }

                // A match needs both the same GUID and the same TemplateName; the same GUID under
                // another template counts as not found and gets its own pushpin.
                if (Map.Children.OfType<Pushpin>()
                    .Any(p =>
                        p.DataContext is PushpinViewModel &&
                        (p.DataContext as PushpinViewModel).GUID == pushpinViewModel.GUID &&
                        (p.DataContext as PushpinViewModel).TemplateName == pushpinViewModel.TemplateName))
                {
                    // Pushpin found - remove it
                    var pushpin = Map.Children.OfType<Pushpin>().First(p =>
                        p.DataContext is PushpinViewModel &&
                        (p.DataContext as PushpinViewModel).GUID == pushpinViewModel.GUID &&
                        (p.DataContext as PushpinViewModel).TemplateName == pushpinViewModel.TemplateName);

                    Map.Children.Remove(pushpin);
                }
                else
                {
                    if (message.IsDatabaseItemPreviewActive)
                    {
                        Pushpin pushpin = new Pushpin()
                        {
                            Location = pushpinViewModel.Location,
                            DataContext = pushpinViewModel,
                        };

                        // The template is chosen by the view model's TemplateName, which is also
                        // part of the match test above.
                        SetTemplateToPushpin(pushpin, pushpinViewModel.TemplateName);

                        Map.TryAddPushPin(pushpin);
                    }
                    else
                    {
                        // With preview off and no matching pushpin, every pushpin bound to a
                        // PushpinViewModel is removed, not just this item's. The list is built
                        // first so Children isn't changed while it is enumerated.
                        var toBeRemovedPushpins = Map.Children.OfType<Pushpin>().Where(p => p.DataContext is PushpinViewModel).ToList();
                        
                        foreach (var pushpin in toBeRemovedPushpins)
                        {
                            Map.Children.Remove(pushpin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes POIs visible first, then shows either the listed POIs or all of them.
        /// </summary>
        private void OnRefreshPOIs(RefreshPOIsMessage message)
        {
            if (IsPOIsVisible == false)
            {
                IsPOIsVisible = true;
            }

            // A null or empty list shows all POIs; listed POIs whose GUID isn't in the POIs
            // collection are skipped.
            if (message.POIs != null && message.POIs.Count > 0)
            {
                foreach (var poi in message.POIs)
                {
                    var poiViewModel = POIs.FirstOrDefault(p => p.GUID == poi.GUID);

                    if (poiViewModel != null)
                    {
                        DisplayPOIOnMap(poiViewModel);
                    }
                }
            }
            else
            {
                // Display all POIs on map
                DisplayPOIsOnMap();
            }
        }

        /// <summary>
        /// A message with a null POI leaves the info popup as it is.
        /// </summary>
        private void OnShowPOIDetails(ShowPOIDetailsMessage message)
        {
            if (message.POI != null)
            {
                this.InfoPopupViewModel.DisplayInfos(message.POI);
            }
        }

        /// <summary>
        /// Same as the POI details handler, for a pushpin view model.
        /// </summary>
        private void OnShowPushpinDetails(ShowPushpinDetailsMessage message)
        {
            if (message.PushpinViewModel != null)
            {
                this.InfoPopupViewModel.DisplayInfos(message.PushpinViewModel);
            }
        }

        /// <summary>
        /// Shows the info provider in the enlarged photo popup; a null provider is ignored.
        /// </summary>
        private void OnEnlargeInfoPopupView(EnlargeInfoPopupViewMessage message)
        {
            if (message.InfoProvider != null)
            {
                this.PhotoPopupViewModel.DisplayInfos(message.InfoProvider);
            }
        }

        /// <summary>
        /// Finds the POI entity by GUID, edits a copy of it in a modal dialog, writes the fields
        /// back and saves, then swaps the view model in POIs and its pushpin on the map. An unknown
        /// GUID does nothing and leaves message.DialogResult unset.
        /// </summary>
        private void OnEditPOI(EditPOIMessage message)
        {
            try
            {
                var poi = DB.POIs.FirstOrDefault(p => p.GUID == message.GUID);

                if (poi != null)
                {
                    // The dialog edits a new PoiViewModel, so the entity is changed only in the
                    // copy-back below and only after OK.
                    POIEditViewModel poiEditViewModel = new POIEditViewModel(this, new PoiViewModel(poi));

                    POIEditView dlg = new POIEditView();

                    dlg.Owner = this.Parent;
                    dlg.DataContext = poiEditViewModel;

                    // ShowDialog returns a nullable bool; the result is passed back through the
                    // message, and false or null leaves the entity unchanged.
                    message.DialogResult = dlg.ShowDialog();
                    if (message.DialogResult == true)
                    {
                        // Category and type are looked up by name; when no name matches,
                        // FirstOrDefault gives null and the POI ends up without a category or
                        // type.
                        poi.POICategory = DB.POICategories.FirstOrDefault(C => C.Name == poiEditViewModel.PoiViewModel.Category);
                        poi.POIType = DB.POITypes.FirstOrDefault(t => t.Name == poiEditViewModel.PoiViewModel.Type);

                        poi.Name = poiEditViewModel.PoiViewModel.Name;
                        poi.Phone = poiEditViewModel.PoiViewModel.Phone;
                        poi.Address = poiEditViewModel.PoiViewModel.Address;
                        poi.Description = poiEditViewModel.PoiViewModel.Description;
                        poi.Comment = poiEditViewModel.PoiViewModel.Comment;
                        poi.WebSite = poiEditViewModel.PoiViewModel.WebSite;
                        // The coordinates come from the edited Location.
                        poi.Latitude = poiEditViewModel.PoiViewModel.Location.Latitude;
                        poi.Longitude = poiEditViewModel.PoiViewModel.Location.Longitude;
                        poiEditViewModel.PoiViewModel.HashTags = poiEditViewModel.PoiViewModel.HashTags;
                        // The stored hashtags are the ones selected in the dialog's hashtag
                        // selector.
                        poi.HashTags = poiEditViewModel.HashTagSelectorViewModel.SelectedHashTags;

                        // Saved before the UI collections are touched, so a failed save shows the
                        // error box and leaves POIs and the map as they were.
                        this.DB.SaveChanges();

                        // Only a POI that is already loaded is refreshed; the new view model built
                        // from the saved entity is appended at the end of POIs, not put back at
                        // its old position.
                        if (POIs.Any(p => p.GUID == poi.GUID))
                        {
                            // Remove the old POI from the POIs collection
                            var oldPOI = POIs.First(p => p.GUID == poi.GUID);

                            POIs.Remove(oldPOI);

                            // Add the edited POI to the POIs collection
                            oldPOI = new PoiViewModel(poi);

                            POIs.Add(oldPOI);

                            // Remove the old POI from the map
                            if (Map.Children.OfType<Pushpin>().Any(p => p.DataContext is PoiViewModel &&
                                ((PoiViewModel)p.DataContext).GUID == oldPOI.GUID))
                            {
                                // The matches are copied to a list first so the removals don't
                                // change Children while it is being enumerated.
                                foreach (var pushpin in Map.Children.OfType<Pushpin>().Where(p =>
                                    p.DataContext is PoiViewModel &&
                                    ((PoiViewModel)p.DataContext).GUID == oldPOI.GUID).ToList())
                                {
                                    Map.Children.Remove(pushpin);
                                }

                                // Add the edited POI to the map
                                Map.TryAddPushPin(oldPOI.Pushpin);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Editing the POI failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes the POIs to GPX files in the export directory, one file per category, and reports
        /// the number of files and POIs when done.
        /// </summary>
        private void OnStartExportPOIsToComputer(StartExportPOIsToComputerMessage message)
        {
            try
            {
                if (message.POIs == null || message.POIs.Any() == false)
                {
                    return;
                }

                // The directory is asked for only once; it is stored and saved in the settings for
                // later exports.
                if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                {
                    Settings.Default.POIExportDirectory = GetPOIExportDirectoryName();
                    Settings.Default.Save();
                }

                // Bring up a progress dialog to show that records are being exported
                ProgressInfoManager
                    .Current
                    .Open(
                    Parent,
                    0,
                    DB.POICategories.Count(),
                    0,
                    Resources.Progress_POIExportStarted);

                // exportCount counts category files and countPOIsInExportFile adds up the POIs
                // across all of them; both appear in the final message.
                int exportCount = 0;
                int countPOIsInExportFile = 0;

                var poiViewModels = message.HasPOIs ? message.POIs : this.POIs.ToList();
                // When the message carries its own POIs, the simple filename form is passed to the
                // GPX export.
                bool poiFilenamesSimpleForm = message.HasPOIs;

                // Export all POIs
                if (poiViewModels != null && poiViewModels.Any())
                {
                    // Sorting before grouping keeps POIs ordered by name inside each file, and the
                    // groups appear in the order of their first POI by name; with "Bakery" (Food),
                    // "Cafe" (Drinks) and "Diner" (Food), Food comes first with Bakery then Diner.
                    foreach (var POIItems in poiViewModels.OrderBy(p => p.Name).GroupBy(
                        p => p.Category))
                    {
                        // A null category goes under the "no category" resource text, and invalid
                        // filename characters are then stripped from it.
                        string categoryName = POIItems.First().Category != null ? POIItems.First().Category : Resources.Text_NoCategory;
                        string categoryFilename = FilenameHelper.RemoveInvalidCharactersFromFilename(categoryName);

                        exportCount++;

                        // Update the progress dialog
                        ProgressInfoManager.Current.ReportProgress(
                            string.Format(Resources.Progress_POICategory, categoryName),
                            "OnStartExportPOIsToComputer");

                        // Cancellation is checked once per category, so the file of the category
                        // in progress is still started.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            // User canceled, get out
                            break;
                        }

                        // (Give the form a chance to repaint)
                        Thread.Sleep(200);

                        // Get the filename to export POIs to
                        string gpxFilename = null;

                        // Simple names give "<category>.gpx"; otherwise the name is
                        // "yyyy.MM.dd-POI-Export-[<category>].gpx" built from today's date, so
                        // exports on different days don't share names.
                        if (Settings.Default.POIExportSimpleFilenames)
                        {
                            gpxFilename = Path.Combine(
                                Settings.Default.POIExportDirectory,
                                $"{categoryFilename}.gpx");
                        }
                        else
                        {
                            gpxFilename = Path.Combine(
                                Settings.Default.POIExportDirectory,
                                $"{DateTime.Now.ToString("yyyy.MM.dd")}-POI-Export-[{categoryFilename}].gpx");
                        }


                        // Export all POIs of the given category to the given file
                        countPOIsInExportFile = countPOIsInExportFile + POIItems.Count();

                        // This call isn't awaited: the loop moves on to the next category at once,
                        // and failures only reach the trace through the callback, not the catch
                        // below.
                        GpxHelper.ExportPOIsToGPXFileAsync(
                            Parent,
                            POIItems.ToList(),
                            gpxFilename,
                            message.POITargetDeviceType,
                            poiFilenamesSimpleForm).FireAndForgetSafe(error =>
                            {
                                Trace.WriteLine($"ExportPOIsToGPXFileAsync failed: {error}", "Error");
                            });
                    }
                }

                // Give the user visual feedback about the number of exported files, if any
                if (exportCount > 0)
                {
                    // The progress window is closed before the summary appears; when no category
                    // was reached no summary is shown.
                    ProgressInfoManager.Current.Close(
                        false,
                        "OnStartExportPOIsToComputer");

                    MessageDialog.Show(
                        string.Format(
                            Resources.Message_POIsSuccessfullyExported,
                            exportCount,
                            countPOIsInExportFile));
                }
            }
            catch (Exception ex)
            {
                // Close any open progress window
                ProgressInfoManager.Current.Close(
                    false,
                    "OnStartExportPOIsToComputer");

                // Shows the error text inside the export-failed message; the finally block then
                // closes the progress window once more.
                MessageBoxEx.Show(
                    string.Format(
                        Resources.Message_POIExportFailed,
                        ex.Message),
                    Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
            finally
            {
                // Close any open progress window
                ProgressInfoManager.Current.Close(
                    false,
                    "OnStartExportPOIsToComputer");
            }
        }

        /// <summary>
        /// Ends sharing mode when it is on and opens the settings view; the POI Loader handler
        /// below does the same.
        /// </summary>
        private void OnInstallGpsBabelRequested(InstallGpsBabelRequestedMessage message)
        {
            if (IsSharingActive)
            {
                this.IsSharingActive = false;
            }

            this.SettingsViewModel.IsSettingsViewActive = true;
        }

        private void OnInstallPOILoaderRequested(InstallPOILoaderRequestedMessage message)
        {
            if (IsSharingActive)
            {
                this.IsSharingActive = false;
            }

            this.SettingsViewModel.IsSettingsViewActive = true;
        }

        /// <summary>
        /// The order of checks matters: the GPI procedure wins for any device, then TomTom and
        /// Garmin by device type, the ASC procedure only for other devices, and device type None
        /// last. Any other combination does nothing.
        /// </summary>
        private void OnStartExportPOIsToDevice(StartExportPOIsToDeviceMessage message)
        {
            if (message.ExportProcedure == POIExportProcedureEnum.GPIToHdOrGarminDevice)
            {
                this.OnStartExportPOIsToGPIFiles(message);
            }
            else if (message.POITargetDeviceType == POITargetDeviceType.TomTom)
            {
                this.OnStartExportPOIsToTomTomDeviceCore(message);
            }
            else if (message.POITargetDeviceType == POITargetDeviceType.Garmin)
            {
                this.OnStartExportPOIsToDeviceCore(message);
            }
            else if (message.ExportProcedure == POIExportProcedureEnum.ASCToFileSystem)
            {
                this.OnStartExportPOIsToASCFiles(message);
            }
            else if (message.POITargetDeviceType == POITargetDeviceType.None)
            {
                this.OnStartExportPOIsToDeviceCore(message);
            }
        }

        /// <summary>
        /// Runs as async void with its own catch. Each category is written to a GPX file in the
        /// temp folder and then converted and uploaded, moved to the export directory, or uploaded
        /// as GPX, depending on the export procedure setting.
        /// </summary>
        private async void OnStartExportPOIsToDeviceCore(StartExportPOIsToDeviceMessage message)
        {
            try
            {
                // The check is on the loaded POIs, not on the message's POIs.
                if (POIs == null || POIs.Count() == 0)
                {
                    return;
                }

                // The GPS Babel and GPX upload procedures need a connected device; without one the
                // user is told and nothing is exported.
                if (Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPSBabelToGarminDevice ||
                    Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPXUploadedToDevice)
                {
                    if (IsDeviceConnected == false)
                    {
                        MessageDialog.Show(
                            Parent,
                            Resources.Error_ConnectSupportedDeviceToExportPOIs);

                        return;
                    }
                }

                // Check whether the POI export directory is set - if not, set it
                if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                {
                    Settings.Default.POIExportDirectory = GetPOIExportDirectoryName();

                    // An export directory that is still empty after asking stops the export.
                    if (string.IsNullOrEmpty(Settings.Default.POIExportDirectory))
                    {
                        return;
                    }
                }

                // Remove all content from the temp directory
                this.CleanupDirectory(Settings.Default.POIExportDirectory);

                var poiViewModels = message.HasPOIs ? message.POIs : this.POIs.ToList();

                // Export all POIs
                foreach (var POIItems in poiViewModels.OrderBy(p => p.Name).GroupBy(
                    p => p.Category))
                {
                    string categoryName = FilenameHelper.RemoveInvalidCharactersFromFilename(POIItems.Key != null ? POIItems.Key : Resources.Text_NoCategory);

                    // Get the filename to export POIs to
                    string gpxFilename = null;

                    // Files go to the system temp path first; only the POI Loader procedure moves
                    // them into the export directory later.
                    if (Settings.Default.POIExportSimpleFilenames)
                    {
                        gpxFilename = Path.Combine(
                            Path.GetTempPath(),
                            $"{categoryName}.gpx");
                    }
                    else
                    {
                        gpxFilename = Path.Combine(
                            Path.GetTempPath(),
                            $"{DateTime.Now.ToString("yyyy.MM.dd")}-POI-Export-[{categoryName}].gpx");
                    }

                    // The export is awaited, so the File.Exists checks below see the written file.
                    try
                    {
                        // Awaited with the simple filename form always on, so the next steps see
                        // the finished file.
                        await GpxHelper.ExportPOIsToGPXFileAsync(
                            Parent,
                            POIItems.ToList(),
                            gpxFilename,
                            message.POITargetDeviceType,
                            true);
                    }
                    catch (Exception error)
                    {
                        // A failed export is only traced; the File.Exists checks below then skip
                        // this category and the loop goes on.
                        Trace.WriteLine($"ExportPOIsToGPXFileAsync failed: {error}", "Error");
                    }

                    // && binds tighter than ||, so this branch runs for Garmin devices, or for
                    // device type None with the POI Loader procedure; None with another procedure
                    // goes to the plain GPX upload below.
                    if (message.POITargetDeviceType == POITargetDeviceType.Garmin ||
                        message.POITargetDeviceType == POITargetDeviceType.None && Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.POILoaderToHdOrGarminDevice)
                    {
                        // Check whether the export is meant for GPX/GPI or for executing POI_Loader
                        if (Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPSBabelToGarminDevice ||
                            Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPXUploadedToDevice)
                        {
                            // The tool check runs inside the loop after the file has been written;
                            // a missing tool ends the whole export, and categories handled earlier
                            // stay done.
                            if (IsGpsBabelInstalled == false)
                            {
                                this.IsSharingActive = false;

                                ShowGpsBabelInstallHint();

                                return;
                            }
                        }
                        else if (Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.POILoaderToHdOrGarminDevice)
                        {
                            if (IsPOILoaderInstalled == false)
                            {
                                this.IsSharingActive = false;

                                ShowPOILoaderInstallHint();

                                return;
                            }
                        }

                        if (File.Exists(gpxFilename))
                        {
                            // Check whether the export is meant for GPX/GPI or for executing POI_Loader
                            if (Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPSBabelToGarminDevice ||
                                Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.GPXUploadedToDevice)
                            {
                                // Proximity is checked over all exported POIs, not this category
                                // alone, so one POI with a proximity makes every category convert
                                // with proximity data.
                                bool hasProximityInformation = poiViewModels.Any(p => p.Proximity != null);

                                // Convert the GPXfile to GPI format
                                string gpxTargetFilename = POIHelper.ConvertGPXToGPI(
                                        Parent,
                                        categoryName,
                                        gpxFilename,
                                        hasProximityInformation);

                                // Check if the conversion succeeded
                                if (gpxTargetFilename != null && File.Exists(gpxTargetFilename))
                                {
                                    // Upload POIs to the device
                                    POIHelper.UploadGPIToDevice(
                                        Parent,
                                        gpxTargetFilename);
                                }
                            }
                            else if (Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.POILoaderToHdOrGarminDevice)
                            {
                                // File.Move without overwrite throws IOException when the export
                                // directory already holds a file of that name, which ends the
                                // export through the outer catch.
                                File.Move(gpxFilename, Path.Combine(Settings.Default.POIExportDirectory, Path.GetFileName(gpxFilename)));
                            }
                        }
                    }
                    else
                    {
                        // Other cases upload the GPX file as written to the device's GPX folder
                        // from the settings.
                        if (File.Exists(gpxFilename))
                        {
                            // Upload POIs to the device
                            POIHelper.UploadGPXToDevice(
                                this.Parent,
                                gpxFilename,
                                Settings.Default.SupportedDeviceGPXFolder);
                        }
                    }
                }

                // The POI Loader starts once after all categories have been moved, and WaitForExit
                // blocks the thread the method resumed on until it closes.
                if (Settings.Default.POIExportProcedure == (int)POIExportProcedureEnum.POILoaderToHdOrGarminDevice)
                {
                    Process p = Process.Start(GetPOILoaderExecutable());
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // Any failure, from directory setup to starting the loader, ends the export with
                // this message.
                MessageBoxEx.Show(
                    string.Format(
                        Resources.Message_POIExportFailed,
                        ex.Message),
                    Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        #endregion
    }
}
