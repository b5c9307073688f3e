namespace DorsaTia.Core.Gpx;

/// <summary>
/// A rtept element; <see cref="RoutePoints"/> holds the Garmin subclass points (gpxx:rpt) that
/// follow the road up to the next route point.
/// </summary>
public class GpxRoutePoint : GpxPoint
{
    public GpxPointCollection<GpxPoint> RoutePoints { get; set; } = new GpxPointCollection<GpxPoint>();

    /// <summary>Address of the point as one line of text.</summary>
    public string Address { get; set; }

    /// <summary>Routing warnings at this point as text.</summary>
    public string Warnings { get; set; }

    /// <summary>Own display colour of the point as "#RRGGBB" or "#AARRGGBB".</summary>
    public string CustomColorHex { get; set; }

    /// <summary>Turn-by-turn items of the leg that starts here, as Base64 text.</summary>
    public string ItineraryItems { get; set; }

    /// <summary>Id of the vehicle chosen for the leg that starts here.</summary>
    public string Vehicle { get; set; }

    public bool HasRoutingProfile => !string.IsNullOrEmpty(RoutingProfile);

    public bool HasItineraryItems => !string.IsNullOrEmpty(ItineraryItems);

    public bool HasAddress => !string.IsNullOrEmpty(Address);

    public bool HasWarnings => !string.IsNullOrEmpty(Warnings);

    /// <summary>Marks a calculated point taken over into a Garmin BaseCamp style route export.</summary>
    public bool IsGarminBaseCampStyle { get; set; }

    public GpxRoutePoint() { }

    /// <summary>
    /// Makes the point a via point (true) or a shaping point (false); the two flags are always
    /// opposite afterwards.
    /// </summary>
    public void SetViaPoint(bool isViaPoint)
    {
        IsViaPoint = isViaPoint;
        IsShapingPoint = !isViaPoint;
    }

    public GpxRoutePoint(double latitude, double longitude) : base(latitude, longitude) { }

    public new GpxRoutePoint Clone()
    {
        var copy = new GpxRoutePoint();
        CopyTo(copy);
        copy.Address = Address;
        copy.Warnings = Warnings;
        copy.CustomColorHex = CustomColorHex;
        copy.ItineraryItems = ItineraryItems;
        copy.Vehicle = Vehicle;
        copy.IsGarminBaseCampStyle = IsGarminBaseCampStyle;
        foreach (var p in RoutePoints)
            copy.RoutePoints.Add(p.Clone());
        return copy;
    }
}
