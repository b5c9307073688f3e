using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Helpers;

/// <summary>Welchen GPX-Punkt ein Klick auf die Karte trifft.</summary>
public static class KlickTreffer
{
    /// <summary>
    /// Distances from GetDistanceFrom are compared in kilometres, so 0.5 means 500 m.
    /// </summary>
    public const double MaxEntfernungKm = 0.5;

    /// <summary>Meiste Nachkommastellen, mit denen Koordinaten verglichen werden.</summary>
    public const int HoechsteStellen = 7;

    /// <summary>Wenigste Nachkommastellen, mit denen Koordinaten verglichen werden.</summary>
    public const int NiedrigsteStellen = 1;

    /// <summary>Der Punkt, der dem Ort am naechsten und naeher als maxEntfernungKm liegt, sonst null.</summary>
    public static GpxTrackPoint? NaechsterTrackPunkt(GeoLocation? ort, IList<GpxTrackPoint>? punkte,
        double maxEntfernungKm = MaxEntfernungKm)
        => Naechster(ort, punkte, maxEntfernungKm);

    public static GpxRoutePoint? NaechsterRoutenPunkt(GeoLocation? ort, IList<GpxRoutePoint>? punkte,
        double maxEntfernungKm = MaxEntfernungKm)
        => Naechster(ort, punkte, maxEntfernungKm);

    private static T? Naechster<T>(GeoLocation? ort, IList<T>? punkte, double maxEntfernungKm)
        where T : GpxPoint
    {
        if (ort == null || punkte == null || punkte.Count == 0)
        {
            return null;
        }

        var pos = new GpxPoint { Latitude = ort.Latitude, Longitude = ort.Longitude };
        T? bester = default;
        var kleinsteEntfernung = double.MaxValue;
        foreach (var punkt in punkte)
        {
            var entfernung = punkt.GetDistanceFrom(pos);
            // Strictly less: a point at exactly maxEntfernungKm doesn't count, and on equal
            // distance the earlier point wins.
            if (entfernung < maxEntfernungKm && entfernung < kleinsteEntfernung)
            {
                kleinsteEntfernung = entfernung;
                bester = punkt;
            }
        }

        return bester;
    }

    /// <summary>Der erste Routenpunkt, dessen Koordinaten mit denen des Orts uebereinstimmen; verglichen
    /// wird zuerst mit HoechsteStellen Nachkommastellen, dann mit immer weniger.</summary>
    public static GpxRoutePoint? ErsterPassenderRoutenPunkt(GeoLocation? ort, IList<GpxRoutePoint>? punkte)
    {
        if (ort == null || punkte == null || punkte.Count == 0)
        {
            return null;
        }

        // Matching loosens from 7 down to 1 decimal; at one decimal places roughly 11 km apart in
        // latitude can match, and the first point in list order wins.
        for (var stellen = HoechsteStellen; stellen >= NiedrigsteStellen; stellen--)
        {
            var breit = Math.Round(ort.Latitude, stellen);
            var lang = Math.Round(ort.Longitude, stellen);
            foreach (var punkt in punkte)
            {
                if (Math.Round(punkt.Latitude, stellen) == breit
                    && Math.Round(punkt.Longitude, stellen) == lang)
                {
                    return punkt;
                }
            }
        }

        return null;
    }

    /// <summary>Summe der Abstaende vom ersten Punkt bis einschliesslich <paramref name="zielPunkt"/>.</summary>
    public static double GesamtDistanzBisKm(IList<GpxRoutePoint> punkte, GpxRoutePoint zielPunkt)
    {
        if (punkte == null || punkte.Count < 2)
        {
            return 0;
        }

        var summe = 0d;
        var vorgaenger = punkte[0];
        // If zielPunkt is missing from the list, the whole route length is returned.
        for (var i = 1; i < punkte.Count; i++)
        {
            var punkt = punkte[i];
            summe += punkt.GetDistanceFrom(vorgaenger);
            vorgaenger = punkt;
            // Matched by reference, not by coordinates, so a copy of a point does not stop the
            // sum.
            if (ReferenceEquals(punkt, zielPunkt))
            {
                break;
            }
        }

        return summe;
    }

    /// <summary>Die Distanz vom Start bis zum Routenpunkt am Ort; null, wenn keiner passt oder es der erste ist.</summary>
    public static double? DistanzAbStartKm(GeoLocation? ort, IList<GpxRoutePoint>? punkte)
    {
        if (ort == null || punkte == null || punkte.Count <= 1)
        {
            return null;
        }

        var punkt = ErsterPassenderRoutenPunkt(ort, punkte);
        if (punkt == null)
        {
            return null;
        }

        // The first point has distance 0 and yields null.
        if (IndexVon(punkte, punkt) < 1)
        {
            return null;
        }

        return GesamtDistanzBisKm(punkte, punkt);
    }

    private static int IndexVon<T>(IList<T> liste, T gesucht)
        where T : class
    {
        for (var i = 0; i < liste.Count; i++)
        {
            if (ReferenceEquals(liste[i], gesucht))
            {
                return i;
            }
        }

        return -1;
    }
}
