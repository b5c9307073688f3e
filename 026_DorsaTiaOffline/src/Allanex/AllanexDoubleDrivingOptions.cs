/*
 * Holds tunable distances and angles for pairing sampled arcs. The defaults apply until a caller
 * sets them, and nothing here checks ranges or how the values relate.
 */
namespace DorsaTia.Offline.Allanex
{
    /// <summary>
    /// Knobs for the dual-arc pairing heuristic.
    /// </summary>
    public sealed class AllanexDoubleDrivingOptions
    {
        public double SampleStepMeters { get; set; } = 20d;
        public double CellSizeMeters { get; set; } = 25d;
        public double MaxPairDistanceMeters { get; set; } = 15d;
        public double CollinearMaxAngleDeg { get; set; } = 25d;
        public double MinArcSeparationMeters { get; set; } = 30d;
        public double MaxClusterGapMeters { get; set; } = 50d;
        public double MinEventLengthMeters { get; set; } = 150d;
    }
}
