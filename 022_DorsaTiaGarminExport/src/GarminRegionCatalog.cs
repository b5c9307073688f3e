/*
 * Maps each supported region key to its Geofabrik extract paths, a crop flag and the driving side.
 * The catalog builds one static dictionary when the type initializes, and every lookup normalizes
 * the key first, so any spelling that Normalize accepts finds its entry. Whole countries use their
 * own extract, while islands and sub-areas reuse a larger extract with CropToBounds set. The
 * Pyrenees combine eight regional extracts. The driving side comes from a fixed set of left-hand
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.GarminExport;

/// <summary>
/// OSM-Quelle je Region aus Geofabrik (download.geofabrik.de). Unterregionen ohne eigene
/// Geofabrik-Datei laufen aus der uebergeordneten mit Begrenzungs-Zuschnitt.
/// </summary>
public sealed class GarminRegionSource
{
    /// <summary>
    /// Only the catalog creates instances. The path array passed in is stored as given.
    /// </summary>
    internal GarminRegionSource(string regionKey, IReadOnlyList<string> geofabrikPaths, bool crop, bool driveOnLeft)
    {
        RegionKey = regionKey;
        GeofabrikPaths = geofabrikPaths;
        CropToBounds = crop;
        DriveOnLeft = driveOnLeft;
    }
    public string RegionKey { get; }
    /// <summary>Geofabrik-Pfad ohne Kopf/Ende (z.B. "europe/spain-latest.osm.pbf" -> "europe/spain").
    /// Meist einer je Karte; die Pyrenaeen fassen mehrere Teilgebiete zusammen.</summary>
    public IReadOnlyList<string> GeofabrikPaths { get; }
    /// <summary>Begrenzungs-Zuschnitt: die Karte wird auf die Grenzen der Region zugeschnitten.</summary>
    public bool CropToBounds { get; }
    /// <summary>
    /// The URLs are recomputed on each enumeration.
    /// </summary>
    public IEnumerable<Uri> Urls => GeofabrikPaths.Select(GarminRegionCatalog.UrlFor);
    /// <summary>Linksverkehr (--drive-on).</summary>
    public bool DriveOnLeft { get; }
}

public static class GarminRegionCatalog
{
    public const string GeofabrikBase = "https://download.geofabrik.de/";

    /// <summary>
    /// Matching is ordinal, so entries must equal the normalized catalog keys exactly.
    /// </summary>
    private static readonly HashSet<string> LeftHand = new HashSet<string>(StringComparer.Ordinal)
    {
        "great-britain", "ireland", "isle-of-man", "guernsey-jersey", "malta", "cyprus",
    };

    private static Dictionary<string, GarminRegionSource> Build()
    {
        var map = new Dictionary<string, GarminRegionSource>(StringComparer.Ordinal);
        // Assigning by key means a later Add for the same key replaces the earlier entry.
        void Add(string key, bool crop, params string[] paths)
            => map[key] = new GarminRegionSource(key, paths, crop, LeftHandOf(key));
        // Laender als Landkarte
        foreach (var key in new[]
        {
            "albania", "alps", "andorra", "austria", "azores", "belarus", "belgium", "bosnia-herzegovina",
            "bulgaria", "croatia", "cyprus", "czech-republic", "denmark", "estonia", "faroe-islands",
            "finland", "france", "germany", "great-britain", "greece", "guernsey-jersey", "hungary",
            "iceland", "isle-of-man", "italy", "kosovo", "latvia", "liechtenstein", "lithuania",
            "luxembourg", "macedonia", "malta", "moldova", "monaco", "montenegro", "netherlands",
            "norway", "poland", "portugal", "romania", "serbia", "slovakia", "slovenia", "spain",
            "sweden", "switzerland", "turkey", "ukraine",
        })
        {
            Add(key, false, "europe/" + key);
        }
        // These regions use extracts outside the europe branch.
        Add("canary-islands", false, "africa/canary-islands");
        Add("morocco", false, "africa/morocco");
        Add("tunisia", false, "africa/tunisia");
        Add("kaliningrad", false, "russia/kaliningrad");
        // Inseln und Bergreviere: meist bestehende Quelle mit Zuschnitt.
        Add("balearics", true, "europe/spain/islas-baleares");
        Add("corsica", true, "europe/france/corse");
        // Crete, Madeira and San Marino crop a whole national extract, while Elba, Sardinia and
        // Sicily crop a regional one.
        Add("crete", true, "europe/greece");
        Add("elba", true, "europe/italy/centro");
        // Ireland uses the combined extract for the island without cropping.
        Add("ireland", false, "europe/ireland-and-northern-ireland");
        Add("madeira", true, "europe/portugal");
        Add("san-marino", true, "europe/italy");
        Add("sardinia", true, "europe/italy/isole");
        Add("sicily", true, "europe/italy/isole");
        Add("pyrenees", true,
            "europe/spain/navarra", "europe/spain/aragon", "europe/spain/cataluna", "europe/spain/pais-vasco",
            "europe/andorra", "europe/france/aquitaine", "europe/france/midi-pyrenees", "europe/france/languedoc-roussillon");
        return map;
    }

    private static bool LeftHandOf(string key) => LeftHand.Contains(key);

    public static IEnumerable<string> SupportedRegions => Sources.Keys;

    /// <summary>
    /// Invalid keys give false instead of an exception.
    /// </summary>
    public static bool IsSupported(string regionKey)
    {
        try { return Sources.ContainsKey(GarminMapNaming.Normalize(regionKey)); }
        catch (ArgumentException) { return false; }
    }

    /// <summary>
    /// Returns null for unknown or invalid keys.
    /// </summary>
    public static GarminRegionSource? Find(string regionKey)
    {
        try
        {
            var key = GarminMapNaming.Normalize(regionKey);
            return Sources.TryGetValue(key, out var s) ? s : null;
        }
        catch (ArgumentException) { return null; }
    }

    /// <summary>
    /// Appends "-latest.osm.pbf" to the base address plus the path.
    /// </summary>
    public static Uri UrlFor(string geofabrikPath) =>
        new Uri(GeofabrikBase + geofabrikPath + "-latest.osm.pbf");

    /// <summary>Zwischenspeicher-Dateiname je Geofabrik-Pfad: "europe_spain.osm.pbf".</summary>
    public static string CacheFileNameFor(string geofabrikPath) =>
        geofabrikPath.Replace('/', '_') + ".osm.pbf";

    /// <summary>
    /// This field comes after LeftHand, so the set already exists when Build calls LeftHandOf.
    /// Moving this field above LeftHand would make type initialization fail.
    /// </summary>
    private static readonly Dictionary<string, GarminRegionSource> Sources = Build();
}
