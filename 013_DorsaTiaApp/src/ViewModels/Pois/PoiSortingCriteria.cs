namespace DorsaTia.App.ViewModels.Pois;

/// <summary>
/// Sort order of POI search results (POI live view and power search). The value is stored as an
/// int in the settings, so the order of the members stays fixed.
/// </summary>
public enum PoiSortingCriteria
{
    Name,
    DistanceToMapCenter,
    DistanceToMyLocation,
    DistanceToTrackOrRoute,
    DistanceToTrackOrRouteStart,
    DistanceToTrackOrRouteCenter,
    DistanceToTrackOrRouteRouteEnd
}
