/*
 * Road kinds with explicit values 1 to 10; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum RoadTypeEnum
    {
        Undefined = 0,
        Road = 1,
        Highway = 2,
        Backroad = 3,
        GravelRoad = 4,
        DirtRoad = 5,
        BicycleTrail = 6,
        ScenicRoad = 7,
        OneWay = 8,
        Tunnel = 9,
        Ferry = 10
    }
}
