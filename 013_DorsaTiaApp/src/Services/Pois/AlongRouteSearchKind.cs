namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Kind of a POI search along the route.
/// </summary>
public enum AlongRouteSearchKind
{
    /// <summary>Gas stations.</summary>
    GasStations,

    /// <summary>Charging stations.</summary>
    ChargingStations,

    /// <summary>Speed cameras.</summary>
    SpeedCameras,
}
