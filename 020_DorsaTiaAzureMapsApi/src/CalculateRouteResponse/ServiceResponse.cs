using System;
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api.CalculateRouteResponse
{
  /// <summary>
  /// Response of the route directions service: the calculated routes, or an error when none was found.
  /// Property names match the JSON keys as written.
  /// </summary>
  public class ServiceResponse
  {
    public string formatVersion { get; set; }
    public List<Route> routes { get; set; }
    public Error error { get; set; }
  }

  /// <summary>
  /// Error returned instead of routes.
  /// </summary>
  public class Error
  {
    public string code { get; set; }
    public string message { get; set; }
  }

  /// <summary>
  /// One calculated route; each leg runs between two consecutive waypoints.
  /// Guidance is only present when instructions were requested.
  /// </summary>
  public class Route
  {
    public Summary summary { get; set; }
    public List<RouteLeg> legs { get; set; }
    public Guidance guidance { get; set; }
  }

  /// <summary>
  /// Length and times of a route or of one leg.
  /// </summary>
  public class Summary
  {
    public int lengthInMeters { get; set; }
    public int travelTimeInSeconds { get; set; }
    public int trafficDelayInSeconds { get; set; }
    public int trafficLengthInMeters { get; set; }
    public DateTime departureTime { get; set; }
    public DateTime arrivalTime { get; set; }
  }

  /// <summary>
  /// The points of one leg, in driving order.
  /// </summary>
  public class RouteLeg
  {
    public Summary summary { get; set; }
    public List<LatLongPair> points { get; set; }
  }

  public class LatLongPair
  {
    public double latitude { get; set; }
    public double longitude { get; set; }
  }

  /// <summary>
  /// Turn-by-turn guidance of a route.
  /// </summary>
  public class Guidance
  {
    public List<Instruction> instructions { get; set; }
  }

  /// <summary>
  /// One guidance instruction; routeOffsetInMeters counts from the start of the route.
  /// combinedMessage is only set when two maneuvers are announced together.
  /// </summary>
  public class Instruction
  {
    public int routeOffsetInMeters { get; set; }
    public int travelTimeInSeconds { get; set; }
    public LatLongPair point { get; set; }
    public int pointIndex { get; set; }
    public string instructionType { get; set; }
    public string street { get; set; }
    public string drivingSide { get; set; }
    public string maneuver { get; set; }
    public string message { get; set; }
    public string combinedMessage { get; set; }
    public int turnAngleInDecimalDegrees { get; set; }
  }
}
