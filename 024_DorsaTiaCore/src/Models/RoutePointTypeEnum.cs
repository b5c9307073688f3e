/*
 * Point kinds 1 and 2; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum RoutePointTypeEnum
    {
        Undefined = 0,
        ShapingPoint = 1,
        ViaPoint = 2
    }
}
