/*
 * Handles map clicks and keeps the map control bars in step with the window and view model. Clicks
 * reach VerarbeiteKartenKlickAufLinieOderPunkt or WaehleRoutenPunktPerKlick. These use
 * screen-space hit tests, on lines projected by GezeichneteLinienZuege and on real route points
 * from TrefferAufRoutenPunkt, to change the route or track selection, place a single labelled info
 * pin layer and fill the distance row and popups. The second region wires the left and right bars
 * once, after a view model is available, and then mirrors view model flags, map height, zoom and
 * rotation into them. State shared across these methods includes _vm, _suppressAutoZoom,
 * _selectedRoutePointOnMap, _klickPopupBereitsGesetzt and the two wiring flags.
 */
#pragma warning disable CA1416

using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Manipulations;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Views
{
    public partial class MainWindow
    {
        // ------------------------------------------------------------------
        // Map / track interaction
        // ------------------------------------------------------------------
        #region Map and track interaction

        /// <summary>
        /// Die aktuell auf der Karte gezeichneten Linienzuege mit ihren
        /// Bildschirm-Koordinaten.
        /// </summary>
        private List<LinienTreffer.LinienZug> GezeichneteLinienZuege()
        {
            var zuege = new List<LinienTreffer.LinienZug>();
            Viewport viewport = MapControl.Map.Navigator.Viewport;
            // Visible map items and the extra connected routes from the view model are projected
            // together, so both can be hit by a click. A null view model adds nothing.
            foreach (var eintrag in SichtbareKartenElemente().Concat(_vm?.VerbundeneRoutenZusaetzlich() ?? []))
            {
                // A polyline needs at least two points to form a segment, so single-point or empty
                // items are skipped.
                if (eintrag.Points.Count < 2)
                {
                    continue;
                }
                var punkte = new List<(double X, double Y)>(eintrag.Points.Count);
                // Each lon/lat point goes first to spherical Mercator world coordinates and then
                // through the current viewport to screen pixels. The result is therefore only
                // valid for the viewport at the moment of the call.
                foreach (GeoLocation ort in eintrag.Points)
                {
                    (double wx, double wy) = SphericalMercator.FromLonLat(ort.Longitude, ort.Latitude);
                    ScreenPosition bild = viewport.WorldToScreen(wx, wy);
                    punkte.Add((bild.X, bild.Y));
                }
                // The item's GUID travels with its screen polyline, so a hit can be mapped back to
                // a list entry.
                zuege.Add(new LinienTreffer.LinienZug(eintrag.GUID, punkte));
            }
            return zuege;
        }

        /// <summary>
        /// Die Route oder der Track unter dem Bildschirmpunkt, oder null.
        /// </summary>
        private RouteItemViewModel? TrefferAufLinie(Point bildschirmPunkt, double schwelle = LinienSchwelle)
        {
            if (_vm == null)
            {
                return null;
            }
            // The polylines are rebuilt from the current viewport on every call, so a hit always
            // matches what is on screen now.
            string? kennung = LinienTreffer.Finde(
                bildschirmPunkt.X, bildschirmPunkt.Y, GezeichneteLinienZuege(), schwelle);
            if (kennung == null)
            {
                return null;
            }
            // Routes are searched before tracks, so a GUID present in both lists resolves to the
            // route.
            return _vm.RoutesList.Items.FirstOrDefault(r => r.GUID == kennung)
                   ?? _vm.TrackList.Items.FirstOrDefault(t => t.GUID == kennung);
        }

        /// <summary>
        /// Waehlt die Route oder den Track unter dem Bildschirmpunkt aus.
        /// Wahr, wenn eine Linie getroffen wurde.
        /// </summary>
        private bool WaehleUeberLinie(Point bildschirmPunkt)
        {
            if (_vm == null)
            {
                return false;
            }
            RouteItemViewModel? treffer = TrefferAufLinie(bildschirmPunkt, LinienSchwelle);
            if (treffer == null)
            {
                return false;
            }

            // Called before the selection changes, so the route overview is ended without its
            // usual notification.
            _vm.BeendeRoutenuebersichtStumm();

            if (treffer.SourceRoute != null)
            {
                // Hitting the route that is already selected still counts as a hit, but nothing is
                // reassigned.
                if (_vm.RoutesList.SelectedItem == treffer)
                {
                    return true;
                }
                // The flag is raised before the assignment so the selection change does not
                // auto-zoom. Unlike WaehleRoutenPunktPerKlick, it is not reset here.
                _suppressAutoZoom = true;
                _vm.RoutesList.SelectedItem = treffer;
            }
            else
            {
                if (_vm.TrackList.SelectedItem == treffer)
                {
                    return true;
                }
                _suppressAutoZoom = true;
                _vm.TrackList.SelectedItem = treffer;
            }

            return true;
        }

        /// <summary>
        /// Der naechste reale Routenpunkt der ausgewaehlten oder sichtbaren Routen
        /// innerhalb der Pixel-Schwelle, oder null.
        /// </summary>
        private (RouteItemViewModel Element, int RealIdx)? TrefferAufRoutenPunkt(
            Point bildschirmPunkt, double schwelle)
        {
            if (_vm == null)
            {
                return null;
            }
            // The selected route goes in first and duplicates are skipped. Because only strictly
            // closer points replace the best match, the selected route wins ties against visible
            // ones.
            var kandidaten = new List<RouteItemViewModel>();
            RouteItemViewModel? ausgewaehlt = _vm.RoutesList.SelectedItem;
            if (ausgewaehlt != null && ausgewaehlt.SourceRoute != null)
            {
                kandidaten.Add(ausgewaehlt);
            }
            foreach (RouteItemViewModel sichtbar in SichtbareKartenElemente())
            {
                if (sichtbar.SourceRoute != null && !kandidaten.Contains(sichtbar))
                {
                    kandidaten.Add(sichtbar);
                }
            }
            (RouteItemViewModel Element, int RealIdx)? bestes = null;
            // Starting from the threshold means only points strictly closer than schwelle qualify.
            // With schwelle 35, a point at 35.0 is ignored and one at 34.9 is taken.
            double bestDist = schwelle;
            Viewport viewport = MapControl.Map.Navigator.Viewport;
            foreach (RouteItemViewModel element in kandidaten)
            {
                // Only real waypoints are tested, and the returned index is their position in
                // RealWaypoints, not in the full route point list.
                for (int i = 0; i < element.RealWaypoints.Count; i++)
                {
                    GeoLocation ort = element.RealWaypoints[i];
                    (double wx, double wy) = SphericalMercator.FromLonLat(ort.Longitude, ort.Latitude);
                    ScreenPosition bild = viewport.WorldToScreen(wx, wy);
                    double dx = bild.X - bildschirmPunkt.X;
                    // The projected Y is shifted up by SystemknopfLuft before measuring. The click
                    // is therefore compared with an offset position rather than the raw projected
                    // point.
                    double dy = bild.Y - SystemknopfLuft - bildschirmPunkt.Y;
                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        bestes = (element, i);
                    }
                }
            }
            return bestes;
        }

        /// <summary>
        /// Verarbeitet einen Klick auf einen Routenpunkt: Auswahl der Route,
        /// Distanzzeile und Popup nach <see cref="RoutenPunktKlickRegel"/>.
        /// </summary>
        private void WaehleRoutenPunktPerKlick(
            RouteItemViewModel element, int realIdx, Point bildschirmPunkt, bool linkeTaste)
        {
            if (_vm == null || element.SourceRoute == null)
            {
                return;
            }
            // The route overview ends silently first, and only then is the clicked route selected.
            _vm.BeendeRoutenuebersichtStumm();
            if (_vm.RoutesList.SelectedItem != element)
            {
                // The auto-zoom flag is raised only around the assignment, so selecting the route
                // by clicking one of its points leaves the viewport as it is.
                _suppressAutoZoom = true;
                _vm.RoutesList.SelectedItem = element;
                _suppressAutoZoom = false;
            }
            // True only when the same route and the same real index are already the selected point
            // on the map. That decides whether this click deselects.
            bool stiftSchonAktiv = _selectedRoutePointOnMap is { } aktiv
                && aktiv.Item1 == element
                && aktiv.Item2 == realIdx;
            // Depending on the button, the distance row is either hidden or filled with the
            // distance from the route start to the clicked waypoint.
            if (RoutenPunktKlickRegel.ZeigtPunktInfo(linkeTaste))
            {
                MapPopupDistanceRow.IsVisible = false;
            }
            else
            {
                AktualisiereKlickDistanz(OrtDesRoutenPunktes(element, realIdx));
            }
            // On deselect, the map point is cleared. The editor's selected point is cleared too,
            // but only when the editor shows the same source route, so another route's editor
            // selection survives.
            if (RoutenPunktKlickRegel.WaehltAb(linkeTaste, stiftSchonAktiv))
            {
                _selectedRoutePointOnMap = null;
                RouteViewModel? eingePalette =
                    _vm.RouteEditor.Route;
                if (eingePalette != null
                    && eingePalette.SourceRoute == element.SourceRoute)
                {
                    eingePalette.SelectedRoutePoint = null;
                }
                ShowMapClickPopup(bildschirmPunkt.X, bildschirmPunkt.Y);
            }
            else
            {
                // Otherwise the route point popup opens at the click position, and the coordinate
                // popup may open with it.
                ShowRoutePointPopup(realIdx, bildschirmPunkt);
                if (RoutenPunktKlickRegel.ZeigtKoordinatenUndDistanz(linkeTaste))
                {
                    ShowMapClickPopup(bildschirmPunkt.X, bildschirmPunkt.Y);
                }
            }
            // Marks that this click already produced its popup.
            _klickPopupBereitsGesetzt = true;
        }

        /// <summary>
        /// Die Koordinaten des realen Routenpunkts mit dem Index <paramref name="realIdx"/>, oder null.
        /// </summary>
        private static GeoLocation? OrtDesRoutenPunktes(RouteItemViewModel element, int realIdx)
        {
            if (element.SourceRoute == null)
            {
                return null;
            }
            // The index is checked against RealWaypointFullIndices, which maps a real waypoint
            // index to its position in RoutePoints. For example, realIdx 2 with mapping [0, 14,
            // 37] reads RoutePoints[37].
            if (realIdx < 0 || realIdx >= element.RealWaypointFullIndices.Count)
            {
                return null;
            }
            GpxRoutePoint punkt = element.SourceRoute.RoutePoints[element.RealWaypointFullIndices[realIdx]];
            return new GeoLocation(punkt.Latitude, punkt.Longitude);
        }

        /// <summary>
        /// Verarbeitet einen Kartenklick: Linienauswahl, Info-Pin, Klick-Distanz
        /// und Koordinaten-Popup.
        /// </summary>
        private void VerarbeiteKartenKlickAufLinieOderPunkt(
            Point bildschirmPunkt, GeoLocation ort, bool popupBereitsGesetzt, bool warRechtsklick)
        {
            // Sicher receives a callback that repeats this call with the same arguments. When it
            // returns false, this invocation stops at once.
            if (!AufDemUiFaden.Sicher(
                () => VerarbeiteKartenKlickAufLinieOderPunkt(
                    bildschirmPunkt, ort, popupBereitsGesetzt, warRechtsklick)))
            {
                return;
            }
            if (_vm == null)
            {
                return;
            }
            // While a video render runs, every map click only shows the stop popup, and no
            // selection, pin or distance is touched.
            if (_vm.IsRenderVideoActive)
            {
                ZeigeVideoStopPopup(bildschirmPunkt);
                return;
            }
            if (popupBereitsGesetzt)
            {
                return;
            }
            // Both hit tests run before WaehleUeberLinie can change the selection.
            // TrefferAufRoutenPunkt depends on the selected route, so running it afterwards would
            // give a different answer. The route point radius here is a fixed 35 screen units.
            bool routenPunktGetroffen = TrefferAufRoutenPunkt(bildschirmPunkt, 35).HasValue;
            bool linieGetroffen = TrefferAufLinie(bildschirmPunkt, LinienSchwelle) != null;
            // Only a left click that misses every route point changes the selection by line; a
            // right click keeps the current selection.
            if (!warRechtsklick && !routenPunktGetroffen)
            {
                WaehleUeberLinie(bildschirmPunkt);
            }
            // The track pin is tried first. AktuellerTrack is null whenever a route is selected,
            // and only then does the route pin get a chance. The route pin path also removes a
            // stale pin when there is no route.
            bool pinGesetzt = AktualisiereTrackInfoPin(ort);
            if (!pinGesetzt)
            {
                AktualisiereRoutenInfoPin(ort);
            }
            AktualisiereKlickDistanz(ort);
            // The coordinate popup appears only when the click hit neither a line nor a route
            // point.
            if (linieGetroffen || routenPunktGetroffen)
            {
                return;
            }
            ShowMapClickPopup(bildschirmPunkt.X, bildschirmPunkt.Y);
        }

        /// <summary>
        /// Zeigt die Distanz ab Start der ausgewaehlten Route im Klick-Popup an
        /// oder blendet die Zeile aus.
        /// </summary>
        private void AktualisiereKlickDistanz(GeoLocation ort)
        {
            // A null text means there is no usable route or no distance, so the row is hidden and
            // its text cleared, leaving no stale value.
            string? text = KlickDistanzText(ort);
            if (text == null)
            {
                MapPopupDistanceRow.IsVisible = false;
                MapPopupDistanceText.Text = string.Empty;
                return;
            }
            MapPopupDistanceText.Text = text;
            MapPopupDistanceRow.IsVisible = true;
        }

        /// <summary>
        /// Die formatierte Distanz vom Start der Route bis zum Klickort, oder null.
        /// </summary>
        private string? KlickDistanzText(GeoLocation ort)
        {
            GpxRoute? route = RouteFuerKlickDistanz();
            if (route == null)
            {
                return null;
            }
            // A null distance from KlickTreffer also hides the row, just like a missing route.
            double? kmAbStart = KlickTreffer.DistanzAbStartKm(ort, route.RoutePoints);
            if (kmAbStart == null)
            {
                return null;
            }
            // The unit setting is compared with "mi" exactly. Any other value shows kilometres.
            bool imperial = _vm!.DistanceUnit == "mi";
            // For example, 12.345 km in miles becomes 7.6709 after the factor and is shown as
            // "7.67 mi". In kilometres the same value is shown as "12.35 km".
            double wert = imperial ? kmAbStart.Value * 0.621371 : kmAbStart.Value;
            return $"{Math.Round(wert, 2)} {(imperial ? "mi" : "km")}";
        }

        /// <summary>
        /// Die ausgewaehlte Route, sofern sie mehr Punkte als reale Wegpunkte hat, sonst null.
        /// </summary>
        private GpxRoute? RouteFuerKlickDistanz()
        {
            // Both the item and its source route may be null. No selection, or a selection without
            // a route, returns null.
            RouteItemViewModel? ansicht = _vm?.RoutesList.SelectedItem;
            GpxRoute? route = ansicht?.SourceRoute;
            if (route == null)
            {
                return null;
            }
            // When the route has no more points than real waypoints, it holds no computed path
            // between them and gets no distance. For example, 5 waypoints and 5 route points
            // returns null, while 5 waypoints and 120 points returns the route.
            if (ansicht != null
                && ansicht.RealWaypointFullIndices.Count >= route.RoutePoints.Count)
            {
                return null;
            }
            return route;
        }

        /// <summary>
        /// Setzt den Info-Pin an den naechsten Routenpunkt der ausgewaehlten Route.
        /// Wahr, wenn ein Pin gesetzt wurde.
        /// </summary>
        private bool AktualisiereRoutenInfoPin(GeoLocation ort)
        {
            // Every failing case removes the existing pin, so a pin from an earlier click never
            // stays behind.
            GpxRoute? route = RouteFuerKlickDistanz();
            if (route == null)
            {
                EntferneTrackInfoPin();
                return false;
            }
            string? text = KlickDistanzText(ort);
            // The same click location feeds both the label text and the nearest-point search,
            // which uses a limit of 0.5 passed to KlickTreffer.
            GpxRoutePoint? punkt = KlickTreffer.NaechsterRoutenPunkt(ort, route.RoutePoints, 0.5);
            if (text == null || punkt == null)
            {
                EntferneTrackInfoPin();
                return false;
            }
            ZeichneTrackInfoPin(punkt.Latitude, punkt.Longitude, text);
            return true;
        }

        /// <summary>
        /// Setzt den Info-Pin an den naechsten Trackpunkt des aktuellen Tracks.
        /// Wahr, wenn ein Pin gesetzt wurde.
        /// </summary>
        private bool AktualisiereTrackInfoPin(GeoLocation ort)
        {
            // With a route selected or no current item there is no track. This returns false
            // without touching the pin, leaving that to the route pin path.
            GpxTrack? track = AktuellerTrack();
            if (track == null)
            {
                return false;
            }
            // All segments are flattened into one list, so the nearest point and the info text
            // treat the track as one continuous sequence.
            var punkte = track.Segments.SelectMany(s => s.TrackPoints).ToList();
            GpxTrackPoint? punkt = KlickTreffer.NaechsterTrackPunkt(ort, punkte, 0.5);
            if (punkt == null)
            {
                EntferneTrackInfoPin();
                return false;
            }
            // The info text is built from the whole flattened list plus the chosen point, and uses
            // miles only when the unit is exactly "mi".
            string text = TrackPunktInfo.Baue(punkte, punkt, _vm?.DistanceUnit == "mi");
            ZeichneTrackInfoPin(punkt.Latitude, punkt.Longitude, text);
            return true;
        }

        /// <summary>
        /// Der Track des aktuellen Elements, solange keine Route ausgewaehlt ist.
        /// </summary>
        private GpxTrack? AktuellerTrack()
        {
            if (_vm == null || _vm.RoutesList.SelectedItem != null)
            {
                return null;
            }
            return _vm.CurrentItem?.SourceTrack;
        }

        /// <summary>
        /// Zeichnet den Info-Pin mit Beschriftung in einer eigenen Ebene und
        /// entfernt fruehere Pins.
        /// </summary>
        private void ZeichneTrackInfoPin(double lat, double lon, string text)
        {
            Map map = MapControl.Map;
            (double x, double y) = SphericalMercator.FromLonLat(lon, lat);

            // The pin is a single point feature in Mercator coordinates, carrying a symbol style
            // and a label style.
            var feature = new GeometryFeature(new NetTopologySuite.Geometries.Point(x, y));
            feature.Styles.Add(new SymbolStyle
            {
                SymbolType = SymbolType.Ellipse,
                Fill = new Brush(Mapsui.Styles.Color.FromArgb(255, 255, 165, 0)),
                Outline = new Pen(Mapsui.Styles.Color.White, 2),
                SymbolScale = 0.5
            });
            // The negative Y offset moves the label away from the dot so the two do not overlap.
            feature.Styles.Add(new LabelStyle
            {
                Text = text,
                ForeColor = Mapsui.Styles.Color.White,
                BackColor = new Brush(Mapsui.Styles.Color.FromArgb(220, 48, 48, 48)),
                Halo = new Pen(Mapsui.Styles.Color.FromArgb(160, 0, 0, 0), 1),
                HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center,
                VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Top,
                Offset = new Offset(0, -14)
            });

            // The layer's own style is null, so only the styles attached to the feature are drawn.
            var layer = new MemoryLayer
            {
                Name = TrackInfoPinEbene,
                Features = new[] { feature },
                Style = null
            };
            // The new layer is added first. The filter below then excludes it by reference, so
            // afterwards exactly one layer named TrackInfoPinEbene remains.
            map.Layers.Add(layer);

            var alt = map.Layers.Where(l => l.Name == TrackInfoPinEbene && l != layer).ToList();
            foreach (var l in alt)
            {
                map.Layers.Remove(l);
            }
        }

        /// <summary>
        /// Entfernt den Info-Pin von der Karte.
        /// </summary>
        private void EntferneTrackInfoPin()
        {
            Map map = MapControl.Map;
            // The matches are copied into a list before removal, because the layer collection
            // cannot be modified while it is being enumerated.
            var pinEbenen = map.Layers.Where(l => l.Name == TrackInfoPinEbene).ToList();
            foreach (var l in pinEbenen)
            {
                map.Layers.Remove(l);
            }
        }

        #endregion

        // ------------------------------------------------------------------
        // Karten-Kontrollleisten
        // ------------------------------------------------------------------
        #region Karten-Kontrollleisten

        /// <summary>
        /// Verdrahtet die Kartenbedienleisten einmalig mit Fenster, Karte und ViewModel.
        /// </summary>
        public void WireMapControlHooks()
        {
            // After a successful wiring, repeated calls return immediately, for example from the
            // attach handler and its posted retry.
            if (_mapControlsWired)
            {
                return;
            }
            if (_vm == null)
            {
                // Die Leiste ist ins Hauptfenster eingebettet und ruft ihren
                // Anschluss deshalb schon beim InitializeComponent auf -- dann
                // ist die DataContext-Zuweisung (die der Konstruktor nach dem
                // InitializeComponent vornimmt) noch nicht gelaufen.
                _vm = DataContext as MainWindowViewModel;
            }
            // If the view model or either bar is still missing, nothing is subscribed and the flag
            // stays false, so a later call can try again.
            if (_vm == null || MapControlsRightBar == null || MapControlsLeftBar == null)
            {
                return;
            }
            // The flag is set before any subscription, so handlers are never attached twice even
            // when a later step throws and gets logged.
            _mapControlsWired = true;

            try
            {
                MapControlsRightBar.ActionRequested += OnMapControlAction;
                MapControlsRightBar.HeadingWheel += OnMapControlHeadingWheel;
                MapControlsRightBar.ZoomLevelChanged += OnMapControlZoomSlider;
                MapControlsLeftBar.ActionRequested += OnMapControlAction;
                MapControlsLeftBar.ExportProfileRequested += OnExportRouteWithProfile;
                // The left bar receives a predicate rather than a value, so it can ask whether an
                // overlay can be created whenever it needs to.
                MapControlsLeftBar.CanCreateRoutingOverlay = KannOverlayErstellen;

                // The viewport handler keeps the zoom slider and the heading indicator in step
                // with the map.
                MapControl.Map.Navigator.ViewportChanged += OnMapControlViewportChanged;

                // Die Leisten folgen der Kartenhoehe und der oberen Overlay-Leiste.
                VerdrahteKartenhoehe();

                // Fit-to-view requests are routed through RestoreViewportIfZoomLocked.
                _vm.FitToViewRequested += RestoreViewportIfZoomLocked;

                // Die Vorzugswahl kann die Leiste umschalten (Standard/Profi/
                // Experte), solange das Fenster offen ist.
                _vm.PropertyChanged += OnMapControlsViewModelPropertyChanged;
                UserProfileService.Instance.ModeChanged += _ => ApplyMapControlsState();

                // The initial state is pushed once here. Later changes arrive through the
                // PropertyChanged and ModeChanged handlers.
                ApplyMapControlsState();
                SyncZoomSliderFromMap();

                // The right-click map list is rebuilt when the available modes change, when the
                // selected mode changes, or when the map mode choice changes visibility. It is
                // also built once immediately.
                _vm.Map.AvailableModes.CollectionChanged += (_, _) =>
                    FuelleKartenlisteDesRechtsklicks();
                _vm.Map.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(_vm.Map.SelectedMode))
                    {
                        FuelleKartenlisteDesRechtsklicks();
                    }
                };
                MapModeChoice.VisibilityChanged += FuelleKartenlisteDesRechtsklicks;
                FuelleKartenlisteDesRechtsklicks();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"WireMapControlHooks failed: {ex}");
            }
        }

        /// <summary>
        /// Die Leiste ist ins Hauptfenster geschachtelt und baut sich beim
        /// InitializeComponent des Hauptfensters auf — in diesem Moment ist
        /// <see cref="DataContext"/> noch nicht zugewiesen. Gelingt der Anschluss
        /// jetzt nicht, wird er spaeter auf dem UI-Faden nachgeholt.
        /// </summary>
        private void OnMapControlBarAttached(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
        {
            // Wiring fails while the DataContext is not yet set. In that case a retry is posted at
            // Background priority, so it runs after the pending work on the UI dispatcher.
            WireMapControlHooks();
            if (!_mapControlsWired)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(
                    WireMapControlHooks,
                    Avalonia.Threading.DispatcherPriority.Background);
            }
        }

        private void OnMapControlsViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string? name = e.PropertyName;
            // Only these four properties affect the bars, and other property changes are ignored.
            if (name == nameof(MainWindowViewModel.IsZoomLocked)
                || name == nameof(MainWindowViewModel.IsHeadingLocked)
                || name == nameof(MainWindowViewModel.IsMapControlsVisible)
                || name == nameof(MainWindowViewModel.IsRubberbandModeEnabled))
            {
                ApplyMapControlsState();
            }
        }

        /// <summary>
        /// Spiegelt die Kartenauswahl aus dem ViewModel in die rechte Leiste
        /// und in das Kontextmenue des Kartenchips.
        /// </summary>
        private void FuelleKartenlisteDesRechtsklicks()
        {
            if (_vm == null || MapControlsRightBar == null)
            {
                return;
            }
            try
            {
                // The modes are copied into a list, so the bar and the menu both get the same
                // snapshot.
                List<DorsaTia.Core.Maps.MapModeDescriptor> modes =
                    _vm.Map.AvailableModes.ToList();
                DorsaTia.Core.Maps.MapModeDescriptor? active =
                    _vm.Map.SelectedMode;

                // The right bar and the chip's context menu get the same modes, the same active
                // mode and the same selection callback into TrySelectMode.
                MapControlsRightBar.SetMapModes(
                    modes,
                    active,
                    modus => _vm.Map.TrySelectMode(modus));

                MapModeChipView? chip = MapOverlayToolbarBar?.MapModeChipView;
                if (chip != null)
                {
                    // A new context menu is built on every call and handed to the chip, replacing
                    // the previous one.
                    var menu = new ContextMenu
                    {
                        ItemsSource = MapControlsRight.BaueKartenliste(
                            modes,
                            active,
                            modus => _vm.Map.TrySelectMode(modus)),
                    };
                    chip.SetzeKartenliste(menu);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"FuelleKartenlisteDesRechtsklicks failed: {ex}");
            }
        }

        /// <summary>
        /// Spiegelt die ViewModel-Zustände in die Kartenbedienleisten: Zoom- und
        /// Kopfsperre, Vollbild, Gummiband-Modus, POI-Liveansicht und Routing-Overlays.
        /// </summary>
        private void ApplyMapControlsState()
        {
            if (_vm == null)
            {
                return;
            }

            try
            {
                MapControlsRightBar?.SetZoomLocked(_vm.IsZoomLocked);
                MapControlsRightBar?.SetHeadingLocked(_vm.IsHeadingLocked);
                // The map navigator's rotation lock follows the heading lock, so map rotation is
                // blocked while the heading is locked.
                var navigator = MapControl?.Map?.Navigator;
                if (navigator != null)
                {
                    navigator.RotationLock = _vm.IsHeadingLocked;
                }
                // Full screen is read from the window state rather than the view model.
                MapControlsRightBar?.SetFullScreen(WindowState == Avalonia.Controls.WindowState.FullScreen);
                MapControlsRightBar?.SetRubberBandMode(_vm.IsRubberbandModeEnabled);

                // The POI live view counts as active exactly while its window reference is not
                // null.
                MapControlsLeftBar?.SetPoiLiveViewActive(_poiLiveViewWindow != null);
                MapControlsLeftBar?.SetRoutingOverlaysActive(SindRoutingOverlaysSichtbar);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"ApplyMapControlsState failed: {ex}");
            }
        }

        /// <summary>
        /// Passt die Leisten bei Groessen- und Sichtbarkeitsaenderungen der Karte
        /// und der oberen Overlay-Leiste an. Wird nur einmal verdrahtet.
        /// </summary>
        private void VerdrahteKartenhoehe()
        {
            // The handlers below are anonymous and cannot be detached, so this flag keeps them
            // from being added a second time.
            if (_kartenhoeheVerdrahtet || MapControl == null)
            {
                return;
            }
            _kartenhoeheVerdrahtet = true;

            // Only changes to Bounds react. Other property changes on the map control are ignored.
            MapControl.PropertyChanged += (_, e) =>
            {
                if (e.Property == BoundsProperty)
                {
                    AktualisiereLeistenNachHoehe();
                }
            };
            if (MapTopOverlayStack is { } kopfzeile)
            {
                // The top overlay also reacts to visibility, because hiding it changes the top
                // margin even when its bounds stay the same.
                kopfzeile.PropertyChanged += (_, e) =>
                {
                    if (e.Property == BoundsProperty || e.Property == IsVisibleProperty)
                    {
                        AktualisiereLeistenNachHoehe();
                    }
                };
            }
            // One pass runs immediately, so the bars are correct without waiting for the first
            // size change.
            AktualisiereLeistenNachHoehe();
        }

        /// <summary>
        /// Passt die Leisten an die Kartenhoehe an und setzt sie unter die
        /// obere Overlay-Leiste.
        /// </summary>
        private void AktualisiereLeistenNachHoehe()
        {
            if (!AufDemUiFaden.Sicher(AktualisiereLeistenNachHoehe))
            {
                return;
            }
            try
            {
                double hoehe = MapControl?.Bounds.Height ?? 0;
                // Before layout the height is 0, and the method returns without touching margins
                // or flags.
                if (hoehe <= 0)
                {
                    return;
                }
                // The right bar switches to narrow mode below SchieberAbHoehe, and the view model
                // flag is set from LeistenAbHoehe.
                MapControlsRightBar?.SetzeSchmalenModus(hoehe < SchieberAbHoehe);
                if (_vm != null)
                {
                    _vm.IstKarteHochGenugFuerLeisten = hoehe >= LeistenAbHoehe;
                }

                if (_vm != null)
                {
                    // The combined info area is allowed only when the map is at least 1080 units
                    // high.
                    _vm.IstKarteHochGenugFuerSammelinfo = hoehe >= 1080;
                }

                var stapel = MapTopOverlayStack;
                // The bars sit 8 units below a visible, laid-out top overlay, or 8 units from the
                // top otherwise. For example, an overlay 40 high gives a top margin of 48.
                double top = stapel is { IsVisible: true, Bounds.Height: > 0 }
                    ? stapel.Bounds.Height + 8
                    : 8;
                if (MapControlsLeftBar != null)
                {
                    // Only the top margin is replaced. The left, right and bottom margins are
                    // kept.
                    var left = MapControlsLeftBar.Margin;
                    MapControlsLeftBar.Margin = new Avalonia.Thickness(left.Left, top, left.Right, left.Bottom);
                }
                if (MapControlsRightBar != null)
                {
                    var m = MapControlsRightBar.Margin;
                    MapControlsRightBar.Margin = new Avalonia.Thickness(m.Left, top, m.Right, m.Bottom);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"Leisten nach Kartenhoehe anpassen fehlgeschlagen: {ex.Message}");
            }
        }

        /// <summary>
        /// Zieht Zoomregler und Kartenausrichtung nach jeder Aenderung des Viewports nach.
        /// </summary>
        private void OnMapControlViewportChanged(object? sender, EventArgs e)
        {
            if (!AufDemUiFaden.Sicher(() => OnMapControlViewportChanged(sender, e)))
            {
                return;
            }
            try
            {
                SyncZoomSliderFromMap();

                // The heading is pushed on only when it changed by more than 0.01. The bar
                // receives the negated angle, while the view model receives the map's own
                // rotation.
                double heading = MapControl.Map.Navigator.Viewport.Rotation;
                if (Math.Abs(heading - _mapHeadingDegrees) > 0.01)
                {
                    _mapHeadingDegrees = heading;
                    MapControlsRightBar?.SetHeading(-heading);
                    if (_vm != null)
                    {
                        _vm.MapHeading = heading;
                    }
                }
            }
            catch
            {
            }
        }

        private static double ZoomLevelFromResolution(double resolution)
        {
            // Zoom is the base-2 logarithm of the constant divided by the resolution. A resolution
            // of the constant divided by 1024 gives 10, and each halving of the resolution adds 1.
            // A resolution of 0 or less gives 0.
            return resolution > 0
                ? Math.Log(156543.03392804097 / resolution, 2)
                : 0.0;
        }

        private void SyncZoomSliderFromMap()
        {
            double resolution = MapControl.Map.Navigator.Viewport.Resolution;
            // A resolution that is not positive would make the logarithm meaningless, so the
            // slider is left unchanged.
            if (resolution <= 0)
            {
                return;
            }

            MapControlsRightBar?.SetZoomLevelFromMap(ZoomLevelFromResolution(resolution));
        }
        #endregion

    }
}
