using DorsaTia.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Order decides the underlying integer values, so new modes go at the end to keep stored
    /// settings valid.
    /// </summary>
    public enum MapModeEnum
    {
        // Bing maps map
        Road, Aerial, AerialNoLabels,
        // here maps
        HereStandard, HereTraffic, HereRoad, HereRoadVR, HereRoadPOIs, HereRoadDark, HereRoadLite, HereLogistics, HereSatellite, HereTopo, HereTerrain,
        // azure maps
        AzureRoad, AzureSatellite, AzureSatelliteNoLables, 
        // OpenStreet maps
        OpenStreetMap, OSMTopoMap, OSMOutdoorMap, OSMHikingMap, OSMCyclingMap, OSMHorseRidingMap,
        // google maps
        GoogleMapsRoadMode, GoogleMapsTrafficMode, GoogleMapsTerrain, GoogleMapsHybrid,
        // Third Party maps
        NatGeo, Generic, Transportation, WaterColor, Light, Dark,BingMapsHybrid, WorldTopoMap, GrayScaleMap, WorldMap, Weather, TopPlus, Michelin,
        // Voll aus einem heruntergeladenen, vektoreigenen Kartenpaket.
        OfflineMap,
        /// <summary>
        /// Night variant of the offline map, drawn from the same downloaded package.
        /// </summary>
        OfflineMapNight
    }
}
