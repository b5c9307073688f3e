/*
 * Handles main-window actions that move route and track items out of the app (GPX export to a
 * chosen file, upload to a detected device) and into the database (BaseCamp .gdb import, adding
 * tracks and routes). It also covers colour changes and wiring the database panel hooks. The
 * interactive BaseCamp path goes from the click handler to a choice of files, then reads them on a
 * worker thread, shows a preview dialog and finally runs the import service under a progress
 * display. Every import entry point and database action first passes EnsureDatabaseAsync, which
 * requires both _vm.Database and _vm.GpxDatabase. The shared state is the window's _vm view model
 * and the _databasePanelHooksWired flag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views.Database;
using static DorsaTia.App.Views.Database.DatabaseDialogs;
using DorsaTia.App.Helpers;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Rendering;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls.Documents;
using DorsaTia.Api.Valhalla;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Data;
using DorsaTia.Core.Import;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Import;
using DorsaTia.App.ViewModels.Import;
using DorsaTia.App.Views.Import;
using System.Runtime.InteropServices;
using DorsaTia.TdmFormat;
using DorsaTia.App.Services;
using Avalonia.Controls.Notifications;
using DorsaTia.App.Controls;
using DorsaTia.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.Views;

public partial class MainWindow
{
    /// <summary>
    /// Detects devices, writes the item as GPX to a temp file, uploads it, then deletes the file in
    /// the finally block, even after a failure. If either device service is not registered, it
    /// returns without any message.
    /// </summary>
    private async Task SendItemToDeviceAsync(RouteItemViewModel item)
    {
        if (item is null)
        {
            if (_vm != null) _vm.StatusText = Loc.Instance["Mw_NothingSelected"];
            return;
        }

        var detection = App.Services?.GetService<IDeviceDetectionService>();
        var transfer = App.Services?.GetService<IDeviceFileTransfer>();
        if (detection is null || transfer is null) return;

        // Detection runs on the thread pool so the window stays responsive while devices are
        // probed.
        var devices = await Task.Run(() => detection.DetectConnectedDevices());
        if (devices.Count == 0)
        {
            await MessageBox.ShowAsync(this, Loc.Instance["Settings_NoDeviceFound"],
                Loc.Instance["Settings_DeviceDetectTitle"], MessageBoxIcon.Information);
            return;
        }
        // The chooser only appears when there is more than one device. A null result from it means
        // the user cancelled, and nothing is written.
        var device = devices.Count == 1 ? devices[0] : await DeviceChooser.ChooseAsync(devices, this);
        if (device is null) return;

        // Export the item as GPX to a temp file.
        string safeName = string.Join("_", item.Name.Split(Path.GetInvalidFileNameChars()));
        // Invalid file-name characters become "_", so "A/B" turns into "A_B". An empty or
        // all-space name would give a blank file name, so "route" is used instead.
        if (string.IsNullOrWhiteSpace(safeName)) safeName = "route";
        string tempFile = Path.Combine(Path.GetTempPath(), safeName + ".gpx");
        try
        {
            // The stream and writer are disposed at the end of this block, before the upload
            // starts. A route takes precedence over a track when the item has both.
            await using (var fs = File.Create(tempFile))
            using (var writer = new GpxWriter(fs))
            {
                if (item.SourceRoute != null) writer.WriteRoute(item.SourceRoute);
                else if (item.SourceTrack != null) writer.WriteTrack(item.SourceTrack);
            }

            if (_vm != null) _vm.StatusText = string.Format(Loc.Instance["Dev_Uploading"], item.Name, device.Label);
            // Upload runs on a worker thread. The status text is set before and after it so the
            // user can see progress.
            await Task.Run(() => transfer.Upload(device, tempFile));
            if (_vm != null) _vm.StatusText = string.Format(Loc.Instance["Dev_UploadComplete"], item.Name, device.Label);
        }
        catch (Exception ex)
        {
            // Any failure, whether writing the file or uploading, is reported both in the status
            // bar and in an error dialog with the same localized text.
            if (_vm != null) _vm.StatusText = string.Format(Loc.Instance["Dev_UploadFailed"], ex.Message);
            await MessageBox.ShowAsync(this, string.Format(Loc.Instance["Dev_UploadFailed"], ex.Message),
                Loc.Instance["Settings_DeviceDetectTitle"], MessageBoxIcon.Error);
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot replace the upload result or the error
            // the user already saw.
            try { if (File.Exists(tempFile)) File.Delete(tempFile); } catch { }
        }
    }

    /// <summary>
    /// Writes the item through the save picker. Cancelling the picker (null result) ends silently,
    /// and errors only reach the status text, with no dialog.
    /// </summary>
    private async Task ExportItemAsGpx(RouteItemViewModel item)
    {
        if (item is null)
        {
            if (_vm != null) _vm.StatusText = Loc.Instance["Mw_NothingSelected"];
            return;
        }

        var storageProvider = StorageProvider;
        var result = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Loc.Instance["Mw_ExportGpxDe"],
            DefaultExtension = "gpx",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(Loc.Instance["Mw_GpxType"]) { Patterns = ["*.gpx"] }
            }
        });

        if (result is null) return;

        try
        {
            // Both resources are disposed at the end of the try block in reverse order: the writer
            // first, then the stream.
            await using var stream = await result.OpenWriteAsync();
            using var writer = new GpxWriter(stream);

            if (item.SourceRoute != null)
                writer.WriteRoute(item.SourceRoute);
            else if (item.SourceTrack != null)
                writer.WriteTrack(item.SourceTrack);

            if (_vm != null) _vm.StatusText = string.Format(Loc.Instance["Mw_ExportedDe"], result.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Loc.Instance["Mw_ExportErrorDe"], ex.Message);
        }
    }
    /// <summary>
    /// The track and route handlers differ only in which list's selection they pass on. With no
    /// selection, ChangeColorDialog returns at once.
    /// </summary>
    private async void OnChangeTrackColorClick(object? sender, RoutedEventArgs e)
    {
        await ChangeColorDialog(_vm?.TrackList.SelectedItem);
    }

    private async void OnChangeRouteColorClick(object? sender, RoutedEventArgs e)
    {
        await ChangeColorDialog(_vm?.RoutesList.SelectedItem);
    }

    private async System.Threading.Tasks.Task ChangeColorDialog(RouteItemViewModel? item)
    {
        if (item is null) return;
        // The dialog gets UpdateMapRoutes as a callback so the map can be redrawn from inside the
        // modal window.
        var dialog = new ColorPaletteWindow(item, () => UpdateMapRoutes());
        await dialog.ShowDialog(this);
    }

    private void OnResetTrackColorClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackList.SelectedItem;
        if (item is null || _vm is null) return;
        // The default colour comes from the item's position in the list. For example, the third
        // track (index 2) gets GetColorHex(2). If IndexOf returns -1, Math.Max clamps it to
        // palette entry 0.
        int idx = _vm.TrackList.Items.IndexOf(item);
        item.ColorHex = RouteColorPalette.GetColorHex(Math.Max(0, idx));
        UpdateMapRoutes();
    }

    private void OnResetRouteColorClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.RoutesList.SelectedItem;
        if (item is null || _vm is null) return;
        // Same position-based reset as for tracks, using the routes list.
        int idx = _vm.RoutesList.Items.IndexOf(item);
        item.ColorHex = RouteColorPalette.GetColorHex(Math.Max(0, idx));
        UpdateMapRoutes();
    }

    private async void OnBaseCampImportClick(object? sender, RoutedEventArgs e)
    {
        // The database check happens before any file search or picker is shown.
        if (!await EnsureDatabaseAsync()) return;

        try
        {
            // 1. Eine gefundene BaseCamp-Installation hat Vorrang.
            var instalation = BaseCampFund.Suchen();


            // 2. Andernfalls wählt der Benutzer die Datenbankdateien selbst aus.
            List <string> dateien;
            // An installation from BaseCampFund.Suchen replaces the picker entirely, and only its
            // DatenbankDatei is read.
            if (instalation is not null)
                dateien = [instalation.DatenbankDatei];
            else
                dateien = await WaehleBaseCampDateienAsync();

            if (dateien.Count == 0)
                return;

            await ZeigeInhaltsverzeichnisAsync(dateien);
        }
        catch (Exception ex)
        {
            // Errors from the search, the picker, reading or importing all end here under the tag
            // "ImportBaseCamp".
            await ShowDatabaseErrorAsync(ex, "ImportBaseCamp");
        }
    }

    /// <summary>
    /// Several files may be chosen, and the second filter accepts any file. Entries without a local
    /// path are dropped, so the list can be shorter than the selection or empty.
    /// </summary>
    private async Task<List<string>> WaehleBaseCampDateienAsync()
    {
        var speicher = StorageProvider;
        var treffer = await speicher.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Instance["Bc_PickTitle"],
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(Loc.Instance["Bc_FileType"])
                {
                    Patterns = new[] { "*.gdb" }
                },
                new FilePickerFileType("*")
                {
                    Patterns = new[] { "*" }
                }
            }
        });

        return treffer
            .Select(f => f.TryGetLocalPath())
            .Where(p => !string.IsNullOrEmpty(p))
            .Select(p => p!)
            .ToList();
    }

    /// <summary>
    /// Imports the given files directly, without the preview dialog. An empty list returns before
    /// the database check.
    /// </summary>
    internal async Task ImportiereBaseCampAsync(IReadOnlyList<string> dateien)
    {
        if (dateien.Count == 0) return;
        if (!await EnsureDatabaseAsync()) return;

        var dienst = new BaseCampImportDienst(_vm!.Database!, _vm.GpxDatabase!);
        var fortschritt = new ManagerProgress();

        BaseCampImportErgebnis ergebnis;
        try
        {
            // The import runs on the thread pool. The progress display is closed in finally, but
            // an exception still propagates to the caller because there is no catch here.
            ergebnis = await Task.Run(() => dienst.Importiere(dateien, fortschritt));
        }
        finally
        {
            await fortschritt.CloseAsync();
        }

        // The view refresh only happens after a successful import, once progress is closed.
        _vm.DatabaseVm?.RefreshViewCore();

        // Ein Import, der unter der Anzeigeschwelle blieb, meldet dennoch alle
        // übergangenen Stellen – andernfalls ließe sich ein falsch eingelesenes
        // Objekt nicht nachvollziehen.
        string meldung = ergebnis.Routen == 0 && ergebnis.Pois == 0
            && ergebnis.RoutenUebersprungen == 0 && ergebnis.PoisUebersprungen == 0
            && ergebnis.Fehler.Count == 0
            ? Loc.Instance["Bc_NothingFound"]
            : BaseCampImportDienst.AlsText(ergebnis);

        await MessageBox.ShowAsync(this, meldung,
            Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
    }

    /// <summary>
    /// Byte-array variant of the import. herkunft is handed to the service as the source label, and
    /// the result is always shown via AlsText, with no separate "nothing found" message.
    /// </summary>
    internal async Task ImportiereBaseCampBytesAsync(byte[] daten, string herkunft)
    {
        if (!await EnsureDatabaseAsync()) return;

        var dienst = new BaseCampImportDienst(_vm!.Database!, _vm.GpxDatabase!);
        var fortschritt = new ManagerProgress();
        BaseCampImportErgebnis ergebnis;
        try
        {
            ergebnis = await Task.Run(() => dienst.ImportiereBytes(daten, herkunft, fortschritt));
        }
        finally
        {
            await fortschritt.CloseAsync();
        }
        _vm.DatabaseVm?.RefreshViewCore();

        await MessageBox.ShowAsync(this, BaseCampImportDienst.AlsText(ergebnis),
            Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
    }

    private async Task BieteBaseCampImportAn()
    {
        // Only a confirmed warning dialog leads on to the normal BaseCamp import flow.
        if (!await MessageBox.ConfirmAsync(this, Loc.Instance["Bc_DragNoData"],
               Loc.Instance["Bc_DragTitle"], MessageBoxIcon.Warning))
            return;

        OnBaseCampImportClick(this, new RoutedEventArgs());
    }

    private async Task ZeigeInhaltsverzeichnisAsync(IReadOnlyList<string> dateien)
    {
        // Reading happens on a worker thread. Errors for individual files come back as a list
        // rather than aborting.
        var (bestand, herkunft, fehler) = await Task.Run(() => LiesBestaende(dateien));

        // Nicht lesbare Schnappschüsse werden gemeldet, das übrige ist dennoch
        // ein gültiger Bestand.
        if (fehler.Count > 0)
        {
            await MessageBox.ShowAsync(this, string.Join(Environment.NewLine, fehler),
                Loc.Instance["Db_Text_Error"], MessageBoxIcon.Error);
            // If no file could be read, the error list is the only message shown.
            if (bestand is null) return;
        }

        // Reached when no files were read but no errors occurred either, for example with an empty
        // file list.
        if (bestand is null)
        {
            await MessageBox.ShowAsync(this, Loc.Instance["Bc_NothingFound"],
                Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
            return;
        }

        // A readable file whose content list from BaseCampInhalt.Lies is empty gets its own
        // message instead of an empty preview.
        if (BaseCampInhalt.Lies(bestand).Count == 0)
        {
            await MessageBox.ShowAsync(this, Loc.Instance["Bc_Sel_Empty"],
                Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
            return;
        }

        var vm = new BaseCampImportViewModel(bestand, herkunft);
        var fenster = new BaseCampImportWindow(vm);
        await fenster.ShowDialog(this);
        // Only a confirmed preview imports anything, and the import uses vm.GewaehlterBestand
        // rather than the full bestand.
        if (!vm.Bestaetigt) return;

        await ImportiereBestandAsync(vm.GewaehlterBestand, herkunft);
    }

    /// <summary>
    /// Merges all readable files into one GdbBestand: waypoints and routes are concatenated and
    /// skipped track counts are summed. It is static and touches no UI, so it can run off the UI
    /// thread. Only IOException, InvalidDataException and UnauthorizedAccessException are caught
    /// per file; other exceptions leave the method.
    /// </summary>
    private static (GdbBestand? Bestand, string Herkunft, List<string> Fehler) LiesBestaende(
        IReadOnlyList<string> dateien)
    {
        var wegpunkte = new List<GdbWegpunkt>();
        var routen = new List<GdbRoute>();
        int verworfen = 0;
        var gelesen = new List<string>();
        var fehler = new List<string>();
        string? erzeuger = null;

        foreach (string datei in dateien)
        {
            try
            {
                var bestand = GarminGdb.Lies(File.ReadAllBytes(datei));
                wegpunkte.AddRange(bestand.Wegpunkte);
                routen.AddRange(bestand.Routen);
                verworfen += bestand.UebergangeneTrackSaetze;
                // ??= keeps the first non-null Erzeuger in file order. Later files cannot
                // overwrite it.
                erzeuger ??= bestand.Erzeuger;
                gelesen.Add(datei);
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
            {
                // Eine einzelne nicht lesbare Datei bricht nicht die ganze Auswahl ab.
                fehler.Add(Path.GetFileName(datei) + ": " + ex.Message);
            }
        }

        // Example: a.gdb reads fine and b.gdb throws IOException. The result then holds a.gdb's
        // data, herkunft is a.gdb's path, and fehler holds "b.gdb: message". With no file read,
        // Bestand is null.
        if (gelesen.Count == 0)
            return (null, string.Empty, fehler);

        return (new GdbBestand(wegpunkte, routen, erzeuger, verworfen),
            string.Join(", ", gelesen), fehler);
    }

    /// <summary>
    /// Imports an already-read GdbBestand, such as the subset chosen in the preview. It follows the
    /// same progress, refresh and message sequence as the file-based import.
    /// </summary>
    internal async Task ImportiereBestandAsync(GdbBestand bestand, string herkunft)
    {
        if (!await EnsureDatabaseAsync()) return;

        var dienst = new BaseCampImportDienst(_vm!.Database!, _vm.GpxDatabase!);
        var fortschritt = new ManagerProgress();
        BaseCampImportErgebnis ergebnis;
        try
        {
            ergebnis = await Task.Run(() => dienst.ImportiereBestand(bestand, herkunft, fortschritt));
        }
        finally
        {
            await fortschritt.CloseAsync();
        }

        _vm.DatabaseVm?.RefreshViewCore();

        await MessageBox.ShowAsync(this, BaseCampImportDienst.AlsText(ergebnis),
            Loc.Instance["Db_Text_Info"], MessageBoxIcon.Information);
    }

    // ==================== Database View ====================

    /// <summary>
    /// Fenster- und ViewModel-Schnittstellen verdrahten.
    /// </summary>
    public void WireDatabasePanelHooks()
    {
        // The flag makes the wiring happen once. If _vm is still null, the flag stays false, so a
        // later call can wire the hooks.
        if (_vm is null || _databasePanelHooksWired) return;
        _databasePanelHooksWired = true;

        // _vm.Database is read each time the handler runs, so a database opened later is picked
        // up. Without one, the handler reports false.
        _vm.EditPoiHandler = poi => _vm.Database is null
            ? Task.FromResult(false)
            : DatabaseDialogs.ShowPoiEditAsync(this, _vm.Database, poi);

        _vm.SelectInDatabaseHandler = (type, ids) =>
        {
            _vm.DatabaseVm?.SelectItems(type, ids);

            // Track maps to Tracks and Route maps to Routes; every other type falls through to
            // POIs. Rows are selected in the docked view only when one exists.
            var category = type == GpxItemType.Track ? Data.Search.DatabaseCategory.Tracks
                : type == GpxItemType.Route ? Data.Search.DatabaseCategory.Routes
                : Data.Search.DatabaseCategory.POIs;
            DatabaseView.Docked?.SelectRows(category, ids);
        };
        _vm.FilterDatabaseByHashTagHandler = tag => _vm.DatabaseVm?.FilterByHashTag(tag);
    }

    private async Task<bool> EnsureDatabaseAsync()
    {
        // Callers rely on a true result before dereferencing _vm, _vm.Database and _vm.GpxDatabase
        // with the null-forgiving operator.
        if (_vm?.Database is not null && _vm.GpxDatabase is not null) return true;
        await MessageBox.ShowAsync(this, Loc.Instance["Td_NoDatabase"], "DorsaTia", MessageBoxIcon.Warning);
        return false;
    }

    private async void OnToggleDatabaseViewClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync()) return;
        _vm.ToggleDatabaseView();
    }

    private async void OnAddTrackToDatabaseClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync()) return;
        // The list selection wins. Otherwise the current item is used, but only if it is a track.
        // Items without points are not added.
        var item = _vm.TrackList.SelectedItem
            ?? (_vm.CurrentItem?.SourceTrack is not null ? _vm.CurrentItem : null);
        if (item?.SourceTrack is null || item.Points.Count == 0) return;
        try
        {
            _vm.GpxDatabase!.AddTrack(item, replace: false);
            ShowDatabaseCategory(Data.Search.DatabaseCategory.Tracks);
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "AddTrackToDatabase");
        }
    }

    private async void OnAddAllTracksToDatabaseClick(object? sender, RoutedEventArgs e)
    {
        await AddAllTracksToDatabaseAsync();
    }

    internal async Task AddAllTracksToDatabaseAsync()
    {
        if (!await EnsureDatabaseAsync()) return;
        // Only tracks with a source and at least one point are added. If none qualify, no progress
        // display is opened.
        var items = _vm.TrackList.Items.Where(t => t.SourceTrack is not null && t.Points.Count > 0).ToList();
        if (items.Count == 0) return;
        string progressName = ProgressInfoManager.Current.Open(
            Loc.Instance["Db_Progress_AddingTrackToDatabase"], 0, items.Count, 0, "AddAllTracks");
        try
        {
            int i = 0;
            foreach (var item in items)
            {
                i++;
                ProgressInfoManager.Current.Report(
                    $"{Loc.Instance["Db_Progress_AddingTrackToDatabase"]} {i}/{items.Count}",
                    i, progressName);
                // Yielding at Background priority lets the progress display repaint and a cancel
                // request arrive between tracks.
                await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
                // Cancellation is checked before each add. For example, with three tracks and a
                // cancel during the third yield, tracks one and two stay added, and the Tracks
                // category is still shown because break is not an error.
                if (ProgressInfoManager.Current.IsCancellationRequested) break;
                _vm.GpxDatabase!.AddTrack(item, replace: false);
            }
            ShowDatabaseCategory(Data.Search.DatabaseCategory.Tracks);
        }
        catch (Exception ex)
        {
            // An exception stops the loop, and tracks added before it remain in the database.
            // Progress is closed in finally either way.
            await ShowDatabaseErrorAsync(ex, "AddAllTracksToDatabase");
        }
        finally
        {
            await ProgressInfoManager.Current.CloseAsync(progressName);
        }
    }

    private async void OnAddRouteToDatabaseClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync()) return;
        var item = _vm.RoutesList.SelectedItem
            ?? (_vm.CurrentItem?.SourceRoute is not null ? _vm.CurrentItem : null);
        if (item?.SourceRoute is null || item.Points.Count == 0) return;
        try
        {
            // A dialog is shown only when a route with the same name already exists. Otherwise
            // InsertDefault is used without asking.
            var aktion = _vm.GpxDatabase!.RouteNameExists(item.Name)
                ? await DatabaseDialogs.ShowAddRouteToDatabaseAsync(this, item.Name)
                : Services.Database.AddRouteToDatabaseAction.InsertDefault;
            // Undefined means the dialog was cancelled, and nothing is added.
            if (aktion.Action == Services.Database.AddItemToDatabaseAction.Undefined) return;
            _vm.GpxDatabase.AddRouteWithAction(item, aktion);
            ShowDatabaseCategory(Data.Search.DatabaseCategory.Routes);
        }
        catch (Exception ex)
        {
            await ShowDatabaseErrorAsync(ex, "AddRouteToDatabase");
        }
    }

    private async void OnAddAllRoutesToDatabaseClick(object? sender, RoutedEventArgs e)
    {
        // The async void event entry; the awaitable work is AddAllRoutesToDatabaseAsync.
        await AddAllRoutesToDatabaseAsync();
    }
}
