/*
 * These members of the main window carry out file-level commands: importing GPX files from a
 * detected USB device with optional content filtering, closing, saving or archiving all open
 * tracks and routes, drag-and-drop dispatch, and KML and CSV export. They also cover the search
 * result and embedded browser windows, centering the map from a Google zoom level, restoring saved
 * window geometry, and the map's right-click actions. Nearly every handler returns at once when
 * _vm is null, then reports its outcome through _vm.StatusText or a MessageBox, with texts taken
 * from Loc.Instance. The right-click handlers all read the location held by
 * _lastRightClickLocation. The search result and browser windows are built once and hidden rather
 * than closed, so later calls reuse the same instance.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using System.Collections.Generic;
using System.IO;
using System;
using Mapsui.Projections;
using Mapsui;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.App.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Runs a USB import in order: it asks for filter options, lists the device folder's GPX files,
    /// lets the user pick some, then downloads each pick to the temp folder, optionally filters it
    /// and loads it into the view model. The imported, skipped and failed counts decide the closing
    /// status and messages.
    /// </summary>
    private async Task ImportGpxFromDeviceAsync(DetectedDevice device, string folder,
        IDeviceFileTransfer transfer)
    {
        if (_vm == null) return;
        var L = Localization.Loc.Instance;

        // Auswahlkriterien vor dem eigentlichen Import erfragen.
        var settings = App.Services?.GetService<DorsaTia.Core.Services.ISettingsService>();
        // Stays null when no settings service is registered; usbOptions.HasValue is then false
        // later, so every downloaded file is loaded without content filtering.
        UsbImportOptions? usbOptions = null;
        if (settings != null)
        {
            usbOptions = await ImportUsbOptionsDialog.ShowAsync(this, settings);
            // A null result from the options dialog means the user cancelled, and nothing further
            // happens.
            if (usbOptions == null) return; // abgebrochen
        }

        IReadOnlyList<DorsaTia.Core.Services.DeviceFile> files;
        try
        {
            _vm.StatusText = L["UsbImport_Scanning"];
            // Listing runs on a background thread so the UI stays responsive. Any exception from
            // it is shown to the user and ends the whole import.
            files = await Task.Run(() => transfer.ListGpxFiles(device, folder));
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this, string.Format(L["UsbImport_Failed"], ex.Message), L["Menu_UsbImport"], MessageBoxIcon.Error);
            return;
        }

        if (files.Count == 0)
        {
            await MessageBox.ShowAsync(this, L["UsbImport_NoGpxFiles"], L["Menu_UsbImport"], MessageBoxIcon.Information);
            return;
        }

        var selectWindow = new UsbImportSelectWindow(files);
        var confirmed = await selectWindow.ShowDialog<bool>(this);
        // Cancelling the selection window or confirming with no files selected ends the import
        // silently.
        if (!confirmed || selectWindow.SelectedFiles == null || selectWindow.SelectedFiles.Count == 0)
        {
            return;
        }

        int imported = 0;
        int failed = 0;
        int skipped = 0;
        foreach (var file in selectWindow.SelectedFiles)
        {
            try
            {
                // The download target is the temp folder joined with the device file's name,
                // passed through FileHelper.GetUniqueFilename before Download writes to it.
                var target = DorsaTia.Core.Helpers.FileHelper.GetUniqueFilename(
                    Path.Combine(Path.GetTempPath(), file.Name));
                await Task.Run(() => transfer.Download(device, file, target));

                // Inhaltskriterien (Track/Route, Zeitraum) auswerten und filtern.
                if (usbOptions.HasValue)
                {
                    var info = await Task.Run(() => UsbImportFilter.Inspect(target));
                    // DateTime.Now is the reference time for the period criteria. A file that is
                    // rejected counts as skipped and is never handed to LoadGpxFromFile.
                    if (!UsbImportFilter.Accepts(info, usbOptions.Value, DateTime.Now))
                    {
                        skipped++;
                        continue;
                    }
                }

                _vm.LoadGpxFromFile(target);
                imported++;
            }
            catch (Exception ex)
            {
                // A failure in download, inspection or loading only affects that one file: it is
                // traced and counted, and the loop goes on with the next file.
                failed++;
                Trace.WriteLine("USB import failed for " + file.Name + ": " + ex.Message, "Error");
            }
        }

        // The status shows only the imported count. For example, 5 selected files with 2 loaded, 2
        // filtered out and 1 failing give "2", then the failure warning below.
        _vm.StatusText = string.Format(L["UsbImport_Imported"], imported);
        // The "nothing matched" note appears only when no file loaded and at least one was
        // filtered out. If every file failed instead, only the warning below is shown.
        if (imported == 0 && skipped > 0)
        {
            await MessageBox.ShowAsync(this, L["Ex_UsbNothingMatched"], L["Menu_UsbImport"], MessageBoxIcon.Information);
        }
        if (failed > 0)
        {
            await MessageBox.ShowAsync(this, string.Format(L["UsbImport_SomeFailed"], failed), L["Menu_UsbImport"], MessageBoxIcon.Warning);
        }
    }
    private GeoLocation? _lastRightClickLocation
    {
        // Intern halten wir den letzten Rechtsklick-Ort wie bisher — die Logik
        // (Wegpunkt einfügen, Weiterführen, Kontextmenü) bleibt erhalten. Der
        // Setter spiegelt ihn zusätzlich ins ViewModel, damit die Menüleiste dort
        // dieselben Aktionen anbieten kann.
        get => _letzterKlickOrt;
        set
        {
            // The view model is updated only when _vm exists, so a value set before then lives
            // only in _letzterKlickOrt.
            _letzterKlickOrt = value;
            if (_vm != null)
                _vm.LastClickedMapLocation = value;
        }
    }
    /// <summary>
    /// Schließt alle geöffneten Dokumente (Tracks und Routen) — nach Abfrage: auf Wunsch vorher
    /// speichernd. "Abbrechen" (die dritte Schaltfläche) bricht ab, ebenso das Schließen des
    /// Dialogs ohne Wahl.
    /// </summary>
    private async void OnCloseAllClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        // With no open tracks or routes there is nothing to close, so the question is not even
        // asked.
        if (_vm.TrackList.Items.Count == 0 && _vm.RoutesList.Items.Count == 0) return;

        var L = Localization.Loc.Instance;
        var choice = await MessageBox.ShowChoiceAsync(this,
            L["Sh_Question_SaveAllBeforeClosing"],
            L["Text_Warning"],
            L["Msg_Yes"],
            L["Msg_No"],
            L["Common_Cancel"],
            MessageBoxIcon.Warning);

        // "Yes" awaits storing all tracks and then all routes in the database before closing. "No"
        // falls through to closing without storing.
        if (choice == MessageBoxChoice.Button0)
        {
            await AddAllTracksToDatabaseAsync();
            await AddAllRoutesToDatabaseAsync();
        }
        else if (choice != MessageBoxChoice.Button1)
        {
            return; // Abbrechen (oder Dialog geschlossen)
        }

        _vm.CloseAllItems();
    }

    /// <summary>
    /// Speichert alle geöffneten Dokumente zurück in ihre Herkunftsdatei. Nur wer eine Datei hat,
    /// wird geschrieben; alles übrige bleibt wie es ist.
    /// </summary>
    private void OnSaveAllClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        int written = 0;
        // Items without a source file are skipped and not counted in the status; items of one file
        // are written into it together, routes before tracks as GPX orders them.
        foreach (var file in _vm.TrackList.Items.Concat(_vm.RoutesList.Items)
                     .Where(i => !string.IsNullOrEmpty(i.SourceFilePath)).GroupBy(i => i.SourceFilePath))
        {
            try
            {
                // File.Create truncates the source file, so afterwards it holds exactly the open
                // items that came from it, written in the order below.
                using var fs = File.Create(file.Key);
                using var writer = new GpxWriter(fs);
                // OrderBy on a bool puts false first, so routes come before tracks. The sort is
                // stable, so within each kind the list order is kept; for example, route R and
                // tracks T1 and T2 are written as R, T1, T2.
                foreach (var item in file.OrderBy(i => i.SourceRoute == null))
                {
                    if (item.SourceRoute != null)
                        writer.WriteRoute(item.SourceRoute);
                    else if (item.SourceTrack != null)
                        writer.WriteTrack(item.SourceTrack);
                    // The counter and the notice window advance once per item in the group, after
                    // its write call.
                    written++;

                    var l = Localization.Loc.Instance;
                    DorsaTia.App.Helpers.Hinweisfenster.Zeige(this,
                        l["Db_Text_Success"],
                        l[item.SourceRoute != null ? "Nt_RouteSaved" : "Nt_TrackSaved"],
                        item.Name);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the remaining writes for this one file only. Items already
                // counted stay in the total, and the next file is still attempted.
                Trace.WriteLine("SaveAll failed for " + file.Key + ": " + ex.Message, "Error");
            }
        }
        _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_SavedAll"], written);
    }

    /// <summary>
    /// Legt von allen geöffneten Dokumenten eine Kopie ins Archiv — nach ihrem Namen benannt.
    /// </summary>
    private void OnArchiveAllClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        string root = _vm.Archive.RootPath;
        // Archiving needs a configured root folder that exists on disk; otherwise only a status
        // message is shown.
        if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
        {
            _vm.StatusText = Localization.Loc.Instance["Mw_NoArchiveFolder"];
            return;
        }
        int written = 0;
        foreach (var item in _vm.TrackList.Items.Concat(_vm.RoutesList.Items))
        {
            try
            {
                // Splitting on invalid filename characters and joining the pieces removes those
                // characters; for example, "A/B" becomes "AB". A null name becomes "Unnamed".
                string name = string.Concat((item.Name ?? "Unnamed").Split(Path.GetInvalidFileNameChars()));
                // A name that is empty or only whitespace after stripping also falls back to
                // "Unnamed".
                if (string.IsNullOrWhiteSpace(name)) name = "Unnamed";
                // File.Create overwrites, so two items whose cleaned names match end up in one
                // file holding the later item.
                using var fs = File.Create(Path.Combine(root, name + ".gpx"));
                using var writer = new GpxWriter(fs);
                if (item.SourceRoute != null)
                    writer.WriteRoute(item.SourceRoute);
                else if (item.SourceTrack != null)
                    writer.WriteTrack(item.SourceTrack);
                written++;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ArchiveAll failed for " + item.Name + ": " + ex.Message, "Error");
            }
        }
        // The archive view is refreshed once after the loop, whatever the number of files written.
        _vm.Archive.RefreshCommand.Execute(null);
        _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_ArchivedAll"], written);
    }

    private void OnEditDescriptionClick(object? sender, RoutedEventArgs e)
    {
        // DataContext des Knopfs hat vor der Auswahl Vorrang.
        var item = (sender as Control)?.DataContext as RouteItemViewModel
            ?? _vm?.RoutesList.SelectedItem ?? _vm?.TrackList.SelectedItem;
        if (item == null) return;
        var win = new DescriptionEditorWindow(item);
        // The dialog is not awaited, so the handler returns while the editor is still open.
        win.ShowDialog(this);
    }

    private void OnSettingsClick(object? sender, RoutedEventArgs e)
    {
        _vm?.OpenSettings(null);
    }

    private void OnSettingsCloseRequested(object? sender, EventArgs e)
    {
        _vm?.CloseSettingsCommand?.Execute(null);
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // DragOver fires repeatedly during one drag. The flag limits logging of the drag data to
        // the first event and is reset on leave and on drop.
        if (!_ziehgabeProtokolliert)
        {
            _ziehgabeProtokolliert = true;
            DorsaTia.App.Services.Import.ZiehgabenProtokoll.Schreibe(e.Data, "MainWindow.OnDragOver");
        }
        // Any payload that offers at least one data format is accepted as a copy, so non-file
        // drags also reach OnDrop.
        bool accept = e.Data.Contains(DataFormats.Files) || e.Data.GetDataFormats().Any();
        e.DragEffects = accept ? DragDropEffects.Copy : DragDropEffects.None;
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        _ziehgabeProtokolliert = false;
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        DorsaTia.App.Services.Import.ZiehgabenProtokoll.Schreibe(e.Data, "MainWindow.OnDrop");
        _ziehgabeProtokolliert = false;
        // A drop without files, such as dragged text or links, goes to VerarbeiteZiehgabeAsync.
        var files = e.Data.GetFiles();
        if (files == null)
        {
            await VerarbeiteZiehgabeAsync(e.Data);
            return;
        }

        var gdbPfade = new List<string>();
        foreach (var item in files)
        {
            string? pfad = item.TryGetLocalPath();
            // The first pass collects BaseCamp database paths so that they are imported together
            // in one call before anything else.
            if (DorsaTia.App.Services.Import.BaseCampImportDienst.IstGdbDatei(pfad))
                gdbPfade.Add(pfad!);
        }
        if (gdbPfade.Count > 0)
            await ImportiereBaseCampAsync(gdbPfade);

        var anderePfade = new List<string>();
        // The second pass loads files named .gpx one by one and collects the other local files,
        // leaving out the BaseCamp paths already handled. Items that are not files are ignored
        // here.
        foreach (var item in files)
        {
            // Items whose name ends in .gpx, in any case, are loaded here; the other local files
            // go the way opening a file takes.
            if (item is IStorageFile file && file.Name.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase))
                await LoadGpxFile(file);
            else if (item is IStorageFile && item.TryGetLocalPath() is { } pfad && !gdbPfade.Contains(pfad))
                anderePfade.Add(pfad);
        }
        if (anderePfade.Count > 0)
            await VerteileNachEndungAsync(anderePfade);
    }

    private async void OnExportKmlClick(object? sender, RoutedEventArgs e)
    {
        // Export uses the view model's current track or route target; without one, only a status
        // message is shown.
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }

        var storage = StorageProvider;
        var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportKml"],
            DefaultExtension = "kml",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
    new FilePickerFileType(Localization.Loc.Instance["Mw_KmlFilesType"])
    {
        Patterns = new[] { "*.kml" }
            }
        }
        });

        // A null file means the save picker was cancelled.
        if (file == null) return;

        try
        {
            // The stream is disposed when the try block ends. Errors from opening the file or from
            // exporting are shown in the status line instead of a dialog.
            using var stream = await file.OpenWriteAsync();
            KmlExporter.Export(stream, item.Name, item.Points, item.Waypoints);
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_KmlExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_KmlExportError"], ex.Message);
        }
    }

    private async void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        // Only the Enter key starts a search; other keys pass through untouched.
        if (e.Key == Key.Enter && _vm != null)
            await _vm.Search.StartSearchAsync();
    }

    private async void OnRunSearchClick(object? sender, RoutedEventArgs e)
    {
        if (_vm != null)
            await _vm.Search.StartSearchAsync();
    }

    private void ShowSearchResultWindow()
    {
        if (_vm == null) return;

        // The window is created lazily on first use, and its DataContext is set once to the
        // current _vm.Search.Result.
        if (_searchResultWindow == null)
        {
            _searchResultWindow = new SearchResultWindow
            {
                DataContext = _vm.Search.Result
            };

            // Cancelling the close and hiding the window keeps this instance alive, so its state
            // survives between searches.
            _searchResultWindow.Closing += (_, e) =>
            {
                e.Cancel = true;
                _searchResultWindow.Hide();
            };
        }

        // Show with an owner is called only while the window is hidden; Activate brings it to the
        // front on every call.
        if (!_searchResultWindow.IsVisible)
            _searchResultWindow.Show(this);

        _searchResultWindow.Activate();
    }

    private void OpenInternalBrowserWindow(string url)
        => OpenInternalBrowserWindow(url, null, null);

    private void OpenInternalBrowserWindow(string url, string? title, string? runOnceScript = null)
    {
        if (_vm == null) return;

        // Ohne lauffähigen eingebetteten Browser öffnet sich der Standardbrowser.
        if (!WebViewAvailability.IsAvailable)
        {
            DorsaTia.App.Services.DebugLog.Write("[Browser] Eingebetteter Browser nicht verfügbar — öffne extern: " + url);
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Browser_OpenedExternally"];
            OpenUrl(url);
            return;
        }

        try
        {
            OpenInternalBrowserWindowCore(url, title, runOnceScript);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Eingebetteter Browser nicht verfügbar ({ex.GetType().Name}: {ex.Message}) — öffne extern.");
            // Clearing the reference makes the next call build a fresh window rather than reuse
            // one that failed.
            _internalBrowserWindow = null;
            OpenUrl(url);
        }
    }

    private void OpenInternalBrowserWindowCore(string url, string? title, string? runOnceScript)
    {
        if (_vm == null) return;

        // On creation, the window gets the view model and this window's map-centering callback,
        // and only then. Its close is turned into a hide, as with the search window.
        if (_internalBrowserWindow == null)
        {
            _internalBrowserWindow = new InternalBrowserWindow();
            _internalBrowserWindow.Closing += (_, e) =>
            {
                e.Cancel = true;
                _internalBrowserWindow.Hide();
            };
            _internalBrowserWindow.AttachContext(_vm, CenterMainMapAtGoogleLocation);
        }

        var L = Localization.Loc.Instance;
        // Without a given title, the page uses the POI search title.
        var pageTitle = title ?? L["Title_POISearch"];
        // An empty or null script means a plain navigation; otherwise the script runs once after
        // the page loads.
        if (string.IsNullOrEmpty(runOnceScript))
            _internalBrowserWindow.Navigate(url, pageTitle);
        else
            _internalBrowserWindow.NavigateThenRunOnce(url, pageTitle, runOnceScript);

        if (!_internalBrowserWindow.IsVisible)
        {
            _internalBrowserWindow.Show(this);
            return;
        }
        _internalBrowserWindow.Activate();
    }

    private void CenterMainMapAtGoogleLocation(double lat, double lon, double googleZoom)
    {
        if (_vm == null) return;

        // ViewModel-Center aktualisieren
        _vm.Map.CenterLatitude = lat;
        _vm.Map.CenterLongitude = lon;

        var mapControl = MapControl;
        // The projection takes longitude first and returns Mercator x and y in metres.
        var (x, y) = SphericalMercator.FromLonLat(lon, lat);
        var m = mapControl.Map;
        var resolutions = m.Navigator.Resolutions;
        var fallback = m.Navigator.Viewport.Resolution;

        // Statt Zoomstufen verwenden wir direkt die Google-Resolution:
        // Jede Google-Zoomstufe i entspricht Mapsui-Resolution[i]
        double res;
        // A zoom of zero or less, or an empty resolution list, keeps the current viewport
        // resolution.
        if (googleZoom > 0 && resolutions != null && resolutions.Count > 0)
        {
            // The zoom is rounded to the nearest index and clamped to the list. For example, 14.6
            // becomes 15, and 25 with 20 resolutions becomes 19. Math.Round rounds halves to even,
            // so 14.5 becomes 14.
            int resIdx = (int)Math.Round(googleZoom);
            resIdx = Math.Clamp(resIdx, 0, resolutions.Count - 1);
            res = resolutions[resIdx];
        }
        else
        {
            res = fallback;
        }

        // duration = -1 → sofortiges Set ohne Animation
        m.Navigator.CenterOnAndZoomTo(new MPoint(x, y), res, duration: -1, easing: null);
        m.Refresh();
    }

    private void RestoreWindowState()
    {
        if (_vm == null) return;

        var (left, top, width, height, windowState) = _vm.GetSavedWindowState();

        // Restore size first
        if (width > 100 && height > 100)
        {
            Width = width.Value;
            Height = height.Value;
            _lastNormalWidth = width.Value;
            _lastNormalHeight = height.Value;
        }

        bool restored = false;

        // If a saved position exists, verify that it lies within a screen's working area.
        if (left.HasValue && top.HasValue)
        {
            // The casts drop any fractional part of the saved coordinates.
            var position = new PixelPoint((int)left.Value, (int)top.Value);
            bool positionValid = false;
            try
            {
                if (Screens?.All != null)
                {
                    foreach (var screen in Screens.All)
                    {
                        var area = screen.WorkingArea;
                        // Only the top-left corner is tested, against half-open bounds. On a
                        // screen at X 0 with width 1920, X 1919 passes and X 1920 fails.
                        if (position.X >= area.X && position.X < area.X + area.Width
                            && position.Y >= area.Y && position.Y < area.Y + area.Height)
                        {
                            positionValid = true;
                            break;
                        }
                    }
                }
            }
            catch { }

            if (positionValid)
            {
                Position = position;
                _lastNormalPosition = position;
            }
            else
            {
                // Position off all screens → window would be invisible, maximize instead.
                WindowState = WindowState.Maximized;
                restored = true;
            }
        }

        // Unless we maximized above, honor the saved windowState; anything unrecognized → Normal.
        if (!restored)
        {
            // The saved state codes 2 and 3 map to maximized and minimized. Any other value,
            // including a missing one, gives Normal. This also applies when no position was saved.
            WindowState = windowState switch
            {
                2 => WindowState.Maximized,
                3 => WindowState.Minimized,
                _ => WindowState.Normal
            };
        }
    }

    private async void OnExportCsvClick(object? sender, RoutedEventArgs e)
    {
        var item = _vm?.TrackRouteTarget;
        if (item == null)
        {
            if (_vm != null) _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelected"];
            return;
        }
        var storage = StorageProvider;
        var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Localization.Loc.Instance["Mw_ExportCsv"],
            DefaultExtension = "csv",
            SuggestedFileName = item.Name,
            FileTypeChoices = new[]
            {
    new FilePickerFileType(Localization.Loc.Instance["Mw_CsvFilesType"])
    {
        Patterns = new[] { "*.csv" }
            }
        }
        });
        if (file == null) return;

        try
        {
            using var stream = await file.OpenWriteAsync();
            CsvExporter.Export(stream, item.Name, item.Points, ";");
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_CsvExported"], file.Name);
        }
        catch (Exception ex)
        {
            if (_vm != null) _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_CsvExportError"], ex.Message);
        }
    }
    private async void OnAddWaypointClick(object? sender, RoutedEventArgs e)
    {
        // The right-click handlers share one guard: they do nothing until a map location has been
        // right-clicked and the view model exists.
        if (_lastRightClickLocation == null || _vm == null) return;
        await _vm.InsertViaPointAtNearestSegmentAsync(_lastRightClickLocation);
    }

    private async void OnAddShapingPointClick(object? sender, RoutedEventArgs e)
    {
        if (_lastRightClickLocation == null || _vm == null) return;
        await _vm.InsertViaPointAtNearestSegmentAsync(_lastRightClickLocation, alsShapingPunkt: true);
    }

    private async void OnStartRoundtripHereClick(object? sender, RoutedEventArgs e)
    {
        if (_lastRightClickLocation == null || _vm == null) return;
        await RundtourErzeugenAsync(_lastRightClickLocation);
    }

    private async void OnStartRouteHereClick(object? sender, RoutedEventArgs e)
    {
        if (_lastRightClickLocation == null || _vm == null) return;
        await _vm.StartRouteHereAsync(_lastRightClickLocation);
    }

    private async void OnCreateRouteToHereClick(object? sender, RoutedEventArgs e)
    {
        if (_lastRightClickLocation == null || _vm == null) return;

        // Capture click location before any awaited work that might trigger
        // a right-click minimap update and overwrite _lastRightClickLocation.
        var endLoc = _lastRightClickLocation;

        // Die Strecke wächst am ausgewählten Eintrag; hat dieser keine Route mit Wegpunkten,
        // beginnt eine neue am Ausgangspunkt.
        var aktiv = _vm.RoutesList.SelectedItem;
        // The route is extended only when the selected entry has a source route with at least one
        // real waypoint. Otherwise a new route starts at the starting point, and with no starting
        // point the user is told and nothing is added.
        if (aktiv?.SourceRoute == null || aktiv.RealWaypointFullIndices.Count == 0)
        {
            var start = Ausgangspunkt();
            if (start == null)
            {
                await MeldeFehlendenAusgangspunktAsync();
                return;
            }
            _vm.StartNewRouteAt(start);
        }

        // The captured endLoc is appended, not the field, which may have changed during the awaits
        // above.
        await _vm.AppendPointToCurrentRouteAsync(endLoc);
    }

    private async void OnSetHomeHereClick(object? sender, RoutedEventArgs e)
    {
        if (_lastRightClickLocation == null || _vm == null) return;
        var loc = _lastRightClickLocation;
        try
        {
            // GetRequiredService throws when the service is missing; the catch below turns that
            // into a status message.
            var settings = App.Services.GetRequiredService<DorsaTia.Core.Services.ISettingsService>();
            settings.Set("HomeLatitude", loc.Latitude);
            settings.Set("HomeLongitude", loc.Longitude);
            SetHomeLocationVisual(loc.Latitude, loc.Longitude);

            // Auch den Ortsnamen (Straße) als Home-Adresse merken.
            var address = await App.Services.GetRequiredService<IGeocodingService>()
                .ReverseAsync(loc.Latitude, loc.Longitude);
            if (address != null)
                settings.Set("HomeAddressLine1", address.DisplayName);

            settings.Save();
            // With an address the status names it; without one it falls back to the raw latitude
            // and longitude.
            _vm.StatusText = address != null
                ? string.Format(Localization.Loc.Instance["Mw_HomeSet"], address.DisplayName)
                : string.Format(Localization.Loc.Instance["Mw_HomeSetCoords"], loc.Latitude, loc.Longitude);
        }
        catch (Exception ex)
        {
            _vm.StatusText = string.Format(Localization.Loc.Instance["Mw_HomeSetError"], ex.Message);
        }
    }
}
