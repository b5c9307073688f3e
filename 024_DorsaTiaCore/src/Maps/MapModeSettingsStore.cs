/*
 * Keeps per-map-mode settings as JSON files in one folder, one file per mode, and merges them with
 * factory defaults. TryLoad reads a user file, and Effective overlays the user values on the
 * factory values, correcting some of them. Save writes selected properties into the file's
 * existing JSON object, so keys it does not set are kept. SetVisible chains TryLoad, Effective and
 * Save. Save and SetVisible never write offline modes (MapModeOrder.IsOffline), and Effective
 * ignores user values for them.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Verwaltet die modus-eigene Konfigurationsdatei.
/// Dateiname ist der Kartenmodus mit der Endung .json.
/// </summary>
public sealed class MapModeSettingsStore
{
    public MapModeSettingsStore(string folder)
    {
        Folder = folder;
    }

    public string Folder { get; }

    /// <summary>
    /// The file name is the enum's ToString plus ".json". For example, mode Road gives
    /// Folder/Road.json.
    /// </summary>
    public string FileFor(MapModeEnum mode)
    {
        return Path.Combine(Folder, mode + ".json");
    }

    public bool HasUserFile(MapModeEnum mode)
    {
        return File.Exists(FileFor(mode));
    }

    public const string Td8DefaultUserAgent = "user@mapdata.example";

    /// <summary>
    /// Case-insensitive matching lets files whose property names differ in case still fill
    /// MapModeDefaults.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// Returns null when the file is missing, cannot be read or does not deserialize. The bare
    /// catch turns every failure into null, so callers fall back to factory values.
    /// </summary>
    public MapModeDefaults? TryLoad(MapModeEnum mode)
    {
        try
        {
            string file = FileFor(mode);
            if (!File.Exists(file))
            {
                return null;
            }

            using FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // A file whose content is the JSON literal null also yields null here.
            return JsonSerializer.Deserialize<MapModeDefaults>(stream, ReadOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the settings a mode actually uses. Factory values are the base, and user values win
    /// unless the mode is offline. A user value that is blank, outdated or out of range falls back
    /// to the factory value.
    /// </summary>
    public static MapModeDefaults Effective(MapModeEnum mode, MapModeDefaults? factory, MapModeDefaults? user)
    {
        // Without factory data, a minimal default is built whose cache folder is the mode name.
        MapModeDefaults effective = (factory ?? new MapModeDefaults
        {
            CacheFolderName = mode.ToString(),
            MapModeEnum = (int)mode
        }).Clone();
        // Offline modes always get the factory result, even if a user file exists.
        if (user == null || MapModeOrder.IsOffline(mode))
        {
            return effective;
        }

        MapModeDefaults value = user.Clone();

        // The mode number always comes from the argument, so a file with a different MapModeEnum
        // value cannot redirect the mode.
        value.MapModeEnum = (int)mode;
        if (string.IsNullOrWhiteSpace(value.CacheFolderName))
        {
            value.CacheFolderName = effective.CacheFolderName;
        }

        // A user URI in the Azure Render V1 form is replaced by the factory URI.
        if (IsAzureRenderV1(value.UriFormat))
        {
            value.UriFormat = effective.UriFormat;
        }

        // Opacity must lie in 0..1. For example, 1.5 or -0.2 reverts to the factory opacity.
        if (value.MapLayerOpacity < 0.0 || value.MapLayerOpacity > 1.0)
        {
            value.MapLayerOpacity = effective.MapLayerOpacity;
        }

        return value;
    }

    /// <summary>
    /// Azure Render V1 erkennen, ohne dabei die bereits migrationsfähigen V2-Adressen zu treffen.
    /// </summary>
    public static bool IsAzureRenderV1(string? uri)
    {
        return !string.IsNullOrEmpty(uri) &&
               uri.IndexOf("atlas.microsoft.com/map/", StringComparison.OrdinalIgnoreCase) >= 0 &&
               (uri.IndexOf("/map/tile/png", StringComparison.OrdinalIgnoreCase) >= 0 ||
                uri.IndexOf("/map/imagery/png", StringComparison.OrdinalIgnoreCase) >= 0);
    }

    /// <summary>
    /// Does nothing for offline modes. The write at the end is not wrapped in a try, so its IO
    /// errors reach the caller.
    /// </summary>
    public void Save(MapModeEnum mode, MapModeDefaults settings, IEnumerable<(MapModeEnum Mode, string Json)>? seed = null)
    {
        if (MapModeOrder.IsOffline(mode))
        {
            return;
        }

        Directory.CreateDirectory(Folder);

        // Seeding happens only when the folder holds no .json file yet. Each seed write that fails
        // is skipped silently. If the seed contains this mode, its JSON becomes the base object
        // parsed below.
        if (seed != null && Directory.EnumerateFiles(Folder, "*.json").Any() == false)
        {
            foreach ((MapModeEnum seedMode, string json) in seed)
            {
                try
                {
                    File.WriteAllText(FileFor(seedMode), json);
                }
                catch
                {
                }
            }
        }

        JsonObject obj;
        try
        {
            // The existing file is parsed into a JsonObject so that keys not set below survive.
            // Non-object JSON or a parse failure starts from an empty object.
            obj = File.Exists(FileFor(mode))
                ? JsonNode.Parse(File.ReadAllText(FileFor(mode))) as JsonObject ?? new JsonObject()
                : new JsonObject();
        }
        catch
        {
            obj = new JsonObject();
        }

        // A blank cache folder name is stored as the mode name.
        Setze(obj, "CacheFolderName", string.IsNullOrWhiteSpace(settings.CacheFolderName) ? mode.ToString() : settings.CacheFolderName);
        Setze(obj, "MapModeEnum", (int)mode);
        Setze(obj, "IsEnabled", settings.IsEnabled);
        Setze(obj, "UriFormat", settings.UriFormat);
        // TileServerUriScheme is only added, as null, when missing. An existing value is kept.
        if (!obj.ContainsKey("TileServerUriScheme"))
        {
            obj["TileServerUriScheme"] = null;
        }

        Setze(obj, "MapLayerOpacity", settings.MapLayerOpacity);
        Setze(obj, "BackgroundColor", settings.BackgroundColor);
        Setze(obj, "BaseMapMode", settings.BaseMapMode);
        Setze(obj, "CachingMode", settings.CachingMode);
        Setze(obj, "UserAgent", settings.UserAgent);
        Setze(obj, "ApiKey", settings.ApiKey);
        Setze(obj, "IsMapLayerLabelsEnabled", settings.IsMapLayerLabelsEnabled);

        File.WriteAllText(FileFor(mode), obj.ToJsonString(WriteOptions));
    }

    public void SetVisible(MapModeEnum mode, bool visible, MapModeDefaults? factory, IEnumerable<(MapModeEnum Mode, string Json)>? seed = null)
    {
        if (MapModeOrder.IsOffline(mode))
        {
            return;
        }

        // Saving the full effective settings means a mode without a user file gets one, filled
        // with factory values plus the new flag.
        MapModeDefaults effective = Effective(mode, factory, TryLoad(mode));
        effective.IsEnabled = visible;
        Save(mode, effective, seed);
    }

    /// <summary>
    /// Überschreibt vorhandene Modusdateien mit der Werksvorgabe; Offline-Modi bleiben unberührt.
    /// Liefert die Zahl der zurückgesetzten Dateien.
    /// </summary>
    public int RestoreFactoryDefaults(IEnumerable<(MapModeEnum Mode, string Json)> factory)
    {
        // Counts only successful writes. Offline modes and modes without an existing file are
        // skipped, so no new files are created.
        int restored = 0;
        foreach ((MapModeEnum mode, string json) in factory)
        {
            if (MapModeOrder.IsOffline(mode))
            {
                continue;
            }

            string file = FileFor(mode);
            if (!File.Exists(file))
            {
                continue;
            }

            try
            {
                File.WriteAllText(file, json);
                restored++;
            }
            catch
            {
            }
        }

        return restored;
    }

    /// <summary>
    /// The overloads choose the JsonNode conversion by value type. A null string stores JSON null
    /// rather than removing the key.
    /// </summary>
    private static void Setze(JsonObject obj, string name, string? value)
    {
        obj[name] = value;
    }

    private static void Setze(JsonObject obj, string name, int value)
    {
        obj[name] = value;
    }

    private static void Setze(JsonObject obj, string name, bool value)
    {
        obj[name] = value;
    }

    private static void Setze(JsonObject obj, string name, double value)
    {
        obj[name] = value;
    }
}
