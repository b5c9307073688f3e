/*
 * Tracks which offline map style is active and produces the style JSON the map uses. The active id
 * is read lazily from the style store and cached under a lock. The PRO state decides whether a
 * user style is composed into JSON or the factory style applies, in which case the JSON is null
 * and the key empty. GetActiveStyleJson records the key handed out for day and night, so
 * NotifyProStateChanged can tell when the effective style changed. Every change path runs
 * OnActiveStyleChanged, which purges tile cache folders of other style keys in the background and
 * raises ActiveStyleChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DorsaTia.App.Localization;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps.Styles;
using DorsaTia.App.Services;
using DorsaTia.Data;
using StyleDefinition = DorsaTia.Core.Maps.Styles.OfflineMapStyle;

namespace DorsaTia.App.Maps
{
    public static class OfflineMapStyleService
    {
        private static readonly object Gate = new object();

        /// <summary>
        /// Only meaningful once _activeLoaded is true; both are reset together by ResetCache.
        /// </summary>
        private static string _activeId;      // null = noch nicht von Platte gelesen
        private static bool   _activeLoaded;

        /// <summary>
        /// Index 0 holds the day key and index 1 the night key last returned by GetActiveStyleJson.
        /// </summary>
        private static readonly string[] LastAppliedKeys = new string[2];

        internal static Func<bool> ProOverrideForTests;
        internal static string FolderOverrideForTests;
        internal static Func<bool, string> FactoryJsonOverrideForTests;

        /// <summary>
        /// Matches folders named by CacheFolderName and captures a key of ten lowercase hex
        /// characters, e.g. "offlinevector13-s0123456789-day" yields "0123456789".
        /// </summary>
        private static readonly Regex StyleFolderPattern = new Regex(@"-s([0-9a-f]{10})-", RegexOptions.CultureInvariant);

        public static event EventHandler ActiveStyleChanged;

        public static string Folder =>
            FolderOverrideForTests ?? Path.Combine(TdPaths.DataFolder, "Settings", "MapStyles");

        /// <summary>
        /// A new store over Folder on each access.
        /// </summary>
        public static OfflineStyleStore Store => new OfflineStyleStore(Folder);

        /// <summary>
        /// A throwing PRO check counts as not PRO.
        /// </summary>
        public static bool IsProValid
        {
            get
            {
                var overrideFunc = ProOverrideForTests;
                if (overrideFunc != null) return overrideFunc();
                try
                {
                    return ProFeatures.IsProValid;
                }
                catch (Exception ex)
                {
                    DebugLog.Write("OfflineMapStyleService.IsProValid: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Falls back to the key itself when the text is missing, empty or the lookup throws.
        /// </summary>
        public static string Lookup(string key)
        {
            try
            {
                var text = Loc.Instance[key];
                return string.IsNullOrEmpty(text) ? key : text;
            }
            catch
            {
                return key;
            }
        }

        public static List<StyleDefinition> CreateFactoryStyles()
            => OfflineStyleTemplates.CreateAll(Lookup);

        /// <summary>
        /// Factory styles come first; if loading user styles fails, only the factory styles are
        /// returned.
        /// </summary>
        public static List<StyleDefinition> LoadAll()
        {
            var result = CreateFactoryStyles();
            try { result.AddRange(Store.LoadUserStyles()); }
            catch (Exception ex) { DebugLog.Write($"OfflineMapStyleService.LoadAll: {ex}"); }
            return result;
        }

        public static string ActiveStyleId
        {
            get
            {
                lock (Gate)
                {
                    if (!_activeLoaded)
                    {
                        // A missing stored id falls back to the factory style.
                        _activeId = Store.ReadActiveId() ?? "factory-standard";
                        _activeLoaded = true;
                    }
                    return _activeId ?? "factory-standard";
                }
            }
        }

        /// <summary>
        /// Null or empty selects the factory style. The id is persisted inside the lock, and the
        /// change is announced after the lock is released.
        /// </summary>
        public static void SetActiveStyle(string id)
        {
            lock (Gate)
            {
                _activeId = string.IsNullOrEmpty(id) ? "factory-standard" : id;
                _activeLoaded = true;
                Store.WriteActiveId(_activeId);
            }
            OnActiveStyleChanged();
        }

        /// <summary>
        /// Saving a style that is not active triggers nothing.
        /// </summary>
        public static void NotifyStyleSaved(string id)
        {
            if (string.Equals(id, ActiveStyleId, StringComparison.Ordinal))
                OnActiveStyleChanged();
        }

        /// <summary>
        /// The PRO state decides whether the user style or the factory style applies; when the key
        /// that would now apply differs from the one last handed to the map (day or night), the
        /// change is announced so the map is rebuilt with the right style.
        /// </summary>
        public static void NotifyProStateChanged()
        {
            string lastDay, lastNight;
            lock (Gate)
            {
                lastDay = LastAppliedKeys[0] ?? "";
                lastNight = LastAppliedKeys[1] ?? "";
            }
            // Only compares with the recorded keys; they are updated when the map next calls
            // GetActiveStyleJson. A never-applied slot reads as "", the same as the factory style.
            ResolveActiveStyleJson(false, out var dayKey);
            ResolveActiveStyleJson(true, out var nightKey);
            if (!string.Equals(dayKey, lastDay, StringComparison.Ordinal)
                || !string.Equals(nightKey, lastNight, StringComparison.Ordinal))
                OnActiveStyleChanged();
        }

        /// <summary>
        /// The next ActiveStyleId read goes back to the store.
        /// </summary>
        public static void ResetCache()
        {
            lock (Gate)
            {
                _activeLoaded = false;
                _activeId = null;
                LastAppliedKeys[0] = null;
                LastAppliedKeys[1] = null;
            }
        }

        /// <summary>
        /// Reloads all styles on each call and returns the first match by id.
        /// </summary>
        public static StyleDefinition FindStyle(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return LoadAll().FirstOrDefault(s => s.Id == id);
        }

        // Liefert das Stil-JSON des aktiven Benutzerstils oder null fuer den Werksstil.
        private static string ResolveActiveStyleJson(bool night, out string key)
        {
            key = "";
            try
            {
                // A user style applies only with valid PRO and a non-factory id. A missing style
                // or any exception falls back to the factory style with an empty key.
                if (IsProValid)
                {
                    var id = ActiveStyleId;
                    if (!string.Equals(id, "factory-standard", StringComparison.Ordinal))
                    {
                        var style = FindStyle(id);
                        if (style != null)
                        {
                            var json = OfflineStyleComposer.Compose(style.GetVariant(night));
                            key = OfflineStyleComposer.ComputeKey(json);
                            return json;
                        }
                        DebugLog.Write("OfflineMapStyleService: Kartenstil '" + id + "' nicht gefunden - Werksstil.");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"OfflineMapStyleService.GetActiveStyleJson: {ex} - Werksstil.");
                key = "";
            }
            return null;
        }

        /// <summary>
        /// Stil-JSON des aktiven Benutzerstils fuer Tag oder Nacht (null = Werksstil aus dem Asset) und
        /// sein Schluessel fuer den Cache-Ordner (leer beim Werksstil).
        /// </summary>
        public static string GetActiveStyleJson(bool night, out string key)
        {
            // Records the key actually handed to the map for later comparison in
            // NotifyProStateChanged.
            var json = ResolveActiveStyleJson(night, out key);
            lock (Gate)
                LastAppliedKeys[night ? 1 : 0] = key;
            return json;
        }

        public static string FactoryJson(bool night)
        {
            var overrideFunc = FactoryJsonOverrideForTests;
            if (overrideFunc != null) return overrideFunc(night);
            return PmTilesVectorTileSource.GetStyleJson(night ? OfflineMapStyle.NightStyleAsset : OfflineMapStyle.DayStyleAsset);
        }

        public static string ComposeFor(StyleDefinition style, bool night)
        {
            // Unlike ResolveActiveStyleJson, this does not check PRO; it composes any non-standard
            // style it is given.
            if (style == null || style.IsStandard) return FactoryJson(night);
            return OfflineStyleComposer.Compose(style.GetVariant(night));
        }

        /// <summary>
        /// e.g. ("offlinevector13", "abc", true) gives "offlinevector13-sabc-night"; an empty key
        /// leaves the base folder unchanged.
        /// </summary>
        public static string CacheFolderName(string baseFolder, string key, bool night)
        {
            if (string.IsNullOrEmpty(key)) return baseFolder;
            return $"{baseFolder}-s{key}-{(night ? "night" : "day")}";
        }

        /// <summary>
        /// Deletes only subfolders whose name carries a style key not in keepKeys; other folders
        /// are left alone. Failed deletions are logged and skipped, and the count of deleted
        /// folders is returned.
        /// </summary>
        public static int PurgeStaleCaches(string cacheRoot, ICollection<string> keepKeys)
        {
            var deleted = 0;
            if (string.IsNullOrEmpty(cacheRoot) || !Directory.Exists(cacheRoot)) return 0;

            foreach (var dir in Directory.GetDirectories(cacheRoot))
            {
                var match = StyleFolderPattern.Match(Path.GetFileName(dir) ?? "");
                if (!match.Success || keepKeys.Contains(match.Groups[1].Value)) continue;
                try
                {
                    Directory.Delete(dir, true);
                    deleted++;
                }
                catch (Exception ex)
                {
                    DebugLog.Write("OfflineMapStyleService: " + dir + " nicht loeschbar: " + ex.Message);
                }
            }
            return deleted;
        }

        public static string TileCacheRoot =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorsaTia-Mac", "TileCache");

        private static void OnActiveStyleChanged()
        {
            try
            {
                ResolveActiveStyleJson(false, out var dayKey);
                ResolveActiveStyleJson(true, out var nightKey);
                // Keeps the non-empty current day and night keys. The purge runs on the thread
                // pool without being awaited and is skipped when the folder is overridden for
                // tests.
                var keep = new HashSet<string>(new[] { dayKey, nightKey }.Where(k => !string.IsNullOrEmpty(k)));
                if (FolderOverrideForTests == null)
                {
                    var root = TileCacheRoot;
                    Task.Run(() => PurgeStaleCaches(root, keep));
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"OfflineMapStyleService.OnActiveStyleChanged: {ex}");
            }
            // The event is raised even if resolving the keys or starting the purge failed.
            RaiseActiveStyleChanged();
        }

        private static void RaiseActiveStyleChanged()
        {
            try
            {
                // The sender is null since the class is static; exceptions from handlers are
                // logged and not passed on.
                ActiveStyleChanged?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"OfflineMapStyleService.ActiveStyleChanged: {ex}");
            }
        }
    }
}
