namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// The app's DEFAULT routing for this route and POI (E c-cpa.12, m-app-config - "Configuration for an
    /// app: the route default has a home in the route file that belongs to it, so a new file cannot
    /// arrive without one"). The registered operation is swapping an app's defaults onto the PC:
    /// every authored file then says what it should be routed and drawn with, on TD8, TD9 and Max.
    /// </summary>
    public class TdmRouteDefaults
    {
        /// <summary>The route's profile - how the app calculates (GSR RouteProfile / TD9 sROUTINGINI).</summary>
        public TdmRoutingProfileData RoutingProfile { get; set; }

        /// <summary>The map the route is drawn on. Decision 21 (2026-08-17): the map is per-FILE.</summary>
        public TdmMapReference Map { get; set; }

        /// <summary>True where nothing was written, so a file keeps exactly the shape it had.</summary>
        public bool IsEmpty { get { return (RoutingProfile == null || RoutingProfile.IsEmpty) && (Map == null || Map.IsEmpty); } }
    }
}
