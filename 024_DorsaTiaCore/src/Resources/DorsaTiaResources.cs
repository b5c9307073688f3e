/*
 * Exposes localized strings as static properties whose names are their resource keys: each getter
 * passes nameof of itself to CoreLocalization.Tr and returns the result. The lookup therefore runs
 * again on every read, and this class stores nothing. Because the key is the property name,
 * renaming a property also changes the key it asks for, so the matching translation entries must
 * be renamed with it, or the raw key text appears instead.
 */
namespace DorsaTia.Core.Resources;

/// <summary>
/// Ressourcen-Schlüssel der Kernbibliothek. Die Modelle geben per <c>nameof</c> den Schlüssel
/// weiter, die Anzeige übersetzt ihn; der Zugriff auf eine Eigenschaft liefert den Text
/// über <see cref="CoreLocalization"/> (ohne Übersetzung den Schlüssel selbst).
/// </summary>
public static class DorsaTiaResources
{
    /// <summary>
    /// The RoutingOptimize group; each key is the full identifier, so RoutingOptimizeEco asks
    /// CoreLocalization.Tr for exactly "RoutingOptimizeEco".
    /// </summary>
    public static string RoutingOptimizeAlternatives => CoreLocalization.Tr(nameof(RoutingOptimizeAlternatives));
    public static string RoutingOptimizeDistance => CoreLocalization.Tr(nameof(RoutingOptimizeDistance));
    public static string RoutingOptimizeEco => CoreLocalization.Tr(nameof(RoutingOptimizeEco));
    public static string RoutingOptimizeFastest => CoreLocalization.Tr(nameof(RoutingOptimizeFastest));
    public static string RoutingOptimizeScenic => CoreLocalization.Tr(nameof(RoutingOptimizeScenic));
    public static string RoutingOptimizeShortest => CoreLocalization.Tr(nameof(RoutingOptimizeShortest));
    public static string RoutingOptimizeStandard => CoreLocalization.Tr(nameof(RoutingOptimizeStandard));
    public static string RoutingOptimizeThrilling => CoreLocalization.Tr(nameof(RoutingOptimizeThrilling));
    public static string RoutingOptimizeTime => CoreLocalization.Tr(nameof(RoutingOptimizeTime));
    public static string RoutingOptimizeTimeAvoidClosures => CoreLocalization.Tr(nameof(RoutingOptimizeTimeAvoidClosures));
    public static string RoutingOptimizeTimeWithTraffic => CoreLocalization.Tr(nameof(RoutingOptimizeTimeWithTraffic));
    /// <summary>
    /// The RoutingTravelMode group; a new mode needs both a new property here and a resource entry
    /// under the same name, or the key itself is displayed.
    /// </summary>
    public static string RoutingTravelModeAsTheCrowFlies => CoreLocalization.Tr(nameof(RoutingTravelModeAsTheCrowFlies));
    public static string RoutingTravelModeBicycle => CoreLocalization.Tr(nameof(RoutingTravelModeBicycle));
    public static string RoutingTravelModeBus => CoreLocalization.Tr(nameof(RoutingTravelModeBus));
    public static string RoutingTravelModeCar => CoreLocalization.Tr(nameof(RoutingTravelModeCar));
    public static string RoutingTravelModeHiking => CoreLocalization.Tr(nameof(RoutingTravelModeHiking));
    public static string RoutingTravelModeMotorcycle => CoreLocalization.Tr(nameof(RoutingTravelModeMotorcycle));
    public static string RoutingTravelModeMountainBike => CoreLocalization.Tr(nameof(RoutingTravelModeMountainBike));
    public static string RoutingTravelModePedestrian => CoreLocalization.Tr(nameof(RoutingTravelModePedestrian));
    public static string RoutingTravelModeRacingBike => CoreLocalization.Tr(nameof(RoutingTravelModeRacingBike));
    public static string RoutingTravelModeScooter => CoreLocalization.Tr(nameof(RoutingTravelModeScooter));
    public static string RoutingTravelModeSmallTruck => CoreLocalization.Tr(nameof(RoutingTravelModeSmallTruck));
    public static string RoutingTravelModeTruck => CoreLocalization.Tr(nameof(RoutingTravelModeTruck));
    public static string RoutingTravelModeVan => CoreLocalization.Tr(nameof(RoutingTravelModeVan));
    public static string RoutingTravelModeWalking => CoreLocalization.Tr(nameof(RoutingTravelModeWalking));
    /// <summary>
    /// The Text_ keys keep their underscore, because nameof copies the identifier character for
    /// character.
    /// </summary>
    public static string Text_ConsiderTraffic => CoreLocalization.Tr(nameof(Text_ConsiderTraffic));
    public static string Text_ConsiderTrafficOptimal => CoreLocalization.Tr(nameof(Text_ConsiderTrafficOptimal));
    public static string Text_Cyclist => CoreLocalization.Tr(nameof(Text_Cyclist));
    public static string Text_DoNotConsiderTraffic => CoreLocalization.Tr(nameof(Text_DoNotConsiderTraffic));
    public static string Text_Hiker => CoreLocalization.Tr(nameof(Text_Hiker));
    public static string Text_IgnoreTrafficAndClosures => CoreLocalization.Tr(nameof(Text_IgnoreTrafficAndClosures));
    public static string Text_Motorcyclist => CoreLocalization.Tr(nameof(Text_Motorcyclist));
    public static string Text_Motorist => CoreLocalization.Tr(nameof(Text_Motorist));
    public static string Text_TourGuide => CoreLocalization.Tr(nameof(Text_TourGuide));
    public static string Text_TourOperator => CoreLocalization.Tr(nameof(Text_TourOperator));
    public static string Text_Tourist => CoreLocalization.Tr(nameof(Text_Tourist));
    /// <summary>
    /// The TrackAutoSplit_ group follows the same rule: the key string is the whole identifier,
    /// prefix and underscore included.
    /// </summary>
    public static string TrackAutoSplit_AllRoutePoints => CoreLocalization.Tr(nameof(TrackAutoSplit_AllRoutePoints));
    public static string TrackAutoSplit_MinDistance => CoreLocalization.Tr(nameof(TrackAutoSplit_MinDistance));
    public static string TrackAutoSplit_POIs => CoreLocalization.Tr(nameof(TrackAutoSplit_POIs));
    public static string TrackAutoSplit_ViaPoints => CoreLocalization.Tr(nameof(TrackAutoSplit_ViaPoints));
}
