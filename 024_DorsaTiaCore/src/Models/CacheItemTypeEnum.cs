/*
 * Item kinds with explicit values 1 to 4; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum CacheItemTypeEnum
    {
        Undefined = 0,
        Track = 1,
        Route = 2,
        Waypoint = 3,
        RoutingOverlay = 4
    }
}
