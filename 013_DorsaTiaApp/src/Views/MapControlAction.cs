namespace DorsaTia.App.Views;

/// <summary>
/// What a map control bar (<see cref="MapControlsRight"/>, <see cref="MapControlsLeft"/>) reports
/// through its ActionRequested event; the host window carries it out.
/// </summary>
public enum MapControlAction
{
    CenterTrackOrRoute,
    MapModes,
    HomeLocation,
    HeadingNorth,
    ZoomIn,
    ZoomOut,
    ToggleZoomLock,
    ToggleRubberBand,
    ToggleFullScreen,
    ToggleHeadingLock,
    ToggleRoutingOverlays,
    ManageRoutingOverlays,
    CreateRoutingOverlay,
    DatabaseView,
    ExportRoute,
    OpenGarage,
    RoutingProfiles,
    ShowRouteWarnings,
    SmartFolders,
    StreetView,
    ToggleAutomaticRouting,
    ToggleConnectedRoutes,
    TogglePoiLiveView,
    ToggleTrackOrRouteInfo
}
