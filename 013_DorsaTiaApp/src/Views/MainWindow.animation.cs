using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Threading;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using Mapsui.Projections;
using SkiaSharp;
using Color = Mapsui.Styles.Color;

namespace DorsaTia.App.Views;

/// <summary>
/// Track-Animation auf der Karte. Ohne Zoomsperre zeigt die Karte vorab den
/// ganzen Track; der Zoom folgt dem animierten Strich nicht.
/// </summary>
partial class MainWindow
{
    /// <summary>
    /// Startet die Animation für einen bereits geroutenten Eintrag.
    /// Punkte leben nur innerhalb eines Segments — ein Strich verbindet nie zwei Segmente.
    /// </summary>
    private void StartAnimation(RouteItemViewModel item)
    {
        // Without a view model there are no settings to plan with, so nothing starts and no timer
        // is created.
        if (_vm is null) return;

        var segmente = MainWindowViewModel.AnimationsSegmente(item);
        var plan = Animationsschritte.Planen(segmente, _vm.AnimationSkipFactor);
        // An empty plan leaves the map untouched: markers, overlays and layers are only changed
        // once there is at least one frame to show.
        if (plan.Bilder.Count == 0) return;

        HideRangeMarker();
        UpdateElevationMarker(null);
        // Ohne Zoom-Sperre holt der Zoom den ganzen Track einmal vorab aufs Bild.
        if (!_vm.IsZoomLocked)
            FitMapToPoints(segmente.SelectMany(s => s).Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude)).ToList(), durationMs: 0);
        // Overlays are hidden before the animation layers are created, so the new layers are not
        // caught by the name filter below.
        HideOverlayLayersForAnimation();

        _animationLayers = new TrackAnimationLayerManager(MapControl.Map);
        _animationLayers.Begin();
        var farbe = Avalonia.Media.Color.Parse(item.ColorHex);
        // Alpha is forced to 255 here; transparency comes only from the stroke opacity passed
        // separately.
        _animationFarbe = new Color(farbe.R, farbe.G, farbe.B, 255);
        _animationBreite = _vm.StrokeThickness;
        // StrokeOpacity is a percentage, so 80 becomes 0.8f.
        _animationDeckkraft = (float)(_vm.StrokeOpacity / 100.0);
        // No pin image when pushpins are hidden or the chosen symbol means none; Advance then
        // draws only the line.
        _animationNadelBild = _vm.ArePushpinsVisible && !AnimationSymbols.IstKeinSymbol(_vm.AnimationSymbol)
            ? AnimationSymbols.BildQuelle(_vm.AnimationSymbol)
            : null;
        _animationPlan = plan;
        _animationBild = 0;

        // The flag is set before the timer starts, so the first tick already runs with the
        // animation marked active.
        _vm.IsAnimationActive = true;
        // A 35 ms interval gives about 28 frames per second; a plan of 280 frames runs about ten
        // seconds.
        _animationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(35) };
        _animationTimer.Tick += OnAnimationTick;
        _animationTimer.Start();
    }

    private void OnAnimationTick(object? sender, EventArgs e)
    {
        // Guards against a tick that still arrives after the plan or layers were cleared; the pin
        // is kept.
        if (_vm is null || _animationPlan is null || _animationLayers is null)
        {
            StopAnimation(leeren: false);
            return;
        }

        // Alle Bilder gezeigt: Animation beenden, die Nadel bleibt stehen
        if (_animationBild >= _animationPlan.Bilder.Count)
        {
            StopAnimation(leeren: false);
            return;
        }

        // The index is advanced before drawing, so a frame that throws is never retried on a later
        // tick.
        var schritt = _animationPlan.Bilder[_animationBild++];
        var segment = _animationPlan.Segmente[schritt.Segment];
        // Each frame redraws the segment prefix from index 0 up to BisIndex; the bound on
        // segment.Count keeps an oversized BisIndex from reading past the end.
        var bisher = new List<GeoLocation>(schritt.BisIndex + 1);
        for (var i = 0; i <= schritt.BisIndex && i < segment.Count; i++)
            bisher.Add(segment[i]);

        try
        {
            _animationLayers.Advance(schritt.Segment, bisher, _animationFarbe, _animationBreite, _animationDeckkraft, _animationNadelBild);
            MapControl.RefreshGraphics();
        }
        catch (System.Exception ex)
        {
            // Ein kaputter Schritt darf die Anzeige nicht einfrieren.
            Services.DebugLog.Write($"[Animation] Schritt fehlgeschlagen: {ex.Message}");
            // Clears the pin on failure, unlike the normal end where it stays on the map.
            StopAnimation(leeren: true);
        }
    }

    /// <summary>Gemeinsamer Abschluss: Hauptpfad, Abbruch und Fehlerfälle.</summary>
    private void StopAnimation(bool leeren)
    {
        // A null timer means the animation already stopped, which makes repeated calls from tick,
        // cancel and error paths harmless.
        if (_animationTimer is null) return;
        _animationTimer.Stop();
        // Unhooking the handler keeps a stopped timer from calling back into this window.
        _animationTimer.Tick -= OnAnimationTick;
        _animationTimer = null;
        // The plan is dropped while _animationLayers is kept, so the drawn line and pin stay
        // visible after the end.
        _animationPlan = null;
        _animationBild = 0;
        if (leeren)
        {
            try
            {
                _animationLayers?.RemovePin();
                MapControl.RefreshGraphics();
            }
            catch
            {
                // Abbauversuch ohne Folgen
            }
        }
        if (_vm is not null)
        {
            _vm.IsAnimationActive = false;
            // Lets bound commands re-evaluate their CanExecute now that the animation is no longer
            // active.
            _vm.MeldeAnimationKommando();
        }
    }

    /// <summary>
    /// Blendet während der Animation alles aus, was die Bewegung konkurrenzieren
    /// würde: die gerechnete Route, Segment-Layer, Marker und POI-Treffer.
    /// Alle übrigen Layer bleiben stehen.
    /// </summary>
    private void HideOverlayLayersForAnimation()
    {
        // ToList takes a snapshot, so the loop does not iterate the live layer collection while
        // toggling layers.
        foreach (var layer in MapControl.Map.Layers.ToList())
        {
            var name = layer.Name;
            // Unnamed layers never match the filter and stay visible.
            if (name is null) continue;

            var aktiv = name.StartsWith("Route_", System.StringComparison.Ordinal)
                        || name.StartsWith("Seg_", System.StringComparison.Ordinal)
                        || name is "Waypoints" or "StartEnd" or "Breaks" or "Pois"
                                or RoutingResultsLayerName or "ElevationMarker";
            // Layers are only disabled here, never re-enabled, and none are removed.
            if (aktiv) layer.Enabled = false;
        }
    }

    /// <summary>Elevation-Markierung macht im reisenden Bild keinen Sinn — einmalig ausblenden.</summary>
    private void HideRangeMarker()
    {
        if (_vm?.IsRangeMarkerVisible == true)
            _vm.IsRangeMarkerVisible = false;
    }
}
