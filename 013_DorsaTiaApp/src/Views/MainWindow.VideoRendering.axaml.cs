/*
 * Adds vehicle header actions, route searches and video support to the main window. During a video
 * render the map is watched and driven. BeginneKachelwache counts tile load errors in
 * _videoKachelFehler, which WarteAufKacheln drains on every check. VerbergeKartennadeln hides
 * layers. BeginneVerfolgung saves the view and moves the camera, and FolgeFahrzeug follows the
 * vehicle. ZieheGueltigesBildAb grabs frames and retries blank ones. Each begin or hide method
 * saves state in fields, and its partner (BeendeKachelwache, ZeigeKartennadelnWieder,
 * BeendeVerfolgung) puts that state back and clears the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Fetcher;
using Mapsui.Layers;
using Mapsui.Logging;
using Mapsui.Projections;
using Mapsui.Tiling.Layers;
using SkiaSharp;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.Services.Video;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Garage;
using DorsaTia.App.ViewModels.Video;
using DorsaTia.App.Views.Garage;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Video;

namespace DorsaTia.App.Views;

    public partial class MainWindow
{
        // ─── Fahrzeug-Popup vom Karten-Header ────────────────────────────────

        /// <summary>Öffnet die Fahrzeugauswahl als Dialog vor der Karte.</summary>
        private void OnOpenVehicleSelectorClick(object? sender, RoutedEventArgs e)
        {
            // Without a garage there is nothing to choose from, so the click does nothing.
            if (_vm?.Garage == null) return;
            try
            {
                var popup = new VehicleSelectorPopup(_vm.Garage);
                // The popup does not open the garage itself; it raises OpenGarageRequested, and
                // this window opens it.
                popup.OpenGarageRequested += (_, _) => OpenGarageWindow();
                // The header is refreshed when the popup closes, because ShowDialog is not awaited
                // here and the handler returns at once.
                popup.Closed += (_, _) => _vm?.RefreshVehicleDisplay();
                popup.ShowDialog(this);
            }
            catch (Exception ex) { DebugLog.Write("OnOpenVehicleSelectorClick failed: " + ex); }
        }

        /// <summary>„✏“-Stift vor dem Schild: das aktive Fahrzeug regulär bearbeiten.</summary>
        private async void OnEditCurrentVehicleClick(object? sender, RoutedEventArgs e)
        {
            var garage = _vm?.Garage;
            var current = garage?.SelectedVehicle;
            // With no active vehicle there is nothing to edit, so the click falls back to the
            // vehicle selector.
            if (garage == null || current == null) { OnOpenVehicleSelectorClick(sender, e); return; }
            try
            {
                // The edit view model gets the active vehicle and the routing profiles to offer.
                var editVm = new DorsaTia.App.ViewModels.Garage.VehicleEditViewModel(current, _vm.Routing.Profiles);
                var window = new DorsaTia.App.Views.Garage.VehicleEditWindow { DataContext = editVm };
                // Only a confirmed dialog (true) changes anything. Apply runs before Save so the
                // saved vehicle carries the edits, and a cancel leaves the vehicle untouched.
                if (await window.ShowDialog<bool>(this))
                {
                    editVm.Apply();
                    garage.Save(current);
                    _vm.RefreshVehicleDisplay();
                }
            }
            catch (Exception ex) { DebugLog.Write("OnEditCurrentVehicleClick failed: " + ex); }
        }

        /// <summary>Wechselt zum nächsten Fahrzeug der Garage.</summary>
        private void OnNextVehicleClick(object? sender, RoutedEventArgs e)
            => _vm?.NextVehicleCommand.Execute(null);

        /// <summary>Wechselt zum vorigen Fahrzeug der Garage.</summary>
        private void OnPreviousVehicleClick(object? sender, RoutedEventArgs e)
            => _vm?.PreviousVehicleCommand.Execute(null);

        /// <summary>
        /// These three async void handlers only forward to RunAlongRouteSearchAsync, where
        /// exceptions are caught and shown rather than escaping an async void method.
        /// </summary>
        private async void OnFindGasStationsAlongRouteClick(object? sender, RoutedEventArgs e)
            => await RunAlongRouteSearchAsync(AlongRouteSearchKind.GasStations);

        private async void OnFindChargingStationsAlongRouteClick(object? sender, RoutedEventArgs e)
            => await RunAlongRouteSearchAsync(AlongRouteSearchKind.ChargingStations);

        private async void OnFindSpeedCamerasAlongRouteClick(object? sender, RoutedEventArgs e)
            => await RunAlongRouteSearchAsync(AlongRouteSearchKind.SpeedCameras);

        private async Task RunAlongRouteSearchAsync(AlongRouteSearchKind kind)
        {
            if (_vm == null) return;
            try
            {
                await _vm.RunAlongRouteSearchAsync(kind);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"RunAlongRouteSearchAsync({kind}) failed: {ex}");
                // The exception message is shown in a modal error box owned by this window.
                await MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Veh_GarageTitle"], MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Verdrahtet die Connected-Routes-Hooks, sobald das ViewModel bereitsteht. Idempotent.
        /// </summary>
        public void WireConnectedRoutesHooks()
        {
            // _connectedRoutesWired is set only after a view model exists, so an early call before
            // DataContext is set can be repeated later and still wire the hook.
            if (_connectedRoutesWired) return;
            // ??= keeps a view model that is already assigned and only falls back to DataContext.
            _vm ??= DataContext as MainWindowViewModel;
            if (_vm == null) return;
            _connectedRoutesWired = true;
            try
            {
                // The view model asks its yes/no questions through this delegate, which shows a
                // modal confirm box with the given question and title.
                _vm.ConnectedRoutesConfirmHandler = (frage, titel)
                    => MessageBox.ConfirmAsync(this, frage, titel, MessageBoxIcon.Question);
            }
            catch (Exception ex) { DebugLog.Write("WireConnectedRoutesHooks failed: " + ex); }
        }

        // ─── Verbundene Routen: Deckkraft je nach Zustand ─────────────────────

        /// <summary>
        /// Routen mit Quell-Route zeichnen halbtransparent, solange verbundene Routen
        /// gezeigt werden; der aktive Eintrag immer voll.
        /// </summary>
        private float VerbundeneRoutenDeckkraft(RouteItemViewModel item, bool isCurrent)
            => isCurrent || item.SourceRoute == null || _vm?.ZeigtVerbundeneRouten != true
                ? 1f : 0.5f;

        // ─── Video: Kachelwache ──────────────────────────────────────────────

        /// <summary>
        /// Zählt Kachel-Ladefehler aller Kachelebenen über DataChanged mit und leitet
        /// Mapsui-Fehler und -Warnungen ins Protokoll weiter.
        /// </summary>
        private void BeginneKachelwache()
        {
            // Ending first removes earlier subscriptions and, if a watch was running, restores the
            // earlier logger, so a repeated start neither double-counts errors nor wraps its own
            // logger.
            BeendeKachelwache();
            _videoKachelFehler = 0;
            _videoLeerBilder = 0;
            _videoLetzterKachelFehler = null;
            // The time limit comes from the environment variable, parsed by LimitAusUmgebung; the
            // limit in use is logged below in milliseconds.
            _videoKachelWaechter = new KachelWaechter(
                KachelWaechter.LimitAusUmgebung(Environment.GetEnvironmentVariable("TDMAC_VIDEO_KACHEL_LIMIT_MS")));
            // Only tile layers present now are subscribed; tile layers added later are not
            // counted.
            foreach (var ebene in MapControl.Map.Layers.OfType<TileLayer>())
            {
                DataChangedEventHandler abo = (_, e) =>
                {
                    // Cancelled fetches are not treated as load errors.
                    if (e.Error == null || e.Error is OperationCanceledException) return;
                    // The counter is changed atomically because WarteAufKacheln reads and resets
                    // it with Interlocked.Exchange.
                    Interlocked.Increment(ref _videoKachelFehler);
                    _videoLetzterKachelFehler = e.LayerName + ": " + e.Error.Message;
                    DebugLog.Write("[Video] Kachel-Ladefehler " + e.LayerName + ": " + e.Error.Message);
                };
                ebene.DataChanged += abo;
                // The exact delegate is kept with its layer so BeendeKachelwache can unsubscribe
                // it.
                _videoKachelAbos.Add((ebene, abo));
            }
            // The earlier Mapsui log delegate is kept so it can be restored later, and the wrapper
            // still forwards every message to it.
            _videoAlterLogger = Logger.LogDelegate;
            Logger.LogDelegate = (stufe, text, ex) =>
            {
                // Only Warning and levels with lower enum values are copied to the debug log.
                if (stufe <= Mapsui.Logging.LogLevel.Warning)
                    DebugLog.Write($"[Video] Mapsui {stufe}: {text} {ex?.GetType().Name}: {ex?.Message}");
                _videoAlterLogger?.Invoke(stufe, text, ex);
            };
            DebugLog.Write($"[Video] Kachelwache: {_videoKachelAbos.Count} Ebenen, Limit {_videoKachelWaechter.Limit.TotalMilliseconds} ms");
        }

        private void BeendeKachelwache()
        {
            foreach (var (ebene, abo) in _videoKachelAbos)
                ebene.DataChanged -= abo;
            _videoKachelAbos.Clear();
            // _videoKachelWaechter doubles as the flag for a running watch, so ending without a
            // start leaves the Mapsui logger as it is.
            if (_videoKachelWaechter != null)
            {
                Logger.LogDelegate = _videoAlterLogger;
                DebugLog.Write($"[Video] Leere Kartenbilder neu gezogen: {_videoLeerBilder}");
            }
            _videoKachelWaechter = null;
        }

        /// <summary>True, solange eine sichtbare Kachelebene lädt oder Kacheln des Ausschnitts fehlen.</summary>
        private bool KachelnLaden()
        {
            var ansicht = MapControl.Map.Navigator.Viewport;
            var ausschnitt = ansicht.ToExtent();
            foreach (var ebene in MapControl.Map.Layers)
            {
                // Disabled layers and layers that are not tile layers never hold up a frame.
                if (ebene is not TileLayer kacheln || !kacheln.Enabled) continue;
                // A busy layer is still fetching, so the tiles count as still loading.
                if (ebene.Busy) return true;
                // Missing tiles only count for visible layers; a layer with opacity 0 cannot
                // change the picture.
                if (kacheln.Opacity > 0 && ausschnitt != null
                    && FehlendeKacheln(kacheln, ausschnitt, ansicht.Resolution) > 0)
                    return true;
            }
            return false;
        }

        /// <summary>Zählt die Kacheln des Ausschnitts, die noch nicht im Speicher der Ebene liegen.</summary>
        private static int FehlendeKacheln(TileLayer ebene, MRect ausschnitt, double aufloesung)
        {
            try
            {
                // The layer's tile cache is read through the reflected SpeicherEigenschaft. If it
                // is not a MemoryCache of features, the result is 0, and waiting then rests on
                // Busy alone.
                if (SpeicherEigenschaft?.GetValue(ebene) is not BruTile.Cache.MemoryCache<IFeature> speicher) return 0;
                var schema = ebene.TileSource.Schema;
                // The tile level used is the schema level nearest to the viewport resolution, the
                // one the layer would draw at.
                var stufe = BruTile.Utilities.GetNearestLevel(schema.Resolutions, aufloesung);
                var bereich = new BruTile.Extent(ausschnitt.MinX, ausschnitt.MinY, ausschnitt.MaxX, ausschnitt.MaxY);
                // Every tile of the viewport extent at that level with no cache entry counts as
                // missing.
                return schema.GetTileInfos(bereich, stufe).Count(i => speicher.Find(i.Index) == null);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Video] Kachelzaehlung nicht moeglich (" + ebene.Name + "): " + ex.Message);
                // A failure counts as nothing missing, so a counting problem never blocks the
                // render.
                return 0;
            }
        }

        /// <summary>
        /// Wartet, bis die Kacheln geladen sind, fordert nach Ladefehlern neu an und bricht bei
        /// endgültigem Fehler oder Zeitüberschreitung mit <see cref="VideoKachelFehler"/> ab.
        /// </summary>
        private async Task WarteAufKacheln(CancellationToken abbruch, bool datenNeuAnfordern)
        {
            // Without a running watch, a watcher with no limit from the environment is used.
            var waechter = _videoKachelWaechter ?? new KachelWaechter(null);
            // With datenNeuAnfordern the map fetches data again as well; otherwise only the
            // graphics are redrawn.
            if (datenNeuAnfordern)
                MapControl.Refresh(ChangeType.Continuous);
            else
                MapControl.RefreshGraphics();
            // NeuesBild marks the start of this frame's wait at the current time.
            waechter.NeuesBild(DateTime.UtcNow);
            // The short pause gives the refresh a moment to start fetching before the first check.
            await Task.Delay(35, abbruch);
            var runden = 0;
            while (true)
            {
                // Exchange reads and resets the counter in one step, so each load error reaches
                // the watcher in exactly one check.
                var fehler = Interlocked.Exchange(ref _videoKachelFehler, 0);
                switch (waechter.Messung(KachelnLaden(), fehler, DateTime.UtcNow))
                {
                    case KachelLage.Fertig:
                        MapControl.RefreshGraphics();
                        return;
                    // After a load error the data is requested again, followed by a longer 250 ms
                    // pause before the next check.
                    case KachelLage.Neuladen:
                        DebugLog.Write("[Video] Kacheln werden nach einem Ladefehler neu angefordert.");
                        MapControl.Refresh(ChangeType.Continuous);
                        await Task.Delay(250, abbruch);
                        continue;
                    case KachelLage.Ladefehler:
                        // The message carries the last recorded layer error, or an empty string if
                        // none was recorded.
                        throw new VideoKachelFehler(string.Format(Loc.Instance["Vab_Error_TilesFailed"], _videoLetzterKachelFehler ?? string.Empty));
                    case KachelLage.Zeitueberschreitung:
                        // The limit is rounded up to whole seconds. For example, 2.5 s gives 3 and
                        // the plural text, while 0.8 s gives 1 and the singular text.
                        var sekunden = (int)Math.Ceiling(waechter.Limit.TotalSeconds);
                        throw new VideoKachelFehler(sekunden <= 1
                            ? Loc.Instance["Vab_Error_TilesTimeoutOne"]
                            : string.Format(Loc.Instance["Vab_Error_TilesTimeout"], sekunden));
                }
                // On every 25th check without a result, about every half second at 20 ms pauses,
                // the data is requested again.
                if (++runden % 25 == 0)
                    MapControl.Refresh(ChangeType.Continuous);
                // Cancellation through abbruch ends the wait with an exception from Task.Delay.
                await Task.Delay(20, abbruch);
            }
        }

        // ─── Kartenbild ──────────────────────────────────────────────────────

        /// <summary>Zieht das Kartenbild ab und zeichnet bis zu zwanzigmal neu, solange es leer ist.</summary>
        private async Task<SKBitmap?> ZieheGueltigesBildAb(int breite, int hoehe, CancellationToken abbruch)
        {
            // There are at most 20 tries with 50 ms pauses, so a blank map is given about one
            // second plus capture time.
            for (var versuch = 0; versuch < 20; versuch++)
            {
                var bild = ZieheBildAb(breite, hoehe);
                // A null capture is passed back unchanged; only a real bitmap is checked for
                // blankness, and the caller owns the returned bitmap.
                if (bild == null || !KarteLeer(bild)) return bild;
                // The blank bitmap is disposed before the next try so it is not leaked.
                bild.Dispose();
                // _videoLeerBilder rises once per blank frame, not once per try; BeendeKachelwache
                // reports the total.
                if (versuch == 0)
                    DebugLog.Write($"[Video] Kartenbild leer — wird neu gezeichnet (bisher {++_videoLeerBilder} Bilder).");
                MapControl.RefreshGraphics();
                await Task.Delay(50, abbruch);
            }
            // After 20 blank captures, the tiles-failed error is raised with an empty detail.
            throw new VideoKachelFehler(string.Format(Loc.Instance["Vab_Error_TilesFailed"], string.Empty));
        }

        /// <summary>Zeichnet die Karte direkt über den Renderer in ein Bild; null bei Fehler.</summary>
        private SKBitmap? KarteDirekt(int breite, int hoehe)
        {
            try
            {
                var karte = MapControl.Map;
                // The bitmap is premultiplied 32-bit BGRA.
                var bild = new SKBitmap(new SKImageInfo(breite, hoehe, SKColorType.Bgra8888, SKAlphaType.Premul));
                using (var leinwand = new SKCanvas(bild))
                {
                    // The canvas is cleared to white first, then the renderer draws viewport,
                    // layers and widgets with the map's own back color.
                    leinwand.Clear(SKColors.White);
                    MapControl.Renderer.Render(leinwand, karte.Navigator.Viewport, karte.Layers, karte.Widgets, karte.RenderService, karte.BackColor);
                }
                return bild;
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Video] Karte direkt zeichnen fehlgeschlagen, Abzug ueber das Steuerelement: " + ex.Message);
                // A null result tells the caller to capture from the control instead, as the log
                // line says.
                return null;
            }
        }

        /// <summary>
        /// Tastet die oberen sechs Zehntel des Bildes ab; leer ist es, wenn mindestens 97 %
        /// der Stichproben transparent oder schwarz sind.
        /// </summary>
        internal static bool KarteLeer(SKBitmap bild)
        {
            var leer = 0;
            var gesamt = 0;
            // For example, an 800×600 bitmap gives a step of 20 px across and 360/25 = 14 px down.
            // Rows 0 to 350 make 26 rows of 40 samples, 1040 in all, so at least 1009 empty
            // samples mark it blank.
            var schrittX = Math.Max(1, bild.Width / 40);
            var schrittY = Math.Max(1, bild.Height * 6 / 10 / 25);
            for (var y = 0; y < bild.Height * 6 / 10; y += schrittY)
            {
                for (var x = 0; x < bild.Width; x += schrittX)
                {
                    var farbe = bild.GetPixel(x, y);
                    gesamt++;
                    // && binds tighter than ||, so a sample is empty if it is nearly transparent,
                    // or if all three color channels are nearly black.
                    if (farbe.Alpha < 8 || farbe.Red < 8 && farbe.Green < 8 && farbe.Blue < 8)
                        leer++;
                }
            }
            // A bitmap too small to give any samples is never called empty.
            return gesamt > 0 && leer >= gesamt * 0.97;
        }

        // ─── Ebenen, die das Video nicht zeigt ───────────────────────────────

        /// <summary>
        /// Blendet die Ebenen aus <see cref="VideoOhneEbenen"/> aus, merkt sich ihren vorigen
        /// Zustand und blendet auch später hinzukommende Ebenen dieser Namen aus.
        /// </summary>
        private void VerbergeKartennadeln()
        {
            // ??= keeps the first snapshot, so a second call does not record layers that are
            // already hidden as switched off. Several layers with one name give true if any of
            // them was enabled.
            _videoEbenenVorher ??= MapControl.Map.Layers
                .Where(l => l.Name != null && VideoOhneEbenen.Contains(l.Name))
                .GroupBy(l => l.Name)
                .ToDictionary(g => g.Key, g => g.Any(l => l.Enabled));
            if (_videoEbenenWache == null)
            {
                // The watcher is created only once and hides matching layers added while the video
                // runs.
                _videoEbenenWache = (_, e) =>
                {
                    foreach (var ebene in e.AddedLayers ?? Enumerable.Empty<ILayer>())
                    {
                        if (ebene.Name != null && VideoOhneEbenen.Contains(ebene.Name))
                            ebene.Enabled = false;
                    }
                };
                MapControl.Map.Layers.Changed += _videoEbenenWache;
            }
            foreach (var ebene in MapControl.Map.Layers)
            {
                if (ebene.Name != null && VideoOhneEbenen.Contains(ebene.Name) && ebene.Enabled)
                    ebene.Enabled = false;
            }
        }

        /// <summary>Stellt die ausgeblendeten Ebenen wieder her; unbekannte werden eingeschaltet.</summary>
        private void ZeigeKartennadelnWieder()
        {
            // Unsubscribing first stops later additions from being hidden once the video is over.
            if (_videoEbenenWache != null)
                MapControl.Map.Layers.Changed -= _videoEbenenWache;
            _videoEbenenWache = null;
            if (_videoEbenenVorher == null) return;
            foreach (var ebene in MapControl.Map.Layers)
            {
                if (ebene.Name != null && VideoOhneEbenen.Contains(ebene.Name))
                    ebene.Enabled = !_videoEbenenVorher.TryGetValue(ebene.Name, out var warAn) || warAn;
            }
            // Clearing the snapshot makes the next VerbergeKartennadeln take a fresh one.
            _videoEbenenVorher = null;
        }

        // ─── Kamera folgt dem Fahrzeug ───────────────────────────────────────

        /// <summary>Merkt sich den Ausschnitt und zoomt auf den Start mit der gewünschten kurzen Kante.</summary>
        private void BeginneVerfolgung(GeoLocation start, double kurzeKanteKm, FolgeAblauf plan)
        {
            // The start point is converted from longitude and latitude to spherical Mercator
            // metres, the map's coordinate system here.
            var (x, y) = SphericalMercator.FromLonLat(start.Longitude, start.Latitude);
            var ansicht = MapControl.Map.Navigator.Viewport;
            // The current center and resolution are saved for BeendeVerfolgung to restore.
            _videoAnsichtVorher = (new MPoint(ansicht.CenterX, ansicht.CenterY), ansicht.Resolution);
            MapControl.Map.Navigator.CenterOnAndZoomTo(new MPoint(x, y),
                AufloesungFuerKante(kurzeKanteKm, Math.Min(ansicht.Width, ansicht.Height), start.Latitude));
            _videoKameraBilder = 0;
            DebugLog.Write($"[Video] Fahrzeug verfolgen: kurze Kante {kurzeKanteKm:F0} km, Aufloesung {MapControl.Map.Navigator.Viewport.Resolution:F1} m/px, {plan.Bilder.Count} Bilder, {plan.KmJeBild * 1000d:F0} m je Bild, Kamera-Zeitkonstante {plan.ZeitkonstanteSek:F2} s");
        }

        /// <summary>Kurze Kante des aktuellen Ausschnitts in km, null ohne gültige Ansicht.</summary>
        private double? KurzeKanteKmJetzt()
        {
            var ansicht = MapControl.Map.Navigator.Viewport;
            if (ansicht.Width <= 0 || ansicht.Height <= 0 || ansicht.Resolution <= 0) return null;
            var (_, breitengrad) = SphericalMercator.ToLonLat(ansicht.CenterX, ansicht.CenterY);
            // This reverses AufloesungFuerKante. For example, 600 px at 50 m/px and latitude 60°
            // (cos 0.5) gives 600 × 50 × 0.5 / 1000 = 15 km.
            return Math.Min(ansicht.Width, ansicht.Height) * ansicht.Resolution * Math.Cos(breitengrad * Math.PI / 180) / 1000d;
        }

        /// <summary>
        /// Zeichnet die Spur bis zum aktuellen Bild und führt die Kamera nach. False, wenn
        /// die Kamera schon auf dem Ziel steht.
        /// </summary>
        private bool FolgeFahrzeug(FolgeBild bild, IReadOnlyList<GeoLocation> segmentPunkte, Mapsui.Styles.Color farbe, double breite, float deckkraft, string nadel)
        {
            var bisher = new List<GeoLocation>(bild.BisIndex + 1);
            // Points up to BisIndex are copied, capped at the list length, so an index past the
            // end draws the whole segment.
            for (var i = 0; i <= bild.BisIndex && i < segmentPunkte.Count; i++)
                bisher.Add(segmentPunkte[i]);
            // Without animation layers no track is drawn, but the camera below still moves.
            _animationLayers?.AdvanceBis(bild.Segment, bisher, bild.Spitze, farbe, breite, deckkraft, nadel);
            var ansicht = MapControl.Map.Navigator.Viewport;
            // The camera counts as arrived within 5 % of a pixel; at 20 m/px that is 1 m on each
            // axis.
            if (Math.Abs(bild.KameraX - ansicht.CenterX) < ansicht.Resolution * 0.05
                && Math.Abs(bild.KameraY - ansicht.CenterY) < ansicht.Resolution * 0.05)
                return false;
            MapControl.Map.Navigator.CenterOn(new MPoint(bild.KameraX, bild.KameraY));
            // The first frame and then every 200th (1, 201, 401 and so on) are logged.
            if (++_videoKameraBilder % 200 == 1)
            {
                var jetzt = MapControl.Map.Navigator.Viewport;
                DebugLog.Write($"[Video] Kamera Bild {_videoKameraBilder}: Fahrzeug {bild.X:F0}/{bild.Y:F0}, Kamera {bild.KameraX:F0}/{bild.KameraY:F0}, Karte {jetzt.CenterX:F0}/{jetzt.CenterY:F0}, Res {jetzt.Resolution:F1}");
            }
            return true;
        }

        /// <summary>Stellt den vor dem Video gemerkten Ausschnitt wieder her.</summary>
        private void BeendeVerfolgung()
        {
            if (_videoAnsichtVorher is { } vorher)
            {
                try
                {
                    // A failure while restoring the view is only logged, and the saved view is
                    // cleared either way.
                    MapControl.Map.Navigator.CenterOnAndZoomTo(vorher.Item1, vorher.Item2);
                }
                catch (Exception ex)
                {
                    DebugLog.Write("[Video] Ausschnitt nicht wiederherstellbar: " + ex.Message);
                }
            }
            _videoAnsichtVorher = null;
        }

        /// <summary>Mercator-Auflösung, bei der <paramref name="kantePx"/> Pixel am Breitengrad <paramref name="kanteKm"/> km zeigen.</summary>
        internal static double AufloesungFuerKante(double kanteKm, double kantePx, double breitengrad)
            => kanteKm * 1000d / Math.Max(1d, kantePx) / Math.Max(0.05, Math.Cos(breitengrad * Math.PI / 180));

        // ─── Zeit und Bilder des Videos ──────────────────────────────────────

        private static VideoZeitQuelle VideoZeitquelle(RouteItemViewModel item)
        {
            Func<double, double, TimeZoneInfo?>? zone = null;
            // Time zones are resolved only when the time zone display is enabled.
            if (TrackTimeZoneDisplay.IsEnabled)
                zone = TrackTimeZoneHelper.TryResolveZone;
            // A speed estimate from curviness is used only for items with a source route at least
            // 0.1 km long; everything else gets 0.
            var tempo = item.SourceRoute != null && item.DistanceKm >= 0.1
                ? RouteMetrics.AverageSpeedFromCurviness(item.Curviness)
                : 0d;
            return new VideoZeitQuelle(zone, tempo);
        }

        private string VideoBilderSchluessel(RouteItemViewModel item, IReadOnlyList<IReadOnlyList<VideoPunkt>> segmente)
        {
            // All segments are flattened into one point list, so the key covers the whole video
            // path.
            var punkte = segmente.SelectMany(s => s).Select(p => p.AlsGeo()).ToList();
            GpxTrackOrRoute? quelle = item.SourceRoute;
            // A source route takes precedence over a source track.
            quelle ??= item.SourceTrack;
            // The context is stored in a field because VideoBilderKontextAnhaengen hands it on
            // later. Without an earlier call here, no context is attached.
            _videoBilderKontext = BilderKennung.Fuer(quelle, item.Name, punkte);
            return _videoBilderKontext.ListenSchluessel;
        }

        private IReadOnlyList<int> VideoBilderKontextAnhaengen(VideoOptionsViewModel optionen, IReadOnlyList<IReadOnlyList<VideoPunkt>> segmente)
        {
            var anfaenge = VideoSegmentAnfaenge(segmente);
            optionen.SegmentAnfaenge = anfaenge;
            if (_videoBilderKontext != null)
                optionen.BilderKontextSetzen(_videoBilderKontext);
            return anfaenge;
        }

        /// <summary>Punktindex, an dem jedes Segment nach dem ersten beginnt.</summary>
        private static IReadOnlyList<int> VideoSegmentAnfaenge(IReadOnlyList<IReadOnlyList<VideoPunkt>> segmente)
        {
            // For example, segments of 10, 5 and 7 points give starts [10, 15]; a single segment
            // gives an empty list.
            var anfaenge = new List<int>();
            var summe = 0;
            for (var i = 0; i < segmente.Count; i++)
            {
                if (i > 0) anfaenge.Add(summe);
                summe += segmente[i].Count;
            }
            return anfaenge;
        }

        // ─── Verdrahtung ─────────────────────────────────────────────────────

        private void WireVideoRenderHooks()
        {
            if (_vm == null) return;
            // The task from ToggleVideoAsync is discarded, so the event handler does not wait for
            // it.
            _vm.RenderVideoRequested += () => ToggleVideoAsync();
            _vm.StopRenderVideoRequested += BrichVideoAb;
            // Each listed property change calls MeldeVideoKommando. The names are plain strings,
            // so they must match the view model's property names exactly.
            _vm.PropertyChanged += (_, e) =>
            {
                switch (e.PropertyName)
                {
                    case "CurrentItem":
                    case "IsEditorOpen":
                    case "IsSettingsVisible":
                    case "IsAnimationActive":
                    case "IsDatabaseViewActive":
                    case "IsStreetViewActive":
                    case "IsSharingActive":
                        _vm.MeldeVideoKommando();
                        break;
                }
            };
            // A changed selection in the track list or the route list also calls
            // MeldeVideoKommando.
            _vm.TrackList.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "SelectedItem") _vm.MeldeVideoKommando();
            };
            _vm.RoutesList.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "SelectedItem") _vm.MeldeVideoKommando();
            };
            // Closing the window aborts any running video.
            Closing += (_, _) => BrichVideoAb();
            // handledEventsToo is true, so pointer releases reach this handler even after the map
            // control has handled them.
            MapControl.AddHandler(InputElement.PointerReleasedEvent, OnMapPointerReleasedDuringVideo, RoutingStrategies.Bubble, true);
            Activated += (_, _) => _vm?.MeldeVideoKommando();
        }

        private void OnMapPopupStopVideoClick(object? sender, RoutedEventArgs e)
        {
            HideMapClickPopup();
            // The click is marked handled before aborting so it does not go on to the map beneath
            // the popup.
            e.Handled = true;
            BrichVideoAb();
        }

        /// <summary>Bricht ein laufendes Video per Esc ab; true, wenn eines lief.</summary>
        internal bool VideoPerEscAbbrechen()
        {
            // False tells the caller that Esc was not used up by a video.
            if (_vm?.IsRenderVideoActive != true) return false;
            BrichVideoAb();
            return true;
        }
    }
