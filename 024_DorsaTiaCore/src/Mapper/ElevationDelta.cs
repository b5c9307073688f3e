using System;
using System.Collections.Generic;
using System.Globalization;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Ein Höhenband mit unterer und oberer Grenze (Meter).
/// </summary>
public sealed class ElevationDeltaItem
{
    /// <summary>
    /// Untere Grenze des Höhenbands (Meter).
    /// </summary>
    public double Lower { get; init; }

    /// <summary>
    /// Obere Grenze des Höhenbands (Meter).
    /// </summary>
    public double Upper { get; init; }

    /// <summary>
    /// Anzeigetext in der eingestellten Höheneinheit.
    /// </summary>
    public string DisplayText =>
        Upper != double.MaxValue
            ? Wert(Lower) + "-" + Wert(Upper) + Einheiten.HoehenEinheit
            : "> " + Wert(Lower) + Einheiten.HoehenEinheit;

    /// <summary>
    /// In imperial mode the converted value is rounded to a whole number; in metric mode the meter
    /// value is printed unrounded with invariant culture, so "1500" never becomes "1.500" or "1,5".
    /// </summary>
    private static string Wert(double meter) =>
        Einheiten.Meilen
            ? Math.Round(Einheiten.HoeheWert(meter)).ToString(CultureInfo.InvariantCulture)
            : meter.ToString(CultureInfo.InvariantCulture);
}

/// <summary>
/// Erzeugt die Höhenbänder für den absoluten bzw. relativen Klassenmodus.
/// </summary>
public static class ElevationDeltaBands
{
    /// <summary>
    /// Feste Höhenbänder.
    /// </summary>
    public static List<ElevationDeltaItem> Absolut()
    {
        // These bounds match the first eight entries of ElevationToColorMap, so a band index here
        // is also a color index there.
        return
        [
            new ElevationDeltaItem { Lower = 0, Upper = 100 },
            new ElevationDeltaItem { Lower = 100, Upper = 250 },
            new ElevationDeltaItem { Lower = 250, Upper = 500 },
            new ElevationDeltaItem { Lower = 500, Upper = 750 },
            new ElevationDeltaItem { Lower = 750, Upper = 1000 },
            new ElevationDeltaItem { Lower = 1000, Upper = 1500 },
            new ElevationDeltaItem { Lower = 1500, Upper = 2000 },
            new ElevationDeltaItem { Lower = 2000, Upper = double.MaxValue },
        ];
    }

    /// <summary>
    /// Acht gleich breite Bänder von 0 bis zur größten Höhe.
    /// </summary>
    public static List<ElevationDeltaItem> Relativ(IEnumerable<double?> hoehen)
    {
        // Null or empty input yields an empty list; callers then fall back to index 0 in
        // GetElevationRangeIndex.
        var ergebnis = new List<ElevationDeltaItem>();
        if (hoehen == null)
            return ergebnis;

        double? maximum = null;
        bool leer = true;

        // A sequence holding only nulls also ends with no maximum and an empty result.
        foreach (var h in hoehen)
        {
            leer = false;
            if (h.HasValue && (!maximum.HasValue || h.Value > maximum.Value))
                maximum = h;
        }

        if (leer || !maximum.HasValue)
            return ergebnis;

        // Step is max/8 rounded half away from zero, e.g. max 1234 gives 154.25 → 154, bands
        // 0-154, 154-308, … up to 1078-1232.
        double schritt = Math.Round(maximum.Value / 8, MidpointRounding.AwayFromZero);
        double unten = 0;
        double oben = schritt;

        for (int i = 0; i < 8; i++)
        {
            // Rounding can leave the last upper bound below the maximum (1232 < 1234 above), so
            // the eighth band is stretched to cover it.
            if (i == 7)
                oben = Math.Max(oben, maximum.Value);

            ergebnis.Add(new ElevationDeltaItem { Lower = unten, Upper = oben });
            // Each lower bound equals the previous upper bound; a value on a shared boundary
            // matches the lower band first.
            unten = oben;
            oben += schritt;
        }

        return ergebnis;
    }

    /// <summary>
    /// Liefert die Bänder passend zum Klassenmodus.
    /// </summary>
    public static List<ElevationDeltaItem> Berechne(IEnumerable<double?> hoehen, bool absolut)
        => absolut ? Absolut() : Relativ(hoehen);
}
