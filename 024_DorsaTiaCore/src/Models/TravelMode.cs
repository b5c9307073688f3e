/*
 * Turns a travel mode into the resource key name of its label. It uses nameof, so renaming a
 * resource property changes the key with it.
 */
using System;

namespace DorsaTia.Core.Models
{
    public class TravelMode
    {
        public static string GetDisplayText(TravelModeEnum travelMode)
        {
            switch (travelMode)
            {
                // None gives the empty string rather than a key name.
                case TravelModeEnum.None:
                    return string.Empty;
                case TravelModeEnum.Car:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeCar);
                case TravelModeEnum.Truck:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeTruck);
                case TravelModeEnum.SmallTruck:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeSmallTruck);
                case TravelModeEnum.Motorcycle:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeMotorcycle);
                case TravelModeEnum.Scooter:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeScooter);
                case TravelModeEnum.Bicycle:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeBicycle);
                case TravelModeEnum.Walking:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeWalking);
                case TravelModeEnum.Hiking:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeHiking);
                case TravelModeEnum.MountainBike:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeMountainBike);
                case TravelModeEnum.RacingBike:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeRacingBike);
                case TravelModeEnum.AsTheCrowFlies:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeAsTheCrowFlies);
                case TravelModeEnum.Van:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeVan);
                // Pedestrian and Walking are separate values with separate keys, and neither maps
                // to the other.
                case TravelModeEnum.Pedestrian:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModePedestrian);
                case TravelModeEnum.Bus:
                    return nameof(Resources.DorsaTiaResources.RoutingTravelModeBus);
                // A value with no case, such as one added to the enum later, throws
                // NotImplementedException. Its message is "TravelModeEnum: " followed by the
                // value.
                default:
                    throw new NotImplementedException($"TravelModeEnum: {travelMode}");
            }
        }
    }
}
