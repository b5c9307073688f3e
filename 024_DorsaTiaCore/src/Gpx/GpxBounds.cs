namespace DorsaTia.Core.Gpx;

/// <summary>
/// The bounds element: minimum and maximum latitude and longitude.
/// </summary>
public class GpxBounds
{
    public double MinLatitude { get; set; }
    public double MinLongitude { get; set; }
    public double MaxLatitude { get; set; }
    public double MaxLongitude { get; set; }
}
