using Avalonia.Platform;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps;
using BaseMapModeEnum = DorsaTia.Core.Models.BaseMapModeEnum;

namespace DorsaTia.App.Maps;

/// <summary>
/// Static catalog of all available map modes.
/// For each mode: display name, description, thumbnail asset, tile URL and optional API key.
/// All URLs are resolved at runtime by <see cref="MapApiKeys"/>.
/// </summary>
public static class MapModeCatalog
{
    // The live <see cref="MapModeSettingsStore"/>. Settable for tests; when unset, each access
    // creates one for <see cref="DorsaTia.Data.TdPaths"/>' map definitions folder.
    private static MapModeSettingsStore? _store;

    /// <summary>
    /// Without an assigned store, every read builds a fresh store, so callers should read it once
    /// and keep the result. This is why Build copies it into a local.
    /// </summary>
    public static MapModeSettingsStore? Store
    {
        get
        {
            if (_store is not null) return _store;
            // A failure to create the store is swallowed and reported as null. Every caller treats
            // null as "no live store".
            try { return new MapModeSettingsStore(DorsaTia.Data.TdPaths.MapDefinitionsFolder); }
            catch { return null; }
        }
        set => _store = value;
    }

    /// <summary>
    /// Builds the list of map mode settings from the catalog entries.
    /// <paramref name="culture"/> is the current UI language code (e.g. "de", "en").
    /// </summary>
    public static List<MapModeDescriptor> Build(string culture = "de")
    {
        // Output order and size follow Entries. One descriptor is built per entry.
        var result = new List<MapModeDescriptor>(Entries.Length);
        var store = Store;

        foreach (var (mode, defaultName, defaultDescription, thumbnail) in Entries)
        {
            // The saved settings may be null, either because there is no store or nothing was
            // saved. LoadDefaults may also be null when the asset is missing. Effective receives
            // both as they are.
            var defaults = MapModeSettingsStore.Effective(mode, LoadDefaults(mode), store?.TryLoad(mode));
            var tileUrl = MapApiKeys.BuildTileUrl(defaults.UriFormat, defaults.ApiKey, culture);
            var baseMode = (BaseMapModeEnum)defaults.BaseMapMode;
            // The base layer is resolved through GetAllowed with the Pro state, so a non-Pro
            // install may get a different base than the stored one.
            var baseRawFormat = BaseMapLayers.GetRawUriFormat(BaseMapLayers.GetAllowed(baseMode, ProFeatures.IsProValid));
            // A mode without a base layer format gets an empty BaseTileUrl rather than a URL built
            // from an empty template.
            var baseTileUrl = string.IsNullOrEmpty(baseRawFormat)
                ? string.Empty
                : MapApiKeys.BuildTileUrl(baseRawFormat, null, culture);

            // The localizer returns the key itself when no text exists. That equality is the
            // "missing" signal used for the fallback below.
            var loc = DorsaTia.App.Localization.Loc.Instance;
            var modeName = $"MapName_{mode}";
            var modeDesc = $"MapDesc_{mode}";
            var displayName = loc[modeName];
            if (displayName == modeName) displayName = defaultName; // fallback to the catalog name
            var description = loc[modeDesc];
            if (description == modeDesc) description = defaultDescription;

            result.Add(new MapModeDescriptor
            {
                Mode = mode,
                DisplayName = displayName,
                Description = description,
                ThumbnailAsset = thumbnail,
                IsAvailableInFreeEdition = ProFeatures.IsMapModeAllowed(mode),
                TileUrl = tileUrl,
                BaseMapMode = baseMode,
                BaseTileUrl = baseTileUrl,
                LabelsTileUrl = defaults.IsMapLayerLabelsEnabled
                    ? "http://ecn.t2.tiles.virtualearth.net/tiles/ho{quadkey}?g=671&mkt=en-US"
                    : string.Empty,
                Opacity = defaults.MapLayerOpacity,
                CacheFolderName = string.IsNullOrWhiteSpace(defaults.CacheFolderName) ? mode.ToString() : defaults.CacheFolderName,
                Settings = defaults,
                IsVisible = defaults.IsEnabled,
            });
        }

        return result;
    }

    /// <summary>
    /// Case-insensitive matching lets the bundled JSON use camelCase or PascalCase property names.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// The factory defaults bundled as app assets (Assets/MapModeDefaults/{Mode}.json) -
    /// the "Restore factory defaults" source per mode. Null when the bundled file can't be
    /// read/parsed.
    /// </summary>
    public static MapModeDefaults? FactoryDefaults(MapModeEnum mode)
        => LoadDefaults(mode);

    /// <summary>
    /// Every bundled map definition JSON with the Mode each one was authored for.
    /// Read through the avares:// asset loader; modes without a readable asset are skipped.
    /// </summary>
    public static IEnumerable<(MapModeEnum Mode, string Json)> FactoryFiles()
    {
        // Iterates the whole enum, not Entries, so a bundled file for a mode missing from Entries
        // is still returned.
        foreach (var mode in Enum.GetValues<MapModeEnum>())
        {
            string? json = null;
            try
            {
                var uri = new Uri($"avares://DorsaTia.App/Assets/MapModeDefaults/{mode}.json");
                // A missing asset is skipped without opening it. The continue leaves the try block
                // and moves to the next mode.
                if (!AssetLoader.Exists(uri)) continue;
                using var stream = AssetLoader.Open(uri);
                using var reader = new StreamReader(stream);
                json = reader.ReadToEnd();
            }
            catch { /* skip unreadable entries */ }

            // The yield sits outside the try because C# does not allow yield return inside a try
            // with a catch. json stays null for a skipped or failed mode.
            if (json is not null) yield return (mode, json);
        }
    }

    /// <summary>
    /// Persists the given settings for <paramref name="mode"/> to the live
    /// <see cref="MapModeSettingsStore"/> definition file. Returns false when there is no
    /// live store, and false (logged) when saving fails.
    /// </summary>
    public static bool SaveSettings(MapModeEnum mode, MapModeDefaults settings)
    {
        try
        {
            var store = Store;
            if (store is null) return false;
            // The factory files are passed on every save, and the store receives them with the
            // settings.
            store.Save(mode, settings, FactoryFiles());
            return true;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MapModeCatalog.SaveSettings({mode}) failed: {ex}", "Error");
            return false;
        }
    }

    /// <summary>
    /// Persists the per-mode visibility checkbox: toggles IsEnabled in the live definition
    /// file. No-op when there is no live store; failures are logged, not thrown.
    /// </summary>
    public static void SetVisible(MapModeEnum mode, bool visible)
    {
        try
        {
            // The factory defaults are passed so the store has a base to write from even when no
            // definition file exists yet.
            Store?.SetVisible(mode, visible, LoadDefaults(mode), FactoryFiles());
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MapModeCatalog.SetVisible({mode}) failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// "Restore factory defaults" for map modes: re-seeds the live store from the bundled
    /// defaults, returning the store's count; 0 with no live store or on failure.
    /// </summary>
    public static int RestoreFactoryDefaults()
    {
        try
        {
            // A null store yields 0, which is the same result as a failure.
            return Store?.RestoreFactoryDefaults(FactoryFiles()) ?? 0;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"MapModeCatalog.RestoreFactoryDefaults failed: {ex}", "Error");
            return 0;
        }
    }

    /// <summary>
    /// The file is read on every call and nothing is cached. Any missing, unreadable or invalid
    /// asset gives null rather than an exception.
    /// </summary>
    private static MapModeDefaults? LoadDefaults(MapModeEnum mode)
    {
        try
        {
            var uri = new Uri($"avares://DorsaTia.App/Assets/MapModeDefaults/{mode}.json");
            using var stream = AssetLoader.Open(uri);
            return System.Text.Json.JsonSerializer.Deserialize<MapModeDefaults>(stream, JsonOpts);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// DisplayName and Description are German fallbacks, used only when the localizer has no
    /// MapName_/MapDesc_ text for the mode.
    /// </summary>
    private record Entry(MapModeEnum Mode, string DisplayName, string Description, string Thumbnail);

    // Mode metadata: fallback names/descriptions (used when no localized text exists) and
    // thumbnails; every URI and layer parameter comes from the map definition settings.
    private static readonly Entry[] Entries =
    {
        new(MapModeEnum.OfflineMap,  "Offline-Karte Tag",     "Offline-Vektorkarte, heller Stil – ohne Internet", "MapMode-OfflineDay.png"),
        new(MapModeEnum.OfflineMapNight,"Offline-Karte Nacht", "Offline-Vektorkarte, dunkler Stil – ohne Internet", "MapMode-OfflineNight.png"),
        new(MapModeEnum.OpenStreetMap,         "OSM Standard",          "Geeignet für normale PKWs und Motorräder", "MapMode-OSM.png"),
        new(MapModeEnum.OSMTopoMap,     "OSM Topo",              "Bestens geeignet für Wanderungen und Outdoor-Aktivitäten", "MapMode-OSM-Topo.png"),
        new(MapModeEnum.OSMHikingMap,   "OSM Wandern",           "Wanderrouten mit Satellitenbildern", "MapMode-OSM-Hiking.png"),
        new(MapModeEnum.OSMCyclingMap,  "OSM Radfahren",         "Radwanderwege mit Straßenkarte", "MapMode-OSM-Cycling.png"),
        new(MapModeEnum.OSMHorseRidingMap,   "OSM Reiten",            "Reitrouten mit Satellitenbildern", "MapMode-OSM-HorsebackRiding.png"),
        new(MapModeEnum.Road,    "Bing Straßenkarte",     "Standardkarte und Referenz für alle Routenberechnungen", "MapMode-Road.png"),
        new(MapModeEnum.Aerial,  "Bing Satellit mit Beschriftung", "Bing - Satellitenkarte mit Beschriftung", "MapMode-Aerial.png"),
        new(MapModeEnum.AerialNoLabels,"Bing Satellit ohne Beschriftung", "Bing - Satellitenkarte ohne Beschriftung", "MapMode-AerialNoLabels.png"),
        new(MapModeEnum.BingMapsHybrid,  "Bing - Hybride Karte",  "Hybridmodus mit Straßen und Gelände", "MapMode-Aerial.png"),
        new(MapModeEnum.AzureRoad,   "Azure - Straßenkarte",  "Standardkarte und Referenz für alle Routenberechnungen in Microsoft Azure-Maps", "MapMode-AzureRoad.png"),
        new(MapModeEnum.AzureSatellite,"Azure - Satellit mit Beschriftung", "Bing - Satellit mit Beschriftung.", "MapMode-AzureSatelliteLabels.png"),
        new(MapModeEnum.AzureSatelliteNoLables,"Azure - Satellit ohne Beschriftung", "Bing - Satellitenkarte ohne Beschriftung.", "MapMode-AzureSatellite.png"),
        new(MapModeEnum.HereStandard,"HERE - Standardkarte",  "Standardkarte bereitgestellt von 'HERE'", "MapMode-HereStandard.png"),
        new(MapModeEnum.HereTraffic, "HERE - Verkehr",        "Straßenkarte mit Verkehrsüberlagerung von 'HERE'", "MapMode-GoogleMapsTraffic.png"),
        new(MapModeEnum.HereRoad,    "HERE - Straßenkarte",   "Straßenkarte zur Verfügung gestellt von 'HERE'", "MapMode-HereRoad.png"),
        new(MapModeEnum.HereRoadPOIs,    "HERE - Straßenkarte/POIs", "Straßenkarte mit POIs von 'HERE'", "MapMode-HereRoadPOIs.png"),
        new(MapModeEnum.HereRoadVR,  "HERE - Straßenkarte/VR", "Straßenkarte mit Fahrzeugbeschränkungen von 'HERE'", "MapMode-HereRoadVR.png"),
        new(MapModeEnum.HereLogistics,"HERE - Logistik/VR",    "Straßenkarte für große Fahrzeuge von 'HERE'", "MapMode-HereLogisticsVR.png"),
        new(MapModeEnum.HereRoadDark,    "HERE - Straßenkarte/Dunkel", "Straßenkarte im dunklen Stil, bereitgestellt von 'HERE'.", "MapMode-HereRoadDark.png"),
        new(MapModeEnum.HereRoadLite,   "HERE - Straßenkarte/Hell", "Straßenkarte im Lite-Stil, bereitgestellt von 'HERE'.", "MapMode-HereRoadLight.png"),
        new(MapModeEnum.HereSatellite,"HERE - Satellit",      "Satellitenkarte zur Verfügung gestellt von 'HERE'", "MapMode-HereSatellite.png"),
        new(MapModeEnum.HereTopo,    "HERE - Topo",           "Topo-Karte zur Verfügung gestellt von 'HERE'", "MapMode-HereTopo.png"),
        new(MapModeEnum.GoogleMapsRoadMode,  "Google Maps - Straße",  "Geeignet für PKWs und Motorräder", "MapMode-GoogleMapsRoad.png"),
        new(MapModeEnum.GoogleMapsTrafficMode,"Google Maps - Verkehr", "Google-Straßenkarte mit Verkehrsüberlagerung von HERE", "MapMode-GoogleMapsRoad.png"),
        new(MapModeEnum.GoogleMapsTerrain,"Google Maps - Gelände", "Ideal für Outdoor-Abenteuer", "MapMode-GoogleMapsTerrain.png"),
        new(MapModeEnum.GoogleMapsHybrid,"Google Maps - Hybrid",   "Ideal zum Planen und Erkunden", "MapMode-GoogleMapsHybrid.png"),
        new(MapModeEnum.TopPlus,"TopPlus Karte",          "Ideal für Touren mit Auto oder Motorrad", "MapMode-Road.png"),
        new(MapModeEnum.WorldMap,"Weltkarte",            "Ideal für Dokumentationen und Video-Rendering", "MapMode-World.png"),
        new(MapModeEnum.WorldTopoMap,"Welt-Topokarte",    "Bestens geeignet für Wanderungen und Outdoor-Aktivitäten", "MapMode-OSM-Topo.png"),
        new(MapModeEnum.Transportation,"Transportkarte", "Am besten für große Fahrzeuge, Lastwagen und Anhänger", "MapMode-OSM.png"),
        new(MapModeEnum.NatGeo,    "NatGeo-Karte",         "Am besten geeignet für das Rendern von Videos", "MapMode-NatGeo.png"),
        new(MapModeEnum.Light,     "Helle Karte",          "Geeignet für Umgebungen mit hellem Licht", "MapMode-Light.png"),
        new(MapModeEnum.GrayScaleMap,    "Graustufenkarte",      "Am besten geeignet für die Erstellung von Dokumentationen", "MapMode-Road.png"),
        new(MapModeEnum.Dark,      "Dunkle Karte",         "Geeignet für Umgebungen mit wenig Licht", "MapMode-Dark.png"),
        new(MapModeEnum.WaterColor,   "WaterColor-Karte",     "Am besten geeignet für das Rendern von Videos", "MapMode-NatGeo.png"),
        new(MapModeEnum.Weather, "Wetterkarte",          "Anpassbare Wetterkarte (siehe: OpenWeatherMap.org)", "MapMode-Weather.png"),
        new(MapModeEnum.Generic,"Generische Karte",     "Generische Karte für persönliche Kartendesigns", "MapMode-Road.png"),
    };

    /// <summary>
    /// A snapshot of Entries order. Modes not listed in Entries never appear here or in Build.
    /// </summary>
    public static IReadOnlyList<MapModeEnum> Modes { get; } =
        Array.ConvertAll(Entries, e => e.Mode);
}
