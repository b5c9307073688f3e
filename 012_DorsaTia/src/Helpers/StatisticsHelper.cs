using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Outlier filtering for track analysis values (Tukey's fences: values more than 1.5
    /// interquartile ranges outside the first or third quartile are outliers).
    /// </summary>
    public static class StatisticsHelper
    {
        /// <summary>
        /// Returns the values without their outliers, in their original order. Lists of fewer than
        /// four values are returned as they are.
        /// </summary>
        public static List<double> GetOutLiers(List<double> values)
        {
            if (values == null || values.Count < 4)
            {
                return values == null ? new List<double>() : new List<double>(values);
            }

            var sorted = values.OrderBy(v => v).ToList();
            double q1 = Quantile(sorted, 0.25);
            double q3 = Quantile(sorted, 0.75);
            double fence = 1.5 * (q3 - q1);
            double lower = q1 - fence;
            double upper = q3 + fence;
            return values.Where(v => v >= lower && v <= upper).ToList();
        }

        /// <summary>
        /// The highest speed that is not an outlier among the points' speeds; 0 when no point has
        /// a speed.
        /// </summary>
        public static double GetTopSpeed(IEnumerable<GpxTrackPoint> trackPoints)
        {
            var speeds = trackPoints?.Where(p => p.Speed.HasValue).Select(p => (double)p.Speed.Value).ToList() ?? new List<double>();
            var valid = GetOutLiers(speeds);
            return valid.Count > 0 ? valid.Max() : 0d;
        }

        /// <summary>Linear interpolation between the closest ranks of a sorted list.</summary>
        private static double Quantile(List<double> sorted, double p)
        {
            double position = (sorted.Count - 1) * p;
            int lowerIndex = (int)Math.Floor(position);
            int upperIndex = Math.Min(lowerIndex + 1, sorted.Count - 1);
            return sorted[lowerIndex] + (sorted[upperIndex] - sorted[lowerIndex]) * (position - lowerIndex);
        }
    }
}
