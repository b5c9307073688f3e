using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing
{
    /// <summary>
    /// Routing Overlay: reiner Aufbau eines GPX-Routing-Overlays aus einem Track oder einer
    /// berechneten Route. Jeder Abschnitt wird mit einer EOS-Marke abgeschlossen.
    /// </summary>
    public static class RoutingOverlayAufbau
    {
        /// <summary>
        /// Beschreibung der Marke, die einen Abschnitt beendet.
        /// </summary>
        public const string Abschnittsende = "EOS";

        /// <summary>Präfix des Routennamens.</summary>
        public const string Namensanfang = "Routing Overlay ";

        /// <summary>Mindestzahl an Punkten, unter der kein Overlay gebaut wird.</summary>
        public const int MindestPunkte = 3;

        /// <summary>
        /// Aus einem Track: jedes nicht leere Segment wird ein Abschnitt, gefolgt von einer EOS-Marke.
        /// Gibt null, wenn es weniger als drei Punkte sind.
        ///
        /// Die Farbe wird nur bei genau einem Abschnitt übernommen.
        /// </summary>
        public static GpxRoute AusTrack(GpxTrack track, string farbeHex = null)
        {
            if (track == null) return null;

            // Empty segments are dropped before counting, so they never produce a section
            // consisting of an end marker alone.
            var abschnitte = track.Segments
                .Select(s => s.TrackPoints.Cast<GpxPoint>().ToList())
                .Where(p => p.Count > 0).ToList();
            // The minimum counts points across all sections together, e.g. segments of 2 and 1
            // points still reach three and give an overlay.
            if (abschnitte.Sum(s => s.Count) < MindestPunkte) return null;

            GpxRoute route = new GpxRoute
            {
                Name = Namensanfang + (track.Name ?? string.Empty),
                DisplayColorHex = abschnitte.Count == 1 ? Leer(farbeHex) : null
};

            foreach (List<GpxPoint> abschnitt in abschnitte)
            {
                foreach (GpxPoint punkt in abschnitt) route.RoutePoints.Add(Punkt(punkt));
                // Every section, including the last, is closed by its own end marker, so n
                // sections yield n markers.
                route.RoutePoints.Add(EosPunkt());
}
            return route;
}

        public static GpxRoute AusRoute(IReadOnlyList<GpxPoint> berechnetePunkte, string name, string farbeHex = null)
        {
            // A null list and lists under three points both return null rather than an empty
            // route.
            if (berechnetePunkte == null || berechnetePunkte.Count < MindestPunkte) return null;

            GpxRoute route = new GpxRoute
            {
                Name = Namensanfang + (name ?? string.Empty),
                DisplayColorHex = Leer(farbeHex)
};

            foreach (GpxPoint punkt in berechnetePunkte) route.RoutePoints.Add(Punkt(punkt));
            // A calculated route always forms exactly one section, closed by one end marker.
            route.RoutePoints.Add(EosPunkt());
            return route;
}

        /// <summary>
        /// Die Zahl der Strecken eines EOS-getrennten Routing-Overlays. Ein Abschnitt zählt, wenn er mindestens zwei Punkte hat.
        /// </summary>
        public static int Streckenzahl(GpxRoute route)
        {
            if (route == null) return 0;
            int zahl = 0, imAbschnitt = 0;

            foreach (GpxRoutePoint punkt in route.RoutePoints)
            {
                // A section counts only with two or more points; a lone point between two markers
                // is skipped, and a marker right after another counts nothing.
                if (IstAbschnittsende(punkt)) { if (imAbschnitt >= 2) zahl++; imAbschnitt = 0; }
                else imAbschnitt++;
            }
            // Counts a trailing section that has no closing marker, so overlays without a final
            // marker are not undercounted.
            if (imAbschnitt >= 2) zahl++;
            return zahl;
        }

        /// <summary>
        /// Erkennt die EOS-Marke an der Beschreibung oder an den Koordinaten 0/0.
        /// </summary>
        public static bool IstAbschnittsende(GpxPoint punkt)
        {
            // A real point at exactly 0/0 is also treated as an end marker; the marker built here
            // carries the description and default coordinates.
            return punkt != null && (string.Equals(punkt.Description, Abschnittsende, System.StringComparison.OrdinalIgnoreCase)
                || (punkt.Latitude == 0 && punkt.Longitude == 0));
        }

        public static string NeuerDateiname(System.Guid guid)
        {
            return guid.ToString() + ".gpx";
        }

        private static GpxRoutePoint Punkt(GpxPoint quelle)
        {
            // Only position is copied; elevation, description and other fields of the source are
            // dropped.
            return new GpxRoutePoint { Latitude = quelle.Latitude, Longitude = quelle.Longitude};
        }

        private static GpxRoutePoint EosPunkt()
        {
            return new GpxRoutePoint { Description = Abschnittsende };
}

        /// <summary>
        /// Leerer oder nur aus Leerzeichen bestehender Text wird zu null.
        /// </summary>
        private static string Leer(string s)
        {
            return string.IsNullOrWhiteSpace(s) ? null : s;
        }
    }
}
