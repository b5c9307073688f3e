using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// Detects "double driving": stretches where the same roadbed (or a road just beside it) is
/// driven twice along one route, e.g. a retrace or a U-turn.
///
/// Geometric and computed client-side:
/// <list type="bullet">
/// <item>The route is copied into a local projection and re-sampled at a constant step, each
/// piece keeping its travel direction.</item>
/// <item>A piece is a double-driving candidate when an earlier piece of the same route (at least
/// <see cref="AllanexDoubleDrivingOptions.MinArcSeparationMeters"/> back along the route) lies
/// within <see cref="AllanexDoubleDrivingOptions.MaxPairDistanceMeters"/> and runs collinearly
/// with it, in either sense. The nearest such partner decides the partner arc and whether the
/// second pass runs the opposite way.</item>
/// <item>Consecutive candidates are clustered under a gap of <see
/// cref="AllanexDoubleDrivingOptions.MaxClusterGapMeters"/> + 2 steps; clusters shorter than
/// <see cref="AllanexDoubleDrivingOptions.MinEventLengthMeters"/> are dropped, and each event
/// carries the arc interval of the partner pass that covers it.</item>
/// </list>
/// </summary>
public static class AllanexDoubleDrivingDetector
{
    // Equirectangular projection around the route's middle point, in metres.
    private readonly record struct Projection(double Lat0, double Lon0, double CosRef)
    {
        public const double MetersPerDegree = 111_194.92664455874;

        public static Projection For(IReadOnlyList<GeoLocation> polyline)
        {
            // The projection is centred on the middle vertex, so distortion grows toward the ends
            // of long routes. Distances are meant only for comparisons between nearby pieces.
            var mid = polyline[polyline.Count / 2];
            return new Projection(mid.Latitude, mid.Longitude, Math.Cos(mid.Latitude * Math.PI / 180.0));
        }

        public (double X, double Y) ToXy(GeoLocation p) => (
            (p.Longitude - Lon0) * CosRef * MetersPerDegree,
            (p.Latitude - Lat0) * MetersPerDegree);
    }

    private readonly record struct Piece(
        double X, double Y,
        double DirX, double DirY, // travel direction, unit; zero when DirValid is false
        bool DirValid,
        double ArcMeters, // centre arc position along the route
        double LengthMeters,
        GeoLocation Mid);

    /// <summary>x/y grid over pieces, cells of <paramref name="cellSize"/> metres.</summary>
    private static int CellOf(double meters, double cellSize) => (int)Math.Floor(meters / cellSize);

    /// <summary>
    /// Only the 3×3 neighbourhood of cells is searched later. CellSizeMeters should therefore be at
    /// least MaxPairDistanceMeters, or some pairs within range are never seen.
    /// </summary>
    private static Dictionary<(int Cx, int Cy), List<int>> BuildGrid(List<Piece> pieces, double cellSize)
    {
        var grid = new Dictionary<(int, int), List<int>>();
        for (var i = 0; i < pieces.Count; i++)
        {
            var key = (CellOf(pieces[i].X, cellSize), CellOf(pieces[i].Y, cellSize));
            if (!grid.TryGetValue(key, out var list)) grid[key] = list = [];
            list.Add(i);
        }
        return grid;
    }

    /// <summary>Splits a polyline into fixed-step pieces, each keeping the direction of the
    /// chord between its two sample points.</summary>
    private static List<Piece> BuildPieces(
        IReadOnlyList<GeoLocation> polyline, Projection proj, double stepMeters)
    {
        var pieces = new List<Piece>();
        var cum = new double[polyline.Count];
        for (var i = 1; i < polyline.Count; i++) cum[i] = cum[i - 1] + polyline[i - 1].DistanceTo(polyline[i]);
        var total = cum[^1];
        // A route shorter than one step yields no pieces, so callers return nothing for it.
        if (total < stepMeters) return pieces;

        var arcs = new List<double>();
        // The last interval can be shorter than the step. For example, a total of 250 m with a 100
        // m step gives arcs 0, 100, 200 and 250, and a final piece of 50 m.
        for (var a = 0.0; a < total; a += stepMeters) arcs.Add(a);
        arcs.Add(total);

        var prev = PointAtArc(polyline, cum, 0d);
        var (px, py) = proj.ToXy(prev);
        for (var i = 1; i < arcs.Count; i++)
        {
            var cur = PointAtArc(polyline, cum, arcs[i]);
            var (cx, cy) = proj.ToXy(cur);
            var segLen = arcs[i] - arcs[i - 1];
            var dx = cx - px;
            var dy = cy - py;
            var dirLen = Math.Sqrt(dx * dx + dy * dy);

            // A piece with under 30% of its step of actual movement carries no usable direction.
            var dirValid = dirLen >= 0.3 * segLen && dirLen > 0;
            pieces.Add(new Piece(
                X: (px + cx) / 2, Y: (py + cy) / 2,
                DirX: dirValid ? dx / dirLen : 0, DirY: dirValid ? dy / dirLen : 0,
                DirValid: dirValid, ArcMeters: (arcs[i - 1] + arcs[i]) / 2, LengthMeters: segLen,
                Mid: new GeoLocation((prev.Latitude + cur.Latitude) / 2, (prev.Longitude + cur.Longitude) / 2)));
            prev = cur;
            px = cx;
            py = cy;
        }
        return pieces;
    }

    /// <summary>Returns the total length of the shape's pieces that lie within
    /// <see cref="AllanexDoubleDrivingOptions.MaxPairDistanceMeters"/> of a piece of the reference
    /// and run collinearly with it (in either sense).</summary>
    public static double MeasureOverlapMeters(
        IReadOnlyList<GeoLocation> shape, IReadOnlyList<GeoLocation> reference,
        AllanexDoubleDrivingOptions? options = null)
    {
        options ??= new AllanexDoubleDrivingOptions();
        // The options are defaulted before the null checks, so an empty or single-point input
        // still returns 0 without error.
        if (shape == null || shape.Count < 2 || reference == null || reference.Count < 2) return 0;

        // Both tracks are projected around the reference track so that their x/y values share one
        // frame. The grid is built from reference pieces only.
        var proj = Projection.For(reference);
        var pieces = BuildPieces(reference, proj, options.SampleStepMeters);
        var cands = BuildPieces(shape, proj, options.SampleStepMeters);
        if (pieces.Count == 0 || cands.Count == 0) return 0;

        var grid = BuildGrid(pieces, options.CellSizeMeters);
        var collinearCos = Math.Cos(options.CollinearMaxAngleDeg * Math.PI / 180);
        var result = 0d;
        foreach (var c in cands)
        {
            if (!c.DirValid) continue;
            var ccx = CellOf(c.X, options.CellSizeMeters);
            var ccy = CellOf(c.Y, options.CellSizeMeters);
            var overlaps = false;
            for (var dx = -1; dx <= 1 && !overlaps; dx++)
            for (var dy = -1; dy <= 1 && !overlaps; dy++)
            {
                if (!grid.TryGetValue((ccx + dx, ccy + dy), out var nearby)) continue;
                foreach (var pi in nearby)
                {
                    if (!pieces[pi].DirValid) continue;
                    var ddx = c.X - pieces[pi].X;
                    var ddy = c.Y - pieces[pi].Y;
                    if (ddx * ddx + ddy * ddy > options.MaxPairDistanceMeters * options.MaxPairDistanceMeters) continue;
                    // The absolute dot product lets antiparallel pieces count as collinear. For
                    // example, with a 20° limit, collinearCos ≈ 0.94, so any pair whose directions
                    // differ by under 20° or by over 160° passes.
                    if (Math.Abs(c.DirX * pieces[pi].DirX + c.DirY * pieces[pi].DirY) < collinearCos) continue;
                    overlaps = true;
                    break;
                }
            }
            // Each shape piece counts at most once, whatever number of reference pieces it
            // overlaps, so the result never exceeds the shape's sampled length.
            if (overlaps) result += c.LengthMeters;
        }
        return result;
    }

    public static IReadOnlyList<AllanexDoubleDrivingEvent> Detect(
        IReadOnlyList<GeoLocation> polyline,
        AllanexDoubleDrivingOptions? options = null)
    {
        options ??= new AllanexDoubleDrivingOptions();
        var events = new List<AllanexDoubleDrivingEvent>();
        if (polyline == null || polyline.Count < 2) return events;

        var proj = Projection.For(polyline);
        var pieces = BuildPieces(polyline, proj, options.SampleStepMeters);
        // At least two pieces are needed for any pair to exist.
        if (pieces.Count < 2) return events;

        var grid = BuildGrid(pieces, options.CellSizeMeters);
        var collinearCos = Math.Cos(options.CollinearMaxAngleDeg * Math.PI / 180);

        // Mark candidates: the nearest collinear piece lying far enough back along the route.
        var matched = new (bool Matched, double PartnerArc, bool Opposite)[pieces.Count];
        for (var i = 0; i < pieces.Count; i++)
        {
            if (!pieces[i].DirValid) continue;
            var p = pieces[i];
            var pcx = CellOf(p.X, options.CellSizeMeters);
            var pcy = CellOf(p.Y, options.CellSizeMeters);
            var bestDist = double.MaxValue;
            var bestArc = 0d;
            var bestOpposite = false;
            for (var dx = -1; dx <= 1; dx++)
            for (var dy = -1; dy <= 1; dy++)
            {
                if (!grid.TryGetValue((pcx + dx, pcy + dy), out var nearby)) continue;
                foreach (var qi in nearby)
                {
                    var q = pieces[qi];
                    // Only pieces at least MinArcSeparationMeters earlier along the route qualify.
                    // This excludes the piece's own neighbours, and it means each pair is credited
                    // once, to the later piece of the two.
                    if (p.ArcMeters - q.ArcMeters < options.MinArcSeparationMeters) continue;
                    if (!q.DirValid) continue;
                    var ddx = p.X - q.X;
                    var ddy = p.Y - q.Y;
                    var dist = Math.Sqrt(ddx * ddx + ddy * ddy);
                    // The strict ">=" keeps the first partner found at equal distance. Which one
                    // that is depends on the order of grid cells and of indices within each cell.
                    if (dist > options.MaxPairDistanceMeters || dist >= bestDist) continue;
                    var dot = p.DirX * q.DirX + p.DirY * q.DirY;
                    if (Math.Abs(dot) < collinearCos) continue;
                    bestDist = dist;
                    bestArc = q.ArcMeters;
                    bestOpposite = dot < 0;
                }
            }
            // bestDist stays at MaxValue unless a partner passed both the distance test and the
            // angle test, so this check records only pieces that really found a match.
            if (bestDist <= options.MaxPairDistanceMeters) matched[i] = (true, bestArc, bestOpposite);
        }

        // Cluster consecutive candidates into events.
        var maxGap = options.MaxClusterGapMeters + 2 * options.SampleStepMeters;
        var cluster = new List<int>();
        // The value is only read once the cluster is non-empty. By then it has always been set
        // from an earlier candidate.
        var lastArc = double.MinValue;
        for (var i = 0; i < pieces.Count; i++)
        {
            if (!matched[i].Matched) continue;
            // Candidate arcs increase with i, so the gap is measured from the previous candidate.
            // The two extra steps let one or two unmatched pieces between candidates stay inside
            // the same cluster.
            if (cluster.Count > 0 && pieces[i].ArcMeters - lastArc > maxGap)
            {
                FlushCluster(cluster, pieces, matched, options, events);
                cluster.Clear();
            }
            cluster.Add(i);
            lastArc = pieces[i].ArcMeters;
        }
        FlushCluster(cluster, pieces, matched, options, events);
        return events;
    }

    private static void FlushCluster(
        List<int> cluster, List<Piece> pieces, (bool Matched, double PartnerArc, bool Opposite)[] matched,
        AllanexDoubleDrivingOptions options, List<AllanexDoubleDrivingEvent> events)
    {
        if (cluster.Count == 0) return;
        // The length sums sampled pieces, so a final short piece counts at its true length.
        // Clusters shorter than MinEventLengthMeters produce no event.
        var length = cluster.Sum(j => pieces[j].LengthMeters);
        if (length < options.MinEventLengthMeters) return;

        var partnerMin = double.MaxValue;
        var partnerMax = double.MinValue;
        var opposite = 0;
        foreach (var j in cluster)
        {
            partnerMin = Math.Min(partnerMin, matched[j].PartnerArc);
            partnerMax = Math.Max(partnerMax, matched[j].PartnerArc);
            if (matched[j].Opposite) opposite++;
        }

        events.Add(new AllanexDoubleDrivingEvent(
            pieces[cluster[cluster.Count / 2]].Mid,
            length,
            partnerMin,
            partnerMax,
            pieces[cluster[0]].ArcMeters,
            pieces[cluster[^1]].ArcMeters,
            opposite * 2 >= cluster.Count));
    }

    private static GeoLocation PointAtArc(IReadOnlyList<GeoLocation> pts, double[] cum, double arcMeters)
    {
        if (arcMeters <= 0) return pts[0];
        if (arcMeters >= cum[^1]) return pts[^1];

        // The cumulative array is non-decreasing but may repeat values where consecutive vertices
        // coincide. In that case an exact match returns any one of the equal indices.
        var idx = Array.BinarySearch(cum, arcMeters);
        if (idx >= 0) return pts[idx];

        var hi = ~idx;
        var lo = hi - 1;
        var span = cum[hi] - cum[lo];
        // A zero span between duplicate vertices would divide by zero, so the lower point is
        // returned instead.
        var t = span <= 0 ? 0 : (arcMeters - cum[lo]) / span;
        return new GeoLocation(
            pts[lo].Latitude + t * (pts[hi].Latitude - pts[lo].Latitude),
            pts[lo].Longitude + t * (pts[hi].Longitude - pts[lo].Longitude));
    }
}
