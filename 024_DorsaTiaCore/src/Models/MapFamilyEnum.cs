/*
 * Provider families 1 to 4, with None as the zero default.
 */
namespace DorsaTia.Core.Models
{    
    public enum MapFamilyEnum
    {
        None = 0,
        BingMaps = 1,
        AzureMaps = 2,
        HereMaps = 3,
        GoogleMaps = 4
    }
}
