using System;
using System.Collections.Generic;

namespace DorsaTia.Valhalla;

/// <summary>Geographic coordinate in WGS84 degrees.</summary>
public readonly struct ValhallaGeoPoint {
  public ValhallaGeoPoint(double lat, double lon) {
    Lat = lat;
    Lon = lon;
  }

  public double Lat { get; }
  public double Lon { get; }

  /// <summary>
  /// Coordinates are written as lat,lon with 6 decimals, for example 48.137154,11.576124. The
  /// format uses the current culture, so a comma decimal separator is possible.
  /// </summary>
  public override string ToString() => $"{Lat:F6},{Lon:F6}";
}

/// <summary>Routing travel mode.</summary>
public enum ValhallaTravelMode {
  Car,
  Truck,
  Bicycle,
  Pedestrian,
  Motorcycle,
  /// <summary>Same costing as <see cref="Car"/> (Valhalla's "auto").</summary>
  Auto = Car,
  /// <summary>Walking on trails: the pedestrian costing.</summary>
  Hiking = Pedestrian,
  /// <summary>Curvy motorcycle routing: the motorcycle costing.</summary>
  Curviest = Motorcycle,
}

/// <summary>Costing optimization preference.</summary>
public enum ValhallaOptimization {
  Fastest,
  Shortest,
  ShortestDistance = Shortest,
}

/// <summary>Bicycle type variants.</summary>
public enum ValhallaBicycleType {
  Default,
  Road,
  Mountain,
  Cross,
}

/// <summary>Curviness preference.</summary>
public enum ValhallaWindingness {
  None,
  Curvy,
  VeryCurvy,
  /// <summary>No curviness preference: same as <see cref="None"/>.</summary>
  Normal = None,
  Off = None,
  /// <summary>Strongest curviness preference: same as <see cref="VeryCurvy"/>.</summary>
  MoreCurvy = VeryCurvy,
  Highest = VeryCurvy,
}

/// <summary>Preference context.</summary>
public enum ValhallaPreferenceContext {
  Normal,
  /// <summary>
  /// The member name is kept exactly as the value stands.
  /// </summary>
  Allanex,
  /// <summary>Car profile: same rules as <see cref="Normal"/>.</summary>
  Car = Normal,
  Motorcycle,
}

/// <summary>
/// Route request options carrying the user's routing preferences.
/// </summary>
public sealed class ValhallaRouteOptions {
  public ValhallaTravelMode TravelMode { get; set; } = ValhallaTravelMode.Car;
  public bool AvoidHighways { get; set; }
  public bool AvoidTolls { get; set; }
  public bool AvoidFerries { get; set; }
  public ValhallaOptimization Optimization { get; set; }

  // Valhalla profile controls.
  public double? UseHighways { get; set; }
  public double? UseTrails { get; set; }
  public double? UseHills { get; set; }
  public ValhallaWindingness Windingness { get; set; } = ValhallaWindingness.None;
  public ValhallaBicycleType BicycleType { get; set; } = ValhallaBicycleType.Default;
  public bool AvoidUnpaved { get; set; }
  /// <summary>
  /// This is a plain int with no range check here, so out-of-range values pass through unchanged.
  /// </summary>
  public int HikingDifficulty { get; set; }
  public double? WalkingSpeedKmh { get; set; }
  public double? VehicleHeight { get; set; }
  public double? VehicleWidth { get; set; }
  public double? VehicleLength { get; set; }
  public double? VehicleWeight { get; set; }
  public bool PreferUnpaved { get; set; }
  public bool PreferMinorRoads { get; set; }
}

/// <summary>
/// A single turn-by-turn maneuver. <see cref="Type"/> carries Valhalla's
/// raw maneuver type number.
/// </summary>
public sealed class ValhallaManeuver {
  /// <summary>
  /// These are raw engine maneuver type codes. IsUturn depends on these two exact values, so keep
  /// them in sync with the engine's numbering.
  /// </summary>
  public const int TypeUturnRight = 12;
  public const int TypeUturnLeft = 13;

  public string Instruction { get; set; } = string.Empty;
  public ValhallaGeoPoint Location { get; set; }
  public int Type { get; set; }
  public bool IsUturn => Type == TypeUturnRight || Type == TypeUturnLeft;
  public double DistanceMeters { get; set; }
  public TimeSpan Duration { get; set; }
  /// <summary>
  /// The meaning of Offset is not defined in this file. It is left at its default unless a parser
  /// sets it.
  /// </summary>
  public int Offset { get; set; }
}

/// <summary>
/// Core route payload: total distance and duration, geometry and maneuvers.
/// </summary>
public sealed class ValhallaRouteResult {
  public double DistanceMeters { get; set; }
  public TimeSpan Duration { get; set; }
  /// <summary>
  /// Defaults to empty arrays rather than null, so a result with no route still enumerates safely.
  /// </summary>
  public IReadOnlyList<ValhallaGeoPoint> Points { get; set; } = Array.Empty<ValhallaGeoPoint>();
  public IReadOnlyList<ValhallaManeuver> Maneuvers { get; set; } = Array.Empty<ValhallaManeuver>();
}
