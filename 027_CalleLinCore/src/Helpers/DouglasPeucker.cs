using CalleLin.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleLin.Core.Helpers
{
    /// <summary>
    /// Implementierung des Douglas-Peucker-Algorithmus zur Vereinfachung von Routen.
    /// </summary>
    public static class DouglasPeucker
    {
        /// <summary>
        /// Vereinfacht die Route, erster und letzter Punkt bleiben immer erhalten.
        /// </summary>
        /// <param name="points">Die Liste der GeoLocation-Punkte.</param>
        /// <param name="toleranceMeters">Die maximale Abweichung in Metern.</param>
        /// <returns>Die Liste der reduzierten Punkte.</returns>

        public static List<GeoLocation> Simplify(IReadOnlyList<GeoLocation> points, double toleranceMeters)
        {
            // With fewer than three points there is nothing between the ends to drop, so a copy is
            // returned as is.
            if (points.Count < 3)
                return points.ToList();

            var keep = new bool[points.Count];
            // The ends are marked up front because Reduce only ever marks interior points.
            keep[0] = keep[points.Count - 1] = true;

            Reduce(points, 0, points.Count - 1, toleranceMeters, keep);

            return points.Where((_, i) => keep[i]).ToList();
        }

        private static void Reduce(
            IReadOnlyList<GeoLocation> points,
            int first, int last,
            double tolerance,
            bool[] keep)
        {
            // Adjacent indices leave no interior point to test.
            if (last <= first + 1) return;

            double maxDist = 0;
            int maxIdx = first;

            for (int i = first + 1; i < last; i++)
            {
                double d = PerpendicularDistance(points[i], points[first], points[last]);
                if (d > maxDist) { maxDist = d; maxIdx = i; }
            }

            // Only the farthest point is kept, and both halves are searched again with it as a
            // shared endpoint. Recursion depth can reach the point count on long routes.
            if (maxDist > tolerance && maxIdx > first)
            {
                keep[maxIdx] = true;
                Reduce(points, first, maxIdx, tolerance, keep);
                Reduce(points, maxIdx, last, tolerance, keep);
            }
        }

        /// <summary>
        /// Berechnet den senkrechten Abstand eines Punkts zur Linie.
        /// </summary>
        private static double PerpendicularDistance(GeoLocation point, GeoLocation lineStart, GeoLocation lineEnd)
        {
            // Streckenlänge im Meter
            double baseDistance = lineStart.DistanceTo(point);
            double portionDistance = lineStart.DistanceTo(lineEnd);

            // When start and end nearly coincide the triangle degenerates, so the plain distance
            // to the start is used.
            if (portionDistance < 0.001)
                return baseDistance;

            // Abstand vom Linienende zum Punkt
            double defaultDistance = lineEnd.DistanceTo(point);
            double semi = (baseDistance + portionDistance + defaultDistance) / 2; // Halbumfang des Dreiecks

            // Heron's formula; Math.Max guards against a slightly negative product from rounding
            // in nearly flat triangles.
            double distance = Math.Sqrt(
                Math.Max(0,
                    semi * (semi - baseDistance)
                         * (semi - portionDistance)
                         * (semi - defaultDistance)));

            // The height is twice the area over the base, e.g. area 50 m² and base 20 m give 5 m.
            return (2 * distance) / portionDistance;
        }
    }
}
