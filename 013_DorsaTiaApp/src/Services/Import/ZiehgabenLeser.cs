using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Input;
using DorsaTia.Core.Import;

namespace DorsaTia.App.Services.Import;

/// <summary>
/// Holt die Bytes <b>einer</b> Ziehgabe und deutet sie (<see cref="ZiehgabenDeutung"/>).
///
/// <para>Eine gezogene Mail bietet oft <i>mehrere</i> Formate zugleich an. Antwortet man nur mit
/// dem <i>ersten</i> Format, kann das ein unbrauchbares sein und die Übernahme schlägt fehl. Darum
/// fragt man die <b>Liste</b> der Formate ab (<c>IDataObject.GetDataFormats()</c>), stellt die
/// bevorzugten Formate (<see cref="ZiehgabenDeutung.BevorzugteFormate"/>) <b>nach vorn</b> und
/// nimmt das <b>erste</b>, dessen Inhalt als bekanntes Dateiformat erkannt wird. Die Deutung steckt
/// in Core, damit sie ohne Avalonia geprüft werden kann.
/// <para>
/// Der Inhalt kommt je Anbieter als <c>string</c>, als <c>byte[]</c>, als Strom oder als
/// Sammlung (eine Ziehgabe kann mehrere Dateien tragen); das wird hier vereinheitlicht.
/// </para>
/// </para>
/// </summary>
public static class ZiehgabenLeser
{
    /// <summary>Obergrenze für einen durch die Ziehgabe angebotenen Strom (256 MiB) — ein riesiger
    /// Anhang darf nicht vollständig in den Speicher gezogen werden.</summary>
    public const int HoechstBytes = 256 * 1024 * 1024;

    /// <summary>
    /// Holt die erste bekannte Datei aus der Ziehgabe. Keine Ziehgabe, nicht lesbare Formate oder
    /// keine erkannte Datei ergeben <c>null</c> (= kein Treffer).
    /// <para>
    /// Die Formate werden in der Reihenfolge von <see cref="Sortiere"/> geprüft.
    /// </para>
    /// </summary>
    public static Ziehgabe Lies(IDataObject gabe)
    {
        // A null drop object yields no hit rather than an exception, like every other failure in
        // this method.
        if (gabe == null) return null;

        List<string> formate;
        // Listing the formats can itself throw with some drag sources; that counts as no hit.
        try { formate = gabe.GetDataFormats().ToList(); }
        catch { return null; }

        // Preferred formats are tried first, so a usable format wins even when the source lists an
        // unusable one ahead of it.
        foreach (string format in Sortiere(formate))
        {
            byte[] inhalt;
            // A format whose content cannot be fetched or converted is skipped, so one bad format
            // does not end the search.
            try { inhalt = AlsBytes(gabe.Get(format)); }
            catch { continue; }                 // nicht lesbar → nächstes Format
            // Content shorter than 8 bytes is not handed to the recogniser; the same limit applies
            // to entries inside collections in AlsBytes.
            if (inhalt == null || inhalt.Length < 8) continue;

            ZiehgabenArt art = ZiehgabenDeutung.Deute(inhalt);
            // The first recognised format wins; later formats are not fetched at all.
            if (art != ZiehgabenArt.Unbekannt) return new Ziehgabe(format, inhalt, art);
        }
        return null;
    }

    /// <summary>
    /// Die Formatreihenfolge: erst die Formate aus <see cref="ZiehgabenDeutung.BevorzugteFormate"/>,
    /// <b>in deren Reihenfolge</b>, dann alle übrigen in ihrer ursprünglichen Reihenfolge. Groß- und
    /// Kleinschreibung zählen nicht; gleiche Formatnamen kommen nur einmal vor.
    /// </summary>
    internal static IEnumerable<string> Sortiere(IEnumerable<string> formate)
    {
        List<string> alle = formate.ToList();
        // Case-insensitive set, so "FileNames" and "filenames" count as one format and whichever
        // spelling comes first is kept.
        HashSet<string> schon = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The outer loop runs over the preferred list, so the output follows that list's order,
        // not the order the source offered.
        foreach (string bevorzugt in ZiehgabenDeutung.BevorzugteFormate)
            foreach (string format in alle)
                if (format.Equals(bevorzugt, StringComparison.OrdinalIgnoreCase) && schon.Add(format))
                    yield return format;

        // Second pass keeps the remaining formats in their original order; schon.Add drops
        // duplicates and anything already emitted.
        foreach (string format in alle)
            if (schon.Add(format)) yield return format;
    }

    /// <summary>Wandelt den vom Ziehgabe-Anbieter gelieferten Inhalt in Bytes (siehe oben).</summary>
    internal static byte[] AlsBytes(object inhalt)
    {
        if (inhalt == null) return null;

        if (inhalt is byte[] bytes) return bytes;
        // Text is encoded as UTF-8, so a text offer is recognised by the same byte-based rules as
        // a file.
        if (inhalt is string text) return System.Text.Encoding.UTF8.GetBytes(text);
        if (inhalt is Stream strom) return AusStrom(strom);

        // The string check is redundant after the string branch above but keeps a string from ever
        // being enumerated as characters.
        if (inhalt is IEnumerable alsSammlung && !(alsSammlung is string))
            foreach (object viele in alsSammlung)          // nur die erste verwertbare Datei
            {
                byte[] einer = AlsBytes(viele);
                // Only the first entry of at least 8 bytes is used; a drop of several files yields
                // a single file here.
                if (einer != null && einer.Length >= 8) return einer;
            }
        return null;
    }

    /// <summary>Liest einen durch die Ziehgabe angebotenen Strom in voller Länge — bis zur Obergrenze
    /// <see cref="HoechstBytes"/>; darüber wird nichts übernommen.</summary>
    private static byte[] AusStrom(Stream strom)
    {
        try
        {
            // Another reader may have left the stream at its end; rewinding only works on seekable
            // streams.
            if (strom.CanSeek) strom.Position = 0;
            using var ablage = new MemoryStream();
            var puffer = new byte[81920];
            int gelesen, summe = 0;
            while ((gelesen = strom.Read(puffer, 0, puffer.Length)) > 0)
            {
                summe += gelesen;
                // Reading stops as soon as the running total passes the limit, so at most one
                // buffer beyond 256 MiB is ever held; a stream of exactly 256 MiB is still
                // accepted.
                if (summe > HoechstBytes) return null;      // nicht übernehmen, nur ablehnen
                ablage.Write(puffer, 0, gelesen);
            }
            // Rewound again so a later reader of the same stream, such as the protocol, starts at
            // the beginning.
            if (strom.CanSeek) strom.Position = 0;
            return ablage.ToArray();
        }
        catch { return null; }
    }
}
