/*
 * Fifteen modes numbered 0 to 14 by declaration order; None is 0, and Pedestrian (14) is separate
 * from Walking (7).
 */
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models
{
    public enum TravelModeEnum
    {
        None,
        Car,
        Truck,
        SmallTruck,
        Motorcycle,
        Scooter,
        Bicycle,
        Walking,
        Hiking,
        MountainBike,
        RacingBike,
        AsTheCrowFlies,
        Van,
        Bus,
        Pedestrian
    }
}
