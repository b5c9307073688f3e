using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// The pair-picker behind the "Allanex Lotto" tier. It composes short Allanex trips
/// along a route by drawing scenic roads from a forward cone toward each leg's goal,
/// and measures the added detour against the base route's distance.
/// </summary>
public static class AllanexLottoPlanner
{
    /// <summary>
    /// How much a candidate's weight drops at the edge of the search cone, relative to
    /// a candidate dead ahead.
    /// </summary>
    private const double CenterBiasFraction = 0.25;

    /// <summary>Weight multiplier for tier 3 and above.</summary>
    private const double Tier3WeightFactor = 2.0;

    /// <summary>Approximate meters per degree of latitude.</summary>
    private const double MetersPerLatDegree = 111_320;

    /// <summary>
    /// Minimum spacing, in meters, between successive waypoints' positions along the
    /// base route, so no two waypoints share the same position.
    /// </summary>
    private const double MinWaypointAlongStepMeters = 1.0;

    /// <summary>
    /// Composes a run of short Allanex trips between <paramref name="userWaypoints"/>:
    /// split <paramref name="pointBudget"/> into per-leg pair budgets (airline-proportional),
    /// then for each leg weighted-sample a scenic road in the forward cone toward the leg's
    /// goal, ride it, and continue from its exit. When the cone holds nothing, the current
    /// position advances by <see cref="AllanexLottoOptions.StepKm"/> toward the goal. The
    /// running estimate of chain distance stays within
    /// <c>(1 + LottoDetourBudgetFraction) × baseDistanceMeters</c>.
    /// </summary>
    public static AllanexLottoPlan Plan(
        IReadOnlyList<GeoLocation> userWaypoints,
        IReadOnlyList<GeoLocation> baseRoute,
        double baseDistanceMeters,
        int pointBudget,
        Func<BoundingBox, IReadOnlyList<CurvySegment>> loadCandidates,
        Random rng,
        AllanexLottoOptions? options = null)
    {
        options ??= new AllanexLottoOptions();

        if (userWaypoints is null || userWaypoints.Count < 2
            || baseRoute is null || baseRoute.Count < 2
            || baseDistanceMeters <= 0
            || loadCandidates is null
            || rng is null)
        {
            return AllanexLottoPlan.Empty;
        }

        // Nothing to draw from: neither real tiers nor "Favor scenic roads" (which draws
        // from the wider pool). Avoids fanning out legs just to get zero populated pairs.
        if (!options.EnabledTiers.IsAnyEnabled && !options.PreferScenic)
        {
            return AllanexLottoPlan.Empty;
        }

        // Each picked road takes two points: its entry and its exit.
        int totalPairs = pointBudget / 2;
        // Budgets of 0 or 1 point cannot hold an entry/exit pair.
        if (totalPairs < 1)
        {
            return AllanexLottoPlan.Empty;
        }

        int legCount = userWaypoints.Count - 1;
        var legEnds = new double[legCount];
        for (int i = 0; i < legCount; i++)
        {
            legEnds[i] = userWaypoints[i].DistanceTo(userWaypoints[i + 1]);
        }

        int[] perLeg = DistributePairBudget(legEnds, totalPairs);
        double budgetMeters = (1 + options.LottoDetourBudgetFraction) * baseDistanceMeters;
        // The starting estimate treats the unmodified chain as the airline sum times RoadFactor.
        // Every accepted road adds its detour on top of this, and the total is never allowed to
        // pass budgetMeters.
        double chainMeters = legEnds.Sum() * options.RoadFactor;
        var chosenKeys = new HashSet<(long, long, long, long, int)>();
        var chosenMids = new List<GeoLocation>();

        int candidatesSeen = 0;
        int segmentsWithPass = 0;
        var perLegSegments = new List<List<(GeoLocation Start, GeoLocation End)>>(legCount);
        for (int leg = 0; leg < legCount; leg++)
        {
            var pairs = new List<(GeoLocation Start, GeoLocation End)>();
            perLegSegments.Add(pairs);

            if (perLeg[leg] <= 0)
            {
                continue;
            }

            GeoLocation from = userWaypoints[leg];
            GeoLocation to = userWaypoints[leg + 1];
            // The leg already starts within the arrival radius, so the loop would never run.
            // Skipping here also avoids the candidate load for that leg.
            if (from.DistanceTo(to) <= options.ArrivalKm * 1000)
            {
                continue;
            }

            var legCandidates = LoadLegCandidates(loadCandidates, from, to, options);
            candidatesSeen += legCandidates.Count;
            if (legCandidates.Count == 0)
            {
                continue;
            }

            GeoLocation current = from;
            while (pairs.Count < perLeg[leg]
                && current.DistanceTo(to) > options.ArrivalKm * 1000)
            {
                LottoCandidate? picked = DrawFromCone(legCandidates, current, to, chosenKeys, chosenMids, rng, options);
                if (picked is null)
                {
                    // Dead end in the forward cone: step along the straight line toward
                    // the goal (clamped to it) without adding a segment.
                    current = Advance(current, to, options.StepKm * 1000);
                    // Advance moves at most StepKm per pass and clamps to the goal. That
                    // guarantees the arrival check eventually ends the loop even when no cone ever
                    // holds a candidate.
                    continue;
                }

                (GeoLocation s, GeoLocation e) = AllanexWaypointPlanner.InsetEndpoints(
                    picked.Segment.Points, picked.LengthMeters);

                // Chain in the ride's direction: step into whichever end is closer to us.
                double d0 = current.DistanceTo(picked.Segment.Points[0]);
                double d1 = current.DistanceTo(picked.Segment.Points[^1]);
                (GeoLocation entry, GeoLocation exit) = d0 <= d1
                    ? (s, e)
                    : (e, s);

                // Budget check before committing. The route runs current→entry, enters
                // the road, walks to exit, then continues to the leg goal — compare
                // against riding straight to the goal on road-factored distance.
                double direct = current.DistanceTo(entry) + exit.DistanceTo(to) - current.DistanceTo(to);
                double added = direct * options.RoadFactor + picked.LengthMeters;
                if (chainMeters + added > budgetMeters)
                {
                    // This ends the whole leg, not just this draw. One over-budget pick stops
                    // further tries on the leg even if a shorter road might still fit.
                    break;
                }

                chainMeters += added;
                pairs.Add((entry, exit));
                chosenKeys.Add(picked.Key);
                chosenMids.Add(picked.Mid);
                if (picked.NearPass)
                {
                    segmentsWithPass++;
                }

                current = exit;
            }
        }

        int placed = perLegSegments.Sum(p => p.Count);
        // Every leg came back empty. The plan still reports the chain estimate, the budget and the
        // candidate count, but it carries no segments.
        if (placed == 0)
        {
            // Nothing along the whole chain landed on a road inside a cone — an empty
            // corridor, so "no routable candidates" is the right outcome.
            return new AllanexLottoPlan
            {
                SegmentsPerLeg = new int[legCount],
                EstimatedChainMeters = chainMeters,
                BudgetMeters = budgetMeters,
                CandidatesSeen = candidatesSeen,
                SegmentsWithPass = segmentsWithPass,
            };
        }

        // Spread each leg's segments evenly across that leg's span of the base route.
        double[] waypointAlongs = WaypointAlongs(baseRoute, userWaypoints);

        var segments = new List<AllanexPlannedSegment>(placed);
        var perLegFinal = new int[legCount];
        for (int leg = 0; leg < legCount; leg++)
        {
            List<(GeoLocation Start, GeoLocation End)> pairs = perLegSegments[leg];
            perLegFinal[leg] = pairs.Count;
            if (pairs.Count == 0)
            {
                continue;
            }

            // Each leg's segments get evenly spaced centers inside the leg's span of the base
            // route. For example, a span of 30,000 m with 2 pairs gives a step of 10,000 m, so
            // centers fall at +10,000 and +20,000. Each window is ±2,500 m, a quarter of the step.
            double span = Math.Max(waypointAlongs[leg + 1] - waypointAlongs[leg], 0) / (pairs.Count + 1);
            double half = span / 4;
            for (int k = 0; k < pairs.Count; k++)
            {
                double mid = waypointAlongs[leg] + (k + 1) * span;
                segments.Add(new AllanexPlannedSegment(
                    pairs[k].Start, pairs[k].End, mid - half, mid + half));
            }
        }

        return new AllanexLottoPlan
        {
            Segments = segments,
            SegmentsPerLeg = perLegFinal,
            EstimatedChainMeters = chainMeters,
            BudgetMeters = budgetMeters,
            CandidatesSeen = candidatesSeen,
            SegmentsWithPass = segmentsWithPass,
        };
    }

    /// <summary>
    /// The candidate-search bounding box for one leg: the two endpoints' axis-aligned
    /// bounds expanded on every side by
    /// <c>max(BoundsExpansionFraction × chord, BoundsExpansionMinKm)</c>.
    /// </summary>
    public static BoundingBox LegBounds(GeoLocation a, GeoLocation b, AllanexLottoOptions? options = null)
    {
        options ??= new AllanexLottoOptions();
        double expandMeters = Math.Max(
            a.DistanceTo(b) * options.BoundsExpansionFraction,
            options.BoundsExpansionMinKm * 1000);

        double south = Math.Min(a.Latitude, b.Latitude);
        double north = Math.Max(a.Latitude, b.Latitude);
        double west = Math.Min(a.Longitude, b.Longitude);
        double east = Math.Max(a.Longitude, b.Longitude);

        double midLat = (south + north) / 2;
        double latDelta = expandMeters / MetersPerLatDegree;
        // Longitude degrees shrink with cos(latitude). Clamping cos to at least 0.2 keeps the
        // delta finite near the poles, at the cost of a narrower box there.
        double lngDelta = expandMeters / (MetersPerLatDegree * Math.Max(0.2, Math.Cos(midLat * Math.PI / 180)));

        return new BoundingBox(
            new GeoLocation(south - latDelta, west - lngDelta),
            new GeoLocation(north + latDelta, east + lngDelta));
    }

    /// <summary>
    /// Splits a point budget across consecutive-pair legs proportionally to each leg's
    /// airline distance, using largest-remainder rounding so the parts sum to the
    /// budget.
    /// </summary>
    public static int[] DistributePairBudget(IReadOnlyList<double> legAirlineMeters, int totalPairs)
    {
        int legs = legAirlineMeters?.Count ?? 0;
        var perLeg = new int[legs];
        if (legs == 0 || totalPairs <= 0)
        {
            return perLeg;
        }

        double totalAirline = legAirlineMeters!.Sum();
        if (totalAirline <= 0)
        {
            // With all legs at zero airline distance (duplicate waypoints), proportional splitting
            // would divide by zero. The whole budget goes to the first leg instead.
            perLeg[0] = totalPairs;
            return perLeg;
        }

        var fractions = new (int Index, double Fraction)[legs];
        int assigned = 0;
        for (int i = 0; i < legs; i++)
        {
            double exact = totalPairs * legAirlineMeters[i] / totalAirline;
            perLeg[i] = (int)Math.Floor(exact);
            assigned += perLeg[i];
            fractions[i] = (i, exact - perLeg[i]);
        }

        // Largest-remainder order. Ties on the remainder go to the longer leg, then to the lower
        // index, so the result is deterministic. For example, 5 pairs over legs of 30, 20 and 10
        // km give exact shares of 2.5, 1.67 and 0.83. Floors are 2, 1 and 0, and the remainders
        // rank the third leg (0.83) then the second (0.67), giving 2, 2, 1.
        foreach (var (i, _) in fractions
            .OrderByDescending(f => f.Fraction)
            .ThenByDescending(f => legAirlineMeters[f.Index])
            .ThenBy(f => f.Index))
        {
            if (assigned >= totalPairs)
            {
                break;
            }

            perLeg[i]++;
            assigned++;
        }

        // Never let rounding starve the longest leg entirely: move one pair over to it
        // from the leg holding the most.
        int longest = 0;
        for (int i = 1; i < legs; i++)
        {
            if (legAirlineMeters[i] > legAirlineMeters[longest])
            {
                longest = i;
            }
        }

        // The longest leg is only topped up when it ended with zero pairs. The donor is the leg
        // holding the most pairs, and the first such leg on ties. If totalPairs is 1 and another
        // leg won the single pair, that pair moves to the longest leg.
        if (perLeg[longest] == 0)
        {
            int donor = -1;
            for (int i = 0; i < legs; i++)
            {
                if (perLeg[i] > 0 && (donor < 0 || perLeg[i] > perLeg[donor]))
                {
                    donor = i;
                }
            }

            if (donor >= 0)
            {
                perLeg[donor]--;
                perLeg[longest]++;
            }
        }

        return perLeg;
    }

    /// <summary>
    /// True when <paramref name="point"/> is in the picker's forward search cone: its
    /// distance from <paramref name="current"/> lies within
    /// <c>[ConeMinKm, ConeMaxKm]</c> and the direction from <paramref name="current"/>
    /// to it is within <c>ConeHalfAngleDeg</c> of the direction from
    /// <paramref name="current"/> to <paramref name="goal"/>. This is the check
    /// <see cref="Plan"/> applies to each candidate's nearer endpoint.
    /// </summary>
    public static bool IsInSearchCone(
        GeoLocation current,
        GeoLocation goal,
        GeoLocation point,
        AllanexLottoOptions? options = null)
    {
        options ??= new AllanexLottoOptions();
        return TryConeMetrics(current, goal, point, options, out _, out _);
    }

    /// <summary>
    /// Loads the candidate roads within a leg's bounds, keeping those of a selectable
    /// tier and at least the minimum length, and notes which run near a mountain pass.
    /// </summary>
    private static List<LottoCandidate> LoadLegCandidates(
        Func<BoundingBox, IReadOnlyList<CurvySegment>> loadCandidates,
        GeoLocation a,
        GeoLocation b,
        AllanexLottoOptions options)
    {
        BoundingBox bounds = LegBounds(a, b, options);
        IReadOnlyList<CurvySegment> raw = loadCandidates(bounds) ?? Array.Empty<CurvySegment>();
        double minLengthMeters = options.MinSegmentLengthKm * 1000;

        // Only passes near the bounds can earn the NearPass weight bonus, so narrow the
        // list once per leg instead of per candidate.
        List<GeoLocation> passes = PassesInBounds(options.PassPoints, bounds, options.PassNearMeters);

        var candidates = new List<LottoCandidate>(raw.Count);
        foreach (CurvySegment seg in raw)
        {
            // Roads with fewer than two points have no length or endpoints to ride between.
            if (seg?.Points is not { Count: >= 2 } pts)
            {
                continue;
            }

            int tierRank = TierRank(seg.Tier);
            if (!AllanexWaypointPlanner.IsSelectable(seg, tierRank, options.EnabledTiers, options.PreferScenic))
            {
                continue;
            }

            double lengthMeters = PolylineMeters(pts);
            if (lengthMeters < minLengthMeters)
            {
                continue;
            }

            GeoLocation mid = AllanexWaypointPlanner.PointAtArcLength(pts, lengthMeters / 2);
            candidates.Add(new LottoCandidate(
                seg,
                lengthMeters,
                mid,
                KeyOf(seg),
                options.PreferScenic ? seg.ScenicPreferenceRank(tierRank) : tierRank,
                HasPassNearby(pts, passes, options.PassNearMeters)));
        }

        return candidates;
    }

    /// <summary>
    /// The subset of mountain passes that can fall within <paramref name="nearMeters"/>
    /// of anything in <paramref name="bounds"/> — a degree-window prefilter (with a
    /// latitude-scaled longitude delta) so <see cref="HasPassNearby"/> only does real
    /// distance math against nearby passes.
    /// </summary>
    private static List<GeoLocation> PassesInBounds(
        IReadOnlyList<GeoLocation> passes,
        BoundingBox bounds,
        double nearMeters)
    {
        var result = new List<GeoLocation>();
        if (passes is null)
        {
            return result;
        }

        double midLat = (bounds.SouthWest.Latitude + bounds.NorthEast.Latitude) / 2;
        double latDelta = nearMeters / MetersPerLatDegree;
        // Same longitude scaling as LegBounds, with cos clamped to 0.2. It is a cheap degree
        // window, and exact distances are computed later only for the passes that survive.
        double lngDelta = latDelta / Math.Max(0.2, Math.Cos(midLat * Math.PI / 180));

        foreach (GeoLocation pass in passes)
        {
            if (pass.Latitude >= bounds.SouthWest.Latitude - latDelta
                && pass.Latitude <= bounds.NorthEast.Latitude + latDelta
                && pass.Longitude >= bounds.SouthWest.Longitude - lngDelta
                && pass.Longitude <= bounds.NorthEast.Longitude + lngDelta)
            {
                result.Add(pass);
            }
        }

        return result;
    }

    /// <summary>
    /// True when any of <paramref name="passes"/> lies within
    /// <paramref name="nearMeters"/> of <paramref name="points"/>, measured with the
    /// route projector (<see cref="AllanexWaypointPlanner.ProjectOntoRoute"/>).
    /// Passes outside the segment's bounds window are skipped before the projection.
    /// </summary>
    private static bool HasPassNearby(
        IReadOnlyList<GeoLocation> points,
        List<GeoLocation> passes,
        double nearMeters)
    {
        if (passes.Count == 0)
        {
            return false;
        }

        double pSouth = points.Min(p => p.Latitude);
        double pNorth = points.Max(p => p.Latitude);
        double pWest = points.Min(p => p.Longitude);
        double pEast = points.Max(p => p.Longitude);

        double latDelta = nearMeters / MetersPerLatDegree;
        double lngDelta = latDelta / Math.Max(0.2, Math.Cos((pSouth + pNorth) / 2 * Math.PI / 180));

        double[]? cumulative = null;
        foreach (GeoLocation pass in passes)
        {
            // Per-segment degree window around the road's own extent. Projection and cumulative
            // distances are only computed once a pass lands inside it, and then only once per
            // road.
            if (pass.Latitude < pSouth - latDelta
                || pass.Latitude > pNorth + latDelta
                || pass.Longitude < pWest - lngDelta
                || pass.Longitude > pEast + lngDelta)
            {
                continue;
            }

            cumulative ??= AllanexWaypointPlanner.CumulativeDistances(points);
            (double perpendicularMeters, _) = AllanexWaypointPlanner.ProjectOntoRoute(points, cumulative, pass);
            if (perpendicularMeters <= nearMeters)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Weighted-samples one not-yet-chosen candidate from <paramref name="candidates"/>
    /// whose nearer endpoint passes <see cref="IsInSearchCone"/> relative to
    /// <paramref name="current"/>/<paramref name="goal"/> and whose mid-road point is at
    /// least <see cref="AllanexLottoOptions.MinSpacingKm"/> from every already-chosen
    /// one (<paramref name="chosenMids"/>). The draw is from the top
    /// <see cref="AllanexLottoOptions.TopK"/> by score, with a near-pass candidate
    /// swapped in for the last place if the top group holds none.
    /// </summary>
    private static LottoCandidate? DrawFromCone(
        List<LottoCandidate> candidates,
        GeoLocation current,
        GeoLocation goal,
        HashSet<(long, long, long, long, int)> chosenKeys,
        List<GeoLocation> chosenMids,
        Random rng,
        AllanexLottoOptions options)
    {
        double spacingMeters = options.MinSpacingKm * 1000;

        var eligible = new List<(LottoCandidate Candidate, double Score)>();
        foreach (LottoCandidate c in candidates)
        {
            if (chosenKeys.Contains(c.Key))
            {
                continue;
            }

            // Mid-road spacing is checked across all legs chosen so far, not just this leg. A road
            // near one already picked elsewhere in the chain is excluded.
            if (chosenMids.Any(m => m.DistanceTo(c.Mid) < spacingMeters))
            {
                continue;
            }

            double d0 = current.DistanceTo(c.Segment.Points[0]);
            double d1 = current.DistanceTo(c.Segment.Points[^1]);
            // The cone test uses the nearer endpoint, matching the entry choice in Plan. Ties go
            // to the first point.
            GeoLocation entry = d0 <= d1 ? c.Segment.Points[0] : c.Segment.Points[^1];
            if (!TryConeMetrics(current, goal, entry, options, out double distMeters, out double angleOffDeg))
            {
                continue;
            }

            double score = Score(c.TierRank, c.Segment.Curvature, angleOffDeg, options.ConeHalfAngleDeg);
            if (c.NearPass)
            {
                score *= options.PassWeightFactor;
            }

            eligible.Add((c, score));
        }

        if (eligible.Count == 0)
        {
            return null;
        }

        // Scenic mode stays weighted too — the best tier among whatever's eligible wins,
        // with the same curvature/center-bias weighting picking within it.
        if (options.PreferScenic)
        {
            // In scenic mode only candidates of the highest rank present stay eligible. Score and
            // TopK then choose within that rank alone.
            int bestRank = eligible.Max(s => s.Candidate.TierRank);
            eligible = eligible.Where(s => s.Candidate.TierRank == bestRank).ToList();
        }

        var ranked = eligible.OrderByDescending(s => s.Score).ToList();
        var pool = ranked.Take(Math.Max(1, options.TopK)).ToList();
        if (!pool.Any(s => s.Candidate.NearPass))
        {
            var pass = ranked.FirstOrDefault(s => s.Candidate.NearPass);
            if (pass.Candidate is not null)
            {
                // The top group has no near-pass road, so the best-scoring near-pass one replaces
                // the lowest-ranked slot. The pool keeps its size of max(1, TopK), so the draw
                // still has a pass option. The check on Candidate being non-null tells a real hit
                // apart from the default tuple that FirstOrDefault returns.
                pool[^1] = pass;
            }
        }

        double totalWeight = pool.Sum(s => s.Score);
        // Roulette draw over the pool's scores. If floating-point rounding leaves pick just above
        // zero after the last subtraction, the loop falls through to the return after it. That
        // return then yields the last entry, so a non-empty pool always produces a candidate.
        double pick = rng.NextDouble() * totalWeight;
        foreach (var (cand, score) in pool)
        {
            pick -= score;
            if (pick <= 0)
            {
                return cand;
            }
        }

        return pool[^1].Candidate;
    }

    /// <summary>
    /// Scores a candidate for weighted sampling within the search cone. Higher tier and
    /// higher curvature score better; the weight falls by up to
    /// <see cref="CenterBiasFraction"/> as the candidate moves from the cone's center
    /// to its edge.
    /// </summary>
    private static double Score(int tierRank, double curvature, double angleOffDeg, double halfAngleDeg)
    {
        double topTierBonus = tierRank >= 3 ? Tier3WeightFactor : 1.0;
        // Linear falloff from a weight of 1 dead ahead to 0.75 at the cone edge. For example, 15°
        // off with a 30° half-angle gives 0.875. The 1e-9 floor avoids dividing by a zero
        // half-angle.
        double centerBias = 1 - CenterBiasFraction * Math.Clamp(angleOffDeg / Math.Max(halfAngleDeg, 1e-9), 0, 1);
        // Curvature below 1 counts as 1, so every eligible candidate keeps a positive weight.
        return topTierBonus * Math.Max(curvature, 1.0) * centerBias;
    }

    /// <summary>
    /// Reports whether <paramref name="point"/> is in the forward search cone (within
    /// [ConeMinKm, ConeMaxKm] of <paramref name="current"/> and within
    /// <see cref="AllanexLottoOptions.ConeHalfAngleDeg"/> of the bearing to
    /// <paramref name="goal"/>), along with the distance in meters and the angle off the
    /// goal bearing in degrees.
    /// </summary>
    private static bool TryConeMetrics(
        GeoLocation current,
        GeoLocation goal,
        GeoLocation point,
        AllanexLottoOptions options,
        out double distanceMeters,
        out double angleOffDeg)
    {
        distanceMeters = current.DistanceTo(point);
        angleOffDeg = 180;

        if (distanceMeters < options.ConeMinKm * 1000 || distanceMeters > options.ConeMaxKm * 1000)
        {
            return false;
        }

        // Flat local approximation: longitude differences are scaled by cos of the current
        // latitude, so both axes are in comparable degree units before the angle is taken.
        double cosLat = Math.Cos(current.Latitude * Math.PI / 180);
        double goalDx = (goal.Longitude - current.Longitude) * cosLat;
        double goalDy = goal.Latitude - current.Latitude;
        double pointDx = (point.Longitude - current.Longitude) * cosLat;
        double pointDy = point.Latitude - current.Latitude;

        double goalMag = Math.Sqrt(goalDx * goalDx + goalDy * goalDy);
        double pointMag = Math.Sqrt(pointDx * pointDx + pointDy * pointDy);
        // A goal or point at the same spot as current has no direction, so it is treated as
        // outside the cone.
        if (goalMag <= 0 || pointMag <= 0)
        {
            return false;
        }

        double cos = (goalDx * pointDx + goalDy * pointDy) / (goalMag * pointMag);
        // The clamp keeps rounding from pushing the cosine past ±1, which would make Acos return
        // NaN.
        angleOffDeg = Math.Acos(Math.Clamp(cos, -1, 1)) * 180 / Math.PI;
        return angleOffDeg <= options.ConeHalfAngleDeg;
    }

    /// <summary>
    /// Moves from <paramref name="from"/> toward <paramref name="to"/> by
    /// <paramref name="meters"/>, interpolating linearly and stopping at <paramref name="to"/>.
    /// </summary>
    private static GeoLocation Advance(GeoLocation from, GeoLocation to, double meters)
    {
        double chord = from.DistanceTo(to);
        // Past the goal or at zero distance, the position snaps onto the goal. That keeps the step
        // from overshooting and avoids dividing by a zero chord.
        if (chord <= meters || chord <= 0)
        {
            return to;
        }

        double fraction = meters / chord;
        return new GeoLocation(
            from.Latitude + fraction * (to.Latitude - from.Latitude),
            from.Longitude + fraction * (to.Longitude - from.Longitude));
    }

    /// <summary>
    /// Arc-length position of each waypoint along the base route, kept strictly
    /// increasing by at least <see cref="MinWaypointAlongStepMeters"/>.
    /// </summary>
    private static double[] WaypointAlongs(
        IReadOnlyList<GeoLocation> baseRoute,
        IReadOnlyList<GeoLocation> waypoints)
    {
        // Cap the base route at 600 points to bound the projection cost.
        IReadOnlyList<GeoLocation> route = AllanexWaypointPlanner.Decimate(baseRoute, 600);
        double[] cumulative = AllanexWaypointPlanner.CumulativeDistances(route);

        double[] alongs = new double[waypoints.Count];
        double previous = double.NegativeInfinity;
        for (int i = 0; i < waypoints.Count; i++)
        {
            double along = AllanexWaypointPlanner.ProjectOntoRoute(route, cumulative, waypoints[i]).alongMeters;
            // Forces a strictly increasing sequence. A later waypoint that projects at or behind
            // the previous one is bumped to 1 m past it, so each leg's span is never negative.
            if (i > 0 && along < previous + MinWaypointAlongStepMeters)
            {
                along = previous + MinWaypointAlongStepMeters;
            }

            alongs[i] = along;
            previous = along;
        }

        return alongs;
    }

    private static double PolylineMeters(IReadOnlyList<GeoLocation> pts)
    {
        double total = 0;
        for (int i = 1; i < pts.Count; i++)
        {
            total += pts[i - 1].DistanceTo(pts[i]);
        }

        return total;
    }

    private static (long, long, long, long, int) KeyOf(CurvySegment seg)
    {
        GeoLocation a = seg.Points[0];
        GeoLocation b = seg.Points[^1];
        // Identity of a road for dedup: both endpoints rounded to 1e-6 degrees plus the point
        // count. Two loads of the same road from overlapping leg bounds therefore map to the same
        // key.
        return (
            (long)Math.Round(a.Latitude * 1e6),
            (long)Math.Round(a.Longitude * 1e6),
            (long)Math.Round(b.Latitude * 1e6),
            (long)Math.Round(b.Longitude * 1e6),
            seg.Points.Count);
    }

    private static int TierRank(string? tier)
        => DorsaTia.Core.Maps.CurvyTierSelection.ParseRank(tier);

    private sealed record LottoCandidate(
        CurvySegment Segment,
        double LengthMeters,
        GeoLocation Mid,
        (long, long, long, long, int) Key,
        int TierRank,
        bool NearPass);
}
