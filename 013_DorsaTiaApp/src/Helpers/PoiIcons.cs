/*
 * Locates and lists POI symbol images. Symbols bundled in the application archive are copied on
 * demand into TdPaths.IconsFolder and TdPaths.PoiIconsFolder. ResolveIconPath searches those
 * folders, then an absolute path, then the bundled set. GetIconPath picks a file name from
 * category and type, then falls back to the default file and last to its avares URI. One listing
 * method orders names with the nested Td8DateinamenReihenfolge comparer, the other
 * case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Platform;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Waehlbare POI-Symbolbilder - Dateien in <see cref="TdPaths.PoiIconsFolder"/>.
/// </summary>
public static class PoiIcons
{
    public const string DefaultIconFile = "POI.png";

    /// <summary>
    /// Im Programmarchiv mitgelieferte Symbole.
    /// </summary>
    private const string AssetPrefix = "avares://DorsaTia.App/Assets/POI-Icons/";

    /// <summary>Die mitgelieferten Dateinamen, deren Bytes <see cref="EnsureBundledIcon"/> uebernimmt. Die Liste ist fest -
    /// Avalonia bietet kein Verzeichnislisten-Gegenstueck.</summary>
    private static readonly string[] BundledIcons =
    {
        "Accommodation.png", "Bank.png", "Bicycle.png", "Bing Maps.png", "Camping-White.png", "Car.png",
        "Contact-2.png", "Contact.png", "ev-station-white.png", "gas-station-white.png", "Google Maps.png",
        "Google Streetview.png", "HERE-Logo.png", "Hotel.png", "ALLANEX.png", "Kurviger.png", "Motorcycle.png",
        "Parking-White.png", "Parking.png", "Photo.png", "POI.png", "Restaurant.png", "RV.png", "Shopping-Cart.png",
        "speed-camera.png", "Superwinding-Road.png", "Tourist-Attraction.png", "Trailer.png", "Transportation.png",
        "Truck.png", "Undefined.png", "User-Defined.png", "Winding-Road.png", "WOMO.png",
    };

    public static IReadOnlyList<string> BundledIconFiles => BundledIcons;

    /// <summary>Kopiert ein mitgeliefertes Symbol aus dem Programmarchiv in <see cref="TdPaths.IconsFolder"/> und
    /// <see cref="TdPaths.PoiIconsFolder"/>, wo es dort noch fehlt.</summary>
    public static void EnsureBundledIcon(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            return;
        // Each of the two target folders is filled on its own, and an existing file there is never
        // overwritten.
        foreach (string ziel in new[] { Path.Combine(TdPaths.IconsFolder, fileName), Path.Combine(TdPaths.PoiIconsFolder, fileName) })
        {
            if (File.Exists(ziel))
                continue;
            try {
                // The name is escaped for the URI, so "Bing Maps.png" becomes "Bing%20Maps.png"; a
                // name without a matching asset is skipped, and a failure is traced before the
                // next target is tried.
                var uri = new Uri(AssetPrefix + Uri.EscapeDataString(fileName));
                if (!AssetLoader.Exists(uri, null))
                    continue;
                using var quellstrom = AssetLoader.Open(uri, null);
                using var zielstrom = File.Create(ziel);
                quellstrom.CopyTo(zielstrom);
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine($"PoiIcons.EnsureBundledIcon({fileName}) failed: {ex.Message}");
            }
        }
    }

    /// <summary>Kopiert alle mitgelieferten Symbole, wo sie fehlen.</summary>
    public static void EnsureAllBundledIcons()
    {
        foreach (string fileName in BundledIcons)
            EnsureBundledIcon(fileName);
    }

    /// <summary>Sucht im POI-Ordner, im Symbolverzeichnis, als absoluten Pfad und zuletzt unter den mitgelieferten Symbolen.</summary>
    public static string? ResolveIconPath(string? thumbnailName)
    {
        if (string.IsNullOrWhiteSpace(thumbnailName))
            return null;
        // Only the file name is used for the folder searches, so a value stored with a directory
        // part still matches by name.
        string name = Path.GetFileName(thumbnailName);

        string zielVerzeichnis = Path.Combine(TdPaths.PoiIconsFolder, name);
        if (File.Exists(zielVerzeichnis))
            return zielVerzeichnis;

        string symbole = Path.Combine(TdPaths.IconsFolder, name);
        if (File.Exists(symbole))
            return symbole;

        // The full string is used as given only when it is rooted and exists, after both folders
        // missed.
        if (Path.IsPathRooted(thumbnailName) && File.Exists(thumbnailName))
            return thumbnailName;

        // A bundled name is copied into place on demand, but afterwards only the copy in the POI
        // folder is checked and returned.
        if (BundledIcons.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            EnsureBundledIcon(name);
            if (File.Exists(zielVerzeichnis))
                return zielVerzeichnis;
        }

        return null;
    }

    /// <summary>
    /// The category's thumbnail wins over the type's; with neither set, POI.png is used.
    /// </summary>
    public static string GetIconFileName(POICategory? category, POIType? type)
    {
        if (category is { HasThumbnailName: true })
            return category.ThumbnailName;
        if (type is { HasThumbnailName: true })
            return type.ThumbnailName;
        return DefaultIconFile;
    }

    public static string GetIconPath(POI poi) => GetIconPath(poi.POICategory, poi.POIType);

    /// <summary>
    /// If the chosen file cannot be resolved, the default file is tried; if that is missing from
    /// disk and archive too, the avares URI is returned, so the result is never null.
    /// </summary>
    public static string GetIconPath(POICategory? category, POIType? type)
        => ResolveIconPath(GetIconFileName(category, type)) ?? ResolveIconPath(DefaultIconFile) ?? DefaultAssetUri;

    /// <summary>Mitgelieferte Vorgabe - als avares-URI, damit Avalonia sie aus dem eingebetteten Archiv laedt und nicht vom Datentraeger.</summary>
    public static string DefaultAssetUri => AssetPrefix + DefaultIconFile;

    /// <summary>
    /// Alle PNG- und BMP-Dateien im POI-Symbolordner, in der 8.x-Reihenfolge.
    /// </summary>
    public static List<string> ListPoiIconFiles()
    {
        // The comparer returns zero only for ordinally equal names, so only exact duplicates
        // collapse, and "Hotel.png" and "hotel.png" remain two entries.
        var names = new SortedSet<string>(Td8DateinamenReihenfolge.Instanz);
        try {
            // Only the top level of the folder is read; if enumeration fails, for example on a
            // missing folder, the names gathered so far are returned.
            foreach (string path in Directory.EnumerateFiles(TdPaths.PoiIconsFolder)) {
                string extension = Path.GetExtension(path);
                if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
                    || extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                    names.Add(Path.GetFileName(path));
            }
        } catch (Exception ex) {
            System.Diagnostics.Trace.WriteLine($"PoiIcons.ListPoiIconFiles failed: {ex.Message}");
        }
        return names.ToList();
    }

    /// <summary>Alle Bilddateien aus <see cref="TdPaths.PoiIconsFolder"/> und <see cref="TdPaths.IconsFolder"/>,
    /// ohne Doppelte und alphabetisch sortiert.</summary>
    public static List<string> ListAvailableIconFiles()
    {
        // Names are deduplicated without regard to case, so a file present in both folders appears
        // once; a missing or unreadable folder is skipped silently.
        var namen = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string ordner in new[] { TdPaths.PoiIconsFolder, TdPaths.IconsFolder })
        {
            try {
                foreach (string pfad in Directory.EnumerateFiles(ordner))
                {
                    if (DatabaseFileHelper.IsImageFile(pfad))
                        namen.Add(Path.GetFileName(pfad));
                }
            } catch {
                // Verzeichnis fehlend oder nicht lesbar.
            }
        }
        return namen.ToList();
    }

    /// <summary>Kleingeschriebener Dateiname.</summary>
    public static string Anzeigename(string dateiname) => dateiname.ToLowerInvariant();

    /// <summary>
    /// Die 8.x-Reihenfolge: Gross- und Kleinbuchstaben nicht unterschieden, Bindestriche und Apostrophe
    /// zaehlen erst bei der Feinordnung.
    /// </summary>
    public sealed class Td8DateinamenReihenfolge : IComparer<string> {
        public static readonly Td8DateinamenReihenfolge Instanz = new();

        public int Compare(string? a, string? b)
        {
            // The same reference is equal, and null sorts before any string.
            if (ReferenceEquals(a, b))
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;
            // The primary key lower-cases and drops hyphens and apostrophes: "Contact-2.png" gives
            // "contact2.png" and "Contact.png" gives "contact.png", and since '.' sorts before
            // '2', Contact.png comes first.
            int primaer = string.CompareOrdinal(Schluessel(a), Schluessel(b));
            if (primaer != 0)
                return primaer;
            // Equal keys are ordered by the count of skipped characters, fewer first, so "ab.png"
            // precedes "a-b.png"; the final ordinal comparison separates names like "A.png" and
            // "a.png".
            int sekundaer = Uebersprungene(a).CompareTo(Uebersprungene(b));
            return sekundaer != 0 ? sekundaer : string.CompareOrdinal(a, b);
        }

        private static bool WirdUebersprungen(char c) => c is '-' or '\'';

        private static string Schluessel(string s) {
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (!WirdUebersprungen(c))
                    sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        private static int Uebersprungene(string s) {
            int n = 0;
            foreach (char c in s)
            {
                if (WirdUebersprungen(c))
                    n++;
            }
            return n;
        }
    }
}
