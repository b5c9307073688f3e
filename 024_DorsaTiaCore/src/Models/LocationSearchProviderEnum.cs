/*
 * Explicit values 0 to 8; Google (6) and GoogleMaps (5) are distinct members with distinct
 * numbers.
 */
namespace DorsaTia.Core.Models
{
    public enum LocationSearchProviderEnum
    {
        Nominatim = 0,
        Photon = 1,
        OpenStreetMap = 2,
        AzureMaps = 3,
        HereMaps = 4,
        GoogleMaps = 5,
        // Von ProFeatures und 013 (PoiSearchQuellen) benutzt.
        Google = 6,
        GraphHopper = 7,
        Overpass = 8
    }
}
