using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.TdmFormat;

namespace DorsaTia.Core.Routing;

/// <summary>
/// Entfernt Sackgassen-Ausreisser aus einem bestehenden Track – dieselbe
/// Erkennung wie beim Erzeugen einer Rundtour (<see cref="RoundTripGeometry"/>), angewandt auf
/// einen einzelnen Track: Punkte werden verlegt oder entfernt.
/// </summary>
public static class TrackDeadEnds
{
    /// <summary>
    /// Entfernt Ausreisser in jedem Segment. Liefert die Anzahl entfernter Punkte.
    /// <paramref name="fortschritt"/> meldet den Fortschritt der Erkennung.
    /// </summary>
    public static int Entfernen(GpxTrack? track, Action<int, int>? fortschritt = null, CancellationToken abbruch = default)
    {
        if (track == null)
            return 0;

        int entfernt = 0;
        foreach (GpxTrackSegment iSegment in track.Segments)
        {
            if (abbruch.IsCancellationRequested)
                break;
            entfernt += EntfernenInSegment(iSegment, fortschritt, abbruch);
        }
        return entfernt;
    }

    private static int EntfernenInSegment(GpxTrackSegment segment, Action<int, int>? fortschritt, CancellationToken abbruch)
    {
        GpxPointCollection<GpxTrackPoint> punkte = segment.TrackPoints;
        // Fewer than 3 points cannot contain a detour.
        if (punkte.Count < 3)
            return 0;

        var rohe = new List<GeoLocation>(punkte.Count);
        for (int i = 0; i < punkte.Count; i++)
            rohe.Add(new GeoLocation(punkte[i].Latitude, punkte[i].Longitude));

        DeadEndEdits plan = RoundTripGeometry.FindDeadEndEdits(rohe, fortschritt, abbruch);
        if (plan.IstLeer)
            return 0;

        // Points are relocated before any removal, while the indices in the plan still refer to
        // the original order.
        foreach ((int index, GeoLocation ziel) in plan.Relocate)
        {
            // A point that is also removed is not moved.
            if (plan.Remove.Contains(index))
                continue;
            GpxTrackPoint punkt = punkte[index];
            punkt.Latitude = ziel.Latitude;
            punkt.Longitude = ziel.Longitude;
        }

        // Removing from the highest index down keeps the lower indices still to be removed valid.
        var rueckwaerts = plan.Remove.OrderByDescending(i => i).ToList();
        foreach (int index in rueckwaerts)
            punkte.RemoveAt(index);
        return rueckwaerts.Count;
    }
}
