using System;
using System.Collections.Generic;

namespace DorsaTia.MapRendering
{
    /// <summary>
    /// Douglas-Peucker simplification of polylines with the tolerance in metres, measured in a
    /// local equirectangular projection around the line's first point.
    /// </summary>
    public static class PolylineSimplifier
    {
        private const double MetersPerDegreeLatitude = 111320d;

        /// <summary>
        /// Keeps the first and last point and every point that lies farther than the tolerance
        /// from the simplified line. Fewer than three points or a tolerance of zero or less give
        /// an unchanged copy.
        /// </summary>
        public static List<GeoPoint> Simplify(IReadOnlyList<GeoPoint> points, double toleranceMeters)
        {
            if (points == null)
            {
                return new List<GeoPoint>();
            }

            if (points.Count < 3 || toleranceMeters <= 0)
            {
                return new List<GeoPoint>(points);
            }

            double metersPerDegreeLongitude = MetersPerDegreeLatitude * Math.Cos(points[0].Latitude * Math.PI / 180d);
            var keep = new bool[points.Count];
            keep[0] = true;
            keep[points.Count - 1] = true;

            var stack = new Stack<(int First, int Last)>();
            stack.Push((0, points.Count - 1));
            while (stack.Count > 0)
            {
                var (first, last) = stack.Pop();
                double maxDistance = 0;
                int maxIndex = -1;
                for (int i = first + 1; i < last; i++)
                {
                    double distance = DistanceToSegment(points[i], points[first], points[last], metersPerDegreeLongitude);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        maxIndex = i;
                    }
                }

                if (maxIndex >= 0 && maxDistance > toleranceMeters)
                {
                    keep[maxIndex] = true;
                    stack.Push((first, maxIndex));
                    stack.Push((maxIndex, last));
                }
            }

            var result = new List<GeoPoint>();
            for (int i = 0; i < points.Count; i++)
            {
                if (keep[i])
                {
                    result.Add(points[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Simplifies with a growing tolerance (starting at the given one, at least 1 m, doubled
        /// each round) until at most maxPoints remain; if that does not get there, evenly spaced
        /// points with both ends are taken.
        /// </summary>
        public static List<GeoPoint> SimplifyToMaxPoints(IReadOnlyList<GeoPoint> points, int maxPoints, double toleranceMeters)
        {
            if (points == null)
            {
                return new List<GeoPoint>();
            }

            if (maxPoints <= 0 || points.Count <= maxPoints)
            {
                return new List<GeoPoint>(points);
            }

            double tolerance = Math.Max(1d, toleranceMeters);
            for (int round = 0; round < 32; round++)
            {
                List<GeoPoint> simplified = Simplify(points, tolerance);
                if (simplified.Count <= maxPoints)
                {
                    return simplified;
                }

                tolerance *= 2d;
            }

            var sampled = new List<GeoPoint>();
            if (maxPoints == 1)
            {
                sampled.Add(points[0]);
                return sampled;
            }

            double step = (points.Count - 1) / (double)(maxPoints - 1);
            for (int i = 0; i < maxPoints; i++)
            {
                sampled.Add(points[(int)Math.Round(i * step)]);
            }

            return sampled;
        }

        private static double DistanceToSegment(GeoPoint p, GeoPoint a, GeoPoint b, double metersPerDegreeLongitude)
        {
            double px = p.Longitude * metersPerDegreeLongitude, py = p.Latitude * MetersPerDegreeLatitude;
            double ax = a.Longitude * metersPerDegreeLongitude, ay = a.Latitude * MetersPerDegreeLatitude;
            double bx = b.Longitude * metersPerDegreeLongitude, by = b.Latitude * MetersPerDegreeLatitude;
            double dx = bx - ax, dy = by - ay;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared > 0 ? Math.Max(0, Math.Min(1, ((px - ax) * dx + (py - ay) * dy) / lengthSquared)) : 0;
            double ex = px - (ax + t * dx), ey = py - (ay + t * dy);
            return Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
