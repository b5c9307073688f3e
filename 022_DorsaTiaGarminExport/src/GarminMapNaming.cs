/*
 * Derives the file name, IDs and display strings of a generated map from a region key. Normalize
 * reduces any key to lowercase ASCII letters, digits and single hyphens, and the file-name, ID and
 * title methods run it first. FamilyIdFor gives listed regions fixed IDs by list position and
 * hashes other keys into the rest of the 7300–9299 range, away from the reserved ID. The tile and
 * overview map IDs are computed from the family ID. The display and area names keep only Latin-1
 * text and otherwise fall back to a title made from the key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DorsaTia.GarminExport;

/// <summary>
/// Namen, IDs und Dateinamen der erzeugten Karten: Dateien "TD-Regionskennung.img".
/// Familien-IDs liegen im Bereich 7300-9299, 7377 ist fuer Tests reserviert.
/// </summary>
public static class GarminMapNaming
{
    /// <summary>
    /// Together with FamilyIdRange this spans IDs 7300 to 9299.
    /// </summary>
    public const int FamilyIdBase = 7300;
    public const int FamilyIdRange = 2000;
    public const int ReservedTestFamilyId = 7377;
    /// <summary>Bekannte Regionen bekommen Familie 7400+i; die Reihenfolge ist festgeschrieben.</summary>
    private static readonly string[] KnownRegionOrder =
    {
        "albania", "alps", "andorra", "austria", "azores",
        "balearics", "belarus", "belgium", "bosnia-herzegovina", "bulgaria",
        "canary-islands", "corsica", "crete", "croatia", "cyprus",
        "czech-republic", "denmark", "elba", "estonia", "faroe-islands",
        "finland", "france", "germany", "great-britain", "greece",
        "guernsey-jersey", "hungary", "iceland", "ireland", "isle-of-man",
        "italy", "kaliningrad", "kosovo", "latvia", "liechtenstein",
        "lithuania", "luxembourg", "macedonia", "madeira", "malta",
        "moldova", "monaco", "montenegro", "morocco", "netherlands",
        "norway", "poland", "portugal", "pyrenees", "romania",
        "san-marino", "sardinia", "serbia", "sicily", "slovakia",
        "slovenia", "spain", "sweden", "switzerland", "tunisia",
        "turkey", "ukraine",
    };

    /// <summary>
    /// The 62 listed regions take 7400 to 7461. Only appending new names keeps the existing IDs.
    /// </summary>
    public const int KnownFamilyIdStart = 7400;

    private static Dictionary<string, int> BuildKnown()
    {
        var map = new Dictionary<string, int>(StringComparer.Ordinal);
        for (int i = 0; i < KnownRegionOrder.Length; i++)
        {
            map[KnownRegionOrder[i]] = KnownFamilyIdStart + i;
        }
        return map;
    }

    public static IReadOnlyList<string> KnownRegions => KnownRegionOrder;

    /// <summary>
    /// Static fields initialize in textual order, so this field must stay below KnownRegionOrder;
    /// otherwise BuildKnown would read null.
    /// </summary>
    private static readonly Dictionary<string, int> KnownFamilyIds = BuildKnown();

    /// <summary>
    /// Used by IsOwnMapFile together with an 80-character cap on the name.
    /// </summary>
    private static readonly Regex OwnFile = new Regex(@"^TD-[A-Za-z0-9-]+\.img$", RegexOptions.CultureInvariant);

    /// <summary>Dateiname "TD-Region.img", jeder Wortanfang gross.</summary>
    public static string FileNameFor(string regionKey)
    {
        // The key is normalized first, e.g. "great_britain" becomes "TD-Great-Britain.img". Digits
        // after a hyphen stay unchanged.
        var sb = new StringBuilder("TD-");
        bool upper = true;
        var key = Normalize(regionKey);
        foreach (char c in key)
        {
            if (c == '-') { sb.Append('-'); upper = true; continue; }
            sb.Append(upper ? char.ToUpperInvariant(c) : c);
            upper = false;
        }
        return sb.Append(".img").ToString();
    }

    public static bool IsOwnMapFile(string fileName)
        => fileName != null && fileName.Length <= 80 && OwnFile.IsMatch(fileName);

    /// <summary>Unsere Nummer. Bekannte Regionen folgen ihrem eigenen Bereich
    /// (7400+i); Unbekanntes bekommt eine stabile, von der Reihenfolge
    /// unabhängige Nummer 7300-9299.</summary>
    public static int FamilyIdFor(string regionKey)
    {
        // Unknown keys are hashed with 32-bit FNV-1a over their UTF-16 characters, so the same key
        // always gets the same ID.
        var key = Normalize(regionKey);
        if (KnownFamilyIds.TryGetValue(key, out int fixedId))
        {
            return fixedId;
        }
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in key)
            {
                hash ^= c;
                hash *= 16777619;
            }
            // The hash modulo 2000 lands in 7300 to 9299.
            int id = FamilyIdBase + (int)(hash % (uint)FamilyIdRange);
            // Nicht in die Test-ID oder den Bereich der bekannten Regionen fallen
            while (id == ReservedTestFamilyId || (id >= KnownFamilyIdStart && id < KnownFamilyIdStart + KnownRegionOrder.Length))
            {
                // Steps up by one, wrapping from 9299 back to 7300, until the ID is neither 7377
                // nor in 7400–7461. For example, 7405 becomes 7462.
                id = FamilyIdBase + ((id - FamilyIdBase + 1) % FamilyIdRange);
            }
            return id;
        }
    }

    /// <summary>
    /// For example, family 7400 gives tile ID 17400001 and overview ID 74000000. Even 9299 stays
    /// within int (92990000).
    /// </summary>
    public static int FirstMapIdFor(string regionKey) => 10000000 + FamilyIdFor(regionKey) * 1000 + 1;
    public static int OverviewMapIdFor(string regionKey) => FamilyIdFor(regionKey) * 10000;

    public static string Normalize(string regionKey)
    {
        if (string.IsNullOrWhiteSpace(regionKey)) { throw new ArgumentException("Regionskennung fehlt.", nameof(regionKey)); }
        var sb = new StringBuilder();
        foreach (char c in regionKey.Trim().ToLowerInvariant())
        {
            // Letters outside a–z are dropped after lowercasing, e.g. "Île de France" becomes
            // "le-de-france". Punctuation other than the separators vanishes without adding a
            // hyphen.
            bool keep = (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9');
            if (keep) { sb.Append(c); continue; }
            if (c == '-' || c == '_' || c == ' ')
            {
                // A run of separators collapses into one hyphen, and leading separators are
                // skipped.
                if (sb.Length > 0 && sb[sb.Length - 1] != '-') { sb.Append('-'); }
            }
        }
        var normalized = sb.ToString().Trim('-');
        if (normalized.Length == 0) { throw new ArgumentException("Ungueltige Regionskennung: " + regionKey, nameof(regionKey)); }
        // Keys are cut to 60 characters, and a hyphen left at the cut is trimmed.
        return normalized.Length > 60 ? normalized.Substring(0, 60).TrimEnd('-') : normalized;
    }

    /// <summary>Anzeigename der Serie: "TD " + Regionsname + " OSM".</summary>
    public static string DisplayNameFor(string regionDisplayName, string? regionKey = null)
    {
        // Double quotes are replaced by apostrophes.
        var name = (regionDisplayName ?? "").Replace('"', '\'').Trim();
        // Any character above 0xFF or below 0x20 switches to the key's title. With no key, the
        // name becomes "Region".
        if (name.Length == 0 || !IsLatin1(name)) { name = regionKey != null ? TitleFromKey(regionKey) : ""; }
        if (name.Length == 0) { name = "Region"; }
        // Regionsname auf 43 Zeichen kuerzen
        if (name.Length > 43) { name = name.Substring(0, 43).TrimEnd(); }
        return "TD " + name + " OSM";
    }

    /// <summary>Regionsname wie bei <see cref="DisplayNameFor"/>, aber ohne Umhuellung und
    /// hoechstens 50 Zeichen lang.</summary>
    public static string AreaNameFor(string regionDisplayName, string? regionKey = null)
    {
        var name = (regionDisplayName ?? "").Replace('"', '\'').Trim();
        if (name.Length == 0 || !IsLatin1(name)) { name = regionKey != null ? TitleFromKey(regionKey) : ""; }
        if (name.Length == 0) { name = "Region"; }
        return name.Length <= 50 ? name : name.Substring(0, 50).TrimEnd();
    }

    /// <summary>"alps" -> "Alps", für Namen, die der Listeneintrag nicht trägt.</summary>
    public static string TitleFromKey(string regionKey)
    {
        // Normalize throws for unusable keys, so the name fallbacks can raise ArgumentException.
        // For example, "isle-of-man" gives "Isle Of Man".
        var words = Normalize(regionKey).Split('-');
        for (int i = 0; i < words.Length; i++)
        {
            if (words[i].Length > 0) { words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1); }
        }
        return string.Join(" ", words);
    }

    public static bool IsLatin1(string s)
    {
        foreach (char c in s)
        {
            // Tabs and newlines also fail, because they are below 0x20.
            if (c > 0xFF || c < 0x20) { return false; }
        }
        return true;
    }

    /// <summary>
    /// Writes up to five decimals without trailing zeros, e.g. 12.3456789 gives "12.34568".
    /// </summary>
    internal static string Invariant(double v) => v.ToString("0.#####", CultureInfo.InvariantCulture);
}
