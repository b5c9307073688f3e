using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// Options for the Lotto-algorithm planner. The Lotto-specific fields
/// below wire the planner into the footprint, detour-cost sort, and
/// pass term.
/// </summary>
public sealed record AllanexLottoOptions
{
    /// <summary>Default for <see cref="LottoDetourBudgetFraction"/>.</summary>
    public const double DefaultLottoDetourBudgetFraction = 1.0;

    /// <summary>Default for <see cref="ConeHalfAngleDeg"/>.</summary>
    public const double DefaultConeHalfAngleDeg = 60.0;

    // --- Footprint + budget thresholds --------------------------

    /// <summary>
    /// How much of the straight-line gap the total chain is allowed to
    /// exceed before the algorithm gives up.
    /// 1.0 = at most double the gap before bailing (forgiving);
    /// 0.3-0.6 = tighter cap when the user wants to keep the route
    /// close to the straight line.
    /// </summary>
    public double LottoDetourBudgetFraction { get; init; } = DefaultLottoDetourBudgetFraction;

    /// <summary>
    /// Bounds padding fraction. The footprint around the leg is
    /// expanded by this fraction of its extent.
    /// </summary>
    public double BoundsExpansionFraction { get; init; } = 0.4;

    /// <summary>
    /// Floor for the footprint padding, in kilometres. Stops degenerate
    /// (1-2 km) legs from forcing the bbox to collapse onto the hull.
    /// </summary>
    public double BoundsExpansionMinKm { get; init; } = 20.0;

    // --- Cone sweep --------------------------------------------

    /// <summary>
    /// Half-angle of the forward cone, in degrees. Each sweep
    /// point emits this many degrees of arc on each side of the
    /// segment bearing, with <see cref="StepKm"/> spacing along the
    /// radius. Tighter cone (smaller angle) = more directional
    /// search; wider = more lateral exploration.
    /// </summary>
    public double ConeHalfAngleDeg { get; init; } = DefaultConeHalfAngleDeg;

    /// <summary>
    /// Inner edge of the cone, in km. The sweep starts forward of
    /// here so the planner doesn't insert via-points <i>behind</i>
    /// the from city.
    /// </summary>
    public double ConeMinKm { get; init; } = 15.0;

    /// <summary>
    /// Outer edge of the cone, in km. Per-segment cap on how far
    /// forward the candidates extend.
    /// </summary>
    public double ConeMaxKm { get; init; } = 60.0;

    /// <summary>
    /// Radial spacing within the cone, in km.
    /// </summary>
    public double StepKm { get; init; } = 50.0;

    /// <summary>
    /// Arrival radius — sweep points within this distance of <i>either</i>
    /// endpoint are skipped (arriving there is the base chain's job).
    /// </summary>
    public double ArrivalKm { get; init; } = 30.0;

    /// <summary>
    /// Candidates from the cone, sorted by detour cost ascending, are
    /// capped at this many entries. Default 5.
    /// </summary>
    public int TopK { get; init; } = 5;

    /// <summary>
    /// Mandatory spacing between sweep candidates, in km. Candidates
    /// closer than this to another candidate are dropped so the cost
    /// isn't split between near-duplicate vias.
    /// </summary>
    public double MinSpacingKm { get; init; } = 8.0;

    /// <summary>
    /// Minimum length for the two sub-route legs created by a
    /// candidate Lotto via-point. A leg that degenerates to a few
    /// hundred metres emits an unnamed RWGPS segment in the
    /// TrackLeaders .cue and breaks turn-by-turn metadata. Candidates
    /// whose sub-leg length falls below this floor are dropped.
    /// </summary>
    public double MinSegmentLengthKm { get; init; } = 2.0;

    // --- Curvy tiers + scanner gate ---------------------------

    /// <summary>
    /// Road-aware factor passed to <c>ApproximateRoutingService</c>.
    /// <c>chainLen = sumOfChainHops × RoadFactor</c>. RWGPS real-road
    /// targets land around 1.3-1.45 — use that when tuning against
    /// RWGPS.
    /// </summary>
    public double RoadFactor { get; init; } = 1.3;

    /// <summary>
    /// Which km-frequency tiers the generator runs. Default
    /// <see cref="CurvyTierSelection.All"/>. Single-tier
    /// callers (benchmarks / smokes wanting deterministic output) pass
    /// <c>EnabledTiers = CurvyTierSelection.Gravel0</c> (or
    /// <c>Scenic10</c>, etc.) to opt into a single tier.
    /// </summary>
    public CurvyTierSelection EnabledTiers { get; init; } = CurvyTierSelection.All;

    /// <summary>
    /// Adds a small pass bonus in the K-best sort so high-pass cone
    /// members rank above equally-cheap low-pass peers. Off by default.
    /// </summary>
    public bool PreferScenic { get; init; }

    /// <summary>
    /// User-specified pass-point waypoints (lat/lon). Null or empty =
    /// no waypoints.
    /// </summary>
    public IReadOnlyList<GeoLocation> PassPoints { get; init; }

    /// <summary>
    /// Radius for the waypoint snap, in metres. Waypoints within this
    /// distance of each other are treated as duplicates.
    /// </summary>
    public double PassNearMeters { get; init; } = 300.0;

    /// <summary>
    /// Pass term weight inside the K-best sort:
    /// <c>cost = detour − PassWeightFactor × SumPathPassMax</c>.
    /// </summary>
    public double PassWeightFactor { get; init; } = 3.0;
}
