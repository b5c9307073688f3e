using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Zaehlt Kurven (Richtungswechsel auf dem Weg) und Ortsveraenderungen
    /// (Punktwechsel entlang des Tracks).
    /// </summary>
    public static class KurvenHelper
    {
        /// <summary>
        /// Punkte, die nicht mehr als diese 0,0001 km voneinander entfernt liegen,
        /// gelten als am selben Ort.
        /// </summary>
        public const double GleicherOrtKm = 0.0001;

        /// <summary>
        /// Liefert, ob zwei Trackpunkte am selben Ort liegen — ihr Abstand bleibt in
        /// der 0,0001-km-Toleranz.
        /// </summary>
        public static bool IstGleicherOrt(GpxPoint a, GpxPoint b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            // Inclusive bound: a distance of exactly 0.0001 still counts as the same place. A null
            // point is never at the same place as anything, so it always counts as a change of
            // place.
            return a.GetDistanceFrom(b) <= GleicherOrtKm;
        }

        /// <summary>
        /// Berechnet fuer jeden Trackpunkt die Richtung des Weges.
        ///
        /// Liegt ein Punkt am selben Ort wie der Bezugspunkt, uebernimmt er dessen
        /// Richtung. Sonst erhaelt er die Richtung vom Bezugspunkt zu ihm und wird
        /// selbst zum Bezugspunkt. Der erste Punkt erhaelt die Richtung des zweiten.
        /// Liefert bei weniger als zwei Punkten deren Anzahl.
        /// </summary>
        /// <param name="punkte">Trackpunkte; die Punkte selbst bekommen ihre Richtung
        /// eingetragen.</param>
        /// <returns>Anzahl der Ortswechsel einschliesslich des ersten Punkts.</returns>
        public static int SetzeRichtungen(IEnumerable<GpxTrackPoint> punkte)
        {
            // The points are walked more than once, so a plain sequence is materialized a single
            // time. A list is used as it is.
            IList<GpxTrackPoint> liste = punkte as IList<GpxTrackPoint> ?? punkte?.ToList();
            if (liste == null || liste.Count < 2)
            {
                // Null gives 0 and a single point gives 1. No bearing is set in either case.
                return liste?.Count ?? 0;
            }

            GpxTrackPoint bezug = liste[0];

            // Looks for the first point that lies outside the tolerance around the first point. If
            // every point coincides with the first, liste[1] is used and the bearing is taken
            // between two coinciding points.
            GpxTrackPoint vorgaenger = liste
                .Skip(1)
                .FirstOrDefault(p => !KurvenHelper.IstGleicherOrt(bezug, p))
                ?? liste[1];

            bezug.Bearing = bezug.GetBearing(vorgaenger);

            // The first point counts as one place. Example: A, A' (within 0.0001 of A), B, C gives
            // 3.
            int anzahlKurven = 1;
            foreach (GpxTrackPoint punkt in liste.Skip(1))
            {
                // Compared against the last reference point, not the direct predecessor. Many
                // steps that are each under the tolerance still add up, and count once the drift
                // from the reference exceeds it.
                if (KurvenHelper.IstGleicherOrt(bezug, punkt))
                {
                    punkt.Bearing = bezug.Bearing;
                }
                else
                {
                    punkt.Bearing = bezug.GetBearing(punkt);
                    bezug = punkt;
                    anzahlKurven++;
                }
            }
            // The loop has already given liste[1] the bearing from the first point toward the
            // first distinct point, so the first point ends up with that same direction.
            liste[0].Bearing = liste[1].Bearing;

            return anzahlKurven;
        }

        /// <summary>
        /// Zaehlt die Veraenderungen des Standortes entlang der Punkte: der erste Punkt
        /// zaehlt, jeder folgende, der nicht am selben Ort wie sein Vorgaenger liegt.
        /// </summary>
        public static int ZaehleOrtsveraenderungen(IEnumerable<GpxTrackPoint> punkte)
        {
            IList<GpxTrackPoint> liste = punkte as IList<GpxTrackPoint> ?? punkte?.ToList();
            if (liste == null || liste.Count < 2)
            {
                return liste?.Count ?? 0;
            }

            int anzahl = 1;
            GpxTrackPoint aktuell = liste[0];
            foreach (GpxTrackPoint punkt in liste.Skip(1))
            {
                // Same reference-point rule as SetzeRichtungen, so both methods return the same
                // count for the same points.
                if (KurvenHelper.IstGleicherOrt(aktuell, punkt))
                {
                    continue;
                }
                aktuell = punkt;
                anzahl++;
            }

            return anzahl;
        }

        /// <summary>
        /// Bewertet die Kurven der Punkte nach ihrem Richtungsunterschied (siehe
        /// <see cref="KurvenGewicht"/>) und liefert die gewichtete Summe.
        /// </summary>
        public static double ZaehleKurven(IEnumerable<GpxTrackPoint> punkte)
        {
            IList<GpxTrackPoint> liste = punkte as IList<GpxTrackPoint> ?? punkte?.ToList();
            if (liste == null || liste.Count < 2)
            {
                // Unlike the counting methods, a single point yields 0 here, not 1.
                return 0;
            }

            double summe = 0;
            GpxTrackPoint vorgaenger = liste[0];
            foreach (GpxTrackPoint punkt in liste.Skip(1))
            {
                // A pair with a missing bearing adds nothing, but the predecessor still moves on.
                if (vorgaenger.Bearing.HasValue && punkt.Bearing.HasValue)
                {
                    summe += KurvenGewicht(BearingHelper.GetBearingDiff(vorgaenger.Bearing.Value, punkt.Bearing.Value));
                }
                vorgaenger = punkt;
            }

            return summe;
        }

        /// <summary>
        /// Bewertet einen Richtungsunterschied in Grad als Gewicht:
        /// mehr als 22,5 bis 25 Grad = 0,1 | mehr als 25 bis 45 = 0,3 | mehr als 45 bis 90 = 0,75 |
        /// mehr als 90 bis unter 180 = 1. Werte bis 22,5 und ab 180 zaehlen nichts.
        /// </summary>
        public static double KurvenGewicht(double richtungsUnterschied)
        {
            if (richtungsUnterschied > 22.5 && richtungsUnterschied <= 25)
            {
                return 0.1;
            }
            if (richtungsUnterschied > 25 && richtungsUnterschied <= 45)
            {
                return 0.3;
            }
            if (richtungsUnterschied > 45 && richtungsUnterschied <= 90)
            {
                return 0.75;
            }
            // The bands are lower-exclusive and upper-inclusive, so each value hits at most one
            // band. Exactly 180 falls out on purpose and weighs 0, like negative values or values
            // up to 22.5. Example: 40 gives 0.3, 90 gives 0.75.
            if (richtungsUnterschied > 90 && richtungsUnterschied < 180)
            {
                return 1;
            }

            return 0;
        }
    }
}
