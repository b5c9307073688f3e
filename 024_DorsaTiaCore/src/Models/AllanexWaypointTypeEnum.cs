/*
 * Value 0 combines the two kinds that values 1 and 2 name separately.
 */
namespace DorsaTia.Core.Models
{
    public enum AllanexWaypointTypeEnum
    {
        POIsAndRoutingOverlays = 0,
        POIs = 1,
        RoutingOverlays = 2
    }
}
