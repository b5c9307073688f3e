using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// One straight between two stitch points, with where those stitch points fall along the base
/// route. `EntryAlongMeters` may exceed `ExitAlongMeters` for the wraparound run of a closed loop.
/// </summary>
public sealed record AllanexPlannedSegment(
    GeoLocation Entry,
    GeoLocation Exit,
    double EntryAlongMeters,
    double ExitAlongMeters);

/// <summary>
/// The result of a Allanex plan. An empty `Segments` with CandidatesInCorridor > 0 means
/// candidates were there but none was chosen.
/// </summary>
public sealed record AllanexPlan
{
    public IReadOnlyList<GeoLocation> ThroughPoints { get; init; } = [];

    /// <summary>
    /// Each segment here is one straight between stitch points; an entry past its exit marks the
    /// wraparound run of a closed loop.
    /// </summary>
    public IReadOnlyList<AllanexPlannedSegment> Segments { get; init; } = [];

    public int SegmentsChosen { get; init; }

    public int CandidatesInCorridor { get; init; }

    /// <summary>
    /// Metres of extra distance spent on detours, to be read against the budget share of base-route
    /// length.
    /// </summary>
    public double DetourSpentMeters { get; init; }

    /// <summary>
    /// Shared instance with all lists empty and counts zero; as a record it can be compared by
    /// value against fresh results.
    /// </summary>
    public static readonly AllanexPlan Empty = new();
}
