/*
 * Manages offline display map packages: which regions exist, downloading them, installing them
 * under a local root folder, tracking the active region and deleting regions. The region list
 * comes from a server index that RefreshCatalogAsync loads. Until such a load yields at least one
 * region, a built-in seed list is used instead. DownloadAsync keeps at most one registered
 * download per region id and hands the work to DownloadCoreAsync. DownloadCoreAsync resumes from a
 * ".part" file and keeps a small ".part.etag" side file so a later resume can spot a changed
 * server package. FinishInstall moves the finished file into place and may mark the region active.
 */
namespace DorsaTia.Core.OfflineMaps
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class DisplayMapCatalog
    {
        public const string DefaultBaseUrl = "https://maps-storage.example/maps";
        public const string MapFileName = "map.pmtiles";

        public const string WorldRegionId = "world";

        /// <summary>
        /// Ids in this list are extra packages rather than selectable countries: InstalledRegionIds
        /// leaves them out, and FinishInstall never makes them active. The comparison ignores case.
        /// </summary>
        public static readonly string[] PseudoRegionIds = new[] { "world", "curvy", "hillshade", "hillshade-detail" };

        public const string CurvyRegionId = "curvy";

        public const string HillshadeRegionId = "hillshade";

        public const string HillshadeDetailRegionId = "hillshade-detail";

        private const string CatalogFile = "map-index.json";
        /// <summary>
        /// Marker file that ReadActiveRegionId and WriteActiveRegionId use directly; FinishInstall
        /// goes through them, while the ActiveRegionId property goes through OfflineActiveMarker
        /// with AppId.
        /// </summary>
        private const string ActiveMarkerFile = "active.txt";
        private readonly HttpClient _http;
        /// <summary>
        /// Volatile because Root may be reassigned from another thread. Methods that build several
        /// paths copy it into a local first, so every path in one operation uses the same root.
        /// </summary>
        private volatile string _root;
        private readonly string _baseUrl;
        /// <summary>
        /// Stays null until RefreshCatalogAsync parses a non-empty index; while it is null, Catalog
        /// falls back to DefaultCatalog().
        /// </summary>
        private IReadOnlyList<DisplayMapRegion> _remoteCatalog;
        /// <summary>
        /// Only ever incremented by CancelInFlightDownloads. Callers can compare CancelGeneration
        /// before and after an operation to tell whether a cancel-all happened in between.
        /// </summary>
        private int _cancelGeneration;

        /// <summary>
        /// Kennung dieses Programms fuer den eigenen Aktiv-Marker (active.&lt;AppId&gt;.txt), wie bei
        /// ValhallaTileCatalog; ohne Kennung gilt der gemeinsame active.txt.
        /// </summary>
        public static string AppId { get; set; }

        public static bool IsPseudoRegion(string id)
        {
            return id != null && PseudoRegionIds.Contains(id, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The read timeout is re-armed after every chunk, so it limits the silence between chunks,
        /// not the length of the whole download.
        /// </summary>
        private static readonly TimeSpan ReadIdleTimeout = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Upper bound on how long a new DownloadAsync waits for a cancelled earlier download of
        /// the same region to finish before starting anyway.
        /// </summary>
        private static readonly TimeSpan TakeoverWait = TimeSpan.FromSeconds(10);
        private readonly object _inflightLock = new object();
        /// <summary>
        /// Maps region id to the running download task and the token source that cancels it. Every
        /// access takes _inflightLock.
        /// </summary>
        private readonly Dictionary<string, (Task<bool> Task, CancellationTokenSource Cts)> _inflight
            = new Dictionary<string, (Task<bool>, CancellationTokenSource)>();

        /// <summary>
        /// A null root becomes an empty string, and a blank baseUrl falls back to DefaultBaseUrl. A
        /// trailing slash is trimmed so URL building can always insert exactly one "/".
        /// </summary>
        public DisplayMapCatalog(string mapsRoot, string baseUrl = null, string userAgent = "CalleLin/1.0", HttpClient httpClient = null)
        {
            _root = mapsRoot ?? string.Empty;
            _baseUrl = (string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl).TrimEnd('/');
            // A client created here gets an infinite Timeout so that the per-request token sources
            // alone decide timeouts. A client passed in keeps whatever Timeout it already has.
            _http = httpClient ?? new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            // The User-Agent is added only when the client has none yet, so a caller's own setting
            // is kept. The try/catch swallows the exception Add throws for a value that is not a
            // valid header.
            if (!string.IsNullOrEmpty(userAgent) && _http.DefaultRequestHeaders.UserAgent.Count == 0)
            {
                try { _http.DefaultRequestHeaders.Add("User-Agent", userAgent); } catch { }
            }
        }

        public string Root
        {
            get { return _root; }
            set { _root = value ?? string.Empty; }
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
        }

        /// <summary>Ob der Index vom Server geladen ist (sonst gilt der eingebaute Katalog).</summary>
        public bool IsRemoteCatalogLoaded => _remoteCatalog != null;

        public IReadOnlyList<DisplayMapRegion> Catalog
        {
            // Every read builds a new list sorted by display name with the current culture,
            // ignoring case. The underlying lists are never reordered in place.
            get { return SortByName(_remoteCatalog ?? DefaultCatalog()); }
        }

        /// <summary>
        /// Built-in fallback regions, each with a size in bytes passed on to DisplayMapRegion.
        /// DefaultCatalog turns each entry into a flat "&lt;base&gt;/&lt;id&gt;.pmtiles" URL.
        /// </summary>
        private static readonly (string Id, string Name, long Size)[] DefaultRegionSeeds =
        {
            ("germany", "Deutschland", 883060799L),
            ("austria", "Österreich", 298531320L),
            ("switzerland", "Schweiz", 133613973L),
            ("france", "Frankreich", 1113182639L),
            ("italy", "Italien", 567521761L),
            ("spain", "Spanien", 410110226L),
            ("netherlands", "Niederlande", 183127354L),
            ("belgium", "Belgien", 142262933L),
            ("malta", "Malta", 1255801L),
        };

        /// <summary>
        /// Only "world" gets a flat file name; every other id gets its own folder with map.pmtiles
        /// inside. For example, id " curvy/ " is trimmed to "curvy" and gives base +
        /// "/curvy/map.pmtiles".
        /// </summary>
        public static string ExtraPackageUrl(string baseUrl, string id)
        {
            string baseTrim = (baseUrl ?? string.Empty).TrimEnd('/');
            string idTrim = (id ?? string.Empty).Trim().Trim('/');
            if (string.Equals(idTrim, WorldRegionId, StringComparison.OrdinalIgnoreCase))
            {
                return baseTrim + "/" + idTrim + ".pmtiles";
            }
            return baseTrim + "/" + idTrim + "/" + MapFileName;
        }

        public IReadOnlyList<DisplayMapRegion> DefaultCatalog()
        {
            return DefaultRegionSeeds
                .Select(s => new DisplayMapRegion(
                    s.Id, s.Name,
                    _baseUrl + "/" + s.Id + ".pmtiles",
                    s.Size, null, null))
                .ToList();
        }

        private static IReadOnlyList<DisplayMapRegion> SortByName(IReadOnlyList<DisplayMapRegion> list)
        {
            return list
                .OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Builds regions one by one as it reads them. If any step throws, the exception is logged
        /// and the regions read so far are returned. An example is a non-string "id", where
        /// GetString throws. Input that is not JSON, or has no "regions" array, yields an empty
        /// list.
        /// </summary>
        public static IReadOnlyList<DisplayMapRegion> ParseCatalogJson(string json, string baseUrl)
        {
            var list = new List<DisplayMapRegion>();
            baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
            int coverageFieldRegions = 0;
            string firstCoverageRegion = null;
            try
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    var root = doc.RootElement;
                    if (root.TryGetProperty("regions", out var arr) &&
                        arr.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var r in arr.EnumerateArray())
                        {
                            // Entries without an id, or with a null or empty id, are skipped
                            // silently. The other fields fall back to the id.
                            if (!r.TryGetProperty("id", out var idElem)) continue;
                            string id = idElem.GetString();
                            if (string.IsNullOrEmpty(id)) continue;

                            string name = r.TryGetProperty("name", out var n)
                                ? (n.GetString() ?? id) : id;
                            string urlVal = r.TryGetProperty("url", out var u)
                                ? (u.GetString() ?? id + ".pmtiles") : id + ".pmtiles";
                            // Any value starting with "http", ignoring case, is taken as absolute.
                            // Anything else is made relative to baseUrl. For example,
                            // "de/map.pmtiles" or "/de/map.pmtiles" both become baseUrl +
                            // "/de/map.pmtiles".
                            string url = urlVal.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                                ? urlVal
                                : baseUrl + "/" + urlVal.TrimStart('/');
                            // A missing size, a non-number or a number that does not fit an Int64
                            // all give 0.
                            long size = r.TryGetProperty("sizeBytes", out var s) && s.ValueKind == JsonValueKind.Number && s.TryGetInt64(out var sz) ? sz : 0L;
                            // These fields are only counted for the warning below; they never
                            // reach the region object.
                            if (r.TryGetProperty("bounds", out _) || r.TryGetProperty("crossBorder", out _))
                            {
                                coverageFieldRegions++;
                                if (firstCoverageRegion == null) firstCoverageRegion = id;
                            }
                            list.Add(new DisplayMapRegion(id, name, url, size, ReadOptionalNames(r), ReadOptionalBuiltAtUtc(r)));
                        }
                    }
                    // Logs once per parse, and only when at least one region carried one of the
                    // fields. This line is never reached when parsing threw.
                    WarnAboutIgnoredCoverageFields(coverageFieldRegions, firstCoverageRegion);
                }
            }
            catch (Exception ex)
            {
                DisplayMapDiag.Log("Display pack: map-index.json nicht parsebar (" + ex.GetType().Name + ": " + ex.Message + ")");
            }
            return list;
        }

        /// <summary>
        /// The message names the file, how many regions carried the fields and the first such id,
        /// so the index can be corrected.
        /// </summary>
        private static void WarnAboutIgnoredCoverageFields(int count, string firstId)
        {
            if (count <= 0) return;
            DisplayMapDiag.Log(string.Format(
                "Display pack: {0} fuehrt bei {1} Region(en) \"bounds\" und/oder " +
                "\"crossBorder\" (zuerst bei \"{2}\"). DIESE FELDER WERDEN HIER NICHT AUSGEWERTET - " +
                "sie gehoeren in den Routing-Katalog valhalla/index.json, den ValhallaTileCatalog liest. " +
                "Im Anzeige-Katalog bleiben sie wirkungslos.",
                CatalogFile, count, firstId));
        }

        /// <summary>
        /// Keeps only non-empty string values and drops any other kind of value. Keys are matched
        /// case-insensitively, so a later key differing only in case overwrites an earlier one.
        /// Returns null when nothing usable remains, never an empty dictionary.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ReadOptionalNames(JsonElement r)
        {
            if (!r.TryGetProperty("names", out var nm) || nm.ValueKind != JsonValueKind.Object) return null;
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var prop in nm.EnumerateObject())
            {
                if (prop.Value.ValueKind != JsonValueKind.String) continue;
                string v = prop.Value.GetString();
                if (!string.IsNullOrEmpty(v)) map[prop.Name] = v;
            }
            return map.Count > 0 ? map : null;
        }

        /// <summary>
        /// Tries the exact-case lookup first because it is cheap. Only then does it scan the
        /// properties and take the first one whose name matches ignoring case. A non-object always
        /// yields false with a default value.
        /// </summary>
        private static bool TryGetPropertyIgnoreCase(JsonElement obj, string name, out JsonElement value)
        {
            if (obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out value)) return true;
            if (obj.ValueKind == JsonValueKind.Object)
            {
                foreach (var prop in obj.EnumerateObject())
                {
                    if (!string.Equals(prop.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                    value = prop.Value;
                    return true;
                }
            }
            value = default;
            return false;
        }

        /// <summary>
        /// Every failure path returns null and at most logs, so a bad timestamp never drops its
        /// region from the catalog.
        /// </summary>
        private static DateTime? ReadOptionalBuiltAtUtc(JsonElement r)
        {
            try
            {
                if (!TryGetPropertyIgnoreCase(r, "builtAt", out var el) || el.ValueKind != JsonValueKind.String) return null;
                string raw = el.GetString();
                if (string.IsNullOrWhiteSpace(raw)) return null;
                // AssumeUniversal treats a value without an offset as UTC. AdjustToUniversal
                // converts a value with an offset, so one carrying +02:00 ends up two hours
                // earlier.
                if (!DateTime.TryParse(raw, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed))
                {
                    DisplayMapDiag.Log("Display pack: map-index.json - builtAt einer Region unlesbar, wird uebergangen");
                    return null;
                }
                // SpecifyKind makes sure the returned value is marked as UTC for the callers that
                // compare it.
                return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
            }
            catch (Exception ex)
            {
                DisplayMapDiag.Log("Display pack: map-index.json - builtAt nicht lesbar (" + ex.GetType().Name + ")");
                return null;
            }
        }

        /// <summary>
        /// Never throws. A failed request, an HTTP error, cancellation or an empty parse is only
        /// logged and leaves the previous catalog in place. The caller always gets the current
        /// Catalog.
        /// </summary>
        public async Task<IReadOnlyList<DisplayMapRegion>> RefreshCatalogAsync(CancellationToken ct = default(CancellationToken))
        {
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // The linked source adds a 30-second limit on top of the caller's token.
                    // Reading the body afterwards is not bound to either token.
                    cts.CancelAfter(TimeSpan.FromSeconds(30));
                    using (var resp = await _http.GetAsync(_baseUrl + "/" + CatalogFile, cts.Token)
                        .ConfigureAwait(false))
                    {
                        resp.EnsureSuccessStatusCode();
                        string json = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var parsed = ParseCatalogJson(json, _baseUrl);
                        // An index that parses to zero regions does not replace a catalog that was
                        // loaded earlier.
                        if (parsed.Count > 0)
                        {
                            _remoteCatalog = parsed;
                            DisplayMapDiag.Log(string.Format(
                                "Display pack: Katalog geladen ({0} Regionen)", parsed.Count));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayMapDiag.Log("Display pack: map-index.json nicht ladbar (" + ex.GetType().Name
                    + ": " + ex.Message + ") → Seed-Katalog");
            }
            return Catalog;
        }

        /// <summary>
        /// Every region lives at &lt;root&gt;/&lt;regionId&gt;/map.pmtiles, including the pseudo
        /// regions.
        /// </summary>
        private string MapPath(string regionId) => Path.Combine(_root, regionId, MapFileName);

        /// <summary>
        /// A missing, zero-length or unreadable file all count as not installed, because the size
        /// helper yields 0 in each case.
        /// </summary>
        public bool IsInstalled(string regionId)
        {
            return DateigroesseOderNull(MapPath(regionId)) > 0L;
        }

        public long InstalledSizeBytes(string regionId)
        {
            return DateigroesseOderNull(MapPath(regionId));
        }

        /// <summary>
        /// Uses the file's last write time. For a freshly installed package this is when the
        /// download wrote it, and CheckCurvyUpdateAsync compares it with the server's
        /// Last-Modified.
        /// </summary>
        public DateTime? InstalledAtUtc(string regionId)
        {
            try
            {
                string path = MapPath(regionId);
                if (!File.Exists(path))
                {
                    return null;
                }
                return File.GetLastWriteTimeUtc(path);
            }
            catch (Exception ex)
            {
                DisplayMapDiag.Log("Display pack: Zeitstempel von '" + regionId + "' nicht lesbar (" + ex.GetType().Name + ")");
                return null;
            }
        }

        /// <summary>
        /// Size of the unfinished download that DownloadCoreAsync would resume from; 0 when there
        /// is none.
        /// </summary>
        public long PartialSizeBytes(string regionId)
        {
            return DateigroesseOderNull(MapPath(regionId) + ".part");
        }

        /// <summary>
        /// Region ids are folder names under the root whose map.pmtiles is non-empty; pseudo
        /// regions are filtered out. The order is whatever Directory.GetDirectories returns, and
        /// Delete relies on it to pick the next active region.
        /// </summary>
        public IReadOnlyList<string> InstalledRegionIds()
        {
            if (string.IsNullOrEmpty(_root) || !Directory.Exists(_root))
            {
                return Array.Empty<string>();
            }
            return Directory.GetDirectories(_root)
                .Select(Path.GetFileName)
                .OfType<string>()
                .Where(id => id.Length > 0 && IsInstalled(id) && !IsPseudoRegion(id))
                .ToList();
        }

        /// <summary>
        /// Reads and writes go through OfflineActiveMarker with AppId, so each program can have its
        /// own marker. Write problems are passed to the diagnostic log.
        /// </summary>
        public string ActiveRegionId
        {
            get { return DorsaTia.Common.Downloads.OfflineActiveMarker.Read(_root, AppId); }
            set { DorsaTia.Common.Downloads.OfflineActiveMarker.Write(_root, AppId, value, m => DisplayMapDiag.Log("Display pack: " + m)); }
        }

        /// <summary>
        /// Reads the shared active.txt only. A missing root, a missing file, blank content or any
        /// I/O error all give null.
        /// </summary>
        private static string ReadActiveRegionId(string root)
        {
            try
            {
                if (string.IsNullOrEmpty(root)) return null;
                string path = Path.Combine(root, ActiveMarkerFile);
                if (!File.Exists(path)) return null;
                string id = File.ReadAllText(path).Trim();
                return id.Length == 0 ? null : id;
            }
            catch { return null; }
        }

        /// <summary>
        /// A null or empty value deletes the marker instead of writing an empty file, so
        /// ReadActiveRegionId then gives null. Failures are only logged.
        /// </summary>
        private static void WriteActiveRegionId(string root, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(root)) return;
                Directory.CreateDirectory(root);
                string path = Path.Combine(root, ActiveMarkerFile);
                if (string.IsNullOrEmpty(value))
                {
                    if (File.Exists(path)) File.Delete(path);
                }
                else File.WriteAllText(path, value);
            }
            catch (Exception ex) { DisplayMapDiag.Log("Display pack: Aktiv-Marker nicht schreibbar: " + ex.Message); }
        }

        /// <summary>
        /// A marker that names a region whose file is gone or empty counts as no active region.
        /// </summary>
        public bool HasActiveRegion
        {
            get
            {
                var id = ActiveRegionId;
                return !string.IsNullOrEmpty(id) && IsInstalled(id);
            }
        }

        /// <summary>
        /// Returns a path only when the marked region's file exists with content, so callers can
        /// open it without checking again.
        /// </summary>
        public string ActivePmtilesPath()
        {
            var id = ActiveRegionId;
            if (string.IsNullOrEmpty(id) || !IsInstalled(id)) return null;
            return MapPath(id);
        }

        /// <summary>
        /// Both pseudo-package paths are null until the package's map.pmtiles exists with content.
        /// </summary>
        public string WorldPmtilesPath()
        {
            if (!IsInstalled(WorldRegionId)) return null;
            return MapPath(WorldRegionId);
        }

        public string CurvyPmtilesPath()
        {
            if (!IsInstalled(CurvyRegionId)) return null;
            return MapPath(CurvyRegionId);
        }

        /// <summary>
        /// Adresse des Kurvenpakets auf dem Kartenserver (curvy/map.pmtiles).
        /// </summary>
        public string CurvyPackageUrl => ExtraPackageUrl(_baseUrl, CurvyRegionId);

        /// <summary>
        /// Fragt Groesse und Zeitstempel des Kurvenpakets per HEAD ab und vergleicht sie mit der
        /// installierten Datei (CurvyUpdateCheck.Decide). Ohne brauchbare Antwort (kein Netz, kein
        /// Server, Fehlerstatus) ist das Ergebnis NotCheckable; ein Abbruch ueber ct wirft
        /// OperationCanceledException.
        /// </summary>
        public async Task<CurvyUpdateResult> CheckCurvyUpdateAsync(CancellationToken ct = default(CancellationToken))
        {
            // Both stay null unless a successful HEAD response fills them. CurvyUpdateCheck.Decide
            // then sees null for any failure.
            long? remoteBytes = null;
            DateTimeOffset? remoteLastModified = null;
            try
            {
                using (var req = new HttpRequestMessage(HttpMethod.Head, CurvyPackageUrl))
                using (var connectCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // The 30-second limit covers getting the response headers. Because HEAD has no
                    // body, it is the whole request time.
                    connectCts.CancelAfter(ConnectTimeout);
                    using (var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, connectCts.Token)
                        .ConfigureAwait(false))
                    {
                        if (resp.IsSuccessStatusCode)
                        {
                            remoteBytes = resp.Content.Headers.ContentLength;
                            remoteLastModified = resp.Content.Headers.LastModified;
                        }
                        else
                        {
                            DisplayMapDiag.Log("Display pack: Kurvenpaket-Pruefung HTTP " + (int)resp.StatusCode + " fuer " + CurvyPackageUrl);
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only cancellation of the caller's own token is passed on. A timeout of the
                // linked source ends up in the general catch below and counts as no answer.
                throw;
            }
            catch (Exception ex)
            {
                DisplayMapDiag.Log("Display pack: Kurvenpaket nicht pruefbar (" + ex.GetType().Name + ": " + ex.Message + ")");
            }

            // The local size and timestamp come from the installed curvy file; a missing file
            // gives 0 and null.
            var state = CurvyUpdateCheck.Decide(remoteBytes, remoteLastModified,
                InstalledSizeBytes(CurvyRegionId), InstalledAtUtc(CurvyRegionId));
            // A remote size of 0 or an unknown size is reported as null. For a nullable long, null
            // > 0 is false, so both cases land there.
            return new CurvyUpdateResult(state, remoteBytes > 0 ? remoteBytes : null);
        }

        /// <summary>
        /// If a download for the same region id is already running, it is cancelled and awaited for
        /// at most TakeoverWait. After that, a new download starts whether or not the old one has
        /// ended. The result is true only when DownloadCoreAsync installed the file.
        /// </summary>
        public async Task<bool> DownloadAsync(
            DisplayMapRegion region,
            IProgress<(long done, long total)> progress,
            CancellationToken ct = default(CancellationToken))
        {
            Task<bool> takeover = null;
            CancellationTokenSource takeoverCts = null;
            // The lookup is done under the lock, but the cancel and wait happen outside it so
            // other callers are not blocked for up to ten seconds.
            lock (_inflightLock)
            {
                if (_inflight.TryGetValue(region.Id, out var existing))
                {
                    takeover = existing.Task;
                    takeoverCts = existing.Cts;
                }
            }
            // A finished task is not waited for. Its entry is simply replaced below.
            if (takeover != null && !takeover.IsCompleted)
            {
                // The old source may already be disposed by its own finally block. The catch
                // absorbs the ObjectDisposedException from that race.
                try { takeoverCts?.Cancel(); } catch { }
                await Task.WhenAny(takeover, Task.Delay(TakeoverWait)).ConfigureAwait(false);
            }

            // Linked to the caller's token, so either the caller or CancelInFlightDownloads can
            // stop this download.
            var myCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            Task<bool> myTask;
            // The task is created and registered inside one lock. A concurrent DownloadAsync or
            // CancelInFlightDownloads therefore never sees a running task that is not yet in the
            // map.
            lock (_inflightLock)
            {
                myTask = DownloadCoreAsync(region, progress, myCts.Token);
                _inflight[region.Id] = (myTask, myCts);
            }
            try
            {
                return await myTask.ConfigureAwait(false);
            }
            finally
            {
                lock (_inflightLock)
                {
                    // Removes the entry only if it is still this call's task. A takeover may
                    // already have replaced it, and removing that would hide the newer download.
                    if (_inflight.TryGetValue(region.Id, out var cur) && ReferenceEquals(cur.Task, myTask))
                    {
                        _inflight.Remove(region.Id);
                    }
                }
                // Disposing here can race with CancelInFlightDownloads calling Cancel on a
                // snapshot; its catch absorbs that case.
                myCts.Dispose();
            }
        }

        /// <summary>
        /// The generation is bumped before cancelling, so an observer that sees the downloads stop
        /// also sees the new generation.
        /// </summary>
        public void CancelInFlightDownloads()
        {
            Interlocked.Increment(ref _cancelGeneration);

            List<CancellationTokenSource> snapshot;
            lock (_inflightLock)
            {
                // The token sources are copied under the lock and cancelled outside it. Cancel can
                // run callbacks synchronously, and those must not run while the lock is held.
                snapshot = _inflight.Values.Select(v => v.Cts).ToList();
            }
            foreach (var cts in snapshot)
            {
                try { cts.Cancel(); } catch { }
            }
        }

        /// <summary>
        /// Read with Volatile so another thread sees increments without taking a lock.
        /// </summary>
        public int CancelGeneration => Volatile.Read(ref _cancelGeneration);

        public int InFlightDownloadCount
        {
            get
            {
                lock (_inflightLock)
                {
                    // Entries are removed only in DownloadAsync's finally block, so finished tasks
                    // can remain briefly. They are filtered out here.
                    return _inflight.Values.Count(v => !v.Task.IsCompleted);
                }
            }
        }

        /// <summary>
        /// Downloads region.Url into "&lt;root&gt;/&lt;id&gt;/map.pmtiles.part", resuming when that
        /// file already has bytes. It checks the result against the expected length and then hands
        /// over to FinishInstall. Every outcome is logged and reported as true or false. The part
        /// file is kept on cancellation, timeouts and network errors, so a later call can continue.
        /// </summary>
        private async Task<bool> DownloadCoreAsync(
            DisplayMapRegion region,
            IProgress<(long done, long total)> progress,
            CancellationToken ct)
        {
            // The root is read once so all paths stay consistent even if Root changes during the
            // download.
            string root = _root;
            string dir = Path.Combine(root, region.Id);
            string target = Path.Combine(dir, MapFileName);
            string tmp = target + ".part";
            string meta = tmp + ".etag";
            // This rejects ids that leave the root, such as "..", and an empty id, whose folder
            // would be the root itself.
            if (!IsBelowRoot(root, dir))
            {
                DisplayMapDiag.Log("Display pack: Download '" + region.Id + "' abgelehnt - Zielordner liegt nicht unter dem Kartenordner");
                return false;
            }
            Directory.CreateDirectory(dir);

            try
            {
                long resumeFrom;
                // An existing part file whose size cannot be read stops the download, so an
                // unknown state is not appended to or overwritten.
                if (!TryDateigroesse(tmp, out resumeFrom))
                {
                    DisplayMapDiag.Log("Display pack: Download '" + region.Id + "' abgebrochen - die Groesse des vorhandenen Teilstands ist nicht lesbar: " + tmp);
                    return false;
                }
                string metaValidator;
                long? knownTotal;
                // The side file holds the validator (ETag or Last-Modified) and, when known, the
                // total length from an earlier response. ReadMeta gives nulls when it is
                // unreadable.
                if (File.Exists(meta))
                {
                    (metaValidator, knownTotal) = ReadMeta(meta);
                }
                else
                {
                    metaValidator = null;
                    knownTotal = null;
                }

                // Up to four requests. Transient HTTP errors retry on the first three, and a
                // validator mismatch also uses up one attempt for the restart from zero.
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Get, region.Url))
                    {
                        // Asks only for the missing tail, for example "bytes=300-" when 300 bytes
                        // are already on disk.
                        if (resumeFrom > 0)
                        {
                            req.Headers.Range = new RangeHeaderValue(resumeFrom, null);
                        }
                        using (var connectCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                        {
                            connectCts.CancelAfter(ConnectTimeout);
                            using (var resp = await _http.SendAsync(req,
                                       HttpCompletionOption.ResponseHeadersRead, connectCts.Token)
                                .ConfigureAwait(false))
                            {
                                // With the headers received, the connect limit is lifted so it
                                // cannot cut off the body. The idle limit on readCts takes over.
                                connectCts.CancelAfter(Timeout.InfiniteTimeSpan);

                                if (resp.StatusCode == System.Net.HttpStatusCode.RequestedRangeNotSatisfiable)
                                {
                                    long? total416 = resp.Content.Headers.ContentRange?.Length ?? knownTotal;
                                    if (total416.HasValue && resumeFrom == total416.Value)
                                    {
                                        FinishInstall(region, root, tmp, target, meta);
                                        progress?.Report((total416.Value, total416.Value));
                                        return true;
                                    }
                                    // Any other 416 means the part file does not fit the server's
                                    // file, so it and its side file are discarded.
                                    TryDelete(tmp);
                                    TryDelete(meta);
                                    DisplayMapDiag.Log("Display pack: '" + region.Id + "' Teilstand unbrauchbar (416) → verworfen, bitte erneut starten");
                                    return false;
                                }

                                if (!resp.IsSuccessStatusCode)
                                {
                                    // Only 5xx, 408 and 429 count as transient; any other error
                                    // status fails at once.
                                    bool transient = (int)resp.StatusCode >= 500
                                        || resp.StatusCode == System.Net.HttpStatusCode.RequestTimeout
                                        || (int)resp.StatusCode == 429;
                                    if (transient && attempt < 3)
                                    {
                                        DisplayMapDiag.Log(string.Format(
                                            "Display pack: HTTP {0} für {1} - Versuch {2} in 2 s",
                                            (int)resp.StatusCode, region.Url, attempt + 2));
                                        await Task.Delay(TimeSpan.FromSeconds(2), ct).ConfigureAwait(false);
                                        continue;
                                    }
                                    DisplayMapDiag.Log(string.Format("Display pack: HTTP {0} für {1}",
                                        (int)resp.StatusCode, region.Url));
                                    return false;
                                }

                                // A 200 answer to a ranged request carries the whole file.
                                // resumeFrom drops to 0 and the file is later opened with
                                // FileMode.Create, which overwrites the old bytes.
                                bool resumed = resp.StatusCode == System.Net.HttpStatusCode.PartialContent
                                    && resumeFrom > 0;
                                if (!resumed)
                                {
                                    resumeFrom = 0;
                                }

                                // Prefers the ETag. Without one, Last-Modified is turned into a
                                // string in RFC 1123 form ("R") so it compares the same way on
                                // every run.
                                string newValidator = resp.Headers.ETag?.Tag
                                    ?? (resp.Content.Headers.LastModified.HasValue
                                        ? resp.Content.Headers.LastModified.Value
                                            .ToString("R", CultureInfo.InvariantCulture)
                                        : null);
                                // The comparison needs both validators. If either side is missing,
                                // the bytes on disk are trusted and appended to.
                                if (resumed && metaValidator != null && newValidator != null
                                    && !string.Equals(metaValidator, newValidator, StringComparison.Ordinal))
                                {
                                    TryDelete(tmp);
                                    TryDelete(meta);
                                    resumeFrom = 0;
                                    metaValidator = null;
                                    knownTotal = null;
                                    DisplayMapDiag.Log("Display pack: '" + region.Id + "' Paket auf dem Server geändert (Validator-Mismatch) → Neustart von 0");
                                    continue;
                                }

                                // For a full response the total is Content-Length. For a resumed
                                // one it is the Content-Range total, else resumeFrom plus the
                                // partial Content-Length, else the stored total. For example, 300
                                // bytes on disk and Content-Length 700 give 1000.
                                long? expectedTotal = !resumed
                                    ? resp.Content.Headers.ContentLength
                                    : (resp.Content.Headers.ContentRange?.Length
                                        ?? (resp.Content.Headers.ContentLength is long part
                                            ? resumeFrom + part
                                            : knownTotal));
                                // The catalog size is only a fallback for progress reporting. The
                                // integrity check further down uses expectedTotal alone.
                                long total = expectedTotal ?? region.ApproxSizeBytes;
                                if (resumed)
                                {
                                    DisplayMapDiag.Log(string.Format(
                                        "Display pack: '{0}' Fortsetzung ab {1} MB", region.Id, resumeFrom / (1024 * 1024)));
                                    // On resume, the stored validator is kept so the next resume
                                    // still compares against the original download. The side file
                                    // is rewritten only when it had no validator or a total has
                                    // just become known.
                                    string keep = metaValidator ?? newValidator;
                                    if (keep != null && (metaValidator == null || (!knownTotal.HasValue && expectedTotal.HasValue)))
                                    {
                                        try { WriteMeta(meta, keep, expectedTotal ?? knownTotal); } catch { }
                                    }
                                }
                                else if (newValidator != null)
                                {
                                    WriteMeta(meta, newValidator, expectedTotal);
                                }
                                else
                                {
                                    // With no validator, a stale side file is removed so a later
                                    // resume does not compare against an older package.
                                    TryDelete(meta);
                                }

                                // The first report starts at the resumed offset, so progress does
                                // not jump back to zero.
                                progress?.Report((resumeFrom, total));

                                using (var src = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                                using (var dst = new FileStream(tmp,
                                    resumed ? FileMode.Append : FileMode.Create, FileAccess.Write))
                                using (var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                                {
                                    // Linked to the caller's token, this limit ends the read when
                                    // no chunk arrives for ReadIdleTimeout.
                                    readCts.CancelAfter(ReadIdleTimeout);
                                    var buffer = new byte[81920];
                                    long done = resumeFrom;
                                    long lastReported = resumeFrom;
                                    int read;
                                    while ((read = await src.ReadAsync(buffer, 0, buffer.Length,
                                        readCts.Token).ConfigureAwait(false)) > 0)
                                    {
                                        // Re-arming the timer after every chunk turns the limit
                                        // into an idle timeout.
                                        readCts.CancelAfter(ReadIdleTimeout);
                                        await dst.WriteAsync(buffer, 0, read, readCts.Token).ConfigureAwait(false);
                                        done += read;
                                        // Reports at most once per 4 MiB (4194304 bytes). The
                                        // report after the loop always delivers the final count.
                                        if (done - lastReported >= 4 * 1024 * 1024)
                                        {
                                            lastReported = done;
                                            progress?.Report((done, total));
                                        }
                                    }
                                    progress?.Report((done, total));
                                }

                                // The length on disk is checked rather than the bytes counted in
                                // this run, so it covers the resumed part as well.
                                long fileSize = new FileInfo(tmp).Length;
                                // Without a known total, nothing is checked and the file is
                                // installed as received.
                                if (expectedTotal.HasValue && fileSize != expectedTotal.Value)
                                {
                                    TryDelete(tmp);
                                    TryDelete(meta);
                                    DisplayMapDiag.Log("Display pack: '" + region.Id + "' Integritätsfehler "
                                        + string.Format("({0} ≠ {1} Bytes) → verworfen, bitte erneut starten",
                                            fileSize, expectedTotal.Value));
                                    return false;
                                }

                                FinishInstall(region, root, tmp, target, meta);
                                return true;
                            }
                        }
                    }
                }
                // Reached only when the last attempt ended with a validator mismatch and its
                // continue.
                return false;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // A cancel from the caller keeps the part file, and the log states how much of it
                // a later call can resume from.
                long left;
                string note = TryDateigroesse(tmp, out left)
                    ? "Fortsetzung ab " + (left / (1024 * 1024)) + " MB möglich"
                    : "Groesse des Teilstands nicht lesbar";
                DisplayMapDiag.Log("Display pack: Download '" + region.Id + "' abgebrochen (" + note + ")");
                return false;
            }
            catch (OperationCanceledException)
            {
                // Cancellation that did not come from the caller is the connect limit or the read
                // idle limit expiring. The part file stays for a later resume.
                DisplayMapDiag.Log("Display pack: '" + region.Id + "' Verbindung abgerissen "
                    + string.Format("({0} s ohne Daten) — Teilstand bleibt",
                        (int)ReadIdleTimeout.TotalSeconds));
                return false;
            }
            catch (Exception ex)
            {
                // This also catches errors from FinishInstall, such as a failed delete or move.
                // The part file is not removed here.
                DisplayMapDiag.Log("Display pack: Download-Fehler '" + region.Id + "' " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A global hook that gets the region id just before an installed file is deleted and
        /// replaced.
        /// </summary>
        public static Action<string> BeforeReplaceInstalledFile { get; set; }

        private static void FinishInstall(
            DisplayMapRegion region,
            string root,
            string tmp,
            string target,
            string meta)
        {
            // The hook runs first so whatever it does with the installed file happens before the
            // delete. Its exceptions are logged, and installation still goes ahead.
            try { BeforeReplaceInstalledFile?.Invoke(region.Id); }
            catch (Exception ex) { DisplayMapDiag.Log("Display pack: Freigabe vor dem Einbau fehlgeschlagen (" + ex.GetType().Name + ")"); }
            // The old file is deleted first because File.Move with two arguments fails when the
            // target exists. An exception here or in the move reaches the caller's catch, and the
            // download reports false.
            if (File.Exists(target)) File.Delete(target);
            File.Move(tmp, target);
            TryDelete(meta);
            long finalSize = 0;
            // The size is only for the log line, so a failure to read it just logs 0 MB.
            try { finalSize = new FileInfo(target).Length; } catch { }
            DisplayMapDiag.Log(string.Format("Display pack: '{0}' installiert ({1} MB)",
                region.Id, finalSize / (1024 * 1024)));
            // The first installed real region becomes active only when no region is marked yet. A
            // region that is already marked is never replaced here.
            if (string.IsNullOrEmpty(ReadActiveRegionId(root)) && !IsPseudoRegion(region.Id))
            {
                WriteActiveRegionId(root, region.Id);
            }
        }

        /// <summary>
        /// The format is the validator on line one and, when known, the total as an invariant
        /// decimal on line two. ReadMeta expects exactly this layout.
        /// </summary>
        internal static void WriteMeta(string metaPath, string validator, long? expectedTotal)
        {
            File.WriteAllText(metaPath, expectedTotal.HasValue
                ? validator + "\n" + expectedTotal.Value.ToString(CultureInfo.InvariantCulture)
                : validator);
        }

        internal static (string validator, long? total) ReadMeta(string metaPath)
        {
            try
            {
                string[] lines = File.ReadAllLines(metaPath);
                string validator = lines.Length >= 1 ? lines[0].Trim() : null;
                long? total = null;
                // NumberStyles.None accepts plain digits only, with no sign or separators. A total
                // of 0 or less is treated as unknown.
                if (lines.Length >= 2 && long.TryParse(lines[1].Trim(), NumberStyles.None,
                    CultureInfo.InvariantCulture, out long t) && t > 0)
                {
                    total = t;
                }
                return (string.IsNullOrEmpty(validator) ? null : validator, total);
            }
            catch { return (null, null); }
        }

        /// <summary>
        /// Folder removal is recursive. Any failure, such as a file still open, is only logged, and
        /// TryDeleteRegion checks the outcome afterwards.
        /// </summary>
        public void Delete(string regionId)
        {
            try
            {
                string root = _root;
                string dir = Path.Combine(root, regionId);
                if (!IsBelowRoot(root, dir))
                {
                    DisplayMapDiag.Log("Display pack: Löschen '" + regionId + "' abgelehnt - Ordner liegt nicht unter dem Kartenordner");
                    return;
                }
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                // If the deleted region was active, the first remaining installed region takes its
                // place, or the marker is cleared with null when none is left. The id comparison
                // is case-sensitive.
                if (ActiveRegionId == regionId) ActiveRegionId = InstalledRegionIds().FirstOrDefault();
                DisplayMapDiag.Log("Display pack: '" + regionId + "' gelöscht");
            }
            catch (Exception ex)
            {
                DisplayMapDiag.Log("Display pack: Löschen '" + regionId + "' fehlgeschlagen: " + ex.Message);
            }
        }

        /// <summary>
        /// Wie Delete, meldet aber, ob der Ordner der Region danach fort ist (false, wenn eine
        /// Datei noch offen ist oder der Ordner nicht unter dem Kartenordner liegt).
        /// </summary>
        public bool TryDeleteRegion(string regionId)
        {
            // Delete swallows its own errors, so success is judged by whether the folder is
            // actually gone afterwards.
            Delete(regionId);
            string root = _root;
            string dir = Path.Combine(root, regionId ?? string.Empty);
            // A folder outside the root counts as not deleted, even though it may not exist.
            return IsBelowRoot(root, dir) && !Directory.Exists(dir);
        }

        /// <summary>
        /// Both sides are made absolute before an ordinal prefix test, so ".." segments cannot hide
        /// a path outside the root. Any exception from path handling counts as not below the root.
        /// </summary>
        private static bool IsBelowRoot(string root, string path)
        {
            try
            {
                // An empty root is treated as the current directory.
                string basis = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
                // The trailing separator keeps a sibling folder from matching. With root
                // "/data/maps", the path "/data/maps2/x" does not start with "/data/maps/".
                if (!basis.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    basis += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                // The path must be strictly longer than the root, so the root folder itself is
                // rejected.
                return full.Length > basis.Length && full.StartsWith(basis, StringComparison.Ordinal);
            }
            catch { return false; }
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch { }
        }

        /// <summary>
        /// Failures read as 0 here, which makes an unreadable file look like a missing one to
        /// IsInstalled and the size queries.
        /// </summary>
        private static long DateigroesseOderNull(string pfad)
        {
            TryDateigroesse(pfad, out long groesse);
            return groesse;
        }

        /// <summary>
        /// A null or empty path and a missing file both succeed with size 0. Only I/O, access,
        /// path-format and security errors return false, so callers can tell "nothing there" from
        /// "cannot tell".
        /// </summary>
        private static bool TryDateigroesse(string pfad, out long groesse)
        {
            groesse = 0L;
            if (string.IsNullOrEmpty(pfad)) return true;
            try
            {
                var info = new FileInfo(pfad);
                groesse = info.Exists ? info.Length : 0L;
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (ArgumentException) { return false; }
            catch (NotSupportedException) { return false; }
            catch (System.Security.SecurityException) { return false; }
        }
    }
}
