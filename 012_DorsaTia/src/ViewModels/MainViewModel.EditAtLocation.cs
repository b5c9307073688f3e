/*
 * Handles map-click and POI-driven edits of tracks and routes. It can merge a multi-track
 * selection into a new track, start a route or extend the current one toward a location, and
 * insert via or shaping points. It can also move the selected track or route point to the last
 * clicked location, split the current route in two, and remove dead ends. Each command is built
 * once on first access and cached, with a can-execute predicate over the view-state flags. Route
 * edits clear the calculated legs next to the changed point and then queue recalculation through
 * RoutingManager.Current with missingLegsOnly set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Diagnostics;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.Services;
using DorsaTia.Views;
using RouteViewModel = DorsaTia.ViewModels.RouteViewModel;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Async void wrapper so the synchronous command action can start the merge; the merge
        /// step's exceptions are caught inside MergeMultiTrackCore.
        /// </summary>
        private async void ExecuteMergeMultiTrackCommand()
        {
            // ConfigureAwait(true) resumes on the captured context, so any code after this await
            // stays on the UI thread.
            await MergeMultiTrackCore().ConfigureAwait(true);
        }

        /// <summary>
        /// Built on first access and cached in the field. It is enabled only for a valid current
        /// track with the multi-track info shown and no current route, and only while the track
        /// editor, animation, video rendering, info sites and initialization are all inactive.
        /// </summary>
        public ICommand MergeMultiTrackCommand => mergeMultiTrackCommand ?? (mergeMultiTrackCommand
                                                     = new CommandHandler(() => ExecuteMergeMultiTrackCommand(), () => IsCurrentTrackValid && IsMultiTrackInfoVisible && !IsCurrentRouteValid && !IsTrackEditorVisible &&
                                                                                                                       !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        /// <summary>
        /// Returns true when there is no current track or its selection is complete. Otherwise it
        /// logs and reports the first track name that could not be loaded, and returns false so the
        /// caller aborts before merging anything.
        /// </summary>
        private bool EnsureCompleteTrackSelection()
        {
            CurrentTrackViewModel currentTrack = CurrentTrack;
            if (currentTrack == null || !currentTrack.HasIncompleteSelection)
            {
                return true;
            }

            Trace.WriteLine("MainViewModel.EnsureCompleteTrackSelection: abgebrochen - '" + currentTrack.FirstUnloadableTrackName + "' liess sich nicht nachladen.", "Error");
            ReportFailedHydration(currentTrack.FirstUnloadableTrackName);
            return false;
        }

        private async Task MergeMultiTrackCore()
        {
            // Safety net: das Merge-Ergebnis haengt an 'nur vollstaendig
            // hydratisierten' Quellen - ein 0-Punkt-Track im Merge waere schlimmer
            // als ein Hinweis, also blockieren wir, bis nachgeladen wurde bzw. das
            // Laden bestaetigt fehlgeschlagen ist.
            if (!EnsureCompleteTrackSelection())
            {
                return;
            }

            try
            {
                // The new track is numbered Tracks.Count + 1 and coloured by palette index
                // Tracks.Count; for example, with 3 existing tracks it becomes number 4 with
                // colour index 3. It is built from the current track's combined selection.
                TrackViewModel track = new TrackViewModel(Tracks.Count + 1, CurrentTrack, ColorHelper.GetColor(Tracks.Count));

                // Metrics are calculated before the track is added, so the new list entry already
                // carries them.
                if (!track.HasTrackMetrics)
                {
                    await track.CalculateMetrics().ConfigureAwait(true);
                }

                // ClearSelection runs after the Add, so it also deselects the new track; that is
                // why the track is selected again explicitly below.
                Tracks.Add(track);
                TrackViewModel.ClearSelection(Tracks);

                // CurrentTrack is reset to null before the new track is selected and wrapped, so
                // the old current track is dropped first and the new wrapper is assigned
                // afterwards.
                CurrentTrack = null;
                track.IsSelected = true;
                CurrentTrack = new CurrentTrackViewModel(track);
            }
            catch (Exception ex)
            {
                // Failures here are only written to the trace log; no dialog is shown.
                Trace.WriteLine(string.Format("MergeMultiTrackCore failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Cached like the other commands. It is disabled while the track editor, animation, video
        /// rendering, info sites, quick routing or initialization is active.
        /// </summary>
        public ICommand CreateRouteToClickedLocationCommand => createRouteToClickedLocationCommand ?? (createRouteToClickedLocationCommand
                                                                   = new CommandHandler(() => ExecuteCreateRouteToClickedLocationCommand(), () => !IsTrackEditorVisible && !IsAnimateTrackActive &&
                                                                                                                                                    !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive &&
                                                                                                                                                    !IsInitializing));

        /// <summary>
        /// Uses the stored click location; CreateRouteToLocationCore writes the same value back
        /// into LastClickedMapLocation.
        /// </summary>
        private void ExecuteCreateRouteToClickedLocationCommand()
        {
            CreateRouteToLocationCore(LastClickedMapLocation);
        }

        public void CreateRouteToLocation(SearchResultItem searchResultItem)
        {
            // The search result's name becomes the name of the new route point.
            CreateRouteToLocationCore(searchResultItem.Location, searchResultItem.Name);
        }

        public void CreateRouteToLocation(Location location)
        {
            CreateRouteToLocationCore(location);
        }

        public void CreateRouteToPOI(PoiViewModel poi)
        {
            // The POI is passed on so that the new point can be linked to it through
            // SetViaPoint(poi).
            CreateRouteToLocationCore(poi.Location, poi.Name, poi);
        }

        /// <summary>
        /// Has two branches. If the current route already has points, a new end point is appended
        /// to it. Otherwise a new two-point route from MyLocation to the target is created. Any
        /// exception is shown in an error dialog.
        /// </summary>
        private void CreateRouteToLocationCore(Location location, string routePointName = null, PoiViewModel poi = null)
        {
            try
            {
                // When MyLocation is unknown or still the culture's default and the current route
                // exists but is empty, the user is asked to enable location services and set a
                // home location, and nothing is created.
                if (MyLocation == null || MyLocation == UiCulture.DefaultLocation)
                {
                    if (CurrentRoute != null && CurrentRoute.RoutePoints.Count == 0)
                    {
                        MessageDialog.Show(Parent, Properties.Resources.Hint_LocationServicesNotEnabled);
                        Messenger.Default.Send(new SetHomeLocationRequestedMessage());
                        return;
                    }
                }

                // Stored so that later click-based commands work on the same location.
                LastClickedMapLocation = location;

                if (LastClickedMapLocation != null)
                {
                    GpxRoute route = new GpxRoute();
                    GpxRoutePoint routePoint = new GpxRoutePoint();

                    // endPoint serves both branches: its coordinates are copied into the appended
                    // waypoint, or it becomes the second point of a new route.
                    GpxRoutePoint endPoint = new GpxRoutePoint { Latitude = LastClickedMapLocation.Latitude, Longitude = LastClickedMapLocation.Longitude };
                    if (CurrentRoute != null && CurrentRoute.RoutePoints.Count > 0)
                    {
                        GpxRoutePoint wayPoint = new GpxRoutePoint();
                        wayPoint.Latitude = endPoint.Latitude;
                        wayPoint.Longitude = endPoint.Longitude;

                        int currentCount = CurrentRoute.RoutePoints.Count;
                        // The new point gets number count + 1 and colour index count, and starts
                        // out selected; for example, a route with 3 points gets point 4 with
                        // colour 3.
                        EditGpxRoutePointViewModel newRoutePoint
                            = new EditGpxRoutePointViewModel(wayPoint, currentCount + 1, routePointName, ColorHelper.GetColor(currentCount)) { IsSelected = true };

                        if (poi != null)
                        {
                            newRoutePoint.SetViaPoint(poi);
                        }

                        // The old last point is captured before the Add, because it is the start
                        // of the new leg that leads to the appended point.
                        EditGpxRoutePointViewModel lastPoint = CurrentRoute.RoutePoints.LastOrDefault();
                        CurrentRoute.RoutePoints.Add(newRoutePoint);
                        // The former end point, now second to last, gets SetViaPoint(false) now
                        // that it is no longer the end.
                        CurrentRoute.RoutePoints.Penultimate()?.SetViaPoint(false);

                        // Queues only the missing legs, then starts a follow-up update from the
                        // former end point without awaiting it; its exceptions are only traced.
                        RoutingManager.Current.CalculateRouteQueued(CurrentRoute, missingLegsOnly: true);
                        if (lastPoint != null)
                        {
                            RoutingHelper.UpdateSubsequentRouteAsync(this, CurrentRoute, lastPoint).FireAndForgetSafe(ex => Trace.WriteLine($"RoutingHelper.UpdateSubsequentRouteAsync failed: {ex}", "Error"));
                        }
                    }
                    else
                    {
                        // New-route branch: all routes are deselected and the route starts at
                        // MyLocation.
                        RouteViewModel.ClearSelection(Routes);

                        routePoint.Latitude = MyLocation.Latitude;
                        routePoint.Longitude = MyLocation.Longitude;
                        route.RoutePoints.Add(routePoint);

                        route.RoutePoints.Add(endPoint);

                        // The new route's sorting id is the current Routes.Count.
                        var newRoute = new RouteViewModel(Routes.Count, route, null, null);

                        if (poi != null && newRoute.RoutePoints.Count() > 1)
                        {
                            // Route ends within 0.01 of the POI, in the units of DistanceFrom, are
                            // linked to it. The end point is built from poi.Location, so it
                            // normally matches; the start matches only when the POI lies at
                            // MyLocation.
                            if (newRoute.StartPoint.GetLocation().DistanceFrom(poi.Location) < 0.01)
                            {
                                newRoute.StartPoint.SetViaPoint(poi);
                            }

                            if (newRoute.EndPoint.GetLocation().DistanceFrom(poi.Location) < 0.01)
                            {
                                newRoute.EndPoint.SetViaPoint(poi);
                            }
                        }

                        // A new route has no legs yet, so the whole route is queued for
                        // calculation.
                        RoutingManager.Current.CalculateRouteQueued(newRoute, missingLegsOnly: false);

                        // After the route is added, its last point and the route itself are
                        // selected.
                        AddRouteToRoutes(newRoute);
                        newRoute.RoutePoints.Last().IsSelected = true;
                        newRoute.IsSelected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Inserts a POI as a via point into the current route. It needs a route with at least two
        /// points and a valid POI location. The leg of the point before the insertion is cleared,
        /// and the missing legs are queued.
        /// </summary>
        public void CreateViaPointFromPOI(PoiViewModel poi)
        {
            // A null POI returns before the try, so the finally block below does not run for it.
            if (poi == null) // must be set before!
            {
                return;
            }

            try
            {
                if (CurrentRoute != null && CurrentRoute.RoutePoints.Count >= 2)
                {
                    if (poi.Location.IsValid() && CurrentRoute != null && CurrentRoute.RoutePoints.Count > 0)
                    {
                        GpxRoutePoint wpt = new GpxRoutePoint { Latitude = poi.Location.Latitude, Longitude = poi.Location.Longitude };

                        int currentCount = CurrentRoute.RoutePoints.Count;
                        // Number and colour are set provisionally; InsertPoint is asked to
                        // renumber the route points after placing the point.
                        EditGpxRoutePointViewModel newRoutePoint = new EditGpxRoutePointViewModel(wpt, currentCount + 1, poi.Name, ColorHelper.GetColor(currentCount));

                        newRoutePoint.SetViaPoint(poi);

                        CurrentRoute.InsertPoint(newRoutePoint, true, isReNumberRoutePoints: true);

                        // The point before the inserted one owns the leg that now ends at the new
                        // point, so that leg has to be recalculated.
                        EditGpxRoutePointViewModel pointBeforePoi = CurrentRoute.RoutePoints.GetPrevious(newRoutePoint);   // the previous point is the one before new POI, if the new ist last point: the one selected
                        if (pointBeforePoi != null)
                        {
                            pointBeforePoi.ClearCalculatedRoutes();  // clear it, because will be recalculated
                        }

                        RoutingManager.Current.CalculateRouteQueued(CurrentRoute, missingLegsOnly: true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Closes any open progress display when the method leaves the try block, whether
                // it succeeded or failed.
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Enabled when shaping points are off or manual shaping is on, a route is current and no
        /// track is current, and none of the blocking modes is active.
        /// </summary>
        public ICommand AddViaPointAtClickedLocationCommand => addViaPointAtClickedLocationCommand ?? (addViaPointAtClickedLocationCommand
                                                                   = new CommandHandler(() => ExecuteAddViaPointAtClickedLocationCommand(), () => (IsShapingPointsEnabled == false || IsManualShapingEnabled) && IsCurrentRouteValid &&
                                                                                                                                                    !IsCurrentTrackValid && !IsTrackEditorVisible && !IsAnimateTrackActive && !IsRenderVideoActive &&
                                                                                                                                                    !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteAddViaPointAtClickedLocationCommand()
        {
            AddPointAtClickedLocation(LastClickedMapLocation);
        }

        /// <summary>
        /// Enabled only when shaping points and auto shaping are both on, under the same route and
        /// mode conditions as the via-point command.
        /// </summary>
        public ICommand AddShapingPointAtClickedLocationCommand => addShapingPointAtClickedLocationCommand ?? (addShapingPointAtClickedLocationCommand
                                                                       = new CommandHandler(() => ExecuteAddShapingPointAtClickedLocationCommand(), () =>
                                                                                                                                                    IsShapingPointsEnabled &&
                                                                                                                                                    IsAutoShapingEnabled && IsCurrentRouteValid &&
                                                                                                                                                    !IsCurrentTrackValid && !IsTrackEditorVisible && !IsAnimateTrackActive && !IsRenderVideoActive &&
                                                                                                                                                    !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteAddShapingPointAtClickedLocationCommand()
        {
            // The same insertion as the via-point command, except that the new point is marked as
            // not a via point.
            AddPointAtClickedLocation(LastClickedMapLocation, isViaPoint: false);
        }

        /// <summary>
        /// Works like CreateRouteToLocationCore, with some differences. There is no MyLocation
        /// guard, the name is empty, the via flag comes from the parameter, and the point is
        /// inserted through InsertPoint instead of appended. Recalculation is queued only when auto
        /// routing is enabled.
        /// </summary>
        public void AddPointAtClickedLocation(Location location, bool isViaPoint = true)
        {
            try
            {
                if (location != null)
                {
                    GpxRoute route = new GpxRoute();
                    GpxRoutePoint routePoint = new GpxRoutePoint();

                    GpxRoutePoint endPoint = new GpxRoutePoint { Latitude = location.Latitude, Longitude = location.Longitude };

                    if (CurrentRoute != null && CurrentRoute.RoutePoints.Count > 0)
                    {
                        GpxRoutePoint wayPoint = new GpxRoutePoint();
                        wayPoint.Latitude = endPoint.Latitude;
                        wayPoint.Longitude = endPoint.Longitude;

                        int currentCount = CurrentRoute.RoutePoints.Count;
                        // The number count + 1 and colour index count are provisional;
                        // RenumberRoutepoints below fixes the numbering after the insertion.
                        EditGpxRoutePointViewModel newRoutePoint = new EditGpxRoutePointViewModel(wayPoint, currentCount + 1, "", ColorHelper.GetColor(currentCount));
                        newRoutePoint.SetViaPoint(isViaPoint);

                        CurrentRoute.InsertPoint(newRoutePoint, true, true);

                        EditGpxRoutePointViewModel pointBeforePoi = CurrentRoute.RoutePoints.GetPrevious(newRoutePoint);   // the previous point is the one before new POI, if the new ist last point: the one selected
                        if (pointBeforePoi != null)
                        {
                            pointBeforePoi.ClearCalculatedRoutes();  // clear it, because will be recalculated
                        }

                        // Without auto routing, nothing is queued, and the leg cleared above stays
                        // empty.
                        if (IsAutoRoutingEnabled)
                        {
                            RoutingManager.Current.CalculateRouteQueued(CurrentRoute, missingLegsOnly: true);
                        }

                        CurrentRoute.RenumberRoutepoints();  // need to be renumbered, because new point replaces each other    
                    }
                    else
                    {
                        RouteViewModel.ClearSelection(Routes);

                        // This branch starts a new route at MyLocation and reads its coordinates
                        // without a null check.
                        routePoint.Latitude = MyLocation.Latitude;
                        routePoint.Longitude = MyLocation.Longitude;
                        route.RoutePoints.Add(routePoint);

                        route.RoutePoints.Add(endPoint);

                        var newRoute = new RouteViewModel(Routes.Count, route, null, null);

                        // As with the appended point, a calculation is queued only when auto
                        // routing is enabled.
                        if (IsAutoRoutingEnabled)
                        {
                            RoutingManager.Current.CalculateRouteQueued(newRoute, missingLegsOnly: false);
                        }

                        AddRouteToRoutes(newRoute);
                        // Only the route is selected here; unlike CreateRouteToLocationCore, its
                        // last point is not.
                        newRoute.IsSelected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Needs the advanced user profile, a valid track or route, and a visible track or route
        /// editor. It also needs a selected track point, or a selected point in the route editor's
        /// route, and none of the blocking modes may be active.
        /// </summary>
        public ICommand MoveWayPointToClickedLocationCommand => moveWayPointToClickedLocationCommand ?? (moveWayPointToClickedLocationCommand
                                                                    = new CommandHandler(async () => await ExecuteMoveWayPointToClickedLocationCommand(), () =>
                                                                                                                                                       UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) &&
                                                                                                                                                       (IsCurrentTrackValid || IsCurrentRouteValid) &&
                                                                                                                                                       (IsTrackEditorVisible || IsRouteEditorVisible) &&
                                                                                                                                                       (TrackEditor.HasSelectedTrackPoint || (RouteEditor.Route != null && RouteEditor.Route.RoutePoints.Any(p => p.IsSelected))) &&
                                                                                                                                                       !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        /// <summary>
        /// The track block and the route block are checked one after the other, so both can run in
        /// a single call. Exceptions are only traced.
        /// </summary>
        private async Task ExecuteMoveWayPointToClickedLocationCommand()
        {
            try
            {
                if (CurrentTrack != null && CurrentTrack.IsValid && IsTrackEditorVisible && LastClickedMapLocation != null)
                {
                    // Only exactly one selected point is moved; with zero or several selected
                    // points the track stays unchanged.
                    if (TrackEditor.TrackPoints.Count(p => p.IsSelected) == 1)
                    {
                        EditGpxTrackPointViewModel trackPoint = TrackEditor.TrackPoints.First(p => p.IsSelected);
                        // The latitude is written while TrackEditor's property-change handling is
                        // suspended and the longitude after it resumes, so any handling triggered
                        // by the second write sees both new coordinates.
                        TrackEditor.SuspendPropertyChanged();
                        trackPoint.Latitude = LastClickedMapLocation.Latitude;
                        TrackEditor.ResumePropertyChanged();

                        trackPoint.Longitude = LastClickedMapLocation.Longitude;
                    }
                }

                // Unlike the track block, this block does not require the route editor to be
                // visible.
                if (CurrentRoute != null && CurrentRoute.IsValid && LastClickedMapLocation != null)
                {
                    if (CurrentRoute.RoutePoints.Count(p => p.IsSelected) == 1)
                    {
                        EditGpxRoutePointViewModel selectedRoutePoint = CurrentRoute.RoutePoints.First(p => p.IsSelected);
                        selectedRoutePoint.RoutePoint.Latitude = LastClickedMapLocation.Latitude;
                        selectedRoutePoint.RoutePoint.Longitude = LastClickedMapLocation.Longitude;

                        // The pushpin is moved as well as the stored coordinates. The point's name
                        // is then replaced by a reverse lookup, and the method resumes on the
                        // captured context.
                        selectedRoutePoint.Pushpin.Location = LastClickedMapLocation;
                        selectedRoutePoint.Name = await WayPointResolver.TryFindLocationNameAsync(selectedRoutePoint.RoutePoint.Latitude, selectedRoutePoint.RoutePoint.Longitude);

                        // The moved point's own outgoing leg and the incoming leg of the point
                        // before it are both cleared, because both of them touch the moved point.
                        if (selectedRoutePoint.HasCalculatedRoutes)
                        {
                            selectedRoutePoint.ClearCalculatedRoutes(); // clear it, because will be recalculated
                        }

                        EditGpxRoutePointViewModel pointBeforePoi = CurrentRoute.RoutePoints.GetPrevious(selectedRoutePoint); // the previous point is the one before new POI, if the new ist last point: the one selected
                        if (pointBeforePoi != null)
                        {
                            if (pointBeforePoi.HasCalculatedRoutes)
                            {
                                pointBeforePoi.ClearCalculatedRoutes(); // clear it, because will be recalculated
                            }
                        }

                        // The cleared legs are recalculated, also the own leg of a moved first
                        // point.
                        RoutingManager.Current.CalculateRouteQueued(CurrentRoute, missingLegsOnly: true);

                        // Redraws the current route on the map with the moved point.
                        DisplayRouteOnMap(CurrentRoute, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExecuteMoveWayPointToClickedLocationCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Splits the current route at a location, using a progress display from 0 to 5. If the
        /// location matches an inner route point, both halves share that point. If it matches a
        /// calculated point on a leg, that point becomes the new end of the first half and the new
        /// start of the second.
        /// </summary>
        private async void SplitRouteAtLocationCore(Location location, string name)
        {
            try
            {
                if (IsCurrentRouteValid && CurrentRoute.RoutePoints.Count > 1)
                {
                    ProgressInfoManager.Current.Open(Parent, 0, 5, 1, Properties.Resources.Progress_SplittingRoute);

                    // Only stored route points are searched first; calculated points are searched
                    // only if none matches.
                    EditGpxRoutePointViewModel selctedRoutePoint = RoutePointHelper.TryGetFirstMatchingRoutePoint(location, CurrentRoute.RoutePoints.ToList());
                    if (selctedRoutePoint != null)
                    {
                        // GetPartialClone's second argument is taken as a count. For 5 points
                        // split at index 2, routeA clones 3 points starting at index 0 (indices
                        // 0–2). routeB clones 5 − 2 = 3 points starting at index 2 (indices 2–4),
                        // so both halves contain the split point.
                        int selectedIndex = CurrentRoute.RoutePoints.ToList().IndexOf(selctedRoutePoint);

                        // Splitting at the first or last point would leave one half with a single
                        // point, so it is refused.
                        if (CurrentRoute.RoutePoints.IsFirst(selctedRoutePoint) || CurrentRoute.RoutePoints.IsLast(selctedRoutePoint))
                        {
                            ProgressInfoManager.Current.Close();
                            MessageDialog.Show(Parent, Properties.Resources.Message_SelectValidPointToSplitRoute);
                            return;
                        }

                        // The halves get the sorting ids Routes.Count + 1 and Routes.Count + 2.
                        int routesCount = Routes.Count;
                        int bItems = CurrentRoute.RoutePoints.Count - selectedIndex;

                        ProgressInfoManager.Current.ReportProgress(1);
                        RouteViewModel routeA = CurrentRoute.GetPartialClone(0, selectedIndex + 1, ++routesCount);

                        ProgressInfoManager.Current.ReportProgress(2);
                        RouteViewModel routeB = CurrentRoute.GetPartialClone(selectedIndex, bItems, ++routesCount);

                        routeA.Name += ":A";
                        routeB.Name += ":B";
                        // Neither half keeps the original's GpxSourceFilePath.
                        routeA.GpxSourceFilePath = null;
                        routeB.GpxSourceFilePath = null;

                        ProgressInfoManager.Current.ReportProgress(3);
                        // routeA is added before routeB's colour is picked, so GetNewRouteColor
                        // already sees routeA in Routes.
                        routeA.Color = ColorHelper.GetNewRouteColor(Routes);
                        AddRouteToRoutes(routeA);

                        ProgressInfoManager.Current.ReportProgress(4);
                        routeB.Color = ColorHelper.GetNewRouteColor(Routes);
                        AddRouteToRoutes(routeB);
                    }
                    else // search in caluclated points too
                    {
                        GpxRoutePoint newRoutePoint = RoutePointHelper.TryGetFirstMatchingRoutePoint(location, CurrentRoute.CalculatedPoints.ToList());
                        if (newRoutePoint != null)
                        {
                            // The name parameter is overwritten by a reverse lookup of the clicked
                            // location.
                            name = await WayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
                            newRoutePoint.Name = name;

                            ProgressInfoManager.Current.ReportProgress(1);
                            // Finds the first route point whose current calculated leg contains
                            // the matched point; that point is the start of the leg being split.
                            foreach (EditGpxRoutePointViewModel p in CurrentRoute.RoutePoints.Where(p => p.HasCalculatedRoute))
                            {
                                if (p.CurrentCalculatedRoute.RoutePoints.Contains(newRoutePoint))
                                {
                                    selctedRoutePoint = p;
                                    break;
                                }
                            }

                            if (selctedRoutePoint != null)
                            {
                                int selectedIndex = CurrentRoute.RoutePoints.ToList().IndexOf(selctedRoutePoint);
                                // On this path the sorting ids count up from the current route's
                                // SortingId instead of from Routes.Count.
                                int routesCount = CurrentRoute.SortingId;
                                int bItems = CurrentRoute.RoutePoints.Count - selectedIndex;

                                ProgressInfoManager.Current.ReportProgress(2);
                                // routeA ends with the start point of the split leg. routeB starts
                                // with that same point, which is replaced below.
                                RouteViewModel routeA = CurrentRoute.GetPartialClone(0, selectedIndex + 1, ++routesCount);   // includes new routepoint
                                ProgressInfoManager.Current.ReportProgress(3);
                                RouteViewModel routeB = CurrentRoute.GetPartialClone(selectedIndex, bItems, ++routesCount);   // beginnt mit new routepoint

                                // Returning here still runs the finally block, which closes the
                                // progress display.
                                if (routeA == null || routeB == null)
                                {
                                    return;
                                }

                                routeA.Name += ":A";
                                routeB.Name += ":B";

                                // routeA's last point loses its calculated leg, because a new end
                                // point is appended after it.
                                EditGpxRoutePointViewModel s = routeA.RoutePoints.Last();
                                if (s != null)
                                {
                                    s.ClearCalculatedRoutes(); // clear calculated routes
                                }

                                // The split location becomes routeA's last point, and routeA is
                                // then calculated in full and awaited.
                                routeA.RoutePoints.Add(new EditGpxRoutePointViewModel(newRoutePoint, routeA.RoutePoints.Count + 1, name, ColorHelper.GetColor(routeA.RoutePoints.Count)));
                                await RoutingManager.Current.CalculateRoute(routeA).ConfigureAwait(true);

                                // routeB's first point is swapped for the split location, numbered
                                // 1 with colour index 0, and routeB is then recalculated.
                                routeB.RoutePoints.RemoveAt(0);
                                routeB.RoutePoints.Insert(0, new EditGpxRoutePointViewModel(newRoutePoint, 1, name, ColorHelper.GetColor(0)));
                                await RoutingManager.Current.CalculateRoute(routeB).ConfigureAwait(true);

                                // Numbers and colours are refreshed, since points were appended to
                                // routeA and replaced in routeB.
                                routeA.UpdateRoutePointColorsAndNumbers();
                                routeB.UpdateRoutePointColorsAndNumbers();

                                RouteViewModel.ClearSelection(Routes);
                                ProgressInfoManager.Current.ReportProgress(4);
                                routeA.Color = ColorHelper.GetNewRouteColor(Routes);
                                AddRouteToRoutes(routeA);

                                ProgressInfoManager.Current.ReportProgress(5);
                                routeB.Color = ColorHelper.GetNewRouteColor(Routes);
                                AddRouteToRoutes(routeB);
                            }
                        }
                        else
                        {
                            // The progress display is closed before the dialog, so it is gone
                            // while the message is shown.
                            ProgressInfoManager.Current.Close();
                            MessageDialog.Show(Parent, Properties.Resources.Message_SelectValidPointToSplitRoute);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user, and the finally block closes the progress
                // display in every case.
                MessageBoxEx.Show(Parent, "Splitting the current route faild: " + ex.Message, Properties.Resources.Text_Error,
                                  MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Needs the expert profile, online mode, a valid current track and no current route, and
        /// none of the blocking modes may be active.
        /// </summary>
        public ICommand RemoveDeadEndsCommand => removeDeadEndsCommand ?? (removeDeadEndsCommand
                                                     = new CommandHandler(() => ExecuteRemoveDeadEndsCommand(), () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
                                                                                                                      !IsOfflineModeActive && IsCurrentTrackValid &&
                                                                                                                      !IsCurrentRouteValid && !IsAnimateTrackActive &&
                                                                                                                      !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteRemoveDeadEndsCommand()
        {
            RemoveDeadEnds();
        }
    }
}
