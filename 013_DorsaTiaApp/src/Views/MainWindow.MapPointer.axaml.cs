/*
 * Handles pointer input on the map: a left press picks one mode by modifier keys and view-model
 * state, such as a Street View popup, a POI quick search, inserting or appending route points,
 * dragging a quick-routing point or dragging an existing route point. The pressed handler writes
 * shared drag state (_dragRoutePointIndex or _dragQuickPointIndex, _dragLastScreenPos,
 * _dragHadMovement, _appendClickInProgress), captures the pointer and locks pan, zoom and
 * rotation. The moved handler redraws a layer named "DragPreview" once the pointer has moved 3
 * pixels. The released handler clears that state, releases the capture, restores the locks and
 * passes the final position to the view model. Right presses only set flags in the pressed
 * handler; the context request handler does the right-click selection.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.UI.Avalonia;
using NetTopologySuite.Geometries;
using Point = Avalonia.Point;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private void OnMapPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Without a view model, no map press is handled and the drag fields stay untouched.
        if (_vm is null) return;
        // Both per-press flags are set before the left-button check, so they are current for this
        // press even when the handler returns early.
        _klickPopupBereitsGesetzt = false;
        var point = e.GetCurrentPoint(MapControl);
        _letzterKartenKlickWarRechts = point.Properties.IsRightButtonPressed;

        // Rechtsklick-Behandlung: bewusst erst im Kontextmenü, damit ContextRequested auslöst.
        if (!point.Properties.IsLeftButtonPressed) return;

        // The click popup is hidden on every left press, before any mode is chosen.
        HideMapClickPopup();

        // While a route point move is pending, a left press starts no other mode and is not marked
        // handled.
        if (_vm.PendingMoveRoutePointIndex.HasValue) return;

        var mod = e.KeyModifiers;
        bool hasAlt = (mod & KeyModifiers.Alt) != 0;
        // Ctrl is never counted on macOS, so there a Ctrl+Shift press takes the Shift branch and a
        // Ctrl+Alt press takes the Alt branch.
        bool hasCtrl = (mod & KeyModifiers.Control) != 0 && !OperatingSystem.IsMacOS();
        bool hasShift = (mod & KeyModifiers.Shift) != 0;
        // Alt (ohne Strg): Street-View-Popup an der Klickposition öffnen.
        if (hasAlt && !hasCtrl)
        {
            // Screen pixels become Spherical Mercator world coordinates, then longitude and
            // latitude; ToLonLat yields longitude first, while GeoLocation takes latitude first.
            var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.Position.X, point.Position.Y);
            var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
            // Marking the press handled here keeps this press from going on to other handlers.
            e.Handled = true;
            OpenStreetViewPopup(new GeoLocation(lat, lon), MapControl.PointToScreen(point.Position));
            return;
        }

        // Schnellroutenpunkt-Ziehen: Klick auf die schaltflächenförmige Markierung verschiebt sie per Ziehen.
        if (_vm.QuickRouting.IsActive)
        {
            // While quick routing is active, every left press ends in this branch, hit or not, so
            // Shift, Ctrl and route-point modes cannot start.
            var hit = HitTestQuickPoint(point.Position);
            if (hit.HasValue)
            {
                // Drag state starts with no movement; OnMapPointerMoved ignores moves until the
                // pointer has travelled 3 pixels from this position.
                _dragQuickPointIndex = hit;
                _dragLastScreenPos = point.Position;
                _dragHadMovement = false;
                // Capture sends the later moved and released events to MapControl even if the
                // pointer leaves it; the locks keep the map still while dragging.
                e.Pointer.Capture(MapControl);
                e.Handled = true;
                MapControl.Map!.Navigator.PanLock = true;
                MapControl.Map!.Navigator.ZoomLock = true;
                MapControl.Map!.Navigator.RotationLock = true;
                // The quick route layers are redrawn first, then the preview is drawn at the
                // point's stored position, so the marker shows before any movement.
                UpdateQuickRouteLayers();
                var pos = _vm.QuickRouting.Points[hit!.Value];
                var (hx, hy) = SphericalMercator.FromLonLat(pos.Longitude, pos.Latitude);
                UpdateQuickDragPreviewLayer(hx, hy);
            }
            return;
        }

        // Shift (ohne Strg): POI-Schnellsuche an der Klickposition.
        if (hasShift && !hasCtrl)
        {
            var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.Position.X, point.Position.Y);
            var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
            e.Handled = true;
            // The search is started without awaiting it; the handler returns at once.
            PoiSchnellsucheAsync(new GeoLocation(lat, lon));
            return;
        }

        // Strg+Shift: Punkt am nächsten Liniensegment einfügen.
        if (hasCtrl && hasShift)
        {
            var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.Position.X, point.Position.Y);
            var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
            e.Handled = true;
            // The capture, the locks and _appendClickInProgress make the release undo only these
            // three things; the release never moves a point in this mode.
            e.Pointer.Capture(MapControl);
            MapControl.Map!.Navigator.PanLock = true;
            MapControl.Map!.Navigator.ZoomLock = true;
            MapControl.Map!.Navigator.RotationLock = true;
            _appendClickInProgress = true;
            _suppressAutoZoom = true;
            // The last argument is true when shaping points or manual shaping is disabled.
            _ = _vm.InsertViaPointAtNearestSegmentAsync(new GeoLocation(lat, lon), null, null,
                !_vm.IsShapingPointsEnabled || !_vm.IsManualShapingEnabled);
            return;
        }

        // Ctrl or rubberband mode first tries a line insert; nothing here runs while all routes
        // are shown.
        if (hasCtrl || _vm.IsRubberbandModeEnabled)
        {
            if (!_vm.IsShowAllRoutesActive)
            {
                // Versuch Punkt direkt auf der bestehenden Routenlinie / zwischen zwei Realpunkten zu platzieren / zu ziehen.
                var insertedIdx = InsertRoutePointAtClickIfOnLine(point.Position, LinienSchwelle);
                // A point inserted on the line becomes the dragged point at once, so one press
                // both inserts and starts dragging it.
                if (insertedIdx.HasValue)
                {
                    _dragRoutePointIndex = insertedIdx;
                    _dragLastScreenPos = point.Position;
                    _dragHadMovement = false;
                    e.Pointer.Capture(MapControl);
                    e.Handled = true;
                    MapControl.Map!.Navigator.PanLock = true;
                    MapControl.Map!.Navigator.ZoomLock = true;
                    MapControl.Map!.Navigator.RotationLock = true;
                    _suppressAutoZoom = true;
                    // Routes are redrawn before the preview, and the preview starts at the click
                    // position, not at a stored point.
                    UpdateMapRoutes();
                    var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.Position.X, point.Position.Y);
                    UpdateDragPreviewLayer(world.X, world.Y);
                    return;
                }

                // Kein Linientreffer: Strg-Klick hängt einen neuen Punkt an die ausgewählte Route an.
                var selected = hasCtrl ? _vm.RoutesList.SelectedItem : null;
                // Appending needs a selected route with a source route and at least one real
                // waypoint; in rubberband mode without Ctrl, selected is null and the press falls
                // through to the route-point hit test.
                if (selected?.SourceRoute is not null && selected.RealWaypointFullIndices.Count >= 1)
                {
                    var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.Position.X, point.Position.Y);
                    var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
                    e.Handled = true;
                    _appendClickInProgress = true; // verhindert Punktanlage beim Loslassen (siehe OnMapPointerReleased)
                    e.Pointer.Capture(MapControl); // stellt sicher, dass MapControl den abschließenden PointerReleased erhält
                    MapControl.Map!.Navigator.PanLock = true;
                    MapControl.Map!.Navigator.ZoomLock = true;
                    MapControl.Map!.Navigator.RotationLock = true;
                    _suppressAutoZoom = true;
                    _ = _vm.AppendPointToCurrentRouteAsync(new GeoLocation(lat, lon), null, null);
                    return;
                }
            }
        }

        // Fallback: Pointer-Capture für Drag auf vorhandenem Routenpunkt.
        var hitPos = TrefferAufRoutenPunkt(point.Position, 35d);
        // With no route point within the 35 threshold, the press is left unhandled and reaches the
        // map.
        if (hitPos is null) return;

        // Die Route des getroffenen Punkts wird zur ausgewählten Route.
        if (!ReferenceEquals(_vm.RoutesList.SelectedItem, hitPos.Value.Item1))
        {
            // Auto-zoom is suppressed only around the selection change and re-enabled right after;
            // the drag path sets it again below.
            _suppressAutoZoom = true;
            _vm.RoutesList.SelectedItem = hitPos.Value.Item1;
            _suppressAutoZoom = false;
        }

        // Item2 is the point index, used both as the drag index and to look up the point in the
        // selected route.
        var idx = hitPos.Value.Item2;
        _dragRoutePointIndex = idx;
        _dragLastScreenPos = point.Position;
        _dragHadMovement = false;
        e.Pointer.Capture(MapControl);
        e.Handled = true;

        // Freeze map interaction while dragging the point.
        MapControl.Map!.Navigator.PanLock = true;
        MapControl.Map!.Navigator.ZoomLock = true;
        MapControl.Map!.Navigator.RotationLock = true;

        // The preview is drawn at the point's stored position only when the index is inside
        // RoutePoints; otherwise the drag still starts without a preview.
        _suppressAutoZoom = true;
        UpdateMapRoutes();
        var selRoute = _vm.RoutesList.SelectedItem;
        if (selRoute?.SourceRoute is not null && idx < selRoute.SourceRoute.RoutePoints.Count)
        {
            var dragPt = selRoute.SourceRoute.RoutePoints[idx];
            var (wx, wy) = SphericalMercator.FromLonLat(dragPt.Longitude, dragPt.Latitude);
            UpdateDragPreviewLayer(wx, wy);
        }
    }

    private void OnMapPointerMoved(object? sender, PointerEventArgs e)
    {
        // A quick-point drag is checked first; it updates only the preview and never touches the
        // selected route.
        if (_dragQuickPointIndex.HasValue && _vm is not null)
        {
            var quickPos = e.GetPosition(MapControl);
            var quickDx = quickPos.X - _dragLastScreenPos.X;
            var quickDy = quickPos.Y - _dragLastScreenPos.Y;
            // The 3-pixel dead zone applies only before the first accepted move: from (100,100), a
            // move to (102,102) is 2.83 and is ignored, while (103,100) is 3.0 and starts the
            // drag.
            if (!_dragHadMovement && Math.Sqrt(quickDx * quickDx + quickDy * quickDy) < 3.0) return;

            _dragHadMovement = true;
            // Once movement has begun, the last position is updated on every move and the
            // threshold is no longer checked.
            _dragLastScreenPos = quickPos;
            var quickWorld = MapControl.Map!.Navigator.Viewport.ScreenToWorld(quickPos.X, quickPos.Y);
            UpdateQuickDragPreviewLayer(quickWorld.X, quickWorld.Y);
            e.Handled = true;
            return;
        }

        // With no route-point drag in progress, moves are left to the map.
        if (!_dragRoutePointIndex.HasValue || _vm is null) return;

        var sel = _vm.RoutesList.SelectedItem;
        // If the selection was lost mid-drag, the drag is dropped. Capture and locks are
        // released here, because the release handler checks the quick index and flag
        // paths first and otherwise returns early.
        if (sel?.SourceRoute is null)
        {
            _dragRoutePointIndex = null;
            e.Pointer.Capture(null);
            MapControl.Map!.Navigator.PanLock = false;
            MapControl.Map!.Navigator.ZoomLock = false;
            // Rotation stays locked after the drag only when the view model has heading lock on;
            // pan and zoom are always freed.
            MapControl.Map!.Navigator.RotationLock = _vm?.IsHeadingLocked == true;
            RemoveDragPreviewLayer();
            return;
        }

        var pos = e.GetPosition(MapControl);
        var dx = pos.X - _dragLastScreenPos.X;
        var dy = pos.Y - _dragLastScreenPos.Y;
        // Same 3-pixel rule as the quick drag; until it is passed, the preview drawn on press
        // stays as it was.
        if (!_dragHadMovement && Math.Sqrt(dx * dx + dy * dy) < 3.0) return; // threshold not yet reached

        _dragHadMovement = true;
        _dragLastScreenPos = pos;

        var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(pos.X, pos.Y);
        var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);

        // Keine Vorschau, solange der Punkt nicht wirklich verschoben ist.
        var startLoc = OrtDesRoutenPunktes(sel, _dragRoutePointIndex!.Value);
        // The move rule compares the point's own location with the pointer location; while it says
        // no real move, the preview is removed, so the point looks unmoved.
        if (!RoutenPunktZiehRegel.IstEchteVerschiebung(startLoc, new GeoLocation(lat, lon)))
        {
            RemoveDragPreviewLayer();
            e.Handled = true;
            return;
        }

        // Each accepted move replaces the whole preview layer at the new world position.
        UpdateDragPreviewLayer(world.X, world.Y);
        e.Handled = true;
    }

    private void OnMapPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Einfüge-/Anhänge-Klick: Loslassen unterdrücken und die Kartensperren erst freigeben,
        // nachdem bereits eingereihte Eingabeereignisse verarbeitet sind.
        if (_appendClickInProgress)
        {
            // The flag is cleared first, so the next release goes through the normal drag checks.
            _appendClickInProgress = false;
            e.Pointer.Capture(null);
            // The release is marked handled and nothing is inserted or moved here; the point was
            // already requested on press.
            e.Handled = true;
            // asynchron so planen, dass vorher eingereihte Eingabeereignisse zuerst ankommen.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // Runs later at input priority, so input events queued before it still meet the
                // locked map.
                MapControl.Map!.Navigator.PanLock = false;
                MapControl.Map!.Navigator.ZoomLock = false;
                MapControl.Map!.Navigator.RotationLock = _vm?.IsHeadingLocked == true;
            }, Avalonia.Threading.DispatcherPriority.Input);
            return;
        }

        // A quick-point drag ends with state cleared and locks restored before the move is
        // requested.
        if (_dragQuickPointIndex.HasValue)
        {
            var idx = _dragQuickPointIndex.Value;
            _dragQuickPointIndex = null;
            e.Pointer.Capture(null);
            MapControl.Map!.Navigator.PanLock = false;
            MapControl.Map!.Navigator.ZoomLock = false;
            MapControl.Map!.Navigator.RotationLock = _vm?.IsHeadingLocked == true;
            RemoveDragPreviewLayer();
            // The point moves only if the drag passed the threshold; it goes to the release
            // position, not to the last previewed one. Otherwise the quick layers are redrawn to
            // drop the drag look.
            if (_vm is not null && _dragHadMovement)
            {
                var pos = e.GetPosition(MapControl);
                var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(pos.X, pos.Y);
                var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
                _ = _vm.QuickRouting.MovePointAsync(idx, new GeoLocation(lat, lon));
            }
            else
            {
                UpdateQuickRouteLayers();
            }
            e.Handled = true;
            return;
        }

        // Releases without a route-point drag are left to the map.
        if (!_dragRoutePointIndex.HasValue) return;

        // The index is cleared before the preview is removed and the routes redrawn, so
        // UpdateDragPreviewLayer, which returns without an index, cannot draw again.
        var dragIndex = _dragRoutePointIndex.Value;
        _dragRoutePointIndex = null;
        e.Pointer.Capture(null);
        MapControl.Map!.Navigator.PanLock = false;
        MapControl.Map!.Navigator.ZoomLock = false;
        MapControl.Map!.Navigator.RotationLock = _vm?.IsHeadingLocked == true;

        if (_vm is not null && _vm.RoutesList.SelectedItem?.SourceRoute is not null)
        {
            var rv = _vm.RoutesList.SelectedItem;
            var apply = false;
            GeoLocation? newLoc = null;
            // The index must fall inside RealWaypointFullIndices; a moved pointer alone is not
            // enough, the move rule must also accept the release position.
            if (_dragHadMovement && dragIndex >= 0 && dragIndex < rv.RealWaypointFullIndices.Count)
            {
                var pos = e.GetPosition(MapControl);
                var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(pos.X, pos.Y);
                var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
                var candidate = new GeoLocation(lat, lon);
                if (RoutenPunktZiehRegel.IstEchteVerschiebung(OrtDesRoutenPunktes(rv, dragIndex), candidate))
                {
                    newLoc = candidate;
                    apply = true;
                }
            }
            // The preview is removed and the routes redrawn before the move is requested, so the
            // old position shows until the view model updates.
            _suppressAutoZoom = true;
            RemoveDragPreviewLayer();
            UpdateMapRoutes();
            // A release with no accepted move and with the left button as the initial press button
            // selects the point instead of moving it.
            if (apply && newLoc != null)
                _ = _vm.VerschiebeRoutenpunktAsync(dragIndex, newLoc!, _vm.BenenntRoutenpunkteAutomatischUm);
            else if (dragIndex >= 0 && dragIndex < rv.RealWaypointFullIndices.Count
                     && e.InitialPressMouseButton == MouseButton.Left)
            {
                // Klick ohne Verschiebung auf elipsenförmiger Markierung: Auswahlmarkierung in der Karte setzen.
                WaehleRoutenPunktPerKlick(rv, dragIndex, e.GetPosition(MapControl), linkeTaste: true);
            }
        }
        else
        {
            // With no view model or no selected source route, only the preview is removed.
            RemoveDragPreviewLayer();
        }
        e.Handled = true;
    }

    private void UpdateDragPreviewLayer(double worldX, double worldY)
    {
        var map = MapControl.Map!;
        // Returns without drawing unless a route-point drag is active and a route is selected, so
        // it can be called at any time.
        if (!_dragRoutePointIndex.HasValue || _vm?.RoutesList.SelectedItem is null) return;

        var r = _vm.RoutesList.SelectedItem;
        var dragIdx = _dragRoutePointIndex!.Value;
        // The marker color comes from RoutenpunktFarbe.Anzeigefarbe, given whether custom point
        // colors are on, this point's own color, the route color and the index.
        var (pr, pg, pb) = RoutenpunktFarbe.Anzeigefarbe(
            EigeneRoutenpunktFarbenAktiv(), EigeneFarbeDesPunktes(r, dragIdx), r.ColorHex, dragIdx);
        byte colorR = pr, colorG = pg, colorB = pb;
        var isVia = r.RealWaypointIsVia;
        // The via image is used when shaping points are disabled, when the index is past
        // RealWaypointIsVia, or when the flag is set; otherwise the shaping image at the chosen
        // size.
        var ziehIstVia = _vm?.IsShapingPointsEnabled == false ||
                         dragIdx >= isVia.Count || isVia[dragIdx];
        // The label is 1-based: index 0 shows "1".
        var label = (dragIdx + 1).ToString();
        var dragImage = ziehIstVia
            ? DorsaTia.App.Helpers.PushpinRenderer.GetViaPoint(colorR, colorG, colorB, label)
            : DorsaTia.App.Helpers.PushpinRenderer.GetShapingPoint(
                colorR, colorG, colorB, label, _vm!.ShapingPointSize);

        var layerFeatures = new List<IFeature>();

        // The incoming dashed segment runs from the previous real waypoint to the pointer in
        // palette color idx-1; index 0 has none.
        if (dragIdx > 0 && dragIdx - 1 < r.RealWaypoints.Count)
        {
            var prev = r.RealWaypoints[dragIdx - 1];
            var (ppx, ppy) = SphericalMercator.FromLonLat(prev.Longitude, prev.Latitude);
            var (segR, segG, segB) = RouteColorPalette.GetColor(dragIdx - 1);
            var segment = new GeometryFeature(new NetTopologySuite.Geometries.LineString(new[] { new Coordinate(ppx, ppy), new Coordinate(worldX, worldY) })) 
            { 
                Styles = 
                { 
                    new VectorStyle 
                    { 
                        Line = new Pen 
                        { 
                            Color = new Mapsui.Styles.Color(segR, segG, segB, 255), 
                            Width = 3.0,
                            PenStyle = PenStyle.Dash
                        },
                        Opacity = 0.9f
                    } 
                } 
            };
            layerFeatures.Add(segment);
        }
        // The outgoing dashed segment runs from the pointer to the next waypoint in the point's
        // own color; the last waypoint has none.
        if (dragIdx + 1 < r.RealWaypoints.Count)
        {
            var next = r.RealWaypoints[dragIdx + 1];
            var (npx, npy) = SphericalMercator.FromLonLat(next.Longitude, next.Latitude);
            var segment = new GeometryFeature(new NetTopologySuite.Geometries.LineString(new[] { new Coordinate(worldX, worldY), new Coordinate(npx, npy) })) 
            { 
                Styles = 
                { 
                    new VectorStyle 
                    { 
                        Line = new Pen 
                        { 
                            Color = new Mapsui.Styles.Color(colorR, colorG, colorB, 255), 
                            Width = 3.0,
                            PenStyle = PenStyle.Dash
                        },
                        Opacity = 0.9f
                    } 
                } 
            };
            layerFeatures.Add(segment);
        }

        // The marker is offset vertically by SystemknopfLuft and drawn slightly larger and almost
        // opaque.
        var dragFeature = new GeometryFeature(new NetTopologySuite.Geometries.Point(worldX, worldY)) 
        { 
            Styles = 
            { 
                new ImageStyle 
                { 
                    Image = dragImage, 
                    SymbolScale = 1.05, 
                    Offset = new Offset(0, SystemknopfLuft), 
                    Opacity = 0.95f 
                } 
            } 
        };
        layerFeatures.Add(dragFeature);

        var newLayer = new MemoryLayer
        {
            Name = "DragPreview",
            Features = layerFeatures,
            Style = null
        };

        // The new layer is added before older "DragPreview" layers are removed, so a preview layer
        // is present during the swap.
        map.Layers.Add(newLayer);

        var drag = map.Layers.Where(l => l.Name == "DragPreview" && l != newLayer).ToList();
        foreach (var layer in drag)
            map.Layers.Remove(layer);
    }

    private void RemoveDragPreviewLayer()
    {
        // Removes every layer named "DragPreview", so it clears both the route and the quick
        // preview; ToList copies the matches before the layer list is changed.
        var map = MapControl.Map!;
        var drag = map.Layers.Where(l => l.Name == "DragPreview").ToList();
        foreach (var layer in drag)
            map.Layers.Remove(layer);
    }

    // Hit-Test zum Erkennen von Klicks auf schaltflächenförmige Punkte (Schnellroutenpunkt).
    private int? HitTestQuickPoint(Point screenPos, double threshold = 35.0)
    {
        // Returns the index of the nearest quick point strictly closer than the threshold, or null
        // when there are none; ties keep the earlier index. With distances 20 and 12 at threshold
        // 35, index 1 is returned.
        var points = _vm?.QuickRouting.Points;
        if (points is null || points.Count == 0) return null;
        int? hitIdx = null;
        var bestDist = threshold;
        for (int i = 0; i < points.Count; i++)
        {
            var (wx, wy) = SphericalMercator.FromLonLat(points[i].Longitude, points[i].Latitude);
            // Screen positions are computed from the current viewport on each call, so the test
            // follows pans and zooms.
            var screen = MapControl.Map!.Navigator.Viewport.WorldToScreen(wx, wy);
            // Anker des Symbols liegt um den Symbol-Offset (SystemknopfLuft) über dem Kartenpunkt.
            var anchorX = screen.X;
            // Subtracting SystemknopfLuft measures from the drawn symbol, not from the geographic
            // point.
            var anchorY = screen.Y - SystemknopfLuft;
            var dx = anchorX - screenPos.X;
            var dy = anchorY - screenPos.Y;
            var d = Math.Sqrt(dx * dx + dy * dy);
            if (d < bestDist) { bestDist = d; hitIdx = i; }
        }
        return hitIdx;
    }

    /// <summary>
    /// Draws the same kind of preview for a quick point, but always with the shaping image, colored
    /// by palette index; the size falls back to Full without a view model.
    /// </summary>
    private void UpdateQuickDragPreviewLayer(double worldX, double worldY)
    {
        var map = MapControl.Map!;
        var q = _vm?.QuickRouting;
        if (!_dragQuickPointIndex.HasValue || q is null) return;

        var idx = _dragQuickPointIndex!.Value;
        var (colorR, colorG, colorB) = RouteColorPalette.GetColor(idx);
        var layerFeatures = new List<IFeature>();

        // Index 0 gets no incoming segment and the last point gets no outgoing one, as in the
        // route preview.
        if (idx > 0)
        {
            var prev = q.Points[idx - 1];
            var (ppx, ppy) = SphericalMercator.FromLonLat(prev.Longitude, prev.Latitude);
            var (segR, segG, segB) = RouteColorPalette.GetColor(idx - 1);
            layerFeatures.Add(new GeometryFeature(new NetTopologySuite.Geometries.LineString(
                new[] { new Coordinate(ppx, ppy), new Coordinate(worldX, worldY) }))
            {
                Styles = { new VectorStyle { Line = new Pen { Color = new Mapsui.Styles.Color(segR, segG, segB, 255), Width = 3.0, PenStyle = PenStyle.Dash }, Opacity = 0.9f } }
            });
        }
        if (idx + 1 < q.Points.Count)
        {
            var next = q.Points[idx + 1];
            var (npx, npy) = SphericalMercator.FromLonLat(next.Longitude, next.Latitude);
            layerFeatures.Add(new GeometryFeature(new NetTopologySuite.Geometries.LineString(
                new[] { new Coordinate(worldX, worldY), new Coordinate(npx, npy) }))
            {
                Styles = { new VectorStyle { Line = new Pen { Color = new Mapsui.Styles.Color(colorR, colorG, colorB, 255), Width = 3.0, PenStyle = PenStyle.Dash }, Opacity = 0.9f } }
            });
        }

        var dragFeature = new GeometryFeature(new NetTopologySuite.Geometries.Point(worldX, worldY))
        {
            Styles = { new ImageStyle
            {
                Image = DorsaTia.App.Helpers.PushpinRenderer.GetShapingPoint(
                    colorR, colorG, colorB, (idx + 1).ToString(), _vm?.ShapingPointSize ?? DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Full),
                SymbolScale = 1.05,
                Offset = new Offset(0, SystemknopfLuft),
                Opacity = 0.95f
            }}
        };
        layerFeatures.Add(dragFeature);

        var newLayer = new MemoryLayer
        {
            Name = "DragPreview",
            Features = layerFeatures,
            Style = null
        };
        map.Layers.Add(newLayer);

        // The cast makes the inequality a reference comparison between layers, so only older
        // previews are removed.
        var drag = map.Layers.Where(l => l.Name == "DragPreview" && l != (ILayer)newLayer).ToList();
        foreach (var layer in drag)
            map.Layers.Remove(layer);
    }

    private void OnMapContextRequested(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // Returns without handling when the event is not a ContextRequestedEventArgs or when no
        // position relative to MapControl can be obtained.
        if (e is not ContextRequestedEventArgs ctx) return;
        if (!ctx.TryGetPosition(MapControl, out var point)) return;

        // Routenpunkte haben Vorrang.
        var hitPoint = TrefferAufRoutenPunkt(point, 30d);
        // Route points are hit-tested with 30, slightly tighter than the 35 used on left press; a
        // hit stores the location, hides the traffic popup and selects the point.
        if (hitPoint is not null)
        {
            ctx.Handled = true;
            var world = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.X, point.Y);
            var (lon, lat) = SphericalMercator.ToLonLat(world.X, world.Y);
            _lastRightClickLocation = new GeoLocation(lat, lon);
            HideTrafficIncidentPopup();
            // Getroffenen Routenpunkt auswählen, ohne die Route zu wechseln.
            WaehleRoutenPunktPerKlick(hitPoint.Value.Item1, hitPoint.Value.Item2, point, linkeTaste: false);
            return;
        }

        // With no point hit, the location is still stored, and the selection is attempted over the
        // line at the pointer position.
        var noHitWorld = MapControl.Map!.Navigator.Viewport.ScreenToWorld(point.X, point.Y);
        var (noHitLon, noHitLat) = SphericalMercator.ToLonLat(noHitWorld.X, noHitWorld.Y);
        _lastRightClickLocation = new GeoLocation(noHitLat, noHitLon);
        WaehleUeberLinie(point);
    }
}
