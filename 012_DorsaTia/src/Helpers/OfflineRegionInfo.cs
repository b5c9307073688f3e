/*
 * Keeps the outlines of offline map regions from two sources, a JSON list shipped beside the
 * program and the download catalog, and answers status, routing-data and display-name questions
 * about those regions. Bounds loads the shipped list on first use, lays the catalog entries over
 * it and caches the merge. ApplyCatalogBounds swaps in new catalog data and drops that cache only
 * when outlines or cross-border flags differ, so the next Bounds read merges again. The four
 * static fields are read and written under one lock. File-system and view-model lookups catch
 * exceptions, trace them and fall back to false, an empty result or a formatted identifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Valhalla;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Provides the outlines and the status of the offline map regions.
    /// </summary>
    public static class OfflineRegionInfo
    {
        /// <summary>
        /// Guards all four static fields, so a catalog update cannot interleave with a merge or a
        /// cross-border lookup.
        /// </summary>
        private static readonly object gate = new object();

        /// <summary>
        /// Filled on first use by Bounds or ApplyCatalogBounds and not reloaded afterwards. Load
        /// returns an empty dictionary instead of null on a missing file or an error, so a failed
        /// read is not retried.
        /// </summary>
        private static IReadOnlyDictionary<string, RegionBounds> shippedBounds;
        /// <summary>
        /// Cached merge result. Null means stale and makes the next Bounds read merge again. Until
        /// then every caller gets the same instance.
        /// </summary>
        private static IReadOnlyDictionary<string, RegionBounds> effectiveBounds;
        /// <summary>
        /// Starts empty, so a merge before any catalog arrives yields just the shipped list. Keys
        /// are compared ignoring case.
        /// </summary>
        private static IReadOnlyDictionary<string, RegionBounds> catalogBounds = new Dictionary<string, RegionBounds>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Replaced as a whole by ApplyCatalogBounds, never edited in place.
        /// </summary>
        private static HashSet<string> catalogCrossBorder = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the outline of every region, the shipped list and the catalog merged.
        /// </summary>
        public static IReadOnlyDictionary<string, RegionBounds> Bounds
        {
            get
            {
                lock(gate)
                {
                    // The shipped list is loaded only while it is still null. The catalog part is
                    // merged on every rebuild.
                    if(effectiveBounds == null)
                    {
                        if(shippedBounds == null)
                        {
                            shippedBounds = Load();
                        }
                        effectiveBounds = Merge(shippedBounds, catalogBounds);
                    }
                    return effectiveBounds;
                }
            }
        }

        /// <summary>
        /// Determines whether the catalog marks a region as cross-border.
        /// </summary>
        /// <param name="regionId">The region identifier.</param>
        /// <returns>true for a cross-border region.</returns>
        public static bool IsCrossBorder(string regionId)
        {
            if(string.IsNullOrEmpty(regionId))
            {
                return false;
            }
            lock(gate)
            {
                // The set's comparer ignores case, so "AT" and "at" both match an entry "at".
                return catalogCrossBorder.Contains(regionId);
            }
        }

        /// <summary>
        /// Applies the region list delivered with the download catalog.
        ///
        /// <para>Besides the outlines it carries the flag for cross-border regions.</para>
        /// </summary>
        /// <param name="regions">The distinct regions of the catalog.</param>
        /// <returns>true, if the list has changed.</returns>
        public static bool ApplyCatalogBounds(IEnumerable<ValhallaRegion> regions)
        {
            try
            {
                if(regions == null)
                {
                    return false;
                }
                // The new collections are built outside the lock from the caller's sequence. If
                // the enumeration throws, the catch returns false and the previous catalog state
                // stays in force.
                var bounds = new Dictionary<string, RegionBounds>(StringComparer.OrdinalIgnoreCase);
                var cross = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach(var region in regions)
                {
                    // Null entries and entries without an id are skipped. For a repeated id the
                    // last outline wins, and the set keeps one entry.
                    if(region == null || string.IsNullOrEmpty(region.Id))
                    {
                        continue;
                    }
                    if(region.CrossBorder)
                    {
                        cross.Add(region.Id);
                    }
                    // The cross-border flag and the outline are recorded independently, so a
                    // region may have either one without the other.
                    if(region.Bounds.HasValue)
                    {
                        var b = region.Bounds.Value;
                        bounds[region.Id] = new RegionBounds(b.MinLon, b.MinLat, b.MaxLon, b.MaxLat);
                    }
                }
                int added;
                int replaced;
                bool changed;
                lock(gate)
                {
                    // Loaded here as well, so added and replaced are counted against the shipped
                    // list.
                    if(shippedBounds == null)
                    {
                        shippedBounds = Load();
                    }
                    added = 0;
                    replaced = 0;
                    // These counts only feed the log. Example: 5 catalog outlines, 3 of whose ids
                    // are already shipped, give added 2 and replaced 3.
                    foreach(var entry in bounds)
                    {
                        if(shippedBounds.ContainsKey(entry.Key))
                        {
                            replaced++;
                        }
                        else
                        {
                            added++;
                        }
                    }
                    // Compared with the previous catalog data, not with the merge. An identical
                    // catalog returns false and keeps the cached merge, although the fields still
                    // receive the new instances.
                    changed = !SameBounds(catalogBounds, bounds) || !catalogCrossBorder.SetEquals(cross);
                    catalogBounds = bounds;
                    catalogCrossBorder = cross;
                    if(changed)
                    {
                        effectiveBounds = null;
                    }
                }
                if(bounds.Count == 0 && cross.Count == 0)
                {
                    Trace.WriteLine("OfflineRegionInfo: Der Katalog fuehrt keine Grenzen und kein \"crossBorder\" - es bleibt bei der mitgelieferten Beilage " +
                        $"({shippedBounds.Count} Eintraege).", "Info");
                }
                else
                {
                    Trace.WriteLine($"OfflineRegionInfo: Katalog liefert {bounds.Count} Grenzangaben " +
                        $"({added} neu, {replaced} ersetzen die Beilage) und " +
                        $"{cross.Count} grenzuebergreifende Pakete.", "Info");
                }
                return changed;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRegionInfo.ApplyCatalogBounds failed: {0}", ex), "Error");
                // A failure is reported as no change, so callers do not redraw.
                return false;
            }
        }

        private static bool SameBounds(IReadOnlyDictionary<string, RegionBounds> a,
            IReadOnlyDictionary<string, RegionBounds> b)
        {
            // A null on either side counts as different, even two nulls. Two empty dictionaries
            // are equal.
            if(a == null || b == null || a.Count != b.Count)
            {
                return false;
            }
            foreach(var entry in a)
            {
                RegionBounds other;
                if(!b.TryGetValue(entry.Key, out other))
                {
                    return false;
                }
                // Coordinates are compared with exact double equality, so any tiny difference
                // counts as a change.
                if(other.MinLon != entry.Value.MinLon || other.MinLat != entry.Value.MinLat ||
                    other.MaxLon != entry.Value.MaxLon || other.MaxLat != entry.Value.MaxLat)
                {
                    return false;
                }
            }
            return true;
        }

        private static IReadOnlyDictionary<string, RegionBounds> Merge(
            IReadOnlyDictionary<string, RegionBounds> shipped, IReadOnlyDictionary<string, RegionBounds> fromCatalog)
        {
            // A new dictionary is built on every merge, so instances handed out earlier are never
            // modified. Its keys ignore case, so a catalog "de" replaces a shipped "DE".
            var merged = new Dictionary<string, RegionBounds>(StringComparer.OrdinalIgnoreCase);
            if(shipped != null)
            {
                foreach(var entry in shipped)
                {
                    merged[entry.Key] = entry.Value;
                }
            }
            // The catalog takes precedence over the shipped list.
            if(fromCatalog != null)
            {
                foreach(var entry in fromCatalog)
                {
                    merged[entry.Key] = entry.Value;
                }
            }
            return merged;
        }

        /// <summary>
        /// Loads the shipped region outlines from the Assets\MapModeDefaults folder.
        /// </summary>
        /// <returns>The region outlines, keyed by the region identifier.</returns>
        private static IReadOnlyDictionary<string, RegionBounds> Load()
        {
            try
            {
                // Resolved against the application base directory, so the current working
                // directory does not matter.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets",
                    "MapModeDefaults", "OfflineMapBounds.json");
                if(!File.Exists(path))
                {
                    Trace.WriteLine($"OfflineRegionInfo: {path} fehlt.", "Warning");
                    // Empty instead of null, so Bounds and ApplyCatalogBounds treat the shipped
                    // list as loaded and do not try again.
                    return new Dictionary<string, RegionBounds>();
                }
                var bounds = OfflineCoverageBounds.Parse(File.ReadAllText(path));
                // Runs only after a successful parse. It catches its own exceptions, so a warning
                // failure cannot discard the parsed outlines.
                WarnAboutInstalledRegionsWithoutBounds(bounds);
                return bounds;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRegionInfo.Load failed: {0}", ex), "Error");
                return new Dictionary<string, RegionBounds>();
            }
        }

        /// <summary>
        /// Reports installed regions that have no outline in the shipped list.
        /// </summary>
        /// <param name="bounds">The outlines read from the shipped list.</param>
        private static void WarnAboutInstalledRegionsWithoutBounds(
            IReadOnlyDictionary<string, RegionBounds> bounds)
        {
            try
            {
                var folder = PathHelper.GetOfflineMapsFolder();
                if(string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return;
                }
                foreach(var directory in Directory.GetDirectories(folder))
                {
                    var id = Path.GetFileName(directory);
                    // Folders whose id has an outline, or that DisplayMapCatalog reports as pseudo
                    // regions, need no warning.
                    if(string.IsNullOrEmpty(id) || bounds.ContainsKey(id) ||
                        DisplayMapCatalog.IsPseudoRegion(id))
                    {
                        continue;
                    }
                    // Only folders holding a routing package or a map package are reported, so
                    // empty or unrelated folders stay silent.
                    if(File.Exists(Path.Combine(directory, "tiles.tar")) ||
                        File.Exists(Path.Combine(directory, "map.pmtiles")))
                    {
                        Trace.WriteLine(
                            $"OfflineRegionInfo: Die installierte Region '{id}' hat KEINEN Eintrag in " +
                            "Assets\\MapModeDefaults\\OfflineMapBounds.json. Ihre Abdeckungsflaeche kann nicht " +
                            "gezeichnet und sie kann nicht als Download vorgeschlagen werden. Die Beilage muss " +
                            "um diese Kennung ergaenzt werden.", "Warning");
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRegionInfo.WarnAboutInstalledRegionsWithoutBounds failed: {0}",
                    ex), "Warning");
            }
        }

        /// <summary>
        /// Resolves the status of a region.
        /// </summary>
        /// <param name="configuration">The offline maps configuration.</param>
        /// <param name="regionId">The region identifier.</param>
        /// <param name="isDownloading">true, while a download of this region is running.</param>
        /// <returns>The status.</returns>
        public static CoverageStatus StatusOf(OfflineMapsConfiguration configuration, string regionId,
            bool isDownloading)
        {
            // An empty id is reported as not installed without consulting the configuration.
            if(string.IsNullOrEmpty(regionId))
            {
                return CoverageStatus.NotInstalled;
            }
            var isInstalled = false;
            var isActive = false;
            try
            {
                if(configuration != null)
                {
                    // Whether the region is active is decided separately from whether it is
                    // installed. Both comparisons ignore case.
                    isActive = string.Equals(configuration.ActiveRegionId, regionId,
                        StringComparison.OrdinalIgnoreCase);
                    if(configuration.Regions != null)
                    {
                        foreach(var region in configuration.Regions)
                        {
                            // Stops at the first matching entry marked installed. An entry with
                            // the same id that is not installed does not end the search.
                            if(region != null && string.Equals(region.Id, regionId,
                                StringComparison.OrdinalIgnoreCase) && region.IsInstalled)
                            {
                                isInstalled = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // After an exception the flags keep whatever was found so far, and Resolve still
                // produces a status.
                Trace.WriteLine(string.Format("OfflineRegionInfo.StatusOf failed: {0}", ex), "Warning");
            }
            return OfflineCoverageBounds.Resolve(isInstalled, isActive, isDownloading);
        }

        /// <summary>
        /// Determines whether the region contains the road data package for routing.
        /// </summary>
        /// <param name="regionId">The region identifier.</param>
        /// <returns>true, if the package exists.</returns>
        public static bool HasRoutingData(string regionId)
        {
            try
            {
                // Only tiles.tar counts as routing data. A folder with just map.pmtiles returns
                // false.
                return !string.IsNullOrEmpty(regionId) &&
                    File.Exists(Path.Combine(PathHelper.GetOfflineMapRegionFolder(regionId), "tiles.tar"));
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRegionInfo.HasRoutingData failed: {0}", ex), "Warning");
                return false;
            }
        }

        /// <summary>
        /// Determines whether the shared world map is present.
        /// </summary>
        public static bool HasWorldMap()
        {
            try
            {
                // The shared world map is expected in the "world" subfolder of the offline maps
                // folder.
                return File.Exists(Path.Combine(PathHelper.GetOfflineMapsFolder(), "world", "map.pmtiles"));
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRegionInfo.HasWorldMap failed: {0}", ex), "Warning");
                return false;
            }
        }

        /// <summary>
        /// Gets the hint that is shown while only routing data is available.
        /// </summary>
        public static string RoutingOnlyHint
        {
            get
            {
                // Checks the file system on every read, so the hint follows the world map being
                // added or removed.
                return HasWorldMap()
                    ? Properties.Resources.OfflineMaps_RoutingOnlyHint
                    : Properties.Resources.OfflineMaps_RoutingOnlyNoWorldHint;
            }
        }

        /// <summary>
        /// Gets the display name of a region.
        /// </summary>
        /// <param name="regionId">The region identifier.</param>
        /// <returns>The display name.</returns>
        public static string DisplayNameOf(string regionId)
        {
            // If reading the current view model throws, host stays null and the overload below
            // falls back to the formatted identifier.
            MainViewModel host = null;
            try
            {
                host = MainViewModel.Current;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "OfflineRegionInfo.DisplayNameOf: MainViewModel nicht erreichbar: {0}", ex), "Warning");
            }
            return DisplayNameOf(host, regionId);
        }

        /// <summary>
        /// Gets the display name of a region.
        /// </summary>
        /// <param name="host">The host view model; required to read the catalog.</param>
        /// <param name="regionId">The region identifier.</param>
        /// <returns>The display name.</returns>
        public static string DisplayNameOf(MainViewModel host, string regionId)
        {
            if(string.IsNullOrEmpty(regionId))
            {
                // Null or empty input is returned exactly as given.
                return regionId;
            }
            try
            {
                var maps = host?.SettingsViewModel?.OfflineMaps;
                if(maps != null)
                {
                    var name = maps.DisplayNameOf(regionId);
                    // A name that is empty or whitespace is ignored in favour of PrettyId.
                    if(!string.IsNullOrWhiteSpace(name))
                    {
                        return name;
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineRegionInfo.DisplayNameOf failed: {0}", ex), "Warning");
            }
            return OfflineCoverageBounds.PrettyId(regionId);
        }
    }
}
