using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorsaTia.Core.Ki;

/// <summary>
/// Baut den Prompt für die KI-Beschreibung einer Strecke plus
/// Hilfsregeln (Platzhalter-Stützpunkte).
/// Rein technisch, ohne UI / Binding / Anzeigehinweise.
/// </summary>
public static class KiBeschreibungPrompt
{
    /// <summary>Harte Tokengrenze des Rückgabe-Vertrags.</summary>
    public const int HarteTokengrenze = 2048;

    /// <summary>Zeichengrenze, die dem Modell im Prompt als Vorgabe genannt wird.</summary>
    public const int VorgabeZeichen = 2000;

    /// <summary>
    /// Baut die eigentliche KI-Anweisung aus den Klick-Zielen.
    /// Der Prompt wird absichtlich möglichst schlicht gehalten, damit er
    /// direkt eingegeben funktioniert, ohne technischen Beschreibungstext
    /// davor oder danach.
    /// </summary>
    /// <param name="startAdresse">Startadresse der Strecke.</param>
    /// <param name="zielAdresse">Zieladresse der Strecke.</param>
    /// <param name="stopps">Zwischenstopps in Reihenfolge.</param>
    /// <param name="perspektive">Perspektive (z.B. „Fahrer“, „Beifahrer“, „Mitfahrender“).</param>
    /// <param name="spracheAnzeigename">Anzeigename der gewünschten Ausgabesprache.</param>
    /// <param name="hoechstzeichen">Maximale Zeichenzahl, Vorgabe ist 2000.</param>
    public static string Baue(
        string startAdresse,
        string zielAdresse,
        IReadOnlyList<string> stopps,
        string perspektive,
        string spracheAnzeigename,
        int hoechstzeichen = VorgabeZeichen)
    {
        // Blank or whitespace-only addresses become an empty string, so the prompt then quotes
        // them as ''.
        string start = Standardtext(startAdresse);
        string ziel = Standardtext(zielAdresse);

        string perspektiveText = Standardtext(perspektive);
        string sprache = Standardtext(spracheAnzeigename);

        // Formatted invariantly so the limit reads the same in every UI culture.
        string zeichen = hoechstzeichen.ToString(CultureInfo.InvariantCulture);

        // Nur gefüllte Zwischenstopps berücksichtigen.
        List<string> gefilterteStopps = (stopps ?? Array.Empty<string>())
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim())
            .ToList();

        // With no usable stops, the sights clause is left out entirely rather than left empty.
        if (gefilterteStopps.Count == 0)
        {
            return $"Describe of the landscape in the region between '{start}' and '{ziel}' " +
                   $"from the perspective of a '{perspektiveText}' " +
                   $"in language '{sprache}' " +
                   $"using a maximum of {zeichen} characters";
        }

        // Each stop is quoted and padded with spaces. For stops A and B this yields " 'A'   'B' ",
        // with spaced-out but unambiguous separators.
        string zwischen = string.Join(" ", gefilterteStopps.Select(s => $" '{s}' "));

        return $"Describe of the landscape in the region between '{start}' and '{ziel}' " +
               $"as well as the sights around {zwischen} " +
               $"from the perspective of a '{perspektiveText}' " +
               $"in language '{sprache}' " +
               $"using a maximum of {zeichen} characters";
    }

    /// <summary>
    /// Liefert Platzhalter-Stützpunkte, wenn nur Start- und Zieladresse
    /// bekannt sind: eine Standardzahl (hier: 5) gleichmäßig verteilter
    /// Zwischenstopps entlang der Linie.
    /// </summary>
    /// <param name="punktzahl">Anzahl der vorhandenen Koordinaten zwischen Start und Ziel.</param>
    /// <param name="wieviele">Gewünschte Zahl der Stützpunkte (Standard: 5).</param>
    /// <returns>Aufsteigende, eindeutige Indizes zwischen 1 und punktzahl-1 (jeweils inklusiv).</returns>
    public static IReadOnlyList<int> ErsatzStuetzpunkte(int punktzahl, int wieviele = 5)
    {
        // A single point, or none at all, has no interior index. A non-positive count asks for
        // nothing.
        if (punktzahl <= 1 || wieviele <= 0)
            return Array.Empty<int>();

        // Splits the range into wieviele+1 equal steps so the supports sit strictly inside it. For
        // example, punktzahl 12 and wieviele 5 give a step of 2 and indices 2,4,6,8,10.
        double schritt = punktzahl / (double)(wieviele + 1);
        var indizes = new List<int>(wieviele);
        for (int k = 1; k <= wieviele; k++)
        {
            // Midpoints round upward: 0.5 becomes 1 and 2.5 becomes 3.
            int index = (int)Math.Round(k * schritt, MidpointRounding.AwayFromZero);
            // The clamps keep the start (0) and the end (punktzahl) out of the result.
            if (index <= 0) index = 1;
            if (index >= punktzahl) index = punktzahl - 1;
            // Indices never decrease, so comparing with the last entry is enough to drop
            // duplicates. For punktzahl 3 and wieviele 5 the result is only [1,2], fewer than
            // requested.
            if (indizes.Count == 0 || indizes[^1] != index)
                indizes.Add(index);
        }
        return indizes;
    }

    private static string Standardtext(string s)
        => !string.IsNullOrWhiteSpace(s) ? s.Trim() : "";
}
