/*
 * Adjusts routing options from a profile's travel mode and returns a modified copy through record
 * with-expressions. A null profile or an unhandled mode returns the options unchanged.
 */
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing;

public static class IntegratedRoutingCosting
{
    /// <summary>
    /// Fixed vehicle dimensions in metres and weight in tonnes, applied for SmallTruck mode; the
    /// Lkw set below applies for Truck.
    /// </summary>
    public const double WohnmobilHoehe = 3.30;
    public const double WohnmobilBreite = 2.35;
    public const double WohnmobilLaenge = 7.50;
    public const double WohnmobilGewicht = 3.50;

    public const double LkwHoehe = 4.00;
    public const double LkwBreite = 2.55;
    public const double LkwLaenge = 12.00;
    public const double LkwGewicht = 18.00;

    public const double LaufenKmh = 5;
    public const int WandernSchwierigkeit = 4;

    public static RoutingOptions Apply(RoutingOptions options, RoutingProfile? profile)
    {
        if (profile == null) return options;

        // The profile's stored mode number is cast directly, so it must line up with the
        // TravelModeEnum values.
        TravelModeEnum mode = (TravelModeEnum)profile.RoutingTravelMode;
        // The avoid text is compared case-insensitively, so "Avoid Highways" matches; it only
        // affects Motorcycle mode.
        string avoids = (profile.RoutingAvoids ?? string.Empty).ToLowerInvariant();
        bool highways = avoids.Contains("motorway") || avoids.Contains("highway");

        switch (mode)
        {
            case TravelModeEnum.Motorcycle:
                // Motorcycle always sets trails to 0; highways drop to 0 only when the avoid text
                // asks for it, otherwise the incoming value is kept.
                return options with
                {
                    UseHighways = highways ? 0 : options.UseHighways,
                    UseTrails = 0.0
                };

            case TravelModeEnum.SmallTruck:
                return options with
                {
                    VehicleHeightMeters = WohnmobilHoehe,
                    VehicleWidthMeters = WohnmobilBreite,
                    VehicleLengthMeters = WohnmobilLaenge,
                    VehicleWeightTonnes = WohnmobilGewicht
                };

            case TravelModeEnum.Truck:
                return options with
                {
                    VehicleHeightMeters = LkwHoehe,
                    VehicleWidthMeters = LkwBreite,
                    VehicleLengthMeters = LkwLaenge,
                    VehicleWeightTonnes = LkwGewicht
                };

            case TravelModeEnum.MountainBike:
                return options with { UseTrails = 0.9 };

            case TravelModeEnum.Walking:
                // A positive average speed from the profile wins; zero or negative falls back to
                // LaufenKmh.
                return options with
                {
                    WalkingSpeedKmh = profile.RoutingAverageDrivingSpeed > 0
                        ? profile.RoutingAverageDrivingSpeed
                        : LaufenKmh
                };

            case TravelModeEnum.Hiking:
                return options with { HikingDifficulty = WandernSchwierigkeit, UseHills = 1.0 };

            default:
                return options;
        }
    }
}
