namespace DorsaTia.Core.Routing;

/// <summary>
/// Anfragenhöchstzahlen je Anbieter.
/// </summary>
public static class RoutingRequestLimits
{
    /// <summary>Straße und Fußgängerweg (Valhalla).</summary>
    public const int IntegratedRoutingWithoutPro = 50;

    /// <summary>Google Maps.</summary>
    public const int GoogleMaps = 27;

    /// <summary>GraphHopper.</summary>
    public const int GraphHopper = 30;

    /// <summary>Here.</summary>
    public const int Here = 41;

    /// <summary>Azure Maps.</summary>
    public const int AzureMaps = 150;
}
