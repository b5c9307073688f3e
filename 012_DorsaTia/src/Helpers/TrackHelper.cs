/*
 * Computes metrics for a single-segment track and writes them back onto its TrackViewModel:
 * distances from the start, filled-in timestamps and per-point speeds, elevation gain and loss,
 * curve count, curviness, duration, average and top speed, and difficulty. A static semaphore lets
 * only one metrics calculation run at a time across all instances. The call opens the shared
 * progress window only if it is not already open, and only then closes it. Dead-end detection runs
 * separately in two passes. FindDeadEnds flags points whose neighbours lie closer to each other
 * than to the point, and GetDeadEndTrackPointsCore walks outward from each of them to confirm it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Core.Gpx;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// The properties hold the results of the most recent run. Any value a later run does not reach
    /// keeps its earlier result, for example ElevationMax and Difficulty when that run returns
    /// early.
    /// </summary>
    [Localizable(true)]
    public class TrackHelper
    {
        #region Semaphore

        /// <summary>
        /// Static with a count of 1, so it is shared by every TrackHelper instance and admits one
        /// calculation at a time. It is released in a finally block so that a failed run does not
        /// block later ones.
        /// </summary>
        private static SemaphoreSlim semaphoreCalculateTrackMetrics = new SemaphoreSlim(1, 1);

        #endregion Semaphore

        #region Properties

        /// <value>
        /// The total distance.
        /// </value>
        public double? TotalDistance { get; private set; }

        /// <summary>
        /// Gets the total hours.
        /// </summary>
        /// <value>
        /// The total hours.
        /// </value>
        public double? TotalHours { get; private set; }

        /// <value>
        /// The curves.
        /// </value>
        public double? CurvesTotal { get; private set; }

        /// <value>
        /// The curviness.
        /// </value>
        public double? Curviness { get; private set; }

        /// <value>
        /// The elevation maximum.
        /// </value>
        public double? ElevationMax { get; private set; }

        /// <value>
        /// The delta elevation up.
        /// </value>
        public double? ElevationDeltaUp { get; private set; }

        /// <value>
        /// The delta elevation down.
        /// </value>
        public double? ElevationDeltaDown { get; private set; }

        /// <value>
        /// The delta elevation.
        /// </value>
        public double? ElevationDeltaTotal { get; private set; }

        /// <value>
        /// The average speed.
        /// </value>
        public double? AverageSpeed { get; private set; }

        /// <value>
        /// The top speed.
        /// </value>
        public double? TopSpeed { get; private set; }

        /// <summary>
        /// Gets the difficulty.
        /// </summary>
        /// <value>
        /// The difficulty.
        /// </value>
        public DifficultyEnum? Difficulty { get; private set; }

        /// <summary>
        /// Gets the difficulty display text.
        /// </summary>
        /// <value>
        /// The difficulty display text.
        /// </value>
        public string DifficultyDisplayText { get; private set; }

        #endregion Properties

        #region GetTrackMetrics

        #region CalculateTrackMetricsAsync

        /// <summary>
        /// Calculates the track metrics asynchronous.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="track">The track.</param>
        public async Task CalculateTrackMetricsAsync(MainWindow owner, TrackViewModel track)
        {
            // A null track or null segment list returns silently and leaves every property
            // unchanged.
            if (track?.Track == null || track.Track.Segments == null)
            {
                return;
            }

            // Tracks with several segments are logged and skipped, because the calculation treats
            // TrackPoints as one continuous sequence.
            if (track.Track.Segments.Count > 1)
            {
                Trace.WriteLine("TrackHelper.CalculateTrackMetrics faild because the given track has more than just ONE segment! " + track.Name, "Error");
                return;
            }

            // The wait is taken only after the cheap checks, so rejected tracks never queue behind
            // a running calculation.
            await semaphoreCalculateTrackMetrics.WaitAsync();
            try
            {
                await CalculateTrackMetricsCoreAsync(owner, track);
            }
            finally
            {
                semaphoreCalculateTrackMetrics.Release();
            }
        }

        #endregion CalculateTrackMetricsAsync

        #region CalculateTrackMetricsCoreAsync

        /// <summary>
        /// Calculates the track metrics core asynchronous.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="track">The track.</param>
        private async Task CalculateTrackMetricsCoreAsync(MainWindow owner, TrackViewModel track)
        {
            // Records whether another caller already owns the progress window. This decides below
            // whether to open it or only report into it, and whether the finally block closes it.
            var progressInfoManagerIsOpen = ProgressInfoManager.Current.IsOpen;

            try
            {
                // Fewer than two points gives no distance to measure. The finally block still
                // runs, but the window has not been opened at this point, so it is closed without
                // having been opened.
                if (track.TrackPoints == null || track.TrackPoints.Count <= 1)
                {
                    return;
                }

                // Open Progbar Window
                if (!progressInfoManagerIsOpen)
                {
                    // The three IncrementProgress calls further down advance this window.
                    ProgressInfoManager.Current.Open(owner, 0, 5, 1, Properties.Resources.Progress_CalculatingTrackMetrics, true, "CalculateTrackMetricsCoreAsync");
                }
                else
                {
                    // When the window belongs to an outer operation, only the status text is
                    // updated, with the track name cut down by MaxFirstChars(26).
                    ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_CalculatingTrackMetrics + " (" + track.Name.MaxFirstChars(26) + ")", "CalculateTrackMetricsCoreAsync");
                }

                // Elevation is fetched when any point lacks it, or when no point has a non-zero
                // elevation. All-zero data is treated the same as missing data.
                if (track.TrackPoints.Any(p => !p.Elevation.HasValue) || !track.TrackPoints.Any(p => p.Elevation.HasValue && p.Elevation.Value != 0))
                {
                    await ElevationHelper.CalculateElevationData(track);
                }

                // This is a provisional value. It is replaced by the curviness-based estimate or
                // by the speed average further down.
                AverageSpeed = track.AverageSpeed ?? Properties.Settings.Default.AverageDrivingSpeed;

                double total = 0;

                // SetDistances

                double max = 0;
                double distanceBetween = 0;
                // First() cannot throw here, because at least two points were checked above.
                var previousPoint = track.TrackPoints.First();

                if (!previousPoint.Time.HasValue)
                {
                    // A missing start time becomes the next full hour of today. For example, a run
                    // at 14:20 stamps 15:00.
                    previousPoint.Time = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
                }

                previousPoint.DistanceFromStart = 0;

                // The returned locationChanges is the divisor for Curviness later, so it must be
                // taken from the same point list.
                var locationChanges = KurvenHelper.SetzeRichtungen(track.TrackPoints);

                foreach (var currentPoint in track.TrackPoints.Skip(1))
                {
                    // Running total and per-step distance come from consecutive pairs only, so
                    // point order matters.
                    distanceBetween = currentPoint.GetDistanceFrom(previousPoint);

                    if (distanceBetween > max)
                    {
                        max = distanceBetween;
                    }

                    total = total + distanceBetween;
                    currentPoint.DistanceFromStart = total;

                    if (!currentPoint.Time.HasValue)
                    {
                        // Missing timestamps are synthesised at 50 distance units per hour. For
                        // example, a step of 10 puts the point 0.2 h (12 minutes) after its
                        // predecessor.
                        currentPoint.Time = previousPoint.Time.Value.AddHours(distanceBetween / 50);
                    }

                    // A valid measured speed wins over the speed derived from time and distance.
                    if (currentPoint.MeasuredSpeed.IsValid())
                    {
                        currentPoint.Speed = Math.Round(currentPoint.MeasuredSpeed.Value, 2);
                    }
                    else
                    {
                        double tmpHours = (currentPoint.Time.Value - previousPoint.Time.Value).TotalHours;
                        // For example, a step of 5 over 0.1 h gives 50. A zero or negative
                        // interval copies the previous point's speed, which may be null for the
                        // second point.
                        currentPoint.Speed = tmpHours > 0 ? Math.Round(distanceBetween / tmpHours, 2) : previousPoint.Speed;
                    }

                    previousPoint = currentPoint;
                }

                ProgressInfoManager.Current.IncrementProgress("CalculateTrackMetricsCoreAsync");

                // These must start at 0 rather than null, because += on a null double? stays null.
                // The reset also clears totals from an earlier run on a reused instance.
                ElevationDeltaTotal = 0;
                ElevationDeltaDown = 0;
                ElevationDeltaUp = 0;

                CurvesTotal = KurvenHelper.ZaehleKurven(track.TrackPoints);
                previousPoint = track.TrackPoints.First();
                var i = 0;
                foreach (var currentPoint in track.TrackPoints.Skip(1))
                {
                    // Pairs where either point lacks elevation add nothing to the totals.
                    if (currentPoint.Elevation.HasValue && previousPoint.Elevation.HasValue)
                    {
                        double tmpDelta = currentPoint.Elevation.Value - previousPoint.Elevation.Value;

                        // The total is the sum of up and down. For example, elevations 100, 120,
                        // 110 give up 20, down 10 and total 30.
                        ElevationDeltaTotal += Math.Abs(tmpDelta);

                        if (tmpDelta < 0)
                        {
                            ElevationDeltaDown += tmpDelta * -1;
                        }
                        else
                        {
                            ElevationDeltaUp += tmpDelta;
                        }
                    }

                    i++;
                    previousPoint = currentPoint;
                }

                TotalDistance = total;

                // Curviness scales the curve count by 100 / locationChanges. Example: 30 curves with locationChanges
                // = 150 give 20.
                double unitsInKm = 100d / locationChanges;

                Curviness = unitsInKm * CurvesTotal;

                // AverageSpeed
                if (!track.AverageSpeed.HasValue)
                {
                    // Applies only when the track has no own average speed. It then replaces the
                    // settings default with a value looked up from curviness.
                    AverageSpeed = CurvinessMap.GetAverageSpeed(Curviness.Value);
                }

                // Zeitabhängige Berechnungen

                // Time
                if (!track.Duration.HasValue)
                {
                    // For example, a distance of 120 at an average speed of 60 gives 2 hours. A
                    // stored track Duration takes precedence over this.
                    TotalHours = total / AverageSpeed;
                }
                else
                {
                    TotalHours = track.Duration.Value.TotalHours;
                }

                ProgressInfoManager.Current.IncrementProgress("CalculateTrackMetricsCoreAsync");

                //Only calc if needed
                if (track.TrackPoints.Any(p => !p.Elevation.HasValue))
                {
                    // If elevation is still missing after the fetch, the run stops here. Distance,
                    // curves, curviness and hours stay on the helper, but nothing is copied to the
                    // track and no difficulty is computed.
                    return;
                }

                ElevationMax = track.TrackPoints
                    .Where(p => p.Elevation.HasValue)
                    .Select(p => p.Elevation.Value)
                    .Max();

                // Null values become 0 so that the difficulty formula always receives numbers.
                double time = TotalHours ?? 0;
                double dist = TotalDistance ?? 0;
                double curvesTotal = CurvesTotal ?? 0;
                double curviness = Curviness ?? 0;
                double maxElevation = ElevationMax ?? 0;
                double elevationDeltaTotal = ElevationDeltaTotal ?? 0;

                Difficulty = DifficultyLevel.CalculateDifficulty(time, dist, curvesTotal, curviness, maxElevation, elevationDeltaTotal);
                DifficultyDisplayText = DifficultyLevel.GetDisplayText(Difficulty.Value);

                // Top Speed
                if (!track.TopSpeed.HasValue || !track.AverageSpeed.HasValue)
                {
                    // Avoid overflow after insert into Double Column of SQLite DB
                    if (track.TrackPoints.Any(p => p.Speed is < 250))
                    {
                        // Reached only if some point has a speed below 250; the pattern `is < 250`
                        // excludes null speeds. Points at or above that bound are left out of the
                        // average, so their values are not written back.
                        TopSpeed = StatisticsHelper.GetTopSpeed(track.TrackPoints);

                        AverageSpeed = track.TrackPoints.Where(p => p.Speed is < 250)
                            .Select(p => p.Speed.Value)
                            .Average();

                        // Negative results are made positive. Multiplying null leaves it null, and
                        // the fallbacks below then handle it.
                        if (!TopSpeed.HasValue || TopSpeed < 0)
                        {
                            TopSpeed *= -1;
                        }

                        if (!AverageSpeed.HasValue || AverageSpeed < 0)
                        {
                            AverageSpeed *= -1;
                        }

                        // The average is capped so it never exceeds the top speed.
                        if (AverageSpeed > TopSpeed)
                        {
                            AverageSpeed = TopSpeed;
                        }
                    }

                    if (!TopSpeed.HasValue || !TopSpeed.IsValid())
                    {
                        // Falls back to a top speed of 100 when none could be derived or the value
                        // fails IsValid.
                        TopSpeed = 100;
                    }

                    if (!AverageSpeed.HasValue || !AverageSpeed.IsValid())
                    {
                        AverageSpeed = Properties.Settings.Default.AverageDrivingSpeed;
                    }

                    // The track's TopSpeed passed here is still the previous value, because the
                    // new one is assigned on the next line.
                    track.AverageSpeed = AverageSpeed?.Round(0, track.TopSpeed);
                    track.TopSpeed = TopSpeed?.Round(0);
                }

                ProgressInfoManager.Current.IncrementProgress("CalculateTrackMetricsCoreAsync");

                // Results are copied to the track only when the calculation reaches this point.
                // The early returns above skip it.
                track.Distance = TotalDistance;
                track.MaxElevation = ElevationMax?.Round(0);
                track.CurvesTotal = CurvesTotal;
                track.Curviness = Curviness?.Round(2);
                track.ElevationDeltaUp = ElevationDeltaUp;
                track.ElevationDeltaDown = ElevationDeltaDown;
                track.ElevationDeltaTotal = ElevationDeltaTotal;
                track.Difficulty = Difficulty;
                track.DifficultyDisplayText = DifficultyDisplayText;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller sees no failure. Track fields
                // assigned before the error keep their new values.
                Trace.WriteLine($"TrackHelper.GetTrackMetrics failed: {ex}", "Error");
            }
            finally
            {
                // Closes the window only if this call opened it, so an outer operation's progress
                // window survives.
                if(!progressInfoManagerIsOpen)
                {
                    ProgressInfoManager.Current.Close(false, "CalculateTrackMetricsCoreAsync");
                }
            }
        }


        #endregion CalculateTrackMetricsCoreAsync
        #endregion GetTrackMetrics

        #region DeadEnd

        /// <summary>
        /// Gets the dead end track points.
        /// Die Punkte, an den der Track  nicht weiterfährt.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="trackPoints">The track points.</param>
        /// <returns></returns>
        public List<GpxTrackPoint> GetDeadEndTrackPoints(MainWindow owner, List<GpxTrackPoint> trackPoints)
        {
            // A dead end needs a point with a neighbour on each side, so fewer than three points
            // yields an empty list.
            if (trackPoints == null || trackPoints.Count() < 3)
            {
                return new List<GpxTrackPoint>();
            }

            // Bearings are recalculated if even one point lacks one.
            if (trackPoints.Any(p => !p.Bearing.HasValue))
            {
                CalculateBearings(trackPoints);
            }

            // The first pass finds candidates cheaply, and the second confirms each candidate by
            // walking outward from it.
            var deadEnds = FindDeadEnds(owner, trackPoints);
            return GetDeadEndTrackPointsCore(owner, trackPoints, deadEnds);
        }

        private List<GpxTrackPoint> GetDeadEndTrackPointsCore(MainWindow owner, List<GpxTrackPoint> trackPoints, List<GpxTrackPoint> deadEnds)
        {
            var max = deadEnds.Count;
            // Dispatcher.Invoke runs the progress update synchronously on the window's UI thread,
            // so these methods can be called from a worker thread.
            owner.Dispatcher.Invoke(new Action(() => ProgressInfoManager.Current.SetMaximum(max, 0, "GetDeadEndTrackPointsCore")));
            var list = new List<GpxTrackPoint>();

            if (deadEnds != null && deadEnds.Count() == 0)
            {
                return list;
            }

            // The separation, in GetDistanceFrom units, below which the outbound and return legs
            // count as the same path.
            double minDistance = 0.5;

            var i = 1;

            foreach (var deadEnd in deadEnds)
            {
                // The i++ inside the lambda runs synchronously through Invoke, so each candidate
                // shows the next number, for example 3/7.
                owner.Dispatcher.Invoke(new Action(() => ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_ProcessingDeadEnd + " " + i++ + "/" + max, "GetDeadEndTrackPointsCore")));

                // Cancelling stops the loop, and the points collected so far are still returned.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    break;
                }

                // Matches by reference, so it finds the same object that FindDeadEnds added.
                var point = trackPoints.First(p => p == deadEnd);
                var prevPoint = trackPoints.GetPrevious(point);
                var nextPoint = trackPoints.GetNext(point);
                var isDeadEnd = true;

                // While the neighbours on both sides stay within 0.5 of each other, the track is
                // retracing itself. Both neighbours are recorded and the walk moves one step
                // further out on each side. If they are already apart at the start, the candidate
                // is kept directly.
                while (prevPoint.GetDistanceFrom(nextPoint) < minDistance)
                {
                    list.Add(prevPoint);
                    list.Add(nextPoint);

                    if (nextPoint != null)
                    {
                        // The candidate point is moved onto the outgoing neighbour's location.
                        point.SetLocation(nextPoint.GetLocation());
                    }

                    prevPoint = trackPoints.GetPrevious(prevPoint);
                    nextPoint = trackPoints.GetNext(nextPoint);

                    // The walk continues only while both legs point back toward the candidate
                    // within 5 degrees of each other. A missing neighbour or diverging bearings
                    // reject the candidate.
                    if (prevPoint != null && nextPoint != null && GetBearingDiff(prevPoint.GetBearing(point), nextPoint.GetBearing(point)) <= 5)
                    {
                        continue;
                    }

                    isDeadEnd = false;
                    break;
                }

                // The returned list mixes the confirmed dead-end points with the retraced
                // neighbour points collected during the walk.
                if (isDeadEnd)
                {
                    list.Add(point);
                }
            }

            return list;
        }

        private static List<GpxTrackPoint> FindDeadEnds(MainWindow owner, List<GpxTrackPoint> points)
        {
            var max = points.Count;
            owner.Dispatcher.Invoke(new Action(() => ProgressInfoManager.Current.SetMaximum(max, 0, "FindDeadEnds")));
            var deadEnds = new List<GpxTrackPoint>();

            // l is the previous point, v the current point and n the next point. The three
            // distances compare these three points.
            double dl = 0;
            double dv = 0;
            double dvl = 0;
            var l = points.First();
            var i = 1;

            foreach (var v in points.Skip(1))
            {
                owner.Dispatcher.Invoke(new Action(() => ProgressInfoManager.Current.ReportProgress(Properties.Resources.Progress_DetectingDeadEnds + " " + i++ + "/" + max, "FindDeadEnds")));

                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    break;
                }

                // When v has no successor, the comparison is skipped.
                var n = points.GetNext(v);
                if (n is not null)
                {
                    dl = n.GetDistanceFrom(l);
                    dv = v.GetDistanceFrom(n);
                    dvl = v.GetDistanceFrom(l);

                    // A candidate is a point whose neighbours are closer to each other than either
                    // is to it, meaning the track goes out and comes back. For example, with l and
                    // n 0.2 apart and v 3 away from each, v is flagged.
                    if (dl < dv && dl < dvl)
                    {
                        // Probable: dead end
                        deadEnds.Add(v);
                    }
                }

                // Advances the previous point even when v is flagged, so the triples overlap by
                // two points.
                l = v;
            }

            return deadEnds;
        }

        private void CalculateBearings(List<GpxTrackPoint> points)
        {
            // Returns if there are fewer than three points or every point already has a bearing.
            if (points == null || points.Count < 3 || points.Count(p => !p.Bearing.HasValue) == 0)
            {
                return;
            }

            var p0 = points.First();

            // Each bearing is taken relative to the first point, not to the point before it.
            foreach (var p1 in points.Skip(1))
            {
                p1.Bearing = p1.GetBearing(p0);
            }

            // The first point copies the second point's bearing, since it has no other point of
            // its own to refer to.
            points[0].Bearing = points[1].Bearing;
        }

        private List<DeadEndPoint> TryGetFirstNotMatchingPoint(List<GpxPoint> a, List<GpxPoint> b)
        {
            List<DeadEndPoint> list = new();
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                if (a[i].GetDistanceFrom(b[i]) < 1.0)
                {
                    var obj = new DeadEndPoint(a[i], b[i]);
                    list.Add(obj);
                    if (list.Select(m => m.Distance).Max() > 3.0)
                    {
                        break;
                    }
                }
            }

            return list;
        }

        private static double GetBearingDiff(double beraingA, double bearingB)
        {
            // Gives the smallest angle between two bearings, in the range 0 to 180. For example,
            // 350 and 10: 340 % 360 = 340, 180 − 340 = −160, whose absolute value is 160, so the
            // result is 180 − 160 = 20.
            return 180 - Math.Abs(180 - Math.Abs(beraingA - bearingB) % 360);
        }

        private static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        #endregion DeadEnd
    }
}
