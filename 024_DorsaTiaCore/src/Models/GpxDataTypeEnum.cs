/*
 * GPX item kinds 1 to 3; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum GpxDataTypeEnum
    {
        Undefined = 0,
        Track = 1,
        Route = 2,
        WayPoint = 3
    }
}
