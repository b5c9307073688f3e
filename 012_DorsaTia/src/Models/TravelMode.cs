/*
 * Turns a TravelModeEnum value into its localized resource text, with one case per listed mode.
 */
using System;

namespace DorsaTia.Models
{
    public class TravelMode
    {
        public static string GetDisplayText(TravelModeEnum travelMode)
        {
            switch (travelMode)
            {
                // None gives an empty string, not null as TrackAutoSplitOptionHelper does for
                // Undefined, so the result can be shown or concatenated directly.
                case TravelModeEnum.None: return System.String.Empty;
                case TravelModeEnum.Car: return Properties.Resources.RoutingTravelModeCar;
                case TravelModeEnum.Truck: return Properties.Resources.RoutingTravelModeTruck;
                case TravelModeEnum.SmallTruck: return Properties.Resources.RoutingTravelModeSmallTruck;
                case TravelModeEnum.Motorcycle: return Properties.Resources.RoutingTravelModeMotorcycle;
                case TravelModeEnum.Scooter: return Properties.Resources.RoutingTravelModeScooter;
                case TravelModeEnum.Bicycle: return Properties.Resources.RoutingTravelModeBicycle;
                case TravelModeEnum.Walking: return Properties.Resources.RoutingTravelModeWalking;
                case TravelModeEnum.Hiking: return Properties.Resources.RoutingTravelModeHiking;
                case TravelModeEnum.MountainBike: return Properties.Resources.RoutingTravelModeMountainBike;
                case TravelModeEnum.RacingBike: return Properties.Resources.RoutingTravelModeRacingBike;
                case TravelModeEnum.AsTheCrowFlies: return Properties.Resources.RoutingTravelModeAsTheCrowFlies;
                case TravelModeEnum.Van: return Properties.Resources.RoutingTravelModeVan;
                // Walking, Hiking and Pedestrian are separate values with separate resource texts.
                case TravelModeEnum.Pedestrian: return Properties.Resources.RoutingTravelModePedestrian;
                case TravelModeEnum.Bus: return Properties.Resources.RoutingTravelModeBus;
                // Any value without a case here throws NotImplementedException naming that value,
                // so each enum member that can reach this method needs its own case.
                default: throw new NotImplementedException($"TravelModeEnum: {travelMode}");
            }
        }
    }
}
