/*
 * Runs the "export all data" action and the #HashTag and undock features of the main window. The
 * export takes the target sync folder, confirms clearing it, and copies tracks, routes and POIs
 * from the view model on the UI thread. A background task then writes the database export, the GPX
 * files and optional extra data, moving a five-step progress bar, and the result is reported
 * afterwards. WireHashTagHooks puts delegates on the view model, and the dialogs they open return
 * true only when something was committed. _smartFoldersWindow and _cacheExplorerWindow each hold
 * at most one undocked window and are cleared when it closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.Services.Import;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels.SmartFolders;
using DorsaTia.App.Views.CacheExplorer;
using DorsaTia.App.Views.SmartFolders;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Routing;
using DorsaTia.Data;
using EditableRouteItem = DorsaTia.App.ViewModels.RouteItemViewModel;
using TdMessageBox = DorsaTia.App.Helpers.MessageBox;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    #region Shell
    /// <summary>
    /// "Exportieren | Alle Daten" — schreibt alle Daten des Gesamtaustausches
    /// in den Synchronisationsordner.
    /// </summary>
    internal async Task ShellExportAllAsync()
    {
        // Without a view model there is nothing to export, so the method returns without any
        // message.
        if (_vm is null) return;
        try
        {
            // The configured sync folder is used only if it is set and exists. Otherwise the user
            // picks one, and a cancelled picker ends the export.
            var ordner = SynchronisationsOrdner;
            if (string.IsNullOrEmpty(ordner) || !Directory.Exists(ordner))
            {
                ordner = await WaehleSynchronisationsOrdnerAsync(L("Io_SelectExportDirectory"));
                if (string.IsNullOrEmpty(ordner)) return;
            }

            // Existing content is deleted only after the user confirms. If the cleanup reports
            // failure, a second confirmation decides whether to continue into a folder that may
            // still hold old files.
            if (!Gesamtaustausch.IstLeer(ordner))
            {
                if (!await TdMessageBox.ConfirmAsync(
                        this, L("Io_WarnFilesWillBeDeleted") + Environment.NewLine + ordner,
                        L("Db_Text_Caution"), MessageBoxIcon.Error)) return;
                if (!Gesamtaustausch.Leere(ordner) &&
                    !await TdMessageBox.ConfirmAsync(
                        this, L("Io_WarnCleanupFailed"), L("Db_Text_Caution"),
                        MessageBoxIcon.Warning)) return;
            }

            // Tracks, routes and POIs are copied into plain lists here, before Task.Run, so the
            // background work never reads the view-model collections. Rows without a source track
            // or route are skipped, as are POIs without a location.
            var tracks = _vm.TrackList.Items.Where(i => i.SourceTrack != null)
                .Select(i => (i.Name, i.SourceTrack!)).ToList();
            var routen = _vm.RoutesList.Items.Where(i => i.SourceRoute != null)
                .Select(i => (i.Name, i.SourceRoute!)).ToList();
            var pois = _vm.PoisOnMap.Select(p => p.Poi).Where(p => p.HasLocation).ToList();
            var db = _vm.Database;
            // When the setting has never been stored, the extra data is exported by default.
            var zusatzdaten = Einstellungen.Get<bool>("IsSyncAdditionalDataEnabled", true);
            // Both stores are resolved on the UI thread, so the background lambda only uses the
            // captured instances.
            var profile = App.Services.GetRequiredService<RoutingProfileStore>();
            var exportProfile = App.Services.GetRequiredService<ExportProfileStore>();

            var fortschritt = ProgressInfoManager.Current;
            // The range 0..5 matches the five Increment calls below: after the database, the
            // tracks, the routes, the POIs and the extra data.
            fortschritt.Open(L("Io_ProgressExport"), 0, 5, 0, GesamtaustauschFortschritt);
            // Only the background lambda writes these two variables. They are read after the
            // await, once the task has finished.
            int nichtGeschrieben = 0;
            string? ersterFehlschlag = null;
            try
            {
                await Task.Run(() =>
                {
                    // CreateDirectory also succeeds when the folder already exists, and it returns
                    // its full path, which the writes below use.
                    var datenbankOrdner = Directory.CreateDirectory(Path.Combine(ordner, "Database")).FullName;
                    var tracksOrdner = Directory.CreateDirectory(Path.Combine(ordner, "Tracks")).FullName;
                    var routenOrdner = Directory.CreateDirectory(Path.Combine(ordner, "Routes")).FullName;
                    var poisOrdner = Directory.CreateDirectory(Path.Combine(ordner, "POIs")).FullName;

                    // With no database open, the database step is skipped, but its progress step
                    // still advances.
                    if (db != null)
                        new DatabaseExportImportService(db, null).ExportAll(datenbankOrdner, new TextFortschritt(fortschritt));
                    fortschritt.Increment(GesamtaustauschFortschritt);

                    // Tracks, Routen, POIs
                    foreach (var (name, track) in tracks)
                    {
                        // Each closure gets its own local reference for the writer callback.
                        var t = track;
                        // A failed file does not stop the loop. The failure is counted, and ??=
                        // keeps only the name of the first failing item.
                        if (!SchreibeGpx(Gesamtaustausch.EindeutigerDateiname(
                                Path.Combine(tracksOrdner, Gesamtaustausch.GpxDateiname(name, "Track"))),
                                w => w.WriteTrack(t)))
                        { nichtGeschrieben++; ersterFehlschlag ??= name; }
                    }
                    fortschritt.Increment(GesamtaustauschFortschritt);
                    foreach (var (name, route) in routen)
                    {
                        var r = route;
                        // Same pattern as tracks, with "Route" as the kind passed to the file-name
                        // helper.
                        if (!SchreibeGpx(Gesamtaustausch.EindeutigerDateiname(
                                Path.Combine(routenOrdner, Gesamtaustausch.GpxDateiname(name, "Route"))),
                                w => w.WriteRoute(r)))
                        { nichtGeschrieben++; ersterFehlschlag ??= name; }
                    }
                    fortschritt.Increment(GesamtaustauschFortschritt);
                    // All POIs go into one POIs.gpx, and no file is written when the list is
                    // empty.
                    if (pois.Count > 0)
                        PoiExportService.ExportGpx(pois, Path.Combine(poisOrdner, "POIs.gpx"),
                            new PoiExportOptions());
                    fortschritt.Increment(GesamtaustauschFortschritt);

                    // Garage, routing profiles, icons, overlays and export settings are copied
                    // only when the extra-data setting is on. Each source folder and its icons
                    // subfolder are copied separately into a matching subfolder.
                    if (zusatzdaten)
                    {
                        // Garage samt Symbolen
                        var garageOrdner = Path.Combine(ordner, "Garage");
                        Gesamtaustausch.KopiereDateien(GarageService.GarageFolder, garageOrdner, true, true);
                        Gesamtaustausch.KopiereDateien(GarageService.GarageIconsFolder,
                            Path.Combine(garageOrdner, "Icons"), true, true);

                        // Routing-Profile samt Symbolen
                        var profilOrdner = Path.Combine(ordner, "RoutingProfiles");
                        Gesamtaustausch.KopiereDateien(profile.Folder, profilOrdner, true, true);
                        Gesamtaustausch.KopiereDateien(profile.IconsFolder,
                            Path.Combine(profilOrdner, "Icons"), true, true);

                        // Icons + Pois
                        var iconsOrdner = Path.Combine(ordner, "Icons");
                        Gesamtaustausch.KopiereDateien(TdPaths.IconsFolder, iconsOrdner, true, true);
                        Gesamtaustausch.KopiereDateien(TdPaths.PoiIconsFolder,
                            Path.Combine(iconsOrdner, "POI"), true, true);

                        // Routing-Overlays
                        Gesamtaustausch.KopiereDateien(RoutingOverlayStore.Folder,
                            Path.Combine(ordner, "RoutingOverlays"), true, true);

                        // Export-Route-Einstellungen samt Profile
                        if (File.Exists(exportProfile.FilePath))
                        {
                            // The export-settings folder is deleted and recreated so it holds only
                            // the current profile file, and the copy overwrites any file already
                            // there.
                            var exportOrdner = Path.Combine(ordner, "ExportRouteSettings");
                            if (Directory.Exists(exportOrdner))
                                Directory.Delete(exportOrdner, true);
                            Directory.CreateDirectory(exportOrdner);
                            File.Copy(exportProfile.FilePath,
                                Path.Combine(exportOrdner, "ExportProfiles.json"), true);
                        }
                    }
                    fortschritt.Increment(GesamtaustauschFortschritt);
                });
            }
            finally
            {
                // The progress window closes even when the background task throws. The exception
                // then reaches the outer catch.
                await fortschritt.CloseAsync(GesamtaustauschFortschritt);
            }

            // Single write failures lead to a warning, not an abort. Example: three tracks fail
            // and "Tour A" failed first, so the log says 3 entries were not written and the notice
            // names "Tour A".
            if (nichtGeschrieben > 0)
            {
                // Die Einzelfehler stehen im Protokoll — der Hinweis nennt den ersten Eintrag.
                DebugLog.Write($"[Gesamtaustausch] Export: {nichtGeschrieben} Eintrag/Eintraege " +
                               $"NICHT geschrieben, zuerst '{ersterFehlschlag}'.");
                Hinweisfenster.Zeige(
                    this,
                    L("Mn_ExportAll"),
                    L("Io_ExportFailed"),
                    L("Io_WithErrors") + " — " + ersterFehlschlag);
            }
            else
            {
                Hinweisfenster.Zeige(
                    this,
                    L("Mn_ExportAll"),
                    L("Db_Text_Success"),
                    L("Io_NoErrors"));
            }
        }
        catch (Exception ex)
        {
            // Any exception from the folder choice, the dialogs or the background work ends here
            // with a generic failure notice, and the details go to the log.
            DebugLog.Write($"[Gesamtaustausch] Export fehlgeschlagen: {ex}");
            Hinweisfenster.Zeige(
                this,
                L("Mn_ExportAll"),
                L("Io_ExportFailed"),
                L("Io_WithErrors"));
        }
    }

    /// <summary>
    /// Writes one GPX file and reports success as a bool, so a single bad item cannot stop the
    /// whole export. File.Create truncates an existing file. The using declarations dispose the
    /// writer before the stream. Exceptions are logged with the path and turned into false.
    /// </summary>
    private static bool SchreibeGpx(string pfad, Action<GpxWriter> schreibe)
    {
        try
        {
            using var stream = File.Create(pfad);
            using var writer = new GpxWriter(stream);
            schreibe(writer);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Gesamtaustausch] {pfad}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Builds a new filter array on each call. "Garmin POIs" appears twice, once for *.csv and once
    /// for *.gpi, so the picker shows two entries with the same label.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyList<FilePickerFileType> HinzufuegenDateiarten() => new[]
    {
        new FilePickerFileType("GPX-Files") { Patterns = new[] { "*.gpx" } },
        new FilePickerFileType("Routing-Overlay") { Patterns = new[] { "*.rov" } },
        new FilePickerFileType("ALLANEX-POIs") { Patterns = new[] { "*.kak" } },
        new FilePickerFileType("Garmin POIs") { Patterns = new[] { "*.csv" } },
        new FilePickerFileType("Garmin POIs") { Patterns = new[] { "*.gpi" } },
        new FilePickerFileType("Google Maps POIs") { Patterns = new[] { "*.json" } },
        new FilePickerFileType("Photos") { Patterns = new[] { "*.jpg", "*.jpeg", "*.heic" } },
        new FilePickerFileType("KML") { Patterns = new[] { "*.kml" } },
        new FilePickerFileType("KMZ") { Patterns = new[] { "*.kmz" } },
        new FilePickerFileType("BMW-Bimmer Route") { Patterns = new[] { "*.gz" } },
        new FilePickerFileType("Apple vCard") { Patterns = new[] { "*.vcf" } },
        new FilePickerFileType("Outlook Contact") { Patterns = new[] { "*.msg" } }
    };
    #endregion Shell

    /// <summary>
    /// Wires the delegates that the HashTags Manage feature needs — the dialog,
    /// hook and link-click — onto the view model's properties.
    ///
    /// <para>View models deliberately hold no references to Views or concrete
    /// types; everything flows through these <c>Func</c>/<c>Action</c> pairs,
    /// installed once here.</para>
    /// </summary>
    public void WireHashTagHooks()
    {
        // With no view model, no hooks are installed.
        if (_vm is null) return;
        // The link-click lambda captures this local, so it keeps using the view model present at
        // wiring time.
        var vm = _vm;

        // Manage Members: open the dialog and report whether anything was committed.
        _vm.ManageHashTagsHandler = (type, ids) => ShowHashTagsManageAsync(type, ids);

        // Generic confirmation/info dialog, passed down to child VMs as a delegate.
        _vm.ConfirmHandler = (message, title) =>
            Helpers.MessageBox.ConfirmAsync(this, message, title, Helpers.MessageBoxIcon.Warning);
        // The icon chosen by the caller is passed straight through to the message box.
        _vm.MessageHandler = (message, title, icon) =>
            Helpers.MessageBox.ShowAsync(this, message, title, icon);

        // Rename a SMART folder.
        _vm.RenameSmartFolderHandler = async currentName =>
        {
            var dlg = new Views.SmartFolders.SmartFolderRenameDialog(currentName);
            // The rename dialog returns a string or null, and the view model receives that value
            // unchanged.
            return await dlg.ShowDialog<string?>(this);
        };

        // SMART folders undock into a window of their own on request.
        _vm.UndockSmartFoldersRequested += ShowSmartFoldersWindow;
        _vm.UndockCacheExplorerRequested += ShowCacheExplorerWindow;

        // #HashTag link clicks — funnel into the view model's HashTagLinked dispatch.
        Views.HashTags.HashTagLinkView.ClickHandler = (tag, action) => vm.RaiseHashTagClicked(tag, action);

        // SmartFolder item click → open Hash Tag Manage in "single-item" mode.
        if (_vm.SmartFoldersVm is not null)
            _vm.SmartFoldersVm.EditHashTagsHandler = (folder, item) => ShowSmartFolderItemHashTagsAsync(folder, item);
    }

    /// <summary>
    /// Shows the "Manage #HashTags" dialog for the supplied items of the given kind.
    /// Returns <see langword="true"/> if members were added or removed (i.e., something
    /// was committed by the user).
    /// </summary>
    public async Task<bool> ShowHashTagsManageAsync(GpxItemType type, IReadOnlyList<int> ids)
    {
        // Without a database, a warning is shown and false is returned, so callers skip their
        // refresh.
        if (_vm?.Database == null)
        {
            await Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Td_NoDatabase"],
                "DorsaTia",
                Helpers.MessageBoxIcon.Warning);
            return false;
        }

        try
        {
            var vm = new ViewModels.HashTags.HashTagsManageViewModel(_vm, type, ids);
            var dialog = new Views.HashTags.HashTagsManageWindow(vm);
            // The result is true when the dialog closed with true or HasCommitted is set. Example:
            // the user commits and then closes via the title bar, so ShowDialog yields null,
            // GetValueOrDefault gives false, and HasCommitted makes the result true.
            return (await dialog.ShowDialog<bool?>(this)).GetValueOrDefault() || dialog.HasCommitted;
        }
        catch (Exception ex)
        {
            // Errors are logged, shown to the user and reported as false, so no refresh happens.
            Services.DebugLog.Write($"ShowHashTagsManageAsync failed: {ex}");
            await Helpers.MessageBox.ShowAsync(this,
                ex.Message,
                Localization.Loc.Instance["Ht_Error"],
                Helpers.MessageBoxIcon.Error);
            return false;
        }
    }

    /// <summary>
    /// Shows Manage #HashTags for loaded track/route rows instead of selected or
    /// single database entities. Used by the topmost command-box icons.
    /// </summary>
    private async Task<bool> ShowHashTagsManageForLoadedAsync(
        IReadOnlyList<EditableRouteItem> items,
        bool areTracks)
    {
        // Unlike ShowHashTagsManageAsync, there is no database check here. The dialog works on the
        // loaded rows passed in.
        if (_vm is null) return false;

        try
        {
            // The view model is built from the row objects and the track/route flag, not from
            // database ids.
            var vm = new ViewModels.HashTags.HashTagsManageViewModel(_vm, items, areTracks);
            var dialog = new Views.HashTags.HashTagsManageWindow(vm);
            return (await dialog.ShowDialog<bool?>(this)).GetValueOrDefault() ||
                   dialog.HasCommitted;
        }
        catch (Exception ex)
        {
            Services.DebugLog.Write($"ShowHashTagsManageForLoadedAsync failed: {ex}");
            await Helpers.MessageBox.ShowAsync(this,
                ex.Message,
                Localization.Loc.Instance["Ht_Error"],
                Helpers.MessageBoxIcon.Error);
            return false;
        }
    }

    /// <summary>
    /// Shows Manage #HashTags for a single SMART-folder item (Track / Route / POI),
    /// with the folder's members of that kind. Returns <see langword="true"/> if
    /// anything was committed.
    /// </summary>
    private async Task<bool> ShowSmartFolderItemHashTagsAsync(SmartFolderViewModel folder, SmartFolderItemViewModel item)
    {
        if (_vm?.Database == null) return false;

        try
        {
            // Mitglieder des Ordners fuer die Art des Eintrags.
            var folderMembers = item.ItemType switch
            {
                GpxItemType.Track => folder.TrackIds,
                GpxItemType.Route => folder.RouteIds,
                _ => folder.PoiIds
            };
            // The folder name and the clicked item's type, id and name go in together with the
            // folder members of that type.
            var vm = new ViewModels.HashTags.HashTagsManageViewModel(
                _vm, folder.Name, item.ItemType, item.Id, item.Name, folderMembers);
            var dialog = new Views.HashTags.HashTagsManageWindow(vm);
            return (await dialog.ShowDialog<bool?>(this)).GetValueOrDefault() || dialog.HasCommitted;
        }
        catch (Exception ex)
        {
            Services.DebugLog.Write($"ShowSmartFolderItemHashTagsAsync failed: {ex}");
            await Helpers.MessageBox.ShowAsync(this,
                ex.Message,
                Localization.Loc.Instance["Ht_Error"],
                Helpers.MessageBoxIcon.Error);
            return false;
        }
    }

    private async void OnToggleSmartFoldersClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Without a database, the SMART-folder view cannot be toggled, and a warning is shown
        // instead.
        if (_vm?.Database == null)
        {
            await Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Td_NoDatabase"],
                "DorsaTia",
                Helpers.MessageBoxIcon.Warning);
            return;
        }
        // An already-undocked folder view is shown by its own window; a second
        // toggle only brings that window forward instead of undocking again.
        if (_vm.SmartFoldersVm?.IsUndocked == true)
        {
            _smartFoldersWindow?.Activate();
            return;
        }
        // Only a docked view is toggled. The undocked case returned above.
        _vm.ToggleSmartFoldersView();
    }

    private async void OnToggleCacheExplorerClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_vm?.Database == null)
        {
            await Helpers.MessageBox.ShowAsync(this,
                Localization.Loc.Instance["Td_NoDatabase"],
                "DorsaTia",
                Helpers.MessageBoxIcon.Warning);
            return;
        }
        // Same rule as for SMART folders: an undocked explorer is only brought to the front.
        if (_vm.CacheExplorerVm?.IsUndocked == true)
        {
            _cacheExplorerWindow?.Activate();
            return;
        }
        _vm.ToggleCacheExplorerView();
    }

    /// <summary>
    /// Opens Manage #HashTags for the selected/current track rows.
    /// </summary>
    private async void OnManageTrackHashTagsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await ManageLoadedItemHashTagsAsync(areTracks: true);

    /// <summary>
    /// Opens Manage #HashTags for the selected/current route rows.
    /// </summary>
    private async void OnManageRouteHashTagsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await ManageLoadedItemHashTagsAsync(areTracks: false);

    /// <summary>
    /// Opens the track Manage #HashTags dialog for all tracks of the database.
    /// </summary>
    private async void OnManageHashTagsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_vm?.Database == null)
        {
            await Helpers.MessageBox.ShowAsync(this, Localization.Loc.Instance["Td_NoDatabase"], "DorsaTia", Helpers.MessageBoxIcon.Warning);
            return;
        }

        // Every track id in the database is passed, whether or not it is loaded. SMART folders
        // refresh only when the dialog reports a commit.
        var allTrackIds = _vm.Database.Tracks.GetAll().Select(t => t.Id).ToList();
        if (await ShowHashTagsManageAsync(GpxItemType.Track, allTrackIds))
            _vm.SmartFoldersVm?.Refresh();
    }

    private async Task ManageLoadedItemHashTagsAsync(bool areTracks)
    {
        if (_vm is null) return;

        // Only rows whose IsSelected flag is set count as the explicit selection.
        var source = areTracks ? _vm.TrackList.Items : _vm.RoutesList.Items;
        var loaded = source.Where(i => i.IsSelected).ToList();

        // If no rows are explicitly selected, use the currently viewed item as the
        // single-item target.
        if (loaded.Count == 0 && _vm.CurrentItem is { } current)
        {
            // The current item is used only when it is of the requested kind. For example, a
            // current route is ignored for the track command.
            bool matchesKind = areTracks
                ? current.SourceTrack != null
                : current.SourceRoute != null;
            if (matchesKind)
                loaded.Add(current);
        }

        // With neither a selection nor a matching current item, an information message is shown
        // and no dialog opens.
        if (loaded.Count == 0)
        {
            await Helpers.MessageBox.ShowAsync(
                this,
                Localization.Loc.Instance[areTracks ? "Ht_NoTrackSelected" : "Ht_NoRouteSelected"],
                Localization.Loc.Instance["Ht_Title"],
                Helpers.MessageBoxIcon.Information);
            return;
        }

        // SMART folders refresh only after a commit, because their membership may depend on the
        // tags.
        if (await ShowHashTagsManageForLoadedAsync(loaded, areTracks))
            _vm.SmartFoldersVm?.Refresh();
    }

    /// <summary>
    /// Shows the undocked SMART-folder window, created on first use and
    /// activated on every later toggle.
    /// </summary>
    private void ShowSmartFoldersWindow()
    {
        // Without a SMART-folder view model there is nothing to show.
        if (_vm?.SmartFoldersVm is null) return;
        // Only one undocked window exists at a time. A later request just activates it.
        if (_smartFoldersWindow is not null)
        {
            _smartFoldersWindow.Activate();
            return;
        }
        _smartFoldersWindow = new SmartFoldersWindow(_vm.SmartFoldersVm);
        // Clearing the field on Closed makes the next undock request create a fresh window.
        _smartFoldersWindow.Closed += (_, _) => _smartFoldersWindow = null;
        // Show(this) makes the main window its owner. OnShown runs after the window has been
        // shown.
        _smartFoldersWindow.Show(this);
        _vm.SmartFoldersVm.OnShown();
    }

    private void ShowCacheExplorerWindow()
    {
        // Same single-window pattern as ShowSmartFoldersWindow, applied to the cache explorer.
        if (_vm?.CacheExplorerVm is null) return;
        if (_cacheExplorerWindow is not null)
        {
            _cacheExplorerWindow.Activate();
            return;
        }
        _cacheExplorerWindow = new CacheExplorerWindow(_vm.CacheExplorerVm);
        // Clearing the field on close lets the next request create a new explorer window.
        _cacheExplorerWindow.Closed += (_, _) => _cacheExplorerWindow = null;
        _cacheExplorerWindow.Show(this);
        _vm.CacheExplorerVm.OnShown();
    }
}
