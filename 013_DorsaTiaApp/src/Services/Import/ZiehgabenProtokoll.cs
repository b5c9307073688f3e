using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Avalonia.Input;

namespace DorsaTia.App.Services.Import;

/// <summary>
/// Diagnose für die Ziehgabe (ein <c>IDataObject</c>: die Daten, die man beim Ziehen mitgibt).
///
/// <para>Schreibt eine Liste aller angebotenen Formate samt Inhaltstyp und einer kurzen Probe des
/// Inhalts ins DebugLog. Damit lässt sich nachvollziehen, warum eine gezogene Datei oder Mail nicht
/// angenommen wurde.
/// </para>
/// </summary>
public static class ZiehgabenProtokoll
{
    /// <summary>Wie viele Bytes eines Inhalts höchstens gezeigt werden.</summary>
    public const int ProbeBytes = 160;
    /// <summary>Wie viele Zeichen eines Textes höchstens gezeigt werden.</summary>
    public const int ProbeZeichen = 400;

    /// <summary>Schreibt einen Anlass (z. B. <c>Drop</c>) samt Inhalt ins DebugLog.</summary>
    public static void Schreibe(IDataObject gabe, string anlass)
    {
        // A missing drop is logged as such instead of throwing, unlike Beschreibe, which rejects
        // null.
        if (gabe == null) { DebugLog.Write($"{anlass}: KEINE Ziehgabe."); return; }
        DebugLog.Write($"{anlass}: {Beschreibe(gabe)}");
    }

    /// <summary>
    /// Erzeugt die ausführliche Beschreibung: erst die <b>Anzahl der Formate</b>, dann je Format den
    /// Inhaltstyp und eine kurze Probe des Inhalts.
    /// </summary>
    public static string Beschreibe(IDataObject gabe)
    {
        if (gabe == null) throw new ArgumentNullException(nameof(gabe));

        StringBuilder sb = new StringBuilder();
        List<string> formate;
        // If the format list cannot be read, the description is just that error text, with no
        // format count.
        try { formate = gabe.GetDataFormats().ToList(); }
        catch (Exception ex) { return $"Formate nicht lesbar: {ex.Message}"; }

        sb.Append(formate.Count).Append(" Format(e)");
        foreach (string format in formate)
        {
            sb.AppendLine().Append("    * '").Append(format).Append('\'');

            object inhalt;
            // A failing format is logged with its exception type and message and the loop
            // continues, so one bad format still shows all the others.
            try { inhalt = gabe.Get(format); }
            catch (Exception ex) { sb.Append("  -> FEHLER: ").Append(ex.GetType().Name).Append(": ").Append(ex.Message); continue; }

            sb.Append("  [").Append(inhalt?.GetType().FullName ?? "null").Append(']');

            string probe = Probe(inhalt);
            // The sample goes on its own indented line and is left out when it is empty, for
            // example for null content.
            if (probe.Length > 0) sb.AppendLine().Append("        ").Append(probe);
        }
        return sb.ToString();
    }

    /// <summary>Die ersten Bytes bzw. der erste Text eines angebotenen Inhalts — mehr nicht (das
    /// Protokoll soll lesbar bleiben).</summary>
    internal static string Probe(object inhalt)
    {
        if (inhalt == null) return string.Empty;

        if (inhalt is string text) return Kuerze(text);

        // eine Datei-Sammlung: nur die Namen zeigen
        if (inhalt is IEnumerable<string> namen) return Kuerze(string.Join(" ; ", namen));

        if (inhalt is byte[] bytes) return AusBytes(bytes);

        if (inhalt is Stream strom) return AusStrom(strom);

        // Any other collection shows at most ten entries, each via ToString, so a huge collection
        // cannot flood the log.
        if (inhalt is IEnumerable alsSammlung)
        {
            List<string> je = new List<string>();
            foreach (object viele in alsSammlung)
            {
                je.Add(viele?.ToString() ?? "null");
                if (je.Count >= 10) break;                      // höchstens zehn Einträge
            }
            return Kuerze(string.Join(" ; ", je));
        }

        return Kuerze(inhalt.ToString() ?? string.Empty);
    }

    /// <summary>Liest den Anfang eines durch die Ziehgabe angebotenen Stroms und zeigt ihn wie
    /// <see cref="AusBytes"/>.</summary>
    private static string AusStrom(Stream strom)
    {
        try
        {
            if (strom.CanSeek) strom.Position = 0;
            var bytes = new byte[ProbeBytes];
            // A single Read may return fewer than ProbeBytes even when more data exists; for a
            // sample that is acceptable.
            int gelesen = strom.Read(bytes, 0, bytes.Length);
            if (strom.CanSeek) strom.Position = 0;                  // zurückspulen für den nächsten Leser

            // For a seekable stream the total length is reported; otherwise -1 makes AusBytes
            // report only the bytes actually read.
            return AusBytes(bytes.AsSpan(0, gelesen).ToArray(), gesamt: strom.CanSeek ? strom.Length : -1);
        }
        catch (Exception ex) { return $"Strom nicht lesbar: {ex.Message}"; }
    }

    /// <summary>Hex und — lesbar — dieselben Bytes als Text (Nicht-Ascii als ".").</summary>
    private static string AusBytes(byte[] bytes, long gesamt = -1)
    {
        int gezeigt = Math.Min(ProbeBytes, bytes.Length);
        StringBuilder hex = new StringBuilder(), text = new StringBuilder();
        for (int i = 0; i < gezeigt; i++)
        {
            hex.Append(bytes[i].ToString("x2")).Append(' ');
            // Printable ASCII 32 to 126 is shown as is, everything else as '.'; e.g. bytes 0x3C
            // 0x0A become "<.".
            text.Append(bytes[i] is >= 32 and < 127 ? (char)bytes[i] : '.');
        }
        long alle = gesamt >= 0 ? gesamt : bytes.Length;
        return $"{alle} Bytes: {hex}-> {text}";
    }

    private static string Kuerze(string s)
    {
        // Line breaks are flattened so each sample stays on a single log line; "\r\n" becomes " |
        // " after both replacements.
        string knapp = s.Replace("\r", " ").Replace("\n", " | ");
        // Cut after 400 characters and marked with an ellipsis.
        return knapp.Length <= ProbeZeichen ? knapp : knapp[..ProbeZeichen] + " …";
    }
}
