namespace DorsaTia.Core.Gpx;

/// <summary>
/// A trkseg element.
/// </summary>
public class GpxTrackSegment
{
    public GpxPointCollection<GpxTrackPoint> TrackPoints { get; set; } = new GpxPointCollection<GpxTrackPoint>();

    /// <summary>
    /// A deep copy: a new collection with a copy of each track point.
    /// </summary>
    public GpxTrackSegment Clone()
    {
        var copy = new GpxTrackSegment();
        if (TrackPoints != null)
        {
            foreach (var point in TrackPoints)
                copy.TrackPoints.Add(point?.Clone());
        }
        return copy;
    }
}
