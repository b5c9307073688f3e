/*
 * Maps an ordered list of waypoints onto a guided-tour DeliveryPackage object graph with one route
 * and one entry point, then serialises it with XmlSerializer under a single default namespace.
 * Names and descriptions are fixed to language code "EN". Coordinates are stored as
 * invariant-culture strings rather than numbers.
 */
using System.Globalization;
using System.Xml.Serialization;
using DorsaTia.Core.Models;
using DorsaTia.Core.Models.Bimmer;

namespace DorsaTia.Core.Export;

/// <summary>Exports a route as a guided-tour delivery package (XML).</summary>
public static class BimmerXmlExporter
{
    public static void Export(Stream stream, string routeName, IReadOnlyList<GeoLocation> waypoints)
    {
        var package = new DeliveryPackage
        {
            Origin = "CalleLin",
            GuidedTour = new GuidedTour
            {
                Names = [new Name { Language_Code = "EN", Text = routeName }],
                Descriptions = [new Description { Language_Code = "EN", Text = $"Route: {routeName}" }],
                Routes = [new Route
                {
                    // Waypoint ids are zero-based indexes as text. The first and last waypoints
                    // are CRITICAL, so three waypoints give CRITICAL, NORMAL, CRITICAL. A single
                    // waypoint is both first and last, so it is CRITICAL.
                    Destination = "0",
                    Criteria = "FASTEST_ROUTE",
                    WayPoints = waypoints.Select((wp, i) => new WayPoint
                    {
                        Id = i.ToString(),
                        Importance = (i == 0 || i == waypoints.Count - 1) ? "CRITICAL" : "NORMAL",
                        Locations =
                        [
                            new Location
                            {
                                // F6 with invariant culture always uses a dot separator and six
                                // decimals, whatever the culture of the machine.
                                GeoPosition = new GeoPosition
                                {
                                    Latitude = wp.Latitude.ToString("F6", CultureInfo.InvariantCulture),
                                    Longitude = wp.Longitude.ToString("F6", CultureInfo.InvariantCulture)
                                }
                            }
                        ]
                    }).ToList()
                }],
                EntryPoints = [new EntryPoint { Route = "0", Text = "0" }]
            }
        };

        var ser = new XmlSerializer(typeof(DeliveryPackage));
        var ns = new XmlSerializerNamespaces();
        // An empty prefix makes this URI the default namespace, so elements are written without a
        // prefix. Supplying an explicit namespace set also keeps XmlSerializer from adding its
        // usual xsi and xsd declarations.
        ns.Add("", "http://com/ptvag/gtour/response/jaxb");
        ser.Serialize(stream, package, ns);
    }
}
