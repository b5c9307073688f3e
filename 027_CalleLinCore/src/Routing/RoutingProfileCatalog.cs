/*
 * Answers, for each routing provider, which travel modes it offers, which optimizations a given
 * mode allows, which preferences a given optimization allows and which road features a mode can
 * avoid, plus the localization keys for all of these. The lookups form a chain: a caller picks a
 * provider from Providers and passes it to TravelModes, then feeds the chosen mode to
 * Optimizations and Avoids and the chosen optimization to Preferences. Each lookup is a stateless
 * switch over the enums. AsTheCrowFlies has no case of its own anywhere, so every unlisted
 * provider value gets exactly the same answers it does from the default arms.
 */
using CalleLin.Core.Models;

namespace CalleLin.Core.Routing;

/// <summary>
/// One avoidance option, where Value differs per provider while LabelKey and Icon are shared. For
/// example, the label Rp_Avoid_Motorways pairs with "motorways" for Azure, "highway" for Here and
/// "highways" for Google, GraphHopper and Valhalla.
/// </summary>
public sealed record AvoidDef(string Value, string LabelKey, string Icon);

/// <summary>
/// Static catalog of which travel modes, optimizations, preferences and avoidance
/// options each supported provider offers.
/// </summary>
public static class RoutingProfileCatalog
{
    /// <summary>
    /// Fixed order of the six providers; the last one is served by the default arms of every lookup
    /// below.
    /// </summary>
    public static readonly IReadOnlyList<RoutingTypeEnum> Providers =
    [
        RoutingTypeEnum.Azure, RoutingTypeEnum.Here, RoutingTypeEnum.Google,
        RoutingTypeEnum.GraphHopper, RoutingTypeEnum.Valhalla,
        RoutingTypeEnum.AsTheCrowFlies
    ];

    /// <summary>
    /// Modes depend on the provider alone, and any unlisted provider gets the single AsTheCrowFlies
    /// mode. Mode names vary by provider: Azure lists Pedestrian where Here, Google, GraphHopper
    /// and Valhalla list Walking.
    /// </summary>
    public static IReadOnlyList<TravelModeEnum> TravelModes(RoutingTypeEnum type) => type switch
    {
        RoutingTypeEnum.Azure => [TravelModeEnum.Car, TravelModeEnum.Motorcycle, TravelModeEnum.Truck,
            TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Bicycle, TravelModeEnum.Pedestrian],
        RoutingTypeEnum.Here => [TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Scooter,
            TravelModeEnum.Bicycle, TravelModeEnum.Walking],
        RoutingTypeEnum.Google => [TravelModeEnum.Car, TravelModeEnum.Bicycle, TravelModeEnum.Walking],
        RoutingTypeEnum.GraphHopper => [TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.SmallTruck,
            TravelModeEnum.Scooter, TravelModeEnum.Bicycle, TravelModeEnum.MountainBike,
            TravelModeEnum.RacingBike, TravelModeEnum.Walking, TravelModeEnum.Hiking],
        RoutingTypeEnum.Valhalla => [TravelModeEnum.Car, TravelModeEnum.Motorcycle, TravelModeEnum.Truck,
            TravelModeEnum.Bus, TravelModeEnum.Scooter, TravelModeEnum.Bicycle,
            TravelModeEnum.MountainBike, TravelModeEnum.RacingBike, TravelModeEnum.Walking,
            TravelModeEnum.Hiking],
        _ => [TravelModeEnum.AsTheCrowFlies]
    };

    /// <summary>
    /// Choices depend on the mode only for Here and Valhalla. For Here, Car, Truck and Scooter get
    /// Distance, Time and Scenic, every other mode only Time. For Valhalla, Motorcycle alone adds
    /// Allanex to the Car set.
    /// </summary>
    public static IReadOnlyList<RoutingOptimizationEnum> Optimizations(
        RoutingTypeEnum type, TravelModeEnum mode) => type switch
    {
        RoutingTypeEnum.Azure => [RoutingOptimizationEnum.Eco, RoutingOptimizationEnum.Fastest,
            RoutingOptimizationEnum.Shortest, RoutingOptimizationEnum.Thrilling,
            RoutingOptimizationEnum.Alternatives, RoutingOptimizationEnum.EcoIgnoreTraffic,
            RoutingOptimizationEnum.FastestIgnoreTraffic, RoutingOptimizationEnum.ShortestIgnoreTraffic,
            RoutingOptimizationEnum.ThrillingIgnoreTraffic, RoutingOptimizationEnum.AlternativesIgnoreTraffic],
        RoutingTypeEnum.Here => mode is TravelModeEnum.Car or TravelModeEnum.Truck or TravelModeEnum.Scooter
            ? [RoutingOptimizationEnum.Distance, RoutingOptimizationEnum.Time, RoutingOptimizationEnum.Scenic]
            : [RoutingOptimizationEnum.Time],
        RoutingTypeEnum.Google => [RoutingOptimizationEnum.TrafficUnawareGoogle,
            RoutingOptimizationEnum.TrafficAwareGoogle, RoutingOptimizationEnum.TrafficAwareOptimalGoogle],
        RoutingTypeEnum.GraphHopper => [RoutingOptimizationEnum.StandardGraphHopper,
            RoutingOptimizationEnum.ScenicGraphHopper],
        RoutingTypeEnum.Valhalla => mode switch
        {
            TravelModeEnum.Car => [RoutingOptimizationEnum.Fastest, RoutingOptimizationEnum.Shortest,
                RoutingOptimizationEnum.Thrilling],
            TravelModeEnum.Motorcycle => [RoutingOptimizationEnum.Fastest, RoutingOptimizationEnum.Shortest,
                RoutingOptimizationEnum.Thrilling, RoutingOptimizationEnum.Allanex],
            _ => [RoutingOptimizationEnum.Fastest, RoutingOptimizationEnum.Shortest]
        },
        _ => [RoutingOptimizationEnum.Distance]
    };

    /// <summary>
    /// The result depends on provider and optimization only, never on the mode. For both Thrilling
    /// variants Azure offers three windingness levels, and for both Alternatives variants a
    /// one-entry list holding the enum's default value. Here narrows Scenic to Curvy_04, and
    /// GraphHopper maps ScenicGraphHopper to Curvy_04 and everything else to Time_01. Valhalla
    /// gives Thrilling two windingness levels and Allanex only WindingnessHigh. Google ignores the
    /// optimization entirely, and no arm returns an empty list.
    /// </summary>
    public static IReadOnlyList<RoutingPreferenceEnum> Preferences(
        RoutingTypeEnum type, RoutingOptimizationEnum opt) => type switch
    {
        RoutingTypeEnum.Azure => opt switch
        {
            RoutingOptimizationEnum.Thrilling or RoutingOptimizationEnum.ThrillingIgnoreTraffic =>
                [RoutingPreferenceEnum.WindingnessLow, RoutingPreferenceEnum.WindingnessNormal,
                RoutingPreferenceEnum.WindingnessHigh],
            RoutingOptimizationEnum.Alternatives or RoutingOptimizationEnum.AlternativesIgnoreTraffic =>
                [default(RoutingPreferenceEnum)],
            _ => [RoutingPreferenceEnum.Time_01]
        },
        RoutingTypeEnum.Here => opt == RoutingOptimizationEnum.Scenic
            ? [RoutingPreferenceEnum.Curvy_04]
            : [RoutingPreferenceEnum.Manually, RoutingPreferenceEnum.Time_01, RoutingPreferenceEnum.Fast_02,
               RoutingPreferenceEnum.Balanced_03, RoutingPreferenceEnum.Curvy_04],
        RoutingTypeEnum.Google =>
            [RoutingPreferenceEnum.Manually, RoutingPreferenceEnum.Time_01,
             RoutingPreferenceEnum.Balanced_03, RoutingPreferenceEnum.Curvy_04],
        RoutingTypeEnum.GraphHopper => opt == RoutingOptimizationEnum.ScenicGraphHopper
            ? [RoutingPreferenceEnum.Curvy_04] : [RoutingPreferenceEnum.Time_01],
        RoutingTypeEnum.Valhalla => opt switch
        {
            RoutingOptimizationEnum.Thrilling =>
                [RoutingPreferenceEnum.WindingnessNormal, RoutingPreferenceEnum.WindingnessHigh],
            RoutingOptimizationEnum.Allanex => [RoutingPreferenceEnum.WindingnessHigh],
            _ => [RoutingPreferenceEnum.Time_01]
        },
        _ => [default(RoutingPreferenceEnum)]
    };

    /// <summary>
    /// Only Azure, Google/GraphHopper and Valhalla look at the mode; Here returns the same four
    /// options for every mode, and unlisted providers get an empty list.
    /// </summary>
    public static IReadOnlyList<AvoidDef> Avoids(RoutingTypeEnum type, TravelModeEnum mode)
    {
        switch (type)
        {
            case RoutingTypeEnum.Azure:
                var azure = new List<AvoidDef>
                {
                    new("motorways", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png"),
                    new("tollRoads", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png"),
                    new("ferries", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png"),
                    new("borderCrossings", "Rp_Avoid_BorderCrossings", "RoutingAvoid-BorderCrossing.png"),
                    new("carpools", "Rp_Avoid_Carpools", "RoutingAvoid-Carpool.png"),
                    new("unpavedRoads", "Rp_Avoid_UnpavedRoads", "RoutingAvoid-UnpavedRoad.png")
                };
                // Motorcycle is the only mode that adds a seventh Azure option, appended last, so
                // Azure lists for car and motorcycle share their first six entries in the same
                // order.
                if (mode == TravelModeEnum.Motorcycle)
                    azure.Add(new AvoidDef("alreadyUsedRoads", "Rp_Avoid_AlreadyUsedRoads",
                        "RoutingAvoid-AlreadyUsedRoad.png"));
                return azure;
            case RoutingTypeEnum.Here:
                return
                [
                    new("highway", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png"),
                    new("tollroad", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png"),
                    new("ferry", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png"),
                    new("tunnel", "Rp_Avoid_Tunnel", "RoutingAvoid-Tunnel.png")
                ];
            // Google and GraphHopper share one arm: Car gets highways, tolls and ferry, and any
            // other mode, Truck or Bicycle included, gets no avoidance options at all.
            case RoutingTypeEnum.Google:
            case RoutingTypeEnum.GraphHopper:
                return mode == TravelModeEnum.Car
                    ? new AvoidDef[]
                    {
                        new("highways", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png"),
                        new("tolls", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png"),
                        new("ferry", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png"),
                    }
                    : [];
            case RoutingTypeEnum.Valhalla:
                // The four options are built once and reused across the mode arms below, so each
                // arm returns them in the same relative order.
                var highways = new AvoidDef("highways", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png");
                var tolls = new AvoidDef("tolls", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png");
                var ferry = new AvoidDef("ferry", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png");
                var unpaved = new AvoidDef("unpavedRoads", "Rp_Avoid_UnpavedRoads",
                    "RoutingAvoid-UnpavedRoad.png");
                // Any bike mode drops highways and tolls, and any foot mode keeps only ferry.
                // Every other mode, such as Car, Truck, Bus, Motorcycle or Scooter, gets all four.
                return mode switch
                {
                    TravelModeEnum.Bicycle or TravelModeEnum.MountainBike or TravelModeEnum.RacingBike
                        => [ferry, unpaved],
                    TravelModeEnum.Walking or TravelModeEnum.Hiking or TravelModeEnum.Pedestrian
                        => [ferry],
                    _ => [highways, tolls, ferry, unpaved]
                };
            // Covers AsTheCrowFlies and any unlisted provider.
            default:
                return [];
        }
    }

    /// <summary>
    /// Valhalla maps to the key Rp_Provider_Offline rather than one carrying its own name, and
    /// AsTheCrowFlies, like any unlisted value, falls back to Rp_Provider_CrowFlies.
    /// </summary>
    public static string ProviderKey(RoutingTypeEnum t) => t switch
    {
        RoutingTypeEnum.Azure => "Rp_Provider_Azure",
        RoutingTypeEnum.Here => "Rp_Provider_Here",
        RoutingTypeEnum.Google => "Rp_Provider_Google",
        RoutingTypeEnum.GraphHopper => "Rp_Provider_GraphHopper",
        RoutingTypeEnum.Valhalla => "Rp_Provider_Offline",
        _ => "Rp_Provider_CrowFlies"
    };

    /// <summary>
    /// The key is the prefix plus the enum member's name, e.g. TravelModeEnum.MountainBike gives
    /// "Rp_Mode_MountainBike", so renaming an enum member changes its key.
    /// </summary>
    public static string TravelModeKey(TravelModeEnum m) => "Rp_Mode_" + m;
    /// <summary>
    /// Same scheme: RoutingOptimizationEnum.ScenicGraphHopper yields "Rp_Opt_ScenicGraphHopper".
    /// </summary>
    public static string OptimizationKey(RoutingOptimizationEnum o) => "Rp_Opt_" + o;
    /// <summary>
    /// Underscores in member names stay in the key, so Time_01 becomes "Rp_Pref_Time_01".
    /// </summary>
    public static string PreferenceKey(RoutingPreferenceEnum p) => "Rp_Pref_" + p;
}
