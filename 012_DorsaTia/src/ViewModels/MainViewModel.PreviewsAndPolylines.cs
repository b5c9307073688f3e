using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using Location = Microsoft.Maps.MapControl.WPF.Location;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        public void PreviewRoutingOverlayOnMap(RoutingOverlayViewModel overlay)
        {
            this.PreviewRoutingOverlaysOnMap(new List<RoutingOverlayViewModel> { overlay });
        }

        public void PreviewRoutingOverlaysOnMap(List<RoutingOverlayViewModel> overlays)
        {
            try
            {
                if (IsInitializing)
                {
                    return;
                }

                // Preview pushpins are collected before the map is cleared, so they can be put
                // back after the overlays are drawn. Without this the start pins of the preview
                // would disappear.
                List<Pushpin> startPushpines = Map.Children.OfType<Pushpin>().Where(p => (p.DataContext as PoiViewModel)?.IsPreviewItem ?? false).ToList();

                // Every pushpin and polyline is removed, not only earlier overlays. Tracks and
                // routes shown before are gone after this call.
                Map.ClearChildren<Pushpin>();
                Map.ClearChildren<MapPolyline>();

                // With no overlays the map stays cleared and only the route preview info is reset.
                // The routing overlay flag is left unchanged.
                if (overlays == null || !overlays.Any())
                {
                    this.TrackOrRouteInfoPreview.Routes = null;
                    return;
                }

                this.RoutingOverlaysViewModel.IsRoutingOverlayActive = true;
                this.TrackOrRouteInfoPreview.RoutingOverlays = overlays;

                this.OnPropertyChanged("IsRoutingOptionsInfoViewEnabled");

                this.DisplayRoutingOverlaysOnMap(overlays);
                // Bounds follow only the first overlay, even when several are drawn.
                this.SetMapBoundsToRoutingOverlay(overlays.FirstOrDefault());

                if (startPushpines != null && startPushpines.Any())
                {
                    foreach (PoiViewModel poi in startPushpines.Select(i => i.DataContext))
                    {
                        Map.TryAddOrReplacePOI(poi);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("PreviewRouteOnMap failed: {0}", e), "Error");
                MessageBoxEx.Show(e.Message, new object[]
                {
                    Properties.Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                });
            }
        }

        private void UpdateRangeMarker()
        {
            this.ResetRangeMarker();
            this.RefreshMap();
        }

        public MapPolyline RangeMarker => RangeMarkerHelper.RangeMarker;

        public Color RangeMarkerColor => RangeMarkerHelper.RangeMarkerColor;

        public double RangeMarkerWidth => RangeMarkerHelper.RangeMarkerWidth;

        public double RangeMarkerOpacity => RangeMarkerHelper.RangeMarkerOpacity;

        private void DisplaySingleRouteOnMap(RouteViewModel route, int opacity, bool showPushpins)
        {
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route));
            }

            if (Properties.Settings.Default.IsViewportRenderingEnabled)
            {
                this.DisplaySingleRouteViewportBased(route, opacity, showPushpins);
                return;
            }

            int routesIndex = Routes.IndexOf(route);
            MapPolyline polyline = null;

            if (!showPushpins)
            {
                // create a line to display the route
                polyline = CreateRoutePolyline(route, routesIndex, true);
                if (route.HasWarnings && Properties.Settings.Default.IsHighliteWarningsEnabled)
                {
                    polyline.StrokeDashArray = StrokeDashArrayWarning;
                }
            }

            var routePointsWithLocation = route.RoutePoints.Count(p => p.HasLocation);
            List<Pushpin> pushpinList = new List<Pushpin>();

            // when a track is displayed as a route, a lot of unnecessary route points may be calculated. This may lead to a rendering issue,
            // because for every route point a pushpin is created in the end. So the maximum amount of pushpins to be created is determined
            // by the current route display option setting and the number of generated points

            double maxRoutePointsToCreate = this.SettingsViewModel.CurrentRouteDisplayOption;
            double numberOfPointsNeeded = route.CalculatedPoints?.Count() ?? 0;

            // Stays 1 when the route needs no more points than the setting allows, so every
            // calculated point is drawn.
            double factor = 1;    // the default which let the below calculation give a reduction factor of 1

            // more points needed than setting tells us to display?
            if (numberOfPointsNeeded > maxRoutePointsToCreate)
            {
                // Thinning factor: with 1200 calculated points and a display setting of 300 the
                // factor is 4, so GetNth keeps every 4th point. The cast to int below truncates,
                // e.g. 1000 / 300 = 3.33 gives every 3rd point.
                factor = numberOfPointsNeeded / maxRoutePointsToCreate;
                if (factor < 1)
                {
                    factor = 1;
                }
            }

            // create all pushpins for the route points
            foreach (var p in route.RoutePoints.Where(p => p.HasLocation))
            {
                // Pushpins are made only below 500 located route points. Larger routes are drawn
                // as lines without pins to keep rendering cheap.
                if (showPushpins && this.IsPushpinsEnabled && routePointsWithLocation < 500)
                {
                    // Route point numbers are 1-based and the colour and polyline index are
                    // 0-based, so point 1 uses index 0.
                    int index = p.Number - 1;
                    p.Color = p.ErmittleAnzeigefarbe(index, route);

                    if (p.Pushpin != null)
                    {
                        p.Pushpin.Background = new SolidColorBrush(p.Color);
                    }

                    SetPushpinTemplate(p);
                    pushpinList.Add(p.Pushpin);
                }

                // With pushpins shown, each route point gets its own polyline from this point to
                // the next. That way each segment can carry its own colour, dash pattern and click
                // handlers. Without pushpins, a single polyline made before the loop collects
                // every location.
                if (showPushpins)
                {
                    // create a new line
                    polyline = CreateRoutePolyline(route, p.Number - 1, Properties.Settings.Default.IsCustomRoutePointColorsEnabled);
                    if (p.HasWarnings && Properties.Settings.Default.IsHighliteWarningsEnabled)
                    {
                        polyline.StrokeDashArray = StrokeDashArrayWarning;
                    }

                    polyline.PreviewMouseLeftButtonDown += this.MapPolyline_PreviewMouseLeftButtonDown;
                    polyline.PreviewMouseLeftButtonUp += this.MapPolyline_PreviewMouseLeftButtonUp;
                }

                polyline.Locations.Add(p.RoutePoint.GetLocation());

                if (p.HasCalculatedRoute)
                {
                    // calculated route which is currently in use?
                    // a calculated route is added to the current locations of the polyline
                    if (this.IsDisplayAlternativeRoutesEnabled && route.AlternativeRouteIndex.GetValueOrDefault() > 0 && p.AlternativeRoute != null)
                    {
                        // take every nth point of the calculated route points
                        foreach (var locationPoint in p.AlternativeRoute.RoutePoints.GetNth((int)factor))
                        {
                            // The distance result is not used; only the location is added.
                            locationPoint.GetDistanceFrom(p.RoutePoint);
                            polyline.Locations.Add(locationPoint.GetLocation());
                        }
                    }
                    else
                    {
                        // take every nth point of the calculated route points
                        foreach (var locationPoint in p.CurrentCalculatedRoute.RoutePoints.GetNth((int)factor))
                        {
                            locationPoint.GetDistanceFrom(p.RoutePoint);
                            polyline.Locations.Add(locationPoint.GetLocation());
                        }
                    }

                    // append the next route point if existing to complete the path
                    var next = route.RoutePoints.Where(rp => rp.HasLocation).GetNext(p);

                    if (next != null)
                    {
                        polyline.Locations.Add(next.GetLocation());
                    }
                }
                else if (showPushpins)
                {
                    var next = route.RoutePoints.Where(rp => rp.HasLocation).GetNext(p);

                    if (next != null)
                    {
                        polyline.Locations.Add(next.GetLocation());
                    }
                }

                if (showPushpins)
                {
                    int idx = Map.Children.Add(polyline);
                    // Opacity is given as a percentage from 0 to 100; 60 becomes 0.6.
                    Map.Children[idx].Opacity = opacity / 100.0;
                }
            }

            // a track is displayed as a route
            // add polyline for the 'route' to the map
            if (polyline != null && !showPushpins)
            {
                // Only the down handler is attached here. Releasing the mouse over this single
                // line does not end a rubber-band drag.
                polyline.PreviewMouseLeftButtonDown += this.MapPolyline_PreviewMouseLeftButtonDown;
                int idx = Map.Children.Add(polyline);
                Map.Children[idx].Opacity = opacity / 100.0;
            }

            if (pushpinList.Count > 0)
            {
                // add all pushpins to the map
                foreach (var pushpin in pushpinList)
                {
                    Map.TryAddPushPin(pushpin);
                }
            }

            // only one route point?
            if (route.IsValid && route.RoutePoints.Count() == 1 && !Map.BoundingRectangeContainsLocation(route.RoutePoints.First().Location))
            {
                Map.Center = route.RoutePoints.First().Location;
            }

            this.DisplayRangeMarker();
            Messenger.Default.Send<DisplaySingleTrackOrRouteOnMapMessage>(new DisplaySingleTrackOrRouteOnMapMessage(route));
        }

        internal void DisplayRangeMarker()
        {
            if (this.MyLocation != null && this.IsRangeMarkerEnabled)
            {
                // The marker is found by name, so RangeMarker must carry the name "RangeMarker" or
                // it is added a second time.
                if (!Map.Children.OfType<MapPolyline>().Any(l => l.Name == nameof(this.RangeMarker)))
                {
                    this.Map.Children.Add(this.RangeMarker);
                }
                else
                {
                    // remove and add it again; this will push it back to the end of the map children, which is necessary
                    // when the map view was changed (zoomed or moved) and the marker is enabled.
                    // this ensures that the marker will then being displayed at the uppermost position and not
                    // drawn upon by any route or track which was displayed later
                    this.Map.Children.Remove(this.RangeMarker);
                    this.Map.Children.Add(this.RangeMarker);
                }
            }
            else
            {
                this.ResetRangeMarker();
            }
        }

        #region CreatePolyline overloads

        /// <summary>
        /// Creates the polyline for a track
        /// </summary>
        /// <param name="track">the track used</param>
        /// <param name="colorIndex">color index value</param>
        /// <param name="isRouteCustomColorEnabled">Variable that describes if a custom color may be set</param>
        public MapPolyline CreateTrackPolyline(CurrentTrackViewModel track, int colorIndex, bool isRouteCustomColorEnabled = true)
        {
            MapPolyline polyLine;

            // When track colouring is on, the colour comes from the index and overrides a colour
            // stored with the track. isRouteCustomColorEnabled has no effect in this method.
            if (this.IsTrackColoringEnabled)
            {
                // color may not be set by a route or route point
                polyLine = this.CreatePolyLine(ColorHelper.GetColor(colorIndex), track.GUID);
            }
            else if (!string.IsNullOrEmpty(track.Track.DisplayColorHex))
            {
                // color is not by a route and a color is set for the track
                polyLine = this.CreatePolyLine(ColorHelper.FromHexString(track.Track.DisplayColorHex), track.GUID);
            }
            else
            {
                // color is not by a route and no color is set for the track
                polyLine = this.CreatePolyLine(ColorHelper.GetColor(Properties.Settings.Default.CurrentTrackColorIndex), track.GUID);
            }

            return polyLine;
        }

        /// <summary>
        /// Creates the polyline for a route
        /// </summary>
        /// <param name="route">the route used</param>
        /// <param name="colorIndex">color index value</param>
        /// <param name="isRouteCustomColorEnabled">Variable that describes if a custom color may be set</param>
        public MapPolyline CreateRoutePolyline(RouteViewModel route, int colorIndex, bool isRouteCustomColorEnabled = true)
        {
            MapPolyline polyLine;

            // color may not be set by a route or route point
            if (!isRouteCustomColorEnabled)
            {
                // With custom colours disabled the colour comes only from colorIndex, and route
                // and setting colours are ignored.
                polyLine = this.CreatePolyLine(ColorHelper.GetColor(colorIndex), route.GUID);
            }
            else if (this.IsTrackColoringEnabled)
            {
                if (!string.IsNullOrEmpty(route.GetDisplayColorHex()))
                {
                    // color is set by the route itself
                    polyLine = this.CreatePolyLine(route.Color, route.GUID);
                }
                else
                {
                    // color of the route has not been set
                    polyLine = this.CreatePolyLine(ColorHelper.GetColor(colorIndex), route.GUID);
                }
            }
            else if (!string.IsNullOrEmpty(route.GetDisplayColorHex()))
            {
                // color is not by a route and a color is set for the route
                polyLine = this.CreatePolyLine(route.Color, route.GUID);
            }
            else
            {
                // color is not by a route and no color is set for the track
                polyLine = this.CreatePolyLine(ColorHelper.GetColor(Properties.Settings.Default.CurrentTrackColorIndex), route.GUID);
            }

            return polyLine;
        }

        #endregion

        private void DisplayTrackPreviewOnMap(TrackViewModel track, int opacity, bool showPushpins)
        {
            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }

            var trackPoints = track.TrackPoints;
            if (trackPoints == null || trackPoints.Count == 0)
            {
                Trace.WriteLine($"MainViewModel.DisplayTrackPreviewOnMap: '{track.Name}' hat keine Punkte ({track.GpxSourceFilePath})", "Error");
                return;
            }

            // This is set before drawing, so the preview info shows the track even when the map
            // would not change.
            this.TrackOrRouteInfoPreview.Tracks = new List<TrackViewModel> { track };

            // Start and stop pins are numbered 1 and 2.
            int index = 1;
            MapPolyline polyLine = null;

            if (!string.IsNullOrEmpty(track.GetDisplayColorHex()))
            {
                // color is set by the track itself
                polyLine = this.CreatePolyLine(track.Color, track.GUID);
            }
            else
            {
                // default color for preview
                polyLine = this.CreatePolyLine(System.Windows.Media.Color.FromRgb(255, 0, 0), track.GUID);
            }

            // create all trackpoints for the track
            foreach (var p in trackPoints)
            {
                polyLine.Locations.Add(p.GetLocation());
            }

            // add polyline for the track to the map
            if (polyLine != null)
            {
                polyLine.PreviewMouseLeftButtonDown += this.MapPolyline_PreviewMouseLeftButtonDown;
                int idx = Map.Children.Add(polyLine);
                Map.Children[idx].Opacity = opacity / 100.0;
            }

            if (this.IsPushpinsEnabled)
            {
                // an item at the beginning of the track ?
                this.AddCustomPushpinToMap(this.Map, trackPoints.FirstOrDefault(), (index++).ToString(), StartPushpinTemplate);

                // an item at the end of the track ?
                this.AddCustomPushpinToMap(this.Map, trackPoints.LastOrDefault(), (index++).ToString(), StopPushpinTemplate);
            }

            // Bounds are moved without zooming, so the current zoom level is kept.
            SetMapBoundsToTrackOrRoute(trackPoints, false);  // we do not want a zoom here!
            this.DisplayRangeMarker();
        }

        private void DisplayTracksPreviewOnMap(List<TrackViewModel> tracks, int opacity, bool showPushpins)
        {
            // An empty list raises ArgumentNullException as well, not only null.
            if (tracks == null || !tracks.Any())
            {
                throw new ArgumentNullException(nameof(tracks));
            }

            this.TrackOrRouteInfoPreview.Tracks = tracks;

            int index = 1;

            // A copy of the list is iterated, so changes to the list during drawing do not break
            // the loop.
            foreach (TrackViewModel track in tracks.ToList())
            {
                MapPolyline polyLine = null;

                if (!string.IsNullOrEmpty(track.GetDisplayColorHex()))
                {
                    // color is set by the track itself
                    polyLine = this.CreatePolyLine(track.Color, track.GUID);
                }
                else
                {
                    // default color for preview
                    polyLine = this.CreatePolyLine(System.Windows.Media.Color.FromRgb(255, 0, 0), track.GUID);
                }

                var trackPoints = track.TrackPoints;
                if (trackPoints == null || trackPoints.Count == 0)
                {
                    Trace.WriteLine($"MainViewModel.DisplayTracksPreviewOnMap: '{track.Name}' hat keine Punkte ({track.GpxSourceFilePath})", "Error");
                    continue;
                }

                // Each track is trimmed to a share of its points that shrinks as more tracks are
                // shown. With 2 tracks of 800 points, part is 800 / 8 = 100. Integer division
                // gives 0 when a track has fewer points than 4 times the number of tracks.
                var part = trackPoints.Count / (tracks.Count * 4);

                // create all trackpoints for the track
                foreach (var p in trackPoints.TakeMax(part))
                {
                    polyLine.Locations.Add(p.GetLocation());
                }

                // add polyline for the track to the map
                if (polyLine != null)
                {
                    polyLine.PreviewMouseLeftButtonDown += this.MapPolyline_PreviewMouseLeftButtonDown;
                    int idx = Map.Children.Add(polyLine);
                    Map.Children[idx].Opacity = opacity / 100.0;
                }

                if (this.IsPushpinsEnabled)
                {
                    // an item at the beginning of the track ?
                    this.AddCustomPushpinToMap(this.Map, trackPoints.FirstOrDefault(), (index++).ToString(), StartPushpinTemplate);

                    // an item at the end of the track ?
                    this.AddCustomPushpinToMap(this.Map, trackPoints.LastOrDefault(), (index++).ToString(), StopPushpinTemplate);
                }
            }

            // Bounds use all points of every track, not only the trimmed ones. Tracks without
            // points add nothing.
            SetMapBoundsToTrackOrRoute(tracks.SelectMany(t => t.TrackPoints ?? Enumerable.Empty<GpxTrackPoint>()).ToList(), false);  // we do not want a zoom here!
            this.DisplayRangeMarker();
        }

        private void DisplayRoutePreviewOnMap(RouteViewModel route, int opacity, bool showPushpins)
        {
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route));
            }

            MapPolyline polyLine = null;

            if (!string.IsNullOrEmpty(route.GetDisplayColorHex()))
            {
                // color is set by the route itself
                polyLine = this.CreatePolyLine(route.Color, route.GUID);
            }
            else
            {
                // default color for preview
                polyLine = this.CreatePolyLine(Color.FromRgb(255, 0, 0), route.GUID);
            }

            var routePointsWithLocation = route.RoutePoints.Count(p => p.HasLocation);
            var pushpinList = new List<Pushpin>();

            // create all pushpins for the route points
            foreach (var p in route.RoutePoints.Where(p => p.HasLocation))
            {
                if (showPushpins && this.IsPushpinsEnabled && routePointsWithLocation < 500)
                {
                    // An existing template is kept. Unlike DisplaySingleRouteOnMap, the pushpin
                    // colour is not recalculated here.
                    if (p.Pushpin.Template == null)
                    {
                        SetPushpinTemplate(p);
                    }

                    pushpinList.Add(p.Pushpin);
                }

                polyLine.Locations.Add(p.RoutePoint.GetLocation());

                if (p.HasCalculatedRoute)
                {
                    // Preview draws every calculated point without thinning and ignores
                    // alternative routes.
                    foreach (var locationPoint in p.CurrentCalculatedRoute.RoutePoints)
                    {
                        locationPoint.GetDistanceFrom(p.RoutePoint);
                        polyLine.Locations.Add(locationPoint.GetLocation());
                    }
                }
            }

            // add polyline for the route to the map
            if (polyLine != null)
            {
                polyLine.PreviewMouseLeftButtonDown += this.MapPolyline_PreviewMouseLeftButtonDown;
                int idx = Map.Children.Add(polyLine);
                Map.Children[idx].Opacity = opacity / 100.0;
            }

            if (pushpinList.Count > 0)
            {
                // add all pushpins to the map
                foreach (var pushpin in pushpinList)
                {
                    // the pushpin must have no dependencies
                    pushpin.DataContext = null;

                    Map.TryAddPushPin(pushpin);
                }
            }
        }

        private void MapPolyline_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without routes the click is ignored completely, including clicks on tracks.
            if (this.Routes == null || !this.Routes.Any())
            {
                return;
            }

            var polyline = sender as MapPolyline;
            if (polyline != null && polyline.Tag != null)
            {
                var route = this.Routes.FirstOrDefault(r => r.GUID == polyline.Tag as string);
                if (route != null)
                {
                    if (this.CurrentRoute == null || (this.CurrentRoute != null && this.CurrentRoute != route))
                    {
                        this.CurrentRoute = route;
                    }

                    // Rubber-band editing starts when the mode is on or when Left Ctrl and Left
                    // Alt are held, but never in route overview. The event is marked handled only
                    // after a pin is placed, so the map does not start a pan.
                    if (this.CurrentRoute != null && (this.IsRubberbandModeEnabled || (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftCtrl))) && !this.IsRouteOverViewActive())
                    {
                        Location location = Map.ViewportPointToLocation(e.GetPosition(Map));
                        if (location != null)
                        {
                            this.InitRubberbandPushpin(location);
                            e.Handled = true;
                        }
                    }
                }
                else
                {
                    // no route found, check for tracks
                    var track = this.Tracks.FirstOrDefault(r => r.GUID == polyline.Tag as string);
                    if (track != null)
                    {
                        // The property is set to null first so that a change is raised even when
                        // the same track is clicked again.
                        this.CurrentTrack = null;
                        this.CurrentTrack = new CurrentTrackViewModel(track);
                    }
                }
            }
        }

        private void MapPolyline_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button ends a drag and removes the temporary rubber-band pin and line.
            if (this.DragRubberBandPushPin)
            {
                this.DragRubberBandPushPin = false;

                this.Map.TryRemovePushpin(this.RubberBandPushpin);
                this.Map.TryRemovePolyline(this.RubberbandPolyLine);
            }
        }
    }
}
