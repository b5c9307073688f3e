namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// Output of <c>AllanexLottoPlanner.Plan</c>. Holds the produced
/// segments, the per-leg segment count, and a small set of
/// budget-tightness diagnostics.
/// </summary>
public sealed record AllanexLottoPlan
{
    /// <summary>
    /// Segments produced across every leg, in route order.
    /// </summary>
    public IReadOnlyList<AllanexPlannedSegment> Segments { get; init; } = [];

    /// <summary>
    /// Segments produced for each base-chain leg, in the same order
    /// as the base plan's <c>GraphPath</c>. Sums to
    /// <c>Segments.Count</c>. Length-wise it should match
    /// <c>GraphPath.Count - 1</c> when a plan exists.
    /// </summary>
    public IReadOnlyList<int> SegmentsPerLeg { get; init; } = [];

    /// <summary>
    /// Estimated total chain length after split (sum of SegmentDistanceMeters
    /// across every produced segment). Quick proxy for "did we stay under
    /// budget" without re-querying the road graph.
    /// </summary>
    public double EstimatedChainMeters { get; init; }

    /// <summary>
    /// Overall budget the chain was optimized against, in meters.
    /// Surfaced here so dumpers can report "used X / Y"
    /// without re-deriving the budget.
    /// </summary>
    public double BudgetMeters { get; init; }

    /// <summary>
    /// Total candidate via-points evaluated during this run.
    /// Diagnostic only.
    /// </summary>
    public int CandidatesSeen { get; init; }

    /// <summary>
    /// Count of produced segments whose <c>MaxPass</c> is
    /// non-null and &gt; 0. A coarse "how productive is this run?"
    /// number for the smoke dumper.
    /// </summary>
    public int SegmentsWithPass { get; init; }

    /// <summary>
    /// Stable empty plan. <see cref="Segments"/> is empty;
    /// <see cref="SegmentsPerLeg"/> is empty; all diagnostics zero.
    /// </summary>
    public static readonly AllanexLottoPlan Empty = new();
}
