namespace DorsaTia.Models
{
    /// <summary>
    /// The actions of the route editing mouse menu and route point commands.
    /// </summary>
    public enum RouteMouseAction
    {
        Add,
        AddPOI,
        Calculate,
        CreatePOIFromRoutePoint,
        CreateRoute,
        Delete,
        DeleteCalculatedRoutes,
        Edit,
        Insert,
        InsertPicture,
        Move,
        Pause,
        ResetPause,
        Reverse,
        Search,
        SetShapingPoint,
        SetViaPoint,
        StopRenderVideo,
        StreetViewPopup,
        UnSelect,
        ViaPoint,
        ZoomIn,
        ZoomOut
    }
}
