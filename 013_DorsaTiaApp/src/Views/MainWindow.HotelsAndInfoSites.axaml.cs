/*
 * Handles a group of main-window actions. Picked files are routed by extension to the KML, route,
 * photo and contact importers, which hand their results to the view model or the database. It also
 * shows and hides the docked hotel search, whose open state lives in _hotelAktiv and is mirrored
 * into settings and menu visibility on every change. Info-service pages open in embedded browser
 * windows that are reused per service, and a 3D terrain window follows the map viewport. Map-based
 * pages take their position from KartenMitte, which reads the live Mapsui viewport. The rest
 * tracks the outdated flag of the selected quick offline region and opens analysis, mouse-action,
 * device and Allanex windows or actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Mapsui;
using Mapsui.Projections;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Contacts;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views.Contacts;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows a multi-select picker filtered by HinzufuegenDateiarten and passes every usable
        /// local path to the extension dispatcher in one batch.
        /// </summary>
        private async Task HinzufuegenAsync()
        {
            var picks = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Instance["Mw_OpenGpxFile"],
                AllowMultiple = true,
                FileTypeFilter = HinzufuegenDateiarten().ToList()
            });

            // TryGetLocalPath yields null for storage items without a file-system path, and those
            // are dropped; the Select(p => p!) only narrows the nullable type after the filter.
            var pfade = picks
                .Select(f => f.TryGetLocalPath())
                .Where(p => !string.IsNullOrEmpty(p))
                .Select(p => p!)
                .ToList();

            // A cancelled picker or a selection with no local files gives an empty list, so the
            // dispatcher is never called with nothing.
            if (pfade.Count == 0) return;
            await VerteileNachEndungAsync(pfade);
        }

        /// <summary>
        /// Importiert KML-Pfade eigenstaendig (TDP 7/Import.c:1499-1592).
        /// </summary>
        private void LiesKmlTracks(IReadOnlyList<string> pfade)
        {
            // Without a view model there is nowhere to add the tracks, so the whole batch is
            // ignored.
            if (_vm is null) return;
            foreach (var pfad in pfade)
            {
                // Files are read one after another with no try, so an exception here leaves the
                // remaining paths unread; files that yield no tracks add nothing and no source
                // label.
                var tracks = Services.Import.KmlTrackReader.ReadTracks(pfad);
                if (tracks.Count > 0)
                    _vm.FuegeGelesenesHinzu(tracks, Array.Empty<GpxRoute>(), Path.GetFileName(pfad));
            }
        }

        /// <summary>
        /// Importiert BMW-Routen eigenstaendig (TDP 4/Bmw.c:251-688).
        /// </summary>
        private async Task LiesBimmerRoutenAsync(IReadOnlyList<string> pfade)
        {
            if (_vm is null) return;
            foreach (var pfad in pfade)
            {
                // Each file is awaited before the next one, so routes are added in the order the
                // paths were picked, labelled with their file name.
                var routes = await Services.Import.BimmerRouteImporter.ReadRoutesAsync(pfad);
                if (routes.Count > 0)
                    _vm.FuegeGelesenesHinzu(Array.Empty<GpxTrack>(), routes, Path.GetFileName(pfad));
            }
        }

        /// <summary>
        /// Importiert Fotos als POI-Dateien eigenstaendig (TDP 7/EditNew.c:11105-12266).
        /// </summary>
        private async Task LiesFotosAsync(IReadOnlyList<string> pfade)
        {
            // Photos are written into the main database, so the import runs only after
            // EnsureDatabaseAsync succeeds and a database exists.
            if (!await EnsureDatabaseAsync() || _vm?.Database is null) return;
            // Fuer die Dauer des Imports die Haupt-DB als Quelle setzen, danach die vorherige zurueck
            var voher = PhotoPoiImporter.DatabaseSource;
            // DatabaseSource is static, and the lambda reads _vm.Database each time the importer
            // asks for it rather than capturing it once.
            PhotoPoiImporter.DatabaseSource = () => _vm.Database!;
            int anzahl;
            try
            {
                anzahl = await PhotoPoiImporter.ReadPhotosAsync(pfade);
            }
            finally
            {
                // Restoring in finally means an exception from ReadPhotosAsync still puts back the
                // previous static source instead of leaving it pointing at this window's database.
                PhotoPoiImporter.DatabaseSource = voher;
            }
            // The returned count fills the localized status message; the map is then reloaded from
            // the database so the new POIs appear.
            if (_vm is not null)
                _vm.StatusText = string.Format(Loc.Instance["Imp_PhotosImported"], anzahl);
            _vm?.RefreshPoisOnMapFromDatabase();
        }

        /// <summary>
        /// Importiert Kontakte als POI-Dateien eigenstaendig (TDP 0/Contacts.c
        /// AddContactsToList); vorweg fragt ein Auswahl-Dialog die Import-Optionen ab.
        /// </summary>
        private async Task LiesKontakteAsync(IReadOnlyList<string> pfade)
        {
            if (!await EnsureDatabaseAsync()) return;

            // The dialog returns a nullable pair of options; null means the user cancelled.
            var auswahl = await ContactImportDialog.ShowAsync(this);
            if (auswahl is null) return; // Abbrechen → nichts importieren

            // The two chosen options are passed positionally as Item1 and Item2, and the returned
            // count is shown in the status line.
            var anzahl = await ContactImportService.ImportAsync(
                pfade, auswahl.Value.Item1, auswahl.Value.Item2);
            if (_vm is not null)
                _vm.StatusText = string.Format(Loc.Instance["Ct_ContactsImported"], anzahl);
            _vm?.RefreshPoisOnMapFromDatabase();
        }

        /// <summary>
        /// All five conditions must hold: an advanced profile, no offline mode, the dock not
        /// already open, no running animation and no video render. The `!= true` comparisons treat
        /// a null view model as "not active", so a missing view model does not block.
        /// </summary>
        internal bool KannHotelsucheOeffnen()
        {
            return UserProfileService.Instance.AtLeastAdvanced
                   && !AzureMapsRoadNameResolver.IsOfflineModeActive
                   && !_hotelAktiv
                   && _vm?.IsAnimationActive != true
                   && _vm?.IsRenderVideoActive != true;
        }

        private void OnShowHotelSearchClick(object? sender, RoutedEventArgs e)
        {
            // The click re-checks the same conditions, so a menu entry that was triggered anyway
            // cannot open a second dock or open one during an animation.
            if (!KannHotelsucheOeffnen()) return;
            OeffneHotelsuche();
        }

        /// <summary>
        /// Closing an already closed dock does nothing, because SchliesseHotelsuche returns early.
        /// </summary>
        private void OnHideHotelSearchClick(object? sender, RoutedEventArgs e) => SchliesseHotelsuche();

        /// <summary>
        /// Oeffnet die Hotelsuche, aber nur wenn sie gerade angeboten wird.
        /// Liefert true bei Ausfuehrung.
        /// </summary>
        internal bool OeffneHotelsucheWennMoeglich()
        {
            // Callers learn from the result whether the dock actually opened.
            if (!KannHotelsucheOeffnen()) return false;
            OeffneHotelsuche();
            return true;
        }

        /// <summary>
        /// Docket die Hotelsuche unten an und liest ihre gemerkte Adresse aus den
        /// Einstellungen.
        /// </summary>
        private void OeffneHotelsuche()
        {
            // Without the HotelDock control nothing changes, and _hotelAktiv stays false.
            if (HotelDock is null) return;

            // Das untere Dok hat genau einen Inhalt — Street View weicht
            if (_streetViewActive) CloseStreetViewDock();
            // The bottom panel is also hidden, so the hotel dock is the only bottom content.
            if (_vm is not null && _vm.IsBottomPanelVisible) _vm.HideBottomPanel();

            // The view model and all event subscriptions are created only on the first open and
            // reused afterwards, so each handler is attached to HotelDock exactly once.
            if (_hotelVm is null)
            {
                // The two-letter language code of the UI culture (for example "de") and the
                // remembered address from settings are the starting values.
                _hotelVm = new HotelDockViewModel(
                    Loc.Instance.Culture.TwoLetterISOLanguageName,
                    Settings.Get<string>("HotelSearchUrl"))
                {
                    MerkeAdresse = adresse =>
                    {
                        // Every address the dock reports is written and saved at once, so it is
                        // read back as the start address on a later first open.
                        Settings.Set("HotelSearchUrl", adresse);
                        Settings.Save();
                    },
                    ZeigeAufKarte = (breite, laenge) => _vm?.CenterMapAt(breite, laenge)
                };
                HotelDock.Verbinde(_hotelVm);
                HotelDock.CloseRequested += SchliesseHotelsuche;
                HotelDock.UndockRequested += DockeHotelsucheAb;
                HotelDock.CenterMapRequested += ort => _vm?.CenterMapAt(ort.Latitude, ort.Longitude);
                HotelDock.CreatePoiRequested += LegeHotelPoiAn;
                HotelDock.StartRouteHereRequested += ort => _vm?.StartNewRouteAt(ort);
                HotelDock.ViaPointRequested +=
                    ort =>
                    {
                        // The returned task is discarded, so the event handler returns immediately
                        // while the via point is inserted.
                        if (_vm != null) _ = _vm.InsertViaPointAtNearestSegmentAsync(ort);
                    };
                HotelDock.RouteToHereRequested += ort =>
                {
                    if (_vm != null) _ = _vm.AppendPointToCurrentRouteAsync(ort);
                };
                // The dock height comes from settings, falling back to SeitenspalteVorgabe when no
                // value is stored.
                _hotelHoehe = Settings.Get<double>("HotelDockHeight", SeitenspalteVorgabe);
            }

            // The flag is set before UpdateBottomDockChrome and the menu update, so both see the
            // dock as open; the state is also persisted.
            _hotelAktiv = true;
            Settings.Set("HotelDockActive", true);
            Settings.Save();
            UpdateBottomDockChrome();
            UpdateHotelSearchMenuState();
        }

        private void SchliesseHotelsuche()
        {
            // This guard makes closing idempotent: a second close writes no settings and leaves
            // the chrome alone.
            if (!_hotelAktiv) return;
            _hotelAktiv = false;
            // The current find is cleared so it is not kept while the dock is closed.
            if (_hotelVm != null) _hotelVm.Fund = null;
            Settings.Set("HotelDockActive", false);
            Settings.Save();
            UpdateBottomDockChrome();
            UpdateHotelSearchMenuState();
        }

        /// <summary>
        /// Dockt die Hotelsuche ab: die Seite wird im Browser geoeffnet, die
        /// angedockte Hotelsuche schliesst.
        /// </summary>
        private void DockeHotelsucheAb()
        {
            // Favoriten-Url vor dem Schliessen, sonst die Adresszeile
            var adresse = _hotelVm?.GewaehlterFavorit?.Adresse ?? _hotelVm?.AktuelleAdresse;
            // Only a non-blank address opens the browser; otherwise undocking just closes the
            // dock.
            SchliesseHotelsuche();
            if (!string.IsNullOrWhiteSpace(adresse)) SearchResultViewModel.OpenUrl(adresse);
        }

        /// <summary>
        /// Legt ein Hotel als POI an den Fundort (TDP OnAddPOI → AddPOIFromBrowser).
        /// </summary>
        private void LegeHotelPoiAn(Core.Hotels.HotelFund fund)
        {
            // HatOrt guards the two null-forgiving .Value reads on Breite and Laenge below.
            if (!fund.HatOrt) return;
            try
            {
                // The task is discarded, so this catch only sees exceptions thrown before
                // CreatePoiAtAsync first yields; only the location and the last two flags are set.
                _ = CreatePoiAtAsync(
                    new GeoLocation(fund.Breite!.Value, fund.Laenge!.Value, null),
                    null, null, null, null, null, false, true);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"LegeHotelPoiAn('{fund.Name}') fehlgeschlagen: {ex}");
            }
        }

        /// <summary>
        /// Haelt Hotel-Menueeintraege synchron mit dem Dok-Zustand (offen/dokiert).
        /// </summary>
        private void UpdateHotelSearchMenuState()
        {
            // Exactly one entry of each open/hide pair is visible: the open entries when the dock
            // is closed, the hide entries when it is open.
            var offen = !_hotelAktiv;
            if (MenuOpenHotelSearch is not null) MenuOpenHotelSearch.IsVisible = offen;
            if (MenuHideHotelSearch is not null) MenuHideHotelSearch.IsVisible = _hotelAktiv;
            if (CtxOpenHotelSearch is not null) CtxOpenHotelSearch.IsVisible = offen;
            if (CtxHideHotelSearch is not null) CtxHideHotelSearch.IsVisible = _hotelAktiv;
        }

        /// <summary>
        /// Mittelpunkt der sichtbaren Karte (WGS84) plus eine zur Ausdehnung passende
        /// Zoomstufe, von der Mapsui-Aufloesung abgeleitet; ohne gueltigen Ausschnitt
        /// der Kartenmittelpunkt des ViewModels mit Stufe 10.
        /// </summary>
        private (double latitude, double longitude, double zoom) KartenMitte(MainWindowViewModel vm)
        {
            // Any missing link in the chain gives a null viewport and leads to the view-model
            // fallback.
            var viewport = MapControl?.Map?.Navigator?.Viewport;
            // The pattern requires a non-NaN center and a positive resolution; a viewport that has
            // not been laid out yet fails here.
            if (viewport is { CenterX: var cx, CenterY: var cy } v
                && !double.IsNaN(cx) && !double.IsNaN(cy) && v.Resolution > 0)
            {
                // SphericalMercator turns the viewport's metre coordinates back into degrees, and
                // the result is reordered to (lat, lon, zoom).
                var ll = SphericalMercator.ToLonLat(cx, cy); // (X, Y) = (lon, lat)
                return (ll.lat, ll.lon, ZoomstufeAus(v.Resolution));
            }
            // The fallback uses the view model's stored center with a fixed zoom of 10.
            return (vm.Map.CenterLatitude, vm.Map.CenterLongitude, 10);
        }

        // -----------------------------------------------------------------
        // Infoseiten-Knoepfe (VchtMenu.c InsertInfoSits)
        // -----------------------------------------------------------------

        /// <summary>
        /// Oeffnet einen Info-Dienst in einem eingebetteten Browserfenster. Ein Fenster
        /// je Dienst wird wiederverwendet; ohne eingebetteten Browser oder bei einem
        /// Fehler oeffnet sich die Seite extern.
        /// </summary>
        private InternalBrowserWindow? OeffneInfoseite(string fenster, string url, string titel)
        {
            if (_vm is null) return null;
            // Without an embedded browser the page opens externally and the status line says so;
            // null tells callers there is no window to configure.
            if (!Helpers.WebViewAvailability.IsAvailable)
            {
                DebugLog.Write("[Infoseiten] Eingebetteter Browser nicht verfuegbar — oeffne extern: " + url);
                _vm.StatusText = Loc.Instance["Browser_OpenedExternally"];
                OpenUrl(url);
                return null;
            }

            try
            {
                // Windows are cached by the fenster key, so each service gets at most one window.
                if (!_infoBrowser.TryGetValue(fenster, out var w))
                {
                    // The closing handler captures w and cancels every close, so the cached window
                    // is hidden and can be shown again later.
                    w = new InternalBrowserWindow(fenster);
                    w.Closing += (_, args) =>
                    {
                        // Schliessen verbirgt nur, damit das Fenster wiederverwendbar bleibt.
                        args.Cancel = true;
                        w.Hide();
                    };
                    // The context is attached once, when the window is created.
                    w.AttachContext(_vm, CenterMainMapAtGoogleLocation);
                    _infoBrowser[fenster] = w;
                }

                // Navigation runs on every call, so a reused window loads the new URL, for example
                // one built from a new map center.
                w.Navigate(url, titel);
                // A hidden or new window is shown with this window as owner; a visible one is only
                // brought to the front.
                if (!w.IsVisible)
                    w.Show(this);
                else
                    w.Activate();
                return w;
            }
            catch (Exception ex)
            {
                // Der Dienst oeffnet sich dann im Systembrowser statt gar nicht.
                DebugLog.Write($"[Infoseiten] Browserfenster '{fenster}' fehlgeschlagen ({ex.GetType().Name}: {ex.Message}) — oeffne extern.");
                // The failed window is removed from the cache, so the next click builds a fresh
                // one instead of reusing it.
                _infoBrowser.Remove(fenster);
                OpenUrl(url);
                return null;
            }
        }

        /// <summary>
        /// The camping URL depends on the full culture name, such as "de-DE".
        /// </summary>
        private void OnCampSiteClick(object? sender, RoutedEventArgs e)
            => OeffneInfoseite("WomoCampsiteView",
                Core.Infoseiten.InfoSeitenUrls.Camping(Loc.Instance.Culture.Name),
                Loc.Instance["Is_Tooltip_FindACampsite"]);

        /// <summary>
        /// This service always opens the same fixed search address, whatever the map position.
        /// </summary>
        private void OnRvParkingClick(object? sender, RoutedEventArgs e)
            => OeffneInfoseite("WomoParkingSearchView",
                "https://stellplatz.info" /* Suchformular */,
                Loc.Instance["Is_Tooltip_FindAPitch"]);

        private void OnGoogleEarthClick(object? sender, RoutedEventArgs e)
        {
            if (_vm is null) return;
            // Google Earth only needs the position, so the zoom is discarded.
            var (breite, laenge, _) = KartenMitte(_vm);
            OeffneInfoseite("GoogleEarthView",
                Core.Infoseiten.InfoSeitenUrls.GoogleEarth(breite, laenge),
                "Google Earth");
        }

        private void OnGoogleMapsClick(object? sender, RoutedEventArgs e)
        {
            if (_vm is null) return;
            // Google Maps gets the position and the zoom derived from the current resolution.
            var (breite, laenge, zoom) = KartenMitte(_vm);
            OeffneInfoseite("GoogleMapsView",
                Core.Infoseiten.InfoSeitenUrls.GoogleMaps(breite, laenge, zoom),
                "Google Maps");
        }

        private void OnGeoCachingClick(object? sender, RoutedEventArgs e)
        {
            if (_vm is null) return;
            var (breite, laenge, zoom) = KartenMitte(_vm);
            OeffneInfoseite("GeoCachingMap",
                Core.Infoseiten.InfoSeitenUrls.GeoCaching(breite, laenge, zoom),
                Loc.Instance["Is_Title_GeoCachingMap"]);
        }

        private void OnPartnerShopClick(object? sender, RoutedEventArgs e)
            => OeffneInfoseite("ShopView",
                "https://www.partner-shop.example/shop",
                Loc.Instance["Is_Title_Shop"]);

        private void OnInfoSitesClick(object? sender, RoutedEventArgs e)
        {
            // The button does nothing while the view model reports the info sites as offline.
            if (_vm is null || !_vm.IsInfoSitesOnline) return;
            var favoriten = Core.Infoseiten.InfoSitesFavorites.FuerKultur(Loc.Instance.Culture.Name);
            var gemerkt = Settings.Get<string>("InfoSitesFavoriteUrl");
            // The remembered URL is matched case-insensitively; with no match or no stored value
            // the first favorite is used, so the favorites list must not be empty.
            var gewaehlt = favoriten.FirstOrDefault(f => f.Url.Equals(gemerkt, StringComparison.OrdinalIgnoreCase))
                           ?? favoriten[0];
            // Favorites are set only when an embedded window came back; after an external fallback
            // the `?.` skips them. The callback saves each newly chosen favorite.
            OeffneInfoseite("InfoSitesView", gewaehlt.Url,
                    Loc.Instance["Is_Title_InfoSites"])?
                .SetFavorites(favoriten, gewaehlt, f =>
                {
                    Settings.Set("InfoSitesFavoriteUrl", f.Url);
                    Settings.Save();
                });
        }

        private void OnTerrain3DClick(object? sender, RoutedEventArgs e)
        {
            if (_vm is null) return;
            // Unlike the info pages, this view does not fall back to an external browser; it only
            // reports in the status line.
            if (!Helpers.WebViewAvailability.IsAvailable)
            {
                _vm.StatusText = Loc.Instance["Is_Text_PageUnavailable"];
                return;
            }

            try
            {
                // Only one terrain window exists at a time; a further click just brings it to the
                // front.
                if (_terrain3D is not null) { _terrain3D.Activate(); return; }
                // GpxLieferant receives the method itself, so the window asks for GPX whenever it
                // needs it rather than getting a fixed copy.
                _terrain3D = new Terrain3DWindow { Einstellungen = Settings, GpxLieferant = GpxDesAktuellenEintrags };
                // On close the field is reset and the viewport handler is removed, so the next
                // click builds a new window and no handler keeps pushing to a closed one.
                _terrain3D.Closed += (_, _) =>
                {
                    _terrain3D = null;
                    var navigator = MapControl?.Map?.Navigator;
                    if (navigator is not null) navigator.ViewportChanged -= OnTerrain3DViewportChanged;
                };

                // The initial position is set before Show, so the window opens on the current map
                // view.
                var (breite, laenge, zoom) = KartenMitte(_vm);
                _terrain3D.SetzeKarte(breite, laenge, zoom);
                _terrain3D.Show(this);

                var nav = MapControl?.Map?.Navigator;
                // Subscribing only after a successful Show means every later viewport change is
                // forwarded to the open window.
                if (nav is not null) nav.ViewportChanged += OnTerrain3DViewportChanged;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"OnTerrain3DClick failed: {ex}");
                // Clearing the field after a failure lets the next click try to create the window
                // again.
                _terrain3D = null;
            }
        }

        private void OnTerrain3DViewportChanged(object? sender, ViewportChangedEventArgs e)
        {
            // Changes that arrive after the window has closed are ignored.
            if (_terrain3D is null || _vm is null) return;
            // ViewportChanged kann von einem anderen Thread kommen; ist das der Fall,
            // leitet Sicher den Aufruf auf den UI-Thread um und liefert false.
            if (!AufDemUiFaden.Sicher(() => OnTerrain3DViewportChanged(sender, e))) return;
            // Runs only on the UI thread, because Sicher returned true; the window then receives
            // the recomputed center and zoom.
            var (breite, laenge, zoom) = KartenMitte(_vm);
            _terrain3D.SetzeKarte(breite, laenge, zoom);
        }

        /// <summary>
        /// GPX-Text des aktuellen Katalogeintrags fuer die 3D-Terrain-Ansicht (cache je
        /// Katalogeintrag + Punkteliste). Null bei Fehler/leerem Eintrag sendet kein GPX.
        /// </summary>
        private string? GpxDesAktuellenEintrags()
        {
            try
            {
                var eintrag = _vm?.CurrentItem;
                // With no current entry, the cache is cleared and no GPX is sent.
                if (eintrag is null) { _terrainGpxItem = null; _terrainGpx = null; return null; }
                // The cached text is reused only when both the entry object and its Points list
                // are the same instances as at the last build.
                if (ReferenceEquals(eintrag, _terrainGpxItem) && ReferenceEquals(eintrag.Points, _terrainGpxPunkteListe))
                    return _terrainGpx;
                // Only latitude and longitude of each point are passed on; the entry name becomes
                // the GPX name.
                var pkt = eintrag.Points.Select(p => (p.Latitude, p.Longitude)).ToList();
                _terrainGpx = Core.Infoseiten.Terrain3DSeite.BaueGpx(pkt, eintrag.Name);
                _terrainGpxItem = eintrag;
                _terrainGpxPunkteListe = eintrag.Points;
                return _terrainGpx;
            }
            catch (Exception ex)
            {
                DebugLog.Write("GpxDesAktuellenEintrags failed: " + ex.Message);
                return null;
            }
        }

        private void WireInfoseitenKnoepfeHooks()
        {
            // The guard makes wiring happen once, so handlers are not subscribed twice.
            if (_infoseitenHooksWired || _vm is null) return;
            _infoseitenHooksWired = true;
            _vm.Map.PropertyChanged += OnQuickOfflineRegionStateChanged;
            // When no offline-maps service is available, only map property changes trigger a
            // refresh.
            var offlineMaps = OfflineMapsForCoverage();
            if (offlineMaps is not null) offlineMaps.MapsChanged += AktualisiereRegionVeraltet;
            // The flag is computed once right away, so it is correct before the first change
            // event.
            AktualisiereRegionVeraltet();
        }

        private void OnQuickOfflineRegionStateChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only these two properties affect the flag; every other change is ignored.
            if (e.PropertyName == "SelectedQuickOfflineRegion" ||
                e.PropertyName == "IsQuickOfflineToggleVisible")
                AktualisiereRegionVeraltet();
        }

        /// <summary>
        /// Haelt das Veraltet-Flag des ausgewaehlten Kartenausschnitts mit dem
        /// Update-Angebot der Auswahl abgestimmt.
        /// </summary>
        private void AktualisiereRegionVeraltet()
        {
            if (_vm is null) return;
            try
            {
                // The flag stays false when the toggle is hidden, there is no region id, or no
                // matching map item is found.
                var outdated = false;
                var id = _vm.Map.SelectedQuickOfflineRegion?.Id;
                if (_vm.Map.IsQuickOfflineToggleVisible && !string.IsNullOrEmpty(id))
                {
                    var item = OfflineMapsForCoverage()?.FindById(id);
                    outdated = item is not null && item.IsUpdateOffered;
                }
                _vm.IsSelectedQuickRegionOutdated = outdated;
            }
            catch (Exception ex)
            {
                DebugLog.Write("AktualisiereRegionVeraltet failed: " + ex.Message);
                // After an exception the flag falls back to false, so no update is offered from a
                // failed lookup.
                _vm.IsSelectedQuickRegionOutdated = false;
            }
        }

        /// <summary>
        /// Startet das Karten-Update des ausgewaehlten Kartenausschnitts (TDP
        /// OnAkt aktualisiert die gewaehlte Region direkt, Routing.c:5251-5356).
        /// </summary>
        private void OnQuickOfflineUpdateClick(object? sender, RoutedEventArgs e)
        {
            if (_vm is null) return;
            var id = _vm.Map.SelectedQuickOfflineRegion?.Id;
            if (string.IsNullOrEmpty(id)) return;
            var item = OfflineMapsForCoverage()?.FindById(id);
            // The command runs only when a matching item exists and its CanExecute allows it.
            if (item is null || !item.UpdateCommand.CanExecute(null)) return;
            item.UpdateCommand.Execute(null);
            // The flag is recomputed right after starting the update, since the item's update
            // offer may have changed.
            AktualisiereRegionVeraltet();
        }

        // ---------------------------------------------------------------
        // Special windows: analysis, mouse actions
        // ---------------------------------------------------------------

        private void OnShowAnalysisClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Each click opens a new analysis window for the current entry; unlike the info
                // pages, nothing is reused.
                if (_vm?.CurrentItem == null) return;
                var w = new AnalysisWindow(_vm.CurrentItem);
                w.Show(this);
            }
            catch (Exception ex) { DebugLog.Write("OnShowAnalysisClick failed: " + ex); }
        }

        private void OnShowMouseActionsClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                var w = new MouseActionsWindow();
                w.Show(this);
            }
            catch (Exception ex) { DebugLog.Write("OnShowMouseActionsClick failed: " + ex); }
        }

        // ---------------------------------------------------------------
        // Device selector (TDP 7/SelectDevice.c SelectDevice)
        // ---------------------------------------------------------------

        private async void OnShowDeviceSelectorClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Both services come from the DI container; if either is missing, the selector is
                // not shown.
                var store = App.Services?.GetService<DorsaTia.Core.Export.ExportProfileStore>();
                var einstellungen = App.Services?.GetService<ISettingsService>();
                if (store is null || einstellungen is null) return;
                // Because the handler is async void, the surrounding try is what keeps an
                // exception from this await out of the event loop.
                await DeviceSelectorWindow.ShowAsync(this, store, einstellungen, false);
            }
            catch (Exception ex) { DebugLog.Write("OnShowDeviceSelectorClick failed: " + ex); }
        }

        // ---------------------------------------------------------------
        // Allanex-Routenerkennung (VchtMenu.c OnWakeUpAllanex / OnCreateAllanexRoute)
        // ---------------------------------------------------------------

        /// <summary>Allanex auf Anforderung aufwecken (VchtMenu.c OnWakeUpAllanex)</summary>
        private void OnWakeUpAllanexClick(object? sender, RoutedEventArgs e) => AllanexAufwecken();

        private void AllanexAufwecken()
        {
            // Waking sets the in-memory flag and also persists the enabled setting before the menu
            // state is refreshed.
            _allanexWach = true;
            // Interaktives Aufwecken schaltet Allanex dauerhaft ein.
            Settings.Set("IsAllanexEnabled", true);
            Settings.Save();
            if (_vm is not null)
                _vm.StatusText = Loc.Instance["Kk_Status_Awake"];
            UpdateAllanexMenuState();
        }

        /// <summary>
        /// Allanex Routenerkennung ausfuehren (VchtMenu.c OnCreateAllanexRoute)
        /// </summary>
        private async void OnCreateAllanexRouteClick(object? sender, RoutedEventArgs e)
        {
            // A selected route row whose source route exists is required.
            var routeItem = _vm?.RoutesList.SelectedItem;
            var gpxRoute = routeItem?.SourceRoute;
            if (routeItem == null || gpxRoute == null)
                return;

            // Hat die Route genau einen Wegpunkt und liegt eine rechtsgeklickte Stelle vor,
            // wird diese vorher als Zwischenpunkt angehaengt.
            if (!KannAllanexRoute()) return;
            // With exactly one real waypoint and a remembered right-click location, that location
            // is appended as a via point, so the route has two points to work with.
            if (routeItem.RealWaypointFullIndices.Count == 1 && _lastRightClickLocation is { } zielOrt)
            {
                gpxRoute.RoutePoints.Add(new GpxRoutePoint
                {
                    Latitude = zielOrt.Latitude,
                    Longitude = zielOrt.Longitude,
                    IsViaPoint = true
                });
                // The row is rebuilt from the changed source, so its derived indices include the
                // new via point before the calculation.
                routeItem.RebuildFromSource();
            }

            await AllanexRechnenAsync(routeItem);
        }

        private bool KannAllanexRoute()
        {
            // `_vm!` cannot be null here because item was read from it; the route needs at least
            // one real waypoint and no running animation or video render.
            var item = _vm?.RoutesList.SelectedItem;
            return item is not null && item.SourceRoute is not null
                   && !_vm!.IsAnimationActive && !_vm.IsRenderVideoActive
                   && item.RealWaypointFullIndices.Count >= 1;
        }
    }
}
