/*
 * Assigns each track point an elevation class and hands the (class, point) list to
 * MappingAbschnitte.Zerlege to split the track into same-class segments. Classes come from the
 * fixed absolute table or from caller-supplied relative bands. Large tracks are thinned with the
 * step from ElementeUeberspringen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Ordnet Punkte anhand ihrer Höhe den Klassen zu und zerlegt sie in Abschnitte.
/// </summary>
public static class ElevationMappingCalculator
{
    /// <summary>
    /// Teilt die Punkte in Klassen ein.
    /// </summary>
    public static List<(int klasseIndex, GpxPoint punkt)> KlassenJePunkt(
        IReadOnlyList<GpxPoint> punkte,
        bool absolut,
        IReadOnlyList<ElevationDeltaItem> deltas)
    {
        var ergebnis = new List<(int, GpxPoint)>();
        if (punkte == null || punkte.Count == 0)
            return ergebnis;

        int skip = MappingAbschnitte.ElementeUeberspringen(punkte.Count);

        // The first point with an elevation opens the list with its own class, and the thinned
        // points follow.
        var erster = punkte.FirstOrDefault(p => p.Elevation.HasValue);
        if (erster != null)
        {
            ergebnis.Add((ElevationToColorMapping.GetElevationRangeIndex(erster.Elevation!.Value, absolut, deltas), erster));

            foreach (var p in punkte.JedenNten(skip))
            {
                // A point without an elevation in the thinned run is classed as 0 m.
                double h = p.Elevation ?? 0;
                ergebnis.Add((ElevationToColorMapping.GetElevationRangeIndex(h, absolut, deltas), p));
            }
        }
        else
        {
            // When no point has an elevation, every point gets the class of 0 m without thinning,
            // so Zerlege sees a single class throughout.
            int fallback = ElevationToColorMapping.GetElevationRangeIndex(0, absolut, deltas);

            foreach (var p in punkte)
                ergebnis.Add((fallback, p));
        }

        return ergebnis;
    }

    /// <summary>
    /// Zerlegt anhand der Höhen in Abschnitten.
    /// </summary>
    public static List<MappingAbschnitt> Abschnitte(
        IReadOnlyList<GpxPoint> punkte,
        bool absolut,
        IReadOnlyList<ElevationDeltaItem> deltas)
        => MappingAbschnitte.Zerlege(KlassenJePunkt(punkte, absolut, deltas));
}
