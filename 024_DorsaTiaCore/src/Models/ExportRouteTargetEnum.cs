/*
 * Export destinations with explicit values 1 to 8; Undefined is the zero default.
 */
namespace DorsaTia.Core.Models
{
    public enum ExportRouteTargetEnum
    {
        Undefined = 0,
        FileSystem = 1,
        Device = 2,
        BaseCamp = 3,
        InstantSharing = 4,
        Cloud = 5,
        Application = 6,
        TomTomPlan = 7,
        ScenicWebApp = 8
    }
}
