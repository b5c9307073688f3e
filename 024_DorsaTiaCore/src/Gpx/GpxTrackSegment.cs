namespace DorsaTia.Core.Gpx;

/// <summary>
/// A trkseg element.
/// </summary>
public class GpxTrackSegment
{
    public GpxPointCollection<GpxTrackPoint> TrackPoints { get; set; } = new GpxPointCollection<GpxTrackPoint>();
}
