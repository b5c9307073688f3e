using System;
using System.Collections.Generic;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Diese Klasse ermöglicht ein Mapping zwischen Höhenbereichen und zugehörigen Farbwerten.
/// Sie ist als Grundlage für die Visualisierung von Höheninformationen gedacht und bildet 
/// eine Liste von Farbzuordnungen basierend auf Höhenwerten im Bereich von 0 bis 20 000 Metern ab.
/// </summary>
/// <remarks>
/// Die 'ElevationToColorMap' verwendet Hex-Farbcodes (#RRGGBB), um Farbabstufungen
/// abhängig von Höhenintervallen zu ermöglichen. Die Farben sind ansteigend und berücksichtigen mehrere
/// vordefinierte Höhensegmente.
/// </remarks>
public sealed class ElevationToColorMapping
{
    /// <summary>
    /// Diese Klasse bietet eine Zuordnung zwischen Höhenbereichen und den entsprechenden Farbwerten,
    /// basierend auf den festgelegten Intervallen.
    /// </summary>
    public static readonly IReadOnlyList<ElevationToColorMapping> ElevationToColorMap =
    [
        new ElevationToColorMapping(0, 0,     100, "#008000"),
        new ElevationToColorMapping(1, 100,   250, "#00A000"),
        new ElevationToColorMapping(2, 250,   500, "#0000A0"),
        new ElevationToColorMapping(3, 500,   750, "#0000F0"),
        new ElevationToColorMapping(4, 750,  1000, "#A00000"),
        new ElevationToColorMapping(5, 1000, 1500, "#F00000"),
        new ElevationToColorMapping(6, 1500, 2000, "#C000C0"),
        new ElevationToColorMapping(7, 2000, 20000, "#FF00FF"),
    ];

    /// <summary>
    /// Index des jeweiligen Bereichs.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Untere Grenze des Höhenbereichs (Metern).
    /// </summary>
    public double MinElevation { get; }

    /// <summary>
    /// Obere Grenze des Höhenbereichs (Metern).
    /// </summary>
    public double MaxElevation { get; }

    /// <summary>
    /// Farbe für diesen Bereich.
    /// </summary>
    public MappingFarbe Color { get; }

    /// <summary>
    /// Throws FormatException from AusHex if the color string is neither six nor eight hex digits.
    /// </summary>
    public ElevationToColorMapping(int index, double minElevation, double maxElevation, string colorCodeHex)
    {
        Index = index;
        MinElevation = minElevation;
        MaxElevation = maxElevation;
        Color = MappingFarbe.AusHex(colorCodeHex);
    }

    /// <summary>
    /// Ermittelt den Index des Höhenintervall.
    /// </summary>
    public static int GetElevationRangeIndex(double elevation)
    {
        // Bounds are inclusive on both ends, so a shared boundary like 100 returns the lower index
        // first.
        foreach (var mapping in ElevationToColorMap)
        {
            if (mapping.MinElevation <= elevation && mapping.MaxElevation >= elevation)
                return mapping.Index;
        }
        // Heights below 0, above 20000 or NaN fall through to index 0.
        return 0;
    }

    /// <summary>
    /// Ermittelt den Index des Höhenintervall anhand der Klassenmodus.
    /// </summary>
    public static int GetElevationRangeIndex(
        double elevation,
        bool absolut,
        IReadOnlyList<ElevationDeltaItem> deltas)
    {
        // Absolute mode ignores deltas and uses the fixed table above.
        if (absolut)
            return GetElevationRangeIndex(elevation);

        if (deltas == null)
            return 0;

        // The returned value is the position in deltas, so deltas must stay in the order the
        // colors are indexed.
        for (int i = 0; i < deltas.Count; i++)
        {
            if (deltas[i].Lower <= elevation && deltas[i].Upper >= elevation)
                return i;
        }

        // Values outside every band, including when deltas is empty, map to index 0.
        return 0;
    }

    /// <summary>
    /// Gibt die Farbe für den angegebenen Index zurück.
    /// </summary>
    public static MappingFarbe GetColorFromRangeIndex(int rangeIndex)
    {
        // Indexes outside 0-7 return a transparent color.
        foreach (var mapping in ElevationToColorMap)
        {
            if (mapping.Index == rangeIndex)
                return mapping.Color;
        }

        // Fallback: völlig durchsichtig.
        return MappingFarbe.Durchsichtig;
    }
}
