/*
 * Export formats or target programs with explicit values 0 to 21. Undefined is 0, and because
 * every number is written out, reordering the members would leave each one's value unchanged.
 */
namespace DorsaTia.Core.Models
{
    public enum ExportRouteProviderTypeEnum
    {
        Undefined = 0,
        TDNative = 1,
        GarminOther = 2,
        GarminNavigator = 3,
        GarminXT = 4,
        GarminXT2 = 5,
        TomTomITN = 6,
        TomTomGPX = 7,
        BaseCamp = 8,
        BMWConnectedRideApp = 9,
        BMWConnectedRideNavigator = 10,
        BMWBimmer = 11,
        JSON = 12,
        GenericGPX = 13,
        Application = 14,
        Scenic = 15,
        GoogleMaps = 16,
        Track = 17,
        BoschFlow = 18,
        DMDHub = 19,
        MRA = 20,
        TDM = 21
    }
}
