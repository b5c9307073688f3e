using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>One segment of a geometry split at duplicate vertices.</summary>
/// <param name="Points">The geometry points of the segment.</param>
/// <param name="ColorIndex">The palette colour index assigned to the segment.</param>
public record RouteSegment(List<GeoLocation> Points, int ColorIndex);

/// <summary>One row in the waypoint detail listing.</summary>
/// <param name="Index">The 0-based waypoint index.</param>
/// <param name="Location">The waypoint location.</param>
/// <param name="DistToNextKm">Distance to the next waypoint in kilometres, or 0 if none.</param>
public record WaypointDetail(int Index, GeoLocation Location, double DistToNextKm)
{
    /// <summary>Gets the latitude formatted with five decimals.</summary>
    public string Lat => Location.Latitude.ToString("F5");
    /// <summary>Gets the longitude formatted with five decimals.</summary>
    public string Lon => Location.Longitude.ToString("F5");
    /// <summary>Gets the altitude in the current display unit, or an empty string.</summary>
    public string Alt => Location.Altitude.HasValue ? $"{DorsaTia.Core.Helpers.Einheiten.HoeheWert(Location.Altitude.Value):F0}" : "";
    /// <summary>Gets the distance to the next waypoint, or an empty string when unknown.</summary>
    public string Dist => DistToNextKm > 0.001 ? Core.Helpers.Einheiten.Distanz(DistToNextKm, 2) : "";
}

/// <summary>Pure rules for route-control point preservation.</summary>
public static class RoutePointRules
{
    /// <summary>Returns whether a deletion would drop below the route-control floor.</summary>
    /// <param name="realWaypointCount">The current real waypoint count.</param>
    /// <returns><see langword="true"/> when deletion is allowed.</returns>
    public static bool CanDeleteRoutePoint(int realWaypointCount) => realWaypointCount - 1 >= 2;
}
