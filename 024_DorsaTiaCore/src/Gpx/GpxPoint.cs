namespace DorsaTia.Core.Gpx;

/// <summary>
/// A GPX point (wpt, rtept or trkpt) with the GPX 1.1 fields, the Garmin extensions
/// (gpxx/trp) and the program's own route-point data.
/// </summary>
public class GpxPoint
{
    /// <summary>Mean earth radius in kilometres.</summary>
    private const double EarthRadius = 6371.0;

    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double? Elevation { get; set; }
    public DateTime? Time { get; set; }
    public double? MagneticVar { get; set; }
    public double? GeoidHeight { get; set; }
    public string Name { get; set; }
    public string Comment { get; set; }
    public string Description { get; set; }
    public string Source { get; set; }
    public IList<GpxLink> Links { get; set; } = new List<GpxLink>();
    public string Symbol { get; set; }
    public string Type { get; set; }
    public string FixType { get; set; }
    public int? Satelites { get; set; }
    public double? Hdop { get; set; }
    public double? Vdop { get; set; }
    public double? Pdop { get; set; }
    public double? AgeOfData { get; set; }
    public int? DgpsId { get; set; }

    // Garmin GpxExtensions v3
    public double? Proximity { get; set; }
    public double? Temperature { get; set; }
    public double? Depth { get; set; }
    public string DisplayMode { get; set; }
    public IList<string> Categories { get; set; } = new List<string>();
    public IList<GpxPhone> Phones { get; set; } = new List<GpxPhone>();

    // Garmin TripExtensions v1
    public bool? IsViaPoint { get; set; }
    public bool? IsShapingPoint { get; set; }
    public DateTime? DepartureTime { get; set; }

    // The program's own point data
    public double? Speed { get; set; }

    /// <summary>Speed the device recorded (gpxtpx:speed), in metres per second.</summary>
    public double? MeasuredSpeed { get; set; }

    public double? Bearing { get; set; }
    public int? SpeedLimit { get; set; }
    public int? TruckSpeedLimit { get; set; }
    public int? PauseInMinutes { get; set; }
    public bool? IsSnappedToRoad { get; set; }
    public bool? IsRefinedRoutePoint { get; set; }
    public bool? IsAllanexRoutePoint { get; set; }
    public string PoiGuid { get; set; }
    public string HashTags { get; set; }
    public string Attachment { get; set; }
    public string RoutingProfile { get; set; }

    /// <summary>Running distance from the first point in kilometres as GpxRouteEx reckons it (013's route
    /// editor stores metres here); not written to the file.</summary>
    public double? DistanceFromStart { get; set; }

    /// <summary>Distance from the previous point in kilometres; not written to the file.</summary>
    public double? DistanceFromPrevious { get; set; }

    /// <summary>Position in its list; not written to the file.</summary>
    public int? Index { get; set; }

    /// <summary>Text of the first link (the urlname of GPX 1.0 files).</summary>
    public string UrlName => Links?.FirstOrDefault()?.Text;

    public GpxPoint() { }

    public GpxPoint(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    /// <summary>
    /// Great-circle (haversine) distance to the other point in kilometres; elevation is ignored.
    /// </summary>
    public double GetDistanceFrom(GpxPoint other)
    {
        return GetDistance(Latitude, Longitude, other.Latitude, other.Longitude);
    }

    internal static double GetDistance(double lat1, double lon1, double lat2, double lon2)
    {
        double dLat = ToRadians(lat2 - lat1);
        double dLon = ToRadians(lon2 - lon1);
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                   + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
    }

    private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

    /// <summary>
    /// Copies every field of this point into the target; lists are copied, not shared.
    /// </summary>
    protected internal void CopyTo(GpxPoint target)
    {
        target.Latitude = Latitude;
        target.Longitude = Longitude;
        target.Elevation = Elevation;
        target.Time = Time;
        target.MagneticVar = MagneticVar;
        target.GeoidHeight = GeoidHeight;
        target.Name = Name;
        target.Comment = Comment;
        target.Description = Description;
        target.Source = Source;
        target.Links = Links == null ? new List<GpxLink>() : new List<GpxLink>(Links);
        target.Symbol = Symbol;
        target.Type = Type;
        target.FixType = FixType;
        target.Satelites = Satelites;
        target.Hdop = Hdop;
        target.Vdop = Vdop;
        target.Pdop = Pdop;
        target.AgeOfData = AgeOfData;
        target.DgpsId = DgpsId;
        target.Proximity = Proximity;
        target.Temperature = Temperature;
        target.Depth = Depth;
        target.DisplayMode = DisplayMode;
        target.Categories = Categories == null ? new List<string>() : new List<string>(Categories);
        target.Phones = Phones == null ? new List<GpxPhone>() : new List<GpxPhone>(Phones);
        target.IsViaPoint = IsViaPoint;
        target.IsShapingPoint = IsShapingPoint;
        target.DepartureTime = DepartureTime;
        target.Speed = Speed;
        target.MeasuredSpeed = MeasuredSpeed;
        target.Bearing = Bearing;
        target.SpeedLimit = SpeedLimit;
        target.TruckSpeedLimit = TruckSpeedLimit;
        target.PauseInMinutes = PauseInMinutes;
        target.IsSnappedToRoad = IsSnappedToRoad;
        target.IsRefinedRoutePoint = IsRefinedRoutePoint;
        target.IsAllanexRoutePoint = IsAllanexRoutePoint;
        target.PoiGuid = PoiGuid;
        target.HashTags = HashTags;
        target.Attachment = Attachment;
        target.RoutingProfile = RoutingProfile;
        target.DistanceFromStart = DistanceFromStart;
        target.DistanceFromPrevious = DistanceFromPrevious;
        target.Index = Index;
    }

    public virtual GpxPoint Clone()
    {
        var copy = new GpxPoint();
        CopyTo(copy);
        return copy;
    }
}
