/*
 * Declares plain data holders with no behaviour beyond storing values. One is a curvy segment with
 * its points, a tier label and a curvature. One is a set of tunable options for the detour budget,
 * bounds expansion, the candidate cone, step and arrival distances, result count, spacing, minimum
 * segment length, road factor and enabled tiers. The last is a plan result with estimated and
 * budget meters, a count of candidates seen, the planned segments and the per-leg segment counts.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Models;

namespace DorsaTia.Offline.Allanex;

public sealed class CurvySegment
{
    public CurvySegment(IReadOnlyList<GeoLocation> points, string tier, double curvature)
    {
        Points = points;
        Tier = tier;
        Curvature = curvature;
    }

    public IReadOnlyList<GeoLocation> Points { get; }
    public string Tier { get; }
    public double Curvature { get; }
}

public sealed class AllanexLottoOptions
{
    /// <summary>Extra road beyond the straight-line distance, as a fraction.</summary>
    public const double DefaultLottoDetourBudgetFraction = 1.0;

    public double LottoDetourBudgetFraction { get; set; } = DefaultLottoDetourBudgetFraction;
    public double BoundsExpansionFraction { get; set; } = 0.4;
    public double BoundsExpansionMinKm { get; set; } = 20.0;

    /// <summary>Half-angle of the candidate cone, either side of the onward bearing.</summary>
    public const double DefaultConeHalfAngleDeg = 60.0;

    public double ConeHalfAngleDeg { get; set; } = DefaultConeHalfAngleDeg;

    public double ConeMinKm { get; set; } = 15.0;
    public double ConeMaxKm { get; set; } = 60.0;
    public double StepKm { get; set; } = 50.0;
    public double ArrivalKm { get; set; } = 30.0;

    public int TopK { get; set; } = 5;

    public double MinSpacingKm { get; set; } = 8.0;

    public double MinSegmentLengthKm { get; set; } = 2.0;
    public double RoadFactor { get; set; } = 1.30;

    /// <summary>Which curvy tiers count as intermediates.</summary>
    public CurvyTierSelection EnabledTiers { get; set; } = CurvyTierSelection.All;
}

public sealed class AllanexLottoPlan
{
    public double EstimatedChainMeters { get; set; }

    public double BudgetMeters { get; set; }

    public int CandidatesSeen { get; set; }

    /// <summary>
    /// A shared default plan with zero meters, zero candidates and empty segment and per-leg lists.
    /// </summary>
    public static readonly AllanexLottoPlan Empty = new AllanexLottoPlan();

    /// <summary>
    /// Both lists start as empty arrays rather than null, so readers can enumerate them straight
    /// away.
    /// </summary>
    public IReadOnlyList<AllanexPlannedSegment> Segments { get; set; } =
        Array.Empty<AllanexPlannedSegment>();

    /// <summary>How many of <see cref="Segments"/> follow each leg, in order.</summary>
    public IReadOnlyList<int> SegmentsPerLeg { get; set; } = Array.Empty<int>();
}
