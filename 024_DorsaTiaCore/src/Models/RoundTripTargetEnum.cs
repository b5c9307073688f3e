/*
 * Route (0), Track (1), or RouteAndTrack (2), which combines both.
 */
namespace DorsaTia.Core.Models
{
    public enum RoundTripTargetEnum
    {
        Route,
        Track,
        RouteAndTrack
    }
}
