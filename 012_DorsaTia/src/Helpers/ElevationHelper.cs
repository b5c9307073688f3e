/*
 * Fills in, clears and summarises elevation data for tracks and routes. The CalculateElevationData
 * overloads fetch heights through ElevationResolver, then run an InterpolateElevation pass that
 * fills each run of points still lacking a height by stepping linearly between the known points
 * around it. The view-model overloads then send an ElevationProfileUpdatedMessage so listeners can
 * refresh the profile. RemoveElevationData clears heights and sends the same message, and
 * GetElevationKeyFigures turns a point sequence into minimum, maximum, average, gain and loss. The
 * fetch and clear methods for a single model or a track list catch every exception and write it to
 * Trace rather than rethrowing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using LinqExtensions = DorsaTia.Extensions.LinqExtensions;
using Properties = DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    [Localizable(true)]
    public class ElevationHelper
    {
        #region Public Methods...

        /// <summary>
        /// Processes only the selected tracks, one after another, and awaits each fetch before
        /// interpolating so the interpolation sees the resolver's results. The progress display
        /// runs from 0 to the selected count plus one. The finally block closes it whether the loop
        /// finished or threw.
        /// </summary>
        public static async Task CalculateElevationData(MainWindow mainWindow, List<TrackViewModel> trackViewModels)
        {
            if (trackViewModels == null || trackViewModels.Count == 0)
            {
                return;
            }

            try
            {
                var currentStep = 1;
                var max = trackViewModels.Count(t => t.IsSelected);

                ProgressInfoManager.Current.Open(mainWindow, 0, max + 1, 0, Properties.Resources.Progress_CalculatingElevationData, true, nameof(CalculateElevationData));
                foreach (var trackViewModel in trackViewModels.Where(t => t.IsSelected))
                {
                    ProgressInfoManager.Current.ReportProgress(currentStep++, nameof(CalculateElevationData));

                    // A selected entry with no points is skipped here, but it has already advanced
                    // the progress counter above.
                    if (trackViewModel == null || trackViewModel.TrackPoints == null || trackViewModel.TrackPoints.Count <= 0)
                    {
                        continue;
                    }

                    await ElevationResolver.GetElevationDataAsync(trackViewModel);
                    InterpolateElevation(trackViewModel);
                }

                // The message carries the GUIDs of every track in the list, selected or not.
                Messenger.Default.Send(new ElevationProfileUpdatedMessage(trackViewModels.Select(t => t.GUID).ToList()));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(CalculateElevationData)} failed: {ex}", " Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(CalculateElevationData));
            }
        }

        /// <summary>
        /// Fetches new heights only when too many points lack them. Otherwise it just fills the
        /// gaps from the elevations already present on the track.
        /// </summary>
        public static async Task CalculateElevationData(TrackViewModel trackViewModel)
        {
            try
            {
                if (trackViewModel != null && trackViewModel.TrackPoints != null && trackViewModel.TrackPoints.Count > 0)
                {
                    // If more then 1% missing we get some new elevation data. If not we just interpolate existing values so that we borrow data from other tracks and routes that have already been calculated.
                    var pointsWithoutElevationData = trackViewModel.TrackPoints.Count(p => p.Elevation == null);
                    // Integer division: 250 points give a mark of 2, so 3 missing points trigger a
                    // fetch and 2 do not. Below 100 points the mark is 0, so any single missing
                    // point triggers one.
                    var numOfPoints1PercentMark = trackViewModel.TrackPoints.Count / 100;
                    if (pointsWithoutElevationData > numOfPoints1PercentMark)
                    {
                        await ElevationResolver.GetElevationDataAsync(trackViewModel);
                    }

                    InterpolateElevation(trackViewModel);
                    // The route GUID is passed as null because only a track changed.
                    Messenger.Default.Send(new ElevationProfileUpdatedMessage(trackViewModel.GUID, null));
                }

                return;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(CalculateElevationData)} failed: {ex}", " Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(CalculateElevationData));
            }
        }

        /// <summary>
        /// Calculates the elevation data for the provided route and updates the calculated points.
        /// </summary>
        public static async Task CalculateElevationData(RouteViewModel routeViewModel)
        {
            try
            {
                // Needs at least two route points and existing calculated points, because the
                // interpolation that follows works on CalculatedPoints rather than RoutePoints. If
                // any condition fails, nothing is fetched and no message is sent.
                if (routeViewModel != null && routeViewModel.RoutePoints != null && routeViewModel.RoutePoints.Count >= 2 && routeViewModel.HasCalculatedPoints)
                {
                    await ElevationResolver.GetElevationData(routeViewModel);
                    InterpolateElevation(routeViewModel);
                    Messenger.Default.Send(new ElevationProfileUpdatedMessage(null, routeViewModel.GUID));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(CalculateElevationData)} failed: {ex}", " Error");
            }
        }

        /// <summary>
        /// Fetches and interpolates a plain GpxRoute with at least two points. Unlike the
        /// view-model overloads, it sends no update message and touches no progress display.
        /// </summary>
        public static async Task CalculateElevationData(GpxRoute route)
        {
            try
            {
                if (route != null && route.RoutePoints != null && route.RoutePoints.Count >= 2)
                {
                    await ElevationResolver.GetElevationData(route);
                    InterpolateElevation(route);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(CalculateElevationData)} failed: {ex}", " Error");
            }
        }

        /// <summary>
        /// Clears the height of every point on each selected track that has at least one elevation,
        /// leaving tracks without any untouched. The update message still lists the GUIDs of all
        /// tracks.
        /// </summary>
        public static void RemoveElevationData(List<TrackViewModel> trackViewModels)
        {
            if (trackViewModels == null || trackViewModels.Count == 0)
            {
                return;
            }

            try
            {
                foreach (var trackViewModel in trackViewModels.Where(t => t.IsSelected))
                {
                    if (trackViewModel == null || trackViewModel.TrackPoints == null || trackViewModel.TrackPoints.Count <= 0 || !trackViewModel.TrackPoints.Any(p => p.Elevation != null))
                    {
                        continue;
                    }

                    foreach (var point in trackViewModel.TrackPoints)
                    {
                        point.Elevation = null;
                    }
                }

                Messenger.Default.Send(new ElevationProfileUpdatedMessage(trackViewModels.Select(t => t.GUID).ToList()));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(RemoveElevationData)} failed: {ex}", " Error");
            }
        }

        public static void RemoveElevationData(RouteViewModel routeViewModel)
        {
            try
            {
                // Acts only when some route point itself has a height. Every route point is then
                // cleared, together with the points of each point's current calculated route.
                if (routeViewModel != null && routeViewModel.RoutePoints != null && routeViewModel.RoutePoints.Count > 0 &&
                    routeViewModel.RoutePoints.Any(p => p.Elevation != null))
                {
                    foreach (var point in routeViewModel.RoutePoints)
                    {
                        point.Elevation = null;
                        if (!point.HasCalculatedRoute)
                        {
                            continue;
                        }

                        foreach (var calculatedPoint in point.CurrentCalculatedRoute.RoutePoints)
                        {
                            calculatedPoint.Elevation = null;
                        }
                    }

                    // Sent only when something was cleared.
                    Messenger.Default.Send(new ElevationProfileUpdatedMessage(null, routeViewModel.GUID));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(RemoveElevationData)} failed: {ex}", " Error");
            }
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Splits the track into runs of consecutive points without a height, each closed by the
        /// next point that has one, then fills each run linearly. A run is stored only when a point
        /// with a height ends it, so points after the last known height stay null. The copied list
        /// shares its point objects with the track, so every write lands on the track's points.
        /// </summary>
        private static void InterpolateElevation(TrackViewModel trackViewModel)
        {
            // We interpolate the "gaps" of missing elevation data per track separately, to avoid creating an artificial
            // slope at the beginning and/or at the end.
            var missingElevationPoints = new Dictionary<int, List<GpxTrackPoint>>();
            // knownElevationPoints collects the current run of points whose Elevation is null.
            var knownElevationPoints = new List<GpxTrackPoint>();
            var trackPoints = new List<GpxTrackPoint>(trackViewModel.TrackPoints);
            trackPoints.Count(p => p.Elevation != null && p.Elevation.Value > 0);
            foreach (var point in trackPoints)
            {
                if (point.Elevation == null)
                {
                    knownElevationPoints.Add(point);
                    continue;
                }

                // A point with a height stores the current run, possibly empty, under the next
                // sequential key, so keys follow track order. Example: heights 100, null, null,
                // 130, null store an empty run under key 0 and the two nulls under key 1. The
                // final null is never stored.
                missingElevationPoints.Add(missingElevationPoints.Count, knownElevationPoints);
                knownElevationPoints = new List<GpxTrackPoint>();
            }

            // Empty runs, which come from consecutive known points, are skipped.
            foreach (var missingElevationPointSet in missingElevationPoints.Where(g => g.Value.Any()))
            {
                InterpolateElevationCore(trackPoints, missingElevationPointSet.Value);
            }

            var srtmElevationCount = trackPoints.Count(p => p.Elevation != null && p.Elevation.Value > 0);
            var noElevationCount = trackPoints.Count(p => p.Elevation == null || p.Elevation.Value == 0);

            // Some missing elevations (defined by 0 elevation provided by SRTM) are strill missing (which is to be expected).
            // Interpolate between points by the number of points that are still missing. If last point is missing elevation we'll
            // add it to the result list.
            var elevationMissing = missingElevationPoints.SelectMany(g => g.Value).ToList();
            // Walks the filled points in run order and rounds each interpolated height to two
            // decimals in place. The last entry of the combined list is not rounded, and neither
            // is a point that sits at index 0 or is not found.
            for (var index = 0; index < elevationMissing.Count; index++)
            {
                if (index == elevationMissing.Count - 1)
                {
                    break;
                }

                var gpxTrackPoint = elevationMissing[index + 1];
                var i = GetIndex(trackPoints, elevationMissing[index]);
                if (i <= 0)
                {
                    continue;
                }

                if (elevationMissing[index].Elevation != null)
                {
                    trackPoints[i].Elevation = Math.Round(elevationMissing[index].Elevation.Value, 2);
                }
            }
        }

        /// <summary>
        /// Linear search by == that returns the first position of the given point, or -1 when it is
        /// absent. The rounding loops skip both -1 and 0.
        /// </summary>
        private static int GetIndex(List<GpxTrackPoint> list, GpxTrackPoint value)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i] == value)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The same search, for route points.
        /// </summary>
        private static int GetIndex(List<GpxRoutePoint> list, GpxRoutePoint value)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i] == value)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same run splitting as the track version, but over the route's CalculatedPoints.
        /// The bounds are looked up here and passed as numbers to the route overload of
        /// InterpolateElevationCore. The length check applies to RoutePoints, while the work runs
        /// on the calculated list.
        /// </summary>
        private static void InterpolateElevation(RouteViewModel routeViewModel)
        {
            if (routeViewModel == null || routeViewModel.RoutePoints.Count < 2)
            {
                return;
            }

            var missingElevationPoints = new Dictionary<int, List<GpxRoutePoint>>();
            var knownElevationPoints = new List<GpxRoutePoint>();
            var routePoints = new List<GpxRoutePoint>(routeViewModel.CalculatedPoints);

            // Without a known starting height, the calculated points are left untouched.
            if (routePoints.First().Elevation == null)
            {
                return;
            }

            // The first point is skipped, so it only ever acts as a bound and never opens a run of
            // its own.
            foreach (var point in routePoints.Skip(1))
            {
                if (point.Elevation == null)
                {
                    knownElevationPoints.Add(point);
                    continue;
                }

                missingElevationPoints.Add(missingElevationPoints.Count, knownElevationPoints);
                if (!routePoints.IsLast(point))
                {
                    knownElevationPoints = new List<GpxRoutePoint>();
                }
            }

            foreach (var missingElevationPoint in missingElevationPoints.Where(g => g.Value.Count > 0))
            {
                var lowerBound = routePoints.GetPrevious(missingElevationPoint.Value.First());
                var upperBound = routePoints.GetNext(missingElevationPoint.Value.Last());
                // Falling back to the upper bound fills a run with no previous point flat at the
                // next known height.
                if (lowerBound == null)
                {
                    lowerBound = upperBound;
                }

                InterpolateElevationCore(lowerBound.Elevation.Value, upperBound.Elevation.Value, missingElevationPoint.Value);
            }

            var srtmElevationCount = routePoints.Count(p => p.Elevation != null && p.Elevation.Value > 0);
            var noElevationCount = routePoints.Count(p => p.Elevation == null || p.Elevation.Value == 0);

            // Some missing elevations (defined by 0 elevation provided by SRTM) are strill missing (which is to be expected).
            // Interpolate between points by the number of points that are still missing. If last point is missing elevation we'll
            // add it to the result list.
            var elevationMissing = missingElevationPoints.SelectMany(g => g.Value).ToList();
            for (var index = 0; index < elevationMissing.Count; index++)
            {
                if (index == elevationMissing.Count - 1)
                {
                    break;
                }

                var gpxRouteWayPoint = elevationMissing[index + 1];
                var i = GetIndex(routePoints, elevationMissing[index]);
                if (i <= 0)
                {
                    continue;
                }

                if (elevationMissing[index].Elevation != null)
                {
                    routePoints[i].Elevation = Math.Round(elevationMissing[index].Elevation.Value, 2);
                }
            }
        }

        /// <summary>
        /// Widens both lists to GpxPoint so the shared routine can run. The new lists hold the same
        /// point objects, so height writes still reach the track.
        /// </summary>
        private static void InterpolateElevationCore(List<GpxTrackPoint> points, List<GpxTrackPoint> elevationMissing)
        {
            InterpolateElevationTrackCore(points.Cast<GpxPoint>().ToList(), elevationMissing.Cast<GpxPoint>().ToList());
        }

        /// <summary>
        /// Fills one run with evenly spaced steps between its neighbours. When the run sits at the
        /// very start of the list, the upper bound also stands in as the lower bound; at the very
        /// end, the run's own last point stands in as the upper bound.
        /// </summary>
        private static void InterpolateElevationTrackCore(List<GpxPoint> points, List<GpxPoint> elevationMissing)
        {
            var first = elevationMissing.FirstOrDefault();
            var last = elevationMissing.LastOrDefault();
            if (first != null && last != null)
            {
                var lowerBound = points.GetPrevious(first);
                var upperBound = points.GetNext(last);
                if (lowerBound == null)
                {
                    // If the run has no neighbour on either side, its own first and last points
                    // become the bounds. Their missing heights are zeroed below, so the run is
                    // filled with 0.
                    lowerBound = upperBound ?? first;
                }

                if (upperBound == null)
                {
                    upperBound = last;
                }

                // A bound without a height gets 0 written onto that point itself, which changes a
                // neighbouring point, not only the run.
                if (lowerBound.Elevation == null)
                {
                    lowerBound.Elevation = 0;
                }

                if (upperBound.Elevation == null)
                {
                    upperBound.Elevation = 0;
                }

                // Dividing by the run length rather than the length plus one makes the last filled
                // point equal the upper bound. Example: lower 200, upper 180 and a run of 4 give a
                // step of -5, so the run becomes 195, 190, 185 and 180.
                var deltaElevation = (upperBound.Elevation.Value - lowerBound.Elevation.Value) / elevationMissing.Count;
                var elevationValue = lowerBound.Elevation.Value;
                foreach (var gpxPoint in elevationMissing)
                {
                    elevationValue += deltaElevation;
                    gpxPoint.Elevation = elevationValue;
                }
            }
        }

        /// <summary>
        /// Numeric form used for routes, where the caller supplies both bounds. An empty run
        /// changes nothing. Example: lower 100, upper 130 and two points give a step of 15, so the
        /// run becomes 115 and 130.
        /// </summary>
        private static void InterpolateElevationCore(double lowerBound, double upperBound, List<GpxRoutePoint> elevationMissing)
        {
            var first = elevationMissing.FirstOrDefault();
            var last = elevationMissing.LastOrDefault();
            if (first != null && last != null)
            {
                var deltaElevation = (upperBound - lowerBound) / elevationMissing.Count;
                var elevationValue = lowerBound;
                foreach (var gpxPoint in elevationMissing)
                {
                    elevationValue += deltaElevation;
                    gpxPoint.Elevation = elevationValue;
                }
            }
        }

        /// <summary>
        /// Interpolates the elevation for the provided route and updates its route points.
        /// </summary>
        /// <param name="route">The route whose missing elevations are interpolated.</param>
        public static void InterpolateElevation(GpxRoute route)
        {
            if (route == null || route.RoutePoints == null || route.RoutePoints.Count < 2)
            {
                return;
            }

            // The copy shares its point objects with route.RoutePoints, so the interpolated
            // heights land on the route.
            var routePoints = new List<GpxRoutePoint>(route.RoutePoints);

            var missingElevationPoints = new Dictionary<int, List<GpxRoutePoint>>();
            var knownElevationPoints = new List<GpxRoutePoint>();

            // A known first height is required, as in the route view-model version.
            if (routePoints.First().Elevation == null)
            {
                return;
            }

            // Same splitting as above: each point with a height stores the run before it, and
            // trailing points without a height are never stored or filled.
            foreach (var point in routePoints.Skip(1))
            {
                if (point.Elevation == null)
                {
                    knownElevationPoints.Add(point);
                    continue;
                }

                missingElevationPoints.Add(missingElevationPoints.Count, knownElevationPoints);
                if (!routePoints.IsLast(point))
                {
                    knownElevationPoints = new List<GpxRoutePoint>();
                }
            }

            foreach (var missingElevationPoint in missingElevationPoints.Where(r => r.Value.Any()))
            {
                var lowerBound = routePoints.GetPrevious(missingElevationPoint.Value.First());
                var upperBound = routePoints.GetNext(missingElevationPoint.Value.Last());
                // A run with no previous point takes the next known height as both bounds, so it
                // is filled flat.
                if (lowerBound == null)
                {
                    lowerBound = upperBound;
                }

                InterpolateElevationCore(lowerBound.Elevation.Value, upperBound.Elevation.Value, missingElevationPoint.Value);
            }

            // Some missing elevations (defined by 0 elevation provided by SRTM) are strill missing (which is to be expected).
            // Interpolate between points by the number of points that are still missing. If last point is missing elevation we'll
            // add it to the result list.
            var elevationMissing = missingElevationPoints.SelectMany(g => g.Value).ToList();
            // The same two-decimal rounding pass as in the track version, applied through
            // routePoints to the same shared point objects.
            for (var index = 0; index < elevationMissing.Count; index++)
            {
                if (index == elevationMissing.Count - 1)
                {
                    break;
                }

                var gpxRouteWayPoint = elevationMissing[index + 1];
                var i = GetIndex(routePoints, elevationMissing[index]);
                if (i <= 0)
                {
                    continue;
                }

                if (elevationMissing[index].Elevation != null)
                {
                    routePoints[i].Elevation = Math.Round(elevationMissing[index].Elevation.Value, 2);
                }
            }
        }

        /// <summary>
        /// Drops points without a height, then computes the minimum, maximum and mean of the rest.
        /// A null input, or one with no heights at all, returns a default ElevationFigures.
        /// </summary>
        public static ElevationFigures GetElevationKeyFigures(IEnumerable<GpxPoint> points)
        {
            if (points == null)
            {
                return new ElevationFigures();
            }

            var elevationPoints = points.Select(p => p.Elevation)
                .Where(e => e != null).Select(e => e.Value).ToList();

            if (elevationPoints.Count == 0)
            {
                return new ElevationFigures();
            }

            var minElevation = elevationPoints.Min();
            var maxElevation = elevationPoints.Max();
            var avgElevation = elevationPoints.Average();

            var totalClimbing = 0d;
            var totalDescent = 0d;
            // Gain and loss sum the positive and negative steps between consecutive remaining
            // heights, so heights on either side of a dropped null are compared directly. Example:
            // 100, 120, 110, 130 gives gain 20 + 20 = 40 and loss 10. A zero step adds nothing to
            // the loss.
            for (var i = 1; i < elevationPoints.Count; i++)
            {
                var diff = elevationPoints[i] - elevationPoints[i - 1];
                if (diff > 0)
                {
                    totalClimbing += diff;
                }
                else
                {
                    totalDescent -= diff;
                }
            }

            return new ElevationFigures
            {
                MinElevation = minElevation,
                MaxElevation = maxElevation,
                AvgElevation = avgElevation,
                ElevationGain = totalClimbing,
                ElevationLoss = totalDescent
            };
        }

        /// <summary>
        /// Collects every route of every leg into a list first, then processes the routes one at a
        /// time, casting each to GpxRoute. Each call catches its own errors, so one failing route
        /// does not stop the rest.
        /// </summary>
        internal static async Task CalculateElevationData(List<RouteLeg> routeLegs)
        {
            foreach (var routes in routeLegs.SelectMany(l => l.Routes).ToList())
            {
                await CalculateElevationData((GpxRoute)routes);
            }
        }

        #endregion
    }
}
