namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Ein zusammenhängender Abschnitt gleicher Bodenart; StartIndex und EndIndex zählen wie
    /// <see cref="SurfacePoint.Index"/>.
    /// </summary>
    public sealed class SurfaceSegment
    {
        public SurfaceEnum Surface { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public double LengthMeters { get; set; }
    }
}
