/*
 * Manages offline PMTiles map packages stored as one directory per region under a root folder. It
 * builds a region catalog from a remote JSON index or a built-in seed list, reports what is
 * installed, keeps the active region in a marker file, and downloads and deletes packages.
 * DownloadAsync tracks one running task per region id in a lock-guarded dictionary and hands the
 * transfer to DownloadCoreAsync. DownloadCoreAsync streams into a ".part" file, resumes with HTTP
 * ranges, checks a validator stored in a ".part.etag" sidecar and verifies the length before
 * FinishInstall moves the file into place. FinishInstall and Delete both update the active marker,
 * and pseudo-region ids use the same directory layout but are kept out of installed-region lists.
 */
using System.Text.Json;

namespace CalleLin.Core.OfflineMaps;

// Lädt und verwaltet die PMTiles-Kartenpakete für die Anzeige.

public sealed class DisplayMapCatalog
{
    /// <summary>
    /// The constructor falls back to this when no base URL is given, and both the catalog index and
    /// the seed package URLs are built by appending to it.
    /// </summary>
    public const string DefaultBaseUrl = "https://maps-storage.example/maps";
    /// <summary>
    /// Each region's package lives at root/regionId/map.pmtiles, and downloads append ".part" and
    /// ".part.etag" to this path for the partial file and its metadata.
    /// </summary>
    public const string MapFileName = "map.pmtiles";

    // Reservierte Pseudo-Karten-IDs: sie sind keine Karten — kein echtes Land,
    // kein Katalog-Eintrag, nie als Zielgebiet wählbar. Wer Regionen aufzählt
    // oder filtert (Löschlisten, Routing-Region, Aktiv-Wechsel), prüft
    // IsPseudoRegion() statt einzelne IDs zu vergleichen.
    public const string WorldRegionId = "world";
    public const string CurvyRegionId = "curvy";
    public const string HillshadeRegionId = "hillshade";
    public const string HillshadeDetailRegionId = "hillshade-detail";
    public static readonly string[] PseudoRegionIds =
        [WorldRegionId, CurvyRegionId, HillshadeRegionId, HillshadeDetailRegionId];

    /// <summary>
    /// The comparison ignores case, so "World" also counts as a pseudo region; null returns false
    /// instead of throwing.
    /// </summary>
    public static bool IsPseudoRegion(string id) =>
        id != null && Array.Exists(PseudoRegionIds, p => string.Equals(p, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// RefreshCatalogAsync fetches this relative to the base URL, and the parse-failure log names
    /// it.
    /// </summary>
    private const string CatalogFile = "map-index.json";
    /// <summary>
    /// This lives directly in the root beside the region directories; as a file it is never
    /// returned by Directory.GetDirectories, so it is never listed as a region.
    /// </summary>
    private const string ActiveMarkerFile = "active.txt";
    /// <summary>
    /// The read timer is restarted before every read, so this limits the silence between chunks,
    /// not the total download time.
    /// </summary>
    private static readonly TimeSpan ReadIdleTimeout = TimeSpan.FromSeconds(90);
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan TakeoverWait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Offline fallback catalog; each size becomes ApproxSizeBytes, which is used as the progress
    /// total only when the server declares no length.
    /// </summary>
    private static readonly (string id, string name, long size)[] DefaultRegionSeeds =
    [
        ("germany", "Deutschland", 883_060_799L),
        ("austria", "Österreich", 298_531_320L),
        ("switzerland", "Schweiz", 133_613_973L),
        ("france", "Frankreich", 1_113_182_639L),
        ("italy", "Italien", 567_521_761L),
        ("spain", "Spanien", 410_110_226L),
        ("netherlands", "Niederlande", 183_127_354L),
        ("belgium", "Belgien", 142_262_933L),
        ("malta", "Malta", 1_255_801L),
    ];

    private readonly HttpClient _http;
    private readonly string _root;
    private readonly string _baseUrl;
    /// <summary>
    /// Stays null until a refresh parses at least one region; after that, failed or empty refreshes
    /// leave it unchanged.
    /// </summary>
    private IReadOnlyList<DisplayMapRegion> _remoteCatalog;

    // Ein Gebiet darf nicht parallel gezogen werden (beide schreiben denselben
    // Ziel-Pfad). Kommt eine zweite Anfrage, bricht sie den laufenden Download
    // ab, wartet höchstens TakeoverWait auf dessen Ende und startet dann neu.
    private readonly object _inflightLock = new object();
    /// <summary>
    /// Keyed by region id with the default case-sensitive comparer; each entry keeps the
    /// CancellationTokenSource so a takeover or CancelInFlightDownloads can stop the task.
    /// </summary>
    private readonly Dictionary<string, (Task<bool> task, CancellationTokenSource cts)> _inflight = new();

    public DisplayMapCatalog(string mapsRoot, string baseUrl = null, string userAgent = "CalleLin/1.0",
        HttpClient httpClient = null)
    {
        // A null root becomes empty, which makes InstalledRegionIds return nothing and the
        // ActiveRegionId setter do nothing.
        _root = mapsRoot ?? string.Empty;
        // Trimming the trailing slash makes "base/" and "base" produce identical URLs such as
        // "base/germany.pmtiles".
        _baseUrl = (string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl).TrimEnd('/');
        // The client this class creates gets no overall timeout, because HttpClient.Timeout would
        // cap the whole transfer; connect and idle-read limits are applied through token sources
        // instead.
        _http = httpClient ?? new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        // The User-Agent is added only when the client has none, and a rejected header value is
        // ignored.
        if (!string.IsNullOrEmpty(userAgent) && !_http.DefaultRequestHeaders.UserAgent.Any())
        {
            try { _http.DefaultRequestHeaders.Add("User-Agent", userAgent); } catch { }
        }
    }

    public string Root => _root;
    public string BaseUrl => _baseUrl;

    // Aktueller Katalog: remote geholt (wenn vorhanden), sonst Seed-Fallback.
    public IReadOnlyList<DisplayMapRegion> Catalog => SortByName(_remoteCatalog ?? DefaultCatalog());

    public IReadOnlyList<DisplayMapRegion> DefaultCatalog() =>
        DefaultRegionSeeds.Select(s => new DisplayMapRegion(s.id, s.name, $"{_baseUrl}/{s.id}.pmtiles", s.size, null)).ToList();

    private static IReadOnlyList<DisplayMapRegion> SortByName(IReadOnlyList<DisplayMapRegion> list) =>
        list.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>
    /// Expects {"regions":[{"id","name","url","sizeBytes","names"}]}. Any exception, for example
    /// malformed JSON or a non-string id making GetString throw, is logged, and the regions parsed
    /// before it are still returned.
    /// </summary>
    public static IReadOnlyList<DisplayMapRegion> ParseCatalogJson(string json, string baseUrl)
    {
        var result = new List<DisplayMapRegion>();
        baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.TryGetProperty("regions", out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                foreach (var r in arr.EnumerateArray())
                {
                    // Entries without an id, or whose id fails IsPlainRegionId, are skipped rather
                    // than ending the parse.
                    if (!r.TryGetProperty("id", out var idEl)) continue;
                    var id = idEl.GetString();
                    if (!IsPlainRegionId(id)) continue;
                    var name = r.TryGetProperty("name", out var n) ? n.GetString() ?? id : id;
                    // A missing or null "url" defaults to "<id>.pmtiles" relative to the base URL.
                    var path = r.TryGetProperty("url", out var u) ? u.GetString() ?? $"{id}.pmtiles" : $"{id}.pmtiles";
                    var url = path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : $"{baseUrl}/{path.TrimStart('/')}";
                    // A missing or non-integer "sizeBytes" yields 0.
                    var size = r.TryGetProperty("sizeBytes", out var s) && s.TryGetInt64(out var l) ? l : 0;

                    // Optionale mehrsprachige Ortsnamen — Wire: "regions[].names.{xx}".
                    // Fehlt der Block, bleibt Names null.
                    var names = ReadOptionalNames(r);

                    result.Add(new DisplayMapRegion(id, name, url, size, names));
                }
            }
        }
        catch (Exception e)
        {
            DisplayMapDiag.Log($"Display pack: {CatalogFile} nicht parsebar ({e.GetType().Name}: {e.Message})");
        }
        return result;
    }

    // Gebiets-IDs sind zugleich Verzeichnisnamen unterhalb des Karten-Roots.
    private static bool IsPlainRegionId(string id) =>
        !string.IsNullOrEmpty(id) && id != "." && id != ".."
        && id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
        && id.IndexOfAny(['/', '\\']) < 0;

    /// <summary>
    /// Non-string values and empty strings are skipped and keys ignore case; null is returned both
    /// when the block is missing and when nothing usable remains, so callers need only a null
    /// check.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ReadOptionalNames(JsonElement r)
    {
        if (!r.TryGetProperty("names", out var ne) || ne.ValueKind != JsonValueKind.Object)
            return null;
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var prop in ne.EnumerateObject())
        {
            if (prop.Value.ValueKind != JsonValueKind.String) continue;
            var val = prop.Value.GetString();
            if (!string.IsNullOrEmpty(val))
                dict[prop.Name] = val;
        }
        return dict.Count > 0 ? dict : null;
    }

    // Remote Katalog holen; bei Fehler oder leerem Ergebnis bleibt der bisherige Katalog gültig.
    public async Task<IReadOnlyList<DisplayMapRegion>> RefreshCatalogAsync(CancellationToken ct = default)
    {
        try
        {
            // The 30-second cap is linked to the caller's token; caller cancellation is also
            // caught and logged here, so the method still returns the catalog instead of throwing.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(TimeSpan.FromSeconds(30));
            var json = await _http.GetStringAsync($"{_baseUrl}/{CatalogFile}", cts.Token).ConfigureAwait(false);
            var parsed = ParseCatalogJson(json, _baseUrl);
            // An empty parse result keeps the previous catalog, so a broken index never replaces a
            // working list.
            if (parsed.Count > 0)
            {
                _remoteCatalog = parsed;
                DisplayMapDiag.Log($"Display pack: Katalog geladen ({parsed.Count} Regionen)");
            }
        }
        catch (Exception e)
        {
            DisplayMapDiag.Log($"Display pack: {CatalogFile} nicht ladbar ({e.GetType().Name}: {e.Message}) → Seed-Katalog");
        }
        return Catalog;
    }

    /// <summary>
    /// The id is not validated here; Delete and DownloadCoreAsync check IsPlainRegionId themselves
    /// before touching disk.
    /// </summary>
    private string MapPath(string regionId) => Path.Combine(_root, regionId, MapFileName);

    public bool IsInstalled(string regionId)
    {
        var p = MapPath(regionId);
        // A zero-length file counts as not installed, unlike InstalledSizeBytes, which reports it
        // as 0.
        return File.Exists(p) && new FileInfo(p).Length > 0;
    }

    public long InstalledSizeBytes(string regionId)
    {
        var p = MapPath(regionId);
        return File.Exists(p) ? new FileInfo(p).Length : 0;
    }

    // Teilstand (.part) — Anzeige/Entscheidung für Fortsetzen vs. Neuinstallieren.
    public long PartialSizeBytes(string regionId)
    {
        // Also used by the cancellation log to report how far a later resume could continue.
        var p = MapPath(regionId) + ".part";
        return File.Exists(p) ? new FileInfo(p).Length : 0;
    }

    // Installierte, registrierbare Gebiete — Pseudo-Karten tauchen hier nicht auf.
    public IReadOnlyList<string> InstalledRegionIds()
    {
        // Directories without a non-empty map file, and pseudo regions, are left out; the order is
        // whatever the file system returns.
        if (string.IsNullOrEmpty(_root) || !Directory.Exists(_root)) return Array.Empty<string>();
        return Directory.GetDirectories(_root).Select(Path.GetFileName)
            .Where(id => !string.IsNullOrEmpty(id) && IsInstalled(id) && !IsPseudoRegion(id)).ToList();
    }

    // Anzeige-Aktiv: höchstens eins aktiv; persistiert als active.txt im Karten-Root.
    public string ActiveRegionId
    {
        // Any I/O error reads as no active region; the stored id is trimmed but not checked for
        // installation, which HasActiveRegion and ActivePmtilesPath do.
        get
        {
            try
            {
                var marker = Path.Combine(_root, ActiveMarkerFile);
                if (!File.Exists(marker)) return null;
                var id = File.ReadAllText(marker).Trim();
                return string.IsNullOrEmpty(id) ? null : id;
            }
            catch { return null; }
        }
        // Null or empty deletes the marker; the root is created if missing, and write errors are
        // logged instead of thrown.
        set
        {
            try
            {
                if (string.IsNullOrEmpty(_root)) return;
                Directory.CreateDirectory(_root);
                var marker = Path.Combine(_root, ActiveMarkerFile);
                if (string.IsNullOrEmpty(value))
                {
                    if (File.Exists(marker)) File.Delete(marker);
                }
                else File.WriteAllText(marker, value);
            }
            catch (Exception e)
            {
                DisplayMapDiag.Log($"Display pack: Aktiv-Marker nicht schreibbar: {e.Message}");
            }
        }
    }

    public bool HasActiveRegion
    {
        // A marker left pointing at a removed region yields false.
        get { var id = ActiveRegionId; return !string.IsNullOrEmpty(id) && IsInstalled(id); }
    }

    public string ActivePmtilesPath()
    {
        var id = ActiveRegionId;
        // Returns null both when no marker exists and when the marked region's file is missing or
        // empty.
        return !string.IsNullOrEmpty(id) && IsInstalled(id) ? MapPath(id) : null;
    }

    // Pseudo-Karte „world": die installierte Hintergrundkarte.
    public string WorldPmtilesPath() => IsInstalled(WorldRegionId) ? MapPath(WorldRegionId) : null;

    // Pseudo-Karte „curvy".
    public string CurvyPmtilesPath() => IsInstalled(CurvyRegionId) ? MapPath(CurvyRegionId) : null;

    // MARK: Download (resumable, validiert, atomarer Move)

    public async Task<bool> DownloadAsync(DisplayMapRegion region, IProgress<(long done, long total)> progress, CancellationToken ct = default)
    {
        // Läuft schon ein Download fürs selbe Gebiet → abbrechen, kurz auf
        // dessen Ende warten, dann selbst neu starten.
        Task<bool> running = null;
        CancellationTokenSource runningCts = null;
        lock (_inflightLock)
        {
            // The lookup happens under the lock, but the cancel and the wait run outside it so
            // other callers are not blocked.
            if (_inflight.TryGetValue(region.Id, out var cur)) { running = cur.task; runningCts = cur.cts; }
        }
        if (running != null && !running.IsCompleted)
        {
            try { runningCts?.Cancel(); } catch { }
            // Waits at most TakeoverWait; if the old task is still running after that, this
            // download starts regardless.
            await Task.WhenAny(running, Task.Delay(TakeoverWait)).ConfigureAwait(false);
        }

        // Linked so that the caller's token and any later takeover or shutdown cancellation both
        // stop this download.
        var myCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        Task<bool> myTask;
        lock (_inflightLock)
        {
            // Starting the task and registering it under one lock means a concurrent caller sees
            // either the previous entry or this one; an older entry is overwritten.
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
                // The entry is removed only if it is still this task; a newer takeover may have
                // replaced it, and removing that entry would hide it from cancellation.
                if (_inflight.TryGetValue(region.Id, out var cur) && cur.task == myTask)
                    _inflight.Remove(region.Id);
            }
            // A caller that took an earlier snapshot may still call Cancel on this source; those
            // calls are wrapped in try/catch.
            myCts.Dispose();
        }
    }

    // Geordnetes Runterfahren: alle laufenden Downloads abbrechen, damit
    // Teardown nicht mit frischen Schreibvorgängen kollidiert.
    public void CancelInFlightDownloads()

    {
        List<CancellationTokenSource> ctss;
        lock (_inflightLock)
        {
            // Sources are copied under the lock and cancelled outside it; this method does not
            // wait for the tasks to finish.
            ctss = _inflight.Values.Select(v => v.cts).ToList();
        }
        foreach (var c in ctss)
        {
            try { c.Cancel(); } catch { }
        }
    }

    private async Task<bool> DownloadCoreAsync(DisplayMapRegion region, IProgress<(long done, long total)> progress, CancellationToken ct)
    {
        // Checked before any path is built, because the id becomes a directory name under the
        // root.
        if (!IsPlainRegionId(region.Id))
        {
            DisplayMapDiag.Log($"Display pack: ungültige Gebiets-ID '{region.Id}'");
            return false;
        }
        var dir = Path.Combine(_root, region.Id);
        var target = Path.Combine(dir, MapFileName);
        var tmp = target + ".part";
        var meta = tmp + ".etag"; // Validator+Größe der bereits geladenen Teilbytes
        Directory.CreateDirectory(dir);
        try
        {
            // The length of an existing .part file is the resume offset; 0 means a fresh download.
            var resumeFrom = File.Exists(tmp) ? new FileInfo(tmp).Length : 0L;
            string metaValidator = null;
            long? knownTotal = null;
            if (File.Exists(meta)) (metaValidator, knownTotal) = ReadMeta(meta);

            // At most two passes; only a validator mismatch continues, and the second pass then
            // starts from 0 without a Range header.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                using var req = new HttpRequestMessage(HttpMethod.Get, region.Url);
                // Sends "bytes=N-", asking for everything from offset N onward.
                if (resumeFrom > 0) req.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(resumeFrom, null);
                // Verbindungsaufbau kann lang dauern (DNS/TLS), aber die Antwort darf nicht hängen
                using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                connectCts.CancelAfter(ConnectTimeout);
                // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
                // instead of buffered in memory.
                using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, connectCts.Token).ConfigureAwait(false);
                connectCts.CancelAfter(Timeout.InfiniteTimeSpan); // Connect ok → Lese-Timeout übernimmt jetzt

                // Example: a 1000-byte .part answered with a Content-Range length of 1000 is
                // already complete and is installed instead of deleted.
                if (resp.StatusCode == System.Net.HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    // 416 = das .part ist so nicht fortsetzbar. Die Content-Range-Länge kann
                    // fehlen → dann die gemerkte Gesamtgröße verwenden.
                    var rangeTotal = resp.Content.Headers.ContentRange?.Length;
                    var cand = rangeTotal ?? knownTotal;
                    // .part schon komplett (alle Bytes da): entspricht die Server-Länge (oder
                    // unsere bekannte) exakt unserer Größe, als fertig nehmen statt wegwerfen.
                    if (cand is { } completeTotal && resumeFrom == completeTotal)
                    {
                        FinishInstall(region, tmp, target, meta);
                        progress?.Report((completeTotal, completeTotal));
                        return true;
                    }
                    // In every other 416 case both files are removed, so the next call starts from
                    // 0.
                    TryDelete(tmp);
                    TryDelete(meta);
                    DisplayMapDiag.Log($"Display pack: '{region.Id}' Teilstand unbrauchbar (416) → verworfen, bitte erneut starten");
                    return false;
                }
                if (!resp.IsSuccessStatusCode)
                {
                    DisplayMapDiag.Log($"Display pack: HTTP {(int)resp.StatusCode} für {region.Url}");
                    return false;
                }

                // Only 206 counts as a resume; a 200 answer to a range request carries the full
                // body and overwrites the .part.
                var resumed = resp.StatusCode == System.Net.HttpStatusCode.PartialContent && resumeFrom > 0;
                if (!resumed) resumeFrom = 0; // Server ignoriert Range → kompletter Download ab 0

                // Änderungs-Validator dieser Antwort (ETag bevorzugt, sonst Last-Modified):
                // ändert sich die Datei zwischen zwei Teilen, würden Alt-/Neu-Bytes sonst
                // stillschweigend zusammengefügt. Mismatch → Neustart von 0.
                var validator = resp.Headers.ETag?.Tag
                    ?? resp.Content.Headers.LastModified?.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                // A mismatch is acted on only when both validators are known; if either is null,
                // the resume proceeds unchecked. Last-Modified is formatted as RFC 1123 so it
                // compares as a stable string.
                if (resumed && metaValidator != null && validator != null
                    && !string.Equals(metaValidator, validator, StringComparison.Ordinal))
                {
                    TryDelete(tmp);
                    TryDelete(meta);
                    resumeFrom = 0;
                    metaValidator = null;
                    knownTotal = null;
                    DisplayMapDiag.Log($"Display pack: '{region.Id}' Paket auf dem Server geändert (Validator-Mismatch) → Neustart von 0");
                    continue;
                }

                // Example resume: offset 500 with Content-Length 300 and no Content-Range gives an
                // expected total of 800.
                long? expectedTotal;
                if (!resumed) expectedTotal = resp.Content.Headers.ContentLength;
                else
                {
                    // Gesamtgröße: bevorzugt Content-Range-Länge, sonst Startoffset + Restbytes,
                    // zuletzt die gemerkte Gesamtgröße der Original-Antwort.
                    var contentRange = resp.Content.Headers.ContentRange?.Length;
                    if (contentRange is not null) expectedTotal = contentRange.Value;
                    else if (resp.Content.Headers.ContentLength is { } rem) expectedTotal = resumeFrom + rem;
                    else expectedTotal = knownTotal;
                }
                // Used only for progress reporting; without a declared length it falls back to the
                // approximate size, which may be 0.
                var total = expectedTotal ?? region.ApproxSizeBytes;
                if (resumed)
                {
                    DisplayMapDiag.Log($"Display pack: '{region.Id}' Fortsetzung ab {resumeFrom / 1024 / 1024} MB");
                    // bestehende .part war ohne Metadaten → nachträglich absichern (inkl. Gesamtgröße)
                    var newValidator = metaValidator ?? validator;
                    // Metadata is rewritten when the .part had none, or had no total that is now
                    // known, so later resumes can still check the validator and handle a 416.
                    if (newValidator != null && (metaValidator == null || (knownTotal == null && expectedTotal != null)))
                    {
                        try { WriteMeta(meta, newValidator, expectedTotal ?? knownTotal); } catch { }
                    }
                }
                else if (validator != null)
                {
                    // Written before the body arrives, so an interrupted fresh download can still
                    // be resumed and checked.
                    WriteMeta(meta, validator, expectedTotal);
                }
                else
                {
                    // Without a validator, stale metadata from an earlier server response would
                    // wrongly accept or reject a later resume.
                    TryDelete(meta); // kein Validator → alte (evtl. falsche) Metadaten verwerfen
                }
                progress?.Report((resumeFrom, total));

                await using var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                {
                    // Append keeps the bytes already on disk; Create truncates for a full download
                    // from 0.
                    await using var dst = new FileStream(tmp, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write);
                    using var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    readCts.CancelAfter(ReadIdleTimeout);
                    var buffer = new byte[81920];
                    long done = resumeFrom;
                    long lastReported = resumeFrom;
                    while (true)
                    {
                        // Restarting the timer before each read makes the timeout measure silence
                        // between chunks.
                        readCts.CancelAfter(ReadIdleTimeout);
                        var read = await src.ReadAsync(buffer.AsMemory(0, buffer.Length), readCts.Token).ConfigureAwait(false);
                        if (read == 0) break;
                        await dst.WriteAsync(buffer.AsMemory(0, read), readCts.Token).ConfigureAwait(false);
                        done += read;
                        // Progress is reported every 4 MiB plus once at the end, which keeps
                        // callbacks sparse on large files.
                        if (done - lastReported >= 4L * 1024 * 1024)
                        {
                            lastReported = done;
                            progress?.Report((done, total));
                        }
                    }
                    progress?.Report((done, total));
                }
                // Integritätsprüfung: bei deklarierter Länge MUSS die Datei exakt passen.
                var len = new FileInfo(tmp).Length;
                // Example: expected 800 but 790 on disk, so both files are deleted. With no
                // declared length, no check is made.
                if (expectedTotal is { } expected && len != expected)
                {
                    TryDelete(tmp);
                    TryDelete(meta);
                    DisplayMapDiag.Log($"Display pack: '{region.Id}' Integritätsfehler " +
                        $"({len} ≠ {expected} Bytes) → verworfen, bitte erneut starten");
                    return false;
                }

                FinishInstall(region, tmp, target, meta);
                return true;
            }
            // Reached only when both passes ended in a validator mismatch.
            return false;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation from the caller, a takeover or a shutdown keeps the .part and its
            // metadata for a later resume.
            DisplayMapDiag.Log($"Display pack: Download '{region.Id}' abgebrochen " +
                $"(Fortsetzung ab {PartialSizeBytes(region.Id) / 1024 / 1024} MB möglich)");
            return false;
        }
        catch (OperationCanceledException)
        {
            // innerer Timeout (Verbindung tot) → Teilstand bleibt für Fortsetzung
            DisplayMapDiag.Log($"Display pack: '{region.Id}' Verbindung abgerissen " +
                $"({(int)ReadIdleTimeout.TotalSeconds} s ohne Daten) — Teilstand bleibt");
            // Cancellation not caused by ct comes from the connect or idle-read timeouts; the
            // partial state is kept here too.
            return false;
        }
        catch (Exception e)
        {
            DisplayMapDiag.Log($"Display pack: Download-Fehler '{region.Id}' {e.GetType().Name}: {e.Message}");
            return false;
        }
    }

    private void FinishInstall(DisplayMapRegion region, string tmp, string target, string meta)
    {
        // File.Move without the overwrite flag fails on an existing file, so the old package is
        // deleted first.
        if (File.Exists(target)) File.Delete(target);
        File.Move(tmp, target);
        TryDelete(meta);
        DisplayMapDiag.Log($"Display pack: '{region.Id}' installiert ({InstalledSizeBytes(region.Id) / 1024 / 1024} MB)");

        // Erste benutzbare Karte wird aktiv — Pseudo-Karten werden nie die Aktiv-Karte.
        if (string.IsNullOrEmpty(ActiveRegionId) && !IsPseudoRegion(region.Id)) ActiveRegionId = region.Id;
    }

    // .part-Metadaten: Zeile 1 = Validator (ETag/Last-Modified), Zeile 2 = Gesamtgröße.
    // Ohne/kaputter Gesamtgrößenzeile greift der alte Ein-Zeilen-Inhalt nahtlos mit.
    internal static void WriteMeta(string metaPath, string validator, long? expectedTotal) =>
        File.WriteAllText(metaPath, expectedTotal is { } t
            ? validator + "\n" + t.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : validator);

    /// <summary>
    /// The total must be plain digits after trimming (NumberStyles.None) and greater than 0; a
    /// one-line file yields only the validator, and a read failure yields (null, null).
    /// </summary>
    internal static (string validator, long? expectedTotal) ReadMeta(string metaPath)
    {
        try
        {
            var lines = File.ReadAllLines(metaPath);
            var validator = lines.Length > 0 ? lines[0].Trim() : null;
            long? total = null;
            if (lines.Length > 1 && long.TryParse(lines[1].Trim(), System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var t) && t > 0) total = t;
            return (string.IsNullOrEmpty(validator) ? null : validator, total);
        }
        catch { return (null, null); }
    }

    /// <summary>
    /// Removes the whole region directory, including any .part and metadata. If that region was
    /// active, the first remaining installed real region becomes active, or the marker is deleted
    /// when none is left.
    /// </summary>
    public void Delete(string regionId)
    {
        try
        {
            if (!IsPlainRegionId(regionId))
            {
                DisplayMapDiag.Log($"Display pack: ungültige Gebiets-ID '{regionId}'");
                return;
            }
            var dir = Path.Combine(_root, regionId);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            // The comparison is ordinal and case-sensitive.
            if (ActiveRegionId == regionId) ActiveRegionId = InstalledRegionIds().FirstOrDefault();
            DisplayMapDiag.Log($"Display pack: '{regionId}' gelöscht");
        }
        catch (Exception e)
        {
            DisplayMapDiag.Log($"Display pack: Löschen '{regionId}' fehlgeschlagen: {e.Message}");
        }
    }

    /// <summary>
    /// Deletion errors are ignored, so cleanup never interrupts the main path.
    /// </summary>
    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }
}
