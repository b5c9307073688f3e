using System;
using System.Collections.Generic;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Mapper;

/// <summary>
/// Dient als Mapping-Definition zwischen Geschwindigkeiten und den zugehörigen Farben.
/// Es wird insbesondere verwendet, um Routen visuell hervorzuheben, je nach Geschwindigkeitsbereich.
/// </summary>
/// <remarks>
/// Die zugrunde liegenden Daten der Geschwindigkeiten sind fix definiert, wobei die Farben in
/// Hex-Format vorliegen und entsprechend geparst werden. Besonders nützlich ist die Verwendung
/// innerhalb von grafischen Visualisierungen für Geschwindigkeitsbereiche.
/// </remarks>
public sealed class SpeedToColorMapping
{
    /// <summary>
    /// Enthält eine vordefinierte Liste der Geschwindigkeit-Farb-Mappings.
    /// Jede Geschwindigkeit basierend auf Kilometer-pro-Stunde (km/h) und Hex-Farbwerten sind hier hinterlegt.
    /// Diese Liste kann genutzt werden, um Geschwindigkeitswerte visuell darzustellen, z. B. auf einer Karte.
    /// </summary>
    public static readonly IReadOnlyList<SpeedToColorMapping> SpeedToColorMap =
    [
        new SpeedToColorMapping(0, 0, 10, "#008000"),
        new SpeedToColorMapping(1, 10, 30, "#00A000"),
        new SpeedToColorMapping(2, 30, 50, "#0000A0"),
        new SpeedToColorMapping(3, 50, 80, "#0000F0"),
        new SpeedToColorMapping(4, 80, 100, "#A00000"),
        new SpeedToColorMapping(5, 100, 130, "#F00000"),
        new SpeedToColorMapping(6, 130, 150, "#C000C0"),
        new SpeedToColorMapping(7, 150, 1000000, "#FF00FF")
    ];

    /// <summary>
    /// Beschreibungstexte für Einheiten
    /// </summary>
    public static IReadOnlyList<string> LegendenTexte
    {
        // A new list is built on each access and follows the current unit setting.
        get
        {
            if (!Einheiten.Meilen)
            {
                return
                [
                    "0-10 km/h", "10-30 km/h", "30-50 km/h", "50-80 km/h",
                    "80-100 km/h", "100-130 km/h", "130-150 km/h", "> 150 km/h"
                ];
            }

            // Imperial labels are the km/h limits converted and rounded; they must stay in the
            // same order as SpeedToColorMap.
            return
            [
                "0-6 mph", "6-19 mph", "19-31 mph", "31-50 mph",
                "50-62 mph", "62-81 mph", "81-93 mph", "> 93 mph"
            ];
        }
    }

    /// <summary>
    /// Index des Geschwindigkeitsbereichs.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Untere Geschwindigkeitsgrenze (km/h).
    /// </summary>
    public double MinSpeed { get; }

    /// <summary>
    /// Obere Geschwindigkeitsgrenze (km/h).
    /// </summary>
    public double MaxSpeed { get; }

    /// <summary>
    /// Farbe für diesen Geschwindigkeitsbereich.
    /// </summary>
    public MappingFarbe Color { get; }

    /// <summary>
    /// Throws FormatException if the color string is neither six nor eight hex digits.
    /// </summary>
    public SpeedToColorMapping(int index, double minSpeed, double maxSpeed, string colorCodeHex)
    {
        Index = index;
        MinSpeed = minSpeed;
        MaxSpeed = maxSpeed;
        Color = MappingFarbe.AusHex(colorCodeHex);
    }

    /// <summary>
    /// Ermittelt den Index des Geschwindigkeitsbereichs.
    /// </summary>
    public static int GetSpeedRangeIndex(double speed)
    {
        // Bounds are inclusive; a boundary speed such as 10 km/h returns the lower index.
        foreach (var mapping in SpeedToColorMap)
        {
            if (mapping.MinSpeed <= speed && mapping.MaxSpeed >= speed)
                return mapping.Index;
        }
        // Negative, NaN or above 1000000 km/h speeds fall back to index 0.
        return 0;
    }

    /// <summary>
    /// Gibt die Farbe für den angegebenen Index zurück.
    /// </summary>
    public static MappingFarbe GetColorFromRangeIndex(int rangeIndex)
    {
        // Indexes outside 0-7 return a transparent color.
        foreach (var mapping in SpeedToColorMap)
        {
            if (mapping.Index == rangeIndex)
                return mapping.Color;
        }

        // Fallback: völlig durchsichtig.
        return MappingFarbe.Durchsichtig;
    }
}
