/*
 * Describes which travel modes, optimizations, preferences and avoid options each routing provider
 * offers, and builds the localization keys for their display names. The lists form a chain:
 * TravelModes depends on the provider, Optimizations on the provider and mode, Preferences on the
 * provider and optimization, and Avoids on the provider and mode. Every lookup returns a newly
 * built array or list, and the default arm covers AsTheCrowFlies and any unmatched value. The
 * Valhalla...FuerDialog methods map a value chosen under another provider onto a value that
 * appears in the Valhalla lists. PreferenceAfterChange decides which preference survives a profile
 * change.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Central catalog of which travel modes, optimizations and preferences each routing
/// provider supports. It has no UI dependencies and only holds data.
/// </summary>
public static class RoutingProfileCatalog
{
    /// <summary>All providers shown in the settings view.</summary>
    public static readonly IReadOnlyList<RoutingTypeEnum> Providers = new[]
    {
        RoutingTypeEnum.Valhalla,
        RoutingTypeEnum.Azure,
        RoutingTypeEnum.Here,
        RoutingTypeEnum.Google,
        RoutingTypeEnum.GraphHopper,
        RoutingTypeEnum.AsTheCrowFlies
    };

    /// <summary>Travel modes a provider supports.</summary>
    public static IReadOnlyList<TravelModeEnum> TravelModes(RoutingTypeEnum type) => type switch
    {
        RoutingTypeEnum.Azure => new[] { TravelModeEnum.Car, TravelModeEnum.Motorcycle, TravelModeEnum.Truck, TravelModeEnum.Van, TravelModeEnum.Bus, TravelModeEnum.Bicycle, TravelModeEnum.Pedestrian },
        RoutingTypeEnum.Here => new[] { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.Scooter, TravelModeEnum.Bicycle, TravelModeEnum.Walking },
        RoutingTypeEnum.Google => new[] { TravelModeEnum.Car, TravelModeEnum.Bicycle, TravelModeEnum.Walking },
        RoutingTypeEnum.GraphHopper => new[] { TravelModeEnum.Car, TravelModeEnum.Truck, TravelModeEnum.SmallTruck, TravelModeEnum.Scooter, TravelModeEnum.Bicycle, TravelModeEnum.MountainBike, TravelModeEnum.RacingBike, TravelModeEnum.Walking, TravelModeEnum.Hiking },
        RoutingTypeEnum.Valhalla => new[] { TravelModeEnum.Motorcycle, TravelModeEnum.Car, TravelModeEnum.Bicycle, TravelModeEnum.Pedestrian, TravelModeEnum.SmallTruck, TravelModeEnum.Truck, TravelModeEnum.RacingBike, TravelModeEnum.MountainBike, TravelModeEnum.Walking, TravelModeEnum.Hiking },
        _ => new[] { TravelModeEnum.AsTheCrowFlies }
    };

    /// <summary>Optimizations per provider and travel mode.</summary>
    public static IReadOnlyList<RoutingOptimizationEnum> Optimizations(RoutingTypeEnum type, TravelModeEnum mode) => type switch
    {
        RoutingTypeEnum.Azure => new[]
        {
            RoutingOptimizationEnum.Eco, RoutingOptimizationEnum.Fastest, RoutingOptimizationEnum.Shortest, RoutingOptimizationEnum.Thrilling, RoutingOptimizationEnum.Alternatives,
            RoutingOptimizationEnum.EcoIgnoreTraffic, RoutingOptimizationEnum.FastestIgnoreTraffic, RoutingOptimizationEnum.ShortestIgnoreTraffic,
            RoutingOptimizationEnum.ThrillingIgnoreTraffic, RoutingOptimizationEnum.AlternativesIgnoreTraffic
        },
        RoutingTypeEnum.Here => mode == TravelModeEnum.Car || mode == TravelModeEnum.Truck || mode == TravelModeEnum.Scooter ?
            new[] { RoutingOptimizationEnum.Distance, RoutingOptimizationEnum.Time, RoutingOptimizationEnum.Scenic } :
            new[] { RoutingOptimizationEnum.Time },
        RoutingTypeEnum.Google => new[] { RoutingOptimizationEnum.TrafficUnawareGoogle, RoutingOptimizationEnum.TrafficAwareGoogle, RoutingOptimizationEnum.TrafficAwareOptimalGoogle },
        RoutingTypeEnum.GraphHopper => new[] { RoutingOptimizationEnum.StandardGraphHopper, RoutingOptimizationEnum.ScenicGraphHopper },
        RoutingTypeEnum.Valhalla => mode == TravelModeEnum.Motorcycle ?
            new[] { RoutingOptimizationEnum.Time, RoutingOptimizationEnum.Distance, RoutingOptimizationEnum.Allanex } :
            new[] { RoutingOptimizationEnum.Time, RoutingOptimizationEnum.Distance },
        _ => new[] { RoutingOptimizationEnum.Distance }
    };

    /// <summary>Preferences per provider and optimization.</summary>
    public static IReadOnlyList<RoutingPreferenceEnum> Preferences(RoutingTypeEnum type, RoutingOptimizationEnum opt) => type switch
    {
        RoutingTypeEnum.Azure => opt switch
        {
            RoutingOptimizationEnum.Thrilling or RoutingOptimizationEnum.ThrillingIgnoreTraffic =>
                new[] { RoutingPreferenceEnum.WindingnessLow, RoutingPreferenceEnum.WindingnessNormal, RoutingPreferenceEnum.WindingnessHigh },
            RoutingOptimizationEnum.Alternatives or RoutingOptimizationEnum.AlternativesIgnoreTraffic =>
                new[] { default(RoutingPreferenceEnum) },
            _ => new[] { RoutingPreferenceEnum.Time_01 }
        },
        RoutingTypeEnum.Here => opt == RoutingOptimizationEnum.Scenic ?
            new[] { RoutingPreferenceEnum.Curvy_04 } :
            new[] { RoutingPreferenceEnum.Manually, RoutingPreferenceEnum.Time_01, RoutingPreferenceEnum.Fast_02, RoutingPreferenceEnum.Balanced_03, RoutingPreferenceEnum.Curvy_04 },
        RoutingTypeEnum.Google => new[] { RoutingPreferenceEnum.Manually, RoutingPreferenceEnum.Time_01, RoutingPreferenceEnum.Balanced_03, RoutingPreferenceEnum.Curvy_04 },
        RoutingTypeEnum.GraphHopper => opt == RoutingOptimizationEnum.ScenicGraphHopper ?
            new[] { RoutingPreferenceEnum.Curvy_04 } :
            new[] { RoutingPreferenceEnum.Time_01 },
        RoutingTypeEnum.Valhalla => opt == RoutingOptimizationEnum.Allanex ?
            new[] { RoutingPreferenceEnum.WindingnessHigh, RoutingPreferenceEnum.Scenic } :
            new[] { RoutingPreferenceEnum.WindingnessLow, RoutingPreferenceEnum.WindingnessNormal, RoutingPreferenceEnum.WindingnessHigh },
        _ => new[] { RoutingPreferenceEnum.Time_01 }
    };

    /// <summary>Maps a travel mode to the value selectable in the Valhalla dialog.</summary>
    public static TravelModeEnum ValhallaTravelModeFuerDialog(TravelModeEnum mode) => mode switch
    {
        TravelModeEnum.Car or TravelModeEnum.Scooter or TravelModeEnum.Van or TravelModeEnum.Bus => TravelModeEnum.Car,
        TravelModeEnum.Bicycle or TravelModeEnum.Pedestrian or TravelModeEnum.Truck or TravelModeEnum.SmallTruck or TravelModeEnum.Walking or TravelModeEnum.Hiking or TravelModeEnum.MountainBike or TravelModeEnum.RacingBike => mode,
        _ => TravelModeEnum.Motorcycle
    };

    /// <summary>Maps an optimization to the value supported by the Valhalla dialog.</summary>
    public static RoutingOptimizationEnum ValhallaOptimizationFuerDialog(RoutingOptimizationEnum opt) => opt switch
    {
        RoutingOptimizationEnum.Distance or RoutingOptimizationEnum.Shortest or RoutingOptimizationEnum.ShortestIgnoreTraffic => RoutingOptimizationEnum.Distance,
        RoutingOptimizationEnum.Allanex => RoutingOptimizationEnum.Allanex,
        _ => RoutingOptimizationEnum.Time
    };

    /// <summary>Maps a preference to the value supported by the Valhalla dialog.</summary>
    public static RoutingPreferenceEnum ValhallaPreferenceFuerDialog(RoutingPreferenceEnum pref, RoutingOptimizationEnum opt = RoutingOptimizationEnum.None) => pref switch
    {
        RoutingPreferenceEnum.WindingnessNormal => RoutingPreferenceEnum.WindingnessNormal,

        RoutingPreferenceEnum.WindingnessHigh => RoutingPreferenceEnum.WindingnessHigh,
        RoutingPreferenceEnum.Scenic => opt == RoutingOptimizationEnum.Allanex ? RoutingPreferenceEnum.Scenic : RoutingPreferenceEnum.WindingnessNormal,
        _ => RoutingPreferenceEnum.WindingnessLow
    };

    /// <summary>Avoid options per provider and travel mode (order = order in the dialog).</summary>
    public static IReadOnlyList<AvoidDef> Avoids(RoutingTypeEnum type, TravelModeEnum mode)
    {
        // Builds the avoid entries in dialog order. Each AvoidDef takes a provider-specific
        // identifier, a localization key and an image name. The identifier spelling differs by
        // provider: "motorways" for Azure, "highway" for Here, "highways" for Google, GraphHopper
        // and Valhalla. The key and image are shared, so one label can map to different
        // identifiers.
        switch (type)
        {
            // Azure returns the same six entries for every travel mode. Motorcycle is the only
            // mode that gets a seventh entry, appended last. Car gives 6 entries, and Motorcycle
            // gives 7 with alreadyUsedRoads at the end.
            case RoutingTypeEnum.Azure:
            {
                // A List is used instead of an array so the motorcycle-only entry can be appended
                // after the shared six, which keeps the shared order intact.
                var azure = new List<AvoidDef>
                {
                    new("motorways", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png"),
                    new("tollRoads", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png"),
                    new("ferries", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png"),
                    new("borderCrossings", "Rp_Avoid_BorderCrossings", "RoutingAvoid-BorderCrossing.png"),
                    new("carpools", "Rp_Avoid_Carpools", "RoutingAvoid-Carpool.png"),
                    new("unpavedRoads", "Rp_Avoid_UnpavedRoads", "RoutingAvoid-UnpavedRoad.png")
                };
                // Motorcycle is the only mode tested, so Car, Truck, Bicycle and the other Azure
                // modes never receive alreadyUsedRoads.
                if (mode == TravelModeEnum.Motorcycle)
                    azure.Add(new AvoidDef("alreadyUsedRoads", "Rp_Avoid_AlreadyUsedRoads", "RoutingAvoid-AlreadyUsedRoad.png"));
                // A new list is built on every call, so the motorcycle append never carries over
                // into a later call for another mode.
                return azure;
            }
            // Here ignores the travel mode entirely and always returns the same four entries.
            // Tunnel appears only in this provider's list.
            case RoutingTypeEnum.Here:
                // "Rp_Avoid_Tunnel" and the tunnel image are referenced only in this branch.
                return new[]
                {
                    new AvoidDef("highway", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png"),
                    new AvoidDef("tollroad", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png"),
                    new AvoidDef("ferry", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png"),
                    new AvoidDef("tunnel", "Rp_Avoid_Tunnel", "RoutingAvoid-Tunnel.png")
                };
            // Google falls through to the GraphHopper arm, so both providers share one identifier
            // set: highways, tolls and ferry.
            case RoutingTypeEnum.Google:
            // The GraphHopper identifiers are therefore the same strings as Google's.
            case RoutingTypeEnum.GraphHopper:
                // Only Car gets the three avoids. Any other mode returns an empty array, for
                // example Bicycle under Google or Truck and Hiking under GraphHopper.
                return mode == TravelModeEnum.Car ? new[]
                {
                    new AvoidDef("highways", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png"),
                    new AvoidDef("tolls", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png"),
                    new AvoidDef("ferry", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png")
                } : Array.Empty<AvoidDef>();
            // The six Valhalla entries are built once per call and shared across the mode arms
            // below. Each arm then picks a subset in its own dialog order.
            case RoutingTypeEnum.Valhalla:
            {
                // The highways and toll entries are used only in the default arm, so bicycle and
                // walking modes never offer them.
                var highways = new AvoidDef("highways", "Rp_Avoid_Motorways", "RoutingAvoid-Highways.png");
                // Uses the same "tolls" identifier as the Google/GraphHopper branch.
                var toll = new AvoidDef("tolls", "Rp_Avoid_Tolls", "RoutingAvoid-Tolls.png");
                // Ferry is the only entry that appears in all three Valhalla arms.
                var ferry = new AvoidDef("ferry", "Rp_Avoid_Ferries", "RoutingAvoid-Ferry.png");
                // Uses the same "unpavedRoads" identifier as Azure's unpaved entry.
                var unpaved = new AvoidDef("unpavedRoads", "Rp_Avoid_UnpavedRoads", "RoutingAvoid-UnpavedRoad.png");
                // This is the only AvoidDef here with a fourth argument, an extra localization key
                // named "Rp_Prefer_UnpavedRoads_AllanexHint". Despite the method name, it is a
                // prefer option rather than an avoid.
                var preferUnpaved = new AvoidDef("preferUnpaved", "Rp_Prefer_UnpavedRoads", "RoutingPrefer-UnpavedRoad.png",
                    "Rp_Prefer_UnpavedRoads_AllanexHint");
                // The minor-roads preference appears only in the default arm. Bicycle, walking and
                // hiking modes never get it.
                var minor = new AvoidDef("preferMinorRoads", "Rp_Prefer_MinorRoads", "RoutingPrefer-MinorRoads.png");
                // MountainBike gives ferry, unpaved and preferUnpaved. Hiking gives ferry only.
                // Motorcycle, Car, Truck, SmallTruck and any other mode give all six, in the order
                // highways, toll, ferry, unpaved, preferUnpaved, minor.
                return mode switch
                {
                    TravelModeEnum.Bicycle or TravelModeEnum.MountainBike or TravelModeEnum.RacingBike => new[] { ferry, unpaved, preferUnpaved },
                    TravelModeEnum.Walking or TravelModeEnum.Hiking or TravelModeEnum.Pedestrian => new[] { ferry },
                    _ => new[] { highways, toll, ferry, unpaved, preferUnpaved, minor }
                };
            }
            // AsTheCrowFlies and any provider not listed above fall here.
            default:
                // These providers get an empty, shared array and therefore offer no avoid options.
                return Array.Empty<AvoidDef>();
        }
    }

    // === Keys of the localized display names ===

    public static string ProviderKey(RoutingTypeEnum t) => t switch
    {
        RoutingTypeEnum.Azure => "Rp_Provider_Azure",
        RoutingTypeEnum.Here => "Rp_Provider_Here",
        RoutingTypeEnum.Google => "Rp_Provider_Google",
        RoutingTypeEnum.GraphHopper => "Rp_Provider_GraphHopper",
        RoutingTypeEnum.Valhalla => "Rp_Provider_Valhalla",
        _ => "Rp_Provider_CrowFlies"
    };

    /// <summary>
    /// The key is the prefix plus the enum member's name. For example, Car gives "Rp_Mode_Car".
    /// Renaming an enum member silently changes the key it looks up.
    /// </summary>
    public static string TravelModeKey(TravelModeEnum m) => "Rp_Mode_" + m;
    /// <summary>
    /// Same naming rule as travel modes, e.g. Allanex gives "Rp_Opt_Allanex".
    /// </summary>
    public static string OptimizationKey(RoutingOptimizationEnum o) => "Rp_Opt_" + o;
    /// <summary>
    /// Scenic is the only preference whose key breaks the "Rp_Pref_" pattern and returns
    /// "Routing_PreferenceScenic". Any other value follows the pattern; for example, Curvy_04 gives
    /// "Rp_Pref_Curvy_04".
    /// </summary>
    public static string PreferenceKey(RoutingPreferenceEnum p) =>
        p == RoutingPreferenceEnum.Scenic ? "Routing_PreferenceScenic" : "Rp_Pref_" + p;

    /// <summary>
    /// Preference to keep after the routing profile changed: a saved Scenic becomes
    /// WindingnessHigh, every other value is reset (null).
    /// </summary>
    public static RoutingPreferenceEnum? PreferenceAfterChange(RoutingPreferenceEnum? bisher) =>
        bisher == RoutingPreferenceEnum.Scenic ? RoutingPreferenceEnum.WindingnessHigh : null;
}
