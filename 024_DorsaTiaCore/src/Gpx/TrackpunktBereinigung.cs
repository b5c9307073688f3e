using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Core.Gpx;

/// <summary>
/// Bereinigt den Trackpunkt-Strom nach dem Einlesen:
/// <list type="bullet">
///   <item>Zeitstempel-Plateaus (mehrere Punkte mit gleicher Zeit) werden auf den
///         zurückgelegten Weg verteilt.</item>
///   <item>Höhenwerte von 0.0, die nicht in Meeresnähe liegen, werden als
///         fehlend markiert.</item>
/// </list>
/// Rein geometrisch/numerisch, ohne Routing-Anbindung.
/// </summary>
public static class TrackpunktBereinigung
{
    /// <summary>
    /// Nachbarhöhen mit einem Betrag bis zu dieser Grenze gelten als meeresnah; eine 0.0
    /// zwischen Nachbarn oberhalb der Grenze gilt als Platzhalter.
    /// </summary>
    public const double GrenzeHoehenPlatzhalter = 50.0;

    /// <summary>
    /// Bereinigt alle Trackpunkte eines Tracks (nur wo vorhanden: keine Zeiten
    /// → nichts zu interpolieren).
    /// </summary>
    public static void Bereinige(GpxTrack? track)
    {
        if (track is null)
            return;

        // Segments are flattened into one list, so an equal-time plateau and the elevation
        // neighbour search can run across segment boundaries.
        var points = track.Segments.SelectMany(s => s.TrackPoints).ToList();
        if (points.Count < 2)
            return;

        EntferneHoehenPlatzhalter(points);
        VerteileGleicheZeitstempel(points);
    }

    /// <summary>
    /// Verteilt Laufplateaus (aufeinanderfolgende Trackpunkte mit identischem
    /// Zeitstempel) auf den Weg, indem die Zeiten über die kumulativ aufgelaufene
    /// Distanz bis zum nächsten Punkt mit späterer Zeit interpoliert werden.
    /// Länge bleibt unverändert.
    /// </summary>
    /// <returns>Anzahl geänderter Trackpunkte.</returns>
    public static int VerteileGleicheZeitstempel(IList<GpxTrackPoint>? trackpoints)
    {
        // If even one point lacks a time, the whole list is left untouched. Partial interpolation
        // is never done.
        if (trackpoints is null || trackpoints.Count < 2
            || trackpoints.Any(p => p.Time is null))
            return 0;

        var changed = 0;
        int endIndex;
        // i jumps to endIndex, the first point with a different time, so each run of equal
        // timestamps is visited once.
        for (var i = 0; i < trackpoints.Count; i = endIndex)
        {
            endIndex = i + 1;
            while (endIndex < trackpoints.Count && trackpoints[endIndex].Time!.Value == trackpoints[i].Time!.Value)
                endIndex++;
            var plateauLength = endIndex - i;

            // Single points are skipped. So is a plateau at the very end, because no later time
            // exists to spread towards.
            if (plateauLength <= 1 || endIndex >= trackpoints.Count)
                continue;

            var start = trackpoints[i].Time!.Value;
            var end = trackpoints[endIndex].Time!.Value;
            // Skips plateaus followed by an earlier timestamp instead of spreading backwards.
            if (end <= start)
                continue;

            var span = end - start;
            // Entry 0 is zero and entry k is the distance from point i to point i+k. The last
            // entry includes the leg to the first later point, so the last plateau point lands
            // before end. Example: three points at 10:00:00, next point at 10:00:10, legs 10, 30
            // and 60 m. The total is 100 m, so the points get +0 s, +1 s and +4 s.
            var cumulativeDistance = new double[plateauLength + 1];
            for (var j = i + 1; j <= endIndex; j++)
                cumulativeDistance[j - i] = cumulativeDistance[j - i - 1] +
                    trackpoints[j].GetDistanceFrom(trackpoints[j - 1]);
            var totalDistance = cumulativeDistance[plateauLength];

            for (var j = i + 1; j < endIndex; j++)
            {
                // If no distance was covered, times are spaced evenly instead. A plateau of 3 gets
                // 1/3 and 2/3 of the span.
                var fraction = totalDistance > 0
                    ? cumulativeDistance[j - i] / totalDistance
                    : (double)(j - i) / plateauLength;
                // Point i keeps the plateau start. Fractional ticks are truncated.
                trackpoints[j].Time = start.AddTicks((long)(span.Ticks * fraction));
                changed++;
            }
        }

        return changed;
    }

    /// <summary>
    /// Liefert die Höhenliste ohne die Werte, die als Platzhalter gelten (siehe
    /// <see cref="FindeHoehenPlatzhalter(List{double})"/>).
    /// </summary>
    public static List<double>? OhneHoehenPlatzhalter(List<double>? elevations)
    {
        if (elevations is null)
            return elevations;

        var platzhalter = FindeHoehenPlatzhalter(elevations);
        // Filters by index, so the same values elsewhere in the list are kept.
        return elevations.Where((e, i) => !platzhalter.Contains(i)).ToList();
    }

    /// <summary>
    /// Entfernt alle Trackpunkt-Höhen, deren Wert als Platzhalter gilt (siehe
    /// <see cref="FindeHoehenPlatzhalter(List{double})"/>).
    /// </summary>
    /// <returns>Anzahl betroffener Punkte.</returns>
    public static int EntferneHoehenPlatzhalter(IList<GpxTrackPoint>? points)
    {
        if (points is null || points.Count < 2)
            return 0;

        // Points without elevation are left out, so neighbours are searched across them. The
        // indices returned refer to withElevation, not to points.
        var withElevation = points.Where(p => p.Elevation.HasValue).ToList();
        var elevations = withElevation.Select(p => p.Elevation!.Value).ToList();

        var platzhalter = FindeHoehenPlatzhalter(elevations);

        foreach (var index in platzhalter)
            withElevation[index].Elevation = null;

        return platzhalter.Count;
    }

    /// <summary>
    /// Ein Wert von 0.0 gilt als Platzhalter, wenn weder der nächste von 0 verschiedene
    /// Vorgänger noch der nächste von 0 verschiedene Nachfolger meeresnah ist (Betrag
    /// höchstens <see cref="GrenzeHoehenPlatzhalter"/>). Fehlt ein Nachbar, zählt er
    /// nicht als meeresnah. Sind alle Werte 0, gilt keiner als Platzhalter.
    /// </summary>
    private static HashSet<int> FindeHoehenPlatzhalter(List<double> elevations)
    {
        // An all-zero list is treated as real sea-level data. Nothing is flagged.
        if (elevations.Count < 2 || elevations.TrueForAll(e => e == 0))
            return [];

        var result = new HashSet<int>();
        for (int i = 0; i < elevations.Count; i++)
        {
            if (elevations[i] != 0)
                continue;

            double? prev = null;
            // The search steps over further zeros, so every zero in a run gets the same
            // neighbours. With 420, 0, 0, 415 both zeros are flagged. With 12, 0, 300 none is,
            // because 12 is near sea level.
            for (int j = i - 1; j >= 0 && prev is null; j--)
                if (elevations[j] != 0)
                    prev = elevations[j];

            double? next = null;
            for (int j = i + 1; j < elevations.Count && next is null; j++)
                if (elevations[j] != 0)
                    next = elevations[j];

            // The absolute value is used, so -30 also counts as near sea level. A missing
            // neighbour counts as not near, so a leading 0 before 200 is flagged.
            var prevMeeresnah = prev is not null && Math.Abs(prev.Value) <= GrenzeHoehenPlatzhalter;
            var nextMeeresnah = next is not null && Math.Abs(next.Value) <= GrenzeHoehenPlatzhalter;

            if (!prevMeeresnah && !nextMeeresnah)
                result.Add(i);
        }

        return result;
    }
}
