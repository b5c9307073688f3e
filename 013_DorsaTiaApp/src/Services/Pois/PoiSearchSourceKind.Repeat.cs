namespace DorsaTia.App.Services.Pois;

/// <summary>
/// POI source: map services (HERE Search, Azure Maps, Google Maps) and
/// OpenStreetMap data.
/// </summary>
public enum PoiSearchSourceKind
{
    /// <summary>HERE Search API</summary>
    HereMaps,

    /// <summary>OpenStreetMap</summary>
    OpenStreetMap,

    /// <summary>Microsoft Azure Maps</summary>
    AzureMaps,

    /// <summary>Google Maps</summary>
    GoogleMaps
}
