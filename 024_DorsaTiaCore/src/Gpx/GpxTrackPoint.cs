namespace DorsaTia.Core.Gpx;

/// <summary>
/// A trkpt element.
/// </summary>
public class GpxTrackPoint : GpxPoint
{
    public GpxTrackPoint() { }

    public GpxTrackPoint(double latitude, double longitude) : base(latitude, longitude) { }

    /// <summary>
    /// A track point with every field of the way point (used to build a track from way points).
    /// </summary>
    public static GpxTrackPoint FromWayPoint(GpxWayPoint wayPoint)
    {
        var trackPoint = new GpxTrackPoint();
        wayPoint.CopyTo(trackPoint);
        return trackPoint;
    }

    public new GpxTrackPoint Clone()
    {
        var copy = new GpxTrackPoint();
        CopyTo(copy);
        return copy;
    }
}
