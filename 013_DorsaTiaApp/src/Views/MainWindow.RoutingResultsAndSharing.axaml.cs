/*
 * Wires the main window to the routing-results window, to warning pins on the map, to the stored
 * sidebar width and to map sharing. A route change goes through RoutingResultsAktualisieren, which
 * lets RoutingResultsViewModel.Entscheide choose whether the lazily created results window opens,
 * refills or hides. The view model's events come back here to add or clear pins on a named Mapsui
 * memory layer and to frame the map. Whether the window is open is copied into
 * _vm.IsWarningsVisible. Opening the share bar renders the map into _vm.SharingImage, which the
 * clipboard, JPG and e-mail actions then read; the GPX exports write tracks with GpxWriter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Messaging;
using Mapsui.Projections;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Teilen;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>Den OS-Dateidialog zum Auswählen eines Zielordners öffnen.</summary>
    private async Task<string?> PickOverlayExportFolderAsync()
    {
        IStorageProvider? storage = StorageProvider;
        IReadOnlyList<IStorageFolder> folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = Loc.Instance["Rt_Title_ExportOverlay"],
            AllowMultiple = false
        });

        // Only the first chosen folder counts. A cancelled dialog yields an empty list and so
        // null. A folder without a local file-system path also gives null, so callers must handle
        // null.
        IStorageFolder? folder = folders.Count > 0 ? folders[0] : null;
        return folder != null ? folder.TryGetLocalPath() : null;
    }

    // Adresse plattformspezifisch ueber den IPlatformService oeffnen.
    private void OeffneAdresse(string adresse)
    {
        // A missing platform service makes this a silent no-op through the null-conditional calls.
        // Exceptions thrown while opening are only logged, never passed to the caller.
        try
        {
            (App.Services?.GetService(typeof(IPlatformService)) as IPlatformService)?.OpenUrl(adresse);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OeffneAdresse('{adresse}') fehlgeschlagen: {ex}");
        }
    }

    /// <summary>
    /// Created on first access, so the event handlers are attached exactly once. The handlers turn
    /// view-model requests into map actions: add a pin, clear pins, fit the map, or open Street
    /// View with the requested place and 0 as the second argument.
    /// </summary>
    private RoutingResultsViewModel RoutingResultsVm
    {
        get
        {
            if (_routingResultsVm is null)
            {
                _routingResultsVm = new RoutingResultsViewModel(WarningFilter);
                _routingResultsVm.ShowPushpinRequested += ZeigeWarnungsStecknadel;
                _routingResultsVm.HidePushpinsRequested += EntferneWarnungsStecknadeln;
                _routingResultsVm.FitMapRequested += ZeigeWarnungsHuelle;
                _routingResultsVm.StreetViewRequested += ort => OpenStreetViewDock(ort, 0);
                // Nach dem Löschen von Warnungen die Liste benachrichtigen und das Fenster auffrischen.
                _routingResultsVm.WarningsDeleted += () =>
                {
                    // The main view model is told first so its lists reflect the deletion. The
                    // window is then refreshed with the view model's route.
                    _vm?.NotifyRouteWarningsChanged();
                    _routingResultsWindow?.Refresh(_routingResultsVm.Route);
                };
            }
            return _routingResultsVm;
        }
    }
    /// <summary>
    /// Created on first access and bound to the same view model and WarningFilter. When the user
    /// closes the window, IsWarningsVisible is reset so the main window's state matches.
    /// </summary>
    private RoutingResultsWindow RoutingResultsFenster
    {
        get
        {
            if (_routingResultsWindow is null)
            {
                _routingResultsWindow = new RoutingResultsWindow(
                    RoutingResultsVm,
                    App.Services!.GetRequiredService<ISettingsService>(), WarningFilter);
                _routingResultsWindow.ClosedByUser += () => SetzeWarnungsfensterZustand(false);
            }
            return _routingResultsWindow;
        }
    }

    /// <summary>Ist das Ergebnisfenster sichtbar?</summary>
    internal bool IstRoutingResultsOffen => _routingResultsWindow is { IsVisible: true };

    /// <summary>Startzustand: das Ergebnisfenster gilt als geschlossen.</summary>
    private void WireRoutingResultsHooks()
    {
        // Without a view model there is nothing to initialise. Otherwise the window starts out
        // counted as closed.
        if (_vm is null) return;
        _vm.IsWarningsVisible = false;
    }

    /// <summary>
    /// Aktualisiert das Ergebnisfenster mit der aktuellen Route: oeffnet, fuellt
    /// oder schliesst es.
    /// </summary>
    private void RoutingResultsAktualisieren(GpxRoute? route)
    {
        try
        {
            // Newness is judged by reference. A recalculated route is a new object and counts as
            // new even with identical content, while passing the same instance again does not. The
            // comparison must run before the field is overwritten.
            bool neueRoute = !ReferenceEquals(route, _routingResultsLetzteRoute);
            _routingResultsLetzteRoute = route;
            // The choice is made from six flags. Enum values not handled in this switch leave the
            // window as it is.
            switch (RoutingResultsViewModel.Entscheide(
                        neueRoute,
                        route is not null,
                        route is { Warnings.Count: > 0 },
                        IstRoutingResultsOffen,
                        _routingResultsWindow?.IsPinned ?? false,
                        _vm?.IsRouteCalculating ?? false))
            {
                case RoutingResultsViewModel.Aktion.Oeffnen:
                    // route! relies on Entscheide choosing Oeffnen or Fuellen only when the second
                    // flag, route present, is true.
                    OeffneRoutingResults(route!);
                    break;
                case RoutingResultsViewModel.Aktion.Fuellen:
                    FuelleRoutingResults(route!);
                    break;
                case RoutingResultsViewModel.Aktion.Schliessen:
                    // Reading RoutingResultsFenster creates the window if it does not exist yet.
                    // HideQuietly does not raise ClosedByUser, so the visible state is reset
                    // explicitly here.
                    RoutingResultsFenster.HideQuietly();
                    SetzeWarnungsfensterZustand(false);
                    break;
            }
        }
        catch (Exception ex) { DebugLog.Write($"RoutingResultsAktualisieren failed: {ex}"); }
    }

    /// <summary>Button "Anzeigen": oeffnet das Ergebnisfenster mit den Warnungen
    /// der aktuellen Route.</summary>
    internal void ZeigeRoutingResults()
    {
        if (_vm == null) return;
        var route = _vm.CurrentItem?.SourceRoute;
        if (route == null || route.Warnings.Count == 0)
        {
            // Ohne Route mit Warnungen nur einen Hinweis in der Statuszeile zeigen.
            _vm.StatusText = Loc.Instance["Mw_NoRouteWarnings"];
            return;
        }
        // Recording the route here means a later RoutingResultsAktualisieren with this same
        // instance is not treated as a new route.
        _routingResultsLetzteRoute = route;
        OeffneRoutingResults(route);
    }

    /// <summary>Schließt das Ergebnisfenster von außen, sofern es offen ist.</summary>
    internal void SchliesseRoutingResults()
    {
        // This guard also avoids the getter below creating a window only to hide it.
        if (!IstRoutingResultsOffen) return;
        RoutingResultsFenster.HideQuietly();
        SetzeWarnungsfensterZustand(false);
    }

    private void OeffneRoutingResults(GpxRoute route)
    {
        try
        {
            // The window is obtained, and created if needed, before filling. This order matters
            // because FuelleRoutingResults only refreshes through _routingResultsWindow, which
            // would still be null on the first open.
            var w = RoutingResultsFenster;
            FuelleRoutingResults(route);
            // A hidden window is shown as owned by the main window. A minimized one is restored.
            // An already visible, normal window is only refilled.
            if (!w.IsVisible)
                w.Show(this);
            else if (w.WindowState == WindowState.Minimized)
                w.WindowState = WindowState.Normal;
            SetzeWarnungsfensterZustand(true);
        }
        catch (Exception ex)
        {
            // Besides logging, the error text goes to the status line so the user sees the
            // failure.
            DebugLog.Write($"OeffneRoutingResults failed: {ex}");
            if (_vm != null) _vm.StatusText = ex.Message;
        }
    }

    private void FuelleRoutingResults(GpxRoute route)
    {
        // Routenpunkte nur wenn genau diese Route gerade editiert wird.
        var editorPunkte = _vm?.RouteEditor.Route;
        // Points are passed only when the editor holds exactly this route object, otherwise null.
        // The filter `!= true` keeps points whose IsShapingPoint is false or null and drops only
        // explicit shaping points.
        var routenpunkte = editorPunkte != null && ReferenceEquals(editorPunkte.SourceRoute, route)
            ? editorPunkte.RoutePoints
                .Where(p => p.RoutePoint.IsShapingPoint != true)
            : null;
        RoutingResultsVm.ShowWarnings(route, routenpunkte);
        _routingResultsWindow?.Refresh(route);
    }

    /// <summary>Schreibt den Open-Status des Fensters auf die VM zurueck
    /// (IsWarningsVisible).</summary>
    private void SetzeWarnungsfensterZustand(bool offen)
    {
        if (_vm != null)
            _vm.IsWarningsVisible = offen;
    }

    /// <summary>
    /// Legt eine Stecknadel auf die Stelle der Warnung (bei Zweipunkt-Warnungen
    /// auch auf den Endpunkt) und zentriert die Karte auf die Warnung.
    /// </summary>
    private void ZeigeWarnungsStecknadel(DorsaTia.App.ViewModels.RoutingWarningItemViewModel warnung)
    {
        try
        {
            // Warnings without an Origin place no pin and do not move the map.
            if (warnung.Origin is null) return;
            var map = MapControl.Map;

            // Existing pins are copied and the new ones appended, so pins build up across calls
            // until EntferneWarnungsStecknadeln clears them. For example, showing a two-point
            // warning and then a one-point warning leaves three features.
            var stecknadeln = (map.Layers.FirstOrDefault(l => l.Name == RoutingResultsLayerName)
                                 as Mapsui.Layers.MemoryLayer)?.Features?.ToList()
                              ?? new List<Mapsui.IFeature>();
            // The origin is built with true, the optional end point with false.
            stecknadeln.Add(BuildWarningFeature(warnung.Origin, true));
            if (warnung.To is not null)
                stecknadeln.Add(BuildWarningFeature(warnung.To, false)); // Anfang UND Ende (Kundenwunsch)

            // The layer is swapped out instead of edited in place. Removing the old one first
            // keeps a single layer with this name. With Style null, each feature's own style
            // decides how it is drawn.
            var alt = map.Layers.FirstOrDefault(l => l.Name == RoutingResultsLayerName);
            if (alt != null) map.Layers.Remove(alt);
            map.Layers.Add(new Mapsui.Layers.MemoryLayer
            {
                Name = RoutingResultsLayerName,
                Features = stecknadeln,
                // Der Stil sitzt in den Features, nicht am Layer.
                Style = null
            });

            // Mittig um die Warnung.
            var mittelpunkt = warnung.MapCenter;
            // Centres on the warning's MapCenter at zoom level 15, then forces a redraw so the new
            // layer appears at once.
            _vm?.CenterMapAt(mittelpunkt.Latitude, mittelpunkt.Longitude, 15);
            MapControl.RefreshGraphics();
        }
        catch (Exception ex) { DebugLog.Write($"ZeigeWarnungsStecknadel failed: {ex}"); }
    }

    /// <summary>Entfernt die Warnungs-Stecknadeln; nur der eigene Layer ist betroffen.</summary>
    private void EntferneWarnungsStecknadeln()
    {
        try
        {
            var map = MapControl.Map;
            // ToList takes a snapshot so removing layers does not change the sequence being looped
            // over. Every layer with this name is removed, and no other layer.
            foreach (var alt in map.Layers.Where(l => l.Name == RoutingResultsLayerName).ToList())
                map.Layers.Remove(alt);
            MapControl.RefreshGraphics();
        }
        catch (Exception ex) { DebugLog.Write($"EntferneWarnungsStecknadeln failed: {ex}"); }
    }

    /// <summary>Alle Problemstellen einer Warnung in den Kartenausschnitt bringen;
    /// bei einem einzigen Punkt wird auf ihn zentriert.</summary>
    private void ZeigeWarnungsHuelle(IReadOnlyList<DorsaTia.Core.Gpx.GpxPoint> punkte)
    {
        try
        {
            // An empty list changes nothing.
            if (punkte.Count == 0) return;
            // Points are converted from longitude/latitude to spherical-Mercator map coordinates
            // for FitMapToPoints. The single-point branch does not use them and centres on the raw
            // latitude/longitude at zoom 15.
            var projiziert = punkte
                .Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                .ToList();
            if (projiziert.Count == 1)
            {
                _vm?.CenterMapAt(punkte[0].Latitude, punkte[0].Longitude, 15);
                return;
            }
            FitMapToPoints(projiziert);
            MapControl.RefreshGraphics();
        }
        catch (Exception ex) { DebugLog.Write($"ZeigeWarnungsHuelle failed: {ex}"); }
    }

    /// <summary>Pixel-Breite der linken Seitenspalte (Anwendungsvorgabe: 300 px, 240 bis 600 px).</summary>
    private static double SeitenspaltenBreite()
    {
        try
        {
            var s = App.Services!.GetRequiredService<ISettingsService>();
            var b = s.Get(SchluesselSeitenspalte, SeitenspalteVorgabe);
            // NaN, zero or negative stored values fall back to the default. Others are clamped, so
            // 800 becomes 600 and 100 becomes 240. Any exception, including a missing service,
            // also returns the default.
            return double.IsNaN(b) || b <= 0 ? SeitenspalteVorgabe
                 : Math.Clamp(b, 240, 600);
        }
        catch { return SeitenspalteVorgabe; }
    }

    /// <summary>Die eingestellte Seitenspaltenbreite in den Einstellungen merken.</summary>
    private static void SeitenspaltenBreiteMerken(Grid grid)
    {
        try
        {
            if (grid.ColumnDefinitions.Count == 0) return;
            // Only the first column is measured. Before layout its ActualWidth can be 0, and then
            // nothing is stored. The width is rounded, so 312.6 is saved as 313.
            var breite = grid.ColumnDefinitions[0].ActualWidth;
            if (breite <= 0) return;
            var s = App.Services!.GetRequiredService<ISettingsService>();
            s.Set(SchluesselSeitenspalte, Math.Round(breite));
            s.Save();
        }
        catch (Exception ex) { System.Diagnostics.Trace.WriteLine($"MainMenuWidth speichern: {ex.Message}"); }
    }

    // ---------------------------------------------------------------
    // Aufrufe aus den Einstellungen
    // ---------------------------------------------------------------

    internal void InvokeExportDatabaseFromSettings()        => OnExportDatabaseClick(this, new RoutedEventArgs());
    /// <summary>
    /// These entry points let the settings dialog run the main window's click handlers, with the
    /// main window as sender and fresh event args.
    /// </summary>
    internal void InvokeImportDatabaseFromSettings()        => OnImportDatabaseClick(this, new RoutedEventArgs());
    internal void InvokeOpenDatabaseViewerFromSettings()    => OnOpenDatabaseViewerClick(this, new RoutedEventArgs());
    internal void InvokeImportBaseCampFromSettings()        => OnBaseCampImportClick(this, new RoutedEventArgs());
    internal void ApplyAutomaticRoutingFromSettings(bool enabled)
    {
        // The flag is written only when it differs, so re-applying an unchanged setting causes no
        // assignment.
        if (_vm?.QuickRouting is null) return;
        if (_vm.QuickRouting.IsAutomaticRoutingEnabled != enabled)
            _vm.QuickRouting.IsAutomaticRoutingEnabled = enabled;
    }

    /// <summary>
    /// Shorthand for looking up localized texts in the sharing code below.
    /// </summary>
    private static string T(string key) => Loc.Instance[key];

    // ---------------------------------------------------------------
    // Teilen: Kartenbild, Zwischenablage, JPG, GPX-Export und E-Mail
    // ---------------------------------------------------------------

    /// <summary>Funktionsleiste "Teilen": ist das Teilen aktiv, wird es geschlossen,
    /// sonst geöffnet.</summary>
    internal void ShellShareSelected()
    {
        if (_vm == null) return;
        if (_vm.IsSharingActive)
        {
            // The same command toggles: while sharing is active, it closes.
            ShellSharingClose();
            return;
        }
        // Nichts zu teilen - ohne Track, Route oder POIs auf der Karte bleibt es zu.
        if (_vm.TrackList.Items.Count == 0 && _vm.RoutesList.Items.Count == 0
            && !_vm.HasPoisOnMap) return;
        // Während ein Editor offen ist, wird nicht geteilt. Das Kartenbild wird VOR dem Anzeigen gerendert.
        if (_vm.IsTrackEditorVisible || _vm.IsRouteEditorVisible) return;
        // The image is rendered before IsSharingActive is set, so the share view already has an
        // image when it appears.
        _vm.SharingImage = ErzeugeKartenbild();
        _vm.MeldeTeilen();
        _vm.IsSharingActive = true;
    }

    /// <summary>Das Karten-Teilen schliessen.</summary>
    internal void ShellSharingClose()
    {
        if (_vm == null) return;
        // Dropping the reference here lets the next opening render a fresh image.
        _vm.IsSharingActive = false;
        // Bild freigeben.
        _vm.SharingImage = null;
    }

    /// <summary>Das Kartenbild rastern; ist die Trackinformation sichtbar, wird sie
    /// an ihrer Position mit ins Bild gezeichnet.</summary>
    private Bitmap? ErzeugeKartenbild()
    {
        try
        {
            // Sizes are cut to whole pixels. A map not yet laid out, with width or height 0,
            // yields no image (null).
            var breite = (int)MapControl.Bounds.Width;
            var hoehe = (int)MapControl.Bounds.Height;
            if (breite <= 0 || hoehe <= 0) return null;
            var bild = new RenderTargetBitmap(new Avalonia.PixelSize(breite, hoehe));
            bild.Render(MapControl);
            // Trackinformation an ihrer Position ueber der Karte mit einzeichnen.
            if ((_vm?.IsInfoViewVisible ?? false) && InfoView.Bounds.Width > 0
                && InfoView.Bounds.Height > 0
                && InfoView.TranslatePoint(new Avalonia.Point(0, 0), MapControl) is { } ziel)
            {
                // The info view is rendered separately, rounded up to whole pixels (120.4 × 80.2
                // becomes 121 × 81). It is then drawn over a copy of the map at its top-left
                // corner in map coordinates. The plain map bitmap is disposed and the combined one
                // returned.
                using var infoBild = new RenderTargetBitmap(new Avalonia.PixelSize(
                    (int)Math.Ceiling(InfoView.Bounds.Width),
                    (int)Math.Ceiling(InfoView.Bounds.Height)));
                infoBild.Render(InfoView);
                var kombi = new RenderTargetBitmap(new Avalonia.PixelSize(breite, hoehe));
                using (var ctx = kombi.CreateDrawingContext())
                {
                    ctx.DrawImage(bild, new Avalonia.Rect(0, 0, breite, hoehe));
                    ctx.DrawImage(infoBild, new Avalonia.Rect(ziel.X, ziel.Y,
                        infoBild.PixelSize.Width, infoBild.PixelSize.Height));
                }
                bild.Dispose();
                return kombi;
            }
            return bild;
        }
        catch (Exception ex)
        {
            // Any rendering error gives null, so sharing continues without an image.
            DebugLog.Write("[Teilen] Kartenbild fehlgeschlagen: " + ex.Message);
            return null;
        }
    }

    internal void ShellSharingCopyToClipboard()
    {
        if (_vm?.SharingImage == null) return;
        // On failure the reason is only logged and the status line keeps its old text.
        if (!DorsaTia.App.Helpers.ZwischenablageBild.Setze(_vm.SharingImage))
        {
            DebugLog.Write("[Teilen] Zwischenablage: Bild konnte nicht abgelegt werden.");
            return;
        }
        _vm.StatusText = T("Sh_Share_Clipboard");
    }

    internal async Task ShellSharingSaveAsJpgAsync()
    {
        if (_vm?.SharingImage == null) return;
        // The suggested name reuses the GPX naming helper, with a fallback when the item has no
        // name, and swaps the .gpx extension for .jpg.
        var benannt = _vm.CurrentItem?.Name;
        var datei = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = T("Sh_Share_Jpg"),
            DefaultExtension = "jpg",
            SuggestedFileName = DorsaTia.App.Services.Import.Gesamtaustausch.GpxDateiname(
                benannt, "DorsaTia-Map").Replace(".gpx", ".jpg"),
            FileTypeChoices = new List<FilePickerFileType>
            {
                new(T("")) { Patterns = new[] { "*.jpg" } }
            }
        });
        // A cancelled save dialog ends here without a status message.
        if (datei == null) return;

        try
        {
            // The Avalonia bitmap is saved as PNG into memory, decoded by SkiaSharp and re-encoded
            // as JPEG at quality 90. The stream of the chosen file receives those bytes.
            using var png = new MemoryStream();
            _vm.SharingImage.Save(png);
            using var skBild = SkiaSharp.SKBitmap.Decode(png.ToArray());
            using var bildDaten = SkiaSharp.SKImage.FromBitmap(skBild)
                .Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
            await using var f = await datei.OpenWriteAsync();
            bildDaten.SaveTo(f);
            _vm.StatusText = string.Format(T("Mw_ScreenshotSaved"), datei.Name);
        }
        catch (Exception ex)
        {
            _vm.StatusText = string.Format(T("Mw_ScreenshotError"), ex.Message);
        }
    }

    internal async Task ShellSharingExportTrackAsync()
    {
        if (_vm == null) return;
        // Only the list's selected track is exported. Without one, the user gets an info message.
        var track = _vm.TrackList.SelectedItem;
        if (track == null)
        {
            await MessageBox.ShowAsync(this, T("Sh_Share_PleaseSelectATrack"), T("Db_Text_Info"), MessageBoxIcon.Information);
            return;
        }
        await ExportItemAsGpx(track);
    }

    /// <summary>Alle Tracks einzeln als GPX-Dateien in einen gewählten Ordner exportieren.</summary>
    internal async Task ShellSharingExportAllTracksAsync()
    {
        if (_vm == null) return;
        // Items without a SourceTrack are skipped, since there is nothing to write for them.
        var tracks = _vm.TrackList.Items.Where(t => t.SourceTrack != null).ToList();
        if (tracks.Count == 0)
        {
            await MessageBox.ShowAsync(this, T("Sh_Share_OpenGpxFirst"), T("Db_Text_Info"), MessageBoxIcon.Information);
            return;
        }
        // Zielordner waehlen, alle Tracks einzeln exportieren.
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = T("Mw_SelectExportFolder"),
            AllowMultiple = false
        });
        // A cancelled picker or a folder without a local path gives null or empty, and nothing is
        // exported.
        var ordner = folders.FirstOrDefault()?.TryGetLocalPath();
        if (string.IsNullOrEmpty(ordner)) return;
        int ok = 0;
        foreach (var t in tracks)
        {
            try
            {
                // A unique file name keeps tracks with the same name from overwriting each other.
                // A failing track is logged and skipped, and the loop goes on with the rest.
                var dateiname = DorsaTia.App.Services.Import.Gesamtaustausch.EindeutigerDateiname(
                    Path.Combine(ordner, DorsaTia.App.Services.Import.Gesamtaustausch.GpxDateiname(t.Name, "Track")));
                using var fs = File.Create(dateiname);
                using var w = new GpxWriter(fs);
                w.WriteTrack(t.SourceTrack!);
                ok++;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[Teilen] Track '{t.Name}' nicht geschrieben: {ex.Message}");
            }
        }
        // The count message appears only when at least one file was written. When every track
        // fails, nothing is shown.
        if (ok > 0)
            await MessageBox.ShowAsync(this, $"{ok} {T("Sh_Share_TracksExported")}", "", MessageBoxIcon.Information);
    }

    /// <summary>
    /// Route and POI exports reuse the existing dialog handlers unchanged.
    /// </summary>
    internal void ShellSharingExportRoute() => OnExportRouteDialogClick(this, new RoutedEventArgs());

    internal void ShellSharingExportPois() => OnExportVisiblePoisClick(this, new RoutedEventArgs());

    /// <summary>"Per E-Mail senden": GPX und optional das Kartenbild werden lokal
    /// als Mail-Entwurf an das Mailprogramm der Plattform uebergeben; klappt das
    /// nicht, werden ein mailto-Link und der Ordner mit den Anhaengen geoeffnet.</summary>
    internal async Task ShellSharingSendViaEmailAsync()
    {
        if (_vm == null) return;
        try
        {
            // The mail needs the current item's SourceTrack. Without it, an info message appears
            // and nothing is written.
            var track = _vm.CurrentItem;
            if (track?.SourceTrack == null)
            {
                await MessageBox.ShowAsync(this, T("R2T_Text_PleaseSelectATrack"), T("R2T_Text_Info"), MessageBoxIcon.Information);
                return;
            }

            // Each send gets its own temp subfolder named with the first 8 hex digits of a new
            // GUID, for example Mail-3f9a0c1b. This code leaves the folder in place, which the
            // fallback relies on when it opens it.
            var ordner = Path.Combine(Path.GetTempPath(), "DorsaTia", "Mail-" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(ordner);

            var anhaenge = new List<string>();

            // GPX - ueber denselben Export-Schreiber wie der einzelne Track-Export.
            var gpxPfad = Path.Combine(ordner, DorsaTia.App.Services.Import.Gesamtaustausch.GpxDateiname(track.Name, "Track"));
            // The using block closes the GPX file before File.ReadAllBytes reads it back for the
            // attachment list below.
            using (var fs = File.Create(gpxPfad))
            using (var w = new GpxWriter(fs))
            {
                w.WriteTrack(track.SourceTrack);
            }
            anhaenge.Add(gpxPfad);

            // Kartenbild als PNG anhaengen, sofern vorhanden.
            var pngBytes = DorsaTia.App.Services.Teilen.TeilenDatenBauer.Png(_vm.SharingImage);
            if (pngBytes != null)
            {
                // The PNG takes the GPX file's name with the extension swapped, so both
                // attachments share one base name.
                var pngPfad = Path.Combine(ordner, DorsaTia.App.Services.Import.Gesamtaustausch.GpxDateiname(track.Name, "Track").Replace(".gpx", ".png"));
                await File.WriteAllBytesAsync(pngPfad, pngBytes);
                anhaenge.Add(pngPfad);
            }

            // EML-Entwurf zusammenbauen + Anhaenge mitschicken, Mailprogramm plattformspezifisch.
            var betreff = DorsaTia.Core.Teilen.EmlNachricht.Betreff(track.Name);
            // The EML draft gets the HTML form of the body. All attachments are read into memory,
            // each with a MIME type chosen from its path.
            var eml = DorsaTia.Core.Teilen.EmlNachricht.Baue(
                betreff,
                "I would like to share this GPX track with you.<br/><br/>Please visit: <a href=\"https://www.routesharing.example\">www.routesharing.example</a>",
                anhaenge.Select(a => new DorsaTia.Core.Teilen.EmlAnhang(
                    Path.GetFileName(a), File.ReadAllBytes(a),
                    DorsaTia.Core.Teilen.EmlNachricht.MimeTypFuer(a))).ToList());

            var emlPfad = Path.Combine(ordner, "dorsatia.eml");
            // Written as UTF-8 without a byte-order mark.
            await File.WriteAllTextAsync(emlPfad, eml, new System.Text.UTF8Encoding(false));

            // The platform handoff gets the .eml path plus subject, plain-text body and attachment
            // paths, and reports success as a boolean.
            var erfolg = DorsaTia.App.Services.Teilen.MailVersand.Uebergib(
                DorsaTia.App.Services.Teilen.MailVersand.AktuellePlattform,
                emlPfad, betreff, "I would like to share this GPX track with you.\r\n\r\nPlease visit: https://www.routesharing.example",
                anhaenge,
                new DorsaTia.App.Services.Teilen.SystemProzessStarter());

            // If the handoff fails, a mailto link with subject and body opens. The attachment
            // folder also opens so the user can attach the files by hand.
            if (!erfolg)
            {
                var platform = App.Services?.GetService(typeof(IPlatformService)) as IPlatformService;
                platform?.OpenUrl(DorsaTia.Core.Teilen.MailVersandPlan.MailtoUrl(betreff, "I would like to share this GPX track with you.\r\n\r\nPlease visit: https://www.routesharing.example"));
                platform?.OpenFile(ordner);
            }
        }
        catch (Exception ex)
        {
            // Any failure along the way is logged in full and its message shown in an error box.
            DebugLog.Write($"[Teilen] E-Mail fehlgeschlagen: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, T("R2T_Text_Error"), MessageBoxIcon.Error);
        }
    }
}
