/*
 * Pairs a route point ID with a routing profile ID as two plain settable strings, set together by
 * the constructor.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.ViewModels
{
    public class RoutingProfileReference
    {
        public string RoutePointID { get; set; }
        public string RoutingProfileID { get; set; }

        public RoutingProfileReference(string routePointID, string routingProfileID)
        {
            RoutePointID = routePointID;
            RoutingProfileID = routingProfileID;
        }
    }
}
