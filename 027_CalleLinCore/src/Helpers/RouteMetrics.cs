using CalleLin.Core.Models;
using System;
using System.Collections.Generic;

namespace CalleLin.Core.Helpers
{
    /// <summary>
    /// Curviness: the route is re-sampled at a fixed 25 m step, and for every
    /// vertex the change of direction — bearing of the pair `vertex-2 -> vertex`
    /// versus `vertex -> vertex+2` — is classified into a severity weight
    /// (0 = negligible, 1 = the strongest, &gt; 90° corner). The curviness is
    /// derived from the weight sum per route length. Elevation is ignored.
    /// </summary>
    public static class RouteMetrics
    {
        /// <summary>Re-sampling step [m].</summary>
        private const double ResampleStepM = 25.0;

        /// <summary>Offset of the neighbouring vertices, measured in re-sampling steps.</summary>
        private const int WindowPoints = 2;

        /// <summary>Smallest angle between two bearings, between 0 and 180 degrees.</summary>
        public static double BearingDiff(double a, double b)
        {
            // Wraps across north, e.g. 350° against 10° gives 20°.
            return 180.0 - Math.Abs(180.0 - Math.Abs(a - b) % 360.0);
        }

        /// <summary>
        /// Returns the curviness sum s1 and the curviness scale cScale1 (ten times
        /// s1 per route kilometre, capped at 100).
        /// </summary>
        public static (double S1, double CScale1) CalcCurves(IReadOnlyList<GeoLocation> pts)
        {
            // At least three points are needed for any change of direction.
            if (pts.Count < 3)
                return (0.0, 0.0);

            double length = TotalLengthMeters(pts) / 1000.0;   // [km]
            if (length <= 0)
                return (0.0, 0.0);

            var samples = Resample(pts, ResampleStepM);

            // With a window of two on each side, five samples are the fewest that leave one vertex
            // to score.
            if (samples.Count < 5)
                return (0.0, 0.0);

            double s1 = 0.0;
            // Each vertex compares the bearing over 50 m before it with the bearing over 50 m
            // after it, so the first and last two samples are not scored.
            for (int i = WindowPoints; i < samples.Count - WindowPoints; i++)
            {
                double slope1 = samples[i - WindowPoints].BearingTo(samples[i]);
                double slope2 = samples[i].BearingTo(samples[i + WindowPoints]);
                s1 += Weight(BearingDiff(slope1, slope2));
            }

            // E.g. s1 = 3 on a 6 km route gives 5; anything from 10 weight per kilometre up is
            // capped at 100.
            double cScale1 = Math.Min(100.0, 10.0 * s1 / length);
            return (s1, cScale1);
        }

        /// <summary>Severity weight of a direction change.</summary>
        private static double Weight(double bearingDiff)
        {
            // Turns up to 22.5° count nothing; exactly 180°, a full reversal, also returns 0.
            if (bearingDiff > 22.5)
            {
                if (bearingDiff <= 25)
                    return 0.1;
                if (bearingDiff <= 45)
                    return 0.3;
                if (bearingDiff <= 90)
                    return 0.75;
                if (bearingDiff < 180)
                    return 1;
            }
            return 0;
        }

        /// <summary>Route length in metres, the sum of all segment lengths.</summary>
        public static double TotalLengthMeters(IReadOnlyList<GeoLocation> pts)
        {
            double length = 0.0;
            for (int i = 1; i < pts.Count; i++)
                length += pts[i - 1].DistanceTo(pts[i]);
            return length;
        }

        /// <summary>
        /// Re-samples the route at a fixed step: starts at the first point and
        /// keeps appending the point lying <paramref name="stepMeters"/> further
        /// along the route, carrying the remaining distance of one segment over into
        /// the next. The final route point is kept, so the route never gets truncated.
        /// </summary>
        internal static List<GeoLocation> Resample(IReadOnlyList<GeoLocation> pts, double stepMeters)
        {
            var result = new List<GeoLocation> { pts[0] };
            // toNav is the distance still to go to the next sample, carried across segments.
            double toNav = stepMeters;

            for (int i = 1; i < pts.Count; i++)
            {
                GeoLocation p1 = pts[i - 1];
                GeoLocation p2 = pts[i];
                double routeSection = p1.DistanceTo(p2);
                // Repeated points would divide by zero below, so they are skipped.
                if (routeSection <= 0)
                    continue;

                double remaining = 0.0;
                // remaining is the distance already used from p1 within this segment.
                while (toNav <= routeSection - remaining)
                {
                    remaining += toNav;
                    double f = remaining / routeSection;
                    // Interpolates linearly in degrees, which is close to the path only for short
                    // segments.
                    result.Add(new GeoLocation(
                        p1.Latitude + (p2.Latitude - p1.Latitude) * f,
                        p1.Longitude + (p2.Longitude - p1.Longitude) * f));
                    toNav = stepMeters;
                }
                // E.g. a 60 m segment with 25 m steps places samples at 25 and 50 m, and 15 m is
                // still needed in the next segment.
                toNav -= routeSection - remaining;
            }

            var last = pts[pts.Count - 1];
            // The end point is added unless a sample already lies within 0.5 m of it.
            if (result[result.Count - 1].DistanceTo(last) > 0.5)
                result.Add(last);

            return result;
        }

        /// <summary>Average rally speed in km/h by curviness class.</summary>
        public static double AverageSpeedFromCurviness(double curviness)
        {
            // Lower bounds are inclusive upward, e.g. 15 gives 50 km/h; the result is never below
            // 30.
            if (curviness < 5)
                return 60;
            if (curviness < 15)
                return 55;
            if (curviness < 25)
                return 50;
            if (curviness < 35)
                return 45;
            if (curviness < 45)
                return 40;
            if (curviness < 60)
                return 35;

            return 30;
        }
    }
}
