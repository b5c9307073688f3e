using System.Text.RegularExpressions;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;

namespace DorsaTia.Core.Export;

/// <summary>
/// VIA-POINT preserving route refiner that operates <b>only on the computed "calc" points</b>
/// (the path between two consecutive user via-points) in a <see cref="GpxRoute"/> and re-attaches
/// a sparse set of optional names (e.g. road names looked up via an
/// <see cref="IRoadNameResolver"/>) back onto the route.
///
/// <para>
/// Unlike <see cref="RouteTrackConverter"/>, which inserts mid points wherever two points are
/// more than 0.25 km apart, this refiner never adds artificial points: every sampled point is an
/// existing calculated point of the route.
/// </para>
///
/// <para>
/// Rules enforced by this refiner:
/// <list type="bullet">
/// <item>User via-points are kept in their original order; they are cloned with their internal
///       <see cref="GpxRoutePoint.Source"/> flag cleared.</item>
/// <item>Sampled calculated points keep their route information (coordinates, type, PoiGuid, etc.);
///       they lose their source flag and name, are no longer via-points, and are only annotated
///       with a resolved name — never rewritten in geometry.</item>
/// <item>The <see cref="IRoadNameResolver.GetRoadNameAsync"/> call is fully awaited — no node is left
///       nameless while a request is still pending.</item>
/// <item><paramref name="ignoreHighways"/> drops road-name points that match the highway regex
///       (E/A/M/I-/Highway/Hwy).</item>
/// </list>
/// </para>
/// </summary>
public static class RouteRefiner
{
    /// <summary>
    /// The pattern is unanchored, so a name merely containing "A1" or "E45" anywhere counts as a
    /// highway and is dropped when ignoreHighways is set.
    /// </summary>
    static readonly Regex IsHighwayRegex = new(@"E[\d]+|A[\d]+|M[\d]+|I-[\d]+|Highway|Hwy", RegexOptions.Compiled);

    /// <summary>
    /// Produce a refined copy of <paramref name="source"/>:
    /// <list type="number">
    /// <item>Clone all user via-points.</item>
    /// <item>Pick a sparse set of "calc" points evenly distributed along the driven path and
    ///       (optionally) re-label them with a real road name via <paramref name="resolver"/>.</item>
    /// <item>Optionally drop sparse points whose road name matches the highway regex.</item>
    /// <item>Re-assemble the route in original order with via-points and refined calc points.</item>
    /// </list>
    /// </summary>
    /// <param name="source">Computed route to refine.</param>
    /// <param name="targetPoints">Maximum number of output points including the user via-points
    ///   (capped at a third of the calculated points).</param>
    /// <param name="resolver">Optional road-name resolver. Awaited fully.</param>
    /// <param name="ignoreHighways">Drop sparse road-name points matching the highway regex.</param>
    /// <param name="language">Optional BCP-47 language code for the resolved road names (e.g. "en-US").</param>
    /// <param name="ct">Cancellation token.</param>
    public static async Task<GpxRoute> RefineAsync(
        GpxRoute source,
        int targetPoints,
        IRoadNameResolver resolver = null,
        bool ignoreHighways = false,
        string language = null,
        CancellationToken ct = default)
    {
        // 1) Clone metadata.
        var result = new GpxRoute
        {
            Name = source.Name,
            Description = source.Description,
            HashTags = source.HashTags,
            DisplayColorHex = source.DisplayColorHex,
            VehicleId = source.VehicleId,
            RoutingProfileId = source.RoutingProfileId
        };

        // 2) Split source into user via-points and calc points, tracking positions.
        var viaPoints = new List<GpxRoutePoint>();
        // Via-point i sits immediately before calc[viaCalcStart[i]]; a trailing via-point gets
        // calc.Count, which step 7 maps to the total distance.
        var viaCalcStart = new List<int>(); // index in calc[] where this via-point begins
        var calc = new List<GpxRoutePoint>();

        foreach (var p in source.RoutePoints)
        {
            // Anything not tagged "calc", including a null Source, is treated as a user via-point.
            if (p.Source != "calc")
            {
                viaPoints.Add(p);
                viaCalcStart.Add(calc.Count);
            }
            else
            {
                calc.Add(p);
            }
        }

        var viaCount = viaPoints.Count;
        // Both checks are needed: cum[^1] below requires at least one calc point, and sampling
        // between via-points needs at least two of them.
        if (calc.Count < 2 || viaCount < 2)
        {
            // Nothing to refine — copy the via-points and return.
            foreach (var p in viaPoints) result.RoutePoints.Add(CloneOriginal(p));
            return result;
        }

        // 3) Build cumulative distance once for stepping along the calc path.
        var cum = new double[calc.Count];
        cum[0] = 0;
        for (var i = 1; i < calc.Count; i++)
            cum[i] = cum[i - 1] + calc[i].GetDistanceFrom(calc[i - 1]);
        var total = cum[^1];

        // 4) Decide the number of sampled points:
        //    - targetPoints is the OUTPUT cap including user points; sparse count = target - via.
        //    - maximum = calcCount / 3 so we never add artificial density.
        var perSegmentSparse = targetPoints;
        // Integer division: with 10 calc points the cap is 3, so a route with three or more
        // via-points yields no sparse points at all.
        if (perSegmentSparse >= calc.Count / 3)
            perSegmentSparse = calc.Count / 3;
        // Example: targetPoints 50, 300 calc points, 4 via-points gives min(50, 100) - 4 = 46
        // sampled points.
        perSegmentSparse -= viaCount;        // user points count against the cap

        // A zero total length means all calc points coincide, so step would be zero and every
        // sample would be the first point.
        if (perSegmentSparse < 1 || total <= 0)
        {
            foreach (var v in viaPoints) result.RoutePoints.Add(CloneOriginal(v));
            return result;
        }

        // 5) Sample calc points: evenly distributed along the route IGNORING via-segment boundaries
        //    (the overall refinement budget is what matters, not per-segment).
        var step = total / (perSegmentSparse + 1); // +1 so the first lookup happens AFTER one unit (avoids 0,0 sample)
        var sparse = new List<(double dist, GpxRoutePoint point)>(perSegmentSparse);
        var calcIdx = 0;
        for (var k = 1; k <= perSegmentSparse; k++)
        {
            var target = step * k;
            while (calcIdx < calc.Count - 1 && cum[calcIdx] < target) calcIdx++;
            var cp = calc[calcIdx];
            // Keep the calculated point's route information (coordinates, type, distance fields,
            // PoiGuid, ...). We only ANNOTATE it with a name below; its geometry stays unchanged.
            var q = CloneRefined(cp);
            // Several targets can land on the same calc point when points are far apart, producing
            // duplicate samples at equal distance.
            sparse.Add((cum[calcIdx], q));
        }

        // 6) Optional real-name fetch — FULLY AWAITED.
        if (resolver != null)
        {
            var kept = new List<(double dist, GpxRoutePoint point)>(sparse.Count);
            foreach (var (dist, q) in sparse)
            {
                // Requests run one at a time, so total latency grows with the number of samples;
                // cancellation via ct surfaces as an exception from here.
                var name = await resolver.GetRoadNameAsync(q.Latitude, q.Longitude, language, ct);
                if (ignoreHighways && !string.IsNullOrEmpty(name) && IsHighwayRegex.IsMatch(name))
                    continue; // hard-drop highway road-name points
                // An empty or null name leaves the point nameless but still keeps it.
                if (!string.IsNullOrEmpty(name)) q.Name = name;
                kept.Add((dist, q));
            }
            sparse = kept;
        }

        // 7) Assemble final route in original order: [via_seg_i, calcSparse_i..., via_seg_{i+1}...]
        //    Each via-point is placed at the cumulative distance where its calc segment begins.
        var output = new List<(double d, GpxRoutePoint p, bool isVia)>(sparse.Count + viaCount);
        for (int i = 0; i < viaCount; i++)
        {
            var calcStart = viaCalcStart[i];
            // A via-point after the last calc point is placed at the total distance, i.e. at the
            // end.
            var startDist = calcStart < calc.Count ? cum[calcStart] : total;
            output.Add((startDist, CloneOriginal(viaPoints[i]), true));
        }
        foreach (var (d, q) in sparse)
            output.Add((d, q, false));
        // stable sort by cumulative distance so order matches the calculated route
        foreach (var (_, _, point, _) in output.Select((m, i) => (m.d, i, m.p, m.isVia)).OrderBy(m => m.d).ThenBy(m => m.isVia ? 0 : 1).ThenBy(m => m.i))
            result.RoutePoints.Add(point);

        return result;
    }

    static GpxRoutePoint CloneOriginal(GpxRoutePoint p)
    {
        // Clone the user point with its name and type; the internal Source flag is cleared
        // and the point is marked as not refined.
        var o = p.Clone();
        o.Type = p.Type;
        o.Source = null;                              // internal flag
        o.IsRefinedRoutePoint = false;
        return o;
    }

    static GpxRoutePoint CloneRefined(GpxRoutePoint p)
    {
        var o = p.Clone();
        o.Source = null;
        o.Name = null;                                // set later if the resolver returns a road name
        o.SetViaPoint(false);
        o.IsRefinedRoutePoint = true;
        return o;
    }
}
