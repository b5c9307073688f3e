/*
 * Das Programm sucht das BaseCamp-Verzeichnis von allein: auf Windows
 * in %APPDATA%\GARMIN\BaseCamp (Fassungen liegen unter Database), auf dem
 * Mac in ~/Library/Application Support/Garmin/BaseCamp.
 */

namespace DorsaTia.Core.Import;

/// <summary>
/// Wo BaseCamp seine Daten ablegt, und ein gefundenes Gegenstueck.
/// </summary>
public sealed record BaseCampBestand(string DatenbankDatei,
    IReadOnlyList<string> TrackDateien, string? Fassung);

/// <summary>
/// Sucht BaseCamp auf diesem Rechner und liest seine Datenbank.
/// </summary>
public static class BaseCampFund
{
    public const string DatenbankName = "AllData.gdb";
    public const string TrackOrdnerName = "TrackSegments";

    /// <summary>
    /// Die Wurzeln, unter denen BaseCamp suchen lohnt, der Reihe nach.
    /// </summary>
    public static IReadOnlyList<string> MoeglicheDatenwurzeln()
    {
        var liste = new List<string>();

        // Windows: C:\Users\<Name>\AppData\Roaming\GARMIN\BaseCamp
        string appdata = Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData);
        if (!string.IsNullOrEmpty(appdata))
        {
            // Both spellings are listed because paths can be case sensitive; on case-insensitive
            // systems the duplicate is removed below.
            liste.Add(Path.Combine(appdata, "GARMIN", "BaseCamp"));
            liste.Add(Path.Combine(appdata, "Garmin", "BaseCamp"));
        }

        // Mac: ~/Library/Application Support/Garmin/BaseCamp
        string profil = Environment.GetFolderPath(
            Environment.SpecialFolder.UserProfile);
        if (!string.IsNullOrEmpty(profil))
        {
            liste.Add(Path.Combine(profil, "Library", "Application Support",
                "Garmin", "BaseCamp"));
        }

        // Duplicates are removed ignoring case while the first occurrence keeps its place, so the
        // search order holds.
        return liste.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Sucht in allen Wurzeln, die neueste Fassung zuerst.
    /// </summary>
    /// <returns>Der Bestand oder nichts, wenn BaseCamp fehlt.</returns>
    public static BaseCampBestand? Suchen()
    {
        // The first root holding a database wins; later roots are not looked at.
        foreach (var wurzel in MoeglicheDatenwurzeln())
        {
            var bestand = InWurzelSuchen(wurzel);
            if (bestand != null)
            {
                return bestand;
            }
        }

        return null;
    }

    /// <summary>
    /// Sucht in einer Wurzel, gibt die neueste Fassung den Vorrang.
    /// </summary>
    public static BaseCampBestand? InWurzelSuchen(string? wurzel)
    {
        if (string.IsNullOrWhiteSpace(wurzel))
        {
            return null;
        }

        string datenbank = Path.Combine(wurzel, "Database");
        // Without a Database folder this root has nothing, even if the root itself exists.
        if (!Directory.Exists(datenbank))
        {
            return null;
        }

        // Unterordner der Fassungsnummer, neueste zuerst.
        var fassungen = Directory.GetDirectories(datenbank)
            .OrderByDescending(Path.GetFileName, new FassungsVergleich())
            .ToList();

        // Ganz oben liegt es auch neben der Datenbank.
        fassungen.Add(datenbank);

        // Version folders come first in descending order and the Database folder itself last, so a
        // top-level file is only used when no version folder has one.
        foreach (var fassung in fassungen)
        {
            string db = Path.Combine(fassung, DatenbankName);
            if (!File.Exists(db))
            {
                continue;
            }

            string trackDir = Path.Combine(fassung, TrackOrdnerName);
            // Track files are sorted ordinally so the list is stable between runs; a missing
            // folder gives an empty list, not null.
            var tracks = Directory.Exists(trackDir)
                ? Directory.GetFiles(trackDir).OrderBy(p => p, StringComparer.Ordinal).ToList()
                : new List<string>();

            // The reference check works because the Database path string itself was appended; any
            // version folder gets its folder name.
            string? name = ReferenceEquals(fassung, datenbank)
                ? null : Path.GetFileName(fassung);

            return new BaseCampBestand(db, tracks, name);
        }

        return null;
    }

    /// <summary>
    /// Vergleicht Fassungsnummern wie 10.1.2.4.2 nach ihren Zahlenteilen.
    /// </summary>
    private sealed class FassungsVergleich : IComparer<string?>
    {
        public int Compare(string? a, string? b)
        {
            var teileA = Zerlegen(a);
            var teileB = Zerlegen(b);
            var n = Math.Max(teileA.Count, teileB.Count);
            for (int i = 0; i < n; i++)
            {
                // Missing parts count as zero, so 10.1 and 10.1.0 compare equal on numbers and
                // fall through to the text comparison.
                int x = i < teileA.Count ? teileA[i] : 0;
                int y = i < teileB.Count ? teileB[i] : 0;
                if (x != y)
                {
                    return x.CompareTo(y);
                }
            }

            // A text tiebreak keeps the order total when the numbers match.
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static List<int> Zerlegen(string? s)
        {
            var teile = new List<int>();
            foreach (var t in (s ?? string.Empty).Split('.'))
            {
                // A part that is not a number counts as zero rather than failing the sort.
                teile.Add(int.TryParse(t, out int z) ? z : 0);
            }

            return teile;
        }
    }
}
