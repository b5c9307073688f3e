using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.Core.Allanex;

public static class AllanexRoute
{
    public const string BerechnetQuelle = "calc";

    /// <summary>
    /// A point counts as calculated only by its source tag, compared without regard to case; points
    /// with no source are always the user's own waypoints.
    /// </summary>
    public static bool IstBerechnet(GpxRoutePoint p) =>
        !string.IsNullOrEmpty(p.Source) && p.Source.Equals(BerechnetQuelle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns positions in the full point list, so they shift whenever points are inserted or
    /// removed.
    /// </summary>
    public static List<int> WegpunktIndizes(GpxRoute route)
    {
        var idx = new List<int>();
        for (int i = 0; i < route.RoutePoints.Count; i++)
            if (!IstBerechnet(route.RoutePoints[i])) idx.Add(i);
        return idx;
    }

    public static List<GpxRoutePoint> Wegpunkte(GpxRoute route) =>
        route.RoutePoints.Where(p => !IstBerechnet(p)).ToList();

    public static List<GeoLocation> AllePunkte(GpxRoute route) =>
        route.RoutePoints.Select(p => new GeoLocation(p.Latitude, p.Longitude, p.Elevation)).ToList();

    /// <summary>
    /// Sums the distances between neighbouring points in metres and converts to kilometres; a route
    /// with fewer than two points gives 0.
    /// </summary>
    public static double LaengeKm(GpxRoute route)
    {
        double s = 0;
        for (int i = 1; i < route.RoutePoints.Count; i++)
            s += new GeoLocation(route.RoutePoints[i - 1].Latitude, route.RoutePoints[i - 1].Longitude)
                 .DistanceTo(new GeoLocation(route.RoutePoints[i].Latitude, route.RoutePoints[i].Longitude));
        return s / 1000.0;
    }

    /// <summary>Luftlinie von Start bis Ziel, in Kilometern – nicht die gefahrene Strecke.</summary>
    public static double LuftlinieKm(GpxRoute route)
    {
        var stops = Wegpunkte(route);
        if (stops.Count < 2) return 0;
        return new GeoLocation(stops[0].Latitude, stops[0].Longitude)
            .DistanceTo(new GeoLocation(stops[^1].Latitude, stops[^1].Longitude)) / 1000.0;
    }

    /// <summary>
    /// Entfernt die berechneten und die von Allanex ergänzten Punkte; die eigenen Wegpunkte bleiben erhalten.
    /// Start und Ziel werden dabei nie entfernt.
    /// </summary>
    public static void Vereinfache(GpxRoute route)
    {
        ArgumentNullException.ThrowIfNull(route);
        // Start and end lose their Allanex mark first so the removal loop below keeps them even
        // if they were added by Allanex.
        var stops = Wegpunkte(route);
        if (stops.Count > 0)
        {
            stops[0].IsAllanexRoutePoint = null;
            stops[^1].IsAllanexRoutePoint = null;
        }
        var points = route.RoutePoints;
        // Runs backwards so RemoveAt does not shift the indices still to be visited.
        for (int i = points.Count - 1; i >= 0; i--)
            if (IstBerechnet(points[i]) || points[i].IsAllanexRoutePoint == true) points.RemoveAt(i);
        foreach (var p in points)
        {
            p.Address = null;
            p.ItineraryItems = null;
        }
        route.Warnings.Clear();
    }

    /// <summary>
    /// Only waypoints are cloned, so the copy holds no calculated points and later changes to it
    /// leave the original untouched.
    /// </summary>
    public static GpxRoute KopieDerRoutenpunkte(GpxRoute route)
    {
        var copy = new GpxRoute { Name = route.Name };
        foreach (var p in Wegpunkte(route)) copy.RoutePoints.Add(p.Clone());
        return copy;
    }

    /// <summary>Optionen der Zwischenrouten zwischen aufeinanderfolgenden Wegpunkten.</summary>
    public static RoutingOptions ZwischenroutenOptionen() => new()
    {
        TravelMode = TravelMode.Car, Optimization = RouteOptimization.Fastest,
        AvoidHighways = true, AvoidFerries = true,
    };

    /// <summary>Optionen der Motorradroute von Allanex selbst.</summary>
    public static RoutingOptions AllanexOptionen(int kurvigkeit) => new()
    {
        TravelMode = TravelMode.Motorcycle, Optimization = RouteOptimization.Fastest,
        AvoidHighways = true, AvoidFerries = true,
        Windingness = AllanexRegeln.KurvigkeitOffline(kurvigkeit),
    };

    /// <summary>
    /// Berechnet die Route zwischen den Wegpunkten und setzt die Ergebnisse als
    /// berechnete Punkte ein. Ein Abschnitt, den der Anbieter nicht liefert, lässt nur
    /// seine Zwischenpunkte weg; die Wegpunkte bleiben immer erhalten.
    /// </summary>
    public static async Task<AllanexBerechnung> BerechneAsync(
        GpxRoute route, IRoutingProvider anbieter, RoutingOptions optionen, CancellationToken abbruch = default)
    {
        ArgumentNullException.ThrowIfNull(route);
        ArgumentNullException.ThrowIfNull(anbieter);

        var points = route.RoutePoints;
        // Old calculated points are cleared first so repeated runs do not stack intermediate
        // points.
        for (int i = points.Count - 1; i >= 0; i--)
            if (IstBerechnet(points[i])) points.RemoveAt(i);

        var fehlend = new List<int>();
        Exception? letzterFehler = null;
        // The section count is fixed before inserting, because inserts never add waypoints; with
        // fewer than two waypoints the loop does not run.
        int abschnitte = WegpunktIndizes(route).Count - 1;
        for (int s = 0; s < abschnitte; s++)
        {
            abbruch.ThrowIfCancellationRequested();
            // Waypoint positions are re-read each pass because the previous section's inserts
            // moved them.
            var jetztStops = WegpunktIndizes(route);
            int von = jetztStops[s];
            int nach = jetztStops[s + 1];
            try
            {
                var r = await anbieter.CalculateRouteAsync(new[]
                {
                    new GeoLocation(points[von].Latitude, points[von].Longitude),
                    new GeoLocation(points[nach].Latitude, points[nach].Longitude)
                }, optionen, abbruch).ConfigureAwait(false);
                // A result with fewer than two points has nothing between its ends, so the section
                // counts as missing.
                if (r?.Points == null || r.Points.Count < 2) { fehlend.Add(s); continue; }

                foreach (var w in r.Warnings)
                    if (!route.Warnings.Any(x => x.Matches(w))) route.Warnings.Add(w);
                int n = von + 1;
                // The first and last result points are skipped because the two waypoints already
                // stand there.
                for (int k = 1; k < r.Points.Count - 1; k++)
                {
                    var g = r.Points[k];
                    points.Insert(n++, new GpxRoutePoint
                    {
                        Latitude = g.Latitude, Longitude = g.Longitude,
                        Elevation = g.Altitude, Source = BerechnetQuelle,
                    });
                }
            }
            catch (OperationCanceledException) when (abbruch.IsCancellationRequested) { throw; }
            catch (Exception ex) { fehlend.Add(s); letzterFehler = ex; }
        }
        return new AllanexBerechnung(fehlend, letzterFehler);
    }

    /// <summary>
    /// Entfernt den Anfangswegpunkt jedes gescheiterten Abschnitts, sofern er von
    /// Allanex eingefügt wurde, und liefert die Anzahl der entfernten Punkte.
    /// </summary>
    public static int EntferneAllanexPunkteOhneRoute(
        GpxRoute route, IReadOnlyList<int> fehlendeAbschnitte)
    {
        var stops = Wegpunkte(route);
        // Section k starts at waypoint k, so out-of-range section numbers are ignored; the
        // waypoints are gathered before any removal so the indices stay valid.
        var obsolet = fehlendeAbschnitte
            .Where(k => k >= 0 && k < stops.Count - 1)
            .Select(k => stops[k])
            .Where(p => p.IsAllanexRoutePoint == true)
            .ToList();
        foreach (var p in obsolet) route.RoutePoints.Remove(p);
        return obsolet.Count;
    }
}
