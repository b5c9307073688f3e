namespace DorsaTia
{
    /// <summary>
    /// Sort keys of the POI lists.
    /// </summary>
    public enum POISortingCriteriaEnum
    {
        None,
        Name,
        DistanceToMapCenter,
        DistanceToMyLocation,
        DistanceToTrackOrRoute,
        DistanceToTrackOrRouteStart,
        DistanceToTrackOrRouteCenter,
        DistanceToTrackOrRouteRouteEnd
    }
}
