/*
 * Base-map source to request; the values run implicitly from 0, so inserting a member shifts every
 * later number, including the online providers.
 */
namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Auswahl der anzufordernden Grundkarten-Quelle.
    /// </summary>
    public enum BaseMapModeEnum
    {
        Mercator,
        Road,
        Aerial,
        AerialNoLabels,
        World,
        Ocean,
        HillShading,
        WaterColor,
        Dark,

        // Online-Anbieter
        AzureRoad,
        AzureSatellite,
        HereStandard,
        HereRoad,
        HereSatellite,
        GoogleRoad,
        OpenStreetMap,
    }
}
