namespace DorsaTia.Core.Gpx;

/// <summary>
/// What a rte and a trk element share: the descriptive fields, the Garmin display colour and the
/// program's own data (hashtags, vehicle, routing profile, video).
/// </summary>
public abstract class GpxTrackOrRoute
{
    public string Name { get; set; }
    public string Comment { get; set; }
    public string Description { get; set; }
    public string Source { get; set; }
    public IList<GpxLink> Links { get; set; } = new List<GpxLink>();
    public int? Number { get; set; }
    public string Type { get; set; }

    /// <summary>Garmin display colour (gpxx:DisplayColor).</summary>
    public GpxColor? DisplayColor { get; set; }

    /// <summary>Display colour as "#RRGGBB" or "#AARRGGBB".</summary>
    public string DisplayColorHex { get; set; }

    public string HashTags { get; set; }
    public string VehicleId { get; set; }
    public string RoutingProfileId { get; set; }
    public string VideoId { get; set; }

    /// <summary>All points of the route or track, in order.</summary>
    public abstract GpxPointCollection<GpxPoint> ToGpxPoints();

    protected void CopyHeaderTo(GpxTrackOrRoute target)
    {
        target.Name = Name;
        target.Comment = Comment;
        target.Description = Description;
        target.Source = Source;
        target.Links = Links == null ? new List<GpxLink>() : new List<GpxLink>(Links);
        target.Number = Number;
        target.Type = Type;
        target.DisplayColor = DisplayColor;
        target.DisplayColorHex = DisplayColorHex;
        target.HashTags = HashTags;
        target.VehicleId = VehicleId;
        target.RoutingProfileId = RoutingProfileId;
        target.VideoId = VideoId;
    }
}
