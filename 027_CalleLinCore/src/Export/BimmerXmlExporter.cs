/*
 * Maps a waypoint list into a DeliveryPackage object graph containing one guided tour with one
 * route, then serializes it with XmlSerializer. Names and descriptions are tagged EN. Each
 * waypoint gets its list index as Id and a single geo position whose coordinates are formatted
 * with six decimals in invariant culture.
 */
using CalleLin.Core.Models;
using CalleLin.Core.Models.Bimmer;
using System.Globalization;
using System.Xml.Serialization;

namespace CalleLin.Core.Export;

public static class BimmerXmlExporter
{
    public static void Export(Stream stream, string routeName, IReadOnlyList<GeoLocation> waypoints)
    {
        var tour = new GuidedTour
        {
            Names = [new() { Language_Code = "EN", Text = routeName }],
            Descriptions = [new() { Language_Code = "EN", Text = $"Route: {routeName}" }],
            Routes =
            [
                new()
                {
                    // The first and last waypoints are marked CRITICAL and all others NORMAL. A
                    // single waypoint is both first and last, so it is CRITICAL.
                    Destination = "0",
                    Criteria = "FASTEST_ROUTE",
                    WayPoints = waypoints.Select((wp, i) =>
                        new WayPoint
                        {
                            Id = i.ToString(),
                            Importance = (i == 0 || i == waypoints.Count - 1) ? "CRITICAL" : "NORMAL",
                            Locations =
                            [
                                new()
                                {
                                    GeoPosition = new()
                                    {
                                        Latitude = wp.Latitude.ToString("F6", CultureInfo.InvariantCulture),
                                        Longitude = wp.Longitude.ToString("F6", CultureInfo.InvariantCulture)
                                    }
                                }
                            ]
                        }).ToList()
                }
            ],
            EntryPoints = [new() { Route = "0", Text = "0" }]
        };

        var package = new DeliveryPackage
        {
            Origin = "CalleLin",
            GuidedTour = tour
        };

        var serializer = new XmlSerializer(typeof(DeliveryPackage));
        var ns = new XmlSerializerNamespaces();
        // Mapping the empty prefix to this namespace makes it the default namespace. Because
        // explicit namespaces are supplied, the serializer also leaves out its usual xsi and xsd
        // declarations.
        ns.Add("", "http://com/ptvag/gtour/response/jaxb");
        serializer.Serialize(stream, package, ns);
    }
}
