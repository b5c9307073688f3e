/*
 * Undefined (0) first, then Walking (1) through Truck (8) in declaration order.
 */
namespace DorsaTia.Core.Models
{
    public enum VehicleTypeEnum
    {
        Undefined,
        Walking,
        Bicycle,
        Motorbike,
        Car,
        Van,
        RV,
        Bus,
        Truck
    }
}
