using System;
using System.Collections.Generic;

namespace DorsaTia.Core.Import
{
    /// <summary>
    /// Erkennung und Vorzugsreihenfolge für die Formate, die beim
    /// Ziehen und Ablegen anliegen.
    /// </summary>
    public static class ZiehgabenDeutung
    {
        /// <summary>
        /// Vorzugsreihenfolge der Formate einer Ziehgabe.
        /// </summary>
        public static IReadOnlyList<string> BevorzugteFormate { get; } = new[]
        {
            "FileContents", "FileGroupDescriptorW", "FileGroupDescriptor", "text/xml",
            "application/gpx+xml", "Text", "UnicodeText",
        };

        /// <summary>
        /// Anfang und Kennzeichen des BaseCamp-eigenen Ziehformats.
        /// </summary>
        public const string BaseCampFormatAnfang = "bc.";
        public const string BaseCampFormatKennzeichen = "DragDrop";

        /// <summary>
        /// So viele Bytes hinter dem Vorspann wird nach <c>&lt;gpx</c> gesucht.
        /// </summary>
        public const int GpxSuchfenster = 1024;

        /// <summary>
        /// Kürzere Daten werden nicht gedeutet.
        /// </summary>
        public const int MindestBytes = 8;

        /// <summary>
        /// Ist das Format ein BaseCamp-eigenes Ziehformat?
        /// </summary>
        public static bool IstBaseCampEigenesFormat(string? format) =>
            format != null && format.StartsWith(BaseCampFormatAnfang, StringComparison.OrdinalIgnoreCase) &&
            format.Contains(BaseCampFormatKennzeichen, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True, wenn mindestens ein Format anliegt und alle BaseCamp-eigene sind.
        /// </summary>
        public static bool IstBaseCampZug(IEnumerable<string?>? formate) =>
            formate != null && NurBaseCampFormate(formate);

        /// <summary>
        /// An empty sequence gives false. The first null or foreign format gives false at once.
        /// </summary>
        private static bool NurBaseCampFormate(IEnumerable<string?> formate)
        {
            bool bekannt = false;
            foreach (string? f in formate)
            {
                if (IstBaseCampEigenesFormat(f)) bekannt = true;
                else return false;
            }
            return bekannt;
        }

        /// <summary>
        /// Welche Art von Inhalt in <c>daten</c> steckt. Die GDB wird vor
        /// dem GPX geprüft, denn ihre Kennung steht am Anfang.
        /// </summary>
        public static ZiehgabenArt Deute(ReadOnlySpan<byte> daten)
        {
            // Data shorter than eight bytes is always unknown, even though the GDB identification
            // itself takes only six.
            if (daten.Length < MindestBytes) return ZiehgabenArt.Unbekannt;
            if (GarminGdb.IstGdb(daten)) return ZiehgabenArt.Gdb;
            return IstGpx(daten) ? ZiehgabenArt.Gpx : ZiehgabenArt.Unbekannt;
        }

        public static ZiehgabenArt Deute(string? text) =>
            string.IsNullOrWhiteSpace(text) ? ZiehgabenArt.Unbekannt
                : Deute(System.Text.Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Sucht <c>&lt;gpx</c> nahe am Anfang, ohne Rücksicht auf Groß- und Kleinschreibung.
        /// </summary>
        internal static bool IstGpx(ReadOnlySpan<byte> daten)
        {
            int anfang = UeberspringeVorspann(daten);
            // The window starts behind the BOM and whitespace and covers at most 1024 bytes, so a
            // "<gpx" further in is not found.
            var s = daten[anfang..Math.Min(daten.Length, anfang + GpxSuchfenster)];
            for (int i = 0; i + 4 <= s.Length; i++)
                if (s[i] == '<' && Gleich(s[i + 1], 'g') && Gleich(s[i + 2], 'p') && Gleich(s[i + 3], 'x'))
                    return true;
            return false;
        }

        /// <summary>
        /// This only works for ASCII letters; the byte is compared with the lower and the upper
        /// form.
        /// </summary>
        private static bool Gleich(byte b, char klein) =>
            b == (byte)klein || b == (byte)char.ToUpperInvariant(klein);

        /// <summary>
        /// Überspringt ein UTF-8-BOM sowie führende Leerzeichen, Tabulatoren und Zeilenenden.
        /// </summary>
        internal static int UeberspringeVorspann(ReadOnlySpan<byte> daten)
        {
            int i = 0;
            if (daten.Length >= 3 && daten[0] == 0xEF && daten[1] == 0xBB && daten[2] == 0xBF)
                i = 3;
            while (i < daten.Length && (daten[i] == ' ' || daten[i] == '\t' ||
                                        daten[i] == '\r' || daten[i] == '\n'))
                i++;
            return i;
        }
    }
}
