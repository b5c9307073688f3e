using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels
{
    /// <summary>
    /// Der Anfahrt-Ort fuer Street View nach einem Klick in die Karte und der
    /// Kurs, mit dem der Blick dorthin zeigt. Quelle sagt, woher der Ort kam.
    /// </summary>
    public sealed record StreetViewKlickAnfahrt(GeoLocation Ort, int Kurs, StreetViewKlickQuelle Quelle);

    /// <summary>
    /// Die Zielbestimmung fuer einen Klick: Trackpunkt geht vor Routenpunkt,
    /// ohne Treffer bleibt der Klickort selbst.
    /// </summary>
    public static class StreetViewKlickZiel
    {
        /// <returns>null bei ungueltigem Klickort.</returns>
        public static StreetViewKlickAnfahrt Bestimme(
            GeoLocation klickOrt,
            System.Collections.Generic.IList<GpxTrackPoint> trackPunkte,
            System.Collections.Generic.IList<GpxRoutePoint> routenPunkte)
        {
            // An invalid click spot yields no target at all, so callers must handle null rather
            // than a fallback to the click spot.
            if (!StreetViewUrlBuilder.IsValid(klickOrt))
            {
                return null;
            }

            const double forderungsMeter = 0.5;

            // Track points are tried before route points; a valid track hit returns here and the
            // route list is never consulted.
            var trackPunkt = KlickTreffer.NaechsterTrackPunkt(klickOrt, trackPunkte, forderungsMeter);
            if (trackPunkt != null)
            {
                var ziel = new GeoLocation(trackPunkt.Latitude, trackPunkt.Longitude);
                if (StreetViewUrlBuilder.IsValid(ziel))
                {
                    // A track point without a bearing faces north (0).
                    int kurs = StreetViewUrlBuilder.NormalizeHeading(trackPunkt.Bearing ?? 0);
                    return new StreetViewKlickAnfahrt(ziel, kurs, StreetViewKlickQuelle.Trackpunkt);
                }
            }

            var routenPunkt = KlickTreffer.NaechsterRoutenPunkt(klickOrt, routenPunkte, forderungsMeter);
            // Checking routenPunkte again guards the Select and IndexOf below, which would throw
            // on a null list.
            if (routenPunkt != null && routenPunkte != null)
            {
                var ziel = new GeoLocation(routenPunkt.Latitude, routenPunkt.Longitude);
                if (StreetViewUrlBuilder.IsValid(ziel))
                {
                    // Die Routenpunkte als Orte fuer die Kursbildung
                    var liste = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Select(routenPunkte, p => new GeoLocation(p.Latitude, p.Longitude)));

                    // IndexOf finds the first equal entry, so with duplicate points the heading is
                    // taken at the first occurrence.
                    int index = routenPunkte.IndexOf(routenPunkt);
                    int kurs = StreetViewUrlBuilder.NormalizeHeading(
                        index >= 0 ? StreetViewUrlBuilder.HeadingAlongRoute(liste, index) : 0d);
                    return new StreetViewKlickAnfahrt(ziel, kurs, StreetViewKlickQuelle.Routenpunkt);
                }
            }

            // Kein Trackpunkt und kein Routenpunkt in Reichweite: der Klickort selbst
            return new StreetViewKlickAnfahrt(klickOrt, 0, StreetViewKlickQuelle.Klickort);
        }
    }
}
