/*
 * Refines a route by sampling evenly spaced extra points from its calculated track, restores a
 * refined route to its original points, and fills in route metrics such as distance, bearings,
 * speeds, elevation gain, curves and difficulty. It also finds dead ends and U-turns in a point
 * list, and picks one alternative from a set of calculated routes by time, distance, curves or a
 * balanced rule. RefineRouteCore and ResetRefinedRouteAsync both cut the calculated track into
 * per-segment routes with RoutePointHelper.TryGetRange, attach each segment to the point it starts
 * from, and then call CalculateRouteMetricsAsync. Every long step reports to the shared
 * ProgressInfoManager.Current dialog and checks it for cancellation. Cumulative DistanceFromStart
 * values must be current before points are sampled or segments are cut.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Helper class for routes.
    /// </summary>
    [Localizable(true)]
    public class RouteHelper
    {
        #region Methods

        #region Public

        /// <summary>
        /// Calculates the refined route based on the current route.
        /// </summary>
        public static async Task<RouteViewModel> RefineRouteCore(RouteViewModel route, int numberOfRoutePoints, ExportRouteSettings settings = null)
        {
            // This is what the method returns at the end. If an exception is caught, the caller
            // gets this new route empty or half built, not the input route and not null.
            var refinedRoute = new RouteViewModel();

            try
            {
                // The later stages each call IncrementProgress(200) and check for cancellation.
                // The finally block closes the dialog on every exit, including the early returns
                // below.
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 5, 0, Properties.Resources.Progress_RefiningRoute, 200);

                // Check if start and end points exist.
                if (route.RoutePoints.Count() < 2)
                {
                    // A route without both a start and an end point has nothing to refine, so the
                    // input instance comes back unchanged.
                    return route;
                }

                if (numberOfRoutePoints == 2)
                {
                    // A request for two points reduces the route to its start and end, with the
                    // whole calculated track held by the start point.
                    return await ResetRouteToStartEnd(route);
                }

                ProgressInfoManager.Current.IncrementProgress(200);

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    // Null here means the user cancelled. Callers have to tell this apart from the
                    // unchanged input route that the early exits return.
                    return null;
                }

                // Check if route was refined.
                if (route.RoutePoints.Count(p => p.IsRefinedRoutePoint == true) > 0 && route.RoutePoints.Count() >= numberOfRoutePoints)
                {
                    // An already refined route that has at least as many points as requested is
                    // kept. Example: 40 points, some of them refined, and a request for 30 returns
                    // the route as it is.
                    return route;
                }

                // Reset refinement.
                var refinedCount = route.RoutePoints.Where(p => p.IsRefinedRoutePoint == null || p.IsRefinedRoutePoint == false).Count();
                // viaCount is taken before the first and last points are forced to be via points,
                // so the 102 rule below uses the count from before that change.
                var viaCount = route.RoutePoints.Count(p => p.IsViaPoint.GetValueOrDefault());
                if (viaCount < 2)
                {
                    route.RoutePoints.First().IsViaPoint = true;
                    route.RoutePoints.Last().IsViaPoint = true;
                }

                // If the number of points stays the same, return the existing route.
                if (numberOfRoutePoints <= refinedCount || numberOfRoutePoints == route.RoutePoints.Count())
                {
                    // Convert to route with 2 points if #points is 2.
                    if (numberOfRoutePoints == 2)
                    {
                        await ResetRouteToStartEnd(route);
                    }

                    return route;
                }

                // Get all non refined points.
                var originalRoutePoints = route.RoutePoints.Where(p => p.IsRefinedRoutePoint.HasValue == false || p.IsRefinedRoutePoint.Value == false).ToList();
                originalRoutePoints.ForEach(p => p.IsRefinedRoutePoint = null);

                // This snapshot of the calculated track is the source for both the sampling and
                // the segment slicing below.
                var calculatedPoints = route.CalculatedPoints.ToList();

                // If the number of route points is 102, calculate the number of points based on the number of via points.
                if (numberOfRoutePoints == 102)
                {
                    // Example: with 3 via points a request of 102 becomes 103.
                    numberOfRoutePoints = 100 + viaCount;
                }

                // The count is capped at a third of the calculated points. Example: 240 calculated
                // points allow at most 80 route points.
                if (numberOfRoutePoints >= calculatedPoints.Count / 3)
                {
                    numberOfRoutePoints = calculatedPoints.Count / 3;
                }

                // After the cap, a track with fewer than 6 calculated points gives fewer than 2
                // and leaves the route unchanged.
                if (numberOfRoutePoints < 2)
                {
                    return route;
                }

                // From here on the number means only the artificial points to insert. Example: a
                // request for 20 with 5 originals gives 15 new points.
                numberOfRoutePoints -= refinedCount;

                // Check if distance and elevation difference exist for all points.
                double distanceFromStart = 0;

                // The loop fills DistanceFromPrevious and a running DistanceFromStart for every
                // point after the first. The sampling and the position lookups below compare
                // against these values.
                calculatedPoints.First().DistanceFromPrevious = 0;

                for (int i = 0; i < calculatedPoints.Count - 1; i++)
                {
                    var current = calculatedPoints[i];
                    var next = calculatedPoints[i + 1];

                    if (next != null)
                    {
                        next.DistanceFromPrevious = next.GetDistanceFrom(current);
                        next.DistanceFromStart = distanceFromStart = distanceFromStart + next.DistanceFromPrevious.Value;
                    }
                }

                // Each original point that starts a segment is placed along the track at the
                // distance of the first point in its segment that carries one.
                foreach (var originalPoint in originalRoutePoints.Where(p => p.HasCalculatedRoute))
                {
                    originalPoint.DistanceFromStart = originalPoint.CurrentCalculatedRoute.RoutePoints.First(p => p.DistanceFromStart.HasValue).DistanceFromStart;
                }

                // The end point starts no segment, so it takes the distance of the last calculated
                // point that has one, which is the track length.
                var endPoint = originalRoutePoints.Last();
                endPoint.DistanceFromStart = calculatedPoints.Last(p => p.DistanceFromStart.HasValue).DistanceFromStart.Value;

                // Get all artificial points for the calculated route.
                var artificialPoints = new List<EditGpxRoutePointViewModel>();
                double total = calculatedPoints.Last(p => p.DistanceFromStart.HasValue).DistanceFromStart.Value;

                // Spacing uses numberOfRoutePoints + 1 intervals, so no target falls on the start
                // or the end. Example: length 120 with 5 points gives targets 20, 40, 60, 80 and
                // 100.
                var segment = Math.Abs(total / (numberOfRoutePoints + 1));

                // The spacing equals the length when no artificial point is left to insert (the
                // count is 0), so the route is returned unchanged.
                if (total == segment)
                {
                    return route;
                }

                var segments = new List<double>();

                for (int i = 1; i <= numberOfRoutePoints; i++)
                {
                    segments.Add(segment * i);
                }

                ProgressInfoManager.Current.IncrementProgress(200);

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                int j = 0;

                // Each target takes a clone of the first calculated point at or beyond that
                // distance. Two targets closer than one track step can both take the same point.
                foreach (var targetDistance in segments)
                {
                    var next = calculatedPoints.First(p => p.DistanceFromStart >= targetDistance)
                        .Clone();
                    var rp = new EditGpxRoutePointViewModel(next, j++, "", Color.FromRgb(0, 0, 0));
                    rp.IsRefinedRoutePoint = true;

                    // With a non-zero ShapingPointOption the new points are not made via points.
                    if (Properties.Settings.Default.ShapingPointOption != 0)
                    {
                        rp.SetViaPoint(false);
                    }

                    artificialPoints.Add(rp);
                }

                // This may remove points from the list in place when ignoring highways is enabled.
                await FilterArtificialPointsOnHighways(artificialPoints, settings);

                if (!artificialPoints.Any())
                {
                    // If filtering removed every candidate, a clone of the input is returned
                    // without any new points.
                    return route.Clone(null);
                }

                // The originals are merged back into the list by DistanceFromStart against the
                // points already present, which includes originals inserted in earlier passes. The
                // merged list must be ordered along the track for the segment slicing that
                // follows.
                foreach (var originalPoint in originalRoutePoints)
                {
                    var newPoint = originalPoint.Clone();
                    newPoint.ClearCalculatedRoutes();

                    var previous = artificialPoints
                            .Where(p => p.DistanceFromStart <= originalPoint.DistanceFromStart)
                            .LastOrDefault();

                    var next = artificialPoints
                                .Where(p => p.DistanceFromStart > originalPoint.DistanceFromStart)
                                .FirstOrDefault();

                    
                    // Points ahead of every artificial point go before the first one that lies
                    // further along. Points between two artificial points go between them. Points
                    // beyond all of them go after the last.
                    if (previous == null && next != null)
                    {
                        artificialPoints.InsertBefore(newPoint, next);
                    }
                    else if (previous != null && next != null)
                    {
                        artificialPoints.InsertBetween(newPoint, previous, next);
                    }
                    else if (previous != null && next == null)
                    {
                        artificialPoints.InsertAfter(newPoint, previous);
                    }
                    else if (previous == null)
                    {
                        // Duplicate point; ignore.
                    }
                }

                // Each consecutive pair gets the calculated points between them as its own single
                // calculated route. Each point is cloned and tagged with Source "calc", and the
                // route becomes the pair's current route.
                foreach (var pos in artificialPoints.SkipLast())
                {
                    var next = artificialPoints.GetNext(pos);

                    var routePoints = RoutePointHelper.TryGetRange(calculatedPoints, pos.RoutePoint, next.RoutePoint);

                    // Create a route.
                    var distUnit = GpxDistanceUnitHelper.FromText(Properties.Settings.Default.AverageDrivingSpeedUnit);
                    var unitText = Properties.Settings.Default.RoutingUnit;
                    var route_ = new GpxRouteEx(unitText, DateTime.Now);

                    foreach (var rp in routePoints)
                    {
                        var p = rp.Clone();
                        p.Source = "calc";
                        route_.RoutePoints.Add(p);
                    }

                    var calculatedRoute = new CalculatedRouteViewModel(route_, "1/1", Color.FromRgb(0, 0, 0));
                    pos.CalculatedRoutes.Add(calculatedRoute);
                    pos.CurrentCalculatedRoute = pos.CalculatedRoutes.First();
                }

                // The refined route gets a fresh sorting id and colour based on
                // MainViewModel.Current.Routes, so it stays distinguishable from the route it came
                // from.
                refinedRoute.Name = route.Name;
                refinedRoute.Description = route.Description;
                refinedRoute.SortingId = RouteViewModel.GetNextSortingId(MainViewModel.Current.Routes);
                refinedRoute.Color = ColorHelper.GetNewRouteColor(MainViewModel.Current.Routes);

                // Points without a calculated route, and points whose current route is valid, are
                // kept. A point whose segment is not valid is dropped.
                foreach (var newPoint in artificialPoints.Where(p => !p.HasCalculatedRoute || (p.HasCalculatedRoute && p.CurrentCalculatedRoute != null && p.CurrentCalculatedRoute.IsValid)))
                {
                    refinedRoute.RoutePoints.Add(newPoint);
                }

                // Renumbering happens after that filter so the numbers have no gaps.
                refinedRoute.RenumberRoutepoints();

                ProgressInfoManager.Current.IncrementProgress(200);

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                var resolver = new WayPointResolver();
                resolver.GetMissingRoutePointNames(refinedRoute);

                // Metrics run before the original attributes are restored, so distances and
                // elevations exist on the new points.
                await CalculateRouteMetricsAsync(refinedRoute);

                ProgressInfoManager.Current.IncrementProgress(200);

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                // Originals are matched to new points by location. Presence is tested with the
                // tighter tolerance, but the point that gets updated is the first one within the
                // wider tolerance.
                foreach (var originalPoint in originalRoutePoints)
                {
                    if (refinedRoute.RoutePoints.Any(p => p.Location.IsInRange(originalPoint.Location, 0.000001)))
                    {
                        var newPoint = refinedRoute.RoutePoints.FirstOrDefault(p => p.Location.IsInRange(originalPoint.Location, 0.0001));

                        if (newPoint != null)
                        {
                            newPoint.Name = originalPoint.Name;
                            newPoint.IsViaPoint = originalPoint.IsViaPoint;
                            newPoint.IsShapingPoint = originalPoint.IsShapingPoint;
                            // Setting the flag to false marks the point as original again.
                            // ResetRefinedRouteAsync keeps only points whose flag is false.
                            newPoint.IsRefinedRoutePoint = false;

                            if (originalPoint.HasPause)
                            {
                                newPoint.SetPause(originalPoint.PauseViewModel.DurationInMinutes);
                            }
                        }
                    }
                }

                ProgressInfoManager.Current.IncrementProgress(200);

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    return null;
                }

                refinedRoute.HashTags = route.HashTags;
                // Auto-shaping runs first, and then the duration is recalculated with the source
                // route as its reference.
                refinedRoute.DoAutoShaping();
                refinedRoute.ReCalculateDuration(route);

                // The start time is copied only when both a start and a time type are set.
                if (route.Start != null)
                {
                    if (route.TimeType.HasValue)
                    {
                        refinedRoute.SetStart(route.Start.Value, route.TimeType.Value);
                    }
                }
                // With no time type, segments are validated as departure times.
                var timeType = refinedRoute.TimeType == null ? GpxTimeType.Departure : refinedRoute.TimeType.Value;
                refinedRoute.ValidateRoutingSegments(timeType);
            }
            catch (Exception ex)
            {
                // The error is traced and shown, and execution continues to the final return.
                Trace.WriteLine(string.Format("RouteViewModel.RefineRouteCore failed: {0}", ex), "Error");

                MessageBoxEx.Show("Refining the route failed: " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // This runs on every exit path, including the early returns and cancellation.
                ProgressInfoManager.Current.Close(true);
            }

            return refinedRoute;
        }

        /// <summary>
        /// Reset route to Start and End. Calculate the route.
        /// </summary>
        private static async Task<RouteViewModel> ResetRouteToStartEnd(RouteViewModel route)
        {
            // This returns a new two-point route whose start point carries one calculated route
            // covering the whole original track. On an exception the partial new route is
            // returned.
            var resettedRoute = new RouteViewModel();

            try
            {
                // A null route, or a route with fewer than two or exactly two points, comes back
                // unchanged.
                if (route == null || route.RoutePoints.Count < 2 || route.RoutePoints.Count() == 2)
                {
                    return route;
                }

                // The source route is deselected, presumably so the returned route can take its
                // place in the selection.
                route.IsSelected = false;

                resettedRoute.Name = route.Name;
                resettedRoute.Description = route.Description;

                resettedRoute.RoutePoints.Add(route.StartPoint.Clone());
                resettedRoute.RoutePoints.Add(route.EndPoint.Clone());
                // The cloned ends lose their old segments, because the single full-track route
                // attached below replaces them.
                resettedRoute.StartPoint.ClearCalculatedRoutes();
                resettedRoute.EndPoint.ClearCalculatedRoutes();

                // Create a route.
                var distUnit = GpxDistanceUnitHelper.FromText(Properties.Settings.Default.AverageDrivingSpeedUnit);
                var unitText = Properties.Settings.Default.RoutingUnit;
                var calculatedRoute = new GpxRouteEx(unitText, DateTime.Now);

                // Every calculated point is copied, so the start point's one segment covers the
                // entire old track.
                foreach (var point in route.CalculatedPoints.ToList())
                {
                    calculatedRoute.RoutePoints.Add(point.Clone());
                }

                var calculated = new CalculatedRouteViewModel(calculatedRoute, "1/1", Color.FromRgb(0, 0, 0));
                resettedRoute.StartPoint.CalculatedRoutes.Add(calculated);
                resettedRoute.StartPoint.CurrentCalculatedRoute = resettedRoute.StartPoint.CalculatedRoutes.First();
                resettedRoute.RenumberRoutepoints();
                // Metrics are computed before validation, and validation defaults to departure
                // time when the time type is missing.
                await CalculateRouteMetricsAsync(resettedRoute);
                var timeType = resettedRoute.TimeType == null ? GpxTimeType.Departure : resettedRoute.TimeType.Value;
                resettedRoute.ValidateRoutingSegments(timeType);
            }
            catch (Exception crap2)
            {
                Trace.WriteLine(string.Format("RouteHelper.ResetRouteToStartEnd failed: {0}", crap2), "Error");
            }

            return resettedRoute;
        }

        /// <summary>
        /// Removes artifical points that are on a highway.
        /// </summary>
        private static async Task FilterArtificialPointsOnHighways(List<EditGpxRoutePointViewModel> artificialPoints, ExportRouteSettings settings = null)
        {
            try
            {
                // Explicit export settings take priority over the global main view model flag.
                if ((settings != null ? settings.IsRefineIgnoreHighwaysEnabled : MainViewModel.Current.IsRefineIgnoreHighwaysEnabled))
                {
                    // The shared progress dialog is reopened with one step per point, and the
                    // finally block closes it again.
                    ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, artificialPoints.Count, 0, Properties.Resources.Progress_RefiningRoute);
                    // The loop runs over a copy, so the awaited lookups work on a fixed set of
                    // points.
                    foreach (var artificialPoint in artificialPoints.ToList())
                    {
                        ProgressInfoManager.Current.IncrementProgress();
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            // When cancelled, the method returns before any point is removed, so
                            // the list stays complete.
                            return;
                        }

                        // Road names are resolved one point at a time, each awaited in turn. An
                        // empty result leaves the point's existing RoadName as it was.
                        var roadName = await WayPointResolver.GetRoadName(artificialPoint);

                        if (!string.IsNullOrEmpty(roadName))
                        {
                            artificialPoint.RoadName = roadName;
                        }
                    }

                    // Points with no road name, or with "Unnamed Road", are candidates, apart from
                    // the first one in the list. A candidate is removed when IsEdgeHighway finds a
                    // highway point nearby in the live list, whose indexes shift as points are
                    // removed.
                    foreach (var edge in artificialPoints.Where(p => p.RoadName?.Equals("Unnamed Road", StringComparison.InvariantCultureIgnoreCase) ?? true).ToList().SkipFirst())
                    {
                        if (IsEdgeHighway(edge, artificialPoints) && artificialPoints.Contains(edge))
                        {
                            artificialPoints.Remove(edge);
                        }
                    }

                    // Every point still flagged as a highway is then removed. A copy is enumerated
                    // so the list can be changed while looping.
                    foreach (var point in artificialPoints.Where(p => p.IsHighway.GetValueOrDefault()).ToList())
                    {
                        artificialPoints.Remove(point);
                    }
                }

                return;
            }
            catch (Exception crap2)
            {
                Trace.WriteLine(string.Format("RouteHelper.FilterArtificialPointsInHighways failed: {0}", crap2), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false);
            }
        }

        /// <summary>
        /// Checks if the artifical point in first or last part of a highway.
        /// </summary>
        private static bool IsEdgeHighway(EditGpxRoutePointViewModel current, List<EditGpxRoutePointViewModel> points)
        {
            try
            {
                if (current == null || points.IsNullOrEmpty())
                {
                    return false;
                }

                // If current is not in the list, index is -1 and falls to the last branch, where
                // GetRange throws. The catch then makes the result false.
                int index = points.IndexOf(current);

                // For the first point, any highway among all later points counts.
                if (index == 0)
                {
                    if (points.GetRange(index + 1, points.Count - 1).Any(p => p.IsHighway.GetValueOrDefault()))
                    {
                        return true;
                    }

                    return false;
                }
                else if (index == points.Count - 1)
                {
                    if (points.Count > 3 && points.Skip(points.Count - 3).ToList().Any(p => p.IsHighway.GetValueOrDefault()))
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    // For a middle point, before covers indexes 0 to index-2, which skips the
                    // immediate predecessor, and after covers every later point. Example: index 3
                    // in a list of 6 checks 0–1 and 4–5.
                    var before = points.GetRange(0, index - 1);
                    var after = points.GetRange(index + 1, points.Count - index - 1);

                    if (before.Any(p => p.IsHighway.GetValueOrDefault()) || after.Any(p => p.IsHighway.GetValueOrDefault()))
                    {
                        return true;
                    }
                }
            }
            catch (Exception crap2)
            {
                Trace.WriteLine(string.Format("RouteHelper.IsEdgeHighway failed: {0}", crap2), "Error");
            }

            return false;
        }

        /// <summary>
        /// Resets the refined route and restores the original route.
        /// </summary>
        /// <returns>The original route.</returns>
        public static async Task<RouteViewModel> ResetRefinedRouteAsync(RouteViewModel route)
        {
            try
            {
                // Null is returned both when the route has no refined points and when resetting
                // fails.
                if (!route.RoutePoints.Any(p => p.IsRefinedRoutePoint.GetValueOrDefault()))
                {
                    return null;
                }

                // Metrics are computed first when missing, so calculated points have distances
                // before they are sliced.
                if (!route.HasRouteMetrics)
                {
                    await CalculateRouteMetricsAsync(route);
                }

                if (route.HasCalculatedPoints)
                {
                    if (route.RoutePoints.Any(p => !p.DistanceFromStart.HasValue))
                    {
                        RoutePointHelper.CalculateDistanceFromStart(route.RoutePoints.ToList());
                    }
                }

                route.IsSelected = false;
                // The restored route is new, and the input route is only deselected and read from
                // here on.
                RouteViewModel restoredRoute = new RouteViewModel();

                restoredRoute.Name = route.Name;
                restoredRoute.Description = route.Description;

                var points = new List<GpxRoutePoint>();

                // Segments are cut from clones, so the restored route's segments are built apart
                // from the input route's calculated points.
                foreach (var point in route.CalculatedPoints.ToList())
                {
                    points.Add(point.Clone());
                }


                // Only points whose flag is exactly false are kept. Points with a null flag are
                // dropped along with the refined ones.
                foreach (var rp in route.RoutePoints.Where(p => p.IsRefinedRoutePoint == false).ToList())
                {
                    var rp_ = rp.Clone();
                    rp_.ClearCalculatedRoutes();
                    restoredRoute.RoutePoints.Add(rp_);
                }


                // Each point except the last gets the calculated points up to the next kept point
                // as its single segment. The last point has no next point and gets none.
                foreach (var newPoint in restoredRoute.RoutePoints)
                {
                    var nextPoint = restoredRoute.RoutePoints.GetNext(newPoint);

                    if (nextPoint != null)
                    {
                        var routePoints = RoutePointHelper.TryGetRange(points, newPoint.RoutePoint, nextPoint.RoutePoint);

                        // Create a route.
                        var distUnit = GpxDistanceUnitHelper.FromText(Properties.Settings.Default.AverageDrivingSpeedUnit);
                        var unitText = Properties.Settings.Default.RoutingUnit;
                        var route_ = new GpxRouteEx(unitText, DateTime.Now);

                        foreach (var rp in routePoints)
                        {
                            rp.Source = "calc";
                            route_.RoutePoints.Add(rp);
                        }

                        var calculatedRoute = new CalculatedRouteViewModel(route_, "1/1", Color.FromRgb(0, 0, 0));
                        newPoint.CalculatedRoutes.Add(calculatedRoute);
                        newPoint.CurrentCalculatedRoute = newPoint.CalculatedRoutes.First();
                    }
                }

                restoredRoute.RenumberRoutepoints();
                // Duration is recalculated against the source route before metrics, and validation
                // then uses departure when no time type is set.
                restoredRoute.ReCalculateDuration(route);
                await CalculateRouteMetricsAsync(restoredRoute);
                var timeType = restoredRoute.TimeType == null ? GpxTimeType.Departure : restoredRoute.TimeType.Value;
                restoredRoute.ValidateRoutingSegments(timeType);

                return restoredRoute;
            }
            catch (Exception crap2)
            {
                Trace.WriteLine(string.Format("RouteHelper.ResetRefinedRoute failed: {0}", crap2), "Error");

                MessageBoxEx.Show("Resetting the refinement failed: " + crap2.Message,
                    Properties.Resources.Text_Error,
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        /// <summary>
        /// A static entry point that creates an instance and uses the main window as the progress
        /// owner.
        /// </summary>
        public static async Task CalculateRouteMetricsAsync(RouteViewModel route, bool calculateElevation = true)
        {
            var helper = new DorsaTia.Helpers.RouteHelper();
            await helper.CalculateRouteMetrics(MainViewModel.GetMainWindow(), route, calculateElevation);
        }
        /// <summary>
        /// Calculates the metrics for the calculated route points.
        /// </summary>
        public async Task CalculateRouteMetrics(MainWindow owner, RouteViewModel route, bool calculateElevation = true)
        {
            // A track with fewer than two points cannot give distances, so the metrics are reset.
            // The null-conditional call leaves a null route untouched.
            if (route == null || !route.HasCalculatedPoints || route.CalculatedPoints.Count() < 2)
            {
                route?.RouteMetrics.Reset();
                return;
            }
            else if (route.RoutePoints.Count() < 2 || route.RoutePoints.Count(p => p.HasCalculatedRoute == false) > 1)
            {
                route.RouteMetrics.Reset();
                return;
            }

            try
            {
                // The dialog is opened with 4 steps only when one is already showing. Otherwise no
                // dialog is opened here, and the progress calls go to the closed instance.
                if (ProgressInfoManager.Current.IsOpen)
                {
                    ProgressInfoManager.Current.Open(owner, 0, 4, 0, Properties.Resources.Progress_CalculatingRouteMetrics);
                }

                if (calculateElevation)
                {
                    var max = ProgressInfoManager.Current.Maximum;
                    var index = ProgressInfoManager.Current.Value;
                    // The progress text adds at most the first 26 characters of the route name and
                    // keeps the current value and maximum.
                    ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_CalculatingRouteMetrics + " (" + route.Name.MaxFirstChars(26) + ")",
                        index,
                        max);
                }

                // Elevation data is fetched only when some is missing and the caller asked for
                // elevation.
                if (route.HasMissingElevationData && calculateElevation)
                {
                    await ElevationHelper.CalculateElevationData(route);
                }

                route.RouteMetrics.AverageSpeed = Properties.Settings.Default.AverageDrivingSpeed;

                // Points counts calculated points plus route points, and the same total is the
                // base for Curviness below.
                int routePoints_ = route.CalculatedPoints.Count();
                routePoints_ += route.RoutePoints.Count;

                route.RouteMetrics.Points = routePoints_;

                double total = 0, distance, max_distance = 0;

                var previous = route.CalculatedPoints.FirstOrDefault();

                if (previous.Time == null)
                {
                    // A missing start time becomes the next full hour today. Example: at 14:20 it
                    // becomes today 15:00, and at 23:20 it becomes 00:00 the next day.
                    previous.Time = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
                }

                previous.DistanceFromStart = 0;
                // At least two calculated points exist here, so the first bearing points toward
                // the second point.
                previous.Bearing = previous.GetBearing(route.CalculatedPoints.Skip(1).First());

                // This pass builds cumulative distance, bearings, missing times and per-step
                // speeds in one walk along the track.
                foreach (var current in route.CalculatedPoints.Skip(1))
                {
                    distance = current.GetDistanceFrom(previous);

                    if (distance > max_distance)
                    {
                        max_distance = distance;
                    }

                    total += distance;
                    current.DistanceFromStart = total;

                    // A step to the same place has no direction of its own, so the previous
                    // bearing is carried forward.
                    if (KurvenHelper.IstGleicherOrt(previous, current))
                    {
                        current.Bearing = previous.Bearing;
                    }
                    else
                    {
                        current.Bearing = previous.GetBearing(current);
                    }

                    if (current.Time == null)
                    {
                        // Missing times are filled from the configured average speed. Example: 30
                        // units at 60 adds half an hour.
                        current.Time = previous.Time.Value.AddHours(distance / MainViewModel.AverageDrivingSpeed);
                    }

                    double hours = (current.Time.Value - previous.Time.Value).TotalHours;
                    var hours_ = Math.Abs(hours);

                    // Speed is distance over the absolute time difference, rounded to 2 decimals,
                    // and 0 when either is zero. A value that fails IsValid becomes null.
                    if (distance > 0 && hours_ > 0)
                    {
                        current.Speed = Math.Round(distance / hours_, 2);
                    }
                    else
                    {
                        current.Speed = 0;
                    }

                    if (current.Speed.IsValid() == false)
                    {
                        current.Speed = null;
                    }

                    previous = current;
                }

                var first = route.CalculatedPoints.First();
                var second = route.CalculatedPoints.GetNext(first);

                first.Bearing = second.Bearing;

                double deltaCalc;
                double diff = 0;

                ProgressInfoManager.Current.IncrementProgress();

                // The accumulators are reset, so each call recomputes the elevation and curve
                // totals from scratch.
                route.RouteMetrics.ElevationDeltaTotal = 0;
                route.RouteMetrics.ElevationDeltaDown = 0;
                route.RouteMetrics.ElevationDeltaUp = 0;
                route.RouteMetrics.CurvesTotal = 0;
                diff = 0;

                previous = route.CalculatedPoints.First();
                var lastPoint = route.CalculatedPoints.Last();

                // Elevation change counts only between neighbours that both have an elevation.
                // Example: 100, 130, 110 gives up 30, down 20 and total 50.
                foreach (var current in route.CalculatedPoints.Skip(1))
                {
                    if (null != current.Elevation)
                    {
                        if (null != previous.Elevation)
                        {
                            deltaCalc = current.Elevation.Value - previous.Elevation.Value;

                            route.RouteMetrics.ElevationDeltaTotal = route.RouteMetrics.ElevationDeltaTotal + Math.Abs(deltaCalc);

                            if (deltaCalc < 0)
                            {
                                route.RouteMetrics.ElevationDeltaDown = route.RouteMetrics.ElevationDeltaDown + (deltaCalc * (-1));
                            }
                            else
                            {
                                route.RouteMetrics.ElevationDeltaUp = route.RouteMetrics.ElevationDeltaUp + deltaCalc;
                            }
                        }
                    }

                    // The last point is not scored. Bearing changes score 0.1 for over 22.5 up to
                    // 25, 0.3 up to 45, 0.75 up to 90 and 1 below 180. A change of 22.5 or less,
                    // or exactly 180, adds nothing.
                    if (current != lastPoint)
                    {
                        if (null != previous.Bearing)
                        {
                            if (null != current.Bearing)
                            {
                                diff = GetBearingDiff((double)previous.Bearing, (double)current.Bearing);

                                if (diff > 22.5 && diff <= 25)
                                {
                                    route.RouteMetrics.CurvesTotal = route.RouteMetrics.CurvesTotal + 0.1;
                                }
                                else if (diff > 22.5 && diff <= 25)
                                {
                                    route.RouteMetrics.CurvesTotal = route.RouteMetrics.CurvesTotal + 0.2;
                                }
                                else if (diff > 25 && diff <= 45)
                                {
                                    route.RouteMetrics.CurvesTotal = route.RouteMetrics.CurvesTotal + 0.3;
                                }
                                else if (diff > 45 && diff <= 90)
                                {
                                    route.RouteMetrics.CurvesTotal = route.RouteMetrics.CurvesTotal + 0.75;
                                }
                                else if (diff > 90 && diff < 180)
                                {
                                    route.RouteMetrics.CurvesTotal = route.RouteMetrics.CurvesTotal + 1;
                                }
                            }
                        }
                    }

                    previous = current;
                }

                route.RouteMetrics.Distance = total;
                // Curviness is curves per 100 counted points. Example: 3 curves over 200 points
                // gives 1.5.
                route.RouteMetrics.Curviness = (100 / (double)routePoints_) * route.RouteMetrics.CurvesTotal;

                if (route.HasCalculatedPoints)
                {
                    // This first average uses only valid speeds above zero.
                    if (route.CalculatedPoints.Any(p => p.Speed.IsValid() && p.Speed.Value > 0))
                    {
                        route.RouteMetrics.AverageSpeed = route.CalculatedPoints.Where(p => p.Speed.IsValid() && p.Speed.Value > 0).Select(p => p.Speed.Value).Average();
                    }
                }

                if (route.RouteMetrics.AverageSpeed == null)
                {
                    route.RouteMetrics.AverageSpeed = Properties.Settings.Default.AverageDrivingSpeed;
                }

                if (route.Duration != null)
                {
                    route.RouteMetrics.Duration = route.Duration.Value.TotalHours;
                }
                else
                {
                    // Without a route duration, the duration is distance over average speed.
                    // Example: 120 at 60 gives 2 hours.
                    route.RouteMetrics.Duration = total / (double)route.RouteMetrics.AverageSpeed;
                }

                ProgressInfoManager.Current.IncrementProgress();

                var elevations = route.CalculatedPoints.Where(p => p.Elevation.HasValue).Select(p => p.Elevation.Value);

                if (elevations != null && elevations.Any())
                {
                    // MaxElevation is left as it was when no calculated point has an elevation.
                    route.RouteMetrics.MaxElevation = elevations.Max();
                }

                // Missing metrics are passed to the difficulty calculation as 0.
                route.RouteMetrics.Difficulty = DifficultyLevel.CalculateDifficulty(route.RouteMetrics.Duration ?? 0, 
                    route.RouteMetrics.Distance ?? 0,
                    route.RouteMetrics.CurvesTotal ?? 0,
                    route.RouteMetrics.Curviness ?? 0,
                    route.RouteMetrics.MaxElevation ?? 0,
                    route.RouteMetrics.ElevationDeltaTotal ?? 0);

                // Speeds under 250 give the top speed and replace the earlier average, and this
                // set includes zero speeds. Example: speeds 0, 50 and 70 average 40 here, where
                // the earlier average was 60.
                if (route.CalculatedPoints.Any(p => p.Speed.HasValue && p.Speed.Value < 250))
                {
                    var speeds = route.CalculatedPoints.Where(p => p.Speed.HasValue && p.Speed.Value < 250).Select(p => p.Speed.Value);

                    if (speeds != null && speeds.Any())
                    {
                        route.RouteMetrics.TopSpeed = speeds.Max();
                    }

                    var averageSpeeds = route.CalculatedPoints.Where(p => p.Speed.HasValue && p.Speed.Value < 250).Select(p => p.Speed.Value);

                    if (averageSpeeds != null && averageSpeeds.Any())
                    {
                        route.RouteMetrics.AverageSpeed = averageSpeeds?.Average();
                    }
                }

                // A missing or invalid top speed falls back to 100, and the average speed falls
                // back to the configured setting.
                if (route.RouteMetrics.TopSpeed == null || !route.RouteMetrics.TopSpeed.IsValid())
                {
                    route.RouteMetrics.TopSpeed = 100;
                }

                if (route.RouteMetrics.AverageSpeed == null || !route.RouteMetrics.AverageSpeed.IsValid())
                {
                    route.RouteMetrics.AverageSpeed = Properties.Settings.Default.AverageDrivingSpeed;
                }

                // Each route point is placed along the track at the first distance in its own
                // segment.
                foreach (var row in route.RoutePoints.Where(p => p.HasCalculatedRoute))
                {
                    row.DistanceFromStart = row.CurrentCalculatedRoute.RoutePoints.First(p => p.DistanceFromStart.HasValue).DistanceFromStart.Value;
                }

                var firstPoint = route.RoutePoints.FirstOrDefault();

                // The first point starts at 0 and, when it lacks an elevation, borrows the first
                // elevation found on the track.
                if (firstPoint != null)
                {
                    firstPoint.DistanceFromStart = 0;

                    if (firstPoint.Elevation == null)
                    {
                        firstPoint.Elevation = route.CalculatedPoints.Where(p => p.Elevation.HasValue).FirstOrDefault()?.Elevation;
                    }
                }

                var lastPoint_ = route.RoutePoints.LastOrDefault();

                if (lastPoint_ != null)
                {
                    // The last point gets the track length and, when needed, the last known track
                    // elevation.
                    lastPoint_.DistanceFromStart = route.CalculatedPoints.LastOrDefault(p => p.DistanceFromStart.HasValue).DistanceFromStart.Value;

                    if (lastPoint_.Elevation == null)
                    {
                        lastPoint_.Elevation = route.CalculatedPoints.LastOrDefault(p => p.Elevation.HasValue)?.Elevation;
                    }
                }

                ProgressInfoManager.Current.IncrementProgress();
            }
            catch (Exception crap2)
            {
                Trace.WriteLine(string.Format("RouteHelper.GetRouteMetrics failed: {0}", crap2), "Error");
            }
            finally
            {
                // The dialog is closed on every exit, even when this call did not open it.
                ProgressInfoManager.Current.Close(false);
            }
        }

        /// <summary>
        /// Calculates distance and curves for each calculated route.
        /// </summary>
        public static void CalculateMetrics(List<CalculatedRouteViewModel> routes)
        {
            // Each route is handled on its own. A failure in one is traced inside the single-route
            // overload and does not stop the rest.
            foreach (var calculatedRoute in routes)
            {
                CalculateMetrics(calculatedRoute);
            }
        }

        /// <summary>
        /// Calculates distance and curves for a calculated route.
        /// </summary>
        public static void CalculateMetrics(CalculatedRouteViewModel calculatedRoute)
        {
            // Only the route's own Distance and Curves are written. Any route with fewer than two
            // points is skipped.
            if (calculatedRoute == null || calculatedRoute.RoutePoints == null || calculatedRoute.RoutePoints.Count < 2)
            {
                return;
            }

            try
            {
                double total = 0;
                double distance = 0;
                double maxDistance = 0;

                var previous = calculatedRoute.RoutePoints.FirstOrDefault();

                if (previous.Time == null)
                {
                    // Unlike the route-level method, a missing first time here becomes the current
                    // time, not the next full hour.
                    previous.Time = DateTime.Now;
                }

                previous.DistanceFromStart = 0;
                previous.Bearing = previous.GetBearing(calculatedRoute.RoutePoints.Skip(1).First());

                foreach (var current in calculatedRoute.RoutePoints.Skip(1))
                {
                    distance = current.GetDistanceFrom(previous);

                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                    }

                    total += distance;
                    current.DistanceFromStart = total;

                    if (current.Time == null)
                    {
                        current.Time = previous.Time.Value.AddHours(distance / MainViewModel.AverageDrivingSpeed);
                    }

                    double hours = (current.Time.Value - previous.Time.Value).TotalHours;
                    // When no time passes, the speed is inherited from the previous point. For the
                    // second point this can be the first point's null speed.
                    current.Speed = hours > 0 ? Math.Round(distance / hours, 2) : previous.Speed;

                    if (KurvenHelper.IstGleicherOrt(previous, current))
                    {
                        current.Bearing = previous.Bearing;
                    }
                    else
                    {
                        current.Bearing = previous.GetBearing(current);
                    }

                    previous = current;
                }

                var first = calculatedRoute.RoutePoints.First();
                var second = calculatedRoute.RoutePoints.GetNext(first);

                first.Bearing = second.Bearing;

                double curves = 0;
                double diff = 0;

                previous = calculatedRoute.RoutePoints.First();
                var lastPoint = calculatedRoute.RoutePoints.Last();

                // This uses the same curve scoring as CalculateRouteMetrics, leaving out the last
                // point.
                foreach (var current in calculatedRoute.RoutePoints.Skip(1))
                {
                    if (current != lastPoint)
                    {
                        if (previous.Bearing.HasValue)
                        {
                            if (current.Bearing.HasValue)
                            {
                                diff = GetBearingDiff(previous.Bearing.Value, current.Bearing.Value);

                                if (diff > 22.5 && diff <= 25)
                                {
                                    curves += 0.1;
                                }
                                else if (diff > 22.5 && diff <= 25)
                                {
                                    curves += 0.2;
                                }
                                else if (diff > 25 && diff <= 45)
                                {
                                    curves += 0.3;
                                }
                                else if (diff > 45 && diff <= 90)
                                {
                                    curves += 0.75;
                                }
                                else if (diff > 90 && diff < 180)
                                {
                                    curves += 1;
                                }
                            }
                        }
                    }

                    previous = current;
                }

                calculatedRoute.Route.Distance = total;
                calculatedRoute.Route.Curves = curves;
            }
            catch (Exception crap2)
            {
                Trace.WriteLine(string.Format("RouteHelper.GetCurveCount failed: {0}", crap2), "Error");
            }
        }

        /// <summary>
        /// Lists shorter than three points cannot hold a dead end, so an empty list is returned.
        /// Missing bearings are filled in before detection.
        /// </summary>
        public List<GpxRoutePoint> GetDeadEndRoutePoints(MainWindow owner, List<GpxRoutePoint> routePoints)
        {
            if (routePoints == null || routePoints.Count() < 3)
            {
                return new List<GpxRoutePoint>();
            }

            if (routePoints.Any(p => p.Bearing.HasValue == false))
            {
                CalculateBearings(routePoints);
            }

            var deadEnds = FindDeadEnds(owner, routePoints);
            return GetDeadEndRoutePointsCore(owner, routePoints, deadEnds);
        }

        private List<GpxRoutePoint> GetDeadEndRoutePointsCore(MainWindow owner, List<GpxRoutePoint> routePoints, List<GpxRoutePoint> deadEnds)
        {
            var count = deadEnds.Count();

            // Progress updates go through the owner's dispatcher, so this search can run off the
            // UI thread.
            owner.Dispatcher.Invoke(new Action(() =>
            {
                ProgressInfoManager.Current.SetMaximum(count);
            }));

            List<GpxRoutePoint> results = new List<GpxRoutePoint>();

            // No candidate dead ends gives an empty result once the progress maximum has been set.
            if (deadEnds != null && deadEnds.Count() == 0)
            {
                return results;
            }

            // Neighbours closer than this are treated as the same road going out and coming back.
            const double distinceEqualDepth = 0.5; // km
            // The counter is incremented inside the synchronous dispatcher call, so the progress
            // numbers advance in order.
            int index = 1;

            foreach (var deadEnd in deadEnds)
            {
                owner.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Properties.Resources.Progress_ProcessingDeadEnd, index++, count));
                }));

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    // When cancelled, the results gathered so far are returned.
                    break;
                }

                // Candidates come from FindDeadEnds, which never takes the first or last point, so
                // both neighbours exist on the first pass.
                var currentPoint = routePoints.First(p => p == deadEnd);
                var previousPoint = routePoints.GetPrevious(currentPoint);
                var nextPoint = routePoints.GetNext(currentPoint);

                do
                {
                    // While the points on both sides stay within 0.5 of each other, both are
                    // added, the tip is moved to the outgoing point's location, and the search
                    // widens by one point on each side. Once they are further apart, the tip
                    // itself is added and the search stops.
                    if (previousPoint.GetDistanceFrom(nextPoint) < distinceEqualDepth)
                    {
                        results.Add(previousPoint);
                        results.Add(nextPoint);

                        if (nextPoint != null)
                        {
                            currentPoint.SetLocation(nextPoint.GetLocation());
                        }

                        previousPoint = routePoints.GetPrevious(previousPoint);
                        nextPoint = routePoints.GetNext(nextPoint);
                    }
                    else
                    {
                        results.Add(currentPoint);
                        break;
                    }

                    // Check for U-turn.
                    if (previousPoint == null || nextPoint == null || GetBearingDiff(previousPoint.GetBearing(currentPoint), nextPoint.GetBearing(currentPoint)) > 5)
                    {
                        break;
                    }
                } while (nextPoint != null);
            }

            return results;
        }

        /// <summary>
        /// A point counts as a dead end when its two neighbours are closer to each other than
        /// either is to the point, as with a spike. Example: neighbours 0.1 apart with the point 2
        /// away from each is flagged.
        /// </summary>
        private static List<GpxRoutePoint> FindDeadEnds(MainWindow owner, List<GpxRoutePoint> points)
        {
            var count = points.Count();

            owner.Dispatcher.Invoke(new Action(() =>
            {
                ProgressInfoManager.Current.SetMaximum(count);
            }));

            var deadEnds = new List<GpxRoutePoint>();

            double distA, distB, distC;
            var previousPoint = points.First();
            int index = 1;

            // The first point is skipped and the last has no next point, so only interior points
            // are tested.
            foreach (var currentPoint in points.Skip(1))
            {
                owner.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressInfoManager.Current.ReportProgress(string.Format("{0} {1}/{2}", Properties.Resources.Progress_DetectingDeadEnds, index++, count));
                }));

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    break;
                }

                var nextPoint = points.GetNext(currentPoint);

                if (nextPoint != null)
                {
                    distA = nextPoint.GetDistanceFrom(previousPoint);
                    distB = currentPoint.GetDistanceFrom(nextPoint);
                    distC = currentPoint.GetDistanceFrom(previousPoint);

                    if (distA < distB && distA < distC)
                    {
                        deadEnds.Add(currentPoint);
                    }
                }

                previousPoint = currentPoint;
            }

            return deadEnds;
        }

        private void CalculateBearings(List<GpxRoutePoint> points)
        {
            // Nothing is done for fewer than three points, or when every point already has a
            // bearing.
            if (points == null || points.Count() < 3 || points.Count(p => p.Bearing.HasValue == false) == 0)
            {
                return;
            }

            var first = points.First();

            foreach (var point in points.Skip(1))
            {
                // Each bearing is measured from the point toward the first point, not toward its
                // neighbour, and the first point then copies the second point's value.
                point.Bearing = point.GetBearing(first);
            }

            points[0].Bearing = points[1].Bearing;
        }

        /// <summary>
        /// Points at the same index in both lists are paired while they lie within 1.0 of each
        /// other. Pairing stops at the first pair that is further apart, or right after the largest
        /// Distance among the collected pairs exceeds 3.0, and that pair is kept.
        /// </summary>
        private List<DeadEndPoint> TryGetFirstNotMatchingPoint(List<GpxPoint> a, List<GpxPoint> b)
        {
            var results = new List<DeadEndPoint>();

            // Check until distance is greather previous distance.
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                if (a[i].GetDistanceFrom(b[i]) < 1.0)
                {
                    results.Add(new DeadEndPoint(a[i], b[i]));

                    if (results.Select(m => m.Distance).Max() > 3.0)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            return results;
        }

        private static double GetBearingDiff(double beraingA, double bearingB)
        {
            // Returns the smallest angle between two bearings, from 0 to 180. Example: 350 and 10
            // give |340| % 360 = 340, then 180 − |180 − 340| = 20.
            return 180 - Math.Abs(180 - (Math.Abs(beraingA - bearingB) % 360));
        }

        private static double DegreeToRadian(double angle)
        {
            // Example: 180 degrees gives π.
            return Math.PI * angle / 180.0d;
        }

        #endregion

        #region Internal

        /// <summary>
        /// A single route is returned even if it has no duration. Routes without a duration are
        /// ignored, Min throws when none has one, and on a tie the first in list order wins.
        /// </summary>
        public static CalculatedRouteViewModel GetMinTime(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }

            var seconds = calculatedRoutes.Where(r => r.Route.Duration.HasValue).Min(r => r.Route.Duration.Value.TotalSeconds);
            return calculatedRoutes.First(r => r.Route.Duration.HasValue && r.Route.Duration.Value.TotalSeconds == seconds);
        }

        /// <summary>
        /// This works like GetMinTime but by distance, ignoring routes without a distance. The
        /// first route with the minimum wins.
        /// </summary>
        public static CalculatedRouteViewModel GetMinDistance(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }

            var distance = calculatedRoutes.Where(r => r.Route.Distance.HasValue).Min(r => r.Route.Distance.Value);
            return calculatedRoutes.First(r => r.Route.Distance.HasValue && r.Route.Distance.Value == distance);
        }

        /// <summary>
        /// The longest duration wins, with ties going to the first in list order and routes without
        /// a duration ignored.
        /// </summary>
        public static CalculatedRouteViewModel GetMaxTime(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }

            var seconds = calculatedRoutes.Where(r => r.Route.Duration.HasValue).Max(r => r.Route.Duration.Value.TotalSeconds);
            return calculatedRoutes.First(r => r.Route.Duration.HasValue && r.Route.Duration.Value.TotalSeconds == seconds);
        }

        /// <summary>
        /// The longest distance wins, with ties going to the first in list order.
        /// </summary>
        public static CalculatedRouteViewModel GetMaxDistance(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }

            var distance = calculatedRoutes.Where(r => r.Route.Distance.HasValue).Max(r => r.Route.Distance.Value);
            return calculatedRoutes.First(r => r.Route.Distance.HasValue && r.Route.Distance.Value == distance);
        }

        public static CalculatedRouteViewModel GetBalanced(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            // With two routes, the shorter one is picked.
            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }
            else if (calculatedRoutes.Count == 2)
            {
                return GetMinDistance(calculatedRoutes);
            }
            else if (calculatedRoutes.Count == 3)
            {
                // With three routes, the pick is the first that is neither fastest nor shortest.
                // When one route is both, the first of the other two is picked.
                var minTime = GetMinTime(calculatedRoutes);
                var minDist = GetMinDistance(calculatedRoutes);
                return calculatedRoutes.FirstOrDefault(r => r != minTime && r != minDist);
            }
            else if (calculatedRoutes.Count == 4)
            {
                // With four routes, the fastest, the shortest and the curviest are excluded, and
                // the first one left is picked, or null if none is left.
                var minTime = GetMinTime(calculatedRoutes);
                var minDist = GetMinDistance(calculatedRoutes);
                var maxCurves = GetMaxCurves(calculatedRoutes);

                return calculatedRoutes.FirstOrDefault(r => r != minTime && r != minDist && r != maxCurves);
            }
            else if (calculatedRoutes.Count > 4)
            {
                // With more than four routes, the duration at index Count / 2 in list order (not
                // sorted) is used, and the first route with that duration is returned. Example: 5
                // routes use index 2.
                var durations = calculatedRoutes.Select(r => r.Duration).ToList();

                if (!durations.IsNullOrEmpty())
                {
                    var duration = durations.ElementAtOrDefault(durations.Count / 2);
                    return calculatedRoutes.FirstOrDefault(r => r.Duration == duration);
                }
            }

            return null;
        }

        public static CalculatedRouteViewModel GetMaxCurves(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }

            // If any route lacks a curve count, metrics are recalculated for all of them, which
            // also rewrites their Distance.
            if (calculatedRoutes.Any(r => !r.Route.Curves.HasValue))
            {
                RouteHelper.CalculateMetrics(calculatedRoutes);
            }

            // Among the routes that reach the highest curve count, the one with the most points is
            // returned.
            var curves = calculatedRoutes.Where(r => r.Route.Curves.HasValue).Max(r => r.Route.Curves.Value);
            return calculatedRoutes.Where(r => r.Route.Curves >= curves).ToList()
                    .OrderByDescending(r => r.Route.RoutePoints.Count).FirstOrDefault();
        }

        public static CalculatedRouteViewModel GetScenic(List<CalculatedRouteViewModel> calculatedRoutes)
        {
            if (calculatedRoutes == null || !calculatedRoutes.Any())
            {
                return null;
            }

            // With two routes, the second in list order is returned.
            if (calculatedRoutes.Count() == 1)
            {
                return calculatedRoutes.First();
            }
            else if (calculatedRoutes.Count() == 2)
            {
                return calculatedRoutes.Last();
            }

            // Routes are sorted by TotalDistance in ascending order, and the result is the final
            // element of TakeAllExceptLast over that order.
            return calculatedRoutes.OrderBy(r => r.TotalDistance).TakeAllExceptLast().Last();
        }

        #endregion

        #endregion
    }
}
