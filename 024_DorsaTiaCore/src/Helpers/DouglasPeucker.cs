/*
 * Thins a path of GeoLocation points with the Douglas-Peucker method. Simplify marks the two end
 * points in a shared keep array. Reduce then recurses over index ranges and marks each point that
 * lies farther than the tolerance from the chord of its range. PerpendicularDistance gives that
 * distance from three point-to-point distances. The kept points come back in their original order.
 */
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

/// <summary>Vereinfacht einen Pfad nach Douglas-Peucker: Punkte, deren Abstand zur Verbindung
/// der umgebenden Stuetzpunkte die Toleranz nicht ueberschreitet, entfallen. Erster und letzter
/// Punkt bleiben immer erhalten.</summary>
public static class DouglasPeucker
{
    /// <summary>
    /// Fewer than three points are returned as an unchanged copy. Otherwise the Where filter keeps
    /// only marked indices, so order is preserved.
    /// </summary>
    public static List<GeoLocation> Simplify(IReadOnlyList<GeoLocation> points, double toleranceMeters)
    {
        if (points.Count < 3)
        {
            return points.ToList();
        }

        var keep = new bool[points.Count];
        keep[0] = true;
        keep[points.Count - 1] = true;
        Reduce(points, 0, points.Count - 1, toleranceMeters, keep);

        return points.Where((_, i) => keep[i]).ToList();
    }

    private static void Reduce(
        IReadOnlyList<GeoLocation> points,
        int first,
        int last,
        double tolerance,
        bool[] keep)
    {
        // A range of two neighbours has no interior points, which ends the recursion.
        if (last <= first + 1)
        {
            return;
        }

        var maxDist = 0.0;
        var index = first;

        for (var i = first + 1; i < last; i++)
        {
            var dist = PerpendicularDistance(points[i], points[first], points[last]);
            if (dist > maxDist)
            {
                maxDist = dist;
                index = i;
            }
        }

        // The index guard matters when the tolerance is negative and every distance is zero. Then
        // index stays at first, and Reduce(first, last) would call itself forever.
        if (maxDist > tolerance && index > first)
        {
            keep[index] = true;
            Reduce(points, first, index, tolerance, keep);
            Reduce(points, index, last, tolerance, keep);
        }
    }

    private static double PerpendicularDistance(
        GeoLocation point,
        GeoLocation lineStart,
        GeoLocation lineEnd)
    {
        // Triangulated distance as a cheap approximation
        var a = lineStart.DistanceTo(point);
        var b = lineStart.DistanceTo(lineEnd);
        var c = lineEnd.DistanceTo(point);

        if (b < 0.001)
        {
            return a;
        }

        // Heron's formula gives the triangle area, and its height over base b is 2·area/b. For
        // a=3, b=4, c=5: s=6, area=6, height=3. Math.Max keeps rounding noise on near-collinear
        // points from producing NaN.
        var s = (a + b + c) / 2;
        var area = Math.Sqrt(Math.Max(0, s * (s - a) * (s - b) * (s - c)));
        return (2 * area) / b;
    }
}
