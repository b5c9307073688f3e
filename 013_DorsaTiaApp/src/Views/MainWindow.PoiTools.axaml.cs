/*
 * These are the POI tools of the main window. The power search window opens modeless and follows
 * the main map: the window is seeded with the map's tile source and extent, and viewport changes
 * are debounced by a shared 250 ms timer and passed on until the window closes. Other handlers
 * open the POI finder dialog, write or read GPX snapshots of the POIs on the map, and create POIs
 * at a clicked location, a route point or a picture. POI creation fills the name and address by
 * reverse geocoding, adds elevation, type, category and an optional image, and inserts the POI
 * before any editing. The remaining parts attach a Street View image to a POI, ask the AI about a
 * POI, and open or refresh regional offers.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Nts.Extensions;
using Mapsui.Projections;
using Mapsui.Tiling.Layers;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using DorsaTia.App.Converters;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views.Pois;
using DorsaTia.App.Models;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.Services.RegionalOffers;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Api.AzureMaps;
using DorsaTia.Api.GraphHopper;
using DorsaTia.Api.Valhalla;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    // ---------- POI tools ----------

    private async void OnPoiPowerSearchClick(object? sender, RoutedEventArgs e)
    {
        // Every POI tool first needs the database and the main view model. A second click while
        // the search window is open only activates the existing window.
        if (!await EnsureDatabaseAsync() || _vm == null) return;
        if (_poiPowerSearchWindow != null) { _poiPowerSearchWindow.Activate(); return; }
        try
        {
            // Street View requests from the search results open the docked viewer at the chosen
            // coordinates.
            var vm = new PoiPowerSearchViewModel(_vm, null);
            vm.StreetViewRequested = (lat, lon) =>
                OpenStreetViewDock(new GeoLocation(lat, lon), 0);
            var win = new PoiPowerSearchWindow(vm);
            // Closing clears the field, so the next click builds a fresh window. It also stops
            // viewport following, so map changes no longer reach the closed window.
            win.Closed += (_, _) =>
            {
                MacFensterEbene.Loesen(win, this);
                _poiPowerSearchWindow = null;
                BeendeSupersucheNachfuehren();
            };
            // The field is set before following starts, because both the viewport handler and the
            // timer tick reach the window through it.
            _poiPowerSearchWindow = win;
            // Kachelquelle der Hauptkarte und aktuellen Ausschnitt übernehmen,
            // bevor das Fenster zu sehen ist
            win.SetzeKachelquelle(BasisKachelquelleDerHauptkarte());
            win.UebernimmAusschnittDerHauptkarte(AktuellerKartenausschnitt());
            StarteSupersucheNachfuehren();
            // Modeless: die Hauptkarte bleibt bedienbar
            win.Show(this);
            MacFensterEbene.Anhaengen(win, this);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnPoiPowerSearchClick failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Prefers the tile layer named "OfflineVector" and otherwise takes the first tile layer.
    /// Returns null when there is no tile layer or reading the layers throws.
    /// </summary>
    private BruTile.ITileSource? BasisKachelquelleDerHauptkarte()
    {
        try
        {
            var layer = MapControl.Map.Layers.OfType<TileLayer>().ToList();
            var tl = layer.FirstOrDefault(l => l.Name == "OfflineVector")
                     ?? layer.FirstOrDefault();
            return tl?.TileSource;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A viewport with zero or negative width or height gives null rather than an empty extent. Any
    /// exception also yields null.
    /// </summary>
    private MRect? AktuellerKartenausschnitt()
    {
        try
        {
            var vp = MapControl.Map.Navigator.Viewport;
            if (vp.Width <= 0 || vp.Height <= 0) return null;
            return vp.ToExtent();
        }
        catch
        {
            return null;
        }
    }

    /// Hält die Supersuche auf dem aktuellen Ausschnitt der Hauptkarte:
    /// jede Änderung des Ausschnitts wird an das Suchfenster weitergegeben.
    private void StarteSupersucheNachfuehren()
    {
        // The flag guards against a second subscription when start is called twice.
        if (_supersucheFolgtKarte) return;
        _supersucheFolgtKarte = true;
        // The timer is created once, on first use, and reused for later search windows.
        _supersucheBremse ??= ErzeugeSupersucheBremse();
        MapControl.Map.Navigator.ViewportChanged += OnSupersucheViewportChanged;
    }

    /// Bremse für die Ausschnittsänderungen: erst 250 ms nach der letzten
    /// Änderung wird der Ausschnitt an die Supersuche übergeben.
    private DispatcherTimer ErzeugeSupersucheBremse()
    {
        // A DispatcherTimer ticks on the UI thread, so the tick can call into the window directly.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        timer.Tick += (_, _) =>
        {
            // Stopping first makes each burst of changes produce one transfer, instead of a tick
            // every 250 ms.
            timer.Stop();
            // Ist die Supersuche inzwischen geschlossen, ist nichts mehr zu tun
            try { _poiPowerSearchWindow?.UebernimmAusschnittDerHauptkarte(AktuellerKartenausschnitt()); }
            catch (Exception ex) { DebugLog.Write("[Supersuche] Nachfuehren fehlgeschlagen: " + ex.Message); }
        };
        return timer;
    }

    private void BeendeSupersucheNachfuehren()
    {
        // Does nothing unless following is active, so closing twice unsubscribes only once.
        if (!_supersucheFolgtKarte) return;
        _supersucheFolgtKarte = false;
        MapControl.Map.Navigator.ViewportChanged -= OnSupersucheViewportChanged;
        // Drops a pending transfer that was queued just before the window closed.
        _supersucheBremse?.Stop();
    }

    private void OnSupersucheViewportChanged(object? sender, EventArgs e)
    {
        // When AufDemUiFaden.Sicher returns false, the handler returns at once. It receives a
        // callback that calls this same handler again with the same arguments.
        if (!AufDemUiFaden.Sicher(() => OnSupersucheViewportChanged(sender, e))) return;
        if (_poiPowerSearchWindow is not { IsVisible: true }) return;
        // Stop followed by Start restarts the countdown. With changes at 0, 100 and 200 ms, the
        // tick fires once, at about 450 ms.
        _supersucheBremse?.Stop();
        _supersucheBremse?.Start();
    }

    /// <summary>
    /// The three finder entries differ only in the scope they pass.
    /// </summary>
    private async void OnFindPoisAlongRouteClick(object? sender, RoutedEventArgs e)
        => await OpenPoiFinderAsync(PoiFinderScope.AlongRoute);

    private async void OnFindPoisAlongTrackClick(object? sender, RoutedEventArgs e)
        => await OpenPoiFinderAsync(PoiFinderScope.AlongTrack);

    private async void OnFindPoisInMapSectionClick(object? sender, RoutedEventArgs e)
        => await OpenPoiFinderAsync(PoiFinderScope.MapSection);

    private async System.Threading.Tasks.Task OpenPoiFinderAsync(PoiFinderScope scope)
    {
        if (!await EnsureDatabaseAsync() || _vm == null) return;
        // The route and track scopes need a line of at least two points. The map section scope
        // works without one.
        if (scope != PoiFinderScope.MapSection && _vm.CurrentLinePoints.Count < 2)
        {
            await MessageBox.ShowAsync(this, L("Poi_NoTrackOrRouteSelected"), "DorsaTia", MessageBoxIcon.Information);
            return;
        }
        try
        {
            var win = new FindPoisAlongRouteWindow(
                new FindPoisAlongRouteViewModel(_vm, scope));
            // The dialog is modal and its result is not used.
            await win.ShowDialog<bool>(this);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OpenPoiFinder failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Falls back from the selected route's name to the current item's name, then to
    /// "POI-Snapshot". Create and read both derive their file from this name.
    /// </summary>
    private string? CurrentSnapshotName()
        => _vm?.RoutesList.SelectedItem?.Name ?? _vm?.CurrentItem?.Name ?? "POI-Snapshot";

    private async void OnCreatePoiSnapshotClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync() || _vm == null) return;
        try
        {
            // Only the POIs currently on the map are written. An empty map shows a message and
            // writes nothing.
            var pois = _vm.PoisOnMapEntities();
            if (pois.Count == 0)
            {
                await MessageBox.ShowAsync(this, L("Poi_NoPoisOnMap"), "DorsaTia", MessageBoxIcon.Information);
                return;
            }
            var path = PoiSnapshotService.Create(CurrentSnapshotName(), pois);
            // The status text shows the count and the path returned by Create.
            _vm.StatusText = string.Format(L("Poi_SnapshotCreated"), pois.Count, path);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnCreatePoiSnapshotClick failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    private async void OnReadPoiSnapshotClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync() || _vm?.Database == null) return;
        try
        {
            // The file for the current name is tried first. Only when it does not exist does the
            // user pick a .gpx, starting in the snapshot folder.
            var path = PoiSnapshotService.SnapshotFileFor(CurrentSnapshotName());
            if (!File.Exists(path))
            {
                var folder = await TopLevel.GetTopLevel(this)!.StorageProvider
                    .TryGetFolderFromPathAsync(TdPaths.PoiSnapshotFolder);
                var files = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = L("Poi_Title_SelectPOISnapshot"),
                    AllowMultiple = false,
                    SuggestedStartLocation = folder,
                    FileTypeFilter = new[] { new FilePickerFileType("GPX") { Patterns = new[] { "*.gpx" } } }
                });
                var file = files.FirstOrDefault();
                var picked = file?.TryGetLocalPath();
                // Cancelling, or choosing a file without a local path, ends the method silently.
                if (string.IsNullOrEmpty(picked)) return;
                path = picked!;
            }
            var pois = PoiSnapshotService.Read(path, _vm.Database);
            // A read snapshot replaces the map's POIs rather than adding to them, and visibility
            // is switched on so they show.
            _vm.ClearPoisOnMap();
            _vm.ArePoisVisibleOnMap = true;
            _vm.AddPoisToMap(pois);
            _vm.StatusText = string.Format(L("Poi_SnapshotRead"), pois.Count, Path.GetFileName(path));
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnReadPoiSnapshotClick failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    // ---------- POI anlegen (Maus / Mobil) ----------

    private async void OnCreatePoiHereClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync() || _vm?.Database == null) return;
        // The location of the last right click; when none is recorded, nothing happens.
        var loc = _lastRightClickLocation;
        if (loc == null) return;
        await CreatePoiAtAsync(loc, bearbeitenOeffnen: true);
    }

    /// <summary>
    /// Legt einen POI an einem Ort an, löst nach Möglichkeit Name und
    /// Adresse per Reverse-Geocoding auf und trägt die Höhe nach. Mit
    /// <paramref name="bearbeitenOeffnen"/> öffnet sich das Editierfenster.
    /// </summary>
    private async System.Threading.Tasks.Task<POI?> CreatePoiAtAsync(
        GeoLocation loc, string? name = null, string? typName = null,
        string? beschreibung = null, string? kommentar = null,
        string? bilddatei = null, bool kategorieAusLand = false,
        bool bearbeitenOeffnen = true)
    {
        // Returns null without a database, or after an error has been shown. Otherwise it returns
        // the stored POI.
        if (_vm?.Database == null) return null;
        var db = _vm.Database;
        try
        {
            // The new GUID also names the attachment file further down.
            var poi = new POI { GUID = Guid.NewGuid().ToString(), Latitude = loc.Latitude, Longitude = loc.Longitude };

            // Reverse-Geocoding (Adresse + Name als Vorbelegung)
            string? landname = null;
            // A missing geocoding service or a failed lookup is only logged, and the POI is still
            // created.
            try
            {
                var geo = App.Services?.GetService<IGeocodingService>();
                var rev = geo != null
                    ? await geo.ReverseAsync(loc.Latitude, loc.Longitude, default) : null;
                landname = rev?.CountryName;
                if (rev != null && !string.IsNullOrWhiteSpace(rev.DisplayName))
                {
                    poi.Address = rev.DisplayName;
                    // The name is the first comma-separated part of the display name: "Marktplatz
                    // 1, 12345 Stadt, Land" gives "Marktplatz 1". If that part is blank after
                    // trimming, the whole display name is used.
                    var erstesGlied = rev.DisplayName.Split(',')[0].Trim();
                    poi.Name = erstesGlied.Length > 0 ? erstesGlied : rev.DisplayName;
                }
            }
            catch (Exception ex) { DebugLog.Write("CreatePoiAt: reverse geocoding failed: " + ex.Message); }

            // An explicit name overrides the geocoded one. The last resort is the coordinates
            // rounded to five decimals, so 48.137154 and 11.576124 give "48.13715, 11.57612" in
            // the current culture's number format.
            if (!string.IsNullOrWhiteSpace(name)) poi.Name = name;
            if (string.IsNullOrWhiteSpace(poi.Name))
                poi.Name = $"{loc.Latitude:F5}, {loc.Longitude:F5}";
            if (!string.IsNullOrWhiteSpace(beschreibung)) poi.Description = beschreibung;
            if (!string.IsNullOrWhiteSpace(kommentar)) poi.Comment = kommentar;

            // Höhe aus der Höhendaten-Herkunft
            try
            {
                // The single point is filled in place and its elevation copied back. A failure is
                // logged and leaves Elevation as it was.
                var pt = new GpxPoint { Latitude = loc.Latitude, Longitude = loc.Longitude };
                await _vm.Elevation.FillElevationAsync(new[] { pt });
                poi.Elevation = pt.Elevation;
            }
            catch (Exception ex) { DebugLog.Write("CreatePoiAt: elevation failed: " + ex.Message); }

            // Vorgabe-Typ/-Kategorie (z.B. Routing); sonst benutzerdefiniert
            poi.POIType = string.IsNullOrWhiteSpace(typName)
                ? db.PoiTypes.GetOrAdd(L("Poi_TypeUserdefined"), "User-Defined.png")
                : db.PoiTypes.GetOrAdd(typName!);
            // The IDs come from the entities that GetOrAdd returns, so type and category rows
            // exist before the insert.
            poi.POITypeId = poi.POIType.Id;
            // A country category is used only when the caller asks for it and geocoding returned a
            // country name. Otherwise the user-defined category is used.
            poi.POICategory = kategorieAusLand && !string.IsNullOrWhiteSpace(landname)
                ? db.PoiCategories.GetOrAdd(landname!)
                : db.PoiCategories.GetOrAdd(L("Poi_CategoryUserdefined"));
            poi.POICategoryId = poi.POICategory.Id;

            // ggf. Bild anhängen
            if (!string.IsNullOrEmpty(bilddatei) && File.Exists(bilddatei))
            {
                try
                {
                    var ext = Path.GetExtension(bilddatei).ToLowerInvariant();
                    var att = DatabaseFileHelper.NewAttachmentName(poi.GUID, ext);
                    File.Copy(bilddatei, Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.POI), att), true);
                    poi.Attachment = att;
                    poi.OriginalPathname = Path.GetFileName(bilddatei);
                    // The existing EXIF value is replaced only when TryGetFormattedExifInfo
                    // returns non-null.
                    poi.ExifInfo = PhotoPoiImporter.TryGetFormattedExifInfo(bilddatei) ?? poi.ExifInfo;
                }
                catch (Exception ex) { DebugLog.Write("CreatePoiAt: Bild nicht anhängbar: " + ex.Message); }
            }

            // The insert comes before the editor, so the editor works on a stored record.
            // Afterwards the POI is re-read by Id, so edits appear on the map; if Get finds
            // nothing, the in-memory object is used.
            db.Pois.Insert(poi);
            // The editor opens only when requested and an EditPoiHandler is registered. Otherwise
            // saved is false.
            bool? saved = bearbeitenOeffnen && _vm.EditPoiHandler != null
                ? await _vm.RequestEditPoiAsync(poi) : false;
            var neu = db.Pois.Get(poi.Id) ?? poi;

            _vm.ArePoisVisibleOnMap = true;
            _vm.AddPoisToMap(new[] { neu });
            _vm.SelectPoiOnMap(_vm.FindPoiOnMap(neu));
            _vm.StatusText = string.Format(L("Poi_Created"), neu.Name);

            // Only logs: without a handler, the inserted POI stays as created.
            if (bearbeitenOeffnen && saved != true && _vm.EditPoiHandler == null)
                DebugLog.Write("CreatePoiAt: kein EditPoiHandler registriert - POI direkt gespeichert.");
            return neu;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"CreatePoiAt failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
            return null;
        }
    }

    /// <summary>
    /// Legt am gewählten Routenpunkt einen POI an (Typ „Routing", Kategorie
    /// nach Land, Beschreibung und Kommentar des Punkts) und trägt dessen
    /// GUID am Routenpunkt ein.
    /// </summary>
    private async void OnMapPopupPoiFromRoutePointClick(object? sender, RoutedEventArgs e)
    {
        // Without a valid real-waypoint index, the popup closes and nothing is created.
        if (_vm is null || ValidSelectedRoutePointIndex() is not int realIdx)
        {
            HideMapClickPopup();
            return;
        }
        var element = _vm.RoutesList.SelectedItem;
        if (element?.SourceRoute == null)
        {
            HideMapClickPopup();
            return;
        }
        // RealWaypointFullIndices maps the real-waypoint number to its position in the full
        // RoutePoints list of SourceRoute.
        var idx = element.RealWaypointFullIndices[realIdx];
        var punkt = element.SourceRoute.RoutePoints[idx];
        HideMapClickPopup();
        if (!await EnsureDatabaseAsync() || _vm.Database is null) return;
        // An unnamed point gets the route name plus its 1-based number, so the third real waypoint
        // of "Alpentour" becomes "Alpentour #3".
        var name = !string.IsNullOrWhiteSpace(punkt.Name)
            ? punkt.Name!
            : $"{element.Name} #{realIdx + 1}";
        // Creates the POI without opening the editor, with type Routing and the country as
        // category.
        var poi = await CreatePoiAtAsync(
            new GeoLocation(punkt.Latitude, punkt.Longitude),
            name: name, typName: "Routing",
            beschreibung: punkt.Description, kommentar: punkt.Comment,
            kategorieAusLand: true,
            bearbeitenOeffnen: false);
        // The link is written only when creation returned a POI with a GUID; otherwise the route
        // point is unchanged.
        if (poi?.GUID != null) punkt.PoiGuid = poi.GUID;
    }

    private async void OnMapPopupInsertPictureClick(object? sender, RoutedEventArgs e)
    {
        // The right-click location is read before the popup is hidden.
        var ort = _lastRightClickLocation;
        HideMapClickPopup();
        if (ort == null || _vm == null) return;
        if (!await EnsureDatabaseAsync() || _vm.Database == null) return;
        try
        {
            var settings = App.Services?.GetService<ISettingsService>();
            var pfad = await WaehleBilddateiAsync(settings);
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return;
            // The folder is remembered only after an existing file was chosen, and it becomes the
            // start folder of the next picker.
            settings?.Set("LastJpgFolder", Path.GetDirectoryName(pfad) ?? string.Empty);
            settings?.Save();
            // Type Photo with the chosen image; the editor opens because bearbeitenOeffnen
            // defaults to true.
            await CreatePoiAtAsync(ort, typName: "Photo", bilddatei: pfad);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnMapPopupInsertPictureClick failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    private async System.Threading.Tasks.Task<string?> WaehleBilddateiAsync(ISettingsService? settings)
    {
        // Falls back to the Pictures folder when no folder was saved or the saved one no longer
        // exists.
        var startordner = settings?.Get("LastJpgFolder", (string?)null);
        if (string.IsNullOrEmpty(startordner) || !Directory.Exists(startordner))
            startordner = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        var options = new FilePickerOpenOptions
        {
            Title = L("Mouse_PictureDialogTitle"),
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Pictures") { Patterns = new[] { "*.jpg", "*.jpeg", "*.bmp", "*.png" } },
                new FilePickerFileType("All files") { Patterns = new[] { "*" } }
            }
        };
        // If the start folder cannot be resolved, this is only logged and the picker opens without
        // a suggestion.
        try { options.SuggestedStartLocation = await TopLevel.GetTopLevel(this)!.StorageProvider.TryGetFolderFromPathAsync(startordner); }
        catch (Exception ex) { DebugLog.Write("WaehleBilddatei: Startordner nicht setzbar: " + ex.Message); }
        var files = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(options);
        // The first file's local path, or null when the user cancels.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    // ---------- Street View als Schnappschuss ----------

    /// Öffnet Street View an der POI-Position im Schnappschuss-Modus: das
    /// angezeigte Bild wird als Foto an diesem POI abgelegt.
    private void OeffneStreetViewFuerSchnappschuss(PoiItemViewModel item)
    {
        // The target is kept in a field, because OnStreetViewSchnappschuss later reads it to know
        // which POI gets the image.
        _schnappschussZiel = item;
        OpenStreetViewFloatingWindow(item.Location);
        _streetViewWindow?.SchnappschussModus(true);
    }

    private async void OnStreetViewSchnappschuss()
    {
        var ziel = _schnappschussZiel;
        var fenster = _streetViewWindow;
        // Does nothing unless the target, the Street View window and the popup view model are all
        // present.
        if (ziel == null || fenster == null || _poiPopupVm == null) return;
        var datei = await WebViewSchnappschuss.AufnehmenAsync(
            fenster.BrowserSteuerelement, fenster);
        // With no file, only a message is shown; the target and the window state are left as they
        // were.
        if (datei == null)
        {
            await MessageBox.ShowAsync(this, L("Poi_Snapshot_Failed"),
                "DorsaTia", MessageBoxIcon.Information);
            return;
        }
        try
        {
            _poiPopupVm.SetAttachmentFromFile(ziel, datei);
            // The popup is refreshed only if it still shows the same POI.
            if (_poiPopupVm.Item == ziel) _poiPopupVm.Refresh();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnStreetViewSchnappschuss failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
            return;
        }
        finally
        {
            // The temporary image is deleted in every case, including a failed attach, and delete
            // errors are ignored.
            try { File.Delete(datei); } catch { /* Temp-Datei */ }
        }
        // Snapshot mode is left and the window hidden only after a successful attach, and a failed
        // attach returns before reaching this point.
        fenster.SchnappschussModus(false);
        fenster.Hide();
        _schnappschussZiel = null;
    }

    private async void FrageDieKiZumPoi(string? name, string? adresse)
    {
        // A blank name does nothing. The user must confirm before PoiAiInfoWindow.Fragen is
        // called.
        if (string.IsNullOrWhiteSpace(name)) return;
        bool ja = await MessageBox.ConfirmAsync(this,
            Localization.Loc.Instance["Ai_Question_CreateDescription"],
            Localization.Loc.Instance["Poi_Ai_Title"],
            MessageBoxIcon.Warning);
        if (!ja) return;
        Views.Pois.PoiAiInfoWindow.Fragen(this, name, adresse);
    }

    // ---------- Regionale Angebote ----------

    private void WireRegionaleAngeboteHooks()
    {
        // Makes the settings view model call ManageRegionalOffersAsync for managing regional
        // offers.
        SettingsViewModel.ManageRegionalOffersHandler = ManageRegionalOffersAsync;
    }

    private static string? AktuellerLizenzschluessel()
    {
        try
        {
            // Null when there is no service provider or manager, or when reading the key throws.
            return App.Services?.GetService<LicenseManager>()?.GetLicenseKey();
        }
        catch
        {
            return null;
        }
    }

    private void OpenRegionalOffer()
    {
        var angebot = _vm?.RegionalOffer;
        // Nothing happens without an offer or with a blank URL.
        if (angebot == null || string.IsNullOrWhiteSpace(angebot.Url)) return;
        try
        {
            // External URLs go to OpenUrl and return before any click report. Other URLs open in
            // the info page.
            if (RegionalOfferLogic.OpensExternally(angebot.Url))
            {
                OpenUrl(angebot.Url);
                return;
            }
            OeffneInfoseite("RegionalOfferView", angebot.Url, angebot.Description);
            // Only offers that are not custom report the click, together with the license key, the
            // UI culture code and the offline flag.
            if (!angebot.IsCustom)
                RegionalOffersService.ReportAdClick(angebot.Url, AktuellerLizenzschluessel(),
                    UiCulture.CurrentCulture.ISOCode, _vm!.Map.IsOfflineModeActive);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[RegionalOffers] OpenRegionalOffer failed: {ex}");
        }
    }

    private async System.Threading.Tasks.Task RefreshRegionalOffersAsync()
    {
        try
        {
            // The refresh result is only logged, and exceptions are logged rather than shown to
            // the user.
            var ok = await RegionalOffersService.Current.RefreshAsync(default);
            DebugLog.Write($"[RegionalOffers] Refresh → {ok}");
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[RegionalOffers] Refresh failed: {ex}");
        }
    }
}
