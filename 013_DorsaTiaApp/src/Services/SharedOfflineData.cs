/*
 * Finds offline map data left by the other known apps on this machine, offers it at most once per
 * process, and takes it over into this app's own offline location. OfferAsync resolves the own
 * location from settings, runs FindCandidates on a worker thread and filters the results against
 * the declined list, then shows a dialog whose adopt callback runs AdoptAsync. AdoptAsync builds a
 * plan with PlanAdoption, executes it on a worker thread, and then updates settings and the JSON
 * location record. Split-layout sources are hard-linked or copied into the own folders, while a
 * flat-layout source becomes the new working folder. The same location record this class writes
 * for itself is what FindCandidates reads from the other apps' data folders; the static session
 * flag and the AppId handed to the catalogs are shared process-wide.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using DorsaTia.Common;
using DorsaTia.Common.Downloads;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Services;
using DorsaTia.Elevation;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Services;

public static class SharedOfflineData
{
    // ── Bekanntmachung ──────────────────────────────────────────────────────
    public const string AppId = "TD-MAC";
    public const string ProductName = "DorsaTia";
    /// <summary>
    /// File name of the location record: WriteLocation writes it into this app's data root, and
    /// FindCandidates reads it from each other app's DataRoot.
    /// </summary>
    public const string LocationFileName = "offline-location.json";

    // ── Einstellungen ───────────────────────────────────────────────────────
    public const string DeclinedSettingKey = "SharedOfflineDeclinedFolders";
    /// <summary>
    /// ResolveOwn reads this setting: "flat" in any letter case selects the flat layout, and any
    /// other value, including empty, selects split.
    /// </summary>
    public const string LayoutSettingKey = "OfflineMapsLayout";
    public const string FlatLayoutValue = "flat";

    /// <summary>
    /// Folder names that are not regions. Their files count toward a candidate's bytes but never
    /// into RegionIds, so a source whose only missing files sit under these names is not offered.
    /// </summary>
    private static readonly string[] Extras = { "world", "curvy", "hillshade", "hillshade-detail", "elevation" };
    /// <summary>
    /// Only these two file names are looked at in each region folder. Any other file in a region
    /// folder is ignored by the scan and by the plan.
    /// </summary>
    private static readonly string[] PackFileNames = { "map.pmtiles", "tiles.tar" };

    /// <summary>
    /// Link and Copy apply to split-layout sources (same volume root or not). SwitchFolder applies
    /// to flat-layout sources, whose folder becomes the working folder.
    /// </summary>
    public enum AdoptionKind { Link, Copy, SwitchFolder }

    /// <summary>Wie ein Fund per Einmal-Wahl hinübergenommen wird. Flaches Offline-Format wird niemals gelinkt.</summary>
    public static AdoptionKind KindOf(Candidate candidate, OwnOfflineLocation own, bool caseInsensitive)
    {
        // PlanAdoption makes the same decision on IsSplitLayout, so this kind matches what
        // AdoptAsync will actually do.
        if (!candidate.IsSplitLayout) return AdoptionKind.SwitchFolder;
        // Example: candidate root "D:\maps" and own base "C:\data" have different roots, which
        // gives Copy, and ExtraSpaceBytes then charges the candidate's TotalBytes.
        return SameVolume(candidate.OfflineRoot, own.BaseFolder, caseInsensitive) ? AdoptionKind.Link : AdoptionKind.Copy;
    }

    /// <summary>Gleicher Datenträger? Sonst: keine Hardlinks. Verglichen wird nur die Wurzel der Pfade.</summary>
    public static bool SameVolume(string a, string b, bool caseInsensitive)
    {
        try
        {
            // Only the path roots are compared: "C:\a\b" and "c:\x" both give a drive root and are
            // equal when the comparison ignores case.
            var ra = Path.GetPathRoot(Path.GetFullPath(a)) ?? "";
            var rb = Path.GetPathRoot(Path.GetFullPath(b)) ?? "";
            // Any exception while resolving either path, such as invalid characters, ends in the
            // catch and returns false, so KindOf falls back to Copy.
            return string.Equals(ra, rb, caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
        catch { return false; }
    }

    /// <summary>Zusatzplatz, den die Wahl frisst: nur beim Kopieren.</summary>
    public static long ExtraSpaceBytes(Candidate candidate, AdoptionKind kind) =>
        kind == AdoptionKind.Copy ? candidate.TotalBytes : 0;

    /// <summary>Findungsfilter: Ordner ohne Regionen bieten nichts, abgelehnte Ordner werden nicht mehr angeboten.</summary>
    public static IReadOnlyList<Candidate> OfferableCandidates(IEnumerable<Candidate> found, string declined, bool caseInsensitive) =>
        found.Where(c => c.RegionIds.Count > 0 && c.TotalBytes >= 0)
             .Where(c => !IsDeclined(declined, c.OfflineRoot, caseInsensitive)).ToList();

    /// <summary>Index des größten Fundes (-1: leere Liste).</summary>
    public static int PreselectIndex(IReadOnlyList<Candidate> candidates)
    {
        // Ties keep the earlier index because the comparison is strict. Example: sizes [5, 9, 9]
        // give 1, and an empty list never enters the loop and returns -1.
        var best = -1;
        for (var i = 0; i < candidates.Count; i++)
            if (best < 0 || candidates[i].TotalBytes > candidates[best].TotalBytes) best = i;
        return best;
    }

    // ── Bekannte Anwendungen ────────────────────────────────────────────────

    public static IReadOnlyList<OfflineAppLocation> KnownApps(OfflinePlatformFolders f) => new[]
    {
        // Die Windows-Apps: Daten im Dokumente-Ordner, Karten unter Offline Maps.
        new OfflineAppLocation("TD8-WPF", "DorsaTia 8 (Windows)",
            Path.Combine(f.Documents, "Dorsatia"),
            Path.Combine(f.Documents, "Dorsatia", "Offline Maps"),
            SplitLayout: false,
            DefaultElevationFile: Path.Combine(f.Documents, "Dorsatia", "ElevationData", "ETOPO1_Ice_g_geotiff.tif")),
        new OfflineAppLocation("GSR-WPF", "CalleLin (Windows)",
            Path.Combine(f.Documents, "CalleLin"),
            Path.Combine(f.Documents, "CalleLin", "Offline Maps"),
            SplitLayout: false,
            DefaultElevationFile: Path.Combine(f.Documents, "CalleLin", "ElevationData", "ETOPO1_Ice_g_geotiff.tif")),
        new OfflineAppLocation(AppId, "DorsaTia (Avalonia)",
            Path.Combine(f.AppData, "DorsaTia-Mac"),
            Path.Combine(f.AppData, "DorsaTia-Mac"),
            SplitLayout: true,
            DefaultElevationFile: Path.Combine(f.Documents, "Dorsatia", "ElevationData", "ETOPO1_Ice_g_geotiff.tif")),
        new OfflineAppLocation("GSR-MAC", "CalleLin (Avalonia)",
            Path.Combine(f.AppData, "CalleLin"),
            Path.Combine(f.AppData, "CalleLin"),
            SplitLayout: true,
            DefaultElevationFile: Path.Combine(f.Documents, "CalleLin", "ElevationData", "ETOPO1_Ice_g_geotiff.tif")),
    };

    /// <summary>
    /// First throws if no entry carries AppId; KnownApps contains exactly one such entry, so this
    /// returns this app's own defaults.
    /// </summary>
    public static OfflineAppLocation Own(OfflinePlatformFolders f) => KnownApps(f).First(a => a.AppId == AppId);

    /// <summary>Aus Einstellung und Layout den eigenen Ort ableiten. "flat" gilt nicht, wenn der Ordner der App-Datenordner ist.</summary>
    public static OwnOfflineLocation ResolveOwn(string configuredFolder, string layout, string appDataFolder, string elevationFile)
    {
        var baseFolder = OfflineMapsFolder.ResolveBase(configuredFolder, appDataFolder);
        // Flat needs both the "flat" value and a base folder that differs from the app-data
        // folder. That path check ignores case on every platform, so a configured base equal to
        // app data stays split even when "flat" is set.
        var flat = string.Equals(layout, FlatLayoutValue, StringComparison.OrdinalIgnoreCase) && !SamePath(baseFolder, appDataFolder, true);
        return new OwnOfflineLocation(baseFolder, flat, elevationFile);
    }

    /// <summary>
    /// Missing settings read as empty strings. The elevation path comes from the shared elevation
    /// configuration, not from settings.
    /// </summary>
    public static OwnOfflineLocation ResolveOwn(ISettingsService settings, string appDataFolder) => ResolveOwn(
        settings.Get<string>("OfflineMapsFolder", ""),
        settings.Get<string>(LayoutSettingKey, ""),
        appDataFolder,
        ElevationDataConfiguration.ElevationDataFilePath);

    private static string Normalize(string path)
    {
        // Makes the path absolute and drops a trailing separator, so "/x/y/" and "/x/y" compare
        // equal. If resolving throws, the raw text is used instead, and null becomes empty.
        try { return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path ?? string.Empty)); }
        catch { return path ?? string.Empty; }
    }

    /// <summary>
    /// A purely textual comparison of the normalized paths; the flag only chooses between ordinal
    /// and ordinal-ignore-case.
    /// </summary>
    public static bool SamePath(string a, string b, bool caseInsensitive) =>
        string.Equals(Normalize(a), Normalize(b), caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    /// <summary>
    /// Uses the configured legacy and current elevation paths.
    /// </summary>
    public static LinkResult? MigrateElevationData() =>
        MigrateElevationData(ElevationDataConfiguration.LegacyElevationDataFilePath, ElevationDataConfiguration.ElevationDataFilePath);

    /// <summary>Höhendaten vom alten Ort übernehmen, wenn am eigenen Ort noch keine liegen.</summary>
    public static LinkResult? MigrateElevationData(string legacyFile, string ownFile)
    {
        try
        {
            // Returns null without touching anything when an own file already exists, the legacy
            // file is missing, or both names denote the same path. A null return therefore covers
            // both "nothing to do" and "failed".
            if (File.Exists(ownFile) || !File.Exists(legacyFile) || SamePath(legacyFile, ownFile, true))
                return null;
            // FileLinker decides between hard link and copy; the LinkResult it returns is logged
            // and passed back to the caller.
            var result = FileLinker.LinkOrCopy(legacyFile, ownFile, null, default, true);
            DebugLog.Write($"[SharedOffline] Höhendaten übernommen ({result}): {legacyFile} → {ownFile}");
            return result;
        }
        catch (Exception ex)
        {
            // Any failure is only logged, so this method never throws.
            DebugLog.Write("[SharedOffline] Höhendaten nicht übernehmbar: " + ex.Message);
            return null;
        }
    }

    /// <summary>Eigene Kennung setzen und die Bekanntmachung schreiben. Einmal beim Anwendungsstart.</summary>
    public static void Initialize(OwnOfflineLocation own, string dataRoot)
    {
        // These are static members set on the types themselves, so every user of the catalogs and
        // the download lock in this process sees this app's id.
        DisplayMapCatalog.AppId = AppId;
        ValhallaTileCatalog.AppId = AppId;
        OfflineDownloadLock.AppId = AppId;
        // The location record is written last, after the ids are set.
        WriteLocation(own, dataRoot);
    }

    /// <summary>Bekanntmachung schreiben: offline-location.json im Datenordner mit Ort und Layout. Erst in eine eigene Datei, dann verschieben.</summary>
    public static void WriteLocation(OwnOfflineLocation own, string dataRoot)
    {
        try
        {
            // Layout is written as "flat" or "split". FindCandidates treats only "split" (any
            // case) as split, so the exact value matters to readers. Schema is always 1 here and
            // is not checked on reading.
            var location = new LocationRecord
            {
                Schema = 1,
                App = AppId,
                Layout = own.Flat ? FlatLayoutValue : "split",
                OfflineRoot = own.BaseFolder,
                ElevationFile = own.ElevationFile,
                UpdatedUtc = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            };
            // The data root may not exist yet, and the temporary file is written into it.
            Directory.CreateDirectory(dataRoot);
            var path = Path.Combine(dataRoot, LocationFileName);
            // Temp-Name mit Prozess-Kennung, damit parallele Prozesse sich nicht in die Quere kommen.
            var attemptFile = path + "." + Environment.ProcessId.ToString(CultureInfo.InvariantCulture) + ".tmp";
            // Indented JSON written as UTF-8 without a byte-order mark. The temp file is fully
            // written before the move, so readers see either the previous record or the complete
            // new one.
            var json = JsonSerializer.Serialize(location, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(attemptFile, json, new UTF8Encoding(false));
            // If the move fails, the temp file is removed and the failure is only logged; the
            // caller is never told.
            if (!SafeFileMove.TryMove(attemptFile, path, true, out var error))
            {
                try { File.Delete(attemptFile); } catch { }
                DebugLog.Write("[SharedOffline] Bekanntmachung nicht schreibbar: " + error);
            }
        }
        catch (Exception ex)
        {
            // Any other exception, such as a denied directory or write, is only logged, so
            // WriteLocation never throws.
            DebugLog.Write("[SharedOffline] Bekanntmachung nicht schreibbar: " + ex.Message);
        }
    }

    /// <summary>
    /// JSON shape of the location record. The lowercase property names are fixed by the attributes,
    /// and FindCandidates deserializes other apps' records with this same class.
    /// </summary>
    private sealed class LocationRecord
    {
        [System.Text.Json.Serialization.JsonPropertyName("schema")]
        public int Schema { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("app")]
        public string? App { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("layout")]
        public string? Layout { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("offlineRoot")]
        public string? OfflineRoot { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("elevationFile")]
        public string? ElevationFile { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("updatedUtc")]
        public string? UpdatedUtc { get; set; }
    }

    /// <summary>Ein Fund mit allem, was das Angebot zeigt.</summary>
    public sealed class Candidate
    {
        public string AppId { get; init; } = "";
        public string DisplayName { get; init; } = "";
        public string OfflineRoot { get; init; } = "";
        /// <summary>
        /// Drives both KindOf and PlanAdoption: true means files are linked or copied in, false
        /// means the working folder is switched.
        /// </summary>
        public bool IsSplitLayout { get; init; }
        /// <summary>
        /// Set only if the elevation file existed at scan time; otherwise null, and then
        /// PlanAdoption adds no elevation link.
        /// </summary>
        public string? ElevationFile { get; init; }
        /// <summary>Fehlende Regionen – die Namen der Regionsordner.</summary>
        public List<string> RegionIds { get; } = [];
        /// <summary>Bytes der fehlenden Dateien.</summary>
        public long TotalBytes { get; set; }
        /// <summary>Alle Regionsordner der Quelle.</summary>
        public List<string> AllEntryIds { get; } = [];
        /// <summary>Bytes aller Dateien der Quelle.</summary>
        public long AllBytes { get; set; }
        /// <summary>Zeitstempel des Fundes: aus der Bekanntmachung, sonst vom Ordner.</summary>
        public DateTime? FoundUtc { get; set; }
    }

    /// <summary>
    /// The byte counts cover only plan Links, while the file counts cover Links plus OwnCarryOver.
    /// </summary>
    public readonly record struct LinkProgress(long DoneBytes, long TotalBytes, int DoneFiles, int TotalFiles);

    /// <summary>
    /// NewOwn equals the current own location unless SwitchesFolder is true. Links go from the
    /// source (and its elevation file) into the own folders; OwnCarryOver moves this app's existing
    /// files into the new folder when switching.
    /// </summary>
    public sealed record AdoptionPlan(
        OwnOfflineLocation NewOwn,
        bool SwitchesFolder,
        IReadOnlyList<(string Source, string Target)> Links,
        IReadOnlyList<(string Source, string Target)> OwnCarryOver);

    /// <summary>Ergebnis des Übernehmens: Hardlinks/Kopien/übersprungen, Fehler oder Abbruch, und ob der Arbeitsordner gewechselt hat.</summary>
    public sealed record AdoptionResult(
        int Linked,
        int Copied,
        int Skipped,
        string? Error,
        bool Cancelled,
        bool SwitchedFolder,
        string TargetFolder);

    /// <summary>Fortschritt synchron im aufrufenden Thread melden statt über den Synchronisationskontext.</summary>
    private sealed class SynchronousProgress<T>(Action<T> handler) : IProgress<T>
    {
        /// <summary>
        /// Calls the handler at once on the reporting thread. Progress&lt;T&gt; instead posts to
        /// the captured context, and then the handler could run after doneFiles in
        /// ExecuteLinksWithFiles had already moved on.
        /// </summary>
        public void Report(T value) => handler(value);
    }

    // ── Suche ───────────────────────────────────────────────────────────────

    public static IReadOnlyList<Candidate> FindCandidates(OwnOfflineLocation own, OfflinePlatformFolders f)
    {
        // Each known app except this one is checked; an exception for one app is logged and only
        // skips that app.
        var result = new List<Candidate>();
        foreach (var app in KnownApps(f).Where(a => a.AppId != AppId))
        {
            try
            {
                // Starts from the app's built-in defaults. A location record with a non-blank
                // offlineRoot overrides root, layout, elevation file and time stamp.
                var root = app.DefaultOfflineRoot;
                var split = app.SplitLayout;
                var elevation = app.DefaultElevationFile;
                DateTime? foundUtc = null;
                var breadcrumb = Path.Combine(app.DataRoot, LocationFileName);
                if (File.Exists(breadcrumb))
                {
                    // Malformed JSON throws here and drops this app through the catch below.
                    var loaded = JsonSerializer.Deserialize<LocationRecord>(File.ReadAllText(breadcrumb));
                    if (loaded != null && !string.IsNullOrWhiteSpace(loaded.OfflineRoot))
                    {
                        root = loaded.OfflineRoot!;
                        // Any layout other than "split", including a missing value, counts as
                        // flat, even for apps whose default is split.
                        split = string.Equals(loaded.Layout, "split", StringComparison.OrdinalIgnoreCase);
                        if (!string.IsNullOrWhiteSpace(loaded.ElevationFile))
                            elevation = loaded.ElevationFile!;
                        // AssumeUniversal with AdjustToUniversal gives a UTC DateTime from a
                        // string like the one WriteLocation produces. If parsing fails, the
                        // folder's last write time is used below.
                        if (DateTime.TryParse(loaded.UpdatedUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var updated))
                            foundUtc = updated;
                    }
                }
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                    continue;
                // A root equal to the own base folder or the own display root is skipped, so this
                // app never offers its own data.
                if (SamePath(root, own.BaseFolder, f.CaseInsensitivePaths) || SamePath(root, own.DisplayRoot, f.CaseInsensitivePaths))
                    continue; // Eigene Ordner zählen nicht
                var candidate = new Candidate
                {
                    AppId = app.AppId,
                    DisplayName = app.DisplayName,
                    OfflineRoot = root,
                    IsSplitLayout = split,
                    ElevationFile = File.Exists(elevation) ? elevation : null,
                    FoundUtc = foundUtc ?? SafeWriteTimeUtc(root),
                };
                // Example: world/map.pmtiles (100 bytes) and xx/tiles.tar (50 bytes), both missing
                // in the own location, give RegionIds [xx] and TotalBytes 150. If only the world
                // file were missing, RegionIds would stay empty and the candidate would be
                // dropped.
                foreach (var file in RegionFiles(root, split))
                {
                    // The region id is the name of the folder that holds the pack file.
                    var id = Path.GetFileName(Path.GetDirectoryName(file)) ?? "";
                    candidate.AllBytes += SafeLength(file);
                    if (!candidate.AllEntryIds.Contains(id, StringComparer.OrdinalIgnoreCase)) candidate.AllEntryIds.Add(id);
                    // TargetFor gives where this file would lie in the own location; files already
                    // present count toward AllBytes and AllEntryIds but not toward the offer.
                    if (File.Exists(own.TargetFor(id, Path.GetFileName(file)))) continue; // Schon da – nicht anbieten.
                    if (!Extras.Contains(id, StringComparer.OrdinalIgnoreCase) && !candidate.RegionIds.Contains(id, StringComparer.OrdinalIgnoreCase))
                        candidate.RegionIds.Add(id);
                    candidate.TotalBytes += new FileInfo(file).Length;
                }
                if (candidate.RegionIds.Count > 0)
                    result.Add(candidate);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[SharedOffline] Daten von {app.AppId} nicht lesbar: {ex.Message}");
            }
        }
        // Split-layout sources come first because they can be linked; within each group, the
        // larger missing byte count comes first.
        return result.OrderByDescending(c => c.IsSplitLayout).ThenByDescending(c => c.TotalBytes).ToList();
    }

    /// <summary>Alle Pack-Dateien mit Inhalt: split: unter displaymaps und valhalla; flach: direkt unter dem Ordner.</summary>
    public static IEnumerable<string> RegionFiles(string root, bool split)
    {
        // Split layout holds display tiles under displaymaps and routing packs under valhalla, and
        // flat layout holds region folders directly under the root. Only one folder level below
        // each sub-root is searched.
        string[] subRoots = split
            ? new[] { Path.Combine(root, "displaymaps"), Path.Combine(root, "valhalla") }
            : new[] { root };
        // This is a lazy iterator, so a failing GetDirectories throws while the caller enumerates;
        // in FindCandidates that lands in the per-app catch.
        foreach (var sub in subRoots.Where(Directory.Exists))
            foreach (var regionDir in Directory.GetDirectories(sub))
                foreach (var name in PackFileNames)
                {
                    var file = Path.Combine(regionDir, name);
                    FileInfo info;
                    // If FileInfo cannot be built, for example because of an invalid path, that
                    // file is skipped.
                    try { info = new FileInfo(file); } catch { continue; }
                    // Missing and zero-length files are left out, so empty pack files never count
                    // as regions.
                    if (info.Exists && info.Length > 0) yield return file;
                }
    }

    /// <summary>
    /// The declined list is a '|' separated string, and a null list counts as empty. Each entry is
    /// compared with SamePath, so a trailing separator or a relative spelling still matches.
    /// </summary>
    public static bool IsDeclined(string declinedList, string folder, bool caseInsensitive) =>
        (declinedList ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).Any(f => SamePath(f, folder, caseInsensitive));

    /// <summary>
    /// Duplicates are not checked. Example: "" plus "/a" gives "/a", and "/a" plus "/b" gives
    /// "/a|/b".
    /// </summary>
    public static string AddDeclined(string declinedList, string folder) =>
        string.IsNullOrEmpty(declinedList) ? folder : declinedList + "|" + folder;

    /// <summary>Nur planen: welche Dateien übergehen und ob der Arbeitsordner wechselt. OwnCarryOver: eigene Dateien, die in den neuen Ordner mitgehen.</summary>
    public static AdoptionPlan PlanAdoption(Candidate candidate, OwnOfflineLocation own)
    {
        var links = new List<(string Source, string Target)>();
        var carryOver = new List<(string Source, string Target)>();
        var newOwn = own;
        var switches = false;
        // Split source: every source pack file whose target in the own location does not exist yet
        // becomes a link entry. The own folder stays the same.
        if (candidate.IsSplitLayout)
        {
            foreach (var file in RegionFiles(candidate.OfflineRoot, split: true))
            {
                var id = Path.GetFileName(Path.GetDirectoryName(file)) ?? "";
                var target = own.TargetFor(id, Path.GetFileName(file));
                if (!File.Exists(target)) links.Add((file, target));
            }
        }
        else
        {
            // Flat source: the candidate folder becomes the new flat location, keeping the current
            // elevation file path. The own pack files are listed for carrying over, read in the
            // current layout (split unless own is flat).
            newOwn = new OwnOfflineLocation(candidate.OfflineRoot, true, own.ElevationFile);
            switches = true;
            foreach (var file in RegionFiles(own.BaseFolder, split: !own.Flat))
            {
                var id = Path.GetFileName(Path.GetDirectoryName(file)) ?? "";
                var target = newOwn.TargetFor(id, Path.GetFileName(file));
                if (!File.Exists(target)) carryOver.Add((file, target));
            }
        }
        // Both branches add the elevation file to Links, aimed at the own elevation path, and only
        // when no file lies there yet.
        if (!string.IsNullOrEmpty(candidate.ElevationFile) && !File.Exists(own.ElevationFile))
            links.Add((candidate.ElevationFile!, own.ElevationFile));
        return new AdoptionPlan(newOwn, switches, links, carryOver);
    }

    /// <summary>Plan ausführen: verlinken, wo es geht, sonst kopieren. Löscht nichts; vorhandene Ziele zählen als übersprungen.</summary>
    /// <param name="progress">Fortschritt in Bytes (absolut, ab null)</param>
    public static (int Linked, int Copied, int Skipped) ExecuteLinks(AdoptionPlan plan,
        IProgress<(long Done, long Total)>? progress, CancellationToken ct)
    {
        var hardLinks = 0;
        var copies = 0;
        var skipped = 0;
        // Total bytes cover Links only; carry-over files add nothing to the byte progress. Sources
        // that cannot be read count as 0.
        var total = plan.Links.Sum(l => SafeLength(l.Source));
        long doneBytes = 0;
        foreach (var (source, target) in plan.Links)
        {
            // Cancellation is checked between files, and the token is also passed into LinkOrCopy.
            // The OperationCanceledException reaches the caller.
            ct.ThrowIfCancellationRequested();
            // Each file's partial progress is offset by the bytes before it. Example: files of 100
            // and 50 bytes; 20 bytes into the second file, the report is (120, 150).
            var before = doneBytes;
            var linkResult = FileLinker.LinkOrCopy(source, target, p => progress?.Report((before + p, total)), ct, true);
            if (linkResult == LinkResult.HardLinked) hardLinks++;
            else if (linkResult == LinkResult.Copied) copies++;
            else skipped++;
            // Progress advances by the source length whatever LinkOrCopy returned, so skipped
            // files still bring the total to its end.
            doneBytes = before + SafeLength(source);
            progress?.Report((doneBytes, total));
        }
        // Eigene Dateien in den neuen Ordner hardlinken.
        foreach (var (source, target) in plan.OwnCarryOver)
        {
            ct.ThrowIfCancellationRequested();
            // An existing target counts as skipped and is never replaced.
            if (File.Exists(target)) { skipped++; continue; }
            // A failed directory creation is ignored here; the hard link below then fails and is
            // logged.
            try { Directory.CreateDirectory(Path.GetDirectoryName(target)!); } catch { }
            // Carry-over uses hard links only, with no copy fallback, and a failure counts as
            // skipped.
            if (FileLinker.TryCreateHardLink(source, target, out var detail))
                hardLinks++;
            else
            {
                skipped++;
                DebugLog.Write($"[SharedOffline] Eigene Datei nicht mitgenommen (kein Hardlink möglich: {detail}): {source}");
            }
        }
        return (hardLinks, copies, skipped);
    }

    private static long SafeLength(string file)
    {
        // Returns 0 when the file is missing or unreadable, so such files add nothing to byte
        // totals.
        try { return new FileInfo(file).Length; } catch { return 0; }
    }

    private static DateTime? SafeWriteTimeUtc(string folder)
    {
        // Null on failure, which leaves the candidate's FoundUtc empty.
        try { return Directory.GetLastWriteTimeUtc(folder); } catch { return null; }
    }

    /// <summary>Wie ExecuteLinks, zählt dazu die abgeschlossenen Dateien.</summary>
    public static (int Linked, int Copied, int Skipped) ExecuteLinksWithFiles(
        AdoptionPlan plan, IProgress<LinkProgress>? progress, CancellationToken ct)
    {
        // Same steps and counts as ExecuteLinks; in addition, each report carries how many files
        // of Links plus OwnCarryOver are finished.
        var totalFiles = plan.Links.Count + plan.OwnCarryOver.Count;
        var doneFiles = 0;
        var totalBytes = plan.Links.Sum(l => SafeLength(l.Source));
        // The lambda captures doneFiles itself, and the synchronous reporter runs it at once, so
        // each report shows the file count at the moment of reporting.
        var inner = new SynchronousProgress<(long Done, long Total)>(t =>
            progress?.Report(new LinkProgress(t.Done, t.Total, doneFiles, totalFiles)));
        var hardLinks = 0;
        var copies = 0;
        var skipped = 0;
        long doneBytes = 0;
        foreach (var (source, target) in plan.Links)
        {
            ct.ThrowIfCancellationRequested();
            var before = doneBytes;
            var linkResult = FileLinker.LinkOrCopy(source, target, p => inner.Report((before + p, totalBytes)), ct, true);
            if (linkResult == LinkResult.HardLinked) hardLinks++;
            else if (linkResult == LinkResult.Copied) copies++;
            else skipped++;
            doneBytes = before + SafeLength(source);
            // The count rises before the closing report, so the last report for a file already
            // includes it.
            doneFiles++;
            inner.Report((doneBytes, totalBytes));
        }
        foreach (var (source, target) in plan.OwnCarryOver)
        {
            ct.ThrowIfCancellationRequested();
            // Counted first so that every path through the loop, including the skip, reports this
            // file as finished. Bytes stay where the Links loop left them.
            doneFiles++;
            if (File.Exists(target)) { skipped++; inner.Report((doneBytes, totalBytes)); continue; }
            try { Directory.CreateDirectory(Path.GetDirectoryName(target)!); } catch { }
            if (FileLinker.TryCreateHardLink(source, target, out var detail)) hardLinks++;
            else
            {
                skipped++;
                DebugLog.Write($"[SharedOffline] Eigene Datei nicht mitgenommen (kein Hardlink möglich: {detail}): {source}");
            }
            inner.Report((doneBytes, totalBytes));
        }
        return (hardLinks, copies, skipped);
    }

    /// <summary>Übernehmen der gewählten Quelle. Bei flacher Quelle werden Einstellung und Bekanntmachung auf deren Ordner umgestellt und die aktive Region mitgenommen.</summary>
    public static async Task<AdoptionResult> AdoptAsync(
        ISettingsService settings, string appData, OwnOfflineLocation own, Candidate candidate,
        IProgress<LinkProgress>? progress, CancellationToken ct)
    {
        // The plan is built on the calling thread; only its execution moves to a worker thread.
        var plan = PlanAdoption(candidate, own);
        var result = (Linked: 0, Copied: 0, Skipped: 0);
        string? error = null;
        var cancelled = false;
        // With nothing to link or carry over, no worker thread starts and the counts stay at zero.
        if (plan.Links.Count + plan.OwnCarryOver.Count > 0)
        {
            try
            {
                // File work runs on the thread pool. ConfigureAwait(true) returns to the calling
                // context, so the settings and the location record below are written there.
                result = await Task.Run(() => ExecuteLinksWithFiles(plan, progress, ct)).ConfigureAwait(true);
            }
            catch (OperationCanceledException) { cancelled = true; }
            catch (Exception ex)
            {
                error = ex.Message;
                DebugLog.Write($"[SharedOffline] Verknüpfen fehlgeschlagen: {ex}");
            }
        }
        DebugLog.Write($"[SharedOffline] Daten von {candidate.AppId} ({candidate.OfflineRoot}): {result.Linked} Hardlinks, {result.Copied} Kopien, {result.Skipped} übersprungen{(cancelled ? ", abgebrochen" : "")}{(error != null ? ", Fehler: " + error : "")}");
        // A cancelled run returns the partial counts and changes no settings, no folder and no
        // location record.
        if (cancelled)
            return new AdoptionResult(result.Linked, result.Copied, result.Skipped, null, true, false, candidate.OfflineRoot);
        if (error != null && !plan.SwitchesFolder)
            return new AdoptionResult(result.Linked, result.Copied, result.Skipped, error, false, false, candidate.OfflineRoot);
        // A folder switch saves the new folder and the flat layout, moves the active-region
        // marker, and rewrites the location record for the new location.
        if (plan.SwitchesFolder)
        {
            settings.Set("OfflineMapsFolder", plan.NewOwn.BaseFolder);
            settings.Set(LayoutSettingKey, FlatLayoutValue);
            settings.Save();
            CarryOverActiveRegion(own, plan.NewOwn);
            WriteLocation(plan.NewOwn, appData);
            return new AdoptionResult(result.Linked, result.Copied, result.Skipped, null, false, true, plan.NewOwn.BaseFolder);
        }
        // Without a switch, the record is rewritten for the unchanged own location, which renews
        // its time stamp.
        WriteLocation(own, appData);
        return new AdoptionResult(result.Linked, result.Copied, result.Skipped, null, false, false, candidate.OfflineRoot);
    }

    // ── Angebot ─────────────────────────────────────────────────────────────

    private static string Tr(string key) => Localization.Loc.Instance[key];

    /// <summary>
    /// Lets tests run OfferAsync again in the same process.
    /// </summary>
    internal static void ResetSessionForTests() => _askedThisSession = false;

    /// <summary>
    /// Static and therefore shared by every window of the process; it is set once and only cleared
    /// by ResetSessionForTests.
    /// </summary>
    private static bool _askedThisSession;

    /// <summary>Das Angebot: höchstens einmal je Sitzung. Sucht im Hintergrund; ohne Funde bleibt alles still.</summary>
    public static async Task<bool> OfferAsync(Avalonia.Controls.Window owner)
    {
        try
        {
            if (_askedThisSession) return false;
            _askedThisSession = true; // Die Sitzung zählt als gefragt, auch wenn unten nichts ankommt.
            // Without the settings or platform service nothing can be resolved, and the offer ends
            // quietly with false.
            var settings = (App.Services?.GetService(typeof(ISettingsService))) as ISettingsService;
            var platform = (App.Services?.GetService(typeof(IPlatformService))) as IPlatformService;
            if (settings == null || platform == null) return false;
            var folders = OfflinePlatformFolders.Current();
            var appData = platform.GetAppDataFolder();
            var own = ResolveOwn(settings, appData);
            var declined = settings.Get<string>(DeclinedSettingKey, "") ?? "";
            // The scan runs on a worker thread; filtering against the declined list happens after
            // resuming on the caller's context.
            var found = OfferableCandidates(
                await Task.Run(() => FindCandidates(own, folders)).ConfigureAwait(true),
                declined, folders.CaseInsensitivePaths);
            // With no offerable source, no dialog is shown.
            if (found.Count == 0) return false;

            var vm = new ViewModels.SharedOfflineViewModel(
                found, own, folders.CaseInsensitivePaths, RegionDisplayName,
                decline: c =>
                {
                    // The current list is read again on each decline, so several declines in one
                    // dialog add up instead of overwriting each other.
                    settings.Set(DeclinedSettingKey, AddDeclined(settings.Get<string>(DeclinedSettingKey, "") ?? "", c.OfflineRoot));
                    settings.Save();
                    DebugLog.Write($"[SharedOffline] {c.OfflineRoot} abgelehnt - wird nicht mehr angeboten.");
                },
                adopt: (c, p, ct) => AdoptAsync(settings, appData, own, c, p, ct));
            await new Views.SharedOfflineWindow(vm).ShowDialog(owner).ConfigureAwait(true);
            // A switched folder always leads to a restart, because the new base folder only takes
            // effect through the saved settings.
            if (vm.RestartRequested || (vm.Result?.SwitchedFolder ?? false))
            {
                Helpers.Neustart.Anwendung("Gemeinsame Offline-Daten");
                return true;
            }
            // True when anything was linked or copied. Dismissing the dialog without adopting
            // leaves Result null and gives false.
            return vm.Result is { } r && (r.Linked + r.Copied > 0 || r.SwitchedFolder);
        }
        catch (Exception ex)
        {
            // Any exception is logged, and the caller sees false.
            DebugLog.Write($"[SharedOffline] OfferAsync fehlgeschlagen: {ex}");
            return false;
        }
    }

    // ── Auflösung ───────────────────────────────────────────────────────────

    private static string RegionDisplayName(string regionId)
    {
        try
        {
            // Looks in the display-map catalog first, then the routing catalog, matching the id
            // case-sensitively. If neither has it, or anything throws, the raw folder name is
            // shown.
            if ((App.Services?.GetService(typeof(DisplayMapCatalog))) is DisplayMapCatalog displayMaps)
            {
                var region = displayMaps.Catalog.FirstOrDefault(r => r.Id == regionId);
                if (region != null)
                    return Helpers.OfflineRegionName.Resolve(region.Names, region.Name, null);
            }
            if ((App.Services?.GetService(typeof(ValhallaTileCatalog))) is ValhallaTileCatalog valhalla)
            {
                var region = valhalla.Catalog.FirstOrDefault(r => r.Id == regionId);
                if (region != null)
                    return Helpers.OfflineRegionName.Resolve(region.Names, region.Name, null);
            }
        }
        catch { }
        return regionId;
    }

    /// <summary>Die aktive Region beim Ordnerwechsel mitnehmen, wenn sie am Ziel vorhanden ist.</summary>
    public static void CarryOverActiveRegion(OwnOfflineLocation from, OwnOfflineLocation to)
    {
        // Reads the marker from the old display root, falling back to the old routing root.
        var region = OfflineActiveMarker.Read(from.DisplayRoot, AppId) ?? OfflineActiveMarker.Read(from.RoutingRoot, AppId);
        if (region == null) return;
        // The marker is written only if the region has a pack file at the new location, and only
        // under the new display root.
        if (File.Exists(to.TargetFor(region, "map.pmtiles")) || File.Exists(to.TargetFor(region, "tiles.tar")))
            OfflineActiveMarker.Write(to.DisplayRoot, AppId, region, null);
    }
}
