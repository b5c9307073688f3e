/*
 * Handles the database view's file and editing actions on the selected tracks, routes and POIs.
 * These cover copying POI picture attachments to a folder, previewing a POI image, counting
 * records whose GPX file is missing, filtering by a map location, importing dropped files,
 * renaming and hashtag editing. Command properties create their CommandHandler on first access and
 * cache it in a backing field, and most handlers catch exceptions and write them to Trace instead
 * of rethrowing. A drop runs several imports in sequence and reads ProgressInfoManager.Current's
 * cancellation flag between the steps. Track and route renames write the new name into the GPX
 * file first, then re-read that file and copy the name and recomputed identifier into the database
 * record before saving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels;

public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
{
    #region Commands

    #region ExportPOIPicturesCommand

    /// <summary>
    /// Copies the attachment file of each selected POI into a folder the user picks, using the
    /// POI's attachment value as the target file name. Nothing happens unless at least one selected
    /// POI has an attachment and the dialog returns Ok. A failed copy is logged and skipped so the
    /// remaining files are still processed. The outer catch also shows the error to the user.
    /// </summary>
    private void ExecuteExportPOIPicturesCommand()
    {
        try
        {
            // OfType drops selection entries that are not POIs, and the Where drops POIs without
            // an attachment; for example, three selected POIs with one null attachment leave two.
            List<POI> selectedPois = SelectedPOIs.OfType<POI>().Where(p => p.Attachment != null).ToList();

            if (selectedPois.Any())
            {
                // The picker starts in the folder stored in the LastJpgFolder setting, passed
                // through PathHelper.GetDirectoryOrDefault.
                CommonOpenFileDialog dialog = new()
                {
                    Title = Resources.Text_SelectFolder,
                    IsFolderPicker = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastJpgFolder),
                };

                CommonFileDialogResult result = CommonDialogHelper.ShowDialog(dialog);

                if (result == CommonFileDialogResult.Ok)
                {
                    string folderName = dialog.FileName;

                    int fileCounter = 0;

                    foreach (POI poi in selectedPois)
                    {
                        // pictureName becomes the destination file name, while filename is the
                        // resolved source path; a POI is skipped when either is empty or when the
                        // source file does not exist.
                        string pictureName = DatabaseFileHelper.ToAttachmentValue(poi.Attachment);

                        string filename = DatabaseFileHelper.ResolvePoiFile(poi.Attachment);

                        // Ist der Dateiname gültig?
                        if (!string.IsNullOrEmpty(pictureName) && !string.IsNullOrEmpty(filename))
                        {
                            // Datei vorhanden?
                            if (File.Exists(filename))
                            {
                                string destinationFilename = Path.Combine(folderName, pictureName);

                                try
                                {
                                    // Datei in neues Verzeichnis kopieren
                                    File.Copy(filename, destinationFilename, overwrite: true);

                                    // Incremented only after File.Copy returns, so the reported
                                    // count covers successful copies only; overwrite: true
                                    // replaces a same-named file already in the target folder.
                                    fileCounter++;
                                }
                                catch (Exception exc)
                                {
                                    Trace.WriteLine($"DatabaseViewModel.ExecuteExportPOIPicturesCommand failed: {exc}", "Error");
                                }
                            }
                        }
                    }

                    // For example, two successful copies out of three attempts produce
                    // "<ExportFinished>: 2 <FilesExported>".
                    string message = $"{Resources.Text_ExportFinished}: {fileCounter} {Resources.Text_FilesExported}";

                    MessageDialog.Show(MainViewModel.Parent, message);
                }
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteExportPOIPicturesCommand failed: {exc}", "Error");

            _ = MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    #endregion

    #region PreviewPOIImageCommand

    /// <summary>
    /// The command parameter is cast to string and treated as a POI GUID, so a non-string parameter
    /// throws InvalidCastException inside the handler.
    /// </summary>
    public ICommand PreviewPOIImageCommand
    {
        get
        {
            return previewPOIImageCommand ??= new CommandHandler(guid => ExecutePreviewPOIImageCommand((string)guid), () => true);
        }
    }

    /// <summary>
    /// Looks up the POI by GUID and shows the preview only when its attachment resolves to a file
    /// that exists. The preview is hidden only when no POI matches or the POI has no attachment.
    /// When the attachment is set but the file is missing, the current visibility and filename stay
    /// as they were.
    /// </summary>
    private void ExecutePreviewPOIImageCommand(string guid)
    {
        POI poi = DB.POIs.FirstOrDefault(p => p.GUID == guid);

        if (poi != null &&
            !string.IsNullOrEmpty(poi.Attachment))
        {
            string pathname = DatabaseFileHelper.ResolvePoiFile(poi.Attachment);

            if (!string.IsNullOrEmpty(pathname) && File.Exists(pathname))
            {
                CurrentPOIImagePreviewFilename = pathname;
                IsPOIImagePreviewVisible = true;
            }
        }
        else
        {
            IsPOIImagePreviewVisible = false;
        }
    }

    #endregion

    #region CheckDatabaseIntegrityCommand

    /// <summary>
    /// Combined number of tracks and routes whose attachment file was not found during the last
    /// CheckDatabaseIntegrity run; only that method sets it.
    /// </summary>
    public int RecordsWithoutFile { get; private set; }

    /// <summary>
    /// Counts tracks and routes whose attachment file is missing and logs each one as a Warning,
    /// without removing any record. For example, two tracks and one route without files give 3. The
    /// wait cursor is reset to Arrow in finally even when an exception escapes, and such exceptions
    /// propagate to the caller because there is no catch.
    /// </summary>
    public void CheckDatabaseIntegrity(GpxDataModel db)
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;

            int count = 0;

            // prüft, ob die Datei vorhanden ist
            // ToList() für eine Kopie, so dass die Schleife und DB änderbar bleiben
            foreach (Track track in db.Tracks.ToList())
            {
                // Wenn die Datei fehlt, wird der Eintrag gezählt und protokolliert
                if (!DatabaseFileHelper.Exists(DatabaseFileKind.Track, track.Attachment))
                {
                    count++;

                    Trace.WriteLine($"DatabaseViewModel.CheckDatabaseIntegrity: Track #{track.Id} '{track.Name}' ohne Datei ({track.Attachment}).", "Warning");
                }
            }

            foreach (Route route in db.Routes.ToList())
            {
                if (!DatabaseFileHelper.Exists(DatabaseFileKind.Route, route.Attachment))
                {
                    count++;

                    Trace.WriteLine($"DatabaseViewModel.CheckDatabaseIntegrity: Route #{route.Id} '{route.Name}' ohne Datei ({route.Attachment}).", "Warning");
                }
            }

            // Anzahl der "leeren" Einträge
            RecordsWithoutFile = count;
            // The auto-property raises no change notification itself, so bindings learn about the
            // new count only through this call.
            OnPropertyChanged(nameof(RecordsWithoutFile));
        }
        finally
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
    #endregion

    #region FindTracksByLocationCommand

    /// <summary>
    /// Shows the location as the search text, then filters the list of the currently selected
    /// category. For categories other than Tracks and Routes, only the search text changes. Errors
    /// are shown in a message box.
    /// </summary>
    public void StartLocationSearch(Location location)
    {
        try
        {
            // Suchparameter anzeigen
            SearchParameters = location.ToFormattedString();

            switch (SelectedCategory)
            {
                case DatabaseCategoryEnum.Tracks:
                    FilterTracksByLocation(location);
                    break;

                case DatabaseCategoryEnum.Routes:
                    FilterRoutesByLocation(location);
                    break;

                default:
                    break;
            }
        }
        catch (Exception exc)
        {
            _ = MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    #endregion

    #region DragAndDropCommand

    public ICommand DragAndDropCommand
    {
        get
        {
            // The parameter is cast to DragEventArgs, so the command must be bound to a drag event
            // that passes its event args.
            return dragAndDropCommand ??= new CommandHandler(args => ExecuteDragAndDropCommand((DragEventArgs)args), () => true);
        }
    }

    /// <summary>
    /// Because the method is async void, the try/catch is the only place errors are handled, and
    /// they are only logged. Drops without file data are ignored and not marked handled. If any
    /// .gpx file is present, only GPX tracks, routes and POIs are imported, and .kak, .vcf or .msg
    /// files in the same drop are skipped. Otherwise the first matching type wins, checked in the
    /// order kak, vcf, msg. For example, dropping a.gpx and b.vcf imports from a.gpx only, then
    /// passes both files to ImportPhotos.
    /// </summary>
    private async void ExecuteDragAndDropCommand(DragEventArgs args)
    {
        try
        {
            if (args.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Handled markieren, wichtig eigentlich nur für die Liste
                args.Handled = true;

                // GetData returns object, and the FileDrop format carries the dropped paths as a
                // string array.
                string[] files = (string[])args.Data.GetData(DataFormats.FileDrop);

                if (files != null &&
                    files.Any())
                {
                    // Dropped Files ermitteln
                    string[] gpxFiles = files.Where(f => f.EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase)).ToArray();

                    if (gpxFiles != null &&
                        gpxFiles.Any())
                    {
                        // Verarbeite die Tracks (nach dem Import wird nicht mehr aktualisiert (für große Datenmengen))
                        await ImportTracksCoreAsync(gpxFiles, skipExistingTracks: false);

                        // Abbruch?
                        if (!ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            // Verarbeite die Routen (nach dem Import wird nicht mehr aktualisiert (für große Datenmengen))
                            await ImportRoutesCoreAsync(gpxFiles, skipExistingRoutes: false);
                        }

                        // Abbruch?
                        if (!ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            // POIs importieren
                            GpxHelper.ImportPOIsFromGpxFiles(MainViewModel.Parent, [.. gpxFiles], DB);
                        }
                    }
                    else if (files.Any(f => f.EndsWith(".kak", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // Only the .kak files are passed on; other dropped files in this branch
                        // are left to the photo import below.
                        List<string> kakFiles = files.Where(f => f.EndsWith(".kak", StringComparison.InvariantCultureIgnoreCase)).ToList();

                        // POIs importieren
                        GpxHelper.ImportPOIsFromKAKFiles(MainViewModel.Parent, kakFiles, DB);
                    }
                    else if (files.Any(f => f.EndsWith(".vcf", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The vCard and msg importers receive the full drop list and filter by
                        // extension themselves.
                        await ImportVCardsAsync(files);
                    }
                    else if (files.Any(f => f.EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        await ImportContactsFromMsgFilesAsync(files);
                    }

                    // Abbruch?
                    if (!ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        // Importiere eventuell vorhandene Bilder der Files
                        MainViewModel.ImportPhotos(files);
                    }
                }

                // Runs for every file drop, including when the dropped list is empty or the import
                // was cancelled.
                RefreshView();
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteDragAndDropCommand failed: {exc}", "Error");
        }
    }

    /// <summary>
    /// Asks first through ContactImportDialog and returns unless the result is true; the finally
    /// block still calls Close in that case. Progress text is reported before each file, starting
    /// at 1, so three files show "1/3", "2/3", "3/3". Cancellation is checked after reporting, so a
    /// cancel request stops before the next file is read. Contacts are read with addToPOIListAndMap
    /// false. POI visibility is switched on after the loop, also when cancelled, but not when the
    /// dialog is declined or an exception occurs.
    /// </summary>
    private async Task ImportVCardsAsync(string[] files)
    {
        try
        {
            if (ContactImportDialog.ShowDialog(MainViewModel) != true)
            {
                return;
            }

            string[] vcfFiles = files.Where(f => f.EndsWith(".vcf", StringComparison.InvariantCultureIgnoreCase)).ToArray();

            if (vcfFiles != null &&
                vcfFiles.Any())
            {
                // The progress range runs from 0 to the number of .vcf files, with the initial
                // text showing 0 of that number.
                int max = vcfFiles.Count();

                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, max, 0, text: $"{Resources.Progress_ReadingContacts}... 0/{max}");

                int counter = 1;

                foreach (string file in vcfFiles)
                {
                    ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ReadingContacts}... {counter++}/{max}");

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    // Read VCard file
                    await ContactsHelper.ReadVCardAsync(file, MainViewModel, addToPOIListAndMap: false);
                }
            }

            MainViewModel.IsPOIsVisible = true;
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ImportVCards failed: {exc}", "Error");
        }
        finally
        {
            ProgressInfoManager.Current.Close();
        }
    }

    /// <summary>
    /// Works like ImportVCardsAsync, including the confirmation dialog, the progress counting and
    /// the cancellation check. The difference is that it filters .msg files and reads each one with
    /// ContactsHelper.ReadMsgFileAsync.
    /// </summary>
    private async Task ImportContactsFromMsgFilesAsync(string[] files)
    {
        try
        {
            if (ContactImportDialog.ShowDialog(MainViewModel) != true)
            {
                return;
            }

            string[] msgFiles = files.Where(f => f.EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase)).ToArray();

            if (msgFiles != null &&
                msgFiles.Any())
            {
                int max = msgFiles.Count();

                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, max, 0, text: $"{Resources.Progress_ReadingContacts}... 0/{max}");

                int counter = 1;

                foreach (string file in msgFiles)
                {
                    ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ReadingContacts}... {counter++}/{max}");

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    // Read Msg file
                    await ContactsHelper.ReadMsgFileAsync(file, MainViewModel, addToPOIListAndMap: false);
                }
            }

            MainViewModel.IsPOIsVisible = true;
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ImportVCards failed: {exc}", "Error");
        }
        finally
        {
            ProgressInfoManager.Current.Close();
        }
    }
    #endregion

    #region ManageHashTagsTrackCommand

    /// <summary>
    /// CanExecute is always true, so the editor can open with an empty track selection.
    /// </summary>
    public ICommand ManageHashTagsTrackCommand
    {
        get
        {
            return manageHashTagsTrackCommand ??= new CommandHandler(ExecuteManageHashTagsTrackCommand, () => true);
        }
    }

    /// <summary>
    /// Opens the hashtag editor modally, owned by the main window, for the selected tracks; the
    /// view is refreshed only when the dialog returns true.
    /// </summary>
    private void ExecuteManageHashTagsTrackCommand()
    {
        try
        {
            HashTagsManageView view = new()
            {
                Owner = MainViewModel.GetMainWindow(),
                DataContext = new HashTagsManageViewModel(MainViewModel, SelectedTracks.OfType<Track>().ToList())
            };

            if (view.ShowDialog() == true)
            {
                // Wenn sich die Datenbank geändert hat, aktualisiere Ansicht
                RefreshViewCore();
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteManageHashTagsTrackCommand failed: {exc}", "Error");
        }
    }

    #endregion

    #region RenameTrackCommand

    /// <summary>
    /// Enabled only when the selection holds exactly one Track; the handler checks this again
    /// before acting.
    /// </summary>
    public ICommand RenameTrackCommand
    {
        get
        {
            return renameTrackCommand ??= new CommandHandler(ExecuteRenameTrackCommand, () => SelectedTracks != null && SelectedTracks.OfType<Track>().Count() == 1);
        }
    }

    /// <summary>
    /// Renaming starts by writing the new name into the track's GPX file, then re-reads the file
    /// and takes the first track from it. The identifier is recomputed from the re-read data, and
    /// the name and identifier are copied to the database record and saved. If the file yields no
    /// track, the file keeps the new name but the database record does not. A cancelled dialog
    /// changes nothing.
    /// </summary>
    private async void ExecuteRenameTrackCommand()
    {
        try
        {
            if (SelectedTracks != null && SelectedTracks.OfType<Track>().Count() == 1)
            {
                Track track = SelectedTracks.OfType<Track>().First();

                // Dialog anzeigen, Name abfragen
                RenameTrackDialog renameDialog = new()
                {
                    Owner = MainViewModel.Parent,
                    CurrentName = track.Name,
                    NewName = track.Name
                };

                // Abbruch?
                if (renameDialog.ShowDialog() == true)
                {
                    // The GPX path comes from the record's attachment value; the file update and
                    // the re-read both use it.
                    string filename = DatabaseFileHelper.ResolveTrackFile(track.Attachment);

                    // Trackname aktualisieren
                    await GpxHelper.UpdateTrackNameAsync(filename, renameDialog.NewName);

                    // Re-reading gives a view model built from the file's current content, so the
                    // identifier is computed from the updated file rather than from the old
                    // record.
                    List<TrackViewModel> tracks = await GpxHelper.ReadTracksFromGpxFileAsync(filename);

                    if (!tracks.IsNullOrEmpty())
                    {
                        // Only the first track in the file is used, even if the file contains more
                        // than one.
                        TrackViewModel trackViewModel = tracks.FirstOrDefault();

                        if (trackViewModel != null)
                        {
                            // den neuen Namen übernehmen, der Rest bleibt
                            trackViewModel.Name = renameDialog.NewName;

                            // Ident muss auch aktualisiert werden
                            await trackViewModel.UpdateIdentifier();

                            // Metadaten aktualisieren und speichern
                            track.Name = trackViewModel.Name;
                            track.Identifier = trackViewModel.Identifier;
                            // A single SaveChanges call persists both the name and the identifier
                            // of the tracked record.
                            DB.SaveChanges();
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteRenameRouteCommand failed: {exc}", "Error");
        }
    }

    #endregion

    #region RenameRouteCommand

    public ICommand RenameRouteCommand
    {
        get
        {
            // The async lambda lets the CommandHandler call the Task-returning handler; exceptions
            // inside it are caught by the handler's own try/catch.
            return renameRouteCommand ??= new CommandHandler(async () => await ExecuteRenameRouteCommand(), () => SelectedRoutes != null && SelectedRoutes.OfType<Route>().Count() == 1);
        }
    }

    /// <summary>
    /// Follows the same order as the track rename. It writes the name into the route's GPX file,
    /// re-reads the first route, updates its name and identifier, then copies both to the database
    /// record and saves. If the file yields no route, only the file is changed.
    /// </summary>
    private async Task ExecuteRenameRouteCommand()
    {
        try
        {
            if (SelectedRoutes != null && SelectedRoutes.OfType<Route>().Count() == 1)
            {
                Route route = SelectedRoutes.OfType<Route>().First();

                // Dialog anzeigen, Name abfragen
                RenameRouteDialog renameDialog = new()
                {
                    Owner = MainViewModel.Parent,
                    CurrentName = route.Name,
                    NewName = route.Name
                };

                // Abbruch?
                if (renameDialog.ShowDialog() == true)
                {
                    // The route's attachment value is resolved to the GPX path used by both the
                    // name update and the re-read.
                    string filename = DatabaseFileHelper.ResolveRouteFile(route.Attachment);

                    // Routenname aktualisieren
                    await GpxHelper.UpdateRouteNameAsync(filename, renameDialog.NewName);

                    List<RouteViewModel> routes = await GpxHelper.ReadRoutesFromGpxFileAsync(filename);

                    if (!routes.IsNullOrEmpty())
                    {
                        RouteViewModel routeViewModel = routes.FirstOrDefault();

                        if (routeViewModel != null)
                        {
                            // den neuen Namen übernehmen, der Rest bleibt
                            routeViewModel.Name = renameDialog.NewName;

                            // Ident muss auch aktualisiert werden
                            routeViewModel.UpdateIdentifier();

                            // Metadaten aktualisieren und speichern
                            route.Name = routeViewModel.Name;
                            route.Identifier = routeViewModel.Identifier;
                            DB.SaveChanges();
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteRenameRouteCommand failed: {exc}", "Error");
        }
    }

    #endregion

    #region RenamePOICommand

    public ICommand RenamePOICommand
    {
        get
        {
            // Enabled only when exactly one POI is selected.
            return renamePOICommand ??= new CommandHandler(ExecuteRenamePOICommand, () => SelectedPOIs != null && SelectedPOIs.OfType<POI>().Count() == 1);
        }
    }

    /// <summary>
    /// POI names are changed only in the database; no file is rewritten. After saving, the first
    /// visible POI with the same GUID gets the new name. The first map pushpin whose PoiViewModel
    /// has that GUID is renamed as well, so the list and map show the change without a reload.
    /// </summary>
    private void ExecuteRenamePOICommand()
    {
        try
        {
            if (SelectedPOIs != null && SelectedPOIs.OfType<POI>().Count() == 1)
            {
                POI poi = SelectedPOIs.OfType<POI>().First();

                // Dialog anzeigen, Name abfragen
                RenamePOIDialog renameDialog = new()
                {
                    Owner = MainViewModel.Parent,
                    CurrentName = poi.Name,
                    NewName = poi.Name
                };

                // Abbruch?
                if (renameDialog.ShowDialog() == true)
                {
                    // Metadaten aktualisieren und speichern
                    poi.Name = renameDialog.NewName;
                    DB.SaveChanges();

                    // Wenn das POI in den sichtbaren Gruppen ist, aktualisieren
                    if (MainViewModel.POIs.Any(p => p.GUID == poi.GUID))
                    {
                        // FirstOrDefault cannot return null here because the Any check above found
                        // a match.
                        MainViewModel.POIs.FirstOrDefault(p => p.GUID == poi.GUID).Name = poi.Name;
                    }

                    // im Grundlayer aktualisieren
                    if (MainViewModel.Map.Children.OfType<Pushpin>().Any(p => p.DataContext is PoiViewModel vm && vm.GUID == poi.GUID))
                    {
                        (MainViewModel.Map.Children.OfType<Pushpin>().First(p => p.DataContext is PoiViewModel vm && vm.GUID == poi.GUID).DataContext as PoiViewModel).Name = poi.Name;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteRenamePOICommand failed: {exc}", "Error");
        }
    }
    #endregion

    #region ManageHashTagsRouteCommand

    public ICommand ManageHashTagsRouteCommand
    {
        get
        {
            // CanExecute is always true, so the editor can open with an empty route selection.
            return manageHashTagsRouteCommand ??= new CommandHandler(ExecuteManageHashTagsRouteCommand, () => true);
        }
    }

    /// <summary>
    /// Opens the hashtag editor modally for the selected routes and refreshes the view only when
    /// the dialog returns true.
    /// </summary>
    private void ExecuteManageHashTagsRouteCommand()
    {
        try
        {
            HashTagsManageView view = new()
            {
                Owner = MainViewModel.GetMainWindow(),
                DataContext = new HashTagsManageViewModel(MainViewModel, SelectedRoutes.OfType<Route>().ToList())
            };

            if (view.ShowDialog() == true)
            {
                // Wenn sich die Datenbank geändert hat, aktualisiere Ansicht
                RefreshViewCore();
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteManageHashTagsRouteCommand failed: {exc}", "Error");
        }
    }

    #endregion

    #region ManageHashTagsPOICommand

    public ICommand ManageHashTagsPOICommand
    {
        get
        {
            // CanExecute is always true, so the editor can open with an empty POI selection.
            return manageHashTagsPOICommand ??= new CommandHandler(ExecuteManageHashTagsPOICommand, () => true);
        }
    }

    /// <summary>
    /// Opens the hashtag editor modally for the selected POIs and refreshes the view only when the
    /// dialog returns true.
    /// </summary>
    private void ExecuteManageHashTagsPOICommand()
    {
        try
        {
            HashTagsManageView view = new()
            {
                Owner = MainViewModel.GetMainWindow(),
                DataContext = new HashTagsManageViewModel(MainViewModel, SelectedPOIs.OfType<POI>().ToList())
            };

            if (view.ShowDialog() == true)
            {
                // Wenn sich die Datenbank geändert hat, aktualisiere Ansicht
                RefreshViewCore();
            }
        }
        catch (Exception exc)
        {
            Trace.WriteLine($"DatabaseViewModel.ExecuteManageHashTagsPOICommand failed: {exc}", "Error");
        }
    }
    #endregion

    #endregion

    #region Locks

    /// <summary>
    /// The three lock objects are static and readonly, so all DatabaseViewModel instances in the
    /// process share one object per collection and the reference never changes.
    /// </summary>
    private static readonly object tracksLock = new();
    private static readonly object routesLock = new();
    private static readonly object poisLock = new();

    #endregion
}
