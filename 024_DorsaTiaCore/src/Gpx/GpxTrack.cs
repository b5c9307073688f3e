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

    /// <summary>
    /// A deep copy: header, links and every segment with copies of its points.
    /// </summary>
    public GpxTrack Clone()
    {
        var copy = new GpxTrack();
        CopyHeaderTo(copy);
        copy.Links = Links == null ? new List<GpxLink>() : Links.Select(l => l == null ? null : new GpxLink(l.Href, l.Text) { MimeType = l.MimeType }).ToList();
        copy.Segments = Segments == null ? new List<GpxTrackSegment>() : Segments.Select(s => s?.Clone()).ToList();
        return copy;
    }
}
