/*
 * Supplies the catalogue of POI categories, read once from an embedded JSON resource keyed by
 * culture name and cut down to the list for the current UI language. Items holds that list under a
 * lock and rebuilds it whenever the UI language changes. ItemsFiltered, ById and
 * GetSearchCategoryIds all read from Items. ExpandCategoryIds turns a group ID ending in "-0000"
 * into the group plus all its member IDs. OsmFilterFor maps a category ID to an Overpass node
 * query, first by exact ID and then by its first eight characters.
 */
using System.Text.Json;
using System.Collections.Concurrent;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Interne Kategorie-IDs (302_…) aus POICategories.json.
/// Diese IDs kommen in POIs aus Valhalla / Import oft als POICategoryId vor.
/// POISubCategories.json hat andere IDs (nur Filter-/Untermenü-IDs).
/// </summary>
public static class PoiCategoryCatalog
{
    public const string ResourceName = "DorsaTia.App.Assets.POI.POICategories.json";

    /// <summary>Blitzer — ID "SpeedCamera".</summary>
    public const string CategoryIdSpeedCamera = "SpeedCamera";
    public const string CategoryIdEvCharging = "700-7600-0322";
    public const string CategoryIdGasStation = "700-7600-0000";
    public const string CategoryIdRestaurant = "100-1000-0000";
    public const string CategoryIdHotel = "500-5000-0000";
    public const string CategoryIdMountainPasses = "350-3510-0237";

    /// <summary>
    /// Whole deserialized resource, culture name to list; filled once by LoadAll and reused for
    /// every culture, including the empty dictionary left after a missing resource or a read error.
    /// </summary>
    private static Dictionary<string, List<PoiEntityType>>? _byCulture;
    /// <summary>
    /// Category list for _loadedCulture; rebuilt by Items when the UI language differs from it.
    /// </summary>
    private static List<PoiEntityType>? _items;
    private static string _loadedCulture = "";
    private static readonly object _gate = new();

    public static IReadOnlyList<PoiEntityType> Items
    {
        get
        {
            // The language is read on every access, so switching the UI culture makes the next
            // read of Items reload the list.
            var culture = Localization.Loc.Instance.Culture.TwoLetterISOLanguageName;
            // The check and the two assignments happen under one lock, so _items and
            // _loadedCulture always change together.
            lock (_gate)
            {
                if (_items != null && _loadedCulture == culture)
                    return _items;
                _items = Load(culture);
                _loadedCulture = culture;
                return _items;
            }
        }
    }

    /// <summary>
    /// Sidebar-Baum: Gruppen-Blatt endet mit "-0000" (z.B. 350-3510-0000, 100-1000-0000);
    /// 350-3510-0237 (Mountain Passes) als Sonderfall zusätzlich.
    /// Konkretes Element z.B. 100-1000-0352 „Restaurants“ wird nicht separat als Baum-Knoten gelistet
    /// (Filter über Gruppe). Tippen: ItemsFiltered(false) über die ganze Tabelle.
    /// </summary>
    public static IReadOnlyList<PoiEntityType> ItemsFiltered(bool onlyGroups)
    {
        if (!onlyGroups)
            return Items;

        // Keeps IDs without a dash (such as "SpeedCamera"), group IDs ending in "-0000", and the
        // mountain-pass and EV-charging IDs; every other child ID is dropped.
        return Items.Where(i =>
            !i.CategoryId.Contains('-')
            || i.CategoryId.EndsWith("-0000", StringComparison.Ordinal)
            || i.CategoryId == CategoryIdMountainPasses
            || i.CategoryId == CategoryIdEvCharging).ToList();
    }

    public static PoiEntityType? ById(string? categoryId)
    {
        // Null or empty returns null without touching Items; otherwise the match ignores case,
        // unlike the ordinal checks in ExpandCategoryIds.
        if (string.IsNullOrEmpty(categoryId))
            return null;
        return Items.FirstOrDefault(i =>
            string.Equals(i.CategoryId, categoryId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Suche mit Gruppen-Filter (…-0000): Gruppen-ID plus alle IDs dieser Gruppe.
    /// Mit konkreter ID (Mountain Passes, Restaurant …): nur diese ID.
    /// Im POI-Tab gibt es keine Knoten für einzelne Kindkategorien — der Filter zeigt alles in der Gruppe.
    /// </summary>
    public static List<string> GetSearchCategoryIds(string? categoryId)
        => ExpandCategoryIds(categoryId, Items.Select(i => i.CategoryId));

    /// <summary>
    /// Returns an empty list for null, empty or dash-less IDs, only the ID itself for a non-group
    /// ID or when alleIds is null, and for a group ID the ID followed by every ID sharing its
    /// prefix.
    /// </summary>
    internal static List<string> ExpandCategoryIds(string? categoryId, IEnumerable<string>? alleIds)
    {
        var keys = new List<string>();
        if (string.IsNullOrEmpty(categoryId) || !categoryId.Contains('-'))
            return keys;

        keys.Add(categoryId);

        if (!categoryId.EndsWith("-0000", StringComparison.Ordinal) || alleIds == null)
            return keys;

        // Drops the trailing "0000" and keeps the dash: "100-1000-0000" gives the prefix
        // "100-1000-", which matches "100-1000-0352" but not "100-1001-0000".
        var prefix = categoryId[..^4];
        foreach (var id in alleIds)
        {
            if (string.IsNullOrEmpty(id))
                continue;
            if (!id.StartsWith(prefix, StringComparison.Ordinal))
                continue;
            // The group ID also matches its own prefix, so this check keeps it from being added a
            // second time.
            if (!keys.Contains(id))
                keys.Add(id);
        }
        return keys;
    }

    internal static List<PoiEntityType> Load(string twoLetterCulture)
    {
        // An empty dictionary (missing resource, bad JSON or no cultures) leads straight to the
        // four built-in fallback categories.
        var byCulture = LoadAll();
        if (byCulture.Count == 0)
            return Fallback();

        // Exakte Reihenfolge: de-DE, en-US, uk-UA, als-DE …
        var key = byCulture.Keys.FirstOrDefault(k =>
                      k.StartsWith(twoLetterCulture + "-", StringComparison.OrdinalIgnoreCase))
                  ?? byCulture.Keys.FirstOrDefault(k =>
                      string.Equals(k, "en-US", StringComparison.OrdinalIgnoreCase))
                  ?? byCulture.Keys.First();

        // Entries with a blank CategoryId are dropped; if none are left, the fallback list is used
        // instead of an empty catalogue.
        var list = byCulture[key]
            .Where(i => !string.IsNullOrWhiteSpace(i.CategoryId))
            .ToList();
        return list.Count > 0 ? list : Fallback();
    }

    private static Dictionary<string, List<PoiEntityType>> LoadAll()
    {
        // Returns the cached result without retrying, even when an earlier failure cached an empty
        // dictionary.
        if (_byCulture != null)
            return _byCulture;
        try
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            using var stream = asm.GetManifestResourceStream(ResourceName);
            if (stream == null)
            {
                DebugLog.Write("PoiCategoryCatalog: Ressource " + ResourceName + " nicht gefunden.");
                _byCulture = new Dictionary<string, List<PoiEntityType>>();
                return _byCulture;
            }
            // A JSON null deserializes to null and is replaced by an empty dictionary, so
            // _byCulture is never left null after this method.
            _byCulture = JsonSerializer.Deserialize<Dictionary<string, List<PoiEntityType>>>(stream)
                         ?? new Dictionary<string, List<PoiEntityType>>();
        }
        catch (Exception ex)
        {
            DebugLog.Write("PoiCategoryCatalog: Lesen fehlgeschlagen: " + ex.Message);
            _byCulture = new Dictionary<string, List<PoiEntityType>>();
        }
        return _byCulture;
    }

    /// <summary>
    /// English-only minimal list, used when the resource yields no usable categories.
    /// </summary>
    private static List<PoiEntityType> Fallback() =>
    [
        new PoiEntityType { CategoryId = CategoryIdGasStation, CategoryName = "Petrol/Gasoline Station", DisplayText = "Petrol/Gasoline Station" },
        new PoiEntityType { CategoryId = CategoryIdEvCharging, CategoryName = "EV Charging Station", DisplayText = "EV Charging Station" },
        new PoiEntityType { CategoryId = CategoryIdRestaurant, CategoryName = "Restaurant", DisplayText = "Restaurant" },
        new PoiEntityType { CategoryId = CategoryIdHotel, CategoryName = "Hotel or Motel", DisplayText = "Hotel or Motel" },
    ];

    /// <summary>
    /// OSM-Overpass-Filter für "Auf Karte suchen" (Viewport).
    /// Externe OSM-POIs entstehen oft ohne TdFav-Koordinaten (null) — nicht im DB-Viewport.
    /// Besonderheit: OSM mountain_pass = "yes" (nicht "pass").
    /// </summary>
    public static string? OsmFilterFor(string? categoryId)
    {
        // Exact IDs are checked before the prefix table, so "100-1000-0009" gives the fast-food
        // query while "100-1000-0352" falls through to the restaurant group query.
        if (string.IsNullOrEmpty(categoryId))
            return null;
        if (categoryId == CategoryIdSpeedCamera)
            return "node[\"highway\"=\"speed_camera\"]";
        if (categoryId == CategoryIdEvCharging)
            return "node[\"amenity\"=\"charging_station\"]";
        if (categoryId == CategoryIdGasStation || categoryId == "700-7600-0116")
            return "node[\"amenity\"=\"fuel\"]"; // Petrol/Gas + Fuel Station
        if (categoryId == "500-5000-0053")
            return "node[\"tourism\"=\"hotel\"]"; // Hotel
        if (categoryId == "500-5000-0054")
            return "node[\"tourism\"=\"motel\"]"; // Motel
        if (categoryId == "500-5100-0056" || categoryId == "550-5510-0378")
            return "node[\"tourism\"~\"^(camp_site|caravan_site)$\"]"; // Camping
        if (categoryId == "550-5510-0242")
            return "node[\"tourism\"=\"viewpoint\"]"; // Scenic View
        if (categoryId == "300-3000-0023")
            return "node[\"tourism\"=\"attraction\"]"; // Attractions
        if (categoryId == "700-7800-0120")
            return "node[\"shop\"=\"motorcycle\"]"; // Motorcycle Shop
        if (categoryId == "700-7000-0107")
            return "node[\"amenity\"=\"bank\"]"; // Bank ATM
        if (categoryId == "100-1000-0009")
            return "node[\"amenity\"=\"fast_food\"]"; // Fast Food
        if (categoryId == "100-1100-0010")
            return "node[\"amenity\"=\"cafe\"]"; // Cafe Pub
        if (categoryId == "400-4300-0000")
            return "node[\"highway\"=\"rest_area\"]"; // Rest Areas
        if (categoryId == CategoryIdMountainPasses)
            return "node[\"mountain_pass\"=\"yes\"]";

        // Gruppen-Prefix (z.B. 100-1000-xxx Restaurants)
        var prefix = categoryId.Length >= 8 ? categoryId[..8] : categoryId;
        return prefix switch
        {
            "100-1000" => "node[\"amenity\"~\"^(restaurant|fast_food|biergarten)$\"]",
            "100-1100" => "node[\"amenity\"~\"^(cafe|ice_cream)$\"]",
            "200-2000" => "node[\"amenity\"~\"^(bar|pub|nightclub)$\"]",
            "300-3000" => "node[\"tourism\"~\"^(attraction|museum|artwork)$\"]",
            "300-3100" => "node[\"tourism\"~\"^(museum|gallery)$\"]",
            "400-4300" => "node[\"highway\"=\"rest_area\"]",
            "500-5000" => "node[\"tourism\"~\"^(hotel|motel|guest_house|hostel)$\"]",
            "500-5100" => "node[\"tourism\"~\"^(camp_site|caravan_site)$\"]",
            "550-5510" => "node[\"tourism\"~\"^(viewpoint|camp_site)$\"]",
            "600-6100" => "node[\"shop\"~\"^(supermarket|convenience)$\"]",
            "700-7000" => "node[\"amenity\"~\"^(bank|atm)$\"]",
            "700-7600" => "node[\"amenity\"=\"fuel\"]",
            "800-8000" => "node[\"amenity\"~\"^(hospital|doctors|pharmacy)$\"]",
            "800-8500" => "node[\"amenity\"=\"parking\"]",
            _ => null,
        };
    }
}
