/*
 * Backs the route editor: it holds the route being edited and turns map clicks, messenger
 * broadcasts and bound commands into edits of that route's points, keeping pushpins, selection and
 * calculated legs in step. Most edits follow one path: change the point list, clear calculated
 * legs touching the changed points, recalculate through RoutingManager.Current when automatic
 * routing is on, renumber, then PublishChanges. Route time, time type, automatic routing and the
 * calculation-in-progress flag live in RoutingManager.Current or application settings, so other
 * views share them. Route is usually set by ReloadRoute once the editor becomes visible; most
 * handlers do nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Notifications.Core.Configuration;
using DorsaTia.Notifications.Model;
using DorsaTia.Notifications.Services;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    [Localizable(true)]
    public class RouteEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first read of MouseActions and reused afterwards.
        /// </summary>
        private MouseActionsViewModel mouseActions;

        /// <summary>
        /// Position chosen on the slider; OnPropertyChanged maps it to a route point by index when
        /// it changes.
        /// </summary>
        private int? sliderIndex;

        /// <summary>
        /// Backing field of Route; a few methods read this field directly instead of the property,
        /// which returns the same object.
        /// </summary>
        private RouteViewModel route;

        private EditGpxRoutePointViewModel activeRoutePoint;

        /// <summary>
        /// Becoming visible triggers ReloadRoute through OnPropertyChanged, so the route is picked
        /// up each time the editor is shown.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Mirrors the persisted auto-zoom setting; OnPropertyChanged writes every change back to
        /// settings and saves them.
        /// </summary>
        private bool isAutoZoomEnabled;

        /// <summary>
        /// When false, only the selected point shows its pushpin; when true, every point of the
        /// route shows one.
        /// </summary>
        private bool isShowAllPushpinsActive;

        private ICommand addWayPointCommand;

        private ICommand insertRoutePointCommand;

        private ICommand setStartingPointCommand;

        private ICommand previousRoutePointCommand;

        private ICommand nextRoutePointCommand;

        private ICommand calculateRouteCommand;

        /// <summary>
        /// Created on first read of CalculateRouteDispatcherTimer with a 500 ms interval.
        /// </summary>
        private DispatcherTimer calculateRouteDispatcherTimer;

        private ICommand resetCalculatedRoutesCommand;

        private ICommand resetRouteCommand;

        private ICommand convertToTrackCommand;

        private ICommand showRouteingHelpCommand;

        private ICommand refreshCommand;

        private ICommand togglePushPinsCommand;

        private ICommand determineRoutepointNamesCommand;

        private ICommand closeCommand;

        private ICommand locationSearchCommand;

        private ICommand displayPrevAlternativeRouteCommand;

        private ICommand displayNextAlternativeRouteCommand;

        private ICommand selectFastRouteCommand;

        private ICommand selectWindingRouteCommand;

        private ICommand setShapingPointOnCommand;

        private ICommand setShapingPointOffCommand;

        private ICommand setShapingOnCommand;

        private ICommand setShapingOffCommand;

        private ICommand calculateSegmentCommand;

        /// <summary>
        /// Created on first read of RoutingErrorNotification; shows routing notifications with
        /// NotificationConfiguration.
        /// </summary>
        private NotificationDialogService routingErrorNotification;

        private NotificationConfiguration notificationConfiguration; 

        private ICommand toWayPointPredecessor;

        private ICommand toWayPointSuccessor;

        private ICommand deleteWayPoint;

        private ICommand showRouteWarningsCommand;


        public MainViewModel MainViewModel { get; }


        /// <summary>
        /// Each read builds a new resolver, so no lookup state is kept between calls.
        /// </summary>
        private WayPointResolver WayPointResolver => new WayPointResolver();

        /// <summary>
        /// Built on first access with the main view model and kept for the lifetime of this editor;
        /// map clicks and route point clicks set its click flags and open it.
        /// </summary>
        public MouseActionsViewModel MouseActions
        {
            get
            {
                if (mouseActions == null)
                {
                    mouseActions = new MouseActionsViewModel(MainViewModel);
                }
                return mouseActions;
            }
        }

        /// <summary>
        /// Choices offered for the route time type, taken from RouteEditingTimeTypes.
        /// </summary>
        public Dictionary<GpxTimeType, string> TimeTypes => RouteEditingTimeTypes.TimeTypes;

        /// <summary>
        /// Stored in RoutingManager.Current rather than in this instance, so it is shared with the
        /// routing code; the setter raises a change only when the value differs, and
        /// OnPropertyChanged then copies it onto the current route.
        /// </summary>
        public GpxTimeType CurrentRouteTimeType
        {
            get
            {
                return RoutingManager.Current.CurrentRouteTimeType;
            }

            set
            {
                if (RoutingManager.Current.CurrentRouteTimeType != value)
                {
                    RoutingManager.Current.CurrentRouteTimeType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Start or arrival time applied to the route before a manual calculation; kept in
        /// RoutingManager.Current like the time type.
        /// </summary>
        public DateTime? CurrentRouteTime
        {
            get
            {
                return RoutingManager.Current.CurrentRouteTime;
            }

            set
            {
                if (RoutingManager.Current.CurrentRouteTime != value)
                {
                    RoutingManager.Current.CurrentRouteTime = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Reads and writes the application setting directly; the setter does not call
        /// Settings.Default.Save.
        /// </summary>
        public bool IsAutomaticRoutingEnabled
        {
            get
            {
                return Settings.Default.IsAutomaticRoutingEnabled;
            }

            set
            {
                if (Settings.Default.IsAutomaticRoutingEnabled != value)
                {
                    Settings.Default.IsAutomaticRoutingEnabled = value;
                    OnPropertyChanged();
                }
            }
        }


        public int? SliderIndex
        {
            get
            {
                return sliderIndex;
            }
            set
            {
                SetProperty(ref sliderIndex, value);
            }
        }

        /// <summary>
        /// Computed from the time type, so OnPropertyChanged raises its change whenever
        /// CurrentRouteTimeType changes.
        /// </summary>
        public bool IsCurrentRouteTimeEnabled
        {
            get { return CurrentRouteTimeType != GpxTimeType.Undefined; }
        }

        /// <summary>
        /// Null when the main view model, its routing options or the selection is missing.
        /// </summary>
        private RoutingProfileViewModel SelectedRoutingProfile => MainViewModel.Current?.RoutingOptionsViewModel?.SelectedRoutingProfile;

        /// <summary>
        /// Changes are handled in OnPropertyChanged, which copies the route's time type and start
        /// or end time into the editor and computes route metrics when calculated points exist
        /// without them.
        /// </summary>
        public RouteViewModel Route
        {
            get
            {
                return route;
            }
            set
            {
                SetProperty(ref route, value);
            }
        }

        public EditGpxRoutePointViewModel ActiveRoutePoint
        {
            get
            {
                return activeRoutePoint;
            }
            set
            {
                SetProperty(ref activeRoutePoint, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        public bool IsAutoZoomEnabled
        {
            get
            {
                return isAutoZoomEnabled;
            }
            set
            {
                SetProperty(ref isAutoZoomEnabled, value);
            }
        }

        public bool IsShowAllPushpinsActive
        {
            get
            {
                return isShowAllPushpinsActive;
            }
            set
            {
                SetProperty(ref isShowAllPushpinsActive, value);
            }
        }

        /// <summary>
        /// Shared flag in RoutingManager.Current; several commands can execute only while it is
        /// false, and OnCalculateRouteProgress clears it when a calculation ends.
        /// </summary>
        public bool IsCalculateRouteActive
        {
            get
            {
                return RoutingManager.Current.IsCalculateRouteActive;
            }

            set
            {
                if (RoutingManager.Current.IsCalculateRouteActive != value)
                {
                    RoutingManager.Current.IsCalculateRouteActive = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Takes its starting values from settings and subscribes to every message this editor
        /// reacts to; the handlers stay registered on the default messenger for as long as it holds
        /// them.
        /// </summary>
        public RouteEditorViewModel(MainViewModel parent)
        {
            MainViewModel = parent;
            // When the value changes, OnPropertyChanged writes it back to settings and calls
            // PublishChanges, which returns at once because Route is still null.
            IsAutoZoomEnabled = Settings.Default.IsAutoZoomEnabled;
            IsShowAllPushpinsActive = Settings.Default.IsShowAllPushpinsActive;
            // This writes to the shared RoutingManager, so constructing an editor resets the time
            // type there as well.
            CurrentRouteTimeType = GpxTimeType.Undefined;
            // Next full hour: at 14:37 this gives today 15:00; at 23:10 it gives 00:00 of the
            // following day, since 24 hours are added to midnight today.
            CurrentRouteTime = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedRoutePointChangedMessage>(this, OnSelectedRoutePointChanged);
            // LocationSearchCore sends this same message for moved first or last points, so this
            // instance also handles its own broadcasts here.
            Messenger.Default.Register<RoutePointMovedMessage>(this, OnRoutePointMoved);
            Messenger.Default.Register<RoutePointSelectedMessage>(this, OnRoutePointSelected);
            Messenger.Default.Register<RoutePointSelectedChangedMessage>(this, OnRoutePointSelectedChanged);
            Messenger.Default.Register<ReloadRouteMessage>(this, OnReloadRoute);
            Messenger.Default.Register<MapClickedMessage>(this, OnMapClicked);
            Messenger.Default.Register<LocationSearchRequestMessage>(this, OnLocationSearchRequestMessage);
            Messenger.Default.Register<CurrentCalculatedRouteChangedMessage>(this, OnCurrentCalculatedRouteChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
            Messenger.Default.Register<CalculateRouteProgressMessage>(this, OnCalculateRouteProgress);
            Messenger.Default.Register<RouteMouseActionMessage>(this, OnRoutingMouseAction);
            Messenger.Default.Register<AutomaticRoutingChangedMessage>(this, OnAutomaticRoutingChanged);
            Messenger.Default.Register<AddRoutePointMessage>(this, OnAddRoutePoint);
            Messenger.Default.Register<DeleteRoutePointMessage>(this, OnDeleteRoutePoint);
            Messenger.Default.Register<ChangeRoutingProfileRequestMessage>(this, OnChangeRoutingProfileRequest);
            Messenger.Default.Register<RoutePointTypeChangedMessage>(this, OnRoutePointTypeChanged); 
            
        }

        /// <summary>
        /// async void, so callers cannot await it; every failure is traced and the progress dialog
        /// is closed in the finally block, including after the early return for a null track.
        /// </summary>
        private async void ConvertRouteToTrack(MainWindow owner)
        {
            try
            {
                ProgressInfoManager.Current.Open(owner, 0, 4, 1, Resources.Progress_ConvertRouteToTrack, true);

                TrackViewModel track = await RoutingHelper.ConvertRouteToTrackAsync(Route);

                if (track == null)
                {
                    return;
                }

                // Colour is picked by the number of tracks already open, so the new track gets the
                // next colour in the sequence.
                track.Color = ColorHelper.GetColor(MainViewModel.Tracks.Count);

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_CalculatingElevationData);

                // Elevation or metric failures are traced but do not stop the track from being
                // added without that data.
                try
                {
                    await ElevationHelper.CalculateElevationData(track);
                    await track.CalculateMetrics();
                }
                catch (Exception exc)
                {
                    Trace.WriteLine($"await ElevationHelper.CalculateElevationData(track) failed: {exc}", "Error");
                }

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_OpenNewTrack);

                MainViewModel.Tracks.Add(track);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ConvertRouteToTrack failed: {exc}");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Ignored while quick routing is active; otherwise the mouse actions menu opens with the
        /// click flags from the message, a missing flag counting as false.
        /// </summary>
        private void OnMapClicked(MapClickedMessage message)
        {
            if (MainViewModel.IsQuickRoutingActive)
            {
                return;
            }
            MouseActions.IsLeftClick = message.IsLeftClick ?? false;
            MouseActions.IsRightClick = message.IsRightClick ?? false;
            MouseActions.IsOpen = true;
        }


        /// <summary>
        /// Guards SetSelectedRoutePoint against re-entry while it runs, for example if changing
        /// IsSelected on points leads back to it through a selection message.
        /// </summary>
        private bool IsSetSelectedRoutePointActive { get; set; }

        /// <summary>
        /// Makes the given point the only selected one and sets pushpin visibility: with show-all
        /// off, every other visible pin is hidden and this pin shows only if the point is selected;
        /// then PublishChanges runs. The point must not be null.
        /// </summary>
        private void SetSelectedRoutePoint(EditGpxRoutePointViewModel point)
        {
            if (IsSetSelectedRoutePointActive)
            {
                return;
            }

            IsSetSelectedRoutePointActive = true;

            // Clear previous selections, except the given point

            foreach (EditGpxRoutePointViewModel p in Route.RoutePoints.Where(p => p.IsSelected))
            {
                // Points are compared by GUID, so a different instance for the same point keeps
                // its selection.
                if (p.GUID != point.GUID)
                {
                    p.IsSelected = false;
                }
            }

            Route.RefreshSelectedRoutePoint();

            if (!IsShowAllPushpinsActive)
            {
                Route.RoutePoints.Where(p => p != point && p.IsPushPinVisible).ToList().ForEach(p => p.IsPushPinVisible = false);
            }

            point.IsPushPinVisible = point.IsSelected || IsShowAllPushpinsActive;

            PublishChanges();

            IsSetSelectedRoutePointActive = false;
        }

        /// <summary>
        /// Also reached through OnSelectedTrackChanged and when the editor becomes visible.
        /// </summary>
        private void OnReloadRoute(ReloadRouteMessage message)
        {
            ReloadRoute();
        }

        /// <summary>
        /// Does nothing while the editor is hidden. Otherwise Route becomes the first selected
        /// route of the main view model, or null, every pushpin follows the show-all setting, and
        /// auto-shaping runs on the route.
        /// </summary>
        private void ReloadRoute()
        {
            if (IsVisible)
            {
                Route = MainViewModel?.Routes?.FirstOrDefault(r => r.IsSelected);

                if (Route != null && Route.RoutePoints.Count > 0)
                {
                    Route.RoutePoints.ToList().ForEach(p => p.IsPushPinVisible = IsShowAllPushpinsActive);
                }

                DoAutoShaping(Route);
            }
        }

        /// <summary>
        /// Do something when a property is changed
        /// </summary>
        /// <param name="propertyName"></param>
        public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName.Equals("SliderIndex"))
            {
                if (Route != null && SliderIndex.HasValue)
                {
                    // ElementAtOrDefault gives null for an index outside the list, so a slider
                    // beyond the last point clears the selected point.
                    Route.SelectedRoutePoint = Route.RoutePoints.ElementAtOrDefault(SliderIndex.Value);
                }
            }

            if (propertyName.Equals("Route"))
            {
                if (Route != null)
                {
                    // Arrival time comes from the route end and departure time from its start; if
                    // the matching value is missing, or the type is neither, the next full hour is
                    // used as in the constructor.
                    if (route.TimeType != null)
                    {
                        CurrentRouteTimeType = Route.TimeType.Value;

                        if (CurrentRouteTimeType == GpxTimeType.Arrival && route.End != null)
                        {
                            CurrentRouteTime = route.End.Value;
                        }
                        else if (CurrentRouteTimeType == GpxTimeType.Departure && route.Start != null)
                        {
                            CurrentRouteTime = route.Start.Value;
                        }
                        else
                        {
                            CurrentRouteTime = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
                        }
                    }
                }

                if (Route != null)
                {
                    if (Route.HasCalculatedPoints && !Route.HasRouteMetrics)
                    {
                        await Route.CalculateMetricsAsync();
                    }
                    else if (!Route.HasCalculatedPoints && Route.RoutePoints.Any())
                    {
                        Route.RoutePoints.ToList().ForEach(p => p.DistanceFromStart = null);
                    }
                }
            }

            if (propertyName.Equals("IsAutoZoomEnabled"))
            {
                // Persisted and saved at once; PublishChanges(true) then re-runs auto-zoom for the
                // current selection.
                Settings.Default.IsAutoZoomEnabled = IsAutoZoomEnabled;
                Settings.Default.Save();
                PublishChanges(true);
            }

            if (propertyName.Equals("IsVisible"))
            {
                if (IsVisible)
                {
                    // Opening the editor switches quick routing off, so OnMapClicked and
                    // OnRoutePointMoved stop ignoring input.
                    MainViewModel.IsQuickRoutingActive = false;
                    ReloadRoute();
                }
            }

            if (propertyName.Equals("CurrentRouteTimeType"))
            {
                // IsCurrentRouteTimeEnabled depends on this value, so its change is raised here by
                // hand.
                OnPropertyChanged("IsCurrentRouteTimeEnabled");

                if (Route != null)
                {
                    Route.TimeType = CurrentRouteTimeType;
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Reloads the current route
        /// </summary>
        /// <param name="message"></param>
        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            ReloadRoute();
        }

        /// <summary>
        /// Updates the pushpin of the point named in the message in the current route.
        /// </summary>
        private void OnSelectedRoutePointChanged(SelectedRoutePointChangedMessage message)
        {
            UpdateRoutePoint(message.RoutePoint);
        }

        /// <summary>
        /// Reacts to a route point dragged or moved elsewhere: it makes the route holding that
        /// point current and selected, renames the point if enabled, clears the legs into and out
        /// of it, optionally recalculates, renumbers, tells connected routes about the move and
        /// publishes. The outer catch traces any exception.
        /// </summary>
        private void OnRoutePointMoved(RoutePointMovedMessage message)
        {
            try
            {
                List<EditGpxRoutePointViewModel> dependentRoutePoints = null;

                EditGpxRoutePointViewModel movedRoutePoint = message.RoutePoint;

                if(MainViewModel.IsQuickRoutingActive)
                {
                    return;
                }

                // The owning route is found among routes that are not header-only by matching the
                // moved point's GUID.
                Route = MainViewModel.Routes.Where(r => !r.IsHeaderOnly).FirstOrDefault(r => r.RoutePoints.Any(p => p.GUID == message.RoutePoint.GUID));

                // Selecting another route goes through ClearSelection and
                // MainViewModel.CurrentRoute; current keeps the reference in case that changes
                // Route.
                if(!Route.IsSelected)
                {
                    RouteViewModel current = Route;
                    RouteViewModel.ClearSelection(MainViewModel.Routes);
                    MainViewModel.CurrentRoute = current;
                }

                if (movedRoutePoint != null)
                {
                    if (Route != null)
                    {
                        if (Route.RoutePoints.Any(p => p.GUID == movedRoutePoint.GUID))
                        {

                            if (MainViewModel.IsConnectedRoutesEnabled)
                            {
                                // Only edge points (first or last) of a route are looked up as
                                // shared with other routes, and only when connected routes are
                                // enabled.
                                if (movedRoutePoint.IsEdge == true)
                                {
                                    dependentRoutePoints = MainViewModel.TryFindDependentRoutePoints(movedRoutePoint);
                                }
                            }

                            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == movedRoutePoint.GUID);

                            if (current != null)
                            {
                                MainViewModel.CurrentLocation = movedRoutePoint.Location;

                                Route.SelectedRoutePoint = current;

                                // A point lying on a POI with the same name keeps its name; a
                                // match within tolerance 1 is used for the location comparison.
                                PoiViewModel poi = MainViewModel.POIs.FirstOrDefault(p => p.Location.IsMatch(current.Location, 1));

                                if (poi == null || poi.Name != current.Name)
                                {
                                    if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled)
                                    {
                                        try
                                        {
                                            // The lookup is bounded by TimeoutAfter with five
                                            // seconds and waited on synchronously through Result;
                                            // any exception is caught and traced, and the point
                                            // keeps its old name.
                                            current.Name = WayPointResolver.TryFindLocationNameAsync(current.Latitude, current.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Diagnostics.Trace.WriteLine($"Auto-Rename des Routenpunkts fehlgeschlagen (Zug läuft weiter): {ex.Message}", "Warning");
                                        }
                                    }
                                }

                                // The previous point's leg ends at the moved point, and the moved
                                // point's own leg starts there, so both are cleared.
                                EditGpxRoutePointViewModel previous = route.RoutePoints.GetPrevious(current);
                                if (previous != null && previous.HasCalculatedRoute)
                                {
                                    previous.ClearCalculatedRoutes();
                                }

                                if (movedRoutePoint.HasCalculatedRoute)
                                {
                                    movedRoutePoint.ClearCalculatedRoutes();
                                }

                                // Recalculation runs only when automatic routing is on and the
                                // sender asked for it; it is not awaited, and its failures are
                                // only traced.
                                if (IsAutomaticRoutingEnabled && message.IsCalculateRouteRouteRequested)
                                {
                                    RoutingManager.Current.CalculateRoute(Route, null).FireAndForgetSafe(ex =>
                                    {
                                        Trace.WriteLine($"CalculateRoute failed: {ex}", "Error");
                                    });
                                }

                                Route.RenumberRoutepoints();

                                // Dependent points in other routes are updated by whoever handles
                                // UpdateDependedRoutesMessage, after this route has been
                                // renumbered.
                                if (dependentRoutePoints != null && dependentRoutePoints.Any() && message.RoutePoint != null)
                                {
                                    Messenger.Default.Send(new UpdateDependedRoutesMessage(message.RoutePoint, dependentRoutePoints));
                                }

                                PublishChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.OnRoutePointMoved failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Opens the mouse actions menu for a clicked route point; if no route is set yet, the main
        /// view model's current route is used.
        /// </summary>
        private void OnRoutePointSelected(RoutePointSelectedMessage message)
        {
            MouseActions.IsLeftClick = message.IsLeftClick ?? false;
            MouseActions.IsRightClick = message.IsRightClick ?? false;

            if (Route == null)
            {
                Route = MainViewModel.CurrentRoute;
            }

            if (Route != null && Route.RoutePoints.Count > 0)
            {
                // A left click toggles the point's selection; any other button selects a point
                // that is not selected yet and leaves a selected one selected. The point's pushpin
                // is shown either way.
                if (message.Args.ChangedButton == MouseButton.Left || message.RoutePoint?.IsSelected != true)
                {
                    message.RoutePoint.IsSelected = !message.RoutePoint.IsSelected;
                }

                message.RoutePoint.IsPushPinVisible = true;
            }

            if(!MouseActions.IsOpen)
            {
                MouseActions.IsOpen = true;
            }
        }

        /// <summary>
        /// Runs the single-selection rules of SetSelectedRoutePoint for the changed point, but only
        /// when a route with points is loaded.
        /// </summary>
        private void OnRoutePointSelectedChanged(RoutePointSelectedChangedMessage message)
        {
            if (Route != null && Route.RoutePoints.Count > 0)
            {
                SetSelectedRoutePoint(message.RoutePoint);
            }
        }

        /// <summary>
        /// Brings the map in line with one point: a selected point whose pushpin is not on the map
        /// gets its pin moved to the point's location and coloured, then added unless street view
        /// is active, and the map centres on it when auto-zoom is on.
        /// </summary>
        private void UpdateRoutePoint(EditGpxRoutePointViewModel routePoint)
        {
            if (Route == null || Route.RoutePoints == null)
            {
                return;
            }

            // Found with Equals, so the match depends on how the point type defines equality.
            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.Equals(routePoint));

            if (current != null)
            {
                if (current.HasLocation)
                {
                    if (current.IsSelected && !MainViewModel.Map.Children.Contains(current.Pushpin))
                    {
                        if (current.Pushpin != null)
                        {
                            current.Pushpin.Location = current.Location;
                            current.Pushpin.Background = new SolidColorBrush(current.Color);
                        }

                        if (!MainViewModel.IsStreetViewActive)
                        {
                            MainViewModel.Map.TryAddPushPin(current.Pushpin);
                        }

                        if (IsAutoZoomEnabled)
                        {
                            MainViewModel.Map.Center = current.RoutePoint.GetLocation();
                        }
                    }
                    DoAutoZoom(0);
                }
            }
        }

        /// <summary>
        /// Centres and zooms on the selection only when auto-zoom is on, the editor is visible and
        /// exactly one selected point has a valid location; zero or several selected points leave
        /// the map alone. A zoom level of 0 means 12. Route must not be null.
        /// </summary>
        private void DoAutoZoom(int zoomLevel = 0)
        {
            if (IsAutoZoomEnabled)
            {
                if (IsVisible)
                {
                    if (zoomLevel == 0)
                    {
                        zoomLevel = 12;
                    }

                    if (Route.RoutePoints.Count(p => p.IsSelected && p.HasLocation && p.Location.IsValid()) == 1)
                    {
                        MainViewModel.Map.Center = Route.RoutePoints.First(p => p.HasLocation && p.IsSelected).RoutePoint.GetLocation();
                        MainViewModel.Map.ZoomLevel = zoomLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Common finishing step of most edits, in this order: auto-shaping,
        /// RoutePointItemsChangedMessage with a copy of the point list, auto-zoom, an undo version
        /// labelled Edit, then Route.Refresh. A null route or point list does nothing; exceptions
        /// are traced.
        /// </summary>
        private void PublishChanges(bool? setBounds = null)
        {
            try
            {
                if (Route == null || Route.RoutePoints == null)
                {
                    return;
                }

                DoAutoShaping(Route);

                Messenger.Default.Send(new RoutePointItemsChangedMessage(Route.RoutePoints.ToList(), false));
                DoAutoZoom(0);
                //Store a version in case the user wants to undo his changes...
                RouteVersioningManager.Current.Add(Route, "Edit");

                Route.Refresh();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.PublishChanges failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Null-safe wrapper so callers can pass a route that is not loaded yet.
        /// </summary>
        private void DoAutoShaping(RouteViewModel route)
        {
            if (route != null)
            {
                route.DoAutoShaping();
            }
        }

        /// <summary>
        /// Like every command here, built on first read and cached; the second lambda is the
        /// can-execute check, here blocking additions while a route calculation runs.
        /// </summary>
        public ICommand AddWayPointCommand
        {
            get
            {
                if (addWayPointCommand == null)
                {
                    addWayPointCommand = new CommandHandler(() => ExecuteAddWayPointCommand(), () => !IsCalculateRouteActive);
                }

                return addWayPointCommand;
            }
        }

        /// <summary>
        /// Appends a point that starts as a copy of the last point's data, numbered Count + 1 and
        /// coloured by its index, then opens the location search for it. On an empty route the
        /// copied data is null.
        /// </summary>
        private void ExecuteAddWayPointCommand()
        {
            // Add new at end...

            try
            {
                EditGpxRoutePointViewModel newRoutePoint = new EditGpxRoutePointViewModel(Route.RoutePoints.LastOrDefault()?.RoutePoint?.Clone(), Route.RoutePoints.Count + 1, "", ColorHelper.GetColor(Route.RoutePoints.Count));
                Route.RoutePoints.Add(newRoutePoint);
                Route.SelectedRoutePoint = newRoutePoint;

                if (Route.SelectedRoutePoint != null)
                {
                    Route.SelectedRoutePoint.SetFocusToWayPointName = true;
                }

                LocationSearchCore(newRoutePoint);

                if (newRoutePoint != null)
                {
                    // A point added at the end inherits the routing profile of the point before
                    // it, if that point has one.
                    if (newRoutePoint.IsLast == true)
                    {
                        EditGpxRoutePointViewModel previous = newRoutePoint.Previous;
                        if (previous != null)
                        {
                            if (previous.RoutingProfile != null)
                            {
                                newRoutePoint.RoutingProfile = previous.RoutingProfile;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteAddWayPointCommand failed: {exc}");
            }
        }

        public ICommand InsertRoutePointCommand
        {
            get
            {
                if (insertRoutePointCommand == null)
                {
                    insertRoutePointCommand = new CommandHandler(() => ExecuteInsertRoutePointCommand(), () => true);
                }

                return insertRoutePointCommand;
            }
        }

        /// <summary>
        /// Inserts a copy of the selected point right after it and opens the location search for
        /// the copy. The selected point's own leg is cleared first, since it will now lead to the
        /// new point. Nothing happens if no point is selected.
        /// </summary>
        private void ExecuteInsertRoutePointCommand()
        {
            // Insert after selected position...
            try
            {
                if (Route == null)
                {
                    return;
                }

                EditGpxRoutePointViewModel selectedRouutePoint = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);

                if (selectedRouutePoint != null)
                {
                    if (selectedRouutePoint.HasCalculatedRoute)
                    {
                        selectedRouutePoint.ClearCalculatedRoutes();
                    }

                    int index = Route.RoutePoints.IndexOf(selectedRouutePoint);

                    // ElementAtOrDefault(index) is the selected point itself, so the new point
                    // starts at the same place; its number is one above the selected point's.
                    EditGpxRoutePointViewModel newRoutePoint = new EditGpxRoutePointViewModel(Route.RoutePoints.ElementAtOrDefault(index)?.RoutePoint?.Clone(), selectedRouutePoint.Number + 1, "", ColorHelper.GetColor(Route.RoutePoints.Count));
                    Route.RoutePoints.Insert(index + 1, newRoutePoint);
                    // Colours and numbers of all points are recomputed because the insert shifted
                    // every later point.
                    Route.UpdateRoutePointColorsAndNumbers();
                    Route.SelectedRoutePoint = newRoutePoint;

                    if (Route.SelectedRoutePoint != null)
                    {
                        Route.SelectedRoutePoint.SetFocusToWayPointName = true;
                    }

                    LocationSearchCore(newRoutePoint);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteInsertRoutePointCommand failed: {exc}");
            }
        }

        public ICommand SetStartingPointCommand
        {
            get
            {
                // Only offered for round trips with more than three points and a selected point.
                if (setStartingPointCommand == null)
                    setStartingPointCommand = new CommandHandler(async () => await ExecuteSetStartingPointCommand(),
                        () => Route != null && !Route.RoutePoints.IsNullOrEmpty() && Route.RoutePoints.Count > 3 && Route.HasSelectedRoutePoint && Route.IsRoundTrip());

                return setStartingPointCommand;
            }
        }

        private async Task ExecuteSetStartingPointCommand()
        {
            await SetStartingPointAsync();
        }

        /// <summary>
        /// Rotates the point list so the selected point becomes the start. With [A,B,C,D,E] and C
        /// selected, two moves of the first item to the end give [C,D,E,A,B]. For a round trip, a
        /// copy of C is appended so the route again ends where it starts.
        /// </summary>
        public async Task SetStartingPointAsync()
        {
            try
            {
                if (Route == null)
                {
                    return;
                }

                // Fewer than three points returns without change; the command itself already
                // requires more than three.
                if (Route.RoutePoints.Count < 3)
                {
                    return;
                }

                EditGpxRoutePointViewModel selectedRouutePoint = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);

                if (selectedRouutePoint != null)
                {
                    if (!Route.RoutePoints.IsFirst(selectedRouutePoint))
                    {
                        bool isRoundTrip = Route.IsRoundTrip();

                        EditGpxRoutePointViewModel newRoutePoint = null;
                        if (isRoundTrip)
                        {
                            // The copy is created before the rotation, numbered with the current
                            // point count.
                            newRoutePoint = new EditGpxRoutePointViewModel(selectedRouutePoint.RoutePoint.Clone(), Route.RoutePoints.Count, null, ColorHelper.GetColor(Route.RoutePoints.Count));
                        }

                        int currentIndex = Route.RoutePoints.IndexOf(selectedRouutePoint);
                        if (currentIndex > 0)
                        { 
                            int count = Route.RoutePoints.Count;

                            for (int i = 0; i < currentIndex; ++i)
                            {
                               Route.RoutePoints.First();
                               Route.RoutePoints.Move(0, count-1);
                            }
                        }

                        // The last point after rotation used to lead somewhere else in the old
                        // order, so its calculated leg is cleared before routing.
                        EditGpxRoutePointViewModel last = Route.RoutePoints.Last();
                        if (last != null)
                        {
                            last.ClearCalculatedRoutes();
                        }

                        if (newRoutePoint != null)
                        {
                            Route.RoutePoints.Add(newRoutePoint);
                        }

                        if (IsAutomaticRoutingEnabled)
                        {
                            await RoutingManager.Current.CalculateRoute(Route);
                        }

                        // Points at zero distance, such as the old start and end now next to each
                        // other, are handled here before renumbering.
                        Route.RemoveZeroDistancePoints();
                        Route.RenumberRoutepoints();
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteSetStartingPointAsync failed: {exc}", "Error");
            }
        }

        public ICommand PreviousRoutePointCommand
        {
            get
            {
                if (previousRoutePointCommand == null)
                {
                    previousRoutePointCommand = new CommandHandler(() => ExecutePreviousRoutePointCommand(), () => true);
                }

                return previousRoutePointCommand;
            }
        }

        /// <summary>
        /// Moves the selection one point back; with nothing selected the first point is selected
        /// instead. Nothing happens at the first point.
        /// </summary>
        private void ExecutePreviousRoutePointCommand()
        {
            try
            {
                if (Route != null)
                {
                    if (Route.RoutePoints.Count > 0)
                    {
                        EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);

                        if (current == null)
                        {
                            Route.RoutePoints.First().IsSelected = true;
                        }
                        else
                        {
                            EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(current);

                            if (prev != null)
                            {
                                current.IsSelected = false;

                                prev.IsSelected = true;
                                Route.SelectedRoutePoint = prev;

                                // With auto-zoom on, the map centres on the new selection at zoom
                                // 15.
                                if (IsAutoZoomEnabled)
                                {
                                    MainViewModel.Map.Center = prev.Location;
                                    MainViewModel.Map.ZoomLevel = 15.0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecutePreviousRoutePointCommand failed: {exc}", "Error");
            }
        }

        public ICommand NextRoutePointCommand
        {
            get
            {
                if (nextRoutePointCommand == null)
                {
                    nextRoutePointCommand = new CommandHandler(() => ExecuteNextRoutePointCommand(), () => true);
                }

                return nextRoutePointCommand;
            }
        }

        /// <summary>
        /// Moves the selection one point forward; with nothing selected the last point is selected
        /// instead. Nothing happens at the last point.
        /// </summary>
        private void ExecuteNextRoutePointCommand()
        {
            try
            {
                if (Route != null)
                {
                    if (Route.RoutePoints.Count > 0)
                    {
                        EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);

                        if (current == null)
                        {
                            Route.RoutePoints.Last().IsSelected = true;
                        }
                        else
                        {
                            EditGpxRoutePointViewModel next = Route.RoutePoints.GetNext(current);

                            if (next != null)
                            {
                                current.IsSelected = false;

                                next.IsSelected = true;
                                Route.SelectedRoutePoint = next;

                                if (IsAutoZoomEnabled)
                                {
                                    MainViewModel.Map.Center = next.Location;
                                    MainViewModel.Map.ZoomLevel = 15.0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteNextRoutePointCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Needs online mode and at least two points, since a route needs a start and an end.
        /// </summary>
        public ICommand CalculateRouteCommand
        {
            get
            {
                if (calculateRouteCommand == null)
                    calculateRouteCommand = new CommandHandler(() => ExecuteCalculateRouteCommand(),
                        () => !MainViewModel.IsOfflineModeActive && Route != null && Route.RoutePoints != null && Route.RoutePoints.Count >= 2);
                return calculateRouteCommand;
            }
        }

        /// <summary>
        /// Applies the editor's time and time type as the route start, then queues a full
        /// calculation through RoutingManager.
        /// </summary>
        private void ExecuteCalculateRouteCommand()
        {
            try
            {
                if (CurrentRouteTime != null)
                {
                    Route.SetStart(CurrentRouteTime.Value, CurrentRouteTimeType);
                }

                RoutingManager.Current.CalculateRouteQueued(Route, false);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteCalculateRouteCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Deletes the first selected point, if any; DeleteRoutePointAsync runs without being
        /// awaited and its failures are only traced.
        /// </summary>
        private void OnDeleteRoutePoint(DeleteRoutePointMessage message)
        {
            if (Route != null)
            {
                if (Route.RoutePoints.Any())
                {
                    EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);

                    if (current != null)
                    {
                        DeleteRoutePointAsync(current.GetLocation()).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"DeleteRoutePointAsync failed: {ex}", "Error");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// ResetAll clears the routing profile of every point and ResetCurrent only that of the
        /// message's point; SetProfile assigns the referenced profile to the referenced point. Only
        /// SetProfile triggers routing.
        /// </summary>
        private void OnChangeRoutingProfileRequest(ChangeRoutingProfileRequestMessage message)
        {
            if(message.Action == ChangeRoutingProfileRequestMessage.ActionEnum.ResetAll)
            {
                Route.RoutePoints.ToList().ForEach(p => p.RoutingProfile = null);
            }
            else if(message.Action == ChangeRoutingProfileRequestMessage.ActionEnum.ResetCurrent)
            {
                message.RoutePoint.RoutingProfile = null;
            }
            else if(message.Action == ChangeRoutingProfileRequestMessage.ActionEnum.SetProfile)
            {
                // Both the point and the profile are looked up by GUID; if either is missing,
                // nothing changes.
                EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == message.Reference.RoutePointID);

                RoutingProfileViewModel profile = MainViewModel.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault(p => p.GUID == message.Reference.RoutingProfileID);
                if (current != null)
                {
                    if(profile != null)
                    {
                        current.RoutingProfile = profile;

                        if (Route != null)
                        {
                            if (IsAutomaticRoutingEnabled)
                            {
                                EditGpxRoutePointViewModel target = Route.RoutePoints.FirstOrDefault(p => p.GUID == message.Reference.RoutePointID);

                                if (target != null)
                                {
                                    // With automatic routing on, the point's calculated leg is
                                    // cleared so the queued calculation routes it again with the
                                    // new profile, then the selector icon is reset.
                                    target.ClearCalculatedRoutes();

                                    RoutingManager.Current.CalculateRouteQueued(Route, true);

                                    target.RoutingProfileSelector.ResetIconSource();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies the pushpin template after a point type change by taking the pin off the map,
        /// changing the template and adding it back. Skipped while property change notifications
        /// are suspended.
        /// </summary>
        private void OnRoutePointTypeChanged(RoutePointTypeChangedMessage message)
        {
            try
            {
                if (MainViewModel != null && MainViewModel.Map != null)
                {
                    if (!IsPropertyChangedSuspended)
                    {
                        Pushpin pushpin = MainViewModel.Map.Children.OfType<Pushpin>().FirstOrDefault(p => p == message.RoutePoint.Pushpin);
                        if (pushpin != null)
                        {
                            MainViewModel.Map.TryRemovePushpin(pushpin);
                            pushpin.Template = MainViewModel.GetPushpinTemplate(message.RoutePoint);
                            MainViewModel.Map.TryAddPushPin(pushpin);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.OnRoutePointTypeChanged failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Drives the progress dialog from routing progress messages. Active shows segment progress
        /// such as 3/7; Success and WithErrors close the dialog and clear IsCalculateRouteActive.
        /// </summary>
        private void OnCalculateRouteProgress(CalculateRouteProgressMessage message)
        {
            switch(message.Status)
            {
                case CalculateRouteStatus.Active:
                    {
                        string text = $"{Resources.RoutingProgress_CalculatingSegment} {message.CurrentCalculation}/{message.TotalCalculations}";
                        ProgressInfoManager.Current.ReportProgress(text);
                        break;
                    }
                case CalculateRouteStatus.Success:
                    {
                        ProgressInfoManager.Current.Close(true);
                        IsCalculateRouteActive = false;
                        break;
                    }
                case CalculateRouteStatus.WithErrors:
                    {
                        if (message.Exception != null)
                        {
                            Trace.WriteLine($"Calculate route finished with errors: {message.Exception}", "Warning");

                            if (message.Exception.InnerException != null)
                            {
                                Trace.WriteLine($"Inner exception: {message.Exception.InnerException}", "Warning");
                            }
                        }

                        ProgressInfoManager.Current.Close(true);
                        IsCalculateRouteActive = false;
                        break;
                    }
                // Failures always close the dialog; a message or notification is shown only while
                // a calculation is marked active, which also clears the flag, so a repeated
                // failure report shows nothing.
                case CalculateRouteStatus.Failed:
                    {
                        if (message.Exception != null)
                        {
                            Trace.WriteLine($"Calculate route finished with errors: {message.Exception}", "Warning");

                            if (message.Exception.InnerException != null)
                            {
                                Trace.WriteLine($"Inner exception: {message.Exception.InnerException}", "Warning");
                            }
                        }

                        ProgressInfoManager.Current.Close(true);

                        if (IsCalculateRouteActive && message.Exception is NotAuthorizedException)
                        {
                            IsCalculateRouteActive = false;

                            // Authorization failures show a plain message dialog.
                            MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                        }
                        else if (IsCalculateRouteActive && message.Exception is RoutingErrorException)
                        {
                            IsCalculateRouteActive = false;

                            RoutingErrorException rex = (RoutingErrorException)message.Exception;

                            // Routing errors show an interactive notification with the error and
                            // its details.
                            MainViewModel.ShowInteractionNotification("Routing Error", rex.RoutingError, rex.Details);
                        }
                        else if (IsCalculateRouteActive)
                        {
                            IsCalculateRouteActive = false;

                            if (message.Exception is RoutingErrorException)
                            {
                                EditGpxRoutePointViewModel rp = (message.Exception as RoutingErrorException).RoutePoint;

                                if (rp != null)
                                {
                                    rp.Warnings.Add((message.Exception as RoutingErrorException).GetWarning());
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Carries out one context action on the current route. Messages already handled are
        /// ignored, and each handled case sets IsHandled so later receivers skip it. Asynchronous
        /// actions are started without waiting and trace their failures.
        /// </summary>
        private void OnRoutingMouseAction(RouteMouseActionMessage message)
        {
            if (message.IsHandled)
            {
                return;
            }

            if (Route == null)
            {
                // With no route loaded and none selected, only UnSelect does anything,
                // reinitialising the map.
                if(MainViewModel.Routes.All(r => !r.IsSelected))
                {
                    if (message.Action == RouteMouseAction.UnSelect)
                    {
                        MainViewModel.InitMap(false).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"InitMap failed: {ex}", "Error");
                        });
                    }
                    return;
                }
            }

            if (Route == null)
            {
                // Otherwise the first selected route becomes the edited route; if there is none,
                // the action is dropped.
                Route = MainViewModel.Routes.FirstOrDefault(r => r.IsSelected);

                if (Route == null)
                    return;
            }


            switch (message.Action)
            {

                case RouteMouseAction.Add:

                    if (message.Location != null)
                    {
                        AddRoutePointAsync(message.Location).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"AddRoutePointAsync failed: {ex}", "Error");
                        });
                    }

                    message.IsHandled = true;

                    break;

                case RouteMouseAction.Insert:

                    if (message.Location != null)
                    {
                        InsertRoutePointAync(message.Location).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"InsertRoutePointAync failed: {ex}", "Error");
                        });
                    }

                    message.IsHandled = true;

                    break;

                case RouteMouseAction.ViaPoint:

                    if (message.Location != null)
                    {
                        // The clicked location is added by the main view model, as a shaping point
                        // when manual shaping is on.
                        bool shapingPointModeOn = MainViewModel.IsManualShapingEnabled;
                        MainViewModel.AddPointAtClickedLocation(message.Location, shapingPointModeOn);
                    }

                message.IsHandled = true;

                    break;

                case RouteMouseAction.Delete:

                    if (message.Location != null)
                    {
                        DeleteRoutePointAsync(message.Location).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"DeleteRoutePointAsync failed: {ex}", "Error");
                        });
                    }

                    message.IsHandled = true;

                    break;

                case RouteMouseAction.Move:

                    if (message.Location != null)
                    {
                        MoveRoutePointAsync(message.Location).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"MoveRoutePointAsync failed: {ex}", "Error");
                        });
                    }

                    message.IsHandled = true;

                    break;

                case RouteMouseAction.Pause:

                    if (message.Location != null)
                    {
                        SetPause(message.Location);
                    }
                    message.IsHandled = true;

                    break;

                case RouteMouseAction.ResetPause:

                    if (message.Location != null)
                    {
                        SetPause(message.Location, true);
                    }

                    message.IsHandled = true;

                    break;

                case RouteMouseAction.SetShapingPoint:

                    // The flag actions work on the route's selected point, not on the clicked
                    // location.
                    SetShapingPointFlag(Route?.SelectedRoutePoint);
                    message.IsHandled = true;

                    break;

                case RouteMouseAction.SetViaPoint:

                    SetViaPointFlag(Route?.SelectedRoutePoint);
                    message.IsHandled = true;

                    break;

                case RouteMouseAction.Search:

                    ValidateRoutePoint(message);
                    message.IsHandled = true;

                    break;

                case RouteMouseAction.ZoomIn:
                case RouteMouseAction.ZoomOut:

                    ZoomToRoutePoint(message);
                    message.IsHandled = true;

                    break;

                case RouteMouseAction.Calculate:

                    RoutingManager.Current.CalculateRouteQueued(route, false);

                    message.IsHandled = true;

                    break;

                case RouteMouseAction.DeleteCalculatedRoutes:

                    DeleteCalculatedRoutes(message);

                    message.IsHandled = true;

                    break;
            }
        }

        /// <summary>
        /// Persists the new automatic routing state, and when it is switched on, queues a
        /// calculation if any leg is missing. With 5 points there are 4 legs; if only 3 points have
        /// a calculated route, 3 &lt; 4 and the route is queued.
        /// </summary>
        public void OnAutomaticRoutingChanged(AutomaticRoutingChangedMessage message)
        {
            try
            {
                IsAutomaticRoutingEnabled = message.IsEnabled;

                if (IsAutomaticRoutingEnabled && Route != null)
                {
                    if (Route.RoutePoints.Count >= 2)
                    {
                        if (Route.RoutePoints.Count(p => p.HasCalculatedRoute) < (Route.RoutePoints.Count - 1))
                        {
                            RoutingManager.Current.CalculateRouteQueued(Route, false);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.OnAutomaticRoutingChanged failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Adds a point only while the editor is visible.
        /// </summary>
        public void OnAddRoutePoint(AddRoutePointMessage message)
        {
            if (IsVisible)
            {
                ExecuteAddWayPointCommand();
            }
        }

        /// <summary>
        /// Appends a point at the clicked location and routes only the new leg. Example: on [A,B] a
        /// click adds C; B becomes the penultimate point and gets SetViaPoint(false), and only the
        /// segment from B is calculated. Failures are traced and shown in a message box.
        /// </summary>
        public async Task AddRoutePointAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (Route == null)
                {
                    return;
                }

                GpxRoutePoint gpxRoutePoint = new GpxRoutePoint() { Latitude = location.Latitude, Longitude = location.Longitude };

                if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled)
                {
                    // Naming waits for the location lookup before the point is created, when
                    // automatic renaming is enabled.
                    gpxRoutePoint.Name = await WayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
                }

                EditGpxRoutePointViewModel newRoutePoint = new EditGpxRoutePointViewModel(gpxRoutePoint, Route.RoutePoints.Count + 1, gpxRoutePoint.Name, ColorHelper.GetColor(Route.RoutePoints.Count));
                EditGpxRoutePointViewModel lastRoutePoint = Route.RoutePoints.LastOrDefault();
                if (lastRoutePoint != null)
                {
                    if (lastRoutePoint.RoutingProfile != null)
                    {
                        // The new point takes over the routing profile of the previous last point.
                        newRoutePoint.RoutingProfile = lastRoutePoint.RoutingProfile;
                    }
                }

                Route.RoutePoints.Add(newRoutePoint);

                EditGpxRoutePointViewModel penultimate = Route.RoutePoints.Penultimate();
                if (penultimate != null)
                {
                    penultimate.SetViaPoint(false);
                }

                Route.SelectedRoutePoint = newRoutePoint;

                if (Route.RoutePoints.Count > 1)
                {
                    EditGpxRoutePointViewModel previous = Route.RoutePoints.GetPrevious(newRoutePoint);
                    if (previous != null)
                    {
                        // This uses the main view model's automatic routing flag, not this
                        // editor's settings property.
                        if (MainViewModel.IsAutomaticRoutingEnabled)
                        {
                            await RoutingManager.Current.CalculateSegment(Route, previous.GUID);
                        }
                    }
                }

                SetSelectedRoutePoint(newRoutePoint);

                // lastRoutePoint is the point that was last before the addition, or null for an
                // empty route.
                await RoutingHelper.UpdateSubsequentRouteAsync(MainViewModel, Route, lastRoutePoint);
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.AddRoutePoint failed: {exc}", "Error");
                MessageBoxEx.Show($"Adding a route point failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Inserts a point at the clicked location after the selected point, or appends it when the
        /// selected point is last. Unlike AddRoutePointAsync, the whole route is recalculated. A
        /// route without points or without any selected point stops here, the latter with a hint.
        /// </summary>
        private async Task InsertRoutePointAync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (Route == null || Route.RoutePoints.Count == 0)
                {
                    return;
                }

                if (Route.SelectedRoutePoint == null)
                {
                    Route.SelectedRoutePoint = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);
                }

                if (Route.SelectedRoutePoint == null)
                {
                    MessageBoxEx.Show("Please select a routepoint first.", new object[] { "Information", MessageBoxButton.OK, MessageBoxImage.Hand });
                    return;
                }

                GpxRoutePoint gpxRoutePoint = new GpxRoutePoint() { Latitude = location.Latitude, Longitude = location.Longitude };

                if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled)
                {
                    gpxRoutePoint.Name = await WayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
                }

                EditGpxRoutePointViewModel newRoutePoint = new EditGpxRoutePointViewModel(gpxRoutePoint, Route.RoutePoints.Count + 1, gpxRoutePoint.Name, ColorHelper.GetColor(Route.RoutePoints.Count));

                if (Route.RoutePoints.IsLast(Route.SelectedRoutePoint))
                {
                    Route.RoutePoints.Add(newRoutePoint);
                }
                else
                {
                    int index = Route.RoutePoints.IndexOf(Route.SelectedRoutePoint);
                    // The previous point now leads to the new point and the new point's successor
                    // is reached from elsewhere, so the legs of both neighbours are cleared.
                    Route.RoutePoints.Insert(index + 1, newRoutePoint);
                    EditGpxRoutePointViewModel p = Route.RoutePoints.GetPrevious(newRoutePoint);
                    if (p != null && p.HasCalculatedRoute)
                    {
                        p.ClearCalculatedRoutes();
                    }

                    EditGpxRoutePointViewModel n = Route.RoutePoints.GetNext(newRoutePoint);
                    if (n != null && n.HasCalculatedRoute)
                    {
                        n.ClearCalculatedRoutes();
                    }
                }

                if (IsAutomaticRoutingEnabled)
                {
                    await RoutingManager.Current.CalculateRoute(Route);
                }

                Route.RenumberRoutepoints();

                newRoutePoint.IsSelected = true;
                SetSelectedRoutePoint(newRoutePoint);

                EditGpxRoutePointViewModel previous = Route.RoutePoints.GetPrevious(newRoutePoint);
                // The routing profile of the previous point is copied only after routing has run,
                // so that calculation used the new point's own profile.
                if (previous != null)
                {
                    if (previous.RoutingProfile != null)
                    {
                        newRoutePoint.RoutingProfile = previous.RoutingProfile;
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.InsertRoutePoint failed: {exc}", "Error");
                MessageBoxEx.Show($"Inserting the route point failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Built on first access with a 500 ms interval; it is only used by code that starts it.
        /// </summary>
        public DispatcherTimer CalculateRouteDispatcherTimer
        {
            get
            {
                if (calculateRouteDispatcherTimer == null)
                {
                    calculateRouteDispatcherTimer = new DispatcherTimer();
                    calculateRouteDispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
                    calculateRouteDispatcherTimer.Tick += CalculateRouteDispatcherTimer_Tick;
                }

                return calculateRouteDispatcherTimer;
            }
        }

        /// <summary>
        /// The first tick stops the timer, so one start gives one calculation of the current route.
        /// </summary>
        private async void CalculateRouteDispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (calculateRouteDispatcherTimer.IsEnabled)
            {
                calculateRouteDispatcherTimer.Stop();

                await RoutingManager.Current.CalculateRoute(Route);
            }
        }



        /// <summary>
        /// Removes the first selected point; the location argument only travels in the
        /// RoutePointDeletedMessage, which the finally block sends even after an early return or
        /// failure. The previous point's leg is cleared because it ended at the removed point.
        /// </summary>
        private async Task DeleteRoutePointAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (Route.RoutePoints.Count == 0 || !Route.RoutePoints.Any(p => p.IsSelected))
                {
                    return;
                }

                if (Route.RoutePoints.First(p => p.IsSelected) is EditGpxRoutePointViewModel current)
                {
                    int index = Route.RoutePoints.IndexOf(current);

                    EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(current);
                    if (prev != null && prev.HasCalculatedRoute)
                    {
                        prev.ClearCalculatedRoutes();
                    }

                    Route.RoutePoints.Remove(current);

                    // A calculation needs at least two points, so it is skipped when one or none
                    // remain.
                    if (IsAutomaticRoutingEnabled && Route.RoutePoints.Count > 1)
                    {
                        await RoutingManager.Current.CalculateRoute(Route);
                    }

                    // Selection falls back to the previous point, or to the new first point when
                    // the removed one was first.
                    Route.SelectedRoutePoint = prev;

                    if (prev != null)
                    {
                        SetSelectedRoutePoint(prev);
                    }
                    else if (Route.RoutePoints.Any())
                    {
                        SetSelectedRoutePoint(Route.RoutePoints.First());
                    }

                    Route.RenumberRoutepoints();

                    PublishChanges();

                    if (Route.RoutePoints.Any())
                    {
                        EditGpxRoutePointViewModel last = Route.RoutePoints.Last();

                        // index is the removed position: 0 means the start was removed; equal to
                        // the new count means the last was removed, e.g. deleting index 3 of 4
                        // leaves 3 points. Only these two cases update the neighbouring routes.
                        if (index == 0)
                        {
                            await RoutingHelper.UpdatePrecedingRouteAsync(MainViewModel, Route, Route.RoutePoints.FirstOrDefault());
                        }
                        else if (index == Route.RoutePoints.Count)
                        {
                            await RoutingHelper.UpdateSubsequentRouteAsync(MainViewModel, Route, Route.RoutePoints.LastOrDefault());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.DeleteRoutePoint failed: {exc}", "Error");
                MessageBoxEx.Show($"Deleting the route point failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                Messenger.Default.Send(new RoutePointDeletedMessage(location));
            }
        }

        /// <summary>
        /// Moves the selected point, or the first selected one when none is set, to the given
        /// location, clears the legs into and out of it, renames it if enabled, recalculates if
        /// enabled and then updates either connected routes or the adjoining route at the start or
        /// end.
        /// </summary>
        private async Task MoveRoutePointAsync(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                List<EditGpxRoutePointViewModel> dependentRoutePoints = null;

                if (Route.RoutePoints.Count == 0)
                {
                    return;
                }

                if (Route.SelectedRoutePoint == null)
                {
                    Route.SelectedRoutePoint = Route.RoutePoints.FirstOrDefault(p => p.IsSelected);
                }

                EditGpxRoutePointViewModel currentRoutepoint = Route.SelectedRoutePoint;

                if (currentRoutepoint != null)
                {
                    if (MainViewModel.IsConnectedRoutesEnabled)
                    {
                        // With connected routes on, the location is set before the dependent
                        // points are searched for; the coordinates are set again below either way.
                        currentRoutepoint.SetLocation(location);
                        dependentRoutePoints = MainViewModel.TryFindDependentRoutePoints(currentRoutepoint);
                    }

                    if (currentRoutepoint.HasCalculatedRoute)
                    {
                        currentRoutepoint.ClearCalculatedRoutes();
                    }

                    EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(currentRoutepoint);
                    if (prev != null && prev.HasCalculatedRoute)
                    {
                        prev.ClearCalculatedRoutes();
                    }

                    currentRoutepoint.Latitude = location.Latitude;
                    currentRoutepoint.Longitude = location.Longitude;

                    if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled)
                    {
                        BingMapsRESTToolkit.Location result = await WayPointResolver.ValidateLocationAsync(currentRoutepoint.GetLocation());

                        if (result != null)
                        {
                            // A failed lookup clears the name instead of keeping the old one.
                            currentRoutepoint.Name = result.Name;
                        }
                        else
                        {
                            currentRoutepoint.Name = null;
                        }
                    }

                    if (IsAutomaticRoutingEnabled)
                    {
                        await RoutingManager.Current.CalculateRoute(Route);
                    }

                    Route.RenumberRoutepoints();

                    SetSelectedRoutePoint(currentRoutepoint);

                    // Only one follow-up runs: connected routes first, otherwise the route after a
                    // moved last point or before a moved first point.
                    if (dependentRoutePoints != null && dependentRoutePoints.Any())
                    {
                        Messenger.Default.Send(new UpdateDependedRoutesMessage(currentRoutepoint, dependentRoutePoints));
                    }
                    else if (Route.RoutePoints.IsLast(currentRoutepoint))
                    {
                        await RoutingHelper.UpdateSubsequentRouteAsync(MainViewModel, Route, currentRoutepoint);
                    }
                    else if (Route.RoutePoints.IsFirst(currentRoutepoint))
                    {
                        await RoutingHelper.UpdatePrecedingRouteAsync(MainViewModel, Route, currentRoutepoint);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.MoveRoutePoint failed: {exc}", "Error");
                MessageBoxEx.Show($"Moving the route point failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Cycles the selected point's pause to the next step after its current duration, or resets
        /// it to the first pause item when removePause is set. The current calculated route takes
        /// over the pause and a change message with its index lets later times be recomputed.
        /// </summary>
        private void SetPause(Microsoft.Maps.MapControl.WPF.Location location, bool removePause = false)
        {
            try
            {
                if (Route == null)
                {
                    return;
                }

                if (Route.SelectedRoutePoint == null)
                {
                    return;
                }

                PauseViewModel nextPause = PauseViewModel.GetNextPause(Route.SelectedRoutePoint.PauseViewModel.DurationInMinutes);

                if (nextPause != null)
                {
                    if (removePause)
                    {
                        nextPause = PauseViewModel.PauseItems.First();
                    }

                    Route.SelectedRoutePoint.SetPause(nextPause.DurationInMinutes);

                    if (MainViewModel.IsShapingPointsEnabled)
                    {
                        // With shaping points enabled, a point with a nonzero pause becomes a via
                        // point, since a stop has to be kept.
                        Route.SelectedRoutePoint.SetViaPoint((nextPause.DurationInMinutes.HasValue && nextPause.DurationInMinutes.Value > 0));
                    }

                    Route.SelectedRoutePoint.IsRefinedRoutePoint = false;

                    if (Route.SelectedRoutePoint.HasCalculatedRoute)
                    {
                        Route.SelectedRoutePoint.CurrentCalculatedRoute.PauseInMinutes = nextPause.DurationInMinutes;
                        int index = Route.SelectedRoutePoint.CalculatedRoutes.IndexOf(Route.SelectedRoutePoint.CurrentCalculatedRoute);
                        Messenger.Default.Send(new CurrentCalculatedRouteChangedMessage(Route.SelectedRoutePoint, Route.SelectedRoutePoint.CurrentCalculatedRoute, index));
                    }
                }

                EditGpxRoutePointViewModel current = Route.SelectedRoutePoint;

                // With auto-shaping on, no pause or a zero pause makes the point a shaping point;
                // any nonzero pause makes it a via point instead.
                if (current != null && MainViewModel.IsAutoShapingEnabled)
                {
                    current.IsShapingPoint = !current.PauseViewModel.DurationInMinutes.HasValue || current.PauseViewModel.DurationInMinutes.Value == 0;
                    current.IsViaPoint = current.IsShapingPoint == null ? null : !current.IsShapingPoint.Value;
                }

                PublishChanges(false);
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.AddPause failed: {exc}", "Error");
                MessageBoxEx.Show($"Adding the pause failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Marks the point as a via point and not a shaping point; already-via points are left as
        /// they are, without publishing.
        /// </summary>
        private void SetViaPointFlag(EditGpxRoutePointViewModel point)
        {
            try
            {
                if (point == null)
                {
                    return;
                }

                if (point.IsViaPoint == true)
                {
                    return;
                }

                point.IsViaPoint = true;
                point.IsShapingPoint = false;

                PublishChanges(false);
            }
            catch (Exception exc)
            {
                Trace.Write($"SetViaPointFlag.AddPause failed: {exc}", "Error");
            }
        }
        /// <summary>
        /// Makes an interior point a shaping point; the first and last point are set as via points
        /// instead, so a route always starts and ends at a via point.
        /// </summary>
        private void SetShapingPointFlag(EditGpxRoutePointViewModel point)
        {
            try
            {
                if (point == null)
                {
                    return;
                }

                if (point.IsShapingPoint == true)
                {
                    return;
                }

                if(point.IsFirst == true || point.IsLast == true)
                {
                    point.IsViaPoint = true;
                    point.IsShapingPoint = false;
                }
                else
                {
                    point.IsViaPoint = false;
                    point.IsShapingPoint = true;
                }

                PublishChanges(false);
            }
            catch (Exception exc)
            {
                Trace.Write($"SetShapingPointFlag.AddPause failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Opens the location search for the selected point and, if its coordinates changed, drops
        /// the current calculated route of it and of its predecessor and queues routing when
        /// automatic routing is on.
        /// </summary>
        private void ValidateRoutePoint(RouteMouseActionMessage message)
        {
            try
            {
                if (Route == null)
                {
                    return;
                }

                if (Route.SelectedRoutePoint != null)
                {
                    double latitude = Route.SelectedRoutePoint.Location.Latitude;
                    double longitude = Route.SelectedRoutePoint.Location.Longitude;

                    LocationSearchCore(Route.SelectedRoutePoint);

                    // Coordinates are compared exactly, so any change made in the dialog counts.
                    if (latitude != Route.SelectedRoutePoint.Location.Latitude || longitude != Route.SelectedRoutePoint.Location.Longitude)
                    {
                        Route.SelectedRoutePoint.CurrentCalculatedRoute = null;

                        EditGpxRoutePointViewModel previous = route.RoutePoints.GetPrevious(Route.SelectedRoutePoint);

                        if (previous != null)
                        {
                            previous.CurrentCalculatedRoute = null;
                        }

                        if (IsAutomaticRoutingEnabled)
                        {
                            RoutingManager.Current.CalculateRouteQueued(Route, true);
                        }
                    }
                }
                else
                {
                    Microsoft.Maps.MapControl.WPF.Location location = message.Location;
                    // Without a selection, a temporary point numbered 0 is made at the clicked
                    // location and the search starts from that location's text.
                    EditGpxRoutePointViewModel routePoint = new EditGpxRoutePointViewModel(new GpxRoutePoint() { Latitude = location.Latitude, Longitude = location.Longitude }, 0, null, System.Windows.Media.Color.FromRgb(0, 0, 0));

                    LocationSearchCore(routePoint,
                            searchParameters: message.Location.ToFormattedString());
                }
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.ValidateRoutePoint failed: {exc}", "Error");
                MessageBoxEx.Show($"Valiating the route point failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Centres on the clicked location at zoom 14 for ZoomIn or 10 for ZoomOut; any other
        /// action throws and ends in the error message.
        /// </summary>
        private void ZoomToRoutePoint(RouteMouseActionMessage message)
        {
            try
            {
                if (Route == null)
                {
                    return;
                }

                if (message.Action == RouteMouseAction.ZoomIn)
                {
                    MainViewModel.Map.Center = message.Location;
                    MainViewModel.Map.ZoomLevel = 14.0;
                }
                else if (message.Action == RouteMouseAction.ZoomOut)
                {
                    MainViewModel.Map.Center = message.Location;
                    MainViewModel.Map.ZoomLevel = 10.0;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch (Exception exc)
            {
                Trace.Write($"RouteEditorViewModel.ZoomToRoutePoint failed: {exc}", "Error");
                MessageBoxEx.Show($"Zoom to route point failed: {exc.Message}", new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Removes every calculated leg and its summary from all points, then raises the route
        /// properties that depend on them.
        /// </summary>
        private void DeleteCalculatedRoutes(RouteMouseActionMessage message)
        {
            if (Route != null)
            {
                foreach (EditGpxRoutePointViewModel p in Route.RoutePoints)
                {
                    p.ClearCalculatedRoutes();
                    p.CurrentCalculatedRouteAbstract = null;
                }

                Route.OnPropertyChanged("CanCreateRoutingOverlay");
                Route.OnPropertyChanged("Arrival");
                Route.OnPropertyChanged("ArrivalDisplayText");
            }
        }

        public ICommand ResetCalculatedRoutesCommand
        {
            get
            {
                if (resetCalculatedRoutesCommand == null)
                {
                    resetCalculatedRoutesCommand = new CommandHandler(() => ExecuteResetCalculatedRoutesCommand(),
                            () => Route != null && Route.CalculatedPoints != null && Route.CalculatedPoints.Count() > 0);
                }

                return resetCalculatedRoutesCommand;
            }
        }

        /// <summary>
        /// Stores a Reset version only when no version of this route exists yet, then clears all
        /// legs and distances; PublishChanges adds an Edit version after that.
        /// </summary>
        private void ExecuteResetCalculatedRoutesCommand()
        {
            try
            {
                if (!RouteVersioningManager.Current.RouteVersions.Any(r => r.Route.Identifier == Route.Identifier))
                {
                    RouteVersioningManager.Current.Add(Route, "Reset");
                }

                foreach (EditGpxRoutePointViewModel rp in Route.RoutePoints.Where(p => p.HasCalculatedRoutes))
                {
                    rp.ClearCalculatedRoutes();
                }

                Route.RoutePoints.ToList().ForEach(p => p.DistanceFromStart = null);

                PublishChanges();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteResetCalculatedRoutesCommand failed: {exc}");
            }
        }

        public ICommand ResetRouteCommand
        {
            get
            {
                if (resetRouteCommand == null)
                {
                    resetRouteCommand = new CommandHandler(() => ExecuteResetRouteCommand(), () => true);
                }

                return resetRouteCommand;
            }
        }

        /// <summary>
        /// Removes every point from the route and publishes the empty list; Route must be set.
        /// </summary>
        private void ExecuteResetRouteCommand()
        {
            try
            {
                Route.RoutePoints.Clear();

                PublishChanges();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteResetRouteCommand failed: {exc}");
            }
        }

        public ICommand ConvertToTrackCommand
        {
            get
            {
                if (convertToTrackCommand == null)
                {
                    convertToTrackCommand = new CommandHandler(() => ExecuteConvertToTrackCommand(), () => true);
                }

                return convertToTrackCommand;
            }
        }

        /// <summary>
        /// Converts using the main window as owner of the progress dialog.
        /// </summary>
        private void ExecuteConvertToTrackCommand()
        {
            ConvertRouteToTrack(MainViewModel.Parent);
        }

        public ICommand ShowRouteingHelpCommand
        {
            get
            {
                if (showRouteingHelpCommand == null)
                {
                    showRouteingHelpCommand = new CommandHandler(() => ExecuteShowRouteingHelpCommand(), () => true);
                }

                return showRouteingHelpCommand;
            }
        }

        /// <summary>
        /// German UI culture opens the German help page, any other culture the English one.
        /// </summary>
        private void ExecuteShowRouteingHelpCommand()
        {
            if (Settings.Default.CurrentUICulture == "de-DE")
            {
                ModalBrowserView2.NavigateTo("Know-How", "https://www.planner-help.example/knowhow-routing", false, false, true, null);
            }
            else
            {
                ModalBrowserView2.NavigateTo("Know-How", "https://www.planner-help.example/en/routing", false, false, true, null);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new CommandHandler(() => ExecuteRefreshCommand(), () => true);
                }

                return refreshCommand;
            }
        }

        /// <summary>
        /// Asks the custom map to centre on the current track or route.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            Messenger.Default.Send(new MapControlsMessage("customMap", MapControlsAction.CenterTrackOrRoute));
        }

        public ICommand TogglePushPinsCommand
        {
            get
            {
                if (togglePushPinsCommand == null)
                {
                    togglePushPinsCommand = new CommandHandler(() => ExecuteTogglePushPinsCommand(), () => true);
                }

                return togglePushPinsCommand;
            }
        }

        /// <summary>
        /// Steps the shaping point size to its next value; any size other than Off enables pushpins
        /// and show-all, which is stored in settings. Unselected points follow the new visibility,
        /// selected ones keep theirs.
        /// </summary>
        private void ExecuteTogglePushPinsCommand()
        {
            MainViewModel.ShapingPointSize = ShapingPointSizeHelper.Next(MainViewModel.ShapingPointSize);
            MainViewModel.IsPushpinsEnabled = MainViewModel.ShapingPointSize != ShapingPointSizeEnum.Off;
            IsShowAllPushpinsActive = MainViewModel.IsPushpinsEnabled;
            Settings.Default.IsShowAllPushpinsActive = IsShowAllPushpinsActive;
            Route?.RoutePoints.Where(p => !p.IsSelected).ToList().ForEach(p => p.IsPushPinVisible = IsShowAllPushpinsActive);
            PublishChanges();
        }

        public ICommand DetermineRoutepointNamesCommand
        {
            get
            {
                if (determineRoutepointNamesCommand == null)
                {
                    determineRoutepointNamesCommand = new CommandHandler(() => ExecuteDetermineRoutepointNamesCommand(),
                        () => Route?.RoutePoints != null && Route.RoutePoints.Any());
                }

                return determineRoutepointNamesCommand;
            }
        }

        /// <summary>
        /// Hands the whole route to the resolver to fill in missing point names.
        /// </summary>
        private void ExecuteDetermineRoutepointNamesCommand()
        {
            WayPointResolver.GetMissingRoutePointNames(Route);
        }

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true);
                }

                return closeCommand;
            }
        }

        /// <summary>
        /// Hides the editor and tells listeners it was closed.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            IsVisible = false;
            Messenger.Default.Send(new RouteEditorClosedMessage());
        }

        /// <summary>
        /// Selects the editor point that wraps the given point object, matched by reference, after
        /// clearing other selections and their pins.
        /// </summary>
        internal void SetCurrentRoutePoint(GpxRoutePoint currentRoutePoint)
        {
            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.RoutePoint == currentRoutePoint);

            if (current != null)
            {
                ClearSelection();

                current.IsSelected = true;
            }
        }

        private void ClearSelection()
        {
            foreach(EditGpxRoutePointViewModel p in Route.RoutePoints.Where(p => p.IsSelected))
            {
                p.IsSelected = false;

                // Pins of previously selected points are taken off the map.
                if (MainViewModel.Map.Children.Contains(p.Pushpin))
                {
                    MainViewModel.Map.Children.Remove(p.Pushpin);
                }
            }
        }

        public ICommand LocationSearchCommand
        {
            get
            {
                if (locationSearchCommand == null)
                {
                    locationSearchCommand = new CommandHandler((id) => ExecuteLocationSearchCommand((string)id),
                        () => !MainViewModel.IsOfflineModeActive);
                }

                return locationSearchCommand;
            }
        }

        /// <summary>
        /// Prepares a point before searching: an unnamed first point at the culture's default
        /// location is named after the home location, and an unnamed or zero-coordinate last point
        /// starts from the coordinates of the point before it.
        /// </summary>
        private void ExecuteLocationSearchCommand(String guid)
        {
            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == guid);

            if (current != null)
            {
                if (Route.RoutePoints.IsFirst(current))
                {
                    if (string.IsNullOrEmpty(current.Name) && current.Location == UiCulture.DefaultLocation)
                    {
                        current.Name = Settings.Default.HomeLocation;
                    }
                }
                else if (string.IsNullOrEmpty(current.Name) || (current.Latitude == 0.0 && current.Longitude == 0.0))
                {
                    if (Route.RoutePoints.IsLast(current))
                    {
                        EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(Route.RoutePoints.Last());

                        if (prev != null)
                        {
                            current.Latitude = prev.Latitude;
                            current.Longitude = prev.Longitude;
                        }
                    }
                }

                LocationSearchCore(current);
            }
        }

        private void OnLocationSearchRequestMessage(LocationSearchRequestMessage message)
        {
            LocationSearchCore(message.RoutePoint, message.SearchParameters);
        }

        /// <summary>
        /// Propagates times down the route after a point's current calculated route changed. Each
        /// following point starts when its predecessor ends and ends after its leg duration: if B
        /// ends at 10:00 and C's leg takes 1:30, C runs 10:00 to 11:30, and D then starts at 11:30.
        /// </summary>
        private void OnCurrentCalculatedRouteChanged(CurrentCalculatedRouteChangedMessage message)
        {
            try
            {
                if (Route == null)
                {
                    return;
                }

                // Points not in the current route are ignored.
                int index = Route.RoutePoints.IndexOf(message.RoutePoint);

                if (index < 0)
                {
                    return;
                }

                foreach (EditGpxRoutePointViewModel rp in Route.RoutePoints.Skip(index))
                {
                    EditGpxRoutePointViewModel next = Route.RoutePoints.NextOrDefault(rp);

                    if (next != null)
                    {
                        if (next.HasCalculatedRoute)
                        {
                            next.Start = rp.End;

                            if (next.HasCalculatedRoute)
                            {
                                if (next.Start != null)
                                {
                                    if (next.CurrentCalculatedRoute.Duration != null)
                                    {
                                        next.End = next.Start.Value.AddSeconds(next.CurrentCalculatedRoute.Duration.Value.TotalSeconds);
                                        next.RefreshCalculatedRoutes(CurrentRouteTimeType);
                                    }
                                }
                            }
                        }
                    }
                }

                Route.OnPropertyChanged("Arrival");
                Route.OnPropertyChanged("ArrivalDisplayText");
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"OnCurrentCalculatedRouteChanged failed: {exc}");
            }
        }

        /// <summary>
        /// A newly selected route takes over the editor's time type.
        /// </summary>
        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            if (message.Route != null)
            {
                message.Route.TimeType = CurrentRouteTimeType;
            }
        }

        /// <summary>
        /// Opens the location search dialog modally for one point. On OK with changes, legs into
        /// and out of each modified point are cleared, routing is queued if enabled, and changes
        /// are published; with connected routes, moved first or last points are broadcast as moved.
        /// </summary>
        private void LocationSearchCore(EditGpxRoutePointViewModel routePoint, string searchParameters = null)
        {
            try
            {
                LocationSearchView locationSearchDialog = new LocationSearchView();

                locationSearchDialog.Owner = MainViewModel.Parent;
                locationSearchDialog.DataContext = new LocationSearchViewModel(locationSearchDialog.locationSearchMap, routePoint, Route, searchParameters);
                bool? ok = locationSearchDialog.ShowDialog();

                if (ok == true && locationSearchDialog.DataContext.ModifiedRoutePoints.Count > 0)
                {
                    foreach (EditGpxRoutePointViewModel current in locationSearchDialog.DataContext.ModifiedRoutePoints)
                    {
                        EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(current);
                        if (prev != null && prev.HasCalculatedRoute)
                        {
                            prev.ClearCalculatedRoutes();
                        }

                        if (current.HasCalculatedRoute)
                        {
                            current.ClearCalculatedRoutes();
                        }
                    }

                    if (IsAutomaticRoutingEnabled)
                    {
                        RoutingManager.Current.CalculateRouteQueued(Route, true);
                    }

                    PublishChanges();

                    if (MainViewModel.IsConnectedRoutesEnabled)
                    {
                        if (locationSearchDialog.DataContext.ModifiedRoutePoints.Any(p => p.IsFirst == true && p.WasMoved))
                        {
                            EditGpxRoutePointViewModel first = locationSearchDialog.DataContext.ModifiedRoutePoints.First(p => p.IsFirst == true);
                            // This message is also received by OnRoutePointMoved of this editor.
                            Messenger.Default.Send(new RoutePointMovedMessage(first, true));
                        }

                        if (locationSearchDialog.DataContext.ModifiedRoutePoints.Any(p => p.IsLast == true && p.WasMoved))
                        {
                            EditGpxRoutePointViewModel last = locationSearchDialog.DataContext.ModifiedRoutePoints.First(p => p.IsLast == true);
                            Messenger.Default.Send(new RoutePointMovedMessage(last, true));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"LocationSearch failed: {exc}");
            }
        }

        public ICommand DisplayPrevAlternativeRouteCommand
        {
            get
            {
                if (displayPrevAlternativeRouteCommand == null)
                {
                    // Prev is offered while the alternative index is unset or above 0.
                    displayPrevAlternativeRouteCommand = new CommandHandler(() => ExecuteDisplayPrevAlternativeRouteCommand(),
                            () => { return Route?.IsValid == true && Route.HasAlternatives && (Route.AlternativeRouteIndex == null || Route.AlternativeRouteIndex > 0); });
                }
                
                return displayPrevAlternativeRouteCommand;
            }
        }

        /// <summary>
        /// Steps to the previous alternative, or to 0 when none was chosen, and shows it for every
        /// point that has that many alternatives; other points keep their current route.
        /// </summary>
        private void ExecuteDisplayPrevAlternativeRouteCommand()
        {
            try
            {
                if (Route.AlternativeRouteIndex == null)
                {
                    Route.AlternativeRouteIndex = 0;
                }
                else
                {
                    Route.AlternativeRouteIndex = Route.AlternativeRouteIndex - 1;
                }

                foreach (EditGpxRoutePointViewModel p in Route.RoutePoints.Where(p => p.HasCalculatedRoutes && p.CalculatedRoutes.Count > Route.AlternativeRouteIndex))
                {
                    p.CurrentCalculatedRoute = p.CalculatedRoutes.ElementAt(Route.AlternativeRouteIndex.Value);
                }

                Route.ProcessUserDefinedSpeed();
                Messenger.Default.Send(new AlternativeRouteChangedMessage(Route));

            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.ExecuteDisplayPrevAlternativeRouteCommand failed: {exc} ", "Error");
            }
        }

        public ICommand DisplayNextAlternativeRouteCommand
        {
            get
            {
                if (displayNextAlternativeRouteCommand == null)
                {
                    // Next is offered while the index is unset or below the last alternative: with
                    // 3 alternatives, indexes 0 and 1 can still step up to 2.
                    displayNextAlternativeRouteCommand = new CommandHandler(() => ExecuteDisplayNextAlternativeRouteCommand(),
                             () => { return Route?.IsValid == true && Route.HasAlternatives && (Route.AlternativeRouteIndex ==null || Route.AlternativeRouteIndex < (Route.AlternativeRoutesCount) - 1); });
                }

                return displayNextAlternativeRouteCommand;
            }
        }

        /// <summary>
        /// Same as the previous-alternative step but moving up, or starting at 0 when unset.
        /// </summary>
        private void ExecuteDisplayNextAlternativeRouteCommand()
        {
            try
            {
                if (Route.AlternativeRouteIndex == null)
                {
                    Route.AlternativeRouteIndex = 0;
                }
                else
                {
                    Route.AlternativeRouteIndex = Route.AlternativeRouteIndex + 1;
                }

                foreach (EditGpxRoutePointViewModel p in Route.RoutePoints.Where(p => p.HasCalculatedRoutes && p.CalculatedRoutes.Count > Route.AlternativeRouteIndex))
                {
                    p.CurrentCalculatedRoute = p.CalculatedRoutes.ElementAt(Route.AlternativeRouteIndex.Value);
                }

                Route.ProcessUserDefinedSpeed();
                Messenger.Default.Send(new AlternativeRouteChangedMessage(Route));
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.ExecuteDisplayPrevAlternativeRouteCommand failed: {exc} ", "Error");
            }
        }

        public ICommand SelectFastRouteCommand
        {
            get
            {
                if (selectFastRouteCommand == null)
                {
                    selectFastRouteCommand = new CommandHandler(() => ExecuteSelectFastRouteCommand(),
                            () => Route?.IsValid == true && Route.HasAlternatives);
                }

                return selectFastRouteCommand;
            }
        }

        /// <summary>
        /// Picks for each point the calculated route with the shortest driving time.
        /// </summary>
        private void ExecuteSelectFastRouteCommand()
        {
            try
            {
                foreach (EditGpxRoutePointViewModel p in Route.RoutePoints.Where(p => p.HasCalculatedRoutes).ToList())
                {
                    p.CurrentCalculatedRoute = p.CalculatedRoutes.OrderBy(r => r.DrivingTime).FirstOrDefault();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.ExecuteSelectFastRouteCommand failed: {exc} ", "Error");
            }
        }

        public ICommand SelectWindingRouteCommand
        {
            get
            {
                if (selectWindingRouteCommand == null)
                {
                    selectWindingRouteCommand = new CommandHandler(() => ExecuteSelectWindingRouteCommand(),
                            () => Route?.IsValid == true && Route.HasAlternatives);
                }

                return selectWindingRouteCommand;
            }
        }

        /// <summary>
        /// Picks for each point the route that RouteHelper.GetMaxCurves returns.
        /// </summary>
        private void ExecuteSelectWindingRouteCommand()
        {
            try
            {
                foreach (EditGpxRoutePointViewModel p in Route.RoutePoints.Where(p => p.HasCalculatedRoutes).ToList())
                {
                    p.CurrentCalculatedRoute = RouteHelper.GetMaxCurves(p.CalculatedRoutes.ToList());
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.ExecuteSelectWindingRouteCommand failed: {exc} ", "Error");
            }
        }

        public ICommand SetShapingPointOnCommand
        {
            get
            {
                if (setShapingPointOnCommand == null)
                {
                    setShapingPointOnCommand = new CommandHandler((id) => ExecuteSetShapingPointOnCommand((string)id),
                            () => !IsCalculateRouteActive && MainViewModel.IsManualShapingEnabled);
                }

                return setShapingPointOnCommand;
            }
        }

        /// <summary>
        /// Only interior points can be turned into shaping points, through SetViaPoint(false);
        /// first and last points are left unchanged.
        /// </summary>
        private void ExecuteSetShapingPointOnCommand(String guid)
        {
            try
            {
                EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == guid);

                if(current != null)
                {
                    if(current.IsFirst == false && current.IsLast == false)
                    {
                        current.SetViaPoint(false);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteSetShapingPointOn failed: {exc}", "Error");
            }
        }

        public ICommand SetShapingPointOffCommand
        {
            get
            {
                if (setShapingPointOffCommand == null)
                {
                    setShapingPointOffCommand = new CommandHandler((id) => ExecuteSetShapingPointOffCommand((string)id),
                            () => !IsCalculateRouteActive && MainViewModel.IsManualShapingEnabled);
                }

                return setShapingPointOffCommand;
            }
        }

        /// <summary>
        /// Turns an interior point back into a via point; first and last points are left unchanged.
        /// </summary>
        private void ExecuteSetShapingPointOffCommand(String guid)
        {
            try
            {
                EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == guid);

                if (current != null)
                {
                    if (current.IsFirst == false && current.IsLast == false)
                    {
                        current.SetViaPoint(true);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteSetShapingPointOff failed: {exc}", "Error");
            }
        }

        public ICommand SetShapingOnCommand
        {
            get
            {
                if (setShapingOnCommand == null)
                {
                    setShapingOnCommand = new CommandHandler(() => ExecuteSetShapingOnCommand(),
                            () => !IsCalculateRouteActive && MainViewModel.IsManualShapingEnabled);
                }

                return setShapingOnCommand;
            }
        }

        /// <summary>
        /// Makes every point a shaping point and not refined, removes pauses from interior points,
        /// then restores first and last as via points.
        /// </summary>
        private void ExecuteSetShapingOnCommand()
        {
            try
            {
                if (Route != null && Route.RoutePoints != null && Route.RoutePoints.Count > 0)
                {
                    Route.RoutePoints.ToList().ForEach(p => p.IsShapingPoint = true);
                    Route.RoutePoints.ToList().ForEach(p => p.IsViaPoint = false);
                    Route.RoutePoints.ToList().ForEach(p => p.IsRefinedRoutePoint = false);
                    Route.RoutePoints.ToList().Where(p => p.IsEdge == false).ToList().ForEach(p => p.SetPause(null));
                    EnsureStartStopIsViaPoint(Route);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteSetShapingOnCommand failed: {exc}", "Error");
            }
        }

        public ICommand SetShapingOffCommand
        {
            get
            {
                if (setShapingOffCommand == null)
                {
                    setShapingOffCommand = new CommandHandler(() => ExecuteSetShapingOffCommand(),
                            () => !IsCalculateRouteActive && MainViewModel.ShapingPointOption == ShapingPointOptionEnum.Manual);
                }

                return setShapingOffCommand;
            }
        }

        /// <summary>
        /// Makes every point a via point and not refined, sets a 5-minute pause on interior points,
        /// then restores first and last as via points.
        /// </summary>
        private void ExecuteSetShapingOffCommand()
        {
            try
            {
                if (Route != null && Route.RoutePoints != null && Route.RoutePoints.Count > 0)
                {
                    Route.RoutePoints.ToList().ForEach(p => p.IsShapingPoint = false);
                    Route.RoutePoints.ToList().ForEach(p => p.IsViaPoint = true);
                    Route.RoutePoints.ToList().ForEach(p => p.IsRefinedRoutePoint = false);
                    Route.RoutePoints.ToList().Where(p => p.IsEdge == false).ToList().ForEach(p => p.SetPause(5));
                    EnsureStartStopIsViaPoint(Route);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"ExecuteSetShapingOffCommand failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Forces start and end to be via points and not shaping points; on a one-point route both
        /// refer to the same point.
        /// </summary>
        private void EnsureStartStopIsViaPoint(RouteViewModel route)
        {
            if (route != null)
            {
                if (route.RoutePoints != null)
                {
                    if (route.RoutePoints.Count > 0)
                    {
                        route.RoutePoints.First().IsViaPoint = true;
                        route.RoutePoints.Last().IsViaPoint = true;
                        route.RoutePoints.First().IsShapingPoint = false;
                        route.RoutePoints.Last().IsShapingPoint = false;
                    }
                }
            }
        }

        public ICommand CalculateSegmentCommand
        {
            get
            {
                if (calculateSegmentCommand == null)
                {
                    calculateSegmentCommand = new CommandHandler((id) => ExecuteCalculateSegmentCommand((string)id),
                        () => !MainViewModel.IsOfflineModeActive && !IsCalculateRouteActive);
                }

                return calculateSegmentCommand;
            }
        }

        /// <summary>
        /// async void, so failures of the segment calculation are not observed by the command.
        /// </summary>
        private async void ExecuteCalculateSegmentCommand(String guid)
        {
            await RoutingManager.Current.CalculateSegment(Route, guid);
        }

        public NotificationDialogService RoutingErrorNotification
        {
            get
            {
                if(routingErrorNotification == null)
                {
                    routingErrorNotification = new NotificationDialogService();
                }

                return routingErrorNotification;
            }
        }

        /// <summary>
        /// Created once: notifications stay for ten seconds, use the routing template and appear
        /// from the bottom right.
        /// </summary>
        public NotificationConfiguration NotificationConfiguration
        {
            get
            {
                if (notificationConfiguration == null)
                {
                    notificationConfiguration = new NotificationConfiguration(TimeSpan.FromSeconds(10), 350, 150, "notificationTemplateRouting", Notifications.Core.Configuration.NotificationFlowDirection.RightBottom);
                }

                return notificationConfiguration;
            }
        }

        /// <summary>
        /// Closes the progress dialog and shows a timeout notice naming the point, cut to its first
        /// 32 characters.
        /// </summary>
        private void HandleRoutingTimeOutException(RoutingTimeOutException rtex)
        {
            ProgressInfoManager.Current.Close();

            try
            {
                RoutingNotification routingNotification = new RoutingNotification()
                {
                    Title = Resources.Text_TimeoutError,
                    Message = rtex?.RoutePoint?.Name?.MaxFirstChars(32),
                    Details = Resources.Hint_CheckRoutingProfile
                };
                RoutingErrorNotification.ShowNotificationWindow(routingNotification, NotificationConfiguration);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.HandleRoutingTimeOutException failed: {exc} ", "Error");
            }
        }

        public ICommand ToWayPointPredecessor
        {
            get
            {
                if (toWayPointPredecessor == null)
                {
                    toWayPointPredecessor = new CommandHandler((guid) => ExecuteToWayPointPredecessor((string)guid),
                        () => !IsCalculateRouteActive);
                }

                return toWayPointPredecessor;
            }
        }

        /// <summary>
        /// Moves a point one place towards the start and clears every leg that now touches it. With
        /// [A,B,C,D], moving C gives [A,C,B,D]; the legs of C, A and B are cleared.
        /// </summary>
        private async void ExecuteToWayPointPredecessor(string guid)
        {
            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == guid);

            if(current != null)
            {
                int index = Route.RoutePoints.IndexOf(current);

                if (index > 0)
                {
                    if (current.HasCalculatedRoute)
                    {
                        current.ClearCalculatedRoutes();
                    }

                    Route.RoutePoints.Move(index, index - 1);

                    EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(current);
                    if (prev != null && prev.HasCalculatedRoute)
                    {
                        prev.ClearCalculatedRoutes();
                    }

                    EditGpxRoutePointViewModel next = Route.RoutePoints.GetNext(current);
                    if (next != null && next.HasCalculatedRoute)
                    {
                        next.ClearCalculatedRoutes();
                    }

                    Route.UpdateRoutePointColorsAndNumbers();

                    if (IsAutomaticRoutingEnabled)
                    {
                        await RoutingManager.Current.CalculateRoute(route);
                    }

                    PublishChanges();
                }
            }
        }

        public ICommand ToWayPointSuccessor
        {
            get
            {
                if (toWayPointSuccessor == null)
                {
                    toWayPointSuccessor = new CommandHandler((guid) => ExecuteToWayPointSuccessor((string)guid),
                        () => !IsCalculateRouteActive);
                }

                return toWayPointSuccessor;
            }
        }

        /// <summary>
        /// Moves a point one place towards the end, clearing legs before the move. With [A,B,C,D],
        /// moving B clears B, A and C, then gives [A,C,B,D].
        /// </summary>
        private async void ExecuteToWayPointSuccessor(string guid)
        {
            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == guid);

            if (current != null)
            {
                int index = Route.RoutePoints.IndexOf(current);

                if (index < Route.RoutePoints.Count - 1)
                {
                    if (current.HasCalculatedRoute)
                    {
                        current.ClearCalculatedRoutes();
                    }

                    EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(current);
                    if (prev != null && prev.HasCalculatedRoute)
                    {
                        prev.ClearCalculatedRoutes();
                    }

                    EditGpxRoutePointViewModel next = Route.RoutePoints.GetNext(current);
                    if (next != null && next.HasCalculatedRoute)
                    {
                        next.ClearCalculatedRoutes();
                    }

                    Route.RoutePoints.Move(index, index + 1);

                    Route.UpdateRoutePointColorsAndNumbers();

                    if (IsAutomaticRoutingEnabled)
                    {
                        await RoutingManager.Current.CalculateRoute(route);
                    }

                    PublishChanges();
                }
            }
        }

        public ICommand DeleteWayPoint
        {
            get
            {
                if (deleteWayPoint == null)
                {
                    deleteWayPoint = new CommandHandler(async (guid) => await ExecuteDeleteWayPoint((string)guid),
                        () => !IsCalculateRouteActive);
                }

                return deleteWayPoint;
            }
        }

        /// <summary>
        /// Deletes the point with the given GUID after clearing its predecessor's leg and its
        /// warnings. As in DeleteRoutePointAsync, index 0 or an index equal to the new count marks
        /// a removed start or end, but neighbouring routes are updated only when more than one
        /// point remains.
        /// </summary>
        private async Task ExecuteDeleteWayPoint(String guid)
        {
            EditGpxRoutePointViewModel current = Route.RoutePoints.FirstOrDefault(p => p.GUID == guid);

            if (current != null)
            {
                EditGpxRoutePointViewModel prev = Route.RoutePoints.GetPrevious(current);

                if (prev != null && prev.HasCalculatedRoute)
                {
                    prev.ClearCalculatedRoutes();
                }

                if (current.HasWarnings)
                {
                    current.ClearWarnings();
                }

                int index = Route.RoutePoints.IndexOf(current);

                Route.RoutePoints.Remove(current);

                if (IsAutomaticRoutingEnabled && Route.RoutePoints.Count > 1)
                {
                    await RoutingManager.Current.CalculateRoute(Route);
                }

                Route.RenumberRoutepoints();

                PublishChanges();

                if (Route.RoutePoints.Count > 1)
                {
                    if (index == 0)
                    {
                        await RoutingHelper.UpdatePrecedingRouteAsync(MainViewModel, Route, Route.RoutePoints.First());
                    }
                    else if (index == Route.RoutePoints.Count)
                    {
                        await RoutingHelper.UpdateSubsequentRouteAsync(MainViewModel, Route, Route.RoutePoints.Last());
                    }
                }
            }
        }

        public ICommand ShowRouteWarningsCommand
        {
            get
            {
                if (showRouteWarningsCommand == null)
                {
                    showRouteWarningsCommand = new CommandHandler(() => ExecuteShowRouteWarningsCommand(),
                        () => Route != null && Route.HasWarnings && UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced));
                }

                return showRouteWarningsCommand;
            }
        }

        /// <summary>
        /// Toggles the routing results view: shows the route's warnings when it is closed, closes
        /// it when open.
        /// </summary>
        private void ExecuteShowRouteWarningsCommand()
        {
            if (Route != null)
            {
                if (Route.HasWarnings)
                {
                    if(!MainViewModel.RoutingResultsViewModel.IsVisible)
                    {
                        MainViewModel.RoutingResultsViewModel.ShowWarnings(Route);
                    }
                    else
                    {
                        MainViewModel.RoutingResultsViewModel.CloseView();
                    }
                }
            }
        }
    }
}
