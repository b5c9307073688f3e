namespace DorsaTia.Core.Gpx;

/// <summary>
/// A trk element.
/// </summary>
public class GpxTrack : GpxTrackOrRoute
{
    public IList<GpxTrackSegment> Segments { get; set; } = new List<GpxTrackSegment>();

    /// <summary>
    /// The track points of all segments, in order.
    /// </summary>
    public override GpxPointCollection<GpxPoint> ToGpxPoints()
    {
        var points = new GpxPointCollection<GpxPoint>();
        foreach (var segment in Segments)
            points.AddRange(segment.TrackPoints);
        return points;
    }
}
