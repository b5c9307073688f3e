using System.Collections.Generic;

namespace DorsaTia.GoogleMaps.Api
{
    /// <summary>
    /// Answer of a Routes API computeRoutes request, read with DataContractJsonSerializer. Only
    /// the fields named in the X-Goog-FieldMask header are filled; an error answer fills error.
    /// </summary>
    public class CalculateRouteResponse
    {
        public List<Route> routes { get; set; }

        public Error error { get; set; }

        public class Error
        {
            public int code { get; set; }

            public string message { get; set; }

            public string status { get; set; }
        }
    }

    public class Route
    {
        public int distanceMeters { get; set; }

        /// <summary>Duration in seconds with an "s" suffix, e.g. "754s".</summary>
        public string duration { get; set; }

        public RoutePolyline polyline { get; set; }

        public List<string> warnings { get; set; }

        public List<RouteLeg> legs { get; set; }
    }

    /// <summary>An encoded polyline (Google's polyline algorithm).</summary>
    public class RoutePolyline
    {
        public string encodedPolyline { get; set; }
    }

    public class RouteLeg
    {
        public List<Step> steps { get; set; }
    }

    /// <summary>One step of a leg, with its navigation instruction.</summary>
    public class Step
    {
        public int distanceMeters { get; set; }

        public string staticDuration { get; set; }

        public CalculateRouteLocation startLocation { get; set; }

        public CalculateRouteLocation endLocation { get; set; }

        public NavigationInstruction navigationInstruction { get; set; }
    }

    public class NavigationInstruction
    {
        /// <summary>Maneuver name such as TURN_LEFT (see ManeuverTypeEnum).</summary>
        public string maneuver { get; set; }

        public string instructions { get; set; }
    }
}
