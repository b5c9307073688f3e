/*
 * Imports settings from an earlier app into an ISettingsService once, guarded by a flag key that
 * is written and saved at the end of every run, failed ones included. RunIfNeeded prefers an
 * AutoSettings.tds snapshot in the cache folder, restored entry by entry through RestoreFromTds.
 * Only when that file is absent does it search the local, roaming and packaged data folders for
 * the user.config in the highest version folder, then translate it through ParseUserConfig and
 * Migrate. Every write is skipped when its target key already exists, so existing values win.
 * LegacyLocation parses coordinate strings for Migrate.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;

namespace DorsaTia.Core.Services;

/// <summary>
/// Imports the classic settings on first run, from two locations, in this order:
/// <list type="number">
/// <item>the snapshot <c>AutoSettings.tds</c> in the given cache folder (restored under
/// the same key names, apart from <see cref="TdsKeyRenames"/>); if there is none,</item>
/// <item>the newest <c>user.config</c> of the classic app, translated name by name.</item>
/// </list>
/// The migrator never overwrites a key that is already present. Runs at most once —
/// guarded by <see cref="MigratedFlagKey"/>.
/// </summary>
public static class LegacySettingsMigrator
{
    /// <summary>
    /// Settings flag marking that the import already ran. Set and persisted on every run,
    /// including runs that found nothing to import.
    /// </summary>
    public const string MigratedFlagKey = "LegacySettingsMigrated";

    /// <summary>
    /// Folder names searched under each data root and under each matching package's
    /// LocalCache\Local; every existing one is scanned, none is preferred.
    /// </summary>
    private static readonly string[] PublisherFolders =
    {
        "www.dorsatia.com",
        "www.callelin.com"
    };

    /// <summary>
    /// Snapshot keys that the rewrite persists under a different key; all other keys
    /// are restored by <see cref="RestoreFromTds"/> unchanged.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> TdsKeyRenames =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "POIPowerSearchRadiusKm", "POIPowerSearchRadius" },
            { "POIPowerSearchMaxResults", "MaxNumberOfSearchResults" },
            { "POIPowerSearchCategory", "LastPowerSearchCategory" }
        };

    /// <summary>
    /// Runs the import once and returns the number of imported settings (0 on repeat runs,
    /// in directories without classic data, or when nothing maps). Exceptions are swallowed:
    /// a broken or absent classic store must never prevent the rewrite from starting.
    /// </summary>
    public static int RunIfNeeded(ISettingsService settings, string? cacheFolder = null)
    {
        // Get returns false for a missing flag, so a first run proceeds; once the flag is true, no
        // file is read and nothing is written.
        if (settings.Get<bool>(MigratedFlagKey, false))
        {
            return 0;
        }

        int imported = 0;
        try
        {
            bool restoredFromTds = false;
            if (!string.IsNullOrEmpty(cacheFolder))
            {
                // When this file exists it alone is used, even if it restores nothing; user.config
                // is then never read.
                string tdsPath = Path.Combine(cacheFolder, "AutoSettings.tds");
                if (File.Exists(tdsPath))
                {
                    // imported is assigned only when RestoreFromTds returns, so an exception
                    // partway through leaves keys already set in place while the count stays 0.
                    imported = RestoreFromTds(TdsSettingsFile.Read(tdsPath), settings);
                    restoredFromTds = true;
                }
            }

            if (!restoredFromTds)
            {
                string? latest = FindLatestUserConfig();
                if (latest != null)
                {
                    // Malformed XML makes XDocument.Parse throw, which lands in the catch below
                    // with nothing imported.
                    imported = Migrate(ParseUserConfig(File.ReadAllText(latest)), settings);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only traced, and the method then returns 0 because imported was not yet
            // assigned.
            Trace.WriteLine($"LegacySettingsMigrator.RunIfNeeded failed: {ex.Message}");
        }
        finally
        {
            // Setting and saving the flag in finally means a failed import is not retried on the
            // next start; this Save also persists every key the import wrote.
            settings.Set(MigratedFlagKey, true);
            settings.Save();
        }

        return imported;
    }

    /// <summary>
    /// Restores the values of a parsed snapshot into the settings services, typed by the
    /// entry's <c>Kind</c>. Never overwrites a key already present and never touches
    /// <see cref="MigratedFlagKey"/>. When <c>AverageDrivingSpeed</c> was restored, the
    /// speed is aligned to the imported distance unit.
    /// </summary>
    /// <returns>The number of keys written.</returns>
    public static int RestoreFromTds(IReadOnlyList<SettingEntry> entries, ISettingsService settings)
    {
        int restored = 0;
        bool sawAverageDrivingSpeed = false;
        foreach (SettingEntry entry in entries)
        {
            // The rename comes first, so the flag check and the no-overwrite check use the
            // rewrite's name; POIPowerSearchRadiusKm, for example, is tested and stored as
            // POIPowerSearchRadius.
            string key = TdsKeyRenames.TryGetValue(entry.Name, out string? migrated) ? migrated : entry.Name;

            // Never restore the migration flag itself.
            if (key == MigratedFlagKey)
            {
                continue;
            }

            // Only keys that carry a value.
            if (string.IsNullOrEmpty(entry.Value))
            {
                continue;
            }

            // No overwrite: classic values must never replace existing rewrite settings.
            if (settings.Contains(key))
            {
                continue;
            }

            // This is recorded after the skip checks but before parsing, so a value that then
            // fails to parse still triggers the speed alignment below.
            sawAverageDrivingSpeed |= key == "AverageDrivingSpeed";

            // The kinds match the names Snapshot in JsonSettingsService produces; String and any
            // unknown kind fall to default and are stored as text. Int and default break to the
            // shared increment below, while Double, Boolean and Json count themselves and
            // continue, so failed parses are never counted.
            switch (entry.Kind)
            {
                case "Int":
                    if (!long.TryParse(entry.Value, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out long intValue))
                    {
                        continue;
                    }
                    // For example 42 is stored as int, while 3000000000 exceeds int.MaxValue and
                    // is kept as long.
                    if (intValue >= int.MinValue && intValue <= int.MaxValue)
                    {
                        settings.Set(key, (int)intValue);
                    }
                    else
                    {
                        settings.Set(key, intValue);
                    }
                    break;
                case "Double":
                    if (!double.TryParse(entry.Value, NumberStyles.Float,
                            CultureInfo.InvariantCulture, out double doubleValue))
                    {
                        continue;
                    }
                    settings.Set(key, doubleValue);
                    restored++;
                    continue;
                case "Boolean":
                    // bool.TryParse accepts True or False in any letter case, with surrounding
                    // whitespace; anything else skips the entry uncounted.
                    if (!bool.TryParse(entry.Value, out bool boolValue))
                    {
                        continue;
                    }
                    settings.Set(key, boolValue);
                    restored++;
                    continue;
                case "Json":
                    try
                    {
                        using var document = JsonDocument.Parse(entry.Value);
                        // Clone is needed because the parsed document is disposed when this scope
                        // ends, which would invalidate its RootElement.
                        settings.Set(key, document.RootElement.Clone());
                        restored++;
                    }
                    catch
                    {
                        // Unparseable JSON value: keep the rewrite defaults.
                    }
                    continue;
                default:
                    settings.Set(key, entry.Value);
                    break;
            }
            restored++;
        }

        if (sawAverageDrivingSpeed)
        {
            // The sentinel is true when any snapshot entry named AverageSpeedStoredInKmh holds
            // True in any letter case; it reads the raw entries, not the settings.
            bool sentinel = entries.Any(e => e.Name == "AverageSpeedStoredInKmh" &&
                                             string.Equals(e.Value, "True", StringComparison.OrdinalIgnoreCase));
            // The unit comes from the snapshot's first DistanceUnit entry if there is one,
            // otherwise from the current setting, defaulting to km.
            string unit = entries.Where(e => e.Name == "DistanceUnit")
                .Select(e => e.Value).FirstOrDefault() ?? settings.Get("DistanceUnit", "km")!;
            RegionalVorgaben.ImportiertesTempoAngleichen(settings, sentinel, unit);
        }

        return restored;
    }

    /// <summary>
    /// Parses the <c>&lt;setting name="…"&gt;&lt;value&gt;…&lt;/value&gt;&lt;/setting&gt;</c>
    /// elements of a classic <c>user.config</c> document into a name → raw value map.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ParseUserConfig(string xml)
    {
        var raw = new Dictionary<string, string>(StringComparer.Ordinal);
        // Blank input returns an empty map instead of letting XDocument.Parse throw.
        if (string.IsNullOrWhiteSpace(xml))
        {
            return raw;
        }

        // Every setting element anywhere in the document is matched by its unqualified name. A
        // repeated name keeps the last value, and an empty value element is kept as an empty
        // string for the setters to reject.
        foreach (XElement element in XDocument.Parse(xml).Descendants("setting"))
        {
            string? name = element.Attribute("name")?.Value;
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }

            string? value = element.Element("value")?.Value;
            if (value != null)
            {
                raw[name] = value;
            }
        }

        return raw;
    }

    /// <summary>Applies the translated classic settings to the rewrite's settings services.</summary>
    /// <returns>The number of values written.</returns>
    public static int Migrate(IReadOnlyDictionary<string, string> raw, ISettingsService settings)
    {
        // Import counts values written: most blocks add one, the home location adds two, and the
        // round-trip start adds one for its two keys.
        int Import = 0;

        // Plain translations.
        foreach ((string from, string to) in new[]
        {
            ("UserName", "UserName"),
            ("Email", "Email"),
            ("Password", "Password"),
            ("LastExportFolder", "LastExportPath"),
            ("SupportedDevice", "SupportedDevice"),
            ("SupportedDeviceGPXFolder", "SupportedDeviceGpxFolder"),
            ("SupportedDevicePOIFolder", "SupportedDevicePoiFolder"),
            ("SupportedScreenShotFolder", "SupportedDeviceScreenshotFolder"),
            ("HomeAddress", "HomeAddressLine1"),
            ("AiRoutingStart", "AiRoutingStart"),
            ("AiRoutingVias", "AiRoutingVias"),
            ("AiRoutingEnd", "AiRoutingEnd"),
            ("AIRoutingSelectedPromptFilename", "AiRoutingSelectedPrompt"),
            ("PersonalHereMapsApiKey", "HereApiKey"),
            ("PersonalAzureMapsApiKey", "AzureMapsApiKey"),
            ("PersonalGoogleMapsApiKey", "GoogleMapsApiKey"),
            ("PersonalGraphHopperMapsApiKey", "GraphHopperApiKey"),
            ("GarminMapQuality", "GarminMapQuality")
        })
        {
            // Each pair copies the text unchanged from the classic name to the rewrite name, but
            // only when the target is not yet set.
            if (TrySetString(raw, from, to, settings))
            {
                Import++;
            }
        }

        // This can add a second count beside the Password copy above: the derived PasswordSha1 is
        // the result of LicenseHelper.GetSha1 for the raw password.
        if (raw.TryGetValue("Password", out string? password) &&
            !string.IsNullOrEmpty(password) &&
            !settings.Contains("PasswordSha1"))
        {
            settings.Set("PasswordSha1", LicenseHelper.GetSha1(password));
            Import++;
        }

        // Typed translations.
        foreach ((string from, string to) in new[]
        {
            ("TrackConversionWayPointNumber", "TrackConversionWayPointNumber"),
            ("RoutingPointsMaximum", "RoutingPointsMaximum"),
            ("StrokeThickness", "StrokeThickness"),
            ("RouteConversionOption", "RouteConversionOption")
        })
        {
            // TrySetInt stores only values that parse as a 32-bit integer in the invariant
            // culture; other values are skipped silently.
            if (TrySetInt(raw, from, to, settings))
            {
                Import++;
            }
        }

        foreach ((string from, string to) in new[]
        {
            ("RoutingMinimumDistance", "RoutingMinimumDistance"),
            ("AIRoutingBrowserZoomFactor", "AiRoutingZoomFactor")
        })
        {
            // Doubles are parsed in the invariant culture without thousands separators, so 1.5 is
            // read, while 1,5 fails and the key is skipped.
            if (TrySetDouble(raw, from, to, settings))
            {
                Import++;
            }
        }

        foreach ((string from, string to) in new[]
        {
            ("IsDeviceAutoDetectEnabled", "IsDeviceAutoDetectEnabled"),
            ("IsMapTileCachingEnabled", "CacheMapsLocally"),
            ("IsElevationMappingActive", "IsElevationMappingActive"),
            ("IsSpeedMappingActive", "IsSpeedMappingActive"),
            ("IsAbsoluteElevationMappingEnabled", "IsAbsoluteElevationMappingEnabled"),
            ("IsPassesVisible", "PassesVisible"),
            ("IsCurvyTier1Enabled", "CurvyTier1Enabled"),
            ("IsCurvyTier2Enabled", "CurvyTier2Enabled"),
            ("IsCurvyTier3Enabled", "CurvyTier3Enabled"),
            ("IsStreetViewActive", "StreetViewDockActive"),
            ("GarminDeviceHintDisabled", "GarminDeviceHintDisabled")
        })
        {
            if (TrySetBool(raw, from, to, settings))
            {
                Import++;
            }
        }

        // A classic factor becomes a whole percent clamped to 50 through 200: 1.25 gives 125, 3.0
        // gives 300 clamped to 200, and 0.3 gives 30 raised to 50. Zero or negative factors are
        // ignored.
        if (raw.TryGetValue("UIZoomFactor", out string? zoom) &&
            !string.IsNullOrWhiteSpace(zoom) &&
            !settings.Contains("UiZoomPercent") &&
            double.TryParse(zoom, NumberStyles.Float, CultureInfo.InvariantCulture, out double zoomFactor) &&
            zoomFactor > 0)
        {
            settings.Set("UiZoomPercent", Math.Clamp((int)Math.Round(zoomFactor * 100), 50, 200));
            Import++;
        }

        // Semantic translations.
        if (TryGetInt(raw, "CurrentDistanceUnit", out int distanceUnit) &&
            !settings.Contains("DistanceUnit"))
        {
            // Only 1 means miles; 0 or any other number becomes km.
            settings.Set("DistanceUnit", distanceUnit == 1 ? "mi" : "km");
            Import++;
        }

        if (TryGetInt(raw, "RoundTripTarget", out int roundTripTarget) &&
            !settings.Contains("RoundTripTargetKey"))
        {
            // 1 maps to Track and 2 to RouteAndTrack; 0 and every other number fall back to Route.
            settings.Set("RoundTripTargetKey", roundTripTarget switch
            {
                1 => "Track",
                2 => "RouteAndTrack",
                _ => "Route"
            });
            Import++;
        }

        if (TryGetInt(raw, "RoundtripHeading", out int heading) &&
            !settings.Contains("RoundtripHeading"))
        {
            settings.Set("RoundtripHeading", heading);
            Import++;
        }

        if (TryGetInt(raw, "RoundtripAverageDistance", out int averageDistance) &&
            !settings.Contains("RoundtripAverageDistance"))
        {
            settings.Set("RoundtripAverageDistance", averageDistance);
            Import++;
        }

        if (raw.TryGetValue("RoundtripTransportationMode", out string? mode) &&
            !string.IsNullOrWhiteSpace(mode) &&
            !settings.Contains("RoundtripTransportationMode"))
        {
            settings.Set("RoundtripTransportationMode", mode);
            Import++;
        }

        if (raw.TryGetValue("RoundtripStartLocationName", out string? roundtripStartName) &&
            !string.IsNullOrWhiteSpace(roundtripStartName) &&
            !settings.Contains("RoundtripStartLocationName"))
        {
            settings.Set("RoundtripStartLocationName", roundtripStartName);
            Import++;
        }

        if (TryGetBool(raw, "RoundtripRemoveDeadEnds", out bool removeDeadEnds) &&
            !settings.Contains("RoundtripRemoveDeadEnds"))
        {
            settings.Set("RoundtripRemoveDeadEnds", removeDeadEnds);
            Import++;
        }

        if (raw.TryGetValue("RoundtripStartLocation", out string? roundtripStart) &&
            LegacyLocation.Lies(roundtripStart) is (double latitude, double longitude))
        {
            // Lies returns null for unparseable or out-of-range text, which fails the pattern
            // above. Only an existing RoundtripStartLat blocks this write; otherwise both
            // coordinates are written and counted as one import.
            if (!settings.Contains("RoundtripStartLat"))
            {
                settings.Set("RoundtripStartLat", latitude);
                settings.Set("RoundtripStartLon", longitude);
                Import++;
            }
        }

        if (TryGetInt(raw, "ShapingPointOption", out int shaping) &&
            !settings.Contains("ShapingPointOptionKey"))
        {
            // 0 maps to OFF and 2 to ON; 1 and any other number become AUTO.
            settings.Set("ShapingPointOptionKey", shaping switch
            {
                0 => "OFF",
                2 => "ON",
                _ => "AUTO"
            });
            Import++;
        }

        // HomeLocation: the classic single string holds both coordinates; it is split into
        // the two separate latitude and longitude values.
        if (raw.TryGetValue("HomeLocation", out string? home) &&
            !string.IsNullOrWhiteSpace(home) &&
            !settings.Contains("HomeLatitude") &&
            !settings.Contains("HomeLongitude"))
        {
            // Unlike LegacyLocation.Lies, only the first two non-empty comma parts are used, with
            // no range check: "48.1, 11.5" gives 48.1 and 11.5.
            string[] parts = home.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length >= 2 &&
                double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double homeLatitude) &&
                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double homeLongitude))
            {
                settings.Set("HomeLatitude", homeLatitude);
                settings.Set("HomeLongitude", homeLongitude);
                Import += 2;
            }
        }

        return Import;
    }

    /// <summary>
    /// Locates the latest <c>user.config</c> of the classic app (highest
    /// <c>…\DorsaTia.exe_…\&lt;Version&gt;</c> folder) or <c>null</c> when there is
    /// none. Checks both publisher folders under LocalApplicationData and ApplicationData
    /// as well as store-app <c>LocalCache</c> copies.
    /// </summary>
    public static string? FindLatestUserConfig()
    {
        var candidates = new List<string>();
        foreach (string publisherDir in EnumeratePublisherDirs())
        {
            // The try wraps each publisher folder, so an access error ends only that folder's scan
            // and keeps the candidates found so far.
            try
            {
                // Each DorsaTia.exe_* folder holds one subfolder per version, and any of them may
                // contain a user.config.
                foreach (string userDir in Directory.EnumerateDirectories(publisherDir, "DorsaTia.exe_*"))
                {
                    foreach (string versionDir in Directory.EnumerateDirectories(userDir))
                    {
                        string path = Path.Combine(versionDir, "user.config");
                        if (File.Exists(path))
                        {
                            candidates.Add(path);
                        }
                    }
                }
            }
            catch
            {
                // Unreadable store root: ignore and continue with the others.
            }
        }

        return SelectNewest(candidates);
    }

    /// <summary>
    /// Picks the user.config of the highest version folder among paths shaped like
    /// <c>…\&lt;Version&gt;\user.config</c>.
    /// </summary>
    public static string? SelectNewest(IEnumerable<string> userConfigPaths)
    {
        string? best = null;
        Version? bestVersion = null;
        foreach (string path in userConfigPaths)
        {
            string? folder = Path.GetDirectoryName(path);
            if (folder != null && Version.TryParse(Path.GetFileName(folder), out Version? version))
            {
                // The strict comparison keeps the first path on a tie; empty input returns null.
                if (bestVersion == null || version > bestVersion)
                {
                    bestVersion = version;
                    best = path;
                }
            }
        }

        return best;
    }

    /// <summary>
    /// Yields existing publisher folders lazily: first those under both roots, then the packaged
    /// copies; a root that resolves to an empty path is skipped.
    /// </summary>
    private static IEnumerable<string> EnumeratePublisherDirs()
    {
        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        foreach (string root in new[] { local, roaming })
        {
            if (string.IsNullOrEmpty(root))
            {
                continue;
            }

            foreach (string publisher in PublisherFolders)
            {
                string dir = Path.Combine(root, publisher);
                if (Directory.Exists(dir))
                {
                    yield return dir;
                }
            }
        }

        // Store-app flavor under Packages\…\LocalCache\Local.
        if (!string.IsNullOrEmpty(local))
        {
            string packages = Path.Combine(local, "Packages");
            if (Directory.Exists(packages))
            {
                IEnumerable<string> packageDirs;
                try
                {
                    // Only package folders whose name contains CalleLin are searched; an error
                    // when starting this enumeration gives no packages instead of throwing.
                    packageDirs = Directory.EnumerateDirectories(packages, "*CalleLin*");
                }
                catch
                {
                    packageDirs = Array.Empty<string>();
                }

                foreach (string root in packageDirs)
                {
                    foreach (string publisher in PublisherFolders)
                    {
                        // Packaged installs keep the classic data under LocalCache\Local inside
                        // the package folder.
                        string dir = Path.Combine(root, "LocalCache", "Local", publisher);
                        if (Directory.Exists(dir))
                        {
                            yield return dir;
                        }
                    }
                }
            }
        }
    }

    private static bool TrySetString(IReadOnlyDictionary<string, string> raw, string from, string to, ISettingsService s)
    {
        // Only null or empty text is rejected here, so a whitespace-only value is still copied;
        // the existing-target check is what keeps the import from overwriting.
        if (!raw.TryGetValue(from, out string? value) || string.IsNullOrEmpty(value) || s.Contains(to))
        {
            return false;
        }
        s.Set(to, value);
        return true;
    }

    private static bool TrySetInt(IReadOnlyDictionary<string, string> raw, string from, string to, ISettingsService s)
    {
        if (!TryGetInt(raw, from, out int value) || s.Contains(to))
        {
            return false;
        }
        s.Set(to, value);
        return true;
    }

    private static bool TrySetDouble(IReadOnlyDictionary<string, string> raw, string from, string to, ISettingsService s)
    {
        // The existing-target check comes before parsing, so a target that is already set is
        // skipped without parsing. The invariant culture with NumberStyles.Float accepts forms
        // such as -3.5 or 1e3.
        if (!raw.TryGetValue(from, out string? text) || string.IsNullOrWhiteSpace(text) || s.Contains(to) ||
            !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        {
            return false;
        }
        s.Set(to, value);
        return true;
    }

    private static bool TrySetBool(IReadOnlyDictionary<string, string> raw, string from, string to, ISettingsService s)
    {
        if (!raw.TryGetValue(from, out string? text) || string.IsNullOrWhiteSpace(text) || s.Contains(to) ||
            !bool.TryParse(text, out bool value))
        {
            return false;
        }
        s.Set(to, value);
        return true;
    }

    private static bool TryGetBool(IReadOnlyDictionary<string, string> raw, string from, out bool value)
    {
        // value is reset first so that callers see false when the key is missing, blank or not a
        // bool.
        value = false;
        return raw.TryGetValue(from, out string? text) && !string.IsNullOrWhiteSpace(text) &&
               bool.TryParse(text, out value);
    }

    private static bool TryGetInt(IReadOnlyDictionary<string, string> raw, string from, out int value)
    {
        // Accepts an optional sign and surrounding whitespace; values outside the int range fail
        // and leave value at 0.
        value = 0;
        return raw.TryGetValue(from, out string? text) && !string.IsNullOrWhiteSpace(text) &&
               int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }
}

/// <summary>
/// Classic coordinate strings: <c>"lat, lon"</c> or the 4-part decimal-comma form
/// <c>"lat,fraction, lon,fraction"</c>.
/// </summary>
public static class LegacyLocation
{
    /// <summary>
    /// Parses a classic coordinate value into (latitude, longitude) when plausible;
    /// <c>null</c> when the value is not a valid WGS84 coordinate.
    /// </summary>
    public static (double Latitude, double Longitude)? Lies(string? wert)
    {
        // Blank input gives null, as does text with no comma, since it splits into a single part.
        if (string.IsNullOrWhiteSpace(wert))
        {
            return null;
        }

        // Empty parts are kept: "48,,11" yields three parts, so the longitude text is empty, fails
        // to parse and gives null.
        string[] parts = wert.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length < 2)
        {
            return null;
        }

        // Shape "lat, lon": a decimal dot somewhere, or at most three parts. Four or more
        // dotless parts are the decimal-comma form.
        string latText;
        string lonText;
        // For example, "48.1, 11.5" has a dot and uses the first two parts; "48, 11" has two parts
        // and gives 48 and 11; "48,1, 11,5" has four dotless parts and becomes 48.1 and 11.5.
        if (parts.Any(t => t.Contains('.')) || parts.Length <= 3)
        {
            latText = parts[0];
            lonText = parts[1];
        }
        else if (parts.Length >= 4)
        {
            // Decimal-comma form: join integer and fraction parts with a dot.
            latText = parts[0] + '.' + parts[1];
            lonText = parts[2] + '.' + parts[3];
        }
        else
        {
            return null;
        }

        // Both texts must parse in the invariant culture, with latitude within -90 to 90 and
        // longitude within -180 to 180, bounds included; otherwise the result is null.
        if (!double.TryParse(latText, NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude) ||
            !double.TryParse(lonText, NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude) ||
            latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
        {
            return null;
        }

        return (latitude, longitude);
    }
}
