namespace CalleLin.Core.Routing.Allanex;

using System;
using System.Collections.Generic;
using CalleLin.Core.Maps;
using CalleLin.Core.Models;

/// <summary>
/// Tunable knobs for <see cref="AllanexPlanner"/>. Every field has a default, so
/// callers only override what they want to measure.
/// </summary>
public sealed record AllanexPlannerOptions
{
    /// <summary>
    /// Half-width (kilometres) of the candidate corridor around the straight line
    /// between origin and destination. Defaults to 15 km.
    /// </summary>
    public double CorridorKm { get; init; } = 15.0;

    /// <summary>
    /// Detour spending cap the picker must stay inside, as a fraction of the bare
    /// origin → destination route. Defaults to <see cref="DefaultDetourBudgetFraction"/>.
    /// </summary>
    public double DetourBudgetFraction { get; init; } = DefaultDetourBudgetFraction;

    /// <summary>
    /// Default <see cref="DetourBudgetFraction"/>.
    /// </summary>
    public const double DefaultDetourBudgetFraction = 0.35;

    /// <summary>
    /// Fraction of a pair's length by which its entry and exit are inset.
    /// </summary>
    public const double PairInsetFraction = 0.1;

    /// <summary>
    /// Lower bound (metres) of a pair's inset.
    /// </summary>
    public const double PairInsetMinMeters = 150d;

    /// <summary>
    /// Upper bound (metres) of a pair's inset.
    /// </summary>
    public const double PairInsetMaxMeters = 500d;

    /// <summary>
    /// Upper cap on how many candidate through-points the picker admits per run.
    /// Defaults to 8.
    /// </summary>
    public int MaxThroughPoints { get; init; } = 8;

    /// <summary>
    /// Minimum spacing (km) between any two chosen through-points. Defaults to 8 km.
    /// </summary>
    public double MinSpacingKm { get; init; } = 8.0;

    /// <summary>
    /// Detour cost (km) below which a pair counts as "already on route". Defaults to 0.5 km.
    /// </summary>
    public double AlreadyOnRouteKm { get; init; } = 0.5;

    /// <summary>
    /// Minimum segment length (km). Defaults to 2 km.
    /// </summary>
    public double MinSegmentLengthKm { get; init; } = 2.0;
    /// <summary>
    /// Which CurvyTierSelection tiers this run may use, defaulting to CurvyTierSelection.All like
    /// the other fields' defaults. It is init-only on a record, so a caller narrows it in an object
    /// initializer or a with-expression, and the copy keeps every other option's value.
    /// </summary>
    public CurvyTierSelection EnabledTiers { get; init; } = CurvyTierSelection.All;
}

/// <summary>
/// One chosen segment — its entry and exit points plus where along the
/// origin → destination line each of them sits.
/// </summary>
public sealed record AllanexPlannedSegment(
    GeoLocation Entry,
    GeoLocation Exit,
    double EntryAlongMeters,
    double ExitAlongMeters);

/// <summary>
/// Result of running <see cref="AllanexPlanner"/> for one origin/destination pair.
/// The through-point list may be empty when nothing in the corridor fits the detour
/// budget.
/// </summary>
public sealed record AllanexPlan
{
    /// <summary>
    /// A plan with no through-points and no segments.
    /// </summary>
    public static readonly AllanexPlan Empty = new();

    /// <summary>
    /// Through-points, in the order the route should pass them. Empty means the
    /// route goes straight to the destination.
    /// </summary>
    public IReadOnlyList<GeoLocation> ThroughPoints { get; init; } = Array.Empty<GeoLocation>();

    /// <summary>
    /// Per-segment entry/exit and along-path positions of the chosen segments.
    /// </summary>
    public IReadOnlyList<AllanexPlannedSegment> Segments { get; init; } =
        Array.Empty<AllanexPlannedSegment>();

    /// <summary>
    /// How many candidates the run actually chose.
    /// </summary>
    public int SegmentsChosen { get; init; }

    /// <summary>
    /// How many candidates lay inside the corridor.
    /// </summary>
    public int CandidatesInCorridor { get; init; }

    /// <summary>
    /// Total metres the chosen points add beyond the bare origin → destination route.
    /// </summary>
    public double DetourSpentMeters { get; init; }
}
