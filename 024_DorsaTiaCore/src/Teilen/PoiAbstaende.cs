using System;
using DorsaTia.Core.Teilen;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Core.Teilen
{
    /// <summary>
    /// Distanzen rund um die Points of Interest.
    ///
    /// Das ergibt sich NICHT aus den Breite/Laengen-Punkten allein, sondern aus den
    /// Routenpunkten und den Koordinaten der Strecke
    /// TeilenRoutenpunkt.StreckenPunkte — den Punkten, die die
    /// Streckenberechnung fuer genau diesen Abschnitt zurueckgab.
    /// </summary>
    public static class PoiAbstaende
    {
        private const double Erdradius = 6371d; // km

        // Entfernung zweier Koordinatenpaare in km — Haversine.
        // Haversine ergibt die reine Luftlinien-Entfernung, nicht entlang einer
        // Strasse, ohne Hoehe und nicht gerundet. 
        public static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = (lat2 - lat1) * Math.PI / 180.0;
            var dLon = (lon2 - lon1) * Math.PI / 180.0;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) *
                    Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Math.Min keeps Asin within its domain when rounding pushes sqrt(a) slightly above 1
            // for nearly antipodal points. Example: 1° of latitude gives 2·6371·asin(sin 0.5°) ≈
            // 111.2 km.
            return 2 * Erdradius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        /// <summary>
        /// Der Routenpunkt, dessen berechnete Strecke einem Punkt am nächsten liegt.
        /// Ist Shaping eingeschaltet, werden nur Via-Punkte verglichen.
        /// </summary>
        public static TeilenRoutenpunkt VorigerRoutenpunkt(TeilenRoute route, double lat, double lon, bool shapingEingeschaltet)
        {
            // With shaping on, only via points compete. A POI nearest to a shaping segment is then
            // assigned to a via point farther away.
            IEnumerable<TeilenRoutenpunkt> kandidaten =
                shapingEingeschaltet
                    ? route.Punkte.Where(p => p.IstVia)
                    : route.Punkte;

            TeilenRoutenpunkt bester = null;
            double naechster = double.MaxValue;
            foreach (var p in kandidaten)
            {
                // Points without a computed segment are skipped. If none has one, the result is
                // null and ZurRoute clears both distances.
                if (!p.HatBerechneteStrecke || p.StreckenPunkte.Count == 0) continue;
                var d = p.StreckenPunkte.Min(s => Km(s.Lat, s.Lon, lat, lon));
                if (d < naechster) { naechster = d; bester = p; }
            }
            return bester;
        }

        /// <summary>
        /// Der Punkt der Strecke, dem der POI am nächsten kommt, mit seiner Entfernung.
        /// </summary>
        public static (double Lat, double Lon, double DistKm)? NaechsterStreckenpunkt(TeilenRoute route, double lat, double lon)
        {
            (double Lat, double Lon, double DistKm)? bester = null;
            // All points are searched here, regardless of shaping, so the nearest track point can
            // belong to a different routepoint than the one VorigerRoutenpunkt chose.
            foreach (var p in route.Punkte)
            {
                if (!p.HatBerechneteStrecke) continue;
                foreach (var s in p.StreckenPunkte)
                {
                    var d = Km(s.Lat, s.Lon, lat, lon);
                    if (bester == null || d < bester.Value.DistKm)
                        bester = (s.Lat, s.Lon, d);
                }
            }
            return bester;
        }

        /// <summary>
        /// Den POI in die Strecke einordnen: Abstand zur Strecke, Abstand des naechsten
        /// Streckenpunkts zum vorigen Routenpunkt und daraus die Distanz zum Start.
        /// </summary>
        public static void ZurRoute(TeilenPoi poi, TeilenRoute route, bool shapingEingeschaltet)
        {
            var vor = VorigerRoutenpunkt(route, poi.Latitude, poi.Longitude, shapingEingeschaltet);
            var naechster = NaechsterStreckenpunkt(route, poi.Latitude, poi.Longitude);

            // This is set even when no previous routepoint is found, so the distance to the route
            // can be known while the distance from start is null.
            poi.DistanzZurRouteKm = naechster?.DistKm;

            if (vor != null && naechster != null)
            {
                // Luftlinie vom naechsten Streckenpunkt zum vorigen Routenpunkt
                poi.DistanzZumVorigenRoutenpunktKm = Km(naechster.Value.Lat, naechster.Value.Lon, vor.Latitude, vor.Longitude);
                // ...gemessen vom Start der Route aus.
                poi.DistanzZumStartKm = poi.DistanzZumVorigenRoutenpunktKm + (vor.DistanzVomStartKm ?? 0d);
                return;
            }
            poi.DistanzZumVorigenRoutenpunktKm = null;
            poi.DistanzZumStartKm = null;
        }

        // ----- Der Vergleich mit dem Track -----
        /// <summary>
        /// Naechster Punkt des geladenen Tracks. Dessen Distanz vom Start und die
        /// Entfernung zum POI werden uebernommen.
        /// </summary>
        public static void ZumTrack(TeilenPoi poi, TeilenTrack track)
        {
            // An empty track clears both values, so a POI never keeps a distance from an earlier
            // route or track.
            if (track.Punkte.Count == 0)
            {
                poi.DistanzZumStartKm = null; poi.DistanzZumTrackKm = null;
                return;
            }
            double naechster = double.MaxValue;
            TeilenTrackpunkt gewaehlt = default;
            foreach (var p in track.Punkte)
            {
                var d = Km(p.Latitude, p.Longitude, poi.Latitude, poi.Longitude);
                if (d < naechster) { naechster = d; gewaehlt = p; }
            }
            // On ties the first track point wins because the comparison is strict. The distance
            // from start is taken from that track point as it is.
            poi.DistanzZumStartKm = gewaehlt.DistanzVomStartKm;
            poi.DistanzZumTrackKm = naechster;
        }
    }
}
