using DorsaTia.Core.OsmExtras;
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models
{
    /// <summary>
    /// A second enum of the same name in another namespace; it has OfflineMap but no
    /// OfflineMapNight.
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
        OfflineMap
    }
}
