/*
 * Groups map modes by the provider behind them and gives that provider's name as text. Both
 * methods switch over the same sets of modes: three road and aerial modes, three Azure modes, four
 * Google modes and eleven Here modes. A mode added to one switch must be added to the other, or
 * the two will disagree about it.
 */
using DorsaTia.Core.Resources;
using DorsaTia.Core.Maps;

namespace DorsaTia.Core.Models
{
    public class MapFamily
    {
        /// <summary>
        /// Any mode that is not listed, including one added to the enum later, falls to the default
        /// and gives MapFamilyEnum.None rather than an error, so callers must handle None.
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
                default:
                    return MapFamilyEnum.None;
            }
        }

        /// <summary>
        /// Returns fixed English provider names, not resource key names, and a mode outside the
        /// four groups returns defaultValue exactly as passed, even when that is null. For example,
        /// HereTopo gives "Here Maps", while an unlisted mode with defaultValue "Custom" gives
        /// "Custom".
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
                default:
                    return defaultValue;
            }
        }
    }
}
