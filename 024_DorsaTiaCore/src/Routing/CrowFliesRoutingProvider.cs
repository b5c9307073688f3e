/*
 * Builds a straight-line route through the given waypoints without calling any service. It fills
 * each leg with interpolated points and estimates the duration from a fixed speed per travel mode.
 */
using System.Linq;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

public class CrowFliesRoutingProvider : IRoutingProvider
{
    public string Name => "CrowFlies";
    public string DisplayName => "Straight Line";
    public bool IsAvailable => true;
    
    public Task<RouteResult> CalculateRouteAsync(IReadOnlyList<GeoLocation> waypoints, RoutingOptions options, CancellationToken cancellationToken = default)
    {
        if (waypoints.Count < 2) throw new ArgumentException("Need at least 2 waypoints");
        
        var routePoints = new List<GeoLocation>();
        double totalDistance = 0;
        
        for (int i = 0; i < waypoints.Count - 1; i++)
        {
            var from = waypoints[i];
            var to = waypoints[i + 1];
            totalDistance += from.DistanceTo(to);
            routePoints.Add(from);
            // Roughly one segment per kilometre, with at least two: a 3,500 m leg gives 3 segments
            // and adds points at one and two thirds of the way.
            int segments = Math.Max(2, (int)(from.DistanceTo(to) / 1000));
            for (int j = 1; j < segments; j++)
            {
                double t = (double)j / segments;
                routePoints.Add(new GeoLocation(
                    from.Latitude + (to.Latitude - from.Latitude) * t,
                    from.Longitude + (to.Longitude - from.Longitude) * t));
            }
        }
        routePoints.Add(waypoints[waypoints.Count - 1]);
        
        // Pedestrian uses 5 km/h, bicycle 20 km/h and any other mode 80 km/h; 80 km at 80 km/h
        // gives a one-hour duration.
        double speedKmh = options.TravelMode == TravelMode.Pedestrian ? 5 : 
                         options.TravelMode == TravelMode.Bicycle ? 20 : 80;
        
        // One maneuver per waypoint, labelled Start, Via point i or Arrive, each carrying the
        // distance to the next waypoint and 0 for the last one.
        return Task.FromResult(new RouteResult
        {
            Points = routePoints,
            DistanceMeters = totalDistance,
            Duration = TimeSpan.FromHours(totalDistance / 1000 / speedKmh),
            Maneuvers = waypoints.Select((wp, i) => new RouteManeuver
            {
                Location = wp,
                Instruction = i == 0 ? "Start" : i == waypoints.Count - 1 ? "Arrive" : $"Via point {i}",
                DistanceMeters = i < waypoints.Count - 1 ? wp.DistanceTo(waypoints[i + 1]) : 0
            }).ToList()
        });
    }
}
