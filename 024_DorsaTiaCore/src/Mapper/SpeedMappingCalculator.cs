/*
 * Classes track points by speed for coloured segments. It keeps only timed points and thins them
 * by the step from ElementeUeberspringen. It then derives a speed for each kept point and maps it
 * with SpeedToColorMapping. The resulting list goes to MappingAbschnitte.Zerlege.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Ordnet Punkte anhand ihrer Geschwindigkeit den Klassen zu und zerlegt sie in Abschnitte.
/// </summary>
public static class SpeedMappingCalculator
{
    /// <summary>
    /// Teilt die Punkte in Klassen ein.
    /// </summary>
    public static List<(int klasseIndex, GpxPoint punkt)> KlassenJePunkt(
        IReadOnlyList<GpxPoint> punkte)
    {
        var ergebnis = new List<(int, GpxPoint)>();

        if (punkte == null || punkte.Count == 0)
            return ergebnis;

        int skip = MappingAbschnitte.ElementeUeberspringen(punkte.Count);

        var liste = new List<GpxPoint>();

        foreach (var p in punkte)
        {
            // Points without a time are dropped before thinning; if none remain, the result is
            // empty.
            if (p.Time != null)
                liste.Add(p);
        }

        if (liste.Count == 0)
            return ergebnis;

        GpxPoint vorigerPunkt = liste[0];

        // The first timed point here and the last input point at the end both get class 0, so the
        // list runs from one to the other.
        ergebnis.Add((0, vorigerPunkt));

        foreach (var punkt in liste.JedenNten(skip))
        {
            // A point no farther than MindestDistanzKm from the previous one adds no entry, but
            // still becomes the new reference point.
            double distanz = punkt.GetDistanceFrom(vorigerPunkt);

            if (distanz > MindestDistanzKm)
            {
                double? kmh = null;

                // A finite measured speed takes precedence; otherwise the speed is distance over
                // elapsed hours. For example, 0.5 over 0.01 h gives 50, which lands in index 2
                // because the 30–50 band is checked before 50–80.
                if (IstBrauchbar(punkt.MeasuredSpeed))
                    kmh = punkt.MeasuredSpeed;
                else if (punkt.Time != null && vorigerPunkt.Time != null && (punkt.Time!.Value - vorigerPunkt.Time!.Value).TotalHours > 0)
                    kmh = distanz / ((punkt.Time!.Value - vorigerPunkt.Time!.Value).TotalHours);

                // A null, NaN or infinite speed adds no entry for this point.
                if (IstBrauchbar(kmh))
                    ergebnis.Add((SpeedToColorMapping.GetSpeedRangeIndex(kmh!.Value), punkt));
            }

            vorigerPunkt = punkt;
        }

        ergebnis.Add((0, punkte[punkte.Count - 1]));

        return ergebnis;
    }

    /// <summary>
    /// Zerlegt anhand der Geschwindigkeiten in Abschnitte.
    /// </summary>
    public static List<MappingAbschnitt> Abschnitte(
        IReadOnlyList<GpxPoint> punkte)
        => MappingAbschnitte.Zerlege(KlassenJePunkt(punkte));

    private static bool IstBrauchbar(double? wert)
        => wert.HasValue
        && !double.IsNaN(wert.Value)
        && !double.IsInfinity(wert.Value);

    public const double MindestDistanzKm = 0.0001;
}
