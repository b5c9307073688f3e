/*
 * Groups individual map modes into the provider family that serves them, either as an enum value
 * or as a display name. The two methods repeat the same case lists, so a mode added to one family
 * must be added to both switches to stay consistent.
 */
namespace DorsaTia.Models
{
    public class MapFamily
    {

        /// <summary>
        /// For example, AzureSatellite gives MapFamilyEnum.AzureMaps. Note that the Azure no-labels
        /// case uses the enum's own spelling "NoLables".
        /// </summary>
        public static MapFamilyEnum GetMapFamilyByMapMode(MapModeEnum mapMode)
        {
            
            switch (mapMode)
            {
                case MapModeEnum.Road:
                case MapModeEnum.Aerial:
                case MapModeEnum.AerialNoLabels:
                    return MapFamilyEnum.BingMaps;

                case MapModeEnum.AzureRoad:
                case MapModeEnum.AzureSatellite:
                case MapModeEnum.AzureSatelliteNoLables:
                    return MapFamilyEnum.AzureMaps;

                case MapModeEnum.GoogleMapsRoadMode:
                case MapModeEnum.GoogleMapsTrafficMode:
                case MapModeEnum.GoogleMapsTerrain:
                case MapModeEnum.GoogleMapsHybrid:
                    return MapFamilyEnum.GoogleMaps;

                case MapModeEnum.HereStandard:
                case MapModeEnum.HereTraffic:
                case MapModeEnum.HereRoad:
                case MapModeEnum.HereRoadVR:
                case MapModeEnum.HereRoadPOIs:
                case MapModeEnum.HereRoadDark:
                case MapModeEnum.HereRoadLite:
                case MapModeEnum.HereLogistics:
                case MapModeEnum.HereSatellite:
                case MapModeEnum.HereTopo:
                case MapModeEnum.HereTerrain:
                    return MapFamilyEnum.HereMaps;
            }

            // Any mode not listed above, which includes custom or future modes, gets None instead
            // of an exception.
            return MapFamilyEnum.None;
           
        }

        /// <summary>
        /// Returns the provider's name for grouped modes. For any other mode it returns the
        /// caller's fallback, so a custom layer can pass its own name and get it back unchanged.
        /// </summary>
        public static string GetDisplayText(MapModeEnum mapMode, string defaultValue)
        {
            switch (mapMode)
            {
                case MapModeEnum.Road:
                case MapModeEnum.Aerial:
                case MapModeEnum.AerialNoLabels:
                    return "Bing Maps";

                case MapModeEnum.AzureRoad:
                case MapModeEnum.AzureSatellite:
                case MapModeEnum.AzureSatelliteNoLables:
                    return "Azure Maps";

                case MapModeEnum.GoogleMapsRoadMode:
                case MapModeEnum.GoogleMapsTrafficMode:
                case MapModeEnum.GoogleMapsTerrain:
                case MapModeEnum.GoogleMapsHybrid:
                    return "Google Maps";
                case MapModeEnum.HereStandard:
                case MapModeEnum.HereTraffic:
                case MapModeEnum.HereRoad:
                case MapModeEnum.HereRoadVR:
                case MapModeEnum.HereRoadPOIs:
                case MapModeEnum.HereRoadDark:
                case MapModeEnum.HereRoadLite:
                case MapModeEnum.HereLogistics:
                case MapModeEnum.HereSatellite:
                case MapModeEnum.HereTopo:
                case MapModeEnum.HereTerrain:
                    return "Here Maps";
            }

            // The fallback may be null if the caller passes null. No other substitute is applied.
            return defaultValue;
        }
    }
}
