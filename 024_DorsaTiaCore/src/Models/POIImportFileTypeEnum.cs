/*
 * Import file formats with explicit values 0 to 6, CSV first.
 */
namespace DorsaTia.Core.Models
{
    public enum POIImportFileTypeEnum
    {
        CSV = 0,
        GeoJSON = 1,
        KAK = 2,
        KML = 3,
        KMZ = 4,
        GPX = 5,
        GPI = 6
    }
}
