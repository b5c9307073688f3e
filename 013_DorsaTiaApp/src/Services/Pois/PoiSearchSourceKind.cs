namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Where POI search and import results come from.
/// </summary>
public enum PoiSearchSourceKind
{
    /// <summary>
    /// Unknown comes first, so a default or unset value means no known source.
    /// </summary>
    Unknown,
    Valhalla,
    GraphHopper,
    OpenStreetMap,
    Photo,
    Manual,

    /// <summary>HERE Search API</summary>
    HereMaps,

    /// <summary>Microsoft Azure Maps</summary>
    AzureMaps,

    /// <summary>Google Maps</summary>
    GoogleMaps,
}
