/*
 * Draws the current track or route onto the map control, and previews of tracks and routes. Track
 * display clears pushpins and polylines, redraws active routing overlays, then hands off to speed
 * or elevation mapping or builds one line per segment, either as MapPolyline children or as
 * PolylineSource entries for viewport rendering. Route display is debounced: DisplayRouteOnMap
 * queues requests and a 200 ms DispatcherTimer renders only the last queued one through
 * DisplayRouteOnMapCore, while DisplayRouteOnMapAndSetBounds skips the queue. Route point pushpin
 * templates come from selection, via and shaping flags and stroke settings, and the preview
 * methods clear the current selection before drawing up to two items.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.MapRendering;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using MessageBox = DorsaTia.CustomControls.MessageBoxEx;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Rendering

        /// <summary>
        /// Redraws the map for a track. It returns early while initializing, when the CurrentTrack
        /// property is null, or when the passed track is null or invalid (then only POIs are
        /// drawn). Any exception is shown in a message box, and the map may already be partly
        /// redrawn by then.
        /// </summary>
        internal void DisplayTrackOnMapCore(CurrentTrackViewModel currentTrack, bool setMapCenter = true, bool forceSetMapCenter = false)
        {
            try
            {
                if (IsInitializing) { return; }

                RegionalOffersManager.Current.TryPublishOffer(currentTrack);

                TrackOrRouteInfoPreview.IsVisible = false;

                // With street view active, centering is dropped unless forceSetMapCenter is set,
                // so the view stays where street view has it.
                if (IsStreetViewActive && !forceSetMapCenter) { setMapCenter = false; }

                // This tests the CurrentTrack property, not the parameter, and returns before the
                // map is cleared.
                if (CurrentTrack == null) { return; }

                // Earlier pushpins and lines are removed first. Without this, the previous track's
                // lines would stay under the new ones.
                Map.ClearChildren<Pushpin>();
                Map.ClearChildren<MapPolyline>();

                if (RoutingOverlaysViewModel.HasRoutingOverlays && RoutingOverlaysViewModel.IsRoutingOverlayActive)
                {
                    DisplayRoutingOverlaysOnMap(RoutingOverlaysViewModel.RoutingOverlays.ToList());
                }

                // A null or invalid track gets only POIs. Centering, breaks, the street view pin,
                // the range marker and the message below are skipped.
                if (currentTrack == null || !currentTrack.IsValid)
                {
                    DisplayPOIsOnMap();
                    return;
                }

                // Speed mapping takes priority over elevation mapping. Both still reach the
                // centering and later steps below.
                if (IsSpeedMappingActive)
                {
                    CalculateSpeedMapping(currentTrack, setMapCenter);
                }
                else if (IsElevationMappingActive)
                {
                    CalculateElevationMapping(currentTrack, setMapCenter);
                }
                else
                {
                    // Thinning factor for the non-viewport path, taken from the whole track's
                    // point count. Example: 10,000 points with a setting of 2,500 gives a factor
                    // of 4, so a 1,000-point segment is handed to TakeMax with 250. A count at or
                    // below the setting keeps the factor at 1.
                    var maxPointsFromSettings = SettingsViewModel.CurrentTrackDisplayOption;
                    // Numbers the start and stop pushpins across segments. The first drawn segment
                    // gets 1 and 2, the next 3 and 4. Segments with fewer than two points don't
                    // advance it.
                    var i = 1;
                    var count = (double)(currentTrack.TrackPoints?.Count() ?? 0);
                    double additionalFactor = 1;

                    if (count > maxPointsFromSettings)
                    {
                        additionalFactor = count / maxPointsFromSettings;
                        if (additionalFactor < 1)
                        {
                            additionalFactor = 1;
                        }
                    }

                    // Read once so every segment in this pass takes the same branch.
                    var viewportRenderingEnabled = Settings.Default.IsViewportRenderingEnabled;
                    var sources = new List<PolylineSource>();

                    // Counts every non-null segment, including ones too short to draw. It forms
                    // part of each PolylineSource key.
                    var segmentIndex = 0;

                    foreach (var segment in currentTrack.Track.Segments)
                    {
                        if (segment == null)
                            continue;

                        // Each segment gets its own color when track coloring is on or the track
                        // has a segment count other than one. A plain single-segment track uses
                        // the color index from settings.
                        var c = IsTrackColoringEnabled || currentTrack.Track.Segments.Count != 1
                                    ? currentTrack.GetSegmentColor(segment)
                                    : ColorHelper.GetColor(Settings.Default.CurrentTrackColorIndex);

                        // The viewport path creates no MapPolyline. Its points go into a
                        // PolylineSource instead.
                        var line = viewportRenderingEnabled
                                     ? null
                                     : CreatePolyLine(c, currentTrack.GUID);

                        // Segments with zero or one point draw no line and get no pushpins.
                        if (segment.TrackPoints.Count > 1)
                        {
                            if (viewportRenderingEnabled)
                            {
                                // The viewport path copies every point at full resolution. The
                                // thinning factor isn't applied here.
                                var trackPoints = new List<GeoPoint>(segment.TrackPoints.Count);

                                foreach (var point in segment.TrackPoints.ToList())
                                {
                                    trackPoints.Add(new GeoPoint(point.Latitude, point.Longitude));
                                }

                                // Opacity is stored as a percentage, so 60 becomes 0.6. Thickness
                                // is truncated to an int.
                                sources.Add(new PolylineSource
                                {
                                    Key = $"Track:{currentTrack.GUID}:{segmentIndex}",
                                    Points = trackPoints,
                                    Color = c,
                                    Thickness = (int)StrokeThickness,
                                    Opacity = (double)StrokeOpacity / 100,
                                    Tag = currentTrack.GUID
                                });
                            }
                            else
                            {
                                if (additionalFactor > 1)
                                {
                                    // The limit passed to TakeMax is the segment's count divided
                                    // by the factor and truncated, e.g. 1,000 / 4 = 250.
                                    foreach (var point in segment.TrackPoints.ToList().TakeMax((int)(segment.TrackPoints.Count / additionalFactor)))
                                    {
                                        line.Locations.Add(point.GetLocation());
                                    }
                                }
                                else
                                {
                                    foreach (var point in segment.TrackPoints.ToList())
                                    {
                                        line.Locations.Add(point.GetLocation());
                                    }
                                }

                                var index = Map.Children.Add(line);
                                // Opacity is set on the child after it is added, with the same
                                // percentage scaling as the viewport path.
                                Map.Children[index].Opacity = (double)StrokeOpacity / 100;
                            }

                            if (IsPushpinsEnabled)
                            {
                                AddCustomPushpinToMap(Map, segment.TrackPoints.FirstOrDefault(), (i++).ToString(), StartPushpinTemplate);
                                AddCustomPushpinToMap(Map, segment.TrackPoints.LastOrDefault(), (i++).ToString(), StopPushpinTemplate);
                            }

                            // Selected editor points are pushed back onto the map because all
                            // pushpins were cleared above. This runs for each segment that has
                            // more than one point.
                            if (IsTrackEditorVisible)
                            {
                                foreach (var viaPoint in TrackEditor.TrackPoints.Where(p => p.IsSelected))
                                {
                                    Map.TryAddPushPin(viaPoint.Pushpin);
                                }
                            }
                        }

                        segmentIndex++;
                    }

                    if (viewportRenderingEnabled)
                    {
                        // Only replaced on the plain path with viewport rendering on.
                        // UpdateTrackRendering below draws from these sources.
                        lastTrackSources = sources;
                    }
                }

                if (setMapCenter)
                {
                    // Bounds use all of the track's points, not just the thinned subset.
                    SetMapBoundsToTrackOrRoute(currentTrack.TrackPoints, forceSetMapCenter);
                }

                if (Settings.Default.IsViewportRenderingEnabled)
                {
                    UpdateTrackRendering(true);
                }

                DisplayBreaksOnMap(currentTrack);

                DisplayPOIsOnMap();

                UpdateStreetViewPushpin(CurrentTrackPoint);

                // If the stored map mode differs from the current one, a toggle brings them back
                // in line.
                if (Settings.Default.MapMode != (int)MapMode)
                {
                    ExecuteToggleMapModeCommand();
                }

                DisplayRangeMarker();

                // Sent only after a complete redraw of a valid track.
                Messenger.Default.Send(new DisplaySingleTrackOrRouteOnMapMessage(currentTrack));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Created lazily on first use with a 200 ms interval. A DispatcherTimer raises Tick on its
        /// dispatcher's thread, so the handler can touch the map directly.
        /// </summary>
        private DispatcherTimer RefreshRouteTimer
        {
            get
            {
                if (refreshRouteTimer == null)
                {
                    refreshRouteTimer = new DispatcherTimer();
                    refreshRouteTimer.Interval = TimeSpan.FromMilliseconds(200);
                    refreshRouteTimer.Tick += RefreshRouteTimer_Tick;
                }

                return refreshRouteTimer;
            }
        }

        /// <summary>
        /// Stopping first makes each start fire only once. Only the last queued request is rendered
        /// and earlier ones are discarded. Example: three calls within 200 ms give one render with
        /// the third call's arguments.
        /// </summary>
        private void RefreshRouteTimer_Tick(object sender, EventArgs e)
        {
            RefreshRouteTimer.Stop();

            var entity = RefreshRouteQueue.LastOrDefault();

            if (entity != null)
            {
                // The queue is emptied only when it held an item, so the next burst starts fresh.
                RefreshRouteQueue.Clear();

                if (entity.Route != null)
                {
                    DisplayRouteOnMapCore(entity.Route, entity.SetMapCenter, entity.ForceSetMapCenter);
                }
            }
        }

        /// <summary>
        /// Debounced entry point. Each call queues a request and restarts the countdown, so rapid
        /// calls delay rendering until 200 ms pass with no new call.
        /// </summary>
        internal void DisplayRouteOnMap(RouteViewModel currentRoute, bool setMapCenter = true, bool forceSetMapCenter = false)
        {
            // No request is queued while property notifications are suspended or for a null route.
            if (IsPropertyChangedSuspended || currentRoute == null) { return; }

            // The mouse-action popup closes right away, not when the delayed render runs.
            RouteMouseActions.IsOpen = false;

            RefreshRouteQueue.Add(new RefreshRouteQueueItem(currentRoute, setMapCenter, forceSetMapCenter));

            RefreshRouteTimer.Stop();
            RefreshRouteTimer.Start();
        }

        /// <summary>
        /// Renders at once, bypassing the queue, and forces centering even while street view is
        /// active.
        /// </summary>
        internal void DisplayRouteOnMapAndSetBounds(RouteViewModel currentRoute)
        {
            DisplayRouteOnMapCore(currentRoute, true, true);
        }

        /// <summary>
        /// Redraws the map for a route. Overlays and POIs are drawn before the early returns, so
        /// they show even for routes outside Routes. Errors are traced and shown in a message box.
        /// </summary>
        private void DisplayRouteOnMapCore(RouteViewModel currentRoute, bool setMapCenter = true, bool forceSetMapCenter = false)
        {
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                if (IsInitializing) { return; }

                OnPropertyChanged(nameof(IsDisplayAlternativeRoutesEnabled));

                RegionalOffersManager.Current.TryPublishOffer(currentRoute);

                if (IsStreetViewActive && !forceSetMapCenter) { setMapCenter = false; }

                // Always clean the map
                Map.ClearChildren<Pushpin>();
                Map.ClearChildren<MapPolyline>();

                if (RoutingOverlaysViewModel.HasRoutingOverlays && RoutingOverlaysViewModel.IsRoutingOverlayActive)
                {
                    DisplayRoutingOverlaysOnMap(RoutingOverlaysViewModel.RoutingOverlays.ToList());
                }

                DisplayPOIsOnMap();
                // Adds POIs that route points refer to but that aren't already in the POIs
                // collection.
                DisplayReferencedPOIsOnMap(currentRoute);

                // History routes are not shown in map yet!
                if (!Routes.Contains(currentRoute)) { return; }

                //Current route not set, yet!
                if (currentRoute == null || !currentRoute.IsValid || RouteEditor.IsVisible && RouteEditor.Route == null) { return; }

                // A single-point route gets one pushpin and an optional center, then returns. It
                // skips viewport rendering, the street view update and the finished message.
                if (currentRoute.RoutePoints.Count == 1 && currentRoute.RoutePoints.First().IsPushPinVisible)
                {
                    var singlePoint = currentRoute.RoutePoints.First();

                    if (singlePoint.IsSelected)
                    {
                        singlePoint.Pushpin.Template = (ControlTemplate)Parent.FindResource(SelectedPushpinTemplate);
                    }
                    else
                    {
                        singlePoint.Pushpin.Template = (ControlTemplate)Parent.FindResource(StandardPushpinTemplate);
                    }

                    Map.TryAddPushPin(singlePoint.Pushpin);

                    if (setMapCenter && currentRoute.RoutePoints.First().HasLocation)
                    {
                        Map.Center = currentRoute.RoutePoints.First().GetLocation();
                    }

                    return;
                }

                // Outside the editor, unselected routes are drawn at half opacity without pushpins
                // when connected routes are on. Selected routes follow at full opacity. Example:
                // StrokeOpacity 80 draws the others at 40.
                if (!RouteEditor.IsVisible)
                {
                    if (IsConnectedRoutesEnabled)
                    {
                        foreach (var r in Routes.Where(r => !r.IsSelected))
                        {
                            DisplaySingleRouteOnMap(r, (int)StrokeOpacity / 2, false);
                        }
                    }

                    foreach (var r in Routes.Where(r => r.IsSelected))
                    {
                        DisplaySingleRouteOnMap(r, (int)StrokeOpacity, IsPushpinsEnabled);
                    }

                    // Bounds need more than one route point. A single point is handled by the
                    // centering branch above.
                    if (setMapCenter && currentRoute.RoutePoints.Count > 1)
                    {
                        SetMapBoundsToRoute(currentRoute.RoutePoints.ToList());
                    }
                }
                else
                {
                    // In the editor, individual pushpins are made only for fewer than 500 located
                    // points, and only when show-all is active or there is exactly one point. With
                    // 600 points no editor pushpins are added, even with show-all on.
                    var count = RouteEditor.Route.RoutePoints.Where(p => p.HasLocation).Count();

                    var pushpins = new List<Pushpin>();

                    foreach (var p in RouteEditor.Route.RoutePoints.Where(p => p.HasLocation))
                    {
                        if (count < 500 && (RouteEditor.IsShowAllPushpinsActive || count == 1))
                        {
                            SetPushpinTemplate(p);
                            pushpins.Add(p.Pushpin);
                        }

                        if (IsConnectedRoutesEnabled)
                        {
                            foreach (var r in Routes.Where(r => r.IsSelected == false))
                            {
                                DisplaySingleRouteOnMap(r, (int)StrokeOpacity / 2, false);
                            }
                        }
                    }

                    foreach (var r in Routes.Where(r => r.IsSelected == true))
                    {
                        // Here the pushpin flag comes from the stored IsShowAllPushpinsActive
                        // setting, not from RouteEditor's own flag.
                        DisplaySingleRouteOnMap(r, (int)StrokeOpacity, Settings.Default.IsShowAllPushpinsActive);
                    }

                    if (pushpins.Count > 0)
                    {
                        // Editor pushpins are added after all route lines have been drawn.
                        foreach (var pin in pushpins)
                        {
                            Map.TryAddPushPin(pin);
                        }
                    }

                    if (setMapCenter && currentRoute.RoutePoints.Count > 1)
                    {
                        // Only located points feed the bounds, since unlocated editor points have
                        // no coordinates.
                        SetMapBoundsToRoute(currentRoute.RoutePoints.Where(p => p.HasLocation).ToList());
                    }
                }

                if (Settings.Default.IsViewportRenderingEnabled)
                {
                    UpdateRouteRendering();
                }

                // The street view update runs without being awaited. Its failures are only traced,
                // so they don't stop the finished message.
                UpdateStreetView().FireAndForgetSafe(ex => Trace.WriteLine($"UpdateStreetView failed: {ex}", "Error"));

                Messenger.Default.Send(new DisplayRouteFinishedMessage());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DisplayRouteOnMapCore failed: {ex}", "Error");
                MessageBox.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// For each route point with a POI GUID that isn't in POIs, looks the POI up in DB.POIs and
        /// adds it to the map when found. Failures are traced only and never shown to the user.
        /// </summary>
        private void DisplayReferencedPOIsOnMap(RouteViewModel currentRoute)
        {
            try
            {
                if (currentRoute != null)
                {
                    if (currentRoute.RoutePoints.Any(p => p.HasPOIGuid))
                    {
                        var pois = currentRoute.RoutePoints.Where(p => p.HasPOIGuid).Select(p => p.POIGuid).ToList();
                        if (pois != null && pois.Any())
                        {
                            foreach (var poiGUID in pois)
                            {
                                if (!POIs.Any(p => p.GUID == poiGUID))
                                {
                                    var databasePoi = DB.POIs.FirstOrDefault(p => p.GUID == poiGUID);
                                    if (databasePoi != null)
                                    {
                                        Map.TryAddPOI(new PoiViewModel(databasePoi));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DisplayReferencedPOIsOnMap failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Picks a pushpin template resource. With shaping points disabled, a point is either
        /// selected or standard. With them enabled, checks run in order: selected via, via,
        /// selected shaping, then shaping or no flags set, whose template depends on the shaping
        /// point size and stroke thickness, then selected, then standard. Example: shaping on,
        /// small size, medium stroke, unselected shaping point gives
        /// ShapingPointPushpinMediumTemplate.
        /// </summary>
        public static ControlTemplate GetPushpinTemplate(EditGpxRoutePointViewModel routePoint)
        {
            var m = GetMainWindow();

            if (routePoint.IsSelected && !IsShapingPointsEnabled)
            {
                return (ControlTemplate)m.FindResource(SelectedPushpinTemplate);
            }
            else if (routePoint.IsSelected && routePoint.IsViaPoint == true && IsShapingPointsEnabled)
            {
                return (ControlTemplate)m.FindResource(SelectedViaPointPushpinTemplate);
            }
            else if (!routePoint.IsSelected && routePoint.IsViaPoint == true && IsShapingPointsEnabled)
            {
                return (ControlTemplate)m.FindResource(ViaPointPushpinTemplate);
            }
            else if (routePoint.IsSelected && routePoint.IsShapingPoint == true && IsShapingPointsEnabled)
            {
                return (ControlTemplate)m.FindResource(SelectedShapingPointPushpinTemplate);
            }
            else if (routePoint.IsViaPoint == true && IsShapingPointsEnabled)
            {
                return (ControlTemplate)m.FindResource(ViaPointPushpinTemplate);
            }
            else if (routePoint.IsShapingPoint == true && IsShapingPointsEnabled || (routePoint.IsViaPoint == null && routePoint.IsShapingPoint == null && IsShapingPointsEnabled))
            {
                if (Current.ShapingPointSize == ShapingPointSizeEnum.Small)
                {
                    switch (Current.StrokeThickness)
                    {
                        case StrokeThicknessEnum.Thin:
                            return (ControlTemplate)m.FindResource(ShapingPointPushpinThinTemplate);

                        case StrokeThicknessEnum.Medium:
                            return (ControlTemplate)m.FindResource(ShapingPointPushpinMediumTemplate);

                        case StrokeThicknessEnum.Bold:
                            return (ControlTemplate)m.FindResource(ShapingPointPushpinBoldTemplate);

                        default:
                            // A stroke thickness other than Thin, Medium or Bold throws here.
                            throw new NotSupportedException();
                    }
                }
                else
                {
                    return (ControlTemplate)m.FindResource(ShapingPointPushpinTemplate);
                }
            }
            else if (routePoint.IsSelected)
            {
                return (ControlTemplate)m.FindResource(SelectedPushpinTemplate);
            }

            return (ControlTemplate)m.FindResource(StandardPushpinTemplate);
        }

        /// <summary>
        /// Applies the chosen template and builds a tooltip. Example: name "A" with a positive
        /// distance and a pause gives "A - &lt;distance text&gt; - &lt;pause text&gt;". A null name
        /// starts from empty, so the tooltip can begin with " - ". A point or pushpin that is null
        /// is left untouched.
        /// </summary>
        public static void SetPushpinTemplate(EditGpxRoutePointViewModel routePoint)
        {
            if (routePoint != null && routePoint.Pushpin != null)
            {
                routePoint.Pushpin.Template = GetPushpinTemplate(routePoint);

                var tooltipText = routePoint.Name ?? "";

                if (routePoint.DistanceFromStart > 0)
                {
                    tooltipText += " - " + routePoint.DistanceFromStartDisplayText;
                }

                if (routePoint.HasPause)
                {
                    tooltipText += " - " + routePoint.PauseViewModel.DisplayText;
                }

                routePoint.Pushpin.ToolTip = tooltipText;
            }
        }


        public void PreviewTrackOnMap(TrackViewModel track)
        {
            PreviewTracksOnMap(new List<TrackViewModel> { track });
        }

        /// <summary>
        /// Clears the track selection and CurrentTrack before drawing, so the preview replaces the
        /// current track. Only the first two tracks are drawn, but the bounds cover every track's
        /// points, with null point lists counted as empty. An empty or null list just clears the
        /// preview info.
        /// </summary>
        public void PreviewTracksOnMap(List<TrackViewModel> tracks)
        {
            try
            {
                if (IsInitializing) { return; }

                TrackViewModel.ClearSelection(Tracks);
                CurrentTrack = null;

                Map.ClearChildren<Pushpin>();
                Map.ClearChildren<MapPolyline>();

                if (tracks == null || !tracks.Any())
                {
                    TrackOrRouteInfoPreview.Tracks = null;
                    return;
                }

                TrackOrRouteInfoPreview.Tracks = tracks;
                OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));

                foreach (var t in tracks.Take(2))
                {
                    DisplayTrackPreviewOnMap(t, (int)StrokeOpacity, true);
                }

                // Passes false for forced centering, so the bounds call gets no force flag from a
                // preview.
                SetMapBoundsToTrackOrRoute(tracks.SelectMany(r => r.TrackPoints ?? Enumerable.Empty<GpxTrackPoint>()).ToList(), false);
                DisplayRangeMarker();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PreviewTracksOnMap failed: {ex}", "Error");
                MessageBox.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void PreviewRouteOnMap(RouteViewModel route)
        {
            PreviewRoutesOnMap(new List<RouteViewModel> { route });
        }

        /// <summary>
        /// Like the track preview: it clears the route selection and draws only the first two
        /// routes, with bounds over all of them. Preview POI pushpins are captured before clearing
        /// and re-added afterwards. On empty input it returns before restoring them.
        /// </summary>
        public void PreviewRoutesOnMap(List<RouteViewModel> routes)
        {
            try
            {
                if (IsInitializing) { return; }

                RouteViewModel.ClearSelection(Routes);
                CurrentRoute = null;

                // Keeps pushpins whose DataContext is a PoiViewModel marked as a preview item. The
                // cast when restoring relies on this filter.
                var poiPushpins = Map.Children
                    .OfType<Pushpin>()
                    .Where(p => (p.DataContext as PoiViewModel)?.IsPreviewItem == true)
                    .ToList();

                Map.ClearChildren<Pushpin>();
                Map.ClearChildren<MapPolyline>();

                if (routes == null || !routes.Any())
                {
                    TrackOrRouteInfoPreview.Routes = null;
                    return;
                }

                TrackOrRouteInfoPreview.Routes = routes;
                OnPropertyChanged(nameof(IsRoutingOptionsInfoViewEnabled));

                foreach (var r in routes.Take(2))
                {
                    DisplayRoutePreviewOnMap(r, (int)StrokeOpacity, true);
                }

                SetMapBoundsToRoute(routes.SelectMany(r => r.RoutePoints).ToList());

                if (poiPushpins != null && poiPushpins.Any())
                {
                    foreach (var pushpin in poiPushpins.Select(i => i.DataContext))
                    {
                        Map.TryAddOrReplacePOI((PoiViewModel)pushpin);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PreviewRouteOnMap failed: {ex}", "Error");
                MessageBox.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion
    }
}
