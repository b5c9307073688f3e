/*
 * Model-layer enumerations for map display and tile caching, route calculation and export, POI and
 * GPX import, vehicles and user profiles. None of them holds logic. Most members take the
 * compiler's sequential values from zero, so inserting or reordering members changes the number of
 * every later member, and any integer stored from an older order would then read as a different
 * member. ImportPeriodEnum and OfflineMapQualityEnum set some values explicitly.
 */
namespace CalleLin.Core.Models;

/// <summary>
/// Road comes first and is 0, so an unset field of this type reads as Road.
/// </summary>
public enum MapModeEnum
{
    Road,
    Aerial,
    AerialNoLabels,
    HereStandard,
    HereTraffic,
    HereRoad,
    HereRoadVR,
    HereRoadPOIs,
    HereRoadDark,
    HereRoadLite,
    HereLogistics,
    HereSatellite,
    HereTopo,
    HereTerrain,
    AzureRoad,
    AzureSatellite,
    AzureSatelliteNoLables,
    OpenStreetMap,
    OSMTopoMap,
    OSMOutdoorMap,
    OSMHikingMap,
    OSMCyclingMap,
    OSMHorseRidingMap,
    GoogleMapsRoadMode,
    GoogleMapsTrafficMode,
    GoogleMapsTerrain,
    GoogleMapsHybrid,
    NatGeo,
    Generic,
    Transportation,
    WaterColor,
    Light,
    Dark,
    BingMapsHybrid,
    WorldTopoMap,
    GrayScaleMap,
    WorldMap,
    Weather,
    TopPlus,
    Michelin,
    OfflineMap
}

public enum MapFamilyEnum
{
    None,
    BingMaps,
    AzureMaps,
    HereMaps,
    GoogleMaps
}

/// <summary>
/// NoCaching is 0, so the default value of this type means no caching.
/// </summary>
public enum MapCachingModeEnum
{
    NoCaching,
    WhenTileIsRequested,
    FullBackgroundCaching
}

public enum AllanexWaypointTypeEnum
{
    POIsAndRoutingOverlays,
    POIs,
    RoutingOverlays
}

public enum RouteExportFileFormatEnum
{
    GPX,
    ITN
}

public enum RoutePointTypeEnum
{
    /// <summary>
    /// Undefined is 0, so an unset field or default(RoutePointTypeEnum) reads as Undefined rather
    /// than as a real point type.
    /// </summary>
    Undefined,
    ShapingPoint,
    ViaPoint
}

public enum ExportRouteProviderTypeEnum
{
    Undefined,
    TDNative,
    GarminOther,
    GarminNavigator,
    GarminXT,
    GarminXT2,
    TomTomITN,
    TomTomGPX,
    BaseCamp,
    BMWConnectedRideApp,
    BMWConnectedRideNavigator,
    BMWBimmer,
    JSON,
    GenericGPX,
    Application,
    Scenic,
    GoogleMaps,
    Track,
    BoschFlow,
    DMDHub,
    MRA
}

public enum ExportRouteTargetEnum
{
    Undefined,
    FileSystem,
    Device,
    BaseCamp,
    InstantSharing,
    Cloud,
    Application,
    TomTomPlan,
    ScenicWebApp
}

public enum POIExportProcedureEnum
{
    GPXToFileSystem,
    GPSBabelToGarminDevice,
    GPSBabelToTomTomDevice,
    POILoaderToHdOrGarminDevice,
    ASCToFileSystem
}

public enum GpxDataTypeEnum
{
    Undefined,
    Track,
    Route,
    WayPoint
}

public enum RoutingTypeEnum
{
    Bing,
    BingTruck,
    Azure,
    Here,
    Google,
    GraphHopper,
    AsTheCrowFlies,
    Valhalla
}

public enum RoutingOptimizationEnum
{
    None,
    Distance,
    Time,
    TimeWithTraffic,
    TimeAvoidClosure,
    Scenic,
    TrafficUnawareGoogle,
    TrafficAwareGoogle,
    TrafficAwareOptimalGoogle,
    StandardGraphHopper,
    ScenicGraphHopper,
    Eco,
    Fastest,
    Shortest,
    Thrilling,
    Alternatives,
    EcoIgnoreTraffic,
    FastestIgnoreTraffic,
    ShortestIgnoreTraffic,
    ThrillingIgnoreTraffic,
    AlternativesIgnoreTraffic,
    Allanex
}

public enum RoundTripTargetEnum
{
    Route,
    Track,
    RouteAndTrack
}

/// <summary>
/// Manually is 0. The numeric suffixes match the values (Time_01 is 1, Fast_02 is 2, Balanced_03 is
/// 3, Curvy_04 is 4), while the Windingness members continue at 5, 6 and 7 with no suffix.
/// </summary>
public enum RoutingPreferenceEnum
{
    Manually,
    Time_01,
    Fast_02,
    Balanced_03,
    Curvy_04,
    WindingnessLow,
    WindingnessNormal,
    WindingnessHigh
}

public enum ShapingPointOptionEnum
{
    Disabled,
    Auto,
    Manual
}

public enum ShapingPointSizeEnum
{
    Off,
    Small,
    Standard
}

/// <summary>
/// The MinDistance members are plain ordinals, not the numbers in their names: MinDistance25 is 4
/// and MinDistance200 is 11. Code that needs the distance must map each member to it rather than
/// cast.
/// </summary>
public enum TrackAutoSplitOptionEnum
{
    Undefined,
    AllRoutePoints,
    ViaPoints,
    POIs,
    MinDistance25,
    MinDistance50,
    MinDistance75,
    MinDistance100,
    MinDistance125,
    MinDistance150,
    MinDistance175,
    MinDistance200
}

public enum UserProfileModeEnum
{
    Undefined,
    Beginner,
    Advanced,
    Expert
}

/// <summary>
/// Ignore is 0, so an unset import option ignores waypoints rather than asking the user.
/// </summary>
public enum WayPointImportOptionEnum
{
    Ignore,
    TreatAsPOIs,
    TreatAsTracks,
    TreatAsRoutes,
    AskUser
}

/// <summary>
/// Member names are lowercase with underscores, so ToString() yields that exact text, for example
/// "amusement_park". Renaming a member changes that text.
/// </summary>
public enum POICategoryGoogleEnum
{
    None,
    accounting,
    airport,
    amusement_park,
    aquarium,
    art_gallery,
    atm,
    bakery,
    bank,
    bar,
    beauty_salon,
    bicycle_store,
    book_store,
    bowling_alley,
    bus_station,
    cafe,
    campground,
    car_dealer,
    car_rental,
    car_repair,
    car_wash,
    casino,
    cemetery,
    church,
    city_hall,
    clothing_store,
    convenience_store,
    courthouse,
    dentist,
    department_store,
    doctor,
    drugstore,
    electrician,
    electronics_store,
    embassy,
    fire_station,
    florist,
    funeral_home,
    furniture_store,
    gas_station,
    gym,
    hair_care,
    hardware_store,
    hindu_temple,
    home_goods_store,
    hospital,
    insurance_agency,
    jewelry_store,
    laundry,
    lawyer,
    library,
    light_rail_station,
    liquor_store,
    local_government_office,
    locksmith,
    lodging,
    meal_delivery,
    meal_takeaway,
    mosque,
    movie_rental,
    movie_theater,
    moving_company,
    museum,
    night_club,
    painter,
    park,
    parking,
    pet_store,
    pharmacy,
    physiotherapist,
    plumber,
    police,
    post_office,
    primary_school,
    real_estate_agency,
    restaurant,
    roofing_contractor,
    rv_park,
    school,
    secondary_school,
    shoe_store,
    shopping_mall,
    spa,
    stadium,
    storage,
    store,
    subway_station,
    supermarket,
    synagogue,
    taxi_stand,
    tourist_attraction,
    train_station,
    transit_station,
    travel_agency,
    university,
    veterinary_care,
    zoo
}

public enum POIImportFileTypeEnum
{
    CSV,
    GeoJSON,
    KAK,
    KML,
    KMZ,
    GPX
}

public enum POIColumnFormatEnum
{
    Undefined,
    Latitude,
    Longitude,
    Elevation,
    Name,
    Address,
    Description,
    Phone,
    Type,
    Category,
    Comment,
    Hyperlink
}

/// <summary>
/// DoNotCalculateBeforeConversion is 0, so the default value skips calculation.
/// </summary>
public enum RouteConversionEnum
{
    DoNotCalculateBeforeConversion,
    CalculateBeforeConversion
}

/// <summary>
/// This is a separate type from TravelMode in CalleLin.Core.Routing. The two do not share numeric
/// values, so a cast between them is not a mapping.
/// </summary>
public enum TravelModeEnum
{
    /// <summary>
    /// None takes 0, so Car is 1 here while Car is 0 in the Routing TravelMode. Casting this Car
    /// across yields Truck there.
    /// </summary>
    None,
    Car,
    Truck,
    SmallTruck,
    Motorcycle,
    Scooter,
    Bicycle,
    Walking,
    Hiking,
    MountainBike,
    RacingBike,
    AsTheCrowFlies,
    Van,
    Bus,
    Pedestrian
}

public enum FuelTypeEnum
{
    Undefined,
    Gasoline,
    Diesel,
    Propane,
    Hybrid,
    Electric
}

public enum VehicleTypeEnum
{
    Undefined,
    Walking,
    Bicycle,
    Motorbike,
    Car,
    Van,
    RV,
    Bus,
    Truck
}

/// <summary>
/// All is 0 and LastDay through LastWeek run 1 to 7. The explicit values then jump to 14 and 31, so
/// each value after All equals the day count in its name, and a member appended after LastMonth
/// would get 32.
/// </summary>
public enum ImportPeriodEnum
{
    All,
    LastDay,
    LastTwoDays,
    LastThreeDays,
    LastFourDays,
    LastFiveDays,
    LastSixDays,
    LastWeek,
    LastTwoWeeks = 14,
    LastMonth = 31
}

/// <summary>
/// All values are explicit odd numbers stepping by two. default(OfflineMapQualityEnum) is therefore
/// 0, which matches no named member.
/// </summary>
public enum OfflineMapQualityEnum
{
    Low = 9,
    Medium = 11,
    High = 13,
    Higher = 15,
    SuperHigh = 17
}

public enum RoadTypeEnum
{
    Undefined,
    Road,
    Highway,
    Backroad,
    GravelRoad,
    DirtRoad,
    BicycleTrail,
    ScenicRoad,
    OneWay,
    Tunnel,
    Ferry
}

public enum NavigateTrackOrRouteEnum
{
    Start,
    Next,
    Prev,
    End
}
