/*
 * Builds a quick route by clicking or touching the map and keeps it drawn on the map. Each click
 * adds a numbered pushpin plus a polyline leg from the previous pin; legs come from the first
 * non-straight-line routing provider, or stay straight lines when automatic routing is off or
 * returns nothing. The singleton shares one pushpin list and one polyline list, where leg i joins
 * pin i to pin i+1; move, undo, recalculation and route creation all rely on that pairing. Open
 * must run before anything touching MainViewModel, and CreateRoute turns the pins and legs into a
 * saved, selected route.
 */
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using HtmlAgilityPack;
using Microsoft.Maps.MapControl.WPF;
using Location = Microsoft.Maps.MapControl.WPF.Location;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Properties;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Single shared instance reached through Current; the constructor is private, so no other
    /// instance can be created.
    /// </summary>
    public class QuickRoutingManager
    {
        #region Singleton

        /// <summary>
        /// Backing field for Current, created on the first read of that property.
        /// </summary>
        private static QuickRoutingManager current;
        /// <summary>
        /// Backing list for Pushpins, in click order; position n holds the pin numbered n+1.
        /// </summary>
        private ObservableCollection<Pushpin> pushpins;
        /// <summary>
        /// Backing list for PolyLines; entry i is the leg from pushpin i to pushpin i+1, so it has
        /// one entry fewer than Pushpins once two or more pins exist.
        /// </summary>
        private ObservableCollection<MapPolyline> polyLines;

        /// <summary>
        /// Created lazily by RefreshQuickRouteTimer so that the Tick handler is attached exactly
        /// once.
        /// </summary>
        private DispatcherTimer refreshQuickRouteTimer;

        /// <summary>
        /// Set only by Open; every member that touches the map or routing settings needs Open to
        /// have run first.
        /// </summary>
        public MainViewModel MainViewModel { get; private set; }

        public static QuickRoutingManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new QuickRoutingManager();
                }
                return current;
            }
        }

        /// <summary>
        /// True between Open and Close; OnUndo checks it, and Open checks it to close an earlier
        /// session before starting a new one.
        /// </summary>
        public bool IsOpen { get; private set; }

        public ObservableCollection<Pushpin> Pushpins
        {
            get
            {
                if (pushpins == null)
                {
                    pushpins = new ObservableCollection<Pushpin>();
                }
                return pushpins;
            }
        }

        public ObservableCollection<MapPolyline> PolyLines
        {
            get
            {
                if (polyLines == null)
                {
                    polyLines = new ObservableCollection<MapPolyline>();
                }
                return polyLines;
            }
        }

        private WayPointResolver WayPointResolver { get; } = new WayPointResolver();

        /// <summary>
        /// Taken from the polylines rather than the pins, so a route with only one pin has no
        /// Start.
        /// </summary>
        public Location Start
        {
            get
            {
                return PolyLines.FirstOrDefault()?.Locations?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Last location of the last leg, which is the last pin's location once that leg is drawn.
        /// </summary>
        public Location End
        {
            get
            {
                return PolyLines.LastOrDefault()?.Locations?.LastOrDefault();
            }
        }

        /// <summary>
        /// Blocks on the address lookup for Start, bounded by TimeoutAfter with five seconds, and
        /// returns the locality, or null when there is no Start or no address.
        /// </summary>
        public string StartName
        {
            get
            {
                if (Start != null)
                {
                    Address startName = WayPointResolver.TryFindAddressAsync(Start.Latitude, Start.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                    if (startName != null)
                    {
                        return startName.Locality;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same lookup as StartName, applied to End.
        /// </summary>
        public string EndName
        {
            get
            {
                if (End != null)
                {
                    Address endName = WayPointResolver.TryFindAddressAsync(End.Latitude, End.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                    if (endName != null)
                    {
                        return endName.Locality;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Yields "start - end" from the two localities, or "start - " plus the round-trip text
        /// when both names match. In offline mode, or when the lookup throws, the catch leaves the
        /// result as null.
        /// </summary>
        public string RouteName
        {
            get
            {
                try
                {
                    if (MainViewModel.IsOfflineModeActive)
                    {
                        return null;
                    }

                    if (Start != null && End != null)
                    {
                        // Each read of StartName or EndName repeats its address lookup, so this
                        // property can do up to four lookups.
                        if (StartName != EndName)
                        {
                            return $"{StartName} - {EndName}";
                        }
                        else
                        {
                            return $"{StartName} - {Resources.Text_Roundtrip}";
                        }
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Reads RouteName, so it pays the same lookup cost and is false when offline.
        /// </summary>
        public bool HasRouteName
        {
            get { return !String.IsNullOrEmpty(RouteName); }
        }

        /// <summary>
        /// Pending recalculation requests; only its being non-empty matters, since the timer tick
        /// clears it and runs one recalculation.
        /// </summary>
        private List<RefreshQuickRouteQueueItem> RefreshQuickRouteQueue = new List<RefreshQuickRouteQueueItem>();

        #endregion

        private QuickRoutingManager()
        {
        }

        #region Methods

        /// <summary>
        /// Starts a session: any open session is closed and cleared first, selected tracks and
        /// routes are deselected so the quick route stands alone, and the four message handlers are
        /// registered.
        /// </summary>
        public void Open(MainViewModel mainViewModel)
        {
            if (IsOpen)
            {
                Close();
            }

            MainViewModel = mainViewModel;
            if (MainViewModel.Tracks.Any(t => t.IsSelected))
            {
                TrackViewModel.ClearSelection(MainViewModel.Tracks);
                MainViewModel.CurrentTrack = null;
            }
            if (MainViewModel.Routes.Any(r => r.IsSelected))
            {
                RouteViewModel.ClearSelection(MainViewModel.Routes);
                MainViewModel.CurrentRoute = null;
            }

            Messenger.Default.Register<UndoMessage>(this, OnUndo);
            Messenger.Default.Register<RoutePointMovedMessage>(this, OnRoutePointMoved);
            Messenger.Default.Register<RoutingUnitChangedMessage>(this, OnRoutingUnitChanged);
            Messenger.Default.Register<RoutingOptionsChangedMessage>(this, OnRoutingPreferenceChanged);

            // Publishes zero distance and zero points so listeners show an empty route at once.
            Messenger.Default.Send(new QuickRoutingInfoMessage(0, 0));

            IsOpen = true;
        }

        /// <summary>
        /// Unregisters the same handlers Open registered, then removes all pins and legs from the
        /// map through Reset.
        /// </summary>
        public void Close()
        {
            Messenger.Default.Unregister<UndoMessage>(this, OnUndo);
            Messenger.Default.Unregister<RoutePointMovedMessage>(this, OnRoutePointMoved);
            Messenger.Default.Unregister<RoutingUnitChangedMessage>(this, OnRoutingUnitChanged);
            Messenger.Default.Unregister<RoutingOptionsChangedMessage>(this, OnRoutingPreferenceChanged);

            Reset();
            IsOpen = false;
        }

        /// <summary>
        /// Handlers stay registered only while open, but the IsOpen check keeps a late message from
        /// undoing anything after Close.
        /// </summary>
        private void OnUndo(UndoMessage message)
        {
            if (IsOpen)
            {
                Undo();
            }
        }

        /// <summary>
        /// A moved pin affects only the legs touching it. The first pin affects PolyLines[0], the
        /// last pin affects PolyLines[index-1], and a middle pin affects both PolyLines[index-1]
        /// and PolyLines[index]. Each leg is cleared first. If automatic routing returns nothing,
        /// that leg falls back to a straight line, as when a point is added.
        /// </summary>
        private async void OnRoutePointMoved(RoutePointMovedMessage message)
        {
            try
            {
                // The moved pin's index picks which legs to rebuild; a pin that isn't in the list
                // changes no legs, but the info and changed messages are still sent.
                int pushpinIndex = Pushpins.IndexOf(message.RoutePoint.Pushpin);
                if (pushpinIndex >= 0)
                {
                    // For the first pin only leg 0 changes, running from pin 0 to pin 1.
                    if (Pushpins.IsFirst(message.RoutePoint.Pushpin))
                    {
                        MapPolyline polylineB = PolyLines.FirstOrDefault();
                        if (polylineB != null)
                        {
                            polylineB.Locations.Clear();

                            Pushpin start = Pushpins.First();
                            Pushpin target = Pushpins.GetNext(start);

                            if (MainViewModel.Current.IsAutomaticRoutingEnabled)
                            {
                                await CalculateSegment(start.Location, target.Location, polylineB);
                            }
                            if (polylineB.Locations.Count == 0)
                            {
                                polylineB.Locations.Add(start.Location);
                                polylineB.Locations.Add(target.Location);
                            }
                        }
                    }
                    else if (Pushpins.IsLast(message.RoutePoint.Pushpin))
                    {
                        // For the last pin at index n, only leg n-1 changes, running from pin n-1
                        // to pin n.
                        MapPolyline polylineA = PolyLines.ElementAtOrDefault(pushpinIndex - 1);
                        if (polylineA != null)
                        {
                            polylineA.Locations.Clear();

                            Pushpin target = Pushpins.ElementAtOrDefault(pushpinIndex);
                            Pushpin start = Pushpins.GetPrevious(target);

                            if (MainViewModel.Current.IsAutomaticRoutingEnabled)
                            {
                                await CalculateSegment(start.Location, target.Location, polylineA);
                            }
                            if (polylineA.Locations.Count == 0)
                            {
                                polylineA.Locations.Add(start.Location);
                                polylineA.Locations.Add(target.Location);
                            }
                        }
                    }
                    else
                    {
                        // For a middle pin at index n, leg n-1 ends at it and leg n starts at it,
                        // so both are cleared and rebuilt. With four pins, moving pin 2 rebuilds
                        // legs 1 and 2.
                        MapPolyline polylineA = PolyLines.ElementAtOrDefault(pushpinIndex - 1);
                        MapPolyline polylineB = PolyLines.ElementAtOrDefault(pushpinIndex);
                        if (polylineA != null && polylineB != null)
                        {
                            polylineA.Locations.Clear();
                            polylineB.Locations.Clear();

                            Pushpin target = Pushpins.ElementAtOrDefault(pushpinIndex);
                            Pushpin start = Pushpins.GetPrevious(target);
                            Pushpin next = Pushpins.GetNext(target);

                            if (MainViewModel.Current.IsAutomaticRoutingEnabled)
                            {
                                // The legs are calculated one after the other, and each waits for
                                // its routing call to finish.
                                await CalculateSegment(start.Location, target.Location, polylineA);
                                await CalculateSegment(target.Location, next.Location, polylineB);
                            }
                            // Any leg still empty after routing, or whenever automatic routing is
                            // off, becomes a straight two-point line.
                            if (polylineA.Locations.Count == 0)
                            {
                                polylineA.Locations.Add(start.Location);
                                polylineA.Locations.Add(target.Location);
                            }
                            if (polylineB.Locations.Count == 0)
                            {
                                polylineB.Locations.Add(target.Location);
                                polylineB.Locations.Add(next.Location);
                            }
                        }
                    }
                }

                PublishInfos();
                Messenger.Default.Send(new QuickRouteChangedMessage(QuickRouteChangedMessage.ActionEnum.PointMoved));
            }
            catch (Exception ex)
            {
                // async void has no caller to receive a failure, so errors are only written to the
                // trace.
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(OnRoutePointMoved)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// A routing unit change invalidates every leg, so all of them are recalculated through the
        /// debounced CalculateSegments.
        /// </summary>
        private void OnRoutingUnitChanged(RoutingUnitChangedMessage message)
        {
            try
            {
                CalculateSegments();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(OnRoutingPreferenceChanged)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Routing option changes also rebuild every leg; several changes in a row collapse into
        /// one recalculation.
        /// </summary>
        private void OnRoutingPreferenceChanged(RoutingOptionsChangedMessage message)
        {
            try
            {
                CalculateSegments();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(OnRoutingPreferenceChanged)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Turns the click position inside the map control into a map location before adding a pin.
        /// </summary>
        public async void ProcessMouseClick(MouseButtonEventArgs args)
        {
            Location location = MainViewModel.Map.ViewportPointToLocation(args.GetPosition(MainViewModel.Map));
            await ProcessMouseClickCore(location);
        }

        /// <summary>
        /// Touch input takes the same path as a mouse click, using the touch point's position.
        /// </summary>
        public async void ProcessTouchEvent(TouchEventArgs args)
        {
            Location location = MainViewModel.Map.ViewportPointToLocation(args.GetTouchPoint(MainViewModel.Map).Position);
            await ProcessMouseClickCore(location);
        }

        /// <summary>
        /// Adds one pin at the location and, from the second pin on, a leg from the previous pin to
        /// it. The pin is numbered Pushpins.Count + 1 and coloured by its zero-based index, so the
        /// third click makes pin 3 with colour 2.
        /// </summary>
        public async System.Threading.Tasks.Task ProcessMouseClickCore(Location location)
        {
            try
            {
                GpxRoutePoint gpxRoutePoint = new GpxRoutePoint()
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude
                };
                EditGpxRoutePointViewModel editGpxRoutePointViewModel = new EditGpxRoutePointViewModel(gpxRoutePoint, Pushpins.Count + 1, "", ColorHelper.GetColor(Pushpins.Count));
                Pushpin pushpin = editGpxRoutePointViewModel.Pushpin;
                // Each pin records the vehicle and routing profile selected at click time;
                // CreateRoute later copies their GUIDs into the route.
                editGpxRoutePointViewModel.Vehicle = MainViewModel.Current.RoutingOptionsViewModel.GarageViewModel.SelectedVehicle;
                editGpxRoutePointViewModel.RoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.SelectedRoutingProfile;
                // The Tag carries the pin's view model; CreateRoute reads it back through this
                // Tag.
                pushpin.Tag = editGpxRoutePointViewModel;

                Pushpins.Add(pushpin);

                Location endLocation = Pushpins.LastOrDefault()?.Location;
                // A copy of the list is searched; for the first pin there is no previous pin, so
                // startLocation is null and no leg is drawn.
                Location startLocation = Pushpins.ToList().GetPrevious(pushpin)?.Location;

                // The leg is coloured by the current leg count, which is its own index once it is
                // added.
                MapPolyline line = CreatePolyLine(ColorHelper.GetColor(PolyLines.Count()));
                // Leg i must join pin i and pin i+1, so a line is stored only from the second pin
                // on; on the first click it is simply dropped.
                if (Pushpins.Count > 1)
                {
                    PolyLines.Add(line);
                }

                if (startLocation != null && endLocation != null)
                {
                    if (MainViewModel.Current.IsAutomaticRoutingEnabled)
                    {
                        await CalculateSegment(startLocation, endLocation, line);
                        // Routing that finds nothing leaves the line empty, so it falls back to a
                        // straight line between the two pins.
                        if (line.Locations?.Count == 0)
                        {
                            line.Locations.Add(startLocation);
                            line.Locations.Add(endLocation);
                        }
                    }
                    else
                    {
                        line.Locations.Add(startLocation);
                        line.Locations.Add(endLocation);
                    }

                    // The line is added to the map only when a leg exists, matching the
                    // PolyLines.Add above.
                    MainViewModel.Map.Children.Add(line);
                }

                MainViewModel.Map.TryAddPushPin(pushpin);
                Messenger.Default.Send(new QuickRouteChangedMessage(QuickRouteChangedMessage.ActionEnum.PointAdded));

                PublishInfos();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(ProcessMouseClickCore)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Sums the length of every drawn leg and counts points as one for the first pin plus one
        /// per step between consecutive locations. Two pins joined by a straight line give one
        /// step, so size is 2; legs with fewer than two locations add nothing.
        /// </summary>
        private void PublishInfos()
        {
            try
            {
                double distance = 0.0;
                int size = Pushpins.Count != 0 ? 1 : 0;

                foreach (MapPolyline polyline in PolyLines.Where(l => l.Locations.Count >= 2))
                {
                    Location pointA = polyline.Locations.First();
                    foreach (Location pointB in polyline.Locations.Skip(1))
                    {
                        // DistanceFrom measures one step between consecutive locations, and pointA
                        // moves forward so each step is counted once.
                        distance += pointA.DistanceFrom(pointB);
                        size++;
                        pointA = pointB;
                    }
                }

                // Listeners receive the totals, the same message type that Open sends with zeros.
                Messenger.Default.Send(new QuickRoutingInfoMessage(distance, size));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(PublishInfos)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// A 200 ms one-shot delay; CalculateSegments restarts it on each request, and the tick
        /// handler stops it, so it fires once after the last request.
        /// </summary>
        private DispatcherTimer RefreshQuickRouteTimer
        {
            get
            {
                if (refreshQuickRouteTimer == null)
                {
                    refreshQuickRouteTimer = new DispatcherTimer();
                    refreshQuickRouteTimer.Interval = TimeSpan.FromMilliseconds(200);
                    refreshQuickRouteTimer.Tick += RefreshRouteTimer_Tick;
                }

                return refreshQuickRouteTimer;
            }
        }

        /// <summary>
        /// True once any pin exists, even before a leg is drawn.
        /// </summary>
        public bool HasRoute
        {
            get
            {
                return Pushpins.Any();
            }
        }

        /// <summary>
        /// Stops the timer first so it fires only once. It then runs one recalculation only if a
        /// request is queued, clearing the queue so later requests start fresh.
        /// </summary>
        private void RefreshRouteTimer_Tick(object sender, EventArgs e)
        {
            RefreshQuickRouteTimer.Stop();
            if (RefreshQuickRouteQueue.LastOrDefault() != null)
            {
                RefreshQuickRouteQueue.Clear();
                CalculateSegmentsCore();
            }
        }

        /// <summary>
        /// Debounces recalculation: three calls within 100 ms add three queue items but, because
        /// each call restarts the timer, lead to a single CalculateSegmentsCore 200 ms after the
        /// last call.
        /// </summary>
        internal void CalculateSegments()
        {
            RefreshQuickRouteQueue.Add(new RefreshQuickRouteQueueItem());

            RefreshQuickRouteTimer.Stop();
            RefreshQuickRouteTimer.Start();
        }

        /// <summary>
        /// Rebuilds every leg from the current pins into a separate list, so the old lines stay on
        /// screen while each routing call is awaited. The old lines are replaced only after all new
        /// ones exist. This runs whether or not automatic routing is enabled, and with fewer than
        /// two pins it only republishes the totals.
        /// </summary>
        private async void CalculateSegmentsCore()
        {
            try
            {
                if (Pushpins.Count() >= 2)
                {
                    List<MapPolyline> polyLines = new List<MapPolyline>();
                    Pushpin pointA = Pushpins.First();
                    foreach (Pushpin pointB in Pushpins.Skip(1))
                    {
                        MapPolyline line = CreatePolyLine(ColorHelper.GetColor(PolyLines.Count()));
                        await CalculateSegment(pointA.GetLocation(), pointB.GetLocation(), line);
                        // A leg the router couldn't compute becomes a straight line, so the new
                        // list always has one leg per pair of neighbouring pins.
                        if (line.Locations.Count == 0)
                        {
                            line.Locations.Add(pointA.GetLocation());
                            line.Locations.Add(pointB.GetLocation());
                        }
                        if (line != null)
                        {
                            polyLines.Add(line);
                        }

                        pointA = pointB;
                    }

                    if (polyLines != null && polyLines.Any())
                    {
                        // Clear old lines
                        foreach (MapPolyline polyline in PolyLines)
                        {
                            // Only lines that are really on the map are removed, so lines that
                            // were never added are skipped.
                            if (MainViewModel.Map.Children.Contains(polyline))
                            {
                                MainViewModel.Map.Children.Remove(polyline);
                            }
                        }
                        PolyLines.Clear();

                        // Add new ones
                        foreach (MapPolyline polyline in polyLines)
                        {
                            PolyLines.Add(polyline);
                        }
                        // New lines are added to the map in leg order, keeping PolyLines and the
                        // map in step.
                        foreach (MapPolyline polyline in PolyLines)
                        {
                            MainViewModel.Map.Children.Add(polyline);
                        }
                    }
                }

                PublishInfos();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(CalculateSegmentsCore)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Asks the router for the leg and, if a preferred route has points, replaces the line with
        /// the start, every route point, then the end. When there is no result the line is left as
        /// it was, and callers check for an empty line to fall back to a straight one.
        /// </summary>
        private async System.Threading.Tasks.Task CalculateSegment(Location startLocation, Location endLocation, MapPolyline line)
        {
            List<GpxRouteEx> routes = await CalculateSegment(startLocation, endLocation);
            if (routes != null && routes.Count > 0)
            {
                // Exceptions from GetPreferredRoute, such as an unknown preference, are not caught
                // here and reach the callers' own try/catch.
                GpxRouteEx calculatedRoute = GetPreferredRoute(routes);
                if (calculatedRoute != null && calculatedRoute.RoutePoints != null && calculatedRoute.RoutePoints.Any())
                {
                    line.Locations.Clear();

                    line.Locations.Add(startLocation);
                    foreach (GpxRoutePoint point in calculatedRoute.RoutePoints)
                    {
                        line.Locations.Add(point.GetLocation());
                    }
                    line.Locations.Add(endLocation);
                }
            }
        }

        /// <summary>
        /// Picks one of the alternatives from the router according to the saved RoutingPreference.
        /// Most preferences take the first route, Fast takes the second if there is one, and Curvy
        /// takes the last.
        /// </summary>
        private GpxRouteEx GetPreferredRoute(List<GpxRouteEx> routes)
        {
            switch ((RoutingPreferenceEnum)Settings.Default.RoutingPreference)
            {
                case RoutingPreferenceEnum.Manually:
                case RoutingPreferenceEnum.Time_01:
                case RoutingPreferenceEnum.WindingnessLow:
                case RoutingPreferenceEnum.WindingnessNormal:
                case RoutingPreferenceEnum.WindingnessHigh:
                    return routes.FirstOrDefault();
                case RoutingPreferenceEnum.Fast_02:
                    if (routes.Count > 1)
                    {
                        return routes.ElementAt(1);
                    }
                    else
                    {
                        return routes.FirstOrDefault();
                    }

                // Balanced takes the second of exactly two routes, the first of a single route,
                // and the third once there are three or more; with four routes it returns index 2.
                case RoutingPreferenceEnum.Balanced_03:
                    if (routes.Count == 2)
                    {
                        return routes.ElementAt(1);
                    }
                    else if (routes.Count <= 2)
                    {
                        return routes.FirstOrDefault();
                    }
                    else
                    {
                        return routes.ElementAt(2);
                    }

                case RoutingPreferenceEnum.Curvy_04:
                    return routes.LastOrDefault();
                default:
                    // A preference value outside the listed cases throws instead of choosing a
                    // route.
                    throw new NotImplementedException($"Routing preference not supported: {Settings.Default.RoutingPreference}");
            }
        }

        /// <summary>
        /// Returns the candidate routes for one leg, or null when no routing profile is selected or
        /// the call fails. A failure is written to the trace and the user sees a no-route notice.
        /// </summary>
        private async System.Threading.Tasks.Task<List<GpxRouteEx>> CalculateSegment(Location from, Location to)
        {
            try
            {
                // The free edition shows a licence notice and returns a single two-point route
                // whose duration comes from GetApproxDrivingTime, so the leg stays a straight
                // line.
                if (MainViewModel.IsFreeEdition)
                {
                    MainViewModel.ShowInteractionNotification(Resources.Text_FreeEdition, Resources.Text_FunctionNotAvailable, Resources.Hint_PleaseBuyAProLicense);
                    double approxDrivingTime = GetApproxDrivingTime(from, to);
                    GpxRouteEx route = new GpxRouteEx(Settings.Default.RoutingUnit, DateTime.Now, GpxTimeType.Departure, approxDrivingTime, approxDrivingTime);
                    route.RoutePoints.Add(new GpxRoutePoint { Latitude = from.Latitude, Longitude = from.Longitude });
                    route.RoutePoints.Add(new GpxRoutePoint { Latitude = to.Latitude, Longitude = to.Longitude });
                    return new List<GpxRouteEx>() { route };
                }
                else
                {
                    // The wait cursor is reset to the arrow in the finally block on every exit
                    // path, including the early null return and the free-edition path.
                    Mouse.OverrideCursor = Cursors.Wait;
                    List<GpxRoutePoint> points = new List<GpxRoutePoint>()
                    {
                        new GpxRoutePoint { Latitude = from.Latitude, Longitude = from.Longitude },
                        new GpxRoutePoint { Latitude = to.Latitude, Longitude = to.Longitude }
                    };

                    RoutingProfileViewModel currentRoutingProfile = MainViewModel.RoutingOptionsViewModel.RoutingProfilesViewModel.SelectedRoutingProfile;
                    if (currentRoutingProfile == null)
                    {
                        return null;
                    }

                    // The request goes to the first provider that isn't straight-line routing and
                    // contains only the two end points, departing now.
                    return await RoutingManager.Current.RoutingProviders.FirstOrDefault(r => r.RoutingType != RoutingTypeEnum.AsTheCrowFlies).CalculateRouteLegsSpecificProviderAsync(points, currentRoutingProfile, DateTime.Now, GpxTimeType.Departure, false);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(CalculateSegment)} failed: {ex}", "Error");
                MainViewModel.ShowInteractionNotification(Resources.Text_Error, Resources.Error_NoRouteFound, Resources.Hint_CheckPushpinsSettings);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return null;
        }

        /// <summary>
        /// Estimates travel time in seconds from the great-circle distance at 65 km/h, and returns
        /// 0 when either location is null. For example, 130 km gives 130 / 65 = 2 hours, which is
        /// 7200 seconds.
        /// </summary>
        public double GetApproxDrivingTime(Location from, Location to)
        {
            if (from == null || to == null)
            {
                return 0;
            }

            double distance = GetDistanceKm(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
            double averageSpeedKmh = 65;

            return ((distance / averageSpeedKmh) * 3600);
        }

        /// <summary>
        /// Haversine distance in kilometres on a sphere of radius 6371 km; a is the squared
        /// half-chord and c the central angle in radians.
        /// </summary>
        private double GetDistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return 6371 * c;
        }

        /// <summary>
        /// Degrees to radians; for example, 180 becomes π.
        /// </summary>
        private double ToRadians(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        /// <summary>
        /// Builds a new route from the pins and their drawn legs, names it, selects it and adds it
        /// to MainViewModel.Routes. With fewer than two pins it does nothing. Cancelling in any
        /// pass returns without adding a route, and the finally block always closes the progress
        /// dialog.
        /// </summary>
        public async System.Threading.Tasks.Task CreateRoute(string routeName)
        {
            try
            {
                if (Pushpins.Count() < 2)
                {
                    return;
                }

                // The progress maximum is three steps per pin, one for each pass below: copying
                // pins, attaching legs, and resolving names.
                ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, Pushpins.Count * 3, 0, Resources.Progress_ProcessingRouteDetails, 100, nameof(CreateRoute));

                GpxRoute gpxRoute = new GpxRoute();
                foreach (Pushpin pushpin in Pushpins.ToList())
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(CreateRoute));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return;
                    }

                    GpxRoutePoint gpxRoutePoint = new GpxRoutePoint()
                    {
                        Latitude = pushpin.Location.Latitude,
                        Longitude = pushpin.Location.Longitude,
                    };

                    // With shaping points on, the first and last pins become via points and all
                    // the others become shaping points.
                    if (MainViewModel.IsShapingPointsEnabled)
                    {
                        bool isFirstOrLast = Pushpins.IsFirst(pushpin) || Pushpins.IsLast(pushpin);
                        gpxRoutePoint.IsShapingPoint = !isFirstOrLast;
                        gpxRoutePoint.IsViaPoint = isFirstOrLast;
                    }

                    if (pushpin.Tag is EditGpxRoutePointViewModel editGpxRoutePoint)
                    {
                        // Points without a vehicle or profile keep a null GUID.
                        gpxRoutePoint.Vehicle = editGpxRoutePoint.Vehicle?.GUID ?? default(string);
                        gpxRoutePoint.RoutingProfile = editGpxRoutePoint.RoutingProfile?.GUID ?? default(string);
                    }

                    gpxRoute.RoutePoints.Add(gpxRoutePoint);
                }

                RouteViewModel route = new RouteViewModel(MainViewModel.Routes.Count, gpxRoute, default(string), default(string), default(Color?));
                // The last point is skipped below, since no leg starts from it.
                EditGpxRoutePointViewModel lasPoint = route.RoutePoints.LastOrDefault();
                DateTime day = DateTime.Today;
                // Planned times start at the next full hour today; at 14:37 the first point is
                // timed 15:00.
                DateTime time = day.AddHours(DateTime.Now.Hour + 1);
                double distance = 0;
                // distance is never reset between legs, so DistanceFromStart keeps adding up along
                // the whole route rather than restarting on each leg.
                double lastDistance = 0;
                foreach (EditGpxRoutePointViewModel point in route.RoutePoints)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(CreateRoute));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return;
                    }

                    if (point != lasPoint)
                    {
                        // The leg for a point is found by matching its first location to the
                        // point's location, which holds because each leg begins at its start pin.
                        MapPolyline line = PolyLines.FirstOrDefault(l => l.Locations.Any() && l.Locations.First().IsMatch(point.GetLocation()));
                        if (line != null)
                        {
                            GpxDistanceUnit distanceUnit = GpxDistanceUnitHelper.FromText(AverageSpeed.SpeedUnit);
                            int minutes = line.GetMinutes(AverageSpeed.CurrentAverageSpeed, distanceUnit);
                            // The leg's minutes are spread evenly over its locations. For example,
                            // 30 minutes over 10 locations gives 3 minutes per location, and time
                            // moves forward after each location is added.
                            double minutesPerSegment = (double)minutes / line.Locations.Count;

                            GpxRouteEx calculatedRoute = new GpxRouteEx(Settings.Default.RoutingUnit, time, GpxTimeType.Departure, minutes, minutes);
                            foreach (Location segment in line.Locations)
                            {
                                GpxRoutePoint gpxRoutePoint = new GpxRoutePoint()
                                {
                                    Latitude = segment.Latitude,
                                    Longitude = segment.Longitude,
                                    Source = "calc",
                                    Time = time,
                                    DistanceFromStart = 0,
                                    DistanceFromPrevious = 0
                                };

                                calculatedRoute.RoutePoints.Add(gpxRoutePoint);
                                // The first location of each leg has no previous point inside this
                                // leg, so its distances stay at 0.
                                GpxRoutePoint previousRoutePoint = calculatedRoute.RoutePoints.GetPrevious(gpxRoutePoint);
                                if (previousRoutePoint != null)
                                {
                                    lastDistance = gpxRoutePoint.GetDistanceFrom(previousRoutePoint);
                                    distance += lastDistance;
                                    gpxRoutePoint.DistanceFromPrevious = lastDistance;
                                    gpxRoutePoint.DistanceFromStart = distance;
                                }

                                // End and the two durations are rewritten for every location, so
                                // after the loop they cover the whole leg.
                                calculatedRoute.End = gpxRoutePoint.Time;
                                calculatedRoute.Duration = calculatedRoute.End - calculatedRoute.Start;
                                calculatedRoute.DurationWithTraffic = calculatedRoute.End - calculatedRoute.Start;
                                calculatedRoute.Distance = distance;

                                time = time.AddMinutes(minutesPerSegment);
                            }

                            int indexOfPoint = route.RoutePoints.IndexOf(point);

                            // Only legs with more than two locations are attached as calculated
                            // routes; a straight two-point leg adds nothing, so that point has no
                            // calculated route.
                            if (calculatedRoute.RoutePoints?.Count > 2)
                            {
                                CalculatedRouteViewModel calculatedRouteViewModel = new CalculatedRouteViewModel(calculatedRoute, "1/1", ColorHelper.GetColor(indexOfPoint));
                                point.CalculatedRoutes.Add(calculatedRouteViewModel);
                                // The new calculated route becomes the current one, and the
                                // point's time window is taken from it.
                                point.CurrentCalculatedRoute = point.CalculatedRoutes.First();
                                point.Time = point.CurrentCalculatedRoute.Start;
                                point.Start = point.CurrentCalculatedRoute.Start;
                                point.End = point.CurrentCalculatedRoute.End;
                            }
                        }
                    }
                }

                // Add name only if successful
                route.Name = routeName;

                // Names are resolved for every point, one awaited lookup at a time, and only
                // outside the free edition.
                if (!MainViewModel.IsFreeEdition)
                {
                    // this is a very slow function
                    WayPointResolver wayPointResolver = new WayPointResolver();
                    foreach (EditGpxRoutePointViewModel point in route.RoutePoints)
                    {
                        ProgressInfoManager.Current.IncrementProgress(nameof(CreateRoute));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        point.Name = await wayPointResolver.TryFindLocationNameAsync(point.Latitude, point.Longitude);
                    }
                }

                // A route that got no calculated legs is passed to the routing queue when
                // automatic routing is on.
                if (!route.HasCalculatedPoints && MainViewModel.IsAutomaticRoutingEnabled)
                {
                    RoutingManager.Current.CalculateRouteQueued(route, true);
                }

                // Clear selection first
                RouteViewModel.ClearSelection(MainViewModel.Routes);

                // Add route and make it active
                MainViewModel.Routes.Add(route);
                // Selection happens after the add, so the new route is the only selected one.
                route.IsSelected = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(CreateRoute)} failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(true, nameof(CreateRoute));
            }
        }

        /// <summary>
        /// Removes the pins and legs that are on the map, empties both lists and announces the
        /// reset. Close calls it, and it needs MainViewModel to be set.
        /// </summary>
        public void Reset()
        {
            foreach (Pushpin pushpin in Pushpins)
            {
                if (MainViewModel.Map.Children.Contains(pushpin))
                {
                    MainViewModel.Map.Children.Remove(pushpin);
                }
            }

            foreach (MapPolyline polyline in PolyLines)
            {
                if (MainViewModel.Map.Children.Contains(polyline))
                {
                    MainViewModel.Map.Children.Remove(polyline);
                }
            }

            Pushpins.Clear();
            PolyLines.Clear();

            Messenger.Default.Send(new QuickRouteChangedMessage(QuickRouteChangedMessage.ActionEnum.Reset));
        }

        /// <summary>
        /// Collapses each leg to its first and last location, which drops the routed detail but
        /// keeps the pins joined; empty legs are left as they are. The totals are not republished
        /// here.
        /// </summary>
        public void ClearRoutes()
        {
            foreach (MapPolyline polyline in PolyLines)
            {
                Location start = polyline.Locations.FirstOrDefault();
                Location end = polyline.Locations.LastOrDefault();
                if (start != null && end != null)
                {
                    polyline.Locations.Clear();
                    polyline.Locations.Add(start);
                    polyline.Locations.Add(end);
                }
            }

            Messenger.Default.Send(new QuickRouteChangedMessage(QuickRouteChangedMessage.ActionEnum.Clear));
        }

        /// <summary>
        /// Removes the newest pin and the newest leg, which belong together when more than one pin
        /// exists. Each is removed from its list only if it is on the map, then the totals are
        /// republished and the undo is announced.
        /// </summary>
        public void Undo()
        {
            if (Pushpins.Any())
            {
                Pushpin pushpin = Pushpins.Last();
                if (MainViewModel.Map.Children.Contains(pushpin))
                {
                    MainViewModel.Map.Children.Remove(pushpin);
                    Pushpins.Remove(pushpin);
                }
            }
            if (PolyLines.Any())
            {
                MapPolyline polyline = PolyLines.Last();
                if (MainViewModel.Map.Children.Contains(polyline))
                {
                    MainViewModel.Map.Children.Remove(polyline);
                    PolyLines.Remove(polyline);
                }
            }

            PublishInfos();

            Messenger.Default.Send(new QuickRouteChangedMessage(QuickRouteChangedMessage.ActionEnum.Undo));
        }

        /// <summary>
        /// Makes a round-joined line in the given colour and an empty location list. A saved stroke
        /// thickness of 0 or above 8 is reset to 4 and written back to settings, and an opacity
        /// outside (0, 1] draws at full opacity.
        /// </summary>
        private MapPolyline CreatePolyLine(Color segmentColor)
        {
            MapPolyline line = new MapPolyline();

            if (Settings.Default.StrokeThickness == 0 || Settings.Default.StrokeThickness > 8)
            {
                Settings.Default.StrokeThickness = 4;
            }

            if (Settings.Default.StrokeOpacity > 0 && Settings.Default.StrokeOpacity <= 1)
            {
                line.Opacity = Settings.Default.StrokeOpacity;
            }
            else
            {
                line.Opacity = 1.0;
            }

            line.StrokeThickness = Settings.Default.StrokeThickness;
            line.StrokeLineJoin = PenLineJoin.Round;
            line.Stroke = new SolidColorBrush(segmentColor);
            line.Locations = new LocationCollection();
            return line;
        }

        /// <summary>
        /// Puts the current legs and then the pins back on the map, for example after the map's
        /// children were replaced. Removing each element before adding it means it appears only
        /// once and sits after the existing children, and with no legs or no pins nothing is
        /// changed.
        /// </summary>
        public void DisplayQuickRouteOnMap()
        {
            try
            {
                if (!PolyLines.Any() || !Pushpins.Any())
                {
                    return;
                }

                foreach (MapPolyline polyline in PolyLines)
                {
                    MainViewModel.Map.TryRemovePolyline(polyline);
                    MainViewModel.Map.Children.Add(polyline);
                }

                foreach (var pushpin in Pushpins)
                {
                    MainViewModel.Map.TryRemovePushpin(pushpin);
                    MainViewModel.Map.Children.Add(pushpin);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(QuickRoutingManager)}.{nameof(DisplayQuickRouteOnMap)} failed: {ex}", "Error");
            }
        }

        #endregion
    }
}
