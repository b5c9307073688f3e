using Newtonsoft.Json;

namespace DorsaTia.GoogleMaps.Api
{
    /// <summary>
    /// Body of a Routes API computeRoutes request (directions/v2:computeRoutes), written with
    /// Json.NET. Members left null are not sent.
    /// </summary>
    public class CalculateRouteRequest
    {
        public Origin origin { get; set; }

        public Destination destination { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Intermediate[] intermediates { get; set; }

        /// <summary>DRIVE, BICYCLE, WALK, TWO_WHEELER or TRANSIT.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string travelMode { get; set; }

        /// <summary>TRAFFIC_UNAWARE, TRAFFIC_AWARE or TRAFFIC_AWARE_OPTIMAL.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string routingPreference { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string polylineQuality { get; set; }

        public bool computeAlternativeRoutes { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RouteModifiers routeModifiers { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string languageCode { get; set; }

        /// <summary>METRIC or IMPERIAL.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string units { get; set; }

        /// <summary>RFC 3339 time stamp, only for traffic-aware routing.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string departureTime { get; set; }
    }

    public class Origin
    {
        public CalculateRouteLocation location { get; set; }
    }

    public class Destination
    {
        public CalculateRouteLocation location { get; set; }
    }

    public class Intermediate
    {
        public CalculateRouteLocation location { get; set; }
    }

    /// <summary>A location of the Routes API: a latLng pair (requests and step start/end points).</summary>
    public class CalculateRouteLocation
    {
        public LatLng latLng { get; set; }
    }

    public class LatLng
    {
        public double latitude { get; set; }

        public double longitude { get; set; }
    }

    public class RouteModifiers
    {
        public bool avoidTolls { get; set; }

        public bool avoidHighways { get; set; }

        public bool avoidFerries { get; set; }
    }
}
