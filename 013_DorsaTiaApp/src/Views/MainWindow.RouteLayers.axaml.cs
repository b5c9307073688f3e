/*
 * Redraws the route layers of the map each time it is called. It first removes every layer left by
 * the previous call. It then picks the routes to draw from the view model: all routes in the
 * overview, the selected route together with VerbundeneRoutenZusaetzlich, or the marked or
 * selected tracks. Each route or segment becomes its own MemoryLayer, followed by layers for
 * numbered waypoint pins, start and end markers, and breaks. The name prefixes link the calls,
 * because the removal filter has to match every name added here. It may then zoom the map, and it
 * always ends by refreshing warnings and routing results.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.UI.Avalonia;
using NetTopologySuite.Geometries;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private void UpdateMapRoutes()
    {
        // While an animation or a video render is running, the call returns before anything is
        // removed, so the map keeps exactly the layers it already had.
        if (_vm?.IsAnimationActive == true || _vm?.IsRenderVideoActive == true) return;

        var map = MapControl.Map;

        // Every route, segment, waypoint, start/end and break layer from the last call is removed
        // first, so routes that are no longer selected vanish and layers are not stacked.
        var routeLayers = map.Layers.Where(l =>
            l.Name != null && (l.Name.StartsWith("Route_") || l.Name.StartsWith("Seg_")
                               || l.Name is "Waypoints" or "StartEnd" or "Breaks")).ToList();
        foreach (var l in routeLayers) map.Layers.Remove(l);

        // Welche Routen zeichnen? Im Übersichtsmodus alle aktiven, sonst nur die angeklickte.
        var showAll = _vm?.IsShowAllRoutesActive ?? false;
        // In the overview no route counts as highlighted, so no line is thickened and no segment
        // colouring or numbered pins are used. Start and end markers come from the overview branch
        // below.
        var highlighted = showAll ? null : _vm?.CurrentItem;
        var toDraw = new List<RouteItemViewModel>();
        if (showAll)
        {
            // The null-forgiving operator holds here, because showAll can only be true when _vm is
            // not null.
            toDraw.AddRange(_vm!.RoutesList.Items);
        }
        else if (_vm?.RoutesList.SelectedItem is { } selectedRoute)
        {
            toDraw.Add(selectedRoute);
            toDraw.AddRange(_vm.VerbundeneRoutenZusaetzlich());
        }
        else if (_vm is not null)
        {
            // This is reached only when no route is selected. Tracks marked with IsSelected take
            // precedence over the single selected track in the list.
            var markierte = _vm.TrackList.Items.Where(t => t.IsSelected).ToList();
            if (markierte.Count > 0) toDraw.AddRange(markierte);
            else if (_vm.TrackList.SelectedItem is { } selectedTrack) toDraw.Add(selectedTrack);
        }

        // The coloured track drawing applies only when the highlighted item has a source track and
        // speed or elevation mapping is switched on. That track is then skipped in the loop and
        // drawn after all other lines.
        var useSegmentMapping = _vm is not null &&
                                highlighted?.SourceTrack is not null &&
                                (_vm.IsSpeedMappingActive || _vm.IsElevationMappingActive);
        for (int r = 0; r < toDraw.Count; r++)
        {
            var route = toDraw[r];
            // Routes that fail IstZeichenbar are skipped, but r still advances, so layer names
            // keep their position in toDraw.
            if (!Routenuebersicht.IstZeichenbar(route.Points.Count)) continue;

            if (useSegmentMapping && route == highlighted)
            {
                continue;
            }
            else
            {
                var isHighlighted = route == highlighted;
                var baseWidth = _vm?.StrokeThickness ?? 4;
                // With a base width of 4, the highlighted route is drawn at 5 and every other
                // route at 4.
                var strokeW = isHighlighted ? baseWidth + 1 : (double)baseWidth;
                // StrokeOpacity is a percentage. A value of 80 gives 0.8, which is then multiplied
                // by the factor from VerbundeneRoutenDeckkraft for this route.
                var strokeOp = (float)((_vm?.StrokeOpacity ?? 100) / 100.0) *
                               VerbundeneRoutenDeckkraft(route, isHighlighted);

                // Eine hervorgehobene Route mit Segmenten zeichnet jedes Segment einzeln;
                // sonst wird die Route als eine durchgehende Linie gezeichnet.
                if (route.SourceRoute is not null && route.Segments.Count > 0 && isHighlighted)
                {
                    // Each segment gets its own line and colour from the palette, so a highlighted
                    // route appears as differently coloured pieces.
                    foreach (var seg in route.Segments)
                    {
                        // A line needs at least two coordinates, so segments with zero or one
                        // point are left out.
                        if (seg.Points.Count < 2) continue;
                        // Longitude and latitude are projected to spherical Mercator metres, which
                        // are the coordinates the map layers use.
                        var feature = new GeometryFeature(
                            new LineString(seg.Points
                                .Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                                .Select(p => new Coordinate(p.x, p.y)).ToArray()));
                        var (rr, gg, bb) = RouteColorPalette.GetColor(seg.ColorIndex);
                        feature.Styles.Add(new VectorStyle { Line = new Pen(new Mapsui.Styles.Color(rr, gg, bb), strokeW) { }, Opacity = strokeOp});
                        // Segments that share a ColorIndex within the same route get the same
                        // layer name. Removal only matches on the Seg_ prefix.
                        map.Layers.Add(new MemoryLayer { Name = $"Seg_{r}_{seg.ColorIndex}", Features = [feature], Style = null });
                    }
                }
                else
                {
                    // ColorHex is parsed with Avalonia's colour parser, and its alpha channel is
                    // replaced with 255, so transparency comes only from the style's Opacity.
                    var col = Avalonia.Media.Color.Parse(route.ColorHex);
                    var mapsuiColor = new Mapsui.Styles.Color(col.R, col.G, col.B, 255);

                    var feature = new GeometryFeature(
                        new LineString(route.Points
                            .Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                            .Select(p => new Coordinate(p.x, p.y)).ToArray()));
                    feature.Styles.Add(new VectorStyle { Line = new Pen(mapsuiColor, strokeW) { }, Opacity = strokeOp});
                    map.Layers.Add(new MemoryLayer { Name = $"Route_{r}", Features = [feature], Style = null });
                }
            }
        }

        // The coloured track is added after every other line layer, so it is drawn above them.
        if (useSegmentMapping)
            ZeichneEingefaerbtenTrack(map, highlighted!);

        // Routenpunkte der ausgewählten Route, nummeriert
        var selected = highlighted;
        // The route's real waypoints are used when there are any, otherwise its plain waypoints.
        var waypointsSeed = selected?.RealWaypoints.Count > 0 ? selected.RealWaypoints : selected?.Waypoints;
        if (waypointsSeed?.Count > 0 && RoutePinDisplayPolicy.ShouldDrawNumberedPins(waypointsSeed.Count))
        {
            // If there are no via flags, the list is empty, and the check further down then treats
            // every index as a via point.
            var isViaList = selected?.RealWaypointIsVia ?? new List<bool>();
            bool eigeneFarbenAn = EigeneRoutenpunktFarbenAktiv();
            // The index is taken before the dragged pin is filtered out, so labels keep their
            // original numbers. Dragging index 2 hides pin 3, and the other pins still read 1, 2,
            // 4.
            var wpFeatures = waypointsSeed!
                .Select((wp, idx) => new { wp, idx })
                // Den gerade gezogenen Pin ausblenden
                .Where(x => x.idx != _dragRoutePointIndex)
                .Select(item =>
                {
                    var (waypoint, index) = (item.wp, item.idx);
                    var (x, y) = SphericalMercator.FromLonLat(waypoint.Longitude, waypoint.Latitude);
                    var feature = new GeometryFeature(new Point(x, y));

                    var (red, green, blue) = RoutenpunktFarbe.Anzeigefarbe(
                        eigeneFarbenAn,
                        EigeneFarbeDesPunktes(selected!, index),
                        selected!.ColorHex,
                        index);
                    // A pin is a via point when shaping points are switched off, when it has no
                    // flag, or when its flag is true. Otherwise it is a shaping point.
                    var isVia = _vm?.IsShapingPointsEnabled == false || index >= isViaList.Count || isViaList[index];
                    // Pin labels are one-based, so the first waypoint is labelled 1.
                    var number = (index + 1).ToString();
                    // A pin counts as the selected one when the editor's active route point is the
                    // same object as the editor route's point at this index.
                    var isSelectedRoutePoint = _vm?.RouteEditor.ActiveRoutePoint != null && index < _vm.CurrentItem.RealWaypointFullIndices.Count &&
                        _vm.RouteEditor.Route?.RoutePoints.Count > index && _vm.RouteEditor.ActiveRoutePoint == _vm.RouteEditor.Route.RoutePoints[index];
                    // Four pin images are possible: via or shaping point, each in a selected or
                    // normal form. Shaping pins use the size set in the view model, or Full if
                    // none is set.
                    var pushpinSvg = isVia
                        ? (isSelectedRoutePoint ? PushpinRenderer.GetSelectedViaPoint(red, green, blue, number) : PushpinRenderer.GetViaPoint(red, green, blue, number))
                        : (isSelectedRoutePoint ? PushpinRenderer.GetSelectedShapingPoint(red, green, blue, number, _vm?.ShapingPointSize ?? PushpinRenderer.ShapingSize.Full) : PushpinRenderer.GetShapingPoint(red, green, blue, number, _vm?.ShapingPointSize ?? PushpinRenderer.ShapingSize.Full));

                    feature.Styles.Add(new ImageStyle
                    {
                        Image = pushpinSvg,
                        SymbolScale = 1.0,
                        Offset = new Offset(0, SystemknopfLuft)
                    });
                    
                    return feature;
                }).ToList();
            map.Layers.Add(new MemoryLayer { Name = "Waypoints", Features = wpFeatures, Style = null });
        }

        // Start- und Endmarker der gewaehlten Route anzeigen.
        if (selected?.SourceTrack is not null && selected.Points.Count >= 2)
        {
            // Without a view model, pushpins count as visible.
            if (_vm?.ArePushpinsVisible ?? true)
            {
                var markerFeatures = new List<IFeature>();

                // The start marker sits at the first track point and the end marker at the last.
                // Their horizontal offsets of 16 and -16 push them in opposite directions, so a
                // track that ends where it starts still shows both.
                var (sx, sy) = SphericalMercator.FromLonLat(selected.Points[0].Longitude, selected.Points[0].Latitude);
                var startFeature = new GeometryFeature(new Point(sx, sy));
                startFeature.Styles.Add(new ImageStyle
                {
                    Image = PushpinRenderer.GetStartPushpin("S"),
                    SymbolScale = 1.0,
                    Offset = new Offset(16, SystemknopfLuft)
                });
                markerFeatures.Add(startFeature);

                var (ex, ey) = SphericalMercator.FromLonLat(selected.Points[^1].Longitude, selected.Points[^1].Latitude);
                var endFeature = new GeometryFeature(new Point(ex, ey));
                endFeature.Styles.Add(new ImageStyle
                {
                    Image = PushpinRenderer.GetStopPushpin("E"),
                    SymbolScale = 1.0,
                    Offset = new Offset(-16, SystemknopfLuft)
                });
                markerFeatures.Add(endFeature);

                map.Layers.Add(new MemoryLayer { Name = "StartEnd", Features = markerFeatures, Style = null });
            }
        }
        else if (showAll)
        {
            // Übersicht: Start- und Zielpunkt jeder Route in der Routenfarbe,
            // beschriftet mit der Kennung der Route.
            if (_vm?.ArePushpinsVisible ?? true)
            {
                var markerFeatures = new List<IFeature>();
                // k is the position in toDraw, so each route's label from Nadelbeschriftung stays
                // tied to that position. Skipped routes still use up an index.
                for (int k = 0; k < toDraw.Count; k++)
                {
                    var route = toDraw[k];
                    if (!Routenuebersicht.IstZeichenbar(route.Points.Count)) continue;

                    var color = Avalonia.Media.Color.Parse(route.ColorHex);
                    var label = Routenuebersicht.Nadelbeschriftung(k);

                    var (sx, sy) = SphericalMercator.FromLonLat(route.Points[0].Longitude, route.Points[0].Latitude);
                    var startFeature = new GeometryFeature(new Point(sx, sy));
                    startFeature.Styles.Add(new ImageStyle
                    {
                        Image = PushpinRenderer.GetStartPushpin((int)color.R, (int)color.G, (int)color.B, label),
                        SymbolScale = 1.0,
                        Offset = new Offset(16, SystemknopfLuft)
                    });
                    markerFeatures.Add(startFeature);

                    var (ex, ey) = SphericalMercator.FromLonLat(route.Points[^1].Longitude, route.Points[^1].Latitude);
                    var endFeature = new GeometryFeature(new Point(ex, ey));
                    endFeature.Styles.Add(new ImageStyle
                    {
                        Image = PushpinRenderer.GetStopPushpin((int)color.R, (int)color.G, (int)color.B, label),
                        SymbolScale = 1.0,
                        Offset = new Offset(-16, SystemknopfLuft)
                    });
                    markerFeatures.Add(endFeature);
                }

                // The layer is added only if at least one route was drawable.
                if (markerFeatures.Count > 0)
                    map.Layers.Add(new MemoryLayer { Name = "StartEnd", Features = markerFeatures, Style = null });
            }
        }

        AddBreaksLayer(map);

        // Beim Aktivieren der Übersicht auf alle Routen zoomen.
        if (showAll && !_suppressAutoZoom && _vm?.IsZoomLocked != true)
        {
            // In the overview, the map is fitted to every point of every drawable route.
            var allPoints = toDraw.Where(it => Routenuebersicht.IstZeichenbar(it.Points.Count))
                .SelectMany(it => it.Points)
                .Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                .ToList();
            FitMapToPoints(allPoints, 0);
        }

        // Auf die ausgewählte Route zoomen.
        if (selected?.Points.Count > 1 && !_suppressAutoZoom)
        {
            // highlighted is null in the overview, so this zoom and the overview zoom are never
            // both carried out in the same call.
            var points = selected.Points
                .Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                .ToList();
            FitMapToPoints(points, 0);
        }

        // The flag is cleared here, so it suppresses the automatic zoom for one call only.
        _suppressAutoZoom = false;
        // Warnings are refreshed at the end of every call that gets past the early return, even if
        // no route was drawn.
        UpdateWarningsLayer();
    }

    private void UpdateWarningsLayer()
    {
        // The view model is told first, then the routing results are updated with the current
        // item's source route, which may be null.
        _vm?.NotifyRouteWarningsChanged();
        RoutingResultsAktualisieren(_vm?.CurrentItem?.SourceRoute);
    }

    /// <summary>
    /// Projects a warning coordinate to Mercator and returns a point feature carrying either the
    /// origin pushpin or the other warning pushpin, with no offset from the point.
    /// </summary>
    private static IFeature BuildWarningFeature(GpxPoint coordinate, bool isOrigin)
    {
        var mercator = SphericalMercator.FromLonLat(
            coordinate.Longitude,
            coordinate.Latitude);

        var feature = new GeometryFeature(new Point(mercator.x, mercator.y));
        feature.Styles.Add(new ImageStyle
        {
            Image = isOrigin
                ? PushpinRenderer.GetWarningOriginPushpin()
                : PushpinRenderer.GetWarningToPushpin(),

            SymbolScale = 1.0,
            Offset = new Offset(0, 0)
        });

        return feature;
    }
}
