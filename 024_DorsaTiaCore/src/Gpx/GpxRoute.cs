namespace DorsaTia.Core.Gpx;

/// <summary>
/// A rte element.
/// </summary>
public class GpxRoute : GpxTrackOrRoute
{
    public GpxPointCollection<GpxRoutePoint> RoutePoints { get; set; } = new GpxPointCollection<GpxRoutePoint>();

    /// <summary>Warnings the routing service returned for this route.</summary>
    public List<GpxWarning> Warnings { get; set; } = new List<GpxWarning>();

    /// <summary>
    /// True when the route is a routing overlay, i.e. its points are split into sections by
    /// end markers (route points whose description is "EOS").
    /// </summary>
    public bool? IsRoutingOverlay =>
        RoutePoints.Any(p => string.Equals(p.Description, "EOS", StringComparison.OrdinalIgnoreCase));

    public GpxRoute() { }

    public GpxRoute(IEnumerable<GpxRoutePoint> routePoints)
    {
        if (routePoints != null)
            RoutePoints.AddRange(routePoints);
    }

    /// <summary>
    /// The route points with their subclass points (gpxx:rpt) in between.
    /// </summary>
    public override GpxPointCollection<GpxPoint> ToGpxPoints()
    {
        var points = new GpxPointCollection<GpxPoint>();
        foreach (var routePoint in RoutePoints)
        {
            points.Add(routePoint);
            points.AddRange(routePoint.RoutePoints);
        }
        return points;
    }
}
