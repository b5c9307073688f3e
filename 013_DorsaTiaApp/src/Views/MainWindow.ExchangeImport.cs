using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.Services.Import;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Passes;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.Views;

/// <summary>
/// View: Hauptfenster der Anwendung.
/// </summary>

public partial class MainWindow : Window {
    /// <summary>
    /// Cleanup für die leeren Teilen-/Teilen-Unterordner der Clouds in den Einstellungen.
    /// </summary>

    private async void CleanupCloudSharingClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        if (_vm == null || (sender as Control)?.Tag is not string itemType) return;
        var settings = App.Services.GetRequiredService<ISettingsService>();
        var removed = await Task.Run(() =>
            CloudDrivePaths.CleanupSharingFolders(settings, itemType));
        _vm.StatusText = string.Format(Loc.Instance[ "Mw_SharingCleanupDone"], removed);
    }
    /// <summary>
    /// Zeigt ein Dialogfenster mit den Tastenkürzeln.
    /// </summary>
    private async void ShowShortcutsClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var text = Loc.Instance[ "Mw_ShortcutsText"];
        var win = new Window {
            Title = Loc.Instance[ "Mw_KeyboardShortcuts"], Width = 380, Height = 340,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, CanResize = false
        };
        var content = new StackPanel { Margin = new(20) };
        content.Children.Add(new TextBlock
        {
            Text = Loc.Instance[ "Mw_KeyboardShortcuts"], FontSize = 18, FontWeight = Avalonia.Media.FontWeight.SemiBold,
            Foreground = Avalonia.Media.Brush.Parse("#FFFFA500"), Margin = new(0, 0, 0, LinienSchwelle)
        });
        content.Children.Add(new TextBlock
        {
            Text = text, FontFamily = "Consolas,Courier New,monospace", FontSize = LinienSchwelle,
            Foreground = Avalonia.Media.Brush.Parse("#FFCCCCCC"), LineHeight = 22
        });
        win.Content = content;
        await win.ShowDialog(this);
    }
    /// <summary>
    /// Ermittelt per Reverse-Geocoding den ersten Teil der Ortsbezeichnung eines Punktes.
    /// </summary>
    /// <param name="geo">Der Geocoding-Dienst (optional).</param>
    /// <param name="p">Der Punkt.</param>
    /// <returns>Die Kurzbezeichnung oder null.</returns>
    private static async Task<string?> OrtsnameAsync(IGeocodingService? geo, GpxPoint p) {
        if (geo == null) return null;
        var ergebnis = await geo.ReverseAsync(p.Latitude, p.Longitude);
        return ergebnis?.DisplayName?.Split(',').FirstOrDefault()?.Trim();
    }
    /// <summary>
    /// Sucht den nächstgelegenen POI der Datenbank am angegebenen Ort und zeigt ihn in der Karte.
    /// Ohne Treffer wird der Ort per Reverse-Geocoding als neuer POI angelegt und angezeigt.
    /// Im Offline-Modus findet keine Suche statt.
    /// </summary>
    /// <param name="ort">Der Ort, an dem gesucht wird.</param>

    private async Task PoiSchnellsucheAsync(GeoLocation ort) {
        if (_vm == null || _vm.Map.IsOfflineModeActive) return;
        var db = _vm.Database;
        try {
            if (db != null) {
                // 0.00045 degrees of latitude is roughly 50 m; longitude degrees shrink with
                // cos(latitude), so the east-west radius is widened to cover the same ground
                // distance. Example: at 60° latitude, cos is 0.5 and lonRadius becomes 0.0009.
                var lonRadius = 0.00045 / Math.Max(0.1, Math.Cos(ort.Latitude * Math.PI / 180.0));
                var bounds = new GeoBounds(
                    ort.Latitude - 0.00045,
                    ort.Longitude - lonRadius,
                    ort.Latitude + 0.00045,
                    ort.Longitude + lonRadius);

                // Ranking uses squared degree differences without the longitude scaling, so it is
                // only an approximate nearest match inside the small box. Points without
                // coordinates are dropped first because Latitude and Longitude are dereferenced
                // with the null-forgiving operator.
                var poi = db.Pois.GetInBounds(bounds).Where(p => p.HasLocation)
                    .OrderBy(p => Math.Pow(p.Latitude!.Value - ort.Latitude, 2) + Math.Pow(p.Longitude!.Value - ort.Longitude, 2))
                    .FirstOrDefault();
                if (poi != null) {
                    // An existing map item is reused so the same POI is not added to the map
                    // twice; it is only added when no item for it is on the map yet.
                    var item = _vm.FindPoiOnMap(poi)
                        ?? _vm.AddPoisToMap([poi], false).FirstOrDefault();
                    if (item != null) {
                        _vm.ArePoisVisibleOnMap = true;
                        ShowPoiInfoPopupFor(item);
                    }
                    // A database hit ends the search even when no map item could be produced, so
                    // no new POI is created for a place that already has one.
                    return;
                }
            }

            // Kein POI in der Datenbank: Ort per Online-Geocoding bestimmen
            var geo = App.Services?.GetService<IGeocodingService>();
            // Without a geocoding service the new POI is still created, using the generic name and
            // no address.
            var aufgeloest = geo == null ? null : await geo.ReverseAsync(ort.Latitude, ort.Longitude);
            var ortsname = aufgeloest?.DisplayName;
            var beschreibung = ortsname?.Split(',').FirstOrDefault()?.Trim();
            // If the display name has no comma, the first part equals the whole name; the generic
            // POI text is used instead so the name does not duplicate the address.
            if (string.IsNullOrWhiteSpace(beschreibung) || beschreibung == ortsname) beschreibung = L("Db_Text_POI");
            var neuerPoi = new POI {
                GUID = Guid.NewGuid().ToString(), Name = beschreibung, Address = ortsname,
                Latitude = ort.Latitude, Longitude = ort.Longitude,
                Source = "OpenStreetMap" };
            if (db != null) {
                // Type and category come from GetOrAdd, so repeated quick searches reuse one entry
                // per name instead of creating duplicates. Without a database the POI keeps no
                // type or category.
                neuerPoi.POIType = db.PoiTypes.GetOrAdd(PoiSearchQuellen.Anzeigename(PoiSearchSourceKind.OpenStreetMap));
                neuerPoi.POITypeId = neuerPoi.POIType.Id;
                neuerPoi.POICategory = db.PoiCategories.GetOrAdd(L("Poi_CategoryUserdefined"));
                neuerPoi.POICategoryId = neuerPoi.POICategory.Id;
            }
            _vm.ArePoisVisibleOnMap = true;
            var addedItem = _vm.AddPoisToMap([neuerPoi], false).FirstOrDefault();
            if (addedItem != null) ShowPoiInfoPopupFor(addedItem);
        } catch (Exception ex) { DebugLog.Write($"PoiSchnellsucheAsync failed: {ex.Message}"); }
    }
    /// <summary>
    /// Importiert alle Austauschdateien eines Synchronisationsordners (Datenbank, Tracks, Routen,
    /// POIs und Einstellungen) gemäß den im Dialog gewählten Optionen.
    /// </summary>

    private async Task ImportAllExchangeFilesAsync() {
        if (_vm == null) return;
        try {
            var ordner = SynchronisationsOrdner;
            // A stored sync folder that no longer exists triggers the folder picker. Cancelling it
            // yields an empty string, which ends the import below.
            if (string.IsNullOrEmpty(ordner) || !Directory.Exists(ordner))
                ordner = await WaehleSynchronisationsOrdnerAsync(L("Db_Text_SelectFolder")) ?? "";
            if (string.IsNullOrEmpty(ordner)) return;
            if (Gesamtaustausch.IstLeer(ordner)) {
                await MessageBox.ShowAsync(this, L("Io_DirectoryEmpty"), L("Mn_ImportAll"), MessageBoxIcon.Information);
                return;
            }
            var optionen = new ImportOptionsViewModel(Einstellungen);
            var bestaetigt = await new ImportOptionsDialog(optionen).ShowDialog<bool>(this);
            // Settings are saved before checking the result, so options changed in the dialog
            // persist even when the import is cancelled.
            Einstellungen.Save();
            if (!bestaetigt) return;
            var auswahl = optionen.Auswahl;
            var db = _vm.Database;

            var fortschritt = ProgressInfoManager.Current;
            // The progress range of 17 steps is shared by the database import text updates and the
            // Increment calls below.
            fortschritt.Open(L("Io_ProgressImport"), 0, 17, 0, GesamtaustauschFortschritt);
            var mit_fehlern = false;
            try {
                try {
                    var databasePath = Path.Combine(ordner, "Database");
                    if (db != null && Directory.Exists(databasePath)) {
                        var dienst = new DatabaseExportImportService(db, null);
                        var dateien = Directory.GetFiles(databasePath);
                        var gpx = Gesamtaustausch.GpxDateien(databasePath);
                        var text = new TextFortschritt(fortschritt);
                        await Task.Run(() => {
                            dienst.Import(dateien, gpx, text);
                        });
                        // A cancellation after any stage returns from inside the try, so the
                        // finally block still closes the progress display. The summary notice is
                        // skipped on that path.
                        if (fortschritt.IsCancellationRequested) return;
                    }
                    // Tracks, Routen und POIs je nach Auswahl
                    if (auswahl.AktiveTracks) {
                        fortschritt.Increment(GesamtaustauschFortschritt);
                        foreach (var datei in Gesamtaustausch.GpxDateien(Path.Combine(ordner, "Tracks"))) {
                            fortschritt.SetText(Path.GetFileName(datei), GesamtaustauschFortschritt);
                            // Files already loaded are skipped, so running the import twice does
                            // not open the same track or route again.
                            if (!_vm.LoadedFilePaths.Contains(datei)) _vm.LoadGpxFromFile(datei);
                            if (fortschritt.IsCancellationRequested) return;
                        }
                    }
                    if (auswahl.AktiveRouten) {
                        fortschritt.Increment(GesamtaustauschFortschritt);
                        foreach (var datei in Gesamtaustausch.GpxDateien(Path.Combine(ordner, "Routes"))) {
                            fortschritt.SetText(Path.GetFileName(datei), GesamtaustauschFortschritt);
                            if (!_vm.LoadedFilePaths.Contains(datei)) _vm.LoadGpxFromFile(datei);
                            if (fortschritt.IsCancellationRequested) return;
                        }
                    }
                    if (auswahl.AktivePois) {
                        fortschritt.Increment(GesamtaustauschFortschritt);
                        var importierte = new List<POI>();
                        foreach (var datei in Gesamtaustausch.GpxDateien(Path.Combine(ordner, "POIs"))) {
                            fortschritt.SetText(Path.GetFileName(datei), GesamtaustauschFortschritt);
                            foreach (var wp in GpxPoiMapper.ReadWayPoints(datei)) {
                                var poi = GpxPoiMapper.ToPoi(wp, db);
                                if(!poi.HasLocation) continue;
                                // An existing POI with the same name and position is reused
                                // instead of inserted again. It is still added to the map list so
                                // that it becomes visible.
                                var bestehend = db?.Pois.FindDuplicate(poi.Name, poi.Latitude, poi.Longitude);
                                if(bestehend != null) poi = bestehend;
                                else db?.Pois.Insert(poi);
                                importierte.Add(poi);
                            }
                        }
                        if (importierte.Count > 0) {
                            _vm.AddPoisToMap(importierte, false);
                            _vm.ArePoisVisibleOnMap = true;
                        }
                    }

                    // Einstellungen (Routingprofile, Garage, Exportprofile, Routing-Overlays)
                    var profile = App.Services.GetRequiredService<RoutingProfileStore>();
                    var exportProfile = App.Services.GetRequiredService<ExportProfileStore>();
                    // Settings files are copied off the UI thread first. Each store is reloaded
                    // only for the parts the user selected, so unselected stores keep their
                    // in-memory state.
                    await Task.Run(() => Gesamtaustausch.UebernehmeEinstellungen(ordner, auswahl, profile, exportProfile));
                    if (auswahl.RoutingProfile) profile.Load();
                    if (auswahl.Garage) GarageService.Current.Load();
                    if (auswahl.ExportEinstellungen) exportProfile.Load();
                    if (auswahl.RoutingOverlays) {
                        // Clearing the cached overlay store makes the refresh read the freshly
                        // imported overlays rather than the old cached ones.
                        _routingOverlayStore = null;
                        RefreshRoutingOverlayLayer();
                    }
                    _vm.DatabaseVm?.RefreshViewCore();
                } catch (Exception ex) {
                    // Any failure in a stage stops the remaining stages. It is reported only
                    // through the "with errors" notice, and the progress display is still closed.
                    mit_fehlern = true;
                    DebugLog.Write($"[Gesamtaustausch] Import fehlgeschlagen: {ex}");
                }
            } finally {
                await fortschritt.CloseAsync(GesamtaustauschFortschritt);
            }
            Hinweisfenster.Zeige(this, L("Db_Text_Success"), L("Db_Text_ImportFinished"),
              mit_fehlern ? L("Io_WithErrors") : L("Io_NoErrors"));
        } catch (Exception ex) {
            DebugLog.Write($"[Gesamtaustausch] Import: {ex}");
        }
    }
    /// <summary>
    /// Pass: Berechnet > Ändern > Berechnen > Schließen.
    /// </summary>
    /// <param name="pass">Der Pass.</param>

    // No caller; uses members that exist nowhere (MakePassDialogViewModel, PassDialogAction.Modify*, RouteManager, GetMotorschaden).
#if BEWERTEPASS_OHNE_AUFRUFER
    private async Task BewertePassAsync(Pass pass) {
        if (_vm == null) return;
        var viewModel = _vm.MakePassDialogViewModel();
        var dialog = new PassDialogWindow(viewModel);
        try {
            var aktion = await dialog.ShowDialog<PassDialogAction>(this);   // Modal
            // The dialog reopens for as long as the user picks a modify action. Any other result,
            // including closing the window, leaves the loop.
            while (aktion is PassDialogAction.ModifyReroute or PassDialogAction.ModifyDisplayOption) {
                // A display-option change waits 100 ms before the dialog is shown again; a reroute
                // reopens it at once.
                await Task.Delay(aktion == PassDialogAction.ModifyReroute ? 0 : 100);
                dialog = new PassDialogWindow(viewModel);
                aktion = await dialog.ShowDialog<PassDialogAction>(this);   // Modal
            }
        } catch (Exception ex) {
            Debug.WriteLine(ex.GetType().Name + ": " + ex.Message);
            Debug.Indent();
            Debug.WriteLine(ex.StackTrace, "Route");
            Debug.Unindent();
        };
        // This cleanup also runs after an exception in the dialog loop, because that exception is
        // only written to the debug output.
        RouteManager.PreserveOverlaysSeparately = false;
        PassDialogViewModel.Remove_deselected();
        _vm.GetMotorschaden(pass);
    }
#endif
}
