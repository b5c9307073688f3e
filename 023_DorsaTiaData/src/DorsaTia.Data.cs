/*
 * Supplies the default point-of-interest types and categories, and decides where all data lives on
 * disk. DefaultPoiData pairs each localization key with an icon file, and EnglishName turns a key
 * into display text; seeding uses EnglishName when no translator is given. TdPaths picks the data
 * folder from the override first, then the environment variable, then the documents or profile
 * folder. While a test host is detected, it throws rather than fall back to a real folder. Most
 * path getters create their folder each time they are read.
 */
using Microsoft.Data.Sqlite;

namespace DorsaTia.Data;

/// <summary>
/// Eine Änderung an einer Tabelle, gemeldet über <see cref="TdDatabase.Changed"/>.
/// </summary>
public readonly record struct DatabaseChange(string Table, DatabaseChangeKind Kind, int Id = 0);

public static class DefaultPoiData {
    /// <summary>
    /// Each key listed in Types and Categories has a case here. Any other key comes back unchanged,
    /// so a key added without a case shows its raw key as its name.
    /// </summary>
    public static string EnglishName(string key) {
        return key switch {
            "POI.TypeGoogleMaps"                   => "Google Maps",
            "POI.TypePhoto"                        => "Photo",
            "POI.TypeHotel"                        => "Hotel",
            "POI.TypeGoogleStreetview"             => "Google Streetview",
            "POI.TypeALLANEX"                     => "ALLANEX",
            "POI.TypeBingMaps"                     => "Bing Maps",
            "Text_Contact"                         => "Contact",
            "Text_RV"                              => "RV",
            "POICategories_Items_Parking"          => "Parking",
            "POICategories_Items_User_defined"     => "User defined",
            "POICategories_Items_Bank"             => "Bank or ATM",
            "POICategories_Items_Shopping"         => "Shopping",
            "POICategories_Items_Eating_and_Drinking" => "Eating and Drinking",
            "POICategories_Items_Gas_Station"      => "Gas Station",
            "POICategories_Items_Hotel"            => "Hotel",
            "POICategories_Items_Accommodation"    => "Accommodation",
            "POICategories_Items_Scenic_Point"     => "Scenic Point",
            "POICategories_Items_ScenicRoad"       => "Scenic Road",
            "POICategories_Items_WindingRoad"      => "Winding Road",
            "POICategories_Items_SuperCurvyRoad"   => "Super Curvy Road",
            "POICategories_Items_Tourist_Attraction"=> "Tourist Attraction",
            "POICategories_Items_Transportation"   => "Transportation",
            "POICategories_Items_Contact"          => "Contact",
            "POICategories_Items_ALLANEX"         => "ALLANEX",
            "POICategories_Items_ParkingPitch"     => "Parking Pitch",
            "POICategories_Items_Campsite"         => "Campsite",
            _                                      => key
        };
    }

    /// <summary>All icon file names referenced by the defaults (deduplicated).</summary>
    public static IEnumerable<string> AllIconFiles
        => Types.Select(t => t.IconFile).Concat(Categories.Select(c => c.IconFile)).Distinct();

    /// <summary>
    /// Seeding sorts these by localized name, so their order here does not set the Ids. Hotel.png,
    /// Photo.png, ALLANEX.png and Contact-2.png also appear in Categories, so AllIconFiles yields
    /// 22 names from these 8 entries and the 18 category entries.
    /// </summary>
    public static readonly (string Key, string IconFile)[] Types = {
        ("POI.TypeGoogleMaps", "Google Maps.png"),
        ("POI.TypePhoto", "Photo.png"),
        ("POI.TypeHotel", "Hotel.png"),
        ("POI.TypeGoogleStreetview", "Google Streetview.png"),
        ("POI.TypeALLANEX", "ALLANEX.png"),
        ("Text_Contact", "Contact-2.png"),
        ("POI.TypeBingMaps", "Bing Maps.png"),
        ("Text_RV", "RV.png")
    };

    /// <summary>
    /// Distinct in AllIconFiles compares file names case-sensitively, so an icon spelled with
    /// different case here counts as a separate file.
    /// </summary>
    public static readonly (string Key, string IconFile)[] Categories = {
        ("POICategories_Items_Parking", "Parking-White.png"),
        ("POICategories_Items_User_defined", "User-Defined.png"),
        ("POICategories_Items_Bank", "Bank.png"),
        ("POICategories_Items_Shopping", "Shopping-Cart.png"),
        ("POICategories_Items_Eating_and_Drinking", "Restaurant.png"),
        ("POICategories_Items_Gas_Station", "gas-station-white.png"),
        ("POICategories_Items_Hotel", "Hotel.png"),
        ("POICategories_Items_Accommodation", "Accommodation.png"),
        ("POICategories_Items_Scenic_Point", "Photo.png"),
        ("POICategories_Items_ScenicRoad", "Kurviger.png"),
        ("POICategories_Items_WindingRoad", "Winding-Road.png"),
        ("POICategories_Items_SuperCurvyRoad", "Superwinding-Road.png"),
        ("POICategories_Items_Tourist_Attraction", "Tourist-Attraction.png"),
        ("POICategories_Items_Transportation", "Transportation.png"),
        ("POICategories_Items_Contact", "Contact-2.png"),
        ("POICategories_Items_ALLANEX", "ALLANEX.png"),
        ("POICategories_Items_ParkingPitch", "Parking.png"),
        ("POICategories_Items_Campsite", "Camping-White.png")
    };
}

/// <summary>
/// Every path is built below DataFolder, so setting the override moves all of them together.
/// </summary>
public static class TdPaths {
    public const string DataFolderEnvironmentVariable = "DORSATIA_DATA_FOLDER";
    public const string DataFolderName = "Dorsatia";
    public const string DatabaseFileName = "DorsaTia.db";

    /// <summary>
    /// Static, so it applies process-wide. It wins over the environment variable and is never reset
    /// here.
    /// </summary>
    private static string? _override;

    /// <summary>
    /// Stellt den Datenordner für alle Anfragen um.
    ///
    /// Die Testläufe setzen ihn, damit eine echte Garage nie zwischen die Finger kommt.
    /// </summary>
    public static void OverrideDataFolder(string folder) => _override = folder;

    /// <summary>
    /// Looks for a loaded assembly whose name begins with xunit or testhost, ignoring case. The
    /// result is cached once in ImTestlauf, so only assemblies loaded by then are seen. An
    /// exception while scanning counts as a normal start.
    /// </summary>
    private static bool ErkenneTestlauf() {
        try {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                string? name = assembly.GetName().Name;
                if (name is null) { continue; }
                if (name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("testhost", StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
        } catch {
            // Ohne Erkennung gilt der Lauf als normaler Start.
        }
        return false;
    }

    public static string DataFolder {
        get {
            // A non-null override wins even when it is blank. The environment variable is then not
            // read, and the blank value is treated as unset below.
            string? fromEnv = _override ?? Environment.GetEnvironmentVariable(DataFolderEnvironmentVariable);
            // Under a detected test run, a blank result throws instead of falling back to the
            // user's documents folder.
            if (ImTestlauf && string.IsNullOrWhiteSpace(fromEnv)) {
                throw new InvalidOperationException(
                    "Unter einem Testlauf muss TdPaths.OverrideDataFolder gesetzt sein. " +
                    "Ohne Umweg zeigt der Datenordner auf die echten Daten des Nutzers — " +
                    "am 21.09.2026 hat genau das seine Garage geleert.");
            }
            if (string.IsNullOrWhiteSpace(fromEnv)) {
                string? documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // Falls back to the user profile where no documents folder is defined, giving e.g.
                // "<profile>/Dorsatia".
                if (string.IsNullOrWhiteSpace(documents)) {
                    documents = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
                fromEnv = Path.Combine(documents, DataFolderName);
            }
            // Runs on every read. CreateDirectory does nothing for an existing folder, but it
            // throws if the path cannot be created.
            Directory.CreateDirectory(fromEnv);
            return fromEnv;
        }
    }

    /// <summary>
    /// Only the folder is created here; the database file appears when a connection opens it in
    /// ReadWriteCreate mode.
    /// </summary>
    public static string DatabaseFilePath => Path.Combine(DataFolder, DatabaseFileName);

    /// <summary>
    /// Unlike most siblings, this folder is not created on read.
    /// </summary>
    public static string MapDefinitionsFolder => Path.Combine(DataFolder, "CachedMaps");

    public static string IconsFolder => Ensure(Path.Combine(DataFolder, "Icons"));

    public static string PoiIconsFolder => Ensure(Path.Combine(IconsFolder, "POI"));

    public static string CacheFolder => Ensure(Path.Combine(DataFolder, "Cache"));

    public static string PoiSnapshotFolder => Ensure(Path.Combine(CacheFolder, "POISnapshots"));

    /// <summary>
    /// The Cache folder is created through CacheFolder; the JSON file itself is not.
    /// </summary>
    public static string DatabaseFavoritesFile => Path.Combine(CacheFolder, "DatabaseFavorites.json");

    public static string ExportFolder => Ensure(Path.Combine(DataFolder, "Export"));

    public static string BackupsFolder => Ensure(Path.Combine(DataFolder, "Backups"));

    private static string Ensure(string path) {
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Computed once at type initialization and kept for the whole process.
    /// </summary>
    private static readonly bool ImTestlauf = ErkenneTestlauf();
}
