/*
 * Holds the tuning values for double-driving detection: step, grid cell, pair distance, angle,
 * separation, gap and minimum length. It also holds the event it produces, which reports the route
 * arcs of both passes.
 */
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

public sealed record AllanexDoubleDrivingOptions
{
    public double SampleStepMeters { get; init; } = 20.0;

    public double CellSizeMeters { get; init; } = 25.0;

    public double MaxPairDistanceMeters { get; init; } = 15.0;

    public double CollinearMaxAngleDeg { get; init; } = 25.0;

    public double MinArcSeparationMeters { get; init; } = 30.0;

    public double MaxClusterGapMeters { get; init; } = 50.0;

    public double MinEventLengthMeters { get; init; } = 150.0;
}

public sealed record AllanexDoubleDrivingEvent(
    GeoLocation MidPoint,
    double DoubledLengthMeters,
    double FirstPassStartArcMeters,
    double FirstPassEndArcMeters,
    double SecondPassStartArcMeters,
    double SecondPassEndArcMeters,
    bool OppositeDirection)
{
    /// <summary>
    /// Alias for the first pass's earliest partner arc, which is the smallest arc in the event.
    /// </summary>
    public double MinArcMeters => FirstPassStartArcMeters;
}
