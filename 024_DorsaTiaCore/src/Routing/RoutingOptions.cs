using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Immutable option set; derive variants with a with-expression. Unset bools are false, unset enums
/// take their zero value, and unset nullable weights and limits stay null so they can be told apart
/// from an explicit zero.
/// </summary>
public record RoutingOptions
{
    public TravelMode TravelMode { get; init; }
    public bool AvoidTolls { get; init; }
    public bool AvoidHighways { get; init; }
    public bool AvoidFerries { get; init; }
    public RouteOptimization Optimization { get; init; }
    public RouteWindingness Windingness { get; init; }
    public RouteBicycleType BicycleType { get; init; }
    public bool AvoidUnpaved { get; init; }
    public bool PreferUnpaved { get; init; }
    public bool PreferMinorRoads { get; init; }
    /// <summary>
    /// Plain int with no range check here; zero is the default when nothing is set.
    /// </summary>
    public int HikingDifficulty { get; init; }
    /// <summary>
    /// Name kept as it stands; only the flag itself is carried.
    /// </summary>
    public bool Allanex { get; init; }
    public bool PreferScenic { get; init; }

    /// <summary>
    /// Exakt gewähltes Routing-Profil. NULL heißt: nicht gesetzt.
    /// </summary>
    public RoutingOptimizationEnum? RawOptimization { get; init; }

    // Gewichtungen für Autobahnen, Wege und Steigungen. NULL heißt: nicht gesetzt.
    public double? UseHighways { get; init; }
    public double? UseTrails { get; init; }
    public double? UseHills { get; init; }

    /// <summary>
    /// Gehgeschwindigkeit (km/h).
    /// </summary>
    public double? WalkingSpeedKmh { get; init; }

    // Fahrzeugmaße: Höhe, Breite, Länge in Metern, Gewicht in Tonnen. NULL heißt: nicht
    // gesetzt.
    public double? VehicleHeightMeters { get; init; }
    /// <summary>
    /// Each limit is independent, so any subset may be null.
    /// </summary>
    public double? VehicleWidthMeters { get; init; }
    public double? VehicleLengthMeters { get; init; }
    public double? VehicleWeightTonnes { get; init; }
}
