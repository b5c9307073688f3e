/*
 * Builds the localized choice lists for vehicle and fuel types from the selectable values on
 * Vehicle. Each enum value is paired with text looked up under a prefix plus the value's name,
 * e.g. FuelTypeEnum.Undefined uses the key Veh_Fuel_Undefined. Each read of either list builds a
 * new list.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.App.Localization;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels.Garage
{
    public static class GarageOptions
    {
        public static IReadOnlyList<NamedOption<FuelTypeEnum>> FuelTypes =>
            Vehicle.SelectableFuelTypes
                .Select(f => new NamedOption<FuelTypeEnum>(f, TextFor(f)))
                .ToList();

        public static IReadOnlyList<NamedOption<VehicleTypeEnum>> VehicleTypes =>
            Vehicle.SelectableVehicleTypes
                .Select(v => new NamedOption<VehicleTypeEnum>(v, TextFor(v)))
                .ToList();

        public static string TextFor(FuelTypeEnum fuel) => Loc.Instance["Veh_Fuel_" + fuel];
        public static string TextFor(VehicleTypeEnum type) => Loc.Instance["Veh_Type_" + type];
    }
}
