namespace DorsaTia.Core.Gpx;

/// <summary>
/// A trkpt element.
/// </summary>
public class GpxTrackPoint : GpxPoint
{
    public GpxTrackPoint() { }

    public GpxTrackPoint(double latitude, double longitude) : base(latitude, longitude) { }

    public new GpxTrackPoint Clone()
    {
        var copy = new GpxTrackPoint();
        CopyTo(copy);
        return copy;
    }
}
