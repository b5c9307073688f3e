/*
 * Turns a track's points into colour-band samples by speed or by elevation, averages segment
 * speeds, builds styled map polylines and pushpins, and handles the commands and messages that
 * refresh, delete and create tracks and routes. These handlers share the view model's Tracks and
 * Routes collections, the selection flags on their items, and CurrentTrack and CurrentRoute. They
 * change selection before they build a current view model or redraw, so whatever is displayed
 * reflects the new selection. A track or route whose hydration has failed is retried first, and if
 * it still fails it is reported and never displayed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Mapper;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using Location = Microsoft.Maps.MapControl.WPF.Location;
using MapPolyline = Microsoft.Maps.MapControl.WPF.MapPolyline;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase,
        IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Builds (speed-range index, point) pairs for colouring a track by speed. It starts with
        /// the first timed point at index 0, then walks the timed points through GetNth(step). Each
        /// sample's speed is its valid measured speed or else distance per hour since the previous
        /// sample. The list ends with the track's last point at index 0, whether or not that point
        /// has a time. A null or empty track, or one with no time stamps at all, yields an empty
        /// list.
        /// </summary>
        private List<KeyValuePair<int, GpxTrackPoint>> CalculateSpeedRangeIndex(CurrentTrackViewModel currentTrack)
        {
            var results = new List<KeyValuePair<int, GpxTrackPoint>>();

            if (currentTrack == null || currentTrack.TrackPoints == null || currentTrack.TrackPoints.Count == 0)
            {
                return results;
            }

            var step = 1;

            // Only tracks over 10000 points are thinned, e.g. 25000 points gives 2.5, which rounds
            // to even as 2, while 35000 gives 3.5 and rounds to 4.
            if (currentTrack.TrackPoints.Count > 10000)
            {
                // By default we get about 10000 sample points.
                step = (int)Math.Round((float)currentTrack.TrackPoints.Count / 10000d, MidpointRounding.ToEven);
            }

            // FirstOrDefault gives null when the track has points but none carries a time stamp,
            // so a track without any times returns an empty list.
            var startPoint = currentTrack.TrackPoints.FirstOrDefault(p => p.Time.HasValue);
            if (startPoint == null)
            {
                return results;
            }
            // The first pair always uses index 0 rather than a computed speed range.
            results.Add(new KeyValuePair<int, GpxTrackPoint>(0, startPoint));

            foreach (var endPoint in currentTrack.TrackPoints.Where(p => p.Time.HasValue).GetNth(step))
            {
                var distance = endPoint.GetDistanceFrom(startPoint);

                // Samples closer than this to the previous one add no pair, but startPoint still
                // moves on below, so the next speed is measured from the skipped sample.
                if (distance > 0.0001)
                {
                    double? speed = null;

                    if (endPoint.MeasuredSpeed.IsValid())
                    {
                        speed = endPoint.MeasuredSpeed.Value;
                    }
                    else
                    {
                        // Equal or backwards time stamps give TotalHours of zero or less and leave
                        // speed null, so no pair is added for that sample.
                        var duration = endPoint.Time - startPoint.Time;

                        if (duration != null && duration.Value.TotalHours > 0)
                        {
                            speed = distance / duration.Value.TotalHours;
                        }
                    }

                    if (speed.IsValid())
                    {
                        // Stores the derived speed on the track point itself, so this call changes
                        // the track's points as a side effect.
                        endPoint.Speed = speed.Value;
                        var speedRangeIndex = SpeedToColorMapping.GetSpeedRangeIndex(endPoint.Speed.Value);
                        results.Add(new KeyValuePair<int, GpxTrackPoint>(speedRangeIndex, endPoint));
                    }
                }

                startPoint = endPoint;
            }

            // Last() takes the final point from all points, not only timed ones, and pairs it with
            // index 0.
            var lastItem = currentTrack.TrackPoints.Last();
            results.Add(new KeyValuePair<int, GpxTrackPoint>(0, lastItem));

            return results;
        }

        /// <summary>
        /// Builds (elevation-range index, point) pairs for colouring a track by height. If any
        /// point has an elevation, the first such point opens the list and the GetNth(step) points
        /// follow. Those points are drawn from all points, and any missing elevation is treated as
        /// 0. If no point has an elevation, every point is added unsampled with the index for 0.
        /// </summary>
        private List<KeyValuePair<int, GpxTrackPoint>> CalculateElevationRangeIndex(CurrentTrackViewModel currentTrack)
        {
            var results = new List<KeyValuePair<int, GpxTrackPoint>>();

            if (currentTrack == null || currentTrack.TrackPoints == null || currentTrack.TrackPoints.Count == 0)
            {
                return results;
            }

            var step = 1;

            // Same thinning rule as the speed version: e.g. 15000 points gives 1.5, which rounds
            // to even as step 2.
            if (currentTrack.TrackPoints.Count > 10000)
            {
                // By default we get about 10000 sample points.
                step = (int)Math.Round((float)currentTrack.TrackPoints.Count / 10000d, MidpointRounding.ToEven);
            }

            if (currentTrack.TrackPoints.Any(p => p.Elevation != null))
            {
                var startPoint = currentTrack.TrackPoints.FirstOrDefault(p => p.Elevation != null);

                if (startPoint != null)
                {
                    var elevationRangeIndex = ElevationToColorMapping.GetElevationRangeIndex(startPoint.Elevation.Value);
                    results.Add(new KeyValuePair<int, GpxTrackPoint>(elevationRangeIndex, startPoint));

                    foreach (var endPoint in currentTrack.TrackPoints.GetNth(step))
                    {
                        // A point without elevation is coloured as if it lay at 0, which keeps the
                        // sample sequence unbroken.
                        elevationRangeIndex = ElevationToColorMapping.GetElevationRangeIndex(endPoint.Elevation ?? 0);
                        results.Add(new KeyValuePair<int, GpxTrackPoint>(elevationRangeIndex, endPoint));

                        startPoint = endPoint;
                    }
                }
            }
            else
            {
                // Without any elevations there is no thinning, so a very long track yields one
                // pair per point here.
                foreach (var endPoint in currentTrack.TrackPoints)
                {
                    var elevationRangeIndex = ElevationToColorMapping.GetElevationRangeIndex(0);
                    results.Add(new KeyValuePair<int, GpxTrackPoint>(elevationRangeIndex, endPoint));
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the plain mean of per-segment speeds, not total distance over total time. For
        /// example, segments of 10 and 20 average to 15 even if the second took much longer. A
        /// segment uses the end point's valid measured speed, else distance per hour from both time
        /// stamps. Segments missing a time or with non-positive duration are skipped. Returns 0
        /// when no segment speed is found, e.g. for zero or one point.
        /// </summary>
        private double CalculateAverageSpeed(List<GpxTrackPoint> trackPoints)
        {
            var speeds = new List<double>();
            GpxTrackPoint startPoint = null;

            foreach (var endPoint in trackPoints)
            {
                if (startPoint != null)
                {
                    var distance = endPoint.GetDistanceFrom(startPoint);

                    if (endPoint.MeasuredSpeed.IsValid())
                    {
                        speeds.Add(endPoint.MeasuredSpeed.Value);
                    }
                    else if (endPoint.Time != null)
                    {
                        if (startPoint.Time != null)
                        {
                            var duration = (endPoint.Time.Value - startPoint.Time.Value).TotalHours;

                            if (duration > 0)
                            {
                                speeds.Add(distance / duration);
                            }
                        }
                    }
                }

                // startPoint advances after every point, skipped or not, so each segment always
                // pairs neighbouring points.
                startPoint = endPoint;
            }

            if (speeds.Count > 0)
            {
                return speeds.Average();
            }

            return 0;
        }

        /// <summary>
        /// Makes an empty polyline coloured by the ColorHelper palette index, with round caps and
        /// joins. Callers fill the Locations collection afterwards.
        /// </summary>
        private MapPolyline CreatePolyLine(int colorIndex, double width, double opacity, string tag = null)
        {
            var line = new MapPolyline();
            line.StrokeThickness = width;
            line.Stroke = new SolidColorBrush(ColorHelper.GetColor(colorIndex));
            line.Opacity = opacity;
            line.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;
            line.Locations = new LocationCollection();
            line.Tag = tag;

            return line;
        }

        /// <summary>
        /// Same as the palette overload but takes an explicit colour.
        /// </summary>
        private MapPolyline CreatePolyLine(System.Windows.Media.Color color, double width, double opacity, string tag = null)
        {
            var line = new MapPolyline();
            line.StrokeThickness = width;
            line.Stroke = new SolidColorBrush(color);
            line.Opacity = opacity;
            line.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;
            line.Locations = new LocationCollection();
            line.Tag = tag;

            return line;
        }

        /// <summary>
        /// Uses the view model's StrokeThickness and the saved stroke opacity instead of
        /// caller-supplied values. It applies a dash pattern only when one is passed.
        /// </summary>
        private MapPolyline CreatePolyLine(System.Windows.Media.Color segmentColor, string tag, System.Windows.Media.DoubleCollection strokeDashArray = null)
        {
            var line = new MapPolyline();
            // The cast truncates, e.g. a thickness of 3.7 draws as 3.
            line.StrokeThickness = (int)StrokeThickness;
            line.Stroke = new SolidColorBrush(segmentColor);
            line.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;
            line.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;
            line.Locations = new LocationCollection();

            // A saved opacity of 0 or less is ignored, so the polyline keeps its default opacity
            // instead of becoming invisible.
            if (Settings.Default.StrokeOpacity > 0)
            {
                line.Opacity = Settings.Default.StrokeOpacity;
            }

            if (strokeDashArray != null)
            {
                line.StrokeDashArray = strokeDashArray;
            }

            line.Tag = tag;

            return line;
        }

        /// <summary>
        /// Adds a plain pushpin labelled with text at the point's coordinates. A null point adds
        /// nothing. The colour code is parsed by WPF's ColorConverter, so a string it cannot parse
        /// makes this call throw.
        /// </summary>
        private void AddPushpinToMap(CustomMap map, GpxTrackPoint location, string text, string colorCode = null)
        {
            if (location != null)
            {
                var pin = new Pushpin();
                pin.Content = text;

                if (colorCode != null)
                {
                    pin.Background = new SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(colorCode)));
                }

                pin.Location = new Location(location.Latitude, location.Longitude);
                map.TryAddPushPin(pin);
            }
        }

        private void AddCustomPushpinToMap(CustomMap map, GpxTrackPoint location, string text, string templateName)
        {
            if (location != null)
            {
                // FindResource looks the template up through the parent's resource tree and throws
                // if the key is not found. The pin keeps the template name in its Tag.
                var template = (ControlTemplate)this.Parent.FindResource(templateName);
                var pin = new Pushpin();
                pin.Tag = templateName;
                pin.Template = template;

                if (!string.IsNullOrEmpty(text))
                {
                    pin.Content = text;
                }

                pin.Location = new Location(location.Latitude, location.Longitude);
                map.TryAddPushPin(pin);
            }
        }

        /// <summary>
        /// Adds a break marker using the BreaksPushpinTemplate resource, labelled with the break
        /// length. The default colour is the hex code in the signature.
        /// </summary>
        private void AddBreakPushpinToMap(CustomMap map, GpxTrackPointBreak location, double minutes, string colorCode = "#008000")
        {
            if (location != null)
            {
                var template = (ControlTemplate)this.Parent.FindResource("BreaksPushpinTemplate");
                var pin = new Pushpin();
                pin.Template = template;
                // From 60 minutes up the label shows hours with one decimal, e.g. 90 becomes
                // "1.5h". Below that it shows whole minutes rounded to even, e.g. 44.5 becomes
                // "44m" and 45.5 becomes "46m".
                pin.Content = minutes >= 60 ? string.Format("{0:0.0}h", TimeSpan.FromMinutes(minutes).TotalHours) : string.Format("{0}m", (int)Math.Round(minutes, MidpointRounding.ToEven));

                if (colorCode != null)
                {
                    pin.Background = new SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(colorCode)));
                }

                pin.Location = new Location(location.Latitude, location.Longitude);
                map.TryAddPushPin(pin);
            }
        }

        /// <summary>
        /// Redisplays the track with this GUID, and an unknown GUID does nothing. Being async void,
        /// it lets any exception thrown after the await escape to the caller's synchronisation
        /// context instead of to a caller.
        /// </summary>
        private async void ExecuteRefreshTrack(string trackId)
        {
            var track = this.Tracks.FirstOrDefault(t => t.GUID == trackId);

            if (track != null)
            {
                // A failed hydration gets one retry, and if EnsureHydrated still fails the failure
                // is reported and nothing is shown.
                if (track.HasHydrationFailed)
                {
                    track.RetryHydration();
                    if (!track.EnsureHydrated())
                    {
                        ReportFailedHydration(track.Name);
                        return;
                    }
                }

                if (!track.HasTrackMetrics)
                {
                    // Metrics are computed before display so the new current track view model can
                    // use them.
                    await track.CalculateMetrics();
                }

                // Selection is reset and this track selected before CurrentTrack is built from a
                // copy of all tracks, so the new view model sees the updated flags.
                this.Tracks.ToList().ForEach(r => r.IsSelected = false);
                this.Routes.ToList().ForEach(r => r.IsSelected = false);
                track.IsSelected = true;

                CurrentTrack = new CurrentTrackViewModel(this.Tracks.ToList());
                DisplayTrackOnMap(CurrentTrack, true);

                Messenger.Default.Send(new ReloadTrackMessage());
            }
        }

        /// <summary>
        /// Route counterpart of ExecuteRefreshTrack: it retries a failed hydration, makes this
        /// route the only selected item, redraws it with zoom reset and sends ReloadRouteMessage.
        /// </summary>
        private void ExecuteRefreshRoute(string routeId)
        {
            var route = this.Routes.FirstOrDefault(r => r.GUID == routeId);

            if (route != null)
            {
                if (route.HasHydrationFailed)
                {
                    route.RetryHydration();
                    if (!route.EnsureHydrated())
                    {
                        ReportFailedHydration(route.Name);
                        return;
                    }
                }

                this.Tracks.ToList().ForEach(r => r.IsSelected = false);
                this.Routes.ToList().ForEach(r => r.IsSelected = false);
                route.IsSelected = true;
                DisplayRouteOnMap(route, true);

                Messenger.Default.Send(new ReloadRouteMessage());
            }
        }

        /// <summary>
        /// Removes the track if the GUID matches, then always turns off analysis and hides the
        /// track editor. Exceptions raised here are shown in an error message box.
        /// </summary>
        private void ExecuteDeleteTrack(string trackGuid)
        {
            try
            {
                var trackToDelete = this.Tracks.FirstOrDefault(t => t.GUID == trackGuid);

                if (trackToDelete != null)
                {
                    this.Tracks.Remove(trackToDelete);
                }

                this.AnalysisViewModel.IsAnalysisActive = false;

                this.IsTrackEditorVisible = false;

                // The map is reset only when no track and no route remain selected. InitMap runs
                // fire-and-forget, so its failures are traced rather than reaching the catch
                // below.
                if (!this.Tracks.Any(t => t.IsSelected))
                {
                    if (!this.Routes.Any(r => r.IsSelected))
                    {
                        InitMap(true).FireAndForgetSafe(ex =>
                            Trace.WriteLine($"InitMap failed: {ex}", "Error"));
                    }
                }

                // The track list is persisted even when no track was removed.
                PersistListOfAdditionalTracks();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Route counterpart of ExecuteDeleteTrack. The route editor is hidden before the lookup,
        /// so it closes even for an unknown GUID.
        /// </summary>
        private void ExecuteDeleteRoute(string routeGuid)
        {
            try
            {
                this.IsRouteEditorVisible = false;

                var routeToDelete = this.Routes.FirstOrDefault(t => t.GUID == routeGuid);

                if (routeToDelete != null)
                {
                    this.Routes.Remove(routeToDelete);
                }

                if (!this.Tracks.Any(t => t.IsSelected) && !this.Routes.Any(r => r.IsSelected))
                {
                    InitMap(true).FireAndForgetSafe(ex =>
                        Trace.WriteLine($"InitMap failed: {ex}", "Error"));

                    // If nothing is selected anymore make sure the connected route mode is switched off as well.
                    IsConnectedRoutesEnabled = false;
                }
                else
                {
                    // Keep showing the current route while the connected route mode is on.
                    if (IsConnectedRoutesEnabled && this.CurrentRoute != null)
                    {
                        // Redraws the current route with zoom reset after a deletion while
                        // connected-route mode is on.
                        DisplayRouteOnMap(this.CurrentRoute, true);
                    }
                }

                PersistListOfAdditionalTracks();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Awaits CreateRouteFromLocationAsync, which catches its own exceptions. A null location
        /// starts the route at the map centre.
        /// </summary>
        private async Task ExecuteCreateRouteCommandAsync(Location startLocation = null)
        {
            await CreateRouteFromLocationAsync(startLocation);
        }

        private void ExecuteCollectAllWindowsCommand()
        {
            // Hands the Parent window to WindowPositionManager.Current.CollectChildWindows.
            WindowPositionManager.Current.CollectChildWindows(Parent);
        }

        /// <summary>
        /// Starts a new one-point route and makes it current. A null location uses the map centre
        /// through CreateInitialPointOfNewRoute, and a null result there aborts quietly. A given
        /// location gets its name from WayPointResolver. Any exception is traced and shown in a
        /// message box.
        /// </summary>
        public async Task CreateRouteFromLocationAsync(Location startLocation)
        {
            try
            {
                EditGpxRoutePointViewModel initialRoutePoint;

                if (startLocation == null)
                {
                    initialRoutePoint = CreateInitialPointOfNewRoute(this.Map.Center);

                    if (initialRoutePoint == null)
                    {
                        return;
                    }
                }
                else
                {
                    initialRoutePoint = new EditGpxRoutePointViewModel(startLocation, 1)
                    {
                        Name = await this.WayPointResolver.TryFindLocationNameAsync(startLocation.Latitude, startLocation.Longitude)
                    };
                }

                initialRoutePoint.AlignPushpin();

                // Clearing CurrentTrack and both selections first leaves the new route as the only
                // selected item.
                this.CurrentTrack = null;

                TrackViewModel.ClearSelection(this.Tracks);
                RouteViewModel.ClearSelection(this.Routes);

                var newRoute = new RouteViewModel(this.Routes.Count, new GpxRoute());
                initialRoutePoint.IsSelected = true;
                newRoute.RoutePoints.Add(initialRoutePoint);
                newRoute.IsSelected = true;

                this.CurrentRoute = newRoute;

                AddRouteToRoutes(newRoute);

                // Routing overlays are redrawn only when some exist and the overlay display is
                // active.
                if (this.RoutingOverlaysViewModel.HasRoutingOverlays && this.RoutingOverlaysViewModel.IsRoutingOverlayActive)
                {
                    DisplayRoutingOverlaysOnMap(this.RoutingOverlaysViewModel.RoutingOverlays.ToList());
                }

                if (this.CurrentRoute.StartPoint != null && this.CurrentRoute.StartPoint.Location != null)
                {
                    if (this.CurrentRoute.StartPoint.Location.IsValid())
                    {
                        // Zoom is reset only when the start point lies outside the map's current
                        // bounding rectangle, e.g. a point already in view keeps the current zoom.
                        var resetZoom = !this.Map.BoundingRectangeContainsLocation(this.CurrentRoute.StartPoint.Location);
                        DisplayRouteOnMap(newRoute, resetZoom, resetZoom);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Adding a new route failed: {e}", "Error");
                MessageBoxEx.Show("Adding a new route failed: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a location to the current route, or starts a new route when there is no current
        /// route or it has at most one point. A null or invalid location is ignored.
        /// </summary>
        public async Task StartRouteAtLocationAsync(Location startLocation)
        {
            try
            {
                if (startLocation == null || !startLocation.IsValid())
                {
                    return;
                }

                if (this.CurrentRoute == null || this.CurrentRoute.RoutePoints.Count <= 1)
                {
                    await CreateRouteFromLocationAsync(startLocation);
                    return;
                }

                var startPoint = new GpxRoutePoint
                {
                    Latitude = startLocation.Latitude,
                    Longitude = startLocation.Longitude,
                    Name = await this.WayPointResolver.TryFindLocationNameAsync(startLocation.Latitude, startLocation.Longitude)
                };

                // The new point is named by WayPointResolver and coloured black before it is
                // inserted into the current route.
                var routePoint = new EditGpxRoutePointViewModel(startPoint, 0, startPoint.Name, System.Windows.Media.Color.FromRgb(0, 0, 0));
                this.CurrentRoute.InsertRoutePoint(routePoint, true, true);

                // Route calculation is queued through RoutingManager, so DisplayRouteOnMap here
                // can run before the calculated route is ready.
                RoutingManager.Current.CalculateRouteQueued(this.CurrentRoute);
                DisplayRouteOnMap(this.CurrentRoute);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Inserting a route point to the current route failed: {e}", "Error");
                MessageBoxEx.Show("Inserting a route point to the current route failed: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds and selects a new route from a message's points, and a message with fewer than
        /// two points is ignored. The colour comes from ColorHelper.GetNewRouteColor, chosen
        /// against the existing routes. When auto routing is on, the calculation is awaited before
        /// the route is added, so the route joins the list already calculated.
        /// </summary>
        private async void OnCreateRouteFromRoutePoints(CreateRouteFromRoutePointsMessage message)
        {
            if (message.RoutePoints == null || message.RoutePoints.Count <= 1)
            {
                return;
            }

            try
            {
                this.CurrentTrack = null;

                TrackViewModel.ClearSelection(this.Tracks);
                RouteViewModel.ClearSelection(this.Routes);

                var newRoute = new RouteViewModel(this.Routes.Count, new GpxRoute(message.RoutePoints))
                {
                    Color = ColorHelper.GetNewRouteColor(this.Routes.ToList())
                };

                if (IsAutoRoutingEnabled)
                {
                    await RoutingManager.Current.CalculateRoute(newRoute);
                }

                newRoute.IsSelected = true;

                this.CurrentRoute = newRoute;

                AddRouteToRoutes(newRoute);

                if (this.RoutingOverlaysViewModel.HasRoutingOverlays && this.RoutingOverlaysViewModel.IsRoutingOverlayActive)
                {
                    DisplayRoutingOverlaysOnMap(this.RoutingOverlaysViewModel.RoutingOverlays.ToList());
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Adding a new route failed: {e}", "Error");
                MessageBoxEx.Show("Adding a new route failed: " + e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Forwards an open request for the track, or else for the route, only while info sites,
        /// sharing and video rendering are all inactive. When a message has both, the track wins.
        /// </summary>
        private void OnOpenRouteInTomTomPlan(OpenTrackOrRouteInTomTomPlanMessage message)
        {
            if (!IsInfoSitesViewActive && !IsSharingActive && !IsRenderVideoActive && message.HasTrack)
            {
                ExecuteOpenTrackInTomTomPlanCommand(message.TrackViewModel.GUID);
            }
            else if (!IsInfoSitesViewActive && !IsSharingActive && !IsRenderVideoActive && message.HasRoute)
            {
                ExecuteOpenRouteInTomTomPlanCommand(message.RouteViewModel.GUID);
            }
        }
    }
}
