/*
 * Selects which route points count: AllPoints (0), ViaPoints (1) or StartFinish (2).
 */
namespace DorsaTia.Core.Models
{
    public enum AIDescriptionRoutePointTypeEnum
    {
        AllPoints,
        ViaPoints,
        StartFinish
    }
}
