using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Allanex;

/// <summary>Ein Punktpaar zweier nahezu deckungsgleicher Punktfolgen.</summary>
public sealed record SackgassenPunkt(GeoLocation A, GeoLocation B)
{
    public double AbstandKm => A.DistanceTo(B) / 1000.0;
}

/// <summary>Ergebnis von <see cref="AllanexUTurns.RemoveDeadEnds"/>.</summary>
public readonly record struct SackgassenErgebnis(bool InnereSackgassen, bool StartUndZielVerlegt)
{
    public bool EtwasVerlegt => InnereSackgassen || StartUndZielVerlegt;
}

/// <summary>
/// Erkennung und Verlegung von Sackgassen der Motorradroute. Eine Sackgasse erscheint in
/// der Routenberechnung als Falte: Die Route fährt hinein und auf der Gegenfahrbahn
/// wieder zurück, nahezu an derselben Stelle. Dort wird der Wegpunkt auf den letzten
/// übereinstimmenden Punkt verlegt.
/// </summary>
public static class AllanexUTurns
{
    public const double DeckungKm = 1.0;
    public const double AbbruchKm = 3.0;

    /// <summary>
    /// Compares both lists point by point at the same index; only pairs closer than 1 km are kept,
    /// and the search stops at the first pair that does not match.
    /// </summary>
    public static List<SackgassenPunkt> TryGetFirstNotMatchingPoint(
        IReadOnlyList<GeoLocation> a, IReadOnlyList<GeoLocation> b)
    {
        var punkte = new List<SackgassenPunkt>();
        if (a is null || b is null) return punkte;
        // Lists of different length are only compared up to the shorter one.
        for (int i = 0; i < a.Count && i < b.Count; i++)
        {
            if (a[i].DistanceTo(b[i]) / 1000.0 < DeckungKm)
            {
                punkte.Add(new SackgassenPunkt(a[i], b[i]));
                if (punkte.Max(m => m.AbstandKm) > AbbruchKm) break;
            }
            else break;
        }
        return punkte;
    }

    /// <summary>
    /// Verlegt die Wegpunkte an den Enden von Sackgassen auf den letzten nahezu
    /// deckungsgleichen Punkt. Start und Ziel werden gegen den Rückweg des letzten
    /// Abschnitts geprüft, jeder Zwischenwegpunkt gegen seine beiden angrenzenden
    /// Abschnitte. Gibt an, welche Positionen verlegt wurden.
    /// </summary>
    public static SackgassenErgebnis RemoveDeadEnds(GpxRoute route)
    {
        if (route is null) return default;
        var indices = AllanexRoute.WegpunktIndizes(route);
        int abschnitte = indices.Count - 1;
        // At least two sections are needed, since a single section has no intermediate waypoint
        // and start and end share its only path.
        if (abschnitte < 2) return default; // ohne eigene Zwischenwegpunkte nichts zu verlegen

        var points = route.RoutePoints;
        // Jeder Abschnitt wird genau einmal erzeugt.
        var abschnitt = new List<List<GeoLocation>>(abschnitte);
        for (int k = 0; k < abschnitte; k++)
        {
            var a = new List<GeoLocation>();
            // Each section includes both bounding waypoints, so neighbouring sections share their
            // end point.
            for (int i = indices[k]; i <= indices[k + 1]; i++)
                a.Add(new GeoLocation(points[i].Latitude, points[i].Longitude));
            abschnitt.Add(a);
        }

        bool ende = false;
        var erster = abschnitt[0];
        // The reversed last section is compared with the first one; if they overlap, the route
        // leaves and returns along the same road near start and end.
        var entdeckt = TryGetFirstNotMatchingPoint(Umgekehrt(abschnitt[^1]), erster);
        if (entdeckt.Count > 0)
        {
            // The last matching pair is the deepest point of the fold; start moves to its point on
            // the outward path and end to its point on the return path.
            var um = entdeckt[^1];
            SetzeOrt(points[indices[0]], um.B);
            SetzeOrt(points[indices[^1]], um.A);
            ende = true;
        }

        bool innen = false;
        for (int k = 0; k + 1 < abschnitte; k++)
        {
            // Der umgekehrte vordere Abschnitt wird mit dem hinteren verglichen; decken
            // sie sich, liegt der Zwischenwegpunkt am Ende einer Sackgasse.
            var z = TryGetFirstNotMatchingPoint(Umgekehrt(abschnitt[k]), abschnitt[k + 1]);
            if (z.Count > 1)
            {
                innen = true;
                // Waypoint positions are taken from the indices gathered before any move, which is
                // valid because moving changes coordinates only, never the list.
                SetzeOrt(points[indices[k + 1]], z[^1].B);
            }
        }
        return new SackgassenErgebnis(innen, ende);
    }

    private static List<GeoLocation> Umgekehrt(List<GeoLocation> s)
    {
        var r = new List<GeoLocation>(s);
        r.Reverse();
        return r;
    }

    private static void SetzeOrt(GpxRoutePoint p, GeoLocation ort)
    {
        p.Latitude = ort.Latitude;
        p.Longitude = ort.Longitude;
        // The moved point no longer stands where it was snapped, so the snapped state is reset to
        // unknown.
        p.IsSnappedToRoad = null;
    }
}
