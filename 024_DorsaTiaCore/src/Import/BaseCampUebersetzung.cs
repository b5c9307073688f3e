/*
 * Turns a read BaseCamp inventory into GPX objects. Uebersetze sends each waypoint through AlsPoi
 * and each non-empty route through AlsRoute, and every result is tagged with Marke. It returns the
 * points and routes together with a count of routes not marked complete. Route order and point
 * order are kept as they are in the inventory.
 */
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Import;

/// <summary>
/// BaseCamp-Inhalt als GPX-Anteil.
/// </summary>
public static class BaseCampUebersetzung
{
    /// <summary>
    /// Kennzeichen, das jeder uebernommene Inhalt traegt.
    /// </summary>
    public const string Marke = "#BaseCamp";

    public static GpxWayPoint AlsPoi(GdbWegpunkt wegpunkt)
    {
        if (wegpunkt == null)
        {
            throw new ArgumentNullException(nameof(wegpunkt));
        }

        return new GpxWayPoint
        {
            Name = wegpunkt.Name,
            Latitude = wegpunkt.Breite,
            Longitude = wegpunkt.Laenge,
            HashTags = Marke
        };
    }

    public static GpxRoute AlsRoute(GdbRoute route)
    {
        if (route == null)
        {
            throw new ArgumentNullException(nameof(route));
        }

        var ziel = new GpxRoute
        {
            Name = route.Name,
            HashTags = Marke
        };

        // Each support point becomes one route point, and its WegZumNaechsten coordinates are
        // nested under it, so the path between two stops stays with the stop it starts from.
        foreach (var stuetz in route.Punkte)
        {
            var punkt = new GpxRoutePoint
            {
                Name = stuetz.Name,
                Latitude = stuetz.Breite,
                Longitude = stuetz.Laenge
            };

            foreach (var zwischenpunkt in stuetz.WegZumNaechsten)
            {
                punkt.RoutePoints.Add(new GpxPoint
                {
                    Latitude = zwischenpunkt.Breite,
                    Longitude = zwischenpunkt.Laenge
                });
            }

            ziel.RoutePoints.Add(punkt);
        }

        return ziel;
    }

    public static BaseCampUmsetzung Uebersetze(GdbBestand bestand)
    {
        if (bestand == null)
        {
            throw new ArgumentNullException(nameof(bestand));
        }

        var pois = new List<GpxWayPoint>(bestand.Wegpunkte.Count);
        foreach (var wegpunkt in bestand.Wegpunkte)
        {
            pois.Add(AlsPoi(wegpunkt));
        }

        var routen = new List<GpxRoute>(bestand.Routen.Count);
        int unvollstaendigeRouten = 0;
        foreach (var route in bestand.Routen)
        {
            // Routes without points are dropped and never counted as incomplete.
            if (route.Punkte.Count == 0)
            {
                continue;
            }

            // Incomplete routes are still converted, and only the counter marks them; e.g. three
            // routes, one empty and one incomplete, give two routes and a count of one.
            if (!route.Vollstaendig)
            {
                unvollstaendigeRouten++;
            }

            routen.Add(AlsRoute(route));
        }

        return new BaseCampUmsetzung(pois, routen, unvollstaendigeRouten);
    }
}
