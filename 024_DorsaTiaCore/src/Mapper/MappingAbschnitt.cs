/*
 * Thins large point lists and cuts a sequence of (class, point) pairs into runs of equal class,
 * each returned as a MappingAbschnitt. Neighbouring segments share their boundary point so drawn
 * lines join without gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Ein zusammenhängender Streckenabschnitt, dessen Punkte alle derselben Klasse
/// (Geschwindigkeits- bzw. Höhenintervall) zugeordnet sind.
/// </summary>
public sealed record MappingAbschnitt(int KlassenIndex, IReadOnlyList<GpxPoint> Punkte);

/// <summary>
/// Limitierung der Punkte auf HoechstePunktzahl um unnötige Berechnungen zu vermeiden.
/// Zerlegung in Abschnitten.
/// </summary>
public static class MappingAbschnitte
{
    public const int HoechstePunktzahl = 10000;

    public static int ElementeUeberspringen(int punktzahl)
    {
        // The step is 1 up to 10000 points; above that it is count/10000 rounded to even, e.g.
        // 25000 → 2, 35000 → 4.
        return punktzahl <= HoechstePunktzahl
            ? 1
            : (int)Math.Round((float)punktzahl / 10000d, MidpointRounding.ToEven);
    }

    public static List<MappingAbschnitt> Zerlege(IReadOnlyList<(int klasse, GpxPoint punkt)> punkte)
    {
        var ergebnis = new List<MappingAbschnitt>();

        // One point cannot form a line, so fewer than two entries give no segments.
        if (punkte == null || punkte.Count <= 1)
            return ergebnis;

        int aktuelleKlasse = punkte[0].klasse;
        var aktuellesSegment = new List<GpxPoint> { punkte[0].punkt };
        var vorigerPunkt = punkte[0].punkt;

        var letzterPunkt = punkte[punkte.Count - 1].punkt;

        for (int j = 1; j < punkte.Count; j++)
        {
            var (klasse, punkt) = punkte[j];

            // Reaching the final point by reference always closes the current segment, so the
            // final point ends up in its own two-point segment with its predecessor.
            if (aktuelleKlasse == klasse && !ReferenceEquals(punkt, letzterPunkt))
            {
                aktuellesSegment.Add(punkt);
            }
            else
            {
                ergebnis.Add(new MappingAbschnitt(aktuelleKlasse, aktuellesSegment));
                // A new segment starts with the previous point. For example, classes 0,0,1,1 on
                // points a,b,c,d give (0:[a,b]), (1:[b,c]) and (1:[c,d]).
                aktuellesSegment = new List<GpxPoint> { vorigerPunkt, punkt };
            }

            vorigerPunkt = punkt;
            aktuelleKlasse = klasse;
        }

        if (aktuellesSegment.Count > 1)
            ergebnis.Add(new MappingAbschnitt(aktuelleKlasse, aktuellesSegment));

        return ergebnis;
    }
}
