/*
 * Renders the current track or route as a video file. After checking for ffmpeg and collecting
 * options in a dialog, it hides the controls and draws the line on the map frame by frame. Each
 * frame is captured from the map control and written as PNG files on a background task, and the
 * folder is then handed to the ffmpeg encoder. `_videoLauf` holds the running task so that a
 * second toggle cancels through `_videoCts`, and `_animationLayers` draws the growing line. A
 * layout snapshot taken before the run is restored in the finally block, however the run ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Input;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Projections;
using Mapsui.Styles;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.Services.Video;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.ViewModels.Video;
using DorsaTia.App.Views.Video;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Video;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Views;

public partial class MainWindow
{
    /// <summary>
    /// Reuses the ordinary map-click popup at the given screen point and logs whether the popup and
    /// its stop-video button ended up visible.
    /// </summary>
    private void ZeigeVideoStopPopup(Point bildschirmPunkt)
    {
        ShowMapClickPopup(bildschirmPunkt.X, bildschirmPunkt.Y);
        DebugLog.Write(
            $"[Video] Stopp-Popup: offen={MapClickPopup.IsVisible} " +
            $"Knopf={MapPopupStopVideoButton.IsVisible}");
    }

    private void BrichVideoAb()
    {
        // ObjectDisposedException is swallowed because the token source can be disposed in the
        // finally block of ErzeugeVideoAsync before the field is set to null.
        try { _videoCts?.Cancel(); } catch (ObjectDisposedException) { }
    }

    /// <summary>
    /// Acts as a toggle: while a run is unfinished, a call cancels that run instead of starting a
    /// second one.
    /// </summary>
    private async Task ToggleVideoAsync()
    {
        if (_vm is null) return;
        // Matches only a non-null task that has not completed.
        if (_videoLauf is { IsCompleted: false })
        {
            BrichVideoAb();
            return;
        }
        try
        {
            // The task is stored before it is awaited, so a call arriving during the run sees it
            // as running.
            _videoLauf = ErzeugeVideoAsync();
            await _videoLauf;
        }
        catch (Exception ex)
        {
            // Cancellation and tile errors are handled inside ErzeugeVideoAsync, so other
            // exceptions end up here and are shown in an error box.
            DebugLog.Write($"[Video] Lauf fehlgeschlagen: {ex}");
            await MessageBox.ShowAsync(this, ex.Message,
                Loc.Instance["Vid_Text_Error"], MessageBoxIcon.Error);
        }
        finally
        {
            // Cleared in finally, so the next call starts a new run even after a failure.
            _videoLauf = null;
        }
    }

    private async Task ErzeugeVideoAsync()
    {
        if (_vm is null) return;
        var item = _vm.CurrentItem;
        // Returns silently when nothing is selected or the item cannot be animated.
        if (item is null || !MainWindowViewModel.IstAnimierbar(item)) return;

        var ffmpeg = _vm.FfmpegPfad;
        if (ffmpeg is null)
        {
            // If the user declines the installation, the run stops; after an install, the cached
            // search is discarded so that FfmpegPfad is looked up again.
            if (!await FfmpegInstallation.FrageUndInstalliereAsync(this,
                Loc.Instance["Vid_Message_FfmpegNotFoundInstall"],
                Loc.Instance["Vid_Message_ComponentMissing"]))
                return;
            _vm.FfmpegSucheVerwerfen();
            ffmpeg = _vm.FfmpegPfad;
            if (ffmpeg is null)
            {
                await MessageBox.ShowAsync(this,
                    string.Format(Loc.Instance["Vid_Message_FfmpegMissing"], MainWindowViewModel.FfmpegZielordner),
                    Loc.Instance["Vid_Message_ComponentMissing"], MessageBoxIcon.Warning);
                return;
            }
            _vm.MeldeVideoKommando();
        }

        // Stops any running animation and clears markers so they do not show in the frames.
        StopAnimation(true);
        HideRangeMarker();
        UpdateElevationMarker(null);

        var segmente = VideoSegmente(item);
        // Only "mi", in any letter case, selects miles; every other unit counts as kilometres.
        var meilen = string.Equals(_vm.DistanceUnit, "mi", StringComparison.OrdinalIgnoreCase);

        var anzahl = segmente.Sum(s => s.Count);
        // Snapshot of map mode, info panel, sidebar and title bar, taken before anything changes;
        // both the dialog-cancel path and the finally block restore it.
        var vorher = new MainWindow.Layout(_vm.Map.SelectedMode, _vm.IsTrackOrRouteInfoVisible,
            _sidebarVisible, _titleBarHidden);

        var optionen = new VideoOptionsViewModel(_vm.VideoSettings, _vm.Map, _vm.Database,
            segmente.SelectMany(s => s).Select(p => p.AlsGeo()).ToList(), anzahl, item.DistanceKm, meilen,
            VideoBilderSchluessel(item, segmente), FahrzeugBilder());
        // Only POIs that have an image are passed to the options.
        optionen.KartenPois = _vm.PoisOnMap
            .Where(p => p.HasImage)
            .Select(p => p.Poi)
            .ToList();
        VideoBilderKontextAnhaengen(optionen, segmente);
        // Kurze Kante in der gerade gewaehlten Karteneinheit, nicht der gespeicherten
        optionen.KurzeKanteKmNutzer = KurzeKanteKmJetzt();
        var fenster = new VideoOptionsWindow { DataContext = optionen };
        await fenster.ShowDialog(this);
        // Ergebnis is false when the dialog was closed without confirming.
        if (!optionen.Ergebnis)
        {
            StelleLayoutWiederHer(vorher);
            return;
        }

        // A new token source for each run; BrichVideoAb cancels it.
        _videoCts = new CancellationTokenSource();
        var abbruch = _videoCts.Token;
        string? ergebnisDatei = null;
        var abgebrochen = false;
        string? kachelFehler = null;
        // Holds the pending PNG write; it starts as a completed task, so the first await in the
        // loop returns at once.
        var schreiben = Task.CompletedTask;

        try
        {
            _vm.IsRenderVideoActive = true;
            HideMapClickPopup();
            VerbergeBedienleisten();
            _vm.IsTrackOrRouteInfoVisible = optionen.IsTrackOrRouteInfoVisible;
            // Vollbild: Seitenleiste und Titelzeile ausblenden
            if (optionen.IsFullScreen)
            {
                SetSidebarVisible(false, false);
                SetTitleBarHidden(true, false);
            }

            if (!optionen.FollowVehicle)
            {
                // With manual bounds, points outside the current view are dropped and segments
                // left empty are removed; for example, 40 visible points of 100 keep just those
                // 40.
                if (!optionen.SetMapBoundsManually)
                    // Alles: Gesamtstrecke einpassen
                    FitMapToPoints(segmente.SelectMany(s => s)
                        .Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude)).ToList(), 0);
                else
                {
                    // Grenzen der Karte: im Bild sichtbare Stuecke behalten
                    var viewport = MapControl.Map!.Navigator.Viewport;
                    // The extent is in spherical-mercator coordinates, which is why each point is
                    // projected before Contains.
                    var ext = viewport.ToExtent();
                    segmente = segmente.Select(s => (IReadOnlyList<VideoPunkt>)s
                        .Where(p =>
                        {
                            var (ix, iy) = SphericalMercator.FromLonLat(p.Longitude, p.Latitude);
                            return ext.Contains(new MPoint(ix, iy));
                        })
                        .ToList()).Where(s => s.Count > 0).ToList();
                }
            }

            var einstellungen = _vm.VideoEinstellungenAusSettings();
            // Skip factor from the settings, default 5, passed through the validity check.
            var skip = Animationsschritte.GueltigerSkipFaktor(_vm.VideoSettings.Get("VideoAnimationSkipFactor", 5));
            var ablauf = VideoBildfolge.Planen(segmente, skip, VideoZeitquelle(item));
            // Returning here still runs the finally block, so the layout and overlays are
            // restored.
            if (ablauf.Bilder.Count == 0) return;

            // Mitgehende Kamera: die Karte folgt dem Fahrzeug; der Folgeplan
            // liefert die Bilder und ersetzt den Grundablauf
            FolgeAblauf? folge = null;
            if (optionen.FollowVehicle)
            {
                // The first remaining point is the camera's starting target.
                var ziel = segmente.SelectMany(s => s).FirstOrDefault();
                if (ziel is not null)
                {
                    var kurz = optionen.VerfolgenKurzeKanteKm;
                    // The follow frame count is derived from the base frame count, the total
                    // kilometres and the short edge chosen in the dialog.
                    var verfolgung = VideoFolgeplan.Bildzahl(ablauf.Bilder.Count, ablauf.GesamtKm, kurz);
                    folge = VideoFolgeplan.Planen(segmente, verfolgung, einstellungen.Bildrate,
                        kurz, VideoZeitquelle(item));
                    ablauf = folge.Basis;
                    BeginneVerfolgung(ziel.AlsGeo(), kurz, folge);
                }
            }
            // In follow mode, the follow plan's frame count replaces the base count.
            var bildzahl = folge?.Bilder.Count ?? ablauf.Bilder.Count;

            // Overlays wie bei der Animation ausblenden
            HideOverlayLayersForAnimation();
            VerbergeKartennadeln();
            _animationLayers = new TrackAnimationLayerManager(MapControl.Map!);
            _animationLayers.Begin();

            // Farbe, Breite und Deckkraft des Videos
            var farb = RouteColorPalette.GetColor(Math.Clamp(
                _vm.VideoSettings.Get("VideoOptionsLineColorIndex", 0), 0,
                RouteColorPalette.Colors.Length - 1));
            // Alpha is fixed at 255 and opacity is passed separately; the colour index is clamped
            // into the palette, so a stored 99 with 10 colours becomes 9.
            var farbe = new Color(farb.Item1, farb.Item2, farb.Item3, 255);
            var breite = _vm.VideoSettings.Get("VideoOptionsLineWidth", 3.0);
            var deckkraft = (float)_vm.VideoSettings.Get("VideoOptionsLineOpacity", 1.0);
            // A pin image is used only when pushpins are visible and a symbol is chosen; otherwise
            // null means no pin.
            var nadel = _vm.ArePushpinsVisible && !AnimationSymbols.IstKeinSymbol(_vm.AnimationSymbol)
                ? AnimationSymbols.BildQuelle(_vm.AnimationSymbol) : null;

            // Ueberlagerungen (Cockpit) einblenden und Cockpitbilder vorladen
            var cockpitOption = VideoSperren.CockpitOption(
                _vm.VideoSettings.Get<int>("CockpitWidthEnum", 0));
            ZeigeVideoUeberlagerungen(cockpitOption, meilen, ablauf);
            var bilder = VideoCockpitBilder.Planen(optionen, ablauf);
            // `_videoCockpit` can be null when no cockpit is shown, hence the null-conditional
            // call.
            _videoCockpit?.BilderVorladen(bilder.AllePfade);

            // Every file in the temp folder is deleted first; a file that cannot be deleted is
            // only logged and does not stop the run.
            var ordner = MainWindowViewModel.VideoTempOrdner;
            // Alte Frames raeumen, sonst haengen Reste ans neue Video
            foreach (var datei in Directory.EnumerateFiles(ordner))
            {
                try { File.Delete(datei); }
                catch (Exception ex) { DebugLog.Write($"[Video] Alte Datei bleibt liegen: {datei}: {ex.Message}"); }
            }
            // The result file is written into the same folder as the frames.
            ergebnisDatei = Path.Combine(ordner, VideoRegeln.VideoDateiname(item.Name));

            _vm.StatusText = Loc.Instance["Vid_Status_Recording"];
            // Paired with BeendeKachelwache in the finally block.
            BeginneKachelwache();
            // Waits for the map before its size is read, because that size becomes the frame size.
            await WarteAufKarte(abbruch);
            // Bildgroesse = Groesse der Karte
            var breitePx = (int)Math.Round(MapControl.Bounds.Width);
            var hoehePx = (int)Math.Round(MapControl.Bounds.Height);
            // A map narrower or lower than 16 pixels ends the run without encoding.
            if (breitePx < 16 || hoehePx < 16) return;

            // Counts PNG files rather than loop frames, because one frame can be written several
            // times.
            var dateiNr = 0;
            for (var i = 0; i < bildzahl; i++)
            {
                // Checked at the start of each frame; the exception lands in the
                // OperationCanceledException handler.
                abbruch.ThrowIfCancellationRequested();

                var folgeBild = false;
                CockpitWerte cockpit;
                if (folge is not null)
                {
                    var bild = folge.Bilder[i];
                    // Follow mode: the returned flag tells the tile wait whether this frame moved
                    // the camera.
                    folgeBild = FolgeFahrzeug(bild, ablauf.Plan.Segmente[bild.Segment],
                        farbe, breite, deckkraft, nadel);
                    cockpit = bild.Cockpit;
                }
                else
                {
                    var bild = ablauf.Bilder[i];
                    var seg = ablauf.Plan.Segmente[bild.Segment];
                    // Builds the segment prefix up to BisIndex, clamped to the segment length; a
                    // BisIndex of 4 gives 5 points.
                    var punkteBisher = new List<GeoLocation>(bild.BisIndex + 1);
                    for (var j = 0; j <= bild.BisIndex && j < seg.Count; j++) punkteBisher.Add(seg[j]);
                    _animationLayers.Advance(bild.Segment, punkteBisher, farbe, breite, deckkraft, nadel);
                    cockpit = bild.Cockpit;
                }

                // Cockpit values and pictures are updated only when a cockpit is shown.
                if (_videoCockpit is not null)  //- nur mit angezeigtem Cockpit
                {
                    _videoCockpit.Zeige(cockpit, meilen);
                    bilder.Zeige(_videoCockpit, cockpit.DistanzKm);
                }
                // Pins are hidden both before and after the tile wait so none appear in the
                // captured image.
                VerbergeKartennadeln();
                await WarteAufKacheln(abbruch, folgeBild);
                VerbergeKartennadeln();

                // A null image writes nothing for this frame and leaves the file numbering
                // unchanged.
                var bild2 = await ZieheGueltigesBildAb(breitePx, hoehePx, abbruch);
                if (bild2 is not null)
                {
                    // Example: 3 repetitions with dateiNr at 10 occupy file numbers 10 to 12, and
                    // the next frame starts at 13.
                    var wiederholungen = VideoRegeln.Wiederholungen(i, bildzahl, einstellungen);
                    var start = dateiNr;
                    dateiNr += wiederholungen;
                    // Waiting for the previous write keeps at most one write running beside the
                    // capture of the next frame.
                    await schreiben;

                    // start and wiederholungen are locals, so the lambda does not see later
                    // changes to dateiNr.
                    schreiben = Task.Run(() => SchreibePng(bild2, ordner, start, wiederholungen));
                }
            }

            // The last write must finish and cancellation is checked again before encoding starts.
            await schreiben;
            abbruch.ThrowIfCancellationRequested();

            // Eingeblendetes vor dem Kodieren wieder wegraeumen
            EntferneVideoUeberlagerungen();
            ProgressInfoManager.Current.Open(
                Loc.Instance["Vid_Progress_VideoProcessingActive"], 0, 100, 0, VideoFortschrittName);
            // The linked token lets either the video cancel or the progress dialog's cancel stop
            // ffmpeg.
            using var verbund = CancellationTokenSource.CreateLinkedTokenSource(
                abbruch, ProgressInfoManager.Current.Token);
            var statusFortschritt = new Progress<int>(p =>
                ProgressInfoManager.Current.Report(Loc.Instance["Vid_Progress_VideoProcessingActive"], p, VideoFortschrittName));
            // dateiNr is passed as the number of frame files written.
            var ergebnis = await FfmpegKodierer.KodiereAsync(ffmpeg, ordner, ergebnisDatei, einstellungen,
                dateiNr, statusFortschritt, verbund.Token);
            await ProgressInfoManager.Current.CloseAsync(VideoFortschrittName);
            if (!ergebnis.Erfolg)
            {
                await MessageBox.ShowAsync(this,
                    string.Format(Loc.Instance["Vid_Error_FfmpegFailed"], ergebnis.Meldung),
                    Loc.Instance["Vid_Text_Error"], MessageBoxIcon.Error);
                // A null result file makes the finally block delete the frames and keeps the
                // player from opening.
                ergebnisDatei = null;
            }
            else
            {
                // Frames erst nach erfolgreichem Kodieren loeschen
                foreach (var datei in Directory.EnumerateFiles(ordner, "frame_*.png"))
                    try { File.Delete(datei); } catch { }
            }
        }
        catch (OperationCanceledException)
        {
            // Covers a user cancel, cancellation from the progress dialog, and the per-frame
            // checks.
            abgebrochen = true;
            ergebnisDatei = null;
            DebugLog.Write("[Video] abgebrochen.");
        }
        catch (VideoKachelFehler ex)
        {
            // The message is kept and shown after cleanup, once the layout has been restored.
            kachelFehler = ex.Message;
            ergebnisDatei = null;
            DebugLog.Write($"[Video] Abbruch wegen Kacheln: {ex.Message}");
        }
        finally
        {
            // Cleanup runs on every exit path; each step is meant to undo something done before or
            // during the frame loop.
            BeendeKachelwache();
            BeendeVerfolgung();
            ZeigeKartennadelnWieder();
            try { await ProgressInfoManager.Current.CloseAsync(VideoFortschrittName); } catch { }
            EntferneVideoUeberlagerungen();
            ZeigeBedienleistenWieder();
            // The pending write is awaited before frames are deleted, so no file is written
            // afterwards; its exceptions are ignored here.
            try { await schreiben; } catch { }
            // Teilframes nach Abbruch oder Fehler wegraeumen
            if (ergebnisDatei is null)
            {
                try
                {
                    foreach (var datei in Directory.EnumerateFiles(MainWindowViewModel.VideoTempOrdner, "frame_*.png"))
                        File.Delete(datei);
                }
                catch (Exception ex) { DebugLog.Write($"[Video] Einzelbilder bleiben liegen: {ex.Message}"); }
            }

            // Ursprungszustand (Mode, Track/Route-Info, Sidebar/Titelzeile)
            _vm.IsRenderVideoActive = false;
            // The restore steps are wrapped so that a failure there still lets the token source be
            // disposed and the commands be notified.
            try
            {
                _animationLayers?.Clear();
                _animationLayers = null;
                StelleLayoutWiederHer(vorher);
                ZeigeUeberlagerungenWieder();
                UpdateMapRoutes();
                MapControl.RefreshGraphics();
            }
            catch (Exception ex) { DebugLog.Write($"[Video] Aufraeumen: {ex.Message}"); }
            _videoCts?.Dispose();
            // Nulling the field after Dispose means later toggles and cancels see no active run.
            _videoCts = null;
            _vm.MeldeVideoKommando();
            _vm.MeldeAnimationKommando();
        }

        // Status and dialogs come after the finally block, so they appear with the layout already
        // restored.
        if (abgebrochen)
            _vm.StatusText = Loc.Instance["Vid_Status_Cancelled"];
        else if (kachelFehler is not null)
        {
            _vm.StatusText = Loc.Instance["Vab_Status_TilesFailed"];
            await MessageBox.ShowAsync(this, kachelFehler,
                Loc.Instance["Vid_Text_Error"], MessageBoxIcon.Error);
        }
        else if (ergebnisDatei is not null && File.Exists(ergebnisDatei))
        {
            _vm.StatusText = string.Format(Loc.Instance["Vid_Status_Saved"], ergebnisDatei);
            // Opens the finished video only when the file exists; a failure to start the player is
            // only logged.
            try { new Platform.DesktopPlatformService().OpenFile(ergebnisDatei); }
            catch (Exception ex) { DebugLog.Write($"[Video] Player liess sich nicht starten: {ex.Message}"); }
        }
    }

    /// <summary>
    /// Chooses the point source in order: the original track, then route points whose count matches
    /// the map points, then the displayed points without timestamps.
    /// </summary>
    private static List<IReadOnlyList<VideoPunkt>> VideoSegmente(RouteItemViewModel item)
    {
        // Originaltrack bevorzugen
        if (item.SourceTrack is not null)
        {
            // Empty track segments are dropped; elevation and time are carried over.
            var segmente = item.SourceTrack.Segments
                .Where(s => s.TrackPoints.Count > 0)
                .Select(s => s.TrackPoints.Select(p => new VideoPunkt(
                    p.Latitude, p.Longitude, p.Elevation, p.Time)).ToList()).ToList();
            // Tempo-Einheit des Tracks bestimmen
            var faktor = VideoBildfolge.TempoFaktor(segmente.SelectMany(s => s).ToList(), item.GpxCreator);
            // The tempo factor is only written to the log here.
            DebugLog.Write($"[Video] Tempo-Einheit des Tracks: Faktor {faktor} (Ersteller '{item.GpxCreator}')");
            return segmente.Select(s => (IReadOnlyList<VideoPunkt>)s).ToList();
        }

        // Sonst Routenpunkte, wenn sie zu den Kartenpunkten passen
        var route = item.SourceRoute;
        // The route is used only when its point count equals the displayed point count; otherwise
        // the code falls through.
        if (route is not null && route.RoutePoints.Count == item.Points.Count)
            return
            [
                route.RoutePoints
                    .Select(p => new VideoPunkt(p.Latitude, p.Longitude, p.Elevation, p.Time))
                    .ToList()
            ];

        // Fallback: a single segment built from the map points, using Altitude as elevation and no
        // time.
        return
        [
            item.Points.Select(p => new VideoPunkt(p.Latitude, p.Longitude, p.Altitude)).ToList()
        ];
    }

    /// <summary>
    /// Collects gallery pictures of the selected vehicle whose resolved path exists; no vehicle or
    /// any exception gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> FahrzeugBilder()
    {
        try
        {
            var fz = Services.Garage.GarageService.Current.SelectedVehicle;
            if (fz is null) return [];
            // Empty resolved paths and files missing on disk are filtered out.
            return fz.GalleryPictures
                .Select(Services.Garage.GarageService.ResolvePicturePath)
                .Where(p => !string.IsNullOrEmpty(p) && File.Exists(p!))
                .Select(p => p!)
                .ToList();
        }catch(Exception e)
        {
            DebugLog.Write("[Video] Fahrzeugbilder nicht lesbar: " + e.Message);
            return [];
        }
    }
}
