using System;
using System.IO;

namespace DorsaTia.Core.Archiv
{
    /// <summary>
    /// Was eine Track-Ablage in den eigenen Ordnern tut. Ziehen ist
    /// Kopieren, Strg+Ziehen verschiebt – wie im Explorer. Nur GPX, denn
    /// der Ordner ist ein GPX-Archiv, und nie über etwas hinweg: ein
    /// Ziel mit gleichem Namen wird umbenannt, nicht gelöscht.
    /// Reine Logik, von der Oberfläche getrennt.
    /// </summary>
    public enum ArchivAktion
    {
        Kopieren,
        Verschieben,
    }

    public static class ArchivAblage
    {
        /// <summary>
        /// Was aus dem Strg-Zustand beim Loslassen folgt.
        /// </summary>
        public static ArchivAktion AktionAus(bool strgGedrueckt) =>
            strgGedrueckt ? ArchivAktion.Verschieben : ArchivAktion.Kopieren;

        /// <summary>
        /// Was losgelassen wird, ist nur dann ein Track, wenn es ein
        /// GPX-Archiv ist – der eigene Ordner enthält nichts anderes
        /// zu ziehen.
        /// </summary>
        public static bool IstGpxDatei(string name)
        {
            // Case-insensitive: "Tour.GPX" counts; null or blank never does.
            return !string.IsNullOrWhiteSpace(name)
                && name.EndsWith(Endung, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Wohin ein Ziel gehört: ein Ordnerziel ist sein eigener
        /// Ordner, ein Dateiziel der Ordner seiner Datei. Ohne
        /// Ziel kein Zielordner.
        /// </summary>
        public static string Zielordner(string zielPfad, bool istOrdner)
        {
            if (string.IsNullOrWhiteSpace(zielPfad))
                return null;
            // For a file target the parent folder is used; a root path has none and gives null.
            return istOrdner ? zielPfad : Path.GetDirectoryName(zielPfad);
        }

        public const string Endung = ".gpx";

        /// <summary>
        /// Dateiname im Archiv aus dem Anzeigenamen: nur Endung
        /// ergänzen und ungültige Zeichen abwehren, ohne Namen
        /// anzutasten – Groß/Klein im Anzeigenamen bleibt, wie er ist.
        /// </summary>
        public static string Dateiname(string anzeigename)
        {
            string name = (anzeigename ?? "").Trim();
            // Characters invalid in file names on this platform become '_'; on Windows " Alpen:
            // Tag 1. " ends up as "Alpen_ Tag 1.gpx".
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            // Trailing dots are removed so the result never ends in "..gpx"; a name left empty
            // becomes "Unbenannt".
            name = name.Trim().TrimEnd('.');
            if (name.Length == 0)
                name = "Unbenannt";
            return name + Endung;
        }

        /// <summary>
        /// Freier Pfad im Zielordner: der gewünschte Name, bei
        /// Kollision um " (2)", " (3)" erweitert – ein Track wird
        /// nie überschrieben. gibtEsDie trennt den Platz vom Zugriff
        /// auf die Ablage.
        /// </summary>
        public static string FreierPfad(string ordner, string anzeigename,
            Func<string, bool> gibtEsDie)
        {
            ArgumentNullException.ThrowIfNull(gibtEsDie);
            string name = Dateiname(anzeigename);
            string pfad = Path.Combine(ordner, name);
            if (!gibtEsDie(pfad))
                return pfad;
            // Numbering starts at 2: with "Runde.gpx" and "Runde (2).gpx" taken the result is
            // "Runde (3).gpx".
            string wurzel = Path.GetFileNameWithoutExtension(name);
            for (int n = 2; n < 10000; n++)
            {
                string kandidat = Path.Combine(ordner, $"{wurzel} ({n}){Endung}");
                if (!gibtEsDie(kandidat))
                    return kandidat;
            }
            // After 9998 taken numbers a GUID suffix is used, so a path is always returned;
            // gibtEsDie is not asked about this one.
            return Path.Combine(ordner, $"{wurzel} ({Guid.NewGuid():N}){Endung}");
        }

        /// <summary>
        /// Ob ein Zielordner unter der Archiv-Wurzel liegt. Ohne
        /// Wurzel – noch nicht gewählt – ist nichts zulässig, dann
        /// kann auch nichts unter den Ordner fallen.
        /// </summary>
        public static bool LiegtImArchiv(string zielordner, string archivWurzel)
        {
            if (string.IsNullOrWhiteSpace(zielordner)
                || string.IsNullOrWhiteSpace(archivWurzel))
                return false;
            try
            {
                // Relative paths are resolved against the current directory before comparing.
                string ziel = Path.GetFullPath(zielordner);
                string wurzel = Path.GetFullPath(archivWurzel);
                // A trailing separator on both keeps C:\Archiv2 from matching the root C:\Archiv,
                // while the root itself counts as inside; case is ignored.
                if (!wurzel.EndsWith(Path.DirectorySeparatorChar))
                    wurzel += Path.DirectorySeparatorChar;
                if (!ziel.EndsWith(Path.DirectorySeparatorChar))
                    ziel += Path.DirectorySeparatorChar;
                return ziel.StartsWith(wurzel, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A path GetFullPath rejects counts as outside.
                return false;
            }
        }
    }
}
