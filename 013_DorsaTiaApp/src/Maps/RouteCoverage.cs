// ============================================================================
// DorsaTia.App - RouteCoverage.cs
// Route coverage result types: the coverage state of a route against the
// downloaded offline regions. No Avalonia dependency, so it is unit-testable.
// ============================================================================
namespace DorsaTia.App.Maps;

/// <summary>Coverage result: state plus the downloaded region covering the route.</summary>
/// <param name="Status">Overall state of the route.</param>
/// <param name="RegionId">The concrete downloaded region id, or null.</param>
public sealed record RouteCoverageResult(RouteCoverage Status, string? RegionId);

/// <summary>
/// A downloaded region containing some (but not all) of the route, with the route-point
/// numbers that lie outside that region.
/// </summary>
/// <param name="RegionId">The downloaded region id.</param>
/// <param name="OutsidePointNumbers">1-based route point numbers outside the region.</param>
public sealed record RouteCoverageGap(string RegionId, IReadOnlyList<int> OutsidePointNumbers);
