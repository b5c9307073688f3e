/*
 * Derives per-point statistics for GPS track points and aggregates them into track figures: total
 * distance, top and average speed, distance per elevation or speed band, breaks and timestamp
 * checks. The constructor turns a point and its predecessor into an analysed point carrying the
 * distance from that predecessor, the cumulative distance, a speed and a validity flag. GetList
 * feeds a raw list through the constructor, drops implausible points and caps speeds. Four
 * aggregates also have overloads that take plain track points and run them through AlsGpxPunkte
 * and GetList first. GetList, CalculateDistanceAndSpeed and GenerateArtificialDistanceAndSpeed
 * write values back into the point objects they receive, so the caller's points change. Going by
 * ToString, distances are in kilometres and speeds in km/h.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;
namespace DorsaTia.Models
{
    /// <summary>
    /// This is a class to hold statistics related to a gpx track point.
    /// </summary>
    public class GpxTrackPointAnalysis : GpxTrackPoint
    {
        #region Properties
        /// <summary>
        /// Share of point pairs that may have the same timestamp despite moving before
        /// ValidateTrackpoints fails the track; with 200 points at most 10 such pairs pass.
        /// </summary>
        public const double GrenzeUnbrauchbarerZeitstempel = 0.05;

        /// <summary>
        /// Distance to the point given as previous to the constructor; it is 0 for the first point
        /// and is the value summed by the elevation and speed band methods.
        /// </summary>
        public double CalculatedDistanceFromPrevious { get; }
        public bool IsValid { get; }
        /// <summary>
        /// Position counter assigned by GetList; because points rejected after construction still
        /// use up a number, the indices in a result list can have gaps.
        /// </summary>
        public int Index { get; }

        public bool HasDistance
        {
            get
            {
                return CalculatedDistanceFromPrevious > 0;
            }
        }

        public bool HasElevation
        {
            get
            {
                if (Elevation != null)
                {
                    // Zero or negative elevations count as no elevation here, unlike
                    // GetAverageElevation, which only checks HasValue.
                    return Elevation.Value > 0;
                }
                return false;
            }
        }
        #endregion

        #region Constructor
        ///<summary>Create Gpx trackpoint with additional properties</summary>
        public GpxTrackPointAnalysis(int index, GpxPoint current, GpxPoint previous = null)
        {
            // Without a previous point, the new point is a track start: zero distance, zero speed
            // and valid by definition.
            Index = index;

            Latitude = current.Latitude;
            Longitude = current.Longitude;
            // Elevation is copied only when present, so the inherited value stays unset for points
            // without height data.
            if (current.Elevation != null)
            {
                Elevation = current.Elevation;
            }

            Time = current.Time;

            if (previous == null)
            {
                CalculatedDistanceFromPrevious = 0;
                DistanceFromStart = 0;
                Speed = 0;
                IsValid = true;
                return;
            }

            // DistanceFromStart builds on the predecessor's running total, so predecessors must
            // already have their own totals set, as GetList and CalculateDistanceAndSpeed do in
            // order.
            CalculatedDistanceFromPrevious = current.GetDistanceFrom(previous);
            DistanceFromStart = previous.DistanceFromStart + CalculatedDistanceFromPrevious;

            // A measured speed from the device takes precedence over one derived from position and
            // time.
            if (current.MeasuredSpeed != null && current.MeasuredSpeed.Value.IsValid())
            {
                Speed = current.MeasuredSpeed.Value;
            }
            else
            {
                // Without a distance or with either timestamp missing no speed can be derived, so
                // it is 0, which still fails IsValid through the distance check when the distance
                // is 0.
                if (CalculatedDistanceFromPrevious == 0 || current.Time == null || previous.Time == null)
                {
                    Speed = 0;
                }
                else
                {
                    var timeSpan = current.Time - previous.Time;
                    // Speed becomes null when the timestamps are equal or run backwards; a null
                    // speed makes the point invalid.
                    double totalMilliseconds = timeSpan?.TotalMilliseconds ?? 0;
                    // Kilometres per millisecond times 3,600,000 gives km/h, e.g. 0.05 km in
                    // 10,000 ms gives 0.05 / 10000 * 3600000 = 18.
                    Speed = totalMilliseconds > 0 ? (CalculatedDistanceFromPrevious / totalMilliseconds) * (3600000/*ms/h*/) : (double?)null;
                }
            }

            // In idealer Umgebung ist es nicht einmal notwendig auf das Tempo zu prüfen, da immer eine korrekte Reihe Zielpunkte besucht wird und somit das Tempo davon abhängig ist.
            // Da aber eine Reihe(viele) ungenaue GPS Tracks existieren oder andere Hilfsmittel wie MapMyRun APPs mit wenig GPS Genauigkeit existieren, kann es zu extremen Entfernungssprüngen kommen.
            // Da daraus ein falsches Tempo resutiert, ist es notwendig das Tempo auf valide Werte zu prüfen.
            IsValid = Speed != null && Speed.Value.IsValid() && CalculatedDistanceFromPrevious > 0.00;

        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds analysed points from the plain points first, so the input points are changed by
        /// GetList.
        /// </summary>
        public static List<GpxTrackPointAnalysis> GetOutLiers(List<GpxTrackPoint> trackPoints)
        {
            return GetOutLiers(GetList(AlsGpxPunkte(trackPoints)));
        }

        /// <summary>
        /// Returns the track points whose values lie within the ranges found by the outlier analysis.
        /// </summary>
        /// <param name="trackPoints">track points to evaluate</param>
        /// <returns>list without outliers</returns>
        public static List<GpxTrackPointAnalysis> GetOutLiers(List<GpxTrackPointAnalysis> trackPoints)
        {
            // Null or empty input is returned as it is rather than as a new list.
            if (trackPoints == null || trackPoints.Count == 0)
            {
                return trackPoints;
            }

            // Only valid points feed the statistics, but every point, including invalid ones, is
            // tested against the resulting ranges.
            var speeds = trackPoints.Where(p => p.IsValid).Select(p => p.Speed.Value).ToList();
            var speedOutliers = StatisticsHelper.GetOutLiers(speeds);

            var distances = trackPoints.Where(p => p.IsValid).Select(p => p.CalculatedDistanceFromPrevious).ToList();
            var distanceOutliers = StatisticsHelper.GetOutLiers(distances);

            var elevations = trackPoints.Where(p => p.IsValid && p.Elevation != null).Select(p => p.Elevation.Value).ToList();
            var elevationOutliers = StatisticsHelper.GetOutLiers(elevations);

            // Each range runs from the smallest to the largest value the helper returns; if the
            // helper returns nothing, both bounds are 0 and only values of exactly 0 fall inside.
            var speedMin = speedOutliers.Count > 0 ? speedOutliers.Min() : 0F;
            var speedMax = speedOutliers.Count > 0 ? speedOutliers.Max() : 0F;

            var distanceMin = distanceOutliers.Count > 0 ? distanceOutliers.Min() : 0F;
            var distanceMax = distanceOutliers.Count > 0 ? distanceOutliers.Max() : 0F;

            var elevationMin = elevationOutliers.Count > 0 ? elevationOutliers.Min() : 0F;
            var elevationMax = elevationOutliers.Count > 0 ? elevationOutliers.Max() : 0F;

            // A point is kept if speed and distance are both in range, or if its elevation alone
            // is; a null speed or elevation makes that comparison false.
            return trackPoints.Where(p => (p.Speed >= speedMin && p.Speed <= speedMax && p.CalculatedDistanceFromPrevious >= distanceMin && p.CalculatedDistanceFromPrevious <= distanceMax) || (p.Elevation >= elevationMin && p.Elevation <= elevationMax)).ToList();
        }

        /// <summary>
        /// Gets list with analysed trackpoints.
        /// </summary>
        /// <param name="gpxTrackPoints">original trackpoints from gpx file</param>
        /// <returns>list with analysed trackpoints.</returns>
        public static List<GpxTrackPointAnalysis> GetList(List<GpxPoint> gpxTrackPoints)
        {
            var result = new List<GpxTrackPointAnalysis>();

            if (gpxTrackPoints == null || gpxTrackPoints.Count == 0)
            {
                return result;
            }

            int index = 0;
            // The first point is the reference for the second and is zeroed in the caller's object
            // before being wrapped without a predecessor.
            GpxPoint previous = gpxTrackPoints.First();
            previous.Speed = 0;
            previous.DistanceFromPrevious = 0;
            previous.DistanceFromStart = 0;
            result.Add(new GpxTrackPointAnalysis(index++, previous));

            foreach (var current in gpxTrackPoints.Skip(1))
            {
                var distanceFromPrevious = current.GetDistanceFrom(previous);
                // Points with an unusable distance are not added and get no index, but they still
                // become the predecessor of the next point.
                if (!distanceFromPrevious.IsValid())
                {
                    Trace.WriteLine($"GpxTrackPointAnalysis.GetList: Punkt {index} uebersprungen - die Entfernung " +
                                    $"zum Vorgaenger ist nicht darstellbar ({distanceFromPrevious}). " +
                                    $"Wahrscheinlich stehen in der Datei unbrauchbare Koordinaten.", "Information");
                }

                if (distanceFromPrevious.IsValid())
                {
                    // Writes the running total into the caller's point so the next point can build
                    // on it via previous.DistanceFromStart.
                    current.DistanceFromStart = previous.DistanceFromStart + distanceFromPrevious;
                    var trackPoint = new GpxTrackPointAnalysis(index++, current, previous);
                    // Keeps only points that moved more than 0.001 km and whose speed lies from 0
                    // up to below 250 km/h; rejected points still advance the predecessor and the
                    // index.
                    if (trackPoint.IsValid && distanceFromPrevious.IsValid() && distanceFromPrevious > 0.001 && trackPoint.Speed != null && trackPoint.Speed.Value >= 0 && trackPoint.Speed.Value < 250)
                    {
                        result.Add(trackPoint);
                    }
                }

                previous = current;
            }

            // With a non-empty input the first point always has speed 0, so the capping below runs
            // whenever the result has points.
            if (!result.Any(p => p.Speed.HasValue))
            {
                return result;
            }

            var topSpeed = StatisticsHelper.GetTopSpeed(result);
            // Speeds above the top speed from StatisticsHelper are lowered to it, e.g. with a top
            // speed of 42 a point at 60 becomes 42.
            result.Where(p => p.Speed.HasValue && p.Speed > topSpeed).ToList().ForEach(p => p.Speed = topSpeed);
            return result;
        }

        public static List<GpxTrackPointBreak> GetBreaks(List<GpxTrackPoint> gpxTtrackPoints)
        {
            var result = new List<GpxTrackPointBreak>();
            // Tracks of fewer than three points never report breaks.
            if (gpxTtrackPoints.Count < 3)
            {
                return result;
            }

            GpxTrackPoint previous = gpxTtrackPoints.FirstOrDefault();
            foreach (var current in gpxTtrackPoints.Skip(1))
            {
                // Pairs where either point lacks a time are skipped, and previous only moves on
                // for pairs where both times exist.
                if (previous.Time != null && current.Time != null)
                {
                    if (GpxTrackPointBreak.CheckIsBreak(previous, current, 0.1, 5, 120))
                    {
                        result.Add(new GpxTrackPointBreak(previous, current));
                    }

                    previous = current;
                }
            }

            return result;
        }

        public static double GetMaxElevation(List<GpxTrackPointAnalysis> trackPoints)
        {
            // Only valid points with an elevation count; without any, 0 is returned, though a
            // track whose highest value is negative returns that negative value.
            if (trackPoints == null || trackPoints.Count == 0 || !trackPoints.Any(p => p.IsValid && p.Elevation.HasValue))
            {
                return 0;
            }

            return trackPoints.Where(p => p.IsValid && p.Elevation.HasValue).Select(p => p.Elevation.Value).Max();
        }

        public static KeyValuePair<double, double> GetDistanceByElevationRange(double lower, double upper, List<GpxTrackPointAnalysis> trackPoints)
        {
            // Sums the step distances of points whose elevation lies above lower and up to upper,
            // so bands that meet at a bound do not count a point twice.
            var distance = trackPoints.Where(p => p.Elevation > lower && p.Elevation <= upper).Sum(p => p.CalculatedDistanceFromPrevious);
            // A band with any distance below 1 is raised to 1 so that the integer truncation below
            // does not show it as empty; e.g. 0.4 becomes 1 and 2.7 becomes 2.
            if (distance > 0 && distance < 1)
            {
                distance = 1;
            }

            distance = double.IsNaN(distance) ? 0 : distance;

            distance = Math.Max(0, distance);
            // The key is the band's upper bound and both key and value are truncated toward zero.
            return new KeyValuePair<double, double>((int)upper, (int)distance);
        }

        public static double GetTotalDistance(List<GpxTrackPoint> trackpoints)
        {
            return GetTotalDistance(GetList(AlsGpxPunkte(trackpoints)));
        }

        /// <summary>
        /// Distances are recomputed from coordinates instead of reusing
        /// CalculatedDistanceFromPrevious.
        /// </summary>
        public static double GetTotalDistance(List<GpxTrackPointAnalysis> trackpoints)
        {
            double result = 0;

            if (trackpoints == null || trackpoints.Count <= 1)
            {
                return result;
            }

            GpxTrackPointAnalysis previous = trackpoints.First();

            foreach (var current in trackpoints.Skip(1))
            {
                // Points without a time are skipped and previous stays where it is.
                if (current.Time != null && previous.Time != null)
                {
                    double distance = current.GetDistanceFrom(previous);
                    // previous only advances when the point moved, so a series of stationary
                    // points is measured from the last point that moved; e.g. with A, B at A's
                    // spot, then C, the sum is the distance from A to C.
                    if (distance > 0)
                    {
                        result += distance;
                        previous = current;
                    }
                }
            }

            return result;
        }

        public static double GetAverageElevation(List<GpxTrackPointAnalysis> trackpoints)
        {
            double result = 0;

            if (trackpoints == null || trackpoints.Count <= 1)
            {
                return result;
            }

            // A single point without elevation makes the whole average 0.
            if (trackpoints.Any(p => !p.Elevation.HasValue))
            {
                return 0;
            }

            GpxTrackPointAnalysis previous = trackpoints.First();
            result += previous.Elevation.Value;
            int count = 1;

            foreach (var current in trackpoints.Skip(1))
            {
                // A point whose own or predecessor's time is missing is not added but becomes the
                // new predecessor.
                if (current.Time == null || previous.Time == null)
                {
                    previous = current;
                    continue;
                }

                var timeSpan = current.Time.Value - previous.Time.Value;
                double totalHours = timeSpan.TotalHours;

                double distance = current.GetDistanceFrom(previous);
                // A point counts only if it moved and its time is later than the predecessor's;
                // e.g. elevations 100, 110, 120 with the second at the first's time give (100 +
                // 120) / 2 = 110.
                if (totalHours > 0 && distance > 0)
                {
                    result += current.Elevation.Value;
                    count++;
                    previous = current;
                }
            }

            // The sum covers the first point and the points that moved in positive time, and the
            // divisor counts exactly those points, so skipped points do not affect the average.
            return result / count;
        }

        public static double GetAverageSpeed(List<GpxTrackPoint> trackpoints)
        {
            return GetAverageSpeed(GetList(AlsGpxPunkte(trackpoints)));
        }

        public static double GetAverageSpeed(List<GpxTrackPointAnalysis> trackpoints)
        {
            // The plain arithmetic mean of the valid speeds, not weighted by distance or time; a
            // null list or no valid speed gives 0.
            var validSpeeds = (trackpoints == null ? new List<double>() : trackpoints.Where(p => p.Speed.IsValid()).Select(p => p.Speed.Value).ToList());
            if (validSpeeds.Count <= 0)
            {
                return 0;
            }

            return validSpeeds.Average();
        }

        public static double GetTopSpeed(List<GpxTrackPoint> trackPoints)
        {
            return GetTopSpeed(GetList(AlsGpxPunkte(trackPoints)));
        }

        /// <summary>
        /// Cast reuses the same objects, so later changes by GetList show up in the caller's list;
        /// a null list becomes an empty one.
        /// </summary>
        private static List<GpxPoint> AlsGpxPunkte(List<GpxTrackPoint> trackPoints)
        {
            return trackPoints != null ? trackPoints.Cast<GpxPoint>().ToList() : new List<GpxPoint>();
        }

        /// <summary>
        /// calculate top speed from track points
        /// </summary>
        /// <param name="trackPoints">calculate top speed from track points</param>
        /// <returns>top speed</returns>
        public static double GetTopSpeed(List<GpxTrackPointAnalysis> trackPoints)
        {
            // Lists of two points or fewer always give 0.
            if (trackPoints == null || trackPoints.Count <= 2)
            {
                return 0;
            }

            List<double> speeds = trackPoints.Where(p => p.Speed.IsValid()).Select(p => p.Speed.Value).ToList();
            if (speeds.Count == 0)
            {
                return 0;
            }

            // E.g. speeds 10, 12 and 14 average 12, and 14 is below 36, so 14 is returned; speeds
            // 0, 0, 0, 0 and 100 average 20, and 100 is not below 60, so the outlier path is used.
            var average = speeds.Average();
            var max = speeds.Max();
            // If the maximum is below three times the average it is taken as plausible. Otherwise
            // the highest speed that is not an outlier is returned.
            if (max < average * 3)
            {
                return max;
            }

            var topSpeeds = speeds.OrderByDescending(s => s).ToList();
            return CalculateValidMaxValue(topSpeeds);
        }

        /// <summary>
        /// Calculates the max valid speed from GPS-Tracks where some entries could be invalid.
        /// </summary>
        /// <param name="values">The speed values.</param>
        /// <returns>The max valid speed.</returns>
        private static double CalculateValidMaxValue(List<double> values)
        {
            // Enumerable.Max throws InvalidOperationException if the helper returns an empty list,
            // so this depends on the helper returning at least one value for a non-empty input.
            var speedOutliers = StatisticsHelper.GetOutLiers(values);
            return speedOutliers.Max();
        }

        public static KeyValuePair<double, double> GetDistanceBySpeedRange(double lower, double upper, double maxSpeed, List<GpxTrackPointAnalysis> trackPoints)
        {
            // Both bounds are raised by 1 percent, so for lower 10 and upper 20 speeds above 10.1
            // up to 20.2 count; maxSpeed cuts off anything faster, and null speeds never match.
            double distance = trackPoints.Where(p => p.Speed > (lower * 1.01) && p.Speed <= (upper * 1.01) && p.Speed <= maxSpeed).Select(p => p.CalculatedDistanceFromPrevious).Sum();
            // As with elevation bands, any distance below 1 is lifted to 1, then the total is
            // rounded half away from zero, so 2.5 becomes 3.
            if (distance > 0 && distance < 1)
            {
                distance = 1;
            }

            return new KeyValuePair<double, double>((int)upper, Convert.ToInt32(Math.Round(distance, MidpointRounding.AwayFromZero)));
        }

        public override string ToString()
        {
            // Step distance is shown in metres by scaling kilometres by 1000; null speed or
            // elevation prints as empty text.
            return string.Format("Speed: {0:0.##} km/h  Start: {1:0.###} km  Previous: {2:0.###} m  Elevation: {3:0.###} m", Speed, DistanceFromStart, CalculatedDistanceFromPrevious * 1000, Elevation);
        }

        /// <summary>
        /// Validates the timestamps of the trackpoints. Returns null without trackpoints, false if a timestamp is missing,
        /// otherwise whether the share of points with the same time despite a distance stays within the limit.
        /// </summary>
        public static bool? ValidateTrackpoints(List<GpxTrackPoint> trackpoints)
        {
            if (trackpoints == null || !trackpoints.Any())
            {
                return null;
            }

            // A single missing timestamp fails the whole track before any counting.
            if (trackpoints.Any(p => !p.Time.HasValue))
            {
                return false;
            }

            int count = ZaehleGleicheZeitTrotzStrecke(trackpoints);

            // The limit is a fraction of all points, e.g. 3 offending pairs among 50 points exceed
            // 2.5 and the track fails.
            var countValid = count <= trackpoints.Count * GrenzeUnbrauchbarerZeitstempel;

            return countValid;
        }

        public static int ZaehleGleicheZeitTrotzStrecke(List<GpxTrackPoint> trackpoints)
        {
            if (trackpoints == null || trackpoints.Count < 2)
                return 0;

            int count = 0;
            var previous = trackpoints.First();
            // Each visited point is compared with the one visited before it, starting from the
            // first point.
            foreach (var current in trackpoints.SkipFirst())
            {
                if (current.Time.HasValue && previous.Time.HasValue)
                {
                    var timeSpan = current.Time.Value - previous.Time.Value;
                    // Only exactly equal times count, and only when the points are more than 0.001
                    // km apart, i.e. movement with no elapsed time.
                    var result = timeSpan.TotalMilliseconds == 0;
                    var distance = current.GetDistanceFrom(previous);
                    if (result && distance > 0.001)
                    {
                        count++;
                    }
                }

                previous = current;
            }

            return count;
        }

        /// <summary>
        /// Writes a trace only when at least one such pair exists; it does not change any point.
        /// </summary>
        private static void MeldeGleicheZeitTrotzStrecke(string herkunft, List<GpxTrackPoint> trackpoints)
        {
            int anzahl = ZaehleGleicheZeitTrotzStrecke(trackpoints);
            if (anzahl == 0)
            {
                return;
            }

            Trace.WriteLine($"{herkunft}: {anzahl} von {trackpoints.Count} Trackpunkten teilen sich einen " +
                            $"Zeitstempel mit ihrem Vorgaenger, liegen aber weiter als einen Meter auseinander. " +
                            $"Fuer sie laesst sich aus der Zeit kein Tempo bilden - das ist bei Geraeten mit " +
                            $"sekundengenauem Zeitstempel normal.", "Information");
        }

        /// <summary>
        /// Calculates the distances and speed for each trackpoint. 
        /// If the track has timestamps calculate distance and speed, otherwise only distance.
        /// </summary>
        /// <param name="trackpoints"></param>
        public static void CalculateDistanceAndSpeed(List<GpxTrackPoint> trackpoints)
        {
            if (trackpoints == null || !trackpoints.Any())
            {
                return;
            }

            // Without any timestamp and without any valid measured speed no speed can be found, so
            // every speed is set to null and distances are not computed.
            if (!trackpoints.Any(p => p.Time.HasValue))
            {
                if (!trackpoints.Any(p => p.MeasuredSpeed.IsValid()))
                {
                    trackpoints.ForEach(p => p.Speed = null);
                    return;
                }
            }

            // first trackpoint has 0 speed and distance
            GpxTrackPoint previous = trackpoints.First();
            previous.Speed = 0;
            previous.DistanceFromStart = 0;
            previous.DistanceFromPrevious = 0;

            foreach (var current in trackpoints.SkipFirst())
            {
                var distanceFromPrevious = current.GetDistanceFrom(previous);
                current.DistanceFromPrevious = distanceFromPrevious;
                current.DistanceFromStart = previous.DistanceFromStart + distanceFromPrevious;

                // A valid measured speed wins and is rounded to two decimals; such points do not
                // need a timestamp.
                if (current.MeasuredSpeed.IsValid())
                {
                    current.Speed = Math.Round(current.MeasuredSpeed.Value, 2);
                    previous = current;
                    continue;
                }

                // Movements of 0.001 km or less inherit the previous speed, so GPS jitter at a
                // standstill neither reads 0 nor spikes.
                if (distanceFromPrevious <= 0.001)
                {
                    current.Speed = previous.Speed;
                    previous = current;
                    continue;
                }

                var seconds = current.Time != null && previous.Time != null ? (current.Time.Value - previous.Time.Value).TotalSeconds : 0;
                // Missing, equal or backward timestamps also inherit the previous speed.
                if (seconds <= 0)
                {
                    current.Speed = previous.Speed;
                    previous = current;
                    continue;
                }

                // Kilometres per second times 3600 gives km/h, e.g. 0.1 km in 20 s gives 18.
                var pointSpeed = Math.Round((distanceFromPrevious / seconds) * 3600, 2);
                if (pointSpeed.IsValid())
                {
                    current.Speed = pointSpeed >= 0 ? pointSpeed : 0;
                    previous = current;
                    continue;
                }

                // A result that fails IsValid falls back to the previous speed as well.
                current.Speed = previous.Speed;
                previous = current;
            }

            // Equal-time pairs are only reported here; their speeds were already filled by the
            // fallback above.
            MeldeGleicheZeitTrotzStrecke("GpxTrackPointAnalysis.CalculateDistanceAndSpeed", trackpoints);
        }

        public static void GenerateArtificialDistanceAndSpeed(List<GpxTrackPoint> trackpoints)
        {
            if (trackpoints == null || !trackpoints.Any())
            {
                return;
            }

            // first trackpoint has 0 speed and distance
            GpxTrackPoint previous = trackpoints.First();
            previous.Speed = 0;
            // Replaces any existing time with the next full hour of today, e.g. 15:00 at 14:37;
            // from 23:00 on, this rolls over to midnight of the next day.
            previous.Time = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
            previous.DistanceFromStart = 0;
            previous.DistanceFromPrevious = 0;

            foreach (var current in trackpoints.SkipFirst())
            {
                var distanceFromPrevious = current.GetDistanceFrom(previous);
                current.DistanceFromPrevious = distanceFromPrevious;
                current.DistanceFromStart = previous.DistanceFromStart + distanceFromPrevious;

                // All generated points move at a fixed 50 km/h, so each time gap follows from
                // distance alone.
                const double speed = 50.00;
                current.Speed = speed;

                var hours = distanceFromPrevious / speed;
                // 2 km at 50 km/h adds 0.04 h, i.e. 2.4 minutes; a zero distance repeats the
                // previous time.
                current.Time = previous.Time.Value.AddHours(hours);

                previous = current;
            }

            // Generated pairs with zero distance share a time but do not count, because only pairs
            // more than 0.001 km apart are reported.
            MeldeGleicheZeitTrotzStrecke("GpxTrackPointAnalysis.GenerateArtificialDistanceAndSpeed", trackpoints);
        }
        #endregion
    }
}
