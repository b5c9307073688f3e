using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// One stretch to consider replacing a motorway chunk with: a densified polyline plus the tier it
/// came from and its curvature. `ScenicRank` is a relative interest score; 0 or less means the
/// segment is unscored.
/// </summary>
public sealed record CurvySegment(
    IReadOnlyList<GeoLocation> Points,
    string Tier,
    double Curvature,
    int ScenicRank = 0)
{
    /// <summary>
    /// Any scored segment lands above 1000, so it outranks an unscored one whose tier rank stays
    /// below that base; rank 5 yields 1005.
    /// </summary>
    private const int ScenicRankBase = 1000;

    /// <summary>
    /// The rank used to ORDER the candidates inside one detour visit, a higher value sorting
    /// first. A scored segment gets its rank above a base, so it outranks any unscored one in the
    /// same tier, which falls back to the tier's rank.
    /// </summary>
    public int ScenicPreferenceRank(int tierRank) =>
        ScenicRank <= 0 ? tierRank : ScenicRankBase + ScenicRank;
}

/// <summary>
/// A Allanex plan's knobs.
/// </summary>
public sealed record AllanexPlannerOptions
{
    /// <summary>
    /// Candidates farther than this from the base route stay out of the corridor.
    /// </summary>
    public double CorridorKm { get; init; } = 15.0;

    /// <summary>
    /// The share of base-route length a Allanex plan may spend on detours.
    /// </summary>
    public const double DefaultDetourBudgetFraction = 0.35;
    /// <summary>
    /// At the default 0.35, a 200 km base route allows up to 70 km of detours.
    /// </summary>
    public double DetourBudgetFraction { get; init; } = DefaultDetourBudgetFraction;

    /// <summary>
    /// Pair inset presumably scales at 10% of a length, clamped to 150..500 m: a 3 km run gives 300
    /// m, 1 km gives 150 m, 8 km gives 500 m.
    /// </summary>
    public const double PairInsetFraction = 0.1;
    public const double PairInsetMinMeters = 150.0;
    public const double PairInsetMaxMeters = 500.0;

    /// <summary>
    /// How many through-points the rider accepts across the whole stage.
    /// </summary>
    public int MaxThroughPoints { get; init; } = 8;

    /// <summary>
    /// Keeps consecutive stitch points from stacking at a junction: a straight between two nearly
    /// coincident points is a spur out and back, not a scenic hop, and reads as a defect.
    /// </summary>
    public double MinSpacingKm { get; init; } = 8.0;

    /// <summary>
    /// A point within this distance of the base route counts as already on it.
    /// </summary>
    public double AlreadyOnRouteKm { get; init; } = 0.5;

    public double MinSegmentLengthKm { get; init; } = 2.0;

    public CurvyTierSelection EnabledTiers { get; init; } = CurvyTierSelection.All;

    /// <summary>
    /// Ranks each detour visit's candidates best-scenic-first instead of shortest-first.
    /// </summary>
    public bool PreferScenic { get; init; }
}
