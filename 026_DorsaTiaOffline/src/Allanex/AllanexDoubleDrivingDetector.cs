using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Offline.Allanex;
using DorsaTia.Core.Models;

namespace DorsaTia.Offline.Allanex;

/// <summary>
/// A stretch of road driven twice, either out and back or twice the same way.
/// </summary>
public sealed class AllanexDoubleDrivingEvent
{
    public AllanexDoubleDrivingEvent(
        GeoLocation midPoint,
        double doubledLengthMeters,
        double firstPassStartArcMeters,
        double firstPassEndArcMeters,
        double secondPassStartArcMeters,
        double secondPassEndArcMeters,
        bool oppositeDirection
    )
    {
        MidPoint = midPoint;
        DoubledLengthMeters = doubledLengthMeters;
        FirstPassStartArcMeters = firstPassStartArcMeters;
        FirstPassEndArcMeters = firstPassEndArcMeters;
        SecondPassStartArcMeters = secondPassStartArcMeters;
        SecondPassEndArcMeters = secondPassEndArcMeters;
        OppositeDirection = oppositeDirection;
    }

    public GeoLocation MidPoint { get; }
    public double DoubledLengthMeters { get; }
    public double FirstPassStartArcMeters { get; }
    public double FirstPassEndArcMeters { get; }
    public double SecondPassStartArcMeters { get; }
    public double SecondPassEndArcMeters { get; }
    public bool OppositeDirection { get; }
}

/// <summary>
/// Finds stretches of a route that are driven twice, whether the second pass runs the
/// same way or back against the first, and measures how much of one route lies on top
/// of another.
/// </summary>
/// <remarks>
/// Polylines are resampled into fixed-length pieces on a local flat projection and
/// bucketed into a grid. Two pieces count as the same road when they are close together
/// and nearly collinear; a pair that meets at a sharper angle is a crossing, not a
/// repeat.
/// </remarks>
public static class AllanexDoubleDrivingDetector
{
    /// <summary>
    /// Flattens an equirectangular projection centred on the polyline. Plenty accurate at
    /// the few-hundred-kilometre span a routed shape or trip spans, and it keeps the
    /// per-step work to additions and multiplications.
    /// </summary>
    private readonly struct Projection
    {
        public const double MetersPerDegree = 111_194.92664455874;

        private readonly double lat0;
        private readonly double lon0;
        private readonly double cosRef;

        private Projection(double lat0, double lon0, double cosRef)
        {
            this.lat0 = lat0;
            this.lon0 = lon0;
            this.cosRef = cosRef;
        }

        public static Projection For(IReadOnlyList<GeoLocation> polyline)
        {
            // The middle vertex by index, not by distance, is the origin; distortion grows with
            // distance from it, so both polylines in an overlap share the reference's projection.
            var origin = polyline[polyline.Count / 2];
            return new Projection(
                origin.Latitude,
                origin.Longitude,
                Math.Cos(origin.Latitude * Math.PI / 180.0)
            );
        }

        public void ToXy(GeoLocation p, out double x, out double y)
        {
            // Longitude is scaled by the cosine at the origin latitude only, e.g. at 60 degrees
            // one degree east maps to about 55,597 m.
            x = (p.Longitude - lon0) * cosRef * MetersPerDegree;
            y = (p.Latitude - lat0) * MetersPerDegree;
        }
    }

    private readonly struct Piece
    {
        public Piece(
            double x,
            double y,
            double dirX,
            double dirY,
            bool dirValid,
            double arcMeters,
            double lengthMeters,
            GeoLocation mid
        )
        {
            X = x;
            Y = y;
            DirX = dirX;
            DirY = dirY;
            DirValid = dirValid;
            ArcMeters = arcMeters;
            LengthMeters = lengthMeters;
            Mid = mid;
        }

        public double X { get; }
        public double Y { get; }
        public double DirX { get; }
        public double DirY { get; }

        /// <summary>
        /// False for a piece whose straight-line displacement is too short against its
        /// arc length for its direction to mean anything; such pieces are skipped.
        /// </summary>
        public bool DirValid { get; }
        public double ArcMeters { get; }

        /// <summary>Arc length the piece covers along the polyline.</summary>
        public double LengthMeters { get; }
        public GeoLocation Mid { get; }
    }

    private readonly struct Match
    {
        public Match(bool hit, double partnerArc, bool opposite)
        {
            Hit = hit;
            PartnerArc = partnerArc;
            Opposite = opposite;
        }

        public bool Hit { get; }
        public double PartnerArc { get; }
        public bool Opposite { get; }
    }

    private readonly struct CellKey : IEquatable<CellKey>
    {
        private readonly int x;
        private readonly int y;

        public CellKey(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(CellKey other) => x == other.x && y == other.y;

        public override bool Equals(object obj) =>
            obj is CellKey other && Equals(other);

        /// <summary>
        /// Multiplying by the prime 397 before the XOR keeps cells (1,0) and (0,1) from colliding,
        /// as a plain x ^ y would.
        /// </summary>
        public override int GetHashCode() => x * 397 ^ y;
    }

    /// <summary>
    /// Every stretch of <paramref name="polyline"/> that is covered again further along.
    /// One event per corridor, not per pair of samples, however long the corridor runs.
    /// </summary>
    public static IReadOnlyList<AllanexDoubleDrivingEvent> Detect(
        IReadOnlyList<GeoLocation> polyline,
        AllanexDoubleDrivingOptions? options = null
    )
    {
        // A null options argument falls back to defaults, so callers may omit it.
        options ??= new AllanexDoubleDrivingOptions();
        var events = new List<AllanexDoubleDrivingEvent>();
        if (polyline == null || polyline.Count < 2)
        {
            return events;
        }

        var proj = Projection.For(polyline);
        var pieces = BuildPieces(polyline, proj, options.SampleStepMeters);
        // A single piece has no earlier partner, so nothing can repeat.
        if (pieces.Count < 2)
        {
            return events;
        }

        var grid = BuildGrid(pieces, options.CellSizeMeters);
        // Comparing the absolute dot product against this cosine accepts both same-way and
        // opposite-way pairs, e.g. 20 degrees gives about 0.94.
        double collinearCos = Math.Cos(options.CollinearMaxAngleDeg * Math.PI / 180.0);

        // First pass: each piece looks for its nearest collinear partner among the pieces
        // driven sufficiently earlier, independently of what the other pieces matched.
        var matched = new Match[pieces.Count];
        for (int i = 0; i < pieces.Count; i++)
        {
            var piece = pieces[i];
            if (!piece.DirValid)
            {
                continue;
            }

            // Searching the 3x3 block around the cell finds every partner within one cell size, so
            // MaxPairDistanceMeters must not exceed CellSizeMeters or close pairs across two cells
            // are missed.
            int cx = CellOf(piece.X, options.CellSizeMeters);
            int cy = CellOf(piece.Y, options.CellSizeMeters);
            double bestDist = double.MaxValue;
            double bestArc = 0.0;
            bool bestOpp = false;
            bool hit = false;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (!grid.TryGetValue(new CellKey(cx + dx, cy + dy), out var cell))
                    {
                        continue;
                    }

                    foreach (int j in cell)
                    {
                        // Only partners at least this far back along the route qualify, which
                        // keeps neighbouring pieces of the same pass from matching each other and
                        // makes each pair count once, on its later piece.
                        if (piece.ArcMeters - pieces[j].ArcMeters
                            < options.MinArcSeparationMeters)
                        {
                            // Includes j == i.
                            continue;
                        }

                        if (!pieces[j].DirValid)
                        {
                            continue;
                        }

                        double dX = piece.X - pieces[j].X;
                        double dY = piece.Y - pieces[j].Y;
                        double dist = Math.Sqrt(dX * dX + dY * dY);
                        // Rejecting ties with the best so far keeps the first-seen partner at
                        // equal distance.
                        if (dist > options.MaxPairDistanceMeters || dist >= bestDist)
                        {
                            continue;
                        }

                        double dot = piece.DirX * pieces[j].DirX
                                   + piece.DirY * pieces[j].DirY;
                        if (Math.Abs(dot) < collinearCos)
                        {
                            // Bent away from a straight over-and-back: a loop, or a
                            // point-to-point trip crossing itself. Not either of those.
                            continue;
                        }

                        bestDist = dist;
                        bestArc = pieces[j].ArcMeters;
                        // A negative dot product means the two pieces point opposite ways, an
                        // out-and-back.
                        bestOpp = dot < 0.0;
                        hit = true;
                    }
                }
            }

            // bestDist only drops below MaxValue once a partner is taken, so this guards the same
            // case as hit.
            if (bestDist <= options.MaxPairDistanceMeters)
            {
                matched[i] = new Match(hit, bestArc, bestOpp);
            }
        }

        // Second pass: runs of matched pieces within a reach of each other are one nearby
        // stretch. The gap is allowed a sample's slack beyond the cluster gap because the
        // actual gap between two clusters can be just over it, and then gets split; one
        // extra step's worth is nowhere near enough to hide a real gap.
        double maxGap = options.MaxClusterGapMeters + 2.0 * options.SampleStepMeters;
        var currentCluster = new List<int>();
        // MinValue is never compared while the cluster is empty, because the gap test needs Count
        // > 0.
        double previousArc = double.MinValue;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (!matched[i].Hit)
            {
                continue;
            }

            if (currentCluster.Count > 0
                && pieces[i].ArcMeters - previousArc > maxGap)
            {
                // A gap larger than maxGap ends the run; each run becomes at most one event.
                FlushCluster(currentCluster, pieces, matched, options, events);
                currentCluster.Clear();
            }

            currentCluster.Add(i);
            previousArc = pieces[i].ArcMeters;
        }
        // The last open run is flushed here; an empty one returns without an event.
        FlushCluster(currentCluster, pieces, matched, options, events);

        return events;
    }

    /// <summary>
    /// The length of <paramref name="shape"/> that lies on top of a roughly collinear
    /// stretch of <paramref name="reference"/>.
    /// </summary>
    public static double MeasureOverlapMeters(
        IReadOnlyList<GeoLocation> shape,
        IReadOnlyList<GeoLocation> reference,
        AllanexDoubleDrivingOptions? options = null
    )
    {
        options ??= new AllanexDoubleDrivingOptions();
        if (shape == null || shape.Count < 2 || reference == null || reference.Count < 2)
        {
            return 0.0;
        }

        // Both polylines use the reference's projection so their coordinates are comparable.
        var proj = Projection.For(reference);
        var refPieces = BuildPieces(reference, proj, options.SampleStepMeters);
        var shapePieces = BuildPieces(shape, proj, options.SampleStepMeters);
        // Either polyline shorter than one sample step yields no pieces and hence no overlap.
        if (refPieces.Count == 0 || shapePieces.Count == 0)
        {
            return 0.0;
        }

        var grid = BuildGrid(refPieces, options.CellSizeMeters);
        double collinearCos = Math.Cos(options.CollinearMaxAngleDeg * Math.PI / 180.0);
        double maxDistanceSq = options.MaxPairDistanceMeters * options.MaxPairDistanceMeters;

        double totalMeters = 0.0;
        foreach (var piece in shapePieces)
        {
            if (!piece.DirValid)
            {
                continue;
            }

            int cx = CellOf(piece.X, options.CellSizeMeters);
            int cy = CellOf(piece.Y, options.CellSizeMeters);
            bool covered = false;
            // The loops stop as soon as any covering reference piece is found; the nearest one is
            // not needed here.
            for (int dx = -1; dx <= 1 && !covered; dx++)
            {
                for (int dy = -1; dy <= 1 && !covered; dy++)
                {
                    if (!grid.TryGetValue(new CellKey(cx + dx, cy + dy), out var cell))
                    {
                        continue;
                    }

                    foreach (int j in cell)
                    {
                        double ddx = piece.X - refPieces[j].X;
                        double ddy = piece.Y - refPieces[j].Y;
                        // Squared distances avoid a square root per candidate.
                        if (ddx * ddx + ddy * ddy > maxDistanceSq)
                        {
                            continue;
                        }

                        if (!refPieces[j].DirValid)
                        {
                            continue;
                        }

                        if (Math.Abs(piece.DirX * refPieces[j].DirX
                                   + piece.DirY * refPieces[j].DirY) < collinearCos)
                        {
                            continue;
                        }

                        covered = true;
                        break;
                    }
                }
            }

            if (covered)
            {
                // Each covered shape piece adds its own arc length once, however many reference
                // pieces cover it, so the result never exceeds the shape's length.
                totalMeters += piece.LengthMeters;
            }
        }

        return totalMeters;
    }

    /// <summary>
    /// Floor rather than truncation keeps negative coordinates in their own cell; -0.5 goes to cell
    /// -1, not 0.
    /// </summary>
    private static int CellOf(double meters, double cellSize) =>
        (int)Math.Floor(meters / cellSize);

    private static Dictionary<CellKey, List<int>> BuildGrid(List<Piece> pieces, double cellSize)
    {
        var grid = new Dictionary<CellKey, List<int>>();
        for (int i = 0; i < pieces.Count; i++)
        {
            var key = new CellKey(CellOf(pieces[i].X, cellSize), CellOf(pieces[i].Y, cellSize));
            if (!grid.TryGetValue(key, out var cell))
            {
                cell = new List<int>();
                grid[key] = cell;
            }
            cell.Add(i);
        }

        return grid;
    }

    private static List<Piece> BuildPieces(
        IReadOnlyList<GeoLocation> polyline,
        Projection proj,
        double stepMeters
    )
    {
        var pieces = new List<Piece>();

        var cum = new double[polyline.Count];
        for (int i = 1; i < polyline.Count; i++)
        {
            cum[i] = cum[i - 1] + polyline[i - 1].DistanceTo(polyline[i]);
        }

        double total = cum[cum.Length - 1];
        // A polyline shorter than one step produces no pieces at all, and callers treat that as
        // nothing found.
        if (total < stepMeters)
        {
            return pieces;
        }

        var marks = new List<double>();
        // Marks run every stepMeters and the total is appended, so the last piece can be shorter;
        // e.g. total 250 with step 100 gives marks 0, 100, 200, 250.
        for (double m = 0.0; m < total; m += stepMeters)
        {
            marks.Add(m);
        }
        marks.Add(total);

        var previous = PointAtArc(polyline, cum, 0.0);
        proj.ToXy(previous, out double ax, out double ay);

        for (int i = 1; i < marks.Count; i++)
        {
            var pos = PointAtArc(polyline, cum, marks[i]);
            proj.ToXy(pos, out double cx, out double cy);

            double chord = marks[i] - marks[i - 1];
            double dx = cx - ax;
            double dy = cy - ay;
            double disp = Math.Sqrt(dx * dx + dy * dy);
            // A displacement under 30 percent of the arc means the polyline folded back within the
            // piece, such as a hairpin, so its direction is discarded; the disp > 0 test prevents
            // division by zero.
            bool dirValid = disp >= 0.3 * chord && disp > 0.0;
            double dirX = dirValid ? dx / disp : 0.0;
            double dirY = dirValid ? dy / disp : 0.0;

            pieces.Add(new Piece(
                (ax + cx) / 2.0,
                (ay + cy) / 2.0,
                dirX,
                dirY,
                dirValid,
                (marks[i - 1] + marks[i]) / 2.0,
                chord,
                new GeoLocation(
                    (previous.Latitude + pos.Latitude) / 2.0,
                    (previous.Longitude + pos.Longitude) / 2.0
                )
            ));

            previous = pos;
            ax = cx;
            ay = cy;
        }

        return pieces;
    }

    /// <summary>
    /// Emits one event for the run of pieces in <paramref name="cluster"/>, unless its
    /// total length is too short. The first pass spans the arcs of the earlier partners
    /// the pieces matched; the second pass spans the cluster's own pieces. The direction
    /// counts as opposite when at least half of the pieces paired against the other way.
    /// </summary>
    private static void FlushCluster(
        List<int> cluster,
        List<Piece> pieces,
        Match[] matched,
        AllanexDoubleDrivingOptions options,
        List<AllanexDoubleDrivingEvent> events
    )
    {
        if (cluster.Count == 0)
        {
            return;
        }

        double doubledLength =
            cluster.Sum(j => pieces[j].LengthMeters);
        if (doubledLength < options.MinEventLengthMeters)
        {
            return;
        }

        double firstArc = double.MaxValue;
        double secondArc = double.MinValue;
        int opposing = 0;
        foreach (int i in cluster)
        {
            // The first pass spans from the earliest to the latest partner arc matched by the
            // cluster's pieces.
            firstArc = Math.Min(firstArc, matched[i].PartnerArc);
            secondArc = Math.Max(secondArc, matched[i].PartnerArc);
            if (matched[i].Opposite)
            {
                opposing++;
            }
        }

        events.Add(new AllanexDoubleDrivingEvent(
            pieces[cluster[cluster.Count / 2]].Mid,
            doubledLength,
            firstArc,
            secondArc,
            pieces[cluster[0]].ArcMeters,
            pieces[cluster[cluster.Count - 1]].ArcMeters,
            opposing * 2 >= cluster.Count
        ));
    }

    /// <summary>
    /// The coordinate at a given distance along the polyline, interpolating linearly
    /// between the two nearest vertices.
    /// </summary>
    private static GeoLocation PointAtArc(
        IReadOnlyList<GeoLocation> pts,
        double[] cum,
        double arcMeters
    )
    {
        if (arcMeters <= 0.0)
        {
            return pts[0];
        }

        if (arcMeters >= cum[cum.Length - 1])
        {
            return pts[pts.Count - 1];
        }

        // An exact hit on a cumulative distance returns that vertex; otherwise the complement
        // gives the first larger index.
        int found = Array.BinarySearch(cum, arcMeters);
        if (found >= 0)
        {
            return pts[found];
        }

        int hi = ~found;
        int lo = hi - 1;
        double segmentLength = cum[hi] - cum[lo];
        // Duplicate vertices give zero-length segments; t is then forced to 0 to avoid dividing by
        // zero.
        double t = segmentLength <= 0.0 ? 0.0 : (arcMeters - cum[lo]) / segmentLength;
        return new GeoLocation(
            pts[lo].Latitude + t * (pts[hi].Latitude - pts[lo].Latitude),
            pts[lo].Longitude + t * (pts[hi].Longitude - pts[lo].Longitude)
        );
    }
}
