using System.Collections.Generic;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing
{
    /// <summary>
    /// Routing Overlay: berechnete Punkte → GPX-Route mit Weg- und Formpunkten.
    /// Reine Bibliothek ohne WPF/Forms.
    /// </summary>
    public static class RoutingOverlayZuRoute
    {
        public const int MindestPunkte = 2;

        public static string Abschnittsname(string overlayName, int nummerAbEins)
        {
            return $"{overlayName ?? string.Empty} #{nummerAbEins}";
        }

        /// <summary>
        /// Baut eine Route aus allen Punkten. Anfang, Ende und gleichmäßig verteilte Zwischenpunkte
        /// werden Weg- bzw. Formpunkte, die übrigen werden als berechnet markiert.
        /// Gibt null bei weniger als zwei Punkten.
        /// </summary>
        public static GpxRoute Baue(IReadOnlyList<GeoLocation> punkte, string name, int wegpunktZahl, bool autoFormpunkte)
        {
            if (punkte == null || punkte.Count < 2) return null;

            // Values below two are raised to two, so only start and end become waypoints.
            int n = System.Math.Max(2, wegpunktZahl);
            HashSet<int> indizes = new HashSet<int>{ 0, punkte.Count - 1 };

            if (n > 2 && punkte.Count > 2)
            {
                // Rounded up, e.g. 11 points and 4 waypoints give step 10/3 -> 4, so indices
                // 0, 4, 8, 10.
                int schritt = System.Math.Max(1, (int)System.Math.Ceiling((punkte.Count - 1) / (double)(n - 1)));
                int i = schritt;

                // Stops before the last index and at n chosen points; a step of 1 with few points
                // selects every inner point.
                while (i < punkte.Count - 1 && indizes.Count < n)
                {
                    indizes.Add(i);
                    i += schritt;
                }
}

            GpxRoute route = new GpxRoute{ Name = name };

            for (int i = 0; i < punkte.Count; i++)
            {
                GeoLocation g = punkte[i];
                GpxRoutePoint rp = new GpxRoutePoint { Latitude = g.Latitude, Longitude = g.Longitude, Elevation = g.Altitude };

                if (indizes.Contains(i))
                {
                    // Start and end always stay via points, even when shaping points are enabled.
                    bool endpunkt = (i == 0 || i == punkte.Count - 1);
                    rp.IsViaPoint = endpunkt || !autoFormpunkte;
                    rp.IsShapingPoint = !endpunkt && autoFormpunkte;
                } else
                {
                    // Unselected points are marked as calculated and carry neither via nor shaping
                    // flag.
                    rp.Source = "calc";
                }

                route.RoutePoints.Add(rp);
            }

            return route;
}
    }
}
