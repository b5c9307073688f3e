/*
 * Manages offline routing tile packs, one per region. It offers a region catalog: a remote
 * index.json once one loads with at least one valid region, otherwise a built-in list. It
 * downloads a region's tar into root/id/tiles.tar and reports installed, partial and active
 * regions from what is on disk. DownloadAsync keeps one in-flight task per region id and cancels
 * an older one before starting DownloadCoreAsync. That method takes a directory lock, resumes a
 * ".part" file with an HTTP Range request, and checks a validator and total length kept in a
 * ".part.etag" side file; FinishInstall then moves the file into place. _inflight is only read or
 * changed under _inflightLock.
 */
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using DorsaTia.Common;
using DorsaTia.Common.Downloads;

namespace DorsaTia.Valhalla;

public sealed class ValhallaTileCatalog
{
    public const string DefaultPackBaseUrl = "https://tiles.example/valhalla";

    /// <summary>
    /// Static, so every instance reads and writes the active-region marker under the same
    /// application id.
    /// </summary>
    public static string AppId { get; set; }

    readonly HttpClient _http;
    /// <summary>
    /// Volatile so a new Root set on one thread is seen by downloads on others; the setter and
    /// constructor keep it non-null.
    /// </summary>
    volatile string _root;
    /// <summary>
    /// Only ever incremented; callers compare CancelGeneration before and after a download to
    /// detect a cancel-all.
    /// </summary>
    int _cancelGeneration;
    readonly string _baseUrl;
    /// <summary>
    /// Stays null until RefreshCatalogAsync gets a non-empty list, so Catalog falls back to
    /// DefaultCatalog until then.
    /// </summary>
    IReadOnlyList<ValhallaRegion> _remoteCatalog;
    readonly object _inflightLock = new();
    /// <summary>
    /// Keyed by region id and holding the newest task with its linked token source, so a later
    /// DownloadAsync or CancelInFlightDownloads can cancel it.
    /// </summary>
    readonly Dictionary<string, (Task<bool> Task, CancellationTokenSource Cts)> _inflight = new();

    public ValhallaTileCatalog(string tilesRoot, string baseUrl = null,
                               string userAgent = "CalleLin/1.0", HttpClient httpClient = null)
    {
        _root = tilesRoot ?? string.Empty;
        // Trailing slashes are trimmed so that joining with "/" + id always yields a single
        // separator.
        _baseUrl = (string.IsNullOrWhiteSpace(baseUrl) ? DefaultPackBaseUrl : baseUrl).TrimEnd('/');
        // No client-wide timeout, because each phase gets its own limit through linked tokens: 30
        // s for the index, ConnectTimeout for headers, ReadIdleTimeout between reads; a
        // multi-gigabyte body may legitimately take hours.
        _http = httpClient ?? new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        // A supplied client that already carries a User-Agent keeps it; a header the client
        // rejects is silently skipped.
        if (!string.IsNullOrEmpty(userAgent) && !_http.DefaultRequestHeaders.UserAgent.Any())
            try { _http.DefaultRequestHeaders.Add("User-Agent", userAgent); } catch { }
    }

    public string Root
    {
        get => _root;
        set => _root = value ?? string.Empty;
    }
    public string BaseUrl => _baseUrl;

    /// <summary>
    /// Sorted on every access by display name, case-insensitive in the current culture.
    /// </summary>
    public IReadOnlyList<ValhallaRegion> Catalog =>
        SortByName(_remoteCatalog ?? DefaultCatalog());

    /// <summary>
    /// Every default region gets the URL base + "/" + id + ".tar", its approximate size, and no
    /// localized names or build time.
    /// </summary>
    public IReadOnlyList<ValhallaRegion> DefaultCatalog() =>
        DefaultRegionSeeds.Select(s => new ValhallaRegion(
            s.Id, s.Name, _baseUrl + "/" + s.Id + ".tar", s.Approx, null, null)).ToList();

    static IReadOnlyList<ValhallaRegion> SortByName(IReadOnlyList<ValhallaRegion> list) =>
        list.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>
    /// Expects {"regions":[...]}; entries with a missing, empty or non-plain id are skipped. On a
    /// parse error it logs and returns whatever was added before the error, which is empty if the
    /// document itself is unparsable.
    /// </summary>
    public static IReadOnlyList<ValhallaRegion> ParseCatalogJson(string json, string baseUrl)
    {
        var list = new List<ValhallaRegion>();
        baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.TryGetProperty("regions", out var regions) &&
                regions.ValueKind == JsonValueKind.Array)
            {
                foreach (var r in regions.EnumerateArray())
                {
                    if (!r.TryGetProperty("id", out var vId)) continue;
                    var id = vId.GetString(); if (string.IsNullOrEmpty(id)) continue;
                    if (!IsPlainRegionId(id))
                    {
                        ValhallaDiag.Log("Valhalla pack: index.json - Region mit ungültiger id übergangen");
                        continue;
                    }
                    // A missing or null name falls back to the id.
                    var name = r.TryGetProperty("name", out var vN) ? vN.GetString() ?? id : id;
                    var rel = r.TryGetProperty("url", out var vU) ? vU.GetString() ?? (id + ".tar") : (id + ".tar");
                    // A url starting with "http" is used as is; otherwise it is relative to
                    // baseUrl, so base B with "/x/a.tar" gives B + "/x/a.tar".
                    var url = rel.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? rel : baseUrl + "/" + rel.TrimStart('/');
                    // Anything but a JSON number that fits in a long gives 0.
                    var size = r.TryGetProperty("sizeBytes", out var vS) && vS.ValueKind == JsonValueKind.Number && vS.TryGetInt64(out var sv) ? sv : 0L;
                    list.Add(new ValhallaRegion(id, name, url, size, ReadOptionalNames(r),
                                               ReadOptionalBuiltAtUtc(r),
                                               r.TryGetProperty("crossBorder", out var vC) && vC.ValueKind == JsonValueKind.True,
                                               ReadOptionalBounds(r)));
                }
            }
        }
        catch (Exception ex) { ValhallaDiag.Log($"Valhalla pack: index.json nicht parsebar ({ex.GetType().Name}: {ex.Message})"); }
        return list;
    }

    /// <summary>
    /// The id becomes a directory name under the root, so separators, invalid file-name characters,
    /// "." , ".." and rooted forms are refused to keep Path.Combine(_root, id) exactly one level
    /// below the root.
    /// </summary>
    static bool IsPlainRegionId(string id) =>
        !string.IsNullOrEmpty(id) && id != "." && id != ".."
        && id.IndexOf('/') < 0 && id.IndexOf('\\') < 0
        && id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
        && !Path.IsPathRooted(id);

    static DateTime? ReadOptionalBuiltAtUtc(JsonElement r)
    {
        try
        {
            if (!r.TryGetProperty("builtAt", out var v) || v.ValueKind != JsonValueKind.String) return null;
            var raw = v.GetString();
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // AssumeUniversal reads a value with no offset as UTC, and AdjustToUniversal converts
            // one with an offset, so "+02:00" comes back two hours earlier.
            if (!DateTime.TryParse(raw, CultureInfo.InvariantCulture,
                                   DateTimeStyles.AdjustToUniversal
                                   | DateTimeStyles.AssumeUniversal, out var parsed))
            {
                ValhallaDiag.Log("Valhalla pack: index.json - builtAt einer Region unlesbar, wird übergangen");
                return null;
            }
            return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
        }
        catch (Exception ex)
        {
            ValhallaDiag.Log("Valhalla pack: index.json - builtAt nicht lesbar (" + ex.GetType().Name + ")");
            return null;
        }
    }

    /// <summary>
    /// "bounds": [minLon, minLat, maxLon, maxLat]; corners in either order are normalised, anything
    /// else (missing, not four numbers, zero width or height) gives null.
    /// </summary>
    static ValhallaRegionBounds? ReadOptionalBounds(JsonElement r)
    {
        if (!r.TryGetProperty("bounds", out var v) || v.ValueKind != JsonValueKind.Array) return null;
        var values = new List<double>(4);
        // Non-numeric items are skipped rather than failing, so [1,"x",2,3,4] still yields four
        // values.
        foreach (var item in v.EnumerateArray())
        {
            if (item.ValueKind == JsonValueKind.Number && item.TryGetDouble(out var d)) values.Add(d);
        }
        if (values.Count != 4) return null;
        // Example: [10, 50, 5, 45] gives minLon 5, maxLon 10, minLat 45, maxLat 50.
        var minLon = Math.Min(values[0], values[2]);
        var maxLon = Math.Max(values[0], values[2]);
        var minLat = Math.Min(values[1], values[3]);
        var maxLat = Math.Max(values[1], values[3]);
        if (maxLon <= minLon || maxLat <= minLat) return null;
        return new ValhallaRegionBounds(minLon, minLat, maxLon, maxLat);
    }

    public bool IsRemoteCatalogLoaded => _remoteCatalog != null;

    static IReadOnlyDictionary<string, string> ReadOptionalNames(JsonElement r)
    {
        // Keys compare case-insensitively; non-string or empty values are dropped, and a map left
        // empty becomes null.
        if (!r.TryGetProperty("names", out var vName) || vName.ValueKind != JsonValueKind.Object) return null;
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var prop in vName.EnumerateObject())
        {
            if (prop.Value.ValueKind != JsonValueKind.String) continue;
            var v = prop.Value.GetString();
            if (!string.IsNullOrEmpty(v)) dict[prop.Name] = v;
        }
        return dict.Count > 0 ? dict : null;
    }

    /// <summary>
    /// Never throws, even on caller cancellation: a failed load or an empty index keeps the
    /// previous remote catalog, or the default list, and the sorted Catalog is returned either way.
    /// </summary>
    public async Task<IReadOnlyList<ValhallaRegion>> RefreshCatalogAsync(CancellationToken ct = default)
    {
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(TimeSpan.FromSeconds(30));
            var json = await _http.GetStringAsync(_baseUrl + "/index.json", cts.Token).ConfigureAwait(false);
            var loaded = ParseCatalogJson(json, _baseUrl);
            if (loaded.Count > 0)
            {
                _remoteCatalog = loaded;
                ValhallaDiag.Log($"Valhalla pack: Katalog geladen ({loaded.Count} Regionen)");
            }
        }
        catch (Exception ex)
        {
            ValhallaDiag.Log($"Valhalla pack: index.json nicht ladbar ({ex.GetType().Name}: {ex.Message}) → Default-Katalog");
        }
        return Catalog;
    }

    /// <summary>
    /// The id is not checked here; only DownloadCoreAsync validates it.
    /// </summary>
    public string TarPath(string regionId) => Path.Combine(_root, regionId, "tiles.tar");
    /// <summary>
    /// A zero-length tiles.tar counts as not installed.
    /// </summary>
    public bool IsInstalled(string regionId)
    { var p = TarPath(regionId); return File.Exists(p) && new FileInfo(p).Length > 0; }

    public long InstalledSizeBytes(string regionId)
    { var p = TarPath(regionId); return File.Exists(p) ? new FileInfo(p).Length : 0; }

    /// <summary>
    /// Size of the resumable partial file, or 0 when there is none.
    /// </summary>
    public long PartialSizeBytes(string regionId)
    { var p = TarPath(regionId) + ".part"; return File.Exists(p) ? new FileInfo(p).Length : 0; }

    public DateTime? InstalledAtUtc(string regionId)
    {
        try
        {
            var p = TarPath(regionId);
            return File.Exists(p) ? File.GetLastWriteTimeUtc(p) : (DateTime?)null;
        }
        catch (Exception ex)
        {
            ValhallaDiag.Log($"Valhalla pack: Zeitstempel von '{regionId}' nicht lesbar ({ex.GetType().Name})");
            return null;
        }
    }

    /// <summary>
    /// Only subdirectories holding a non-empty tiles.tar count, listed in the order the file system
    /// returns them.
    /// </summary>
    public IReadOnlyList<string> InstalledRegionIds()
    {
        if (string.IsNullOrEmpty(_root) || !Directory.Exists(_root)) return Array.Empty<string>();
        return Directory.GetDirectories(_root)
            .Select(Path.GetFileName)
            .Where(id => !string.IsNullOrEmpty(id) && IsInstalled(id!))
            .Select(id => id!)
            .ToList();
    }

    public string ActiveRegionId
    {
        get => OfflineActiveMarker.Read(_root, AppId);
        set => OfflineActiveMarker.Write(_root, AppId, value, m => ValhallaDiag.Log("Valhalla pack: " + m));
    }

    public bool HasActiveRegion
    {
        // A marker naming a region whose tar has since gone counts as no active region.
        get { var active = ActiveRegionId; return !string.IsNullOrEmpty(active) && IsInstalled(active); }
    }

    /// <summary>
    /// Takeover: an unfinished download for the same id is cancelled, then awaited for at most
    /// TakeoverWait. After that this call goes ahead anyway, and the directory lock in
    /// DownloadCoreAsync decides whether it may actually write.
    /// </summary>
    public async Task<bool> DownloadAsync(
        ValhallaRegion region,
        IProgress<(long Downloaded, long Total)> progress,
        CancellationToken ct = default)
    {
        Task<bool> existing = null;
        CancellationTokenSource existingCts = null;
        lock (_inflightLock)
            if (_inflight.TryGetValue(region.Id, out var inf)) { (existing, existingCts) = inf; }
        if (existing != null && !existing.IsCompleted)
        {
            try { existingCts?.Cancel(); } catch { }
            await Task.WhenAny(existing, Task.Delay(TakeoverWait)).ConfigureAwait(false);
        }

        var myCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        Task<bool> myTask;
        lock (_inflightLock)
        {
            // The task is created and registered under the same lock, so CancelInFlightDownloads
            // cannot see a moment where it runs unregistered.
            myTask = DownloadCoreAsync(region, progress, myCts.Token);
            _inflight[region.Id] = (myTask, myCts);
        }
        try { return await myTask.ConfigureAwait(false); }
        finally
        {
            // The entry is removed only if it is still this call's task, so a newer takeover's
            // registration survives.
            lock (_inflightLock)
                if (_inflight.TryGetValue(region.Id, out var cur) && cur.Task == myTask)
                    _inflight.Remove(region.Id);
            myCts.Dispose();
        }
    }

    public void CancelInFlightDownloads()
    {
        // The generation goes up before any token is cancelled, so a caller comparing it before
        // and after a download sees a cancel-all even for a download not yet registered.
        Interlocked.Increment(ref _cancelGeneration);
        List<CancellationTokenSource> list;
        // Token sources are copied under the lock and cancelled outside it, so cancellation
        // callbacks never run while the lock is held.
        lock (_inflightLock) { list = _inflight.Values.Select(v => v.Cts).ToList(); }
        foreach (var cts in list) { try { cts.Cancel(); } catch { } }
    }

    public int CancelGeneration => Volatile.Read(ref _cancelGeneration);

    public int InFlightDownloadCount
    {
        // Entries stay until their DownloadAsync finishes, so only unfinished tasks are counted.
        get { lock (_inflightLock) return _inflight.Values.Count(v => !v.Task.IsCompleted); }
    }

    /// <summary>
    /// Every failure returns false after a log line. The part file is kept on cancellation and
    /// timeouts, and deleted only on a validator change, an unusable 416, or a length mismatch.
    /// </summary>
    async Task<bool> DownloadCoreAsync(ValhallaRegion region, IProgress<(long, long)> progress, CancellationToken ct)
    {
        if (!IsPlainRegionId(region.Id))
        {
            ValhallaDiag.Log("Valhalla pack: ungültige Region-id - kein Download");
            return false;
        }
        var dir    = Path.Combine(_root, region.Id);
        var target = Path.Combine(dir, "tiles.tar");
        var tmp    = target + ".part";
        var meta   = tmp + ".etag";
        Directory.CreateDirectory(dir);

        // A null lock means another live holder is downloading into this directory; listeners are
        // told who through RaiseBlocked.
        using var downloadLock = OfflineDownloadLock.TryAcquire(dir, out var liveHolder);
        if (downloadLock == null)
        {
            ValhallaDiag.Log($"Valhalla pack: '{region.Id}' wird gerade von {liveHolder?.App} " +
                             $"(PID {liveHolder?.Pid}) geladen - kein zweiter Download");
            OfflineSharingEvents.RaiseBlocked(region.Id, liveHolder?.DisplayName ?? "?");
            return false;
        }

        try
        {
            long resumeFrom = File.Exists(tmp) ? new FileInfo(tmp).Length : 0;
            string metaValidator = null;
            long? knownTotal = null;
            // The side file holds the validator of the partial file's server version and, if
            // known, the full length.
            if (File.Exists(meta)) (metaValidator, knownTotal) = ReadMeta(meta);

            // A second pass happens only after a validator mismatch, which restarts from zero with
            // no stored validator, so it cannot mismatch again.
            const int maxAttempts = 2;
            for (var attempt = 0; attempt < maxAttempts; attempt++)
            {
            using var req = new HttpRequestMessage(HttpMethod.Get, region.Url);
            // Requests bytes from resumeFrom to the end of the file.
            if (resumeFrom > 0) req.Headers.Range = new RangeHeaderValue(resumeFrom, null);
            req.Headers.TryAddWithoutValidation(AzureBlobVersionHeader, AzureBlobVersion);

            // The connect limit covers only sending and receiving headers; the next step lifts it
            // so the body is governed by ReadIdleTimeout alone.
            using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            connectCts.CancelAfter(ConnectTimeout);
            using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead,
                                                   connectCts.Token).ConfigureAwait(false);
            connectCts.CancelAfter(System.Threading.Timeout.InfiniteTimeSpan);

            // 416 usually means the part file is already complete: with Content-Range total or
            // stored total 500 and a 500-byte part, it is only installed. Any other 416 discards
            // the partial state.
            if (resp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                var cr = resp.Content.Headers.ContentRange?.Length;
                var fullLength = cr.HasValue ? cr : knownTotal;
                if (fullLength.HasValue && resumeFrom == fullLength.Value)
                {
                    if (!FinishInstall(region, tmp, target, meta)) return false;
                    progress?.Report((fullLength.Value, fullLength.Value));
                    return true;
                }
                TryDelete(tmp); TryDelete(meta);
                ValhallaDiag.Log($"Valhalla pack: '{region.Id}' Teilstand unbrauchbar (416) → verworfen, bitte erneut starten");
                return false;
            }
            if (!resp.IsSuccessStatusCode)
            {
                ValhallaDiag.Log($"Valhalla pack: HTTP {(int)resp.StatusCode} für {region.Url}");
                return false;
            }

            // A server that ignores Range answers 200, so the download restarts at zero and the
            // part file is recreated rather than appended.
            var resumed = resp.StatusCode == HttpStatusCode.PartialContent && resumeFrom > 0;
            if (!resumed) resumeFrom = 0;

            // ETag first, else Last-Modified in RFC 1123 form, matching the strings
            // ValidatorMatches compares.
            var validator = resp.Headers.ETag?.Tag
                            ?? resp.Content.Headers.LastModified?.ToString("R", CultureInfo.InvariantCulture);

            if (resumed && !ValidatorMatches(metaValidator, resp))
            {
                TryDelete(tmp); TryDelete(meta);
                resumeFrom = 0; metaValidator = null; knownTotal = null;
                ValhallaDiag.Log($"Valhalla pack: '{region.Id}' Paket auf dem Server geändert (Validator-Mismatch) → Neustart von 0");
                continue;
            }

            // Full response: Content-Length. Resumed: Content-Range total, else resumeFrom plus
            // segment length, else the stored total; for example, 300 bytes kept plus a 700-byte
            // segment gives 1000.
            var respTotal = !resumed
                ? resp.Content.Headers.ContentLength
                : resp.Content.Headers.ContentRange?.Length
                  ?? (resp.Content.Headers.ContentLength is { } seg
                      ? resumeFrom + seg
                      : knownTotal);
            var expectedTotal = respTotal;
            // The approximate catalog size only feeds progress; the integrity check uses
            // expectedTotal alone.
            var total = expectedTotal ?? region.ApproxSizeBytes;

            if (resumed)
            {
                ValhallaDiag.Log($"Valhalla pack: '{region.Id}' Fortsetzung ab {resumeFrom / 1048576} MB");
                var writeValidator = metaValidator ?? validator;
                // On resume, meta is rewritten only when nothing was stored or a total has just
                // become known. Write errors are ignored so the transfer continues.
                if (writeValidator != null && (metaValidator == null || (knownTotal is null && expectedTotal is not null)))
                {
                    try { WriteMeta(meta, writeValidator, expectedTotal ?? knownTotal); }
                    catch { }
                }
            }
            else if (validator != null) WriteMeta(meta, validator, expectedTotal);
            else TryDelete(meta);

            // Reports the resume point first, so progress does not jump back to zero.
            progress?.Report((resumeFrom, total));

            await using (var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
            await using (var dst = new FileStream(tmp, resumed ? FileMode.Append : FileMode.Create,
                                                  FileAccess.Write))
            using (var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // The idle limit is re-armed after every read, so it bounds the gap between
                // chunks, not the whole transfer.
                readCts.CancelAfter(ReadIdleTimeout);
                var buffer = new byte[81920];
                long done = resumeFrom;
                long lastReported = resumeFrom;
                int read;
                while ((read = await src.ReadAsync(buffer.AsMemory(0, buffer.Length), readCts.Token)
                                        .ConfigureAwait(false)) > 0)
                {
                    readCts.CancelAfter(ReadIdleTimeout);
                    await dst.WriteAsync(buffer.AsMemory(0, read), readCts.Token).ConfigureAwait(false);
                    done += read;
                    // Every 4 MiB the lock's heartbeat is refreshed and progress reported, keeping
                    // both cheap on large files.
                    if (done - lastReported >= 4 * 1024 * 1024)
                    {
                        lastReported = done;
                        downloadLock.Beat();
                        progress?.Report((done, total));
                    }
                }
                progress?.Report((done, total));
            }

            // With a known total, any difference discards the file: 990 bytes against 1000
            // expected deletes part and meta. With no known total, whatever arrived is installed.
            var have = new FileInfo(tmp).Length;
            if (expectedTotal is not null && have != expectedTotal.Value)
            {
                TryDelete(tmp); TryDelete(meta);
                ValhallaDiag.Log($"Valhalla pack: '{region.Id}' Integritätsfehler " +
                                 $"({have} ≠ {expectedTotal.Value} Bytes) → verworfen, bitte erneut starten");
                return false;
            }

            return FinishInstall(region, tmp, target, meta);
            }
            // Reached only if both passes end without returning.
            return false;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Caller cancellation keeps the part file and side file so the next call resumes.
            ValhallaDiag.Log($"Valhalla pack: Download '{region.Id}' abgebrochen " +
                             $"(Fortsetzung ab {PartialSizeBytes(region.Id) / 1048576} MB möglich)");
            return false;
        }
        catch (OperationCanceledException)
        {
            // Any other cancellation comes from the connect or idle limit; the partial state is
            // kept as well.
            ValhallaDiag.Log($"Valhalla pack: '{region.Id}' Verbindung abgerissen " +
                             $"({(int)ReadIdleTimeout.TotalSeconds} s ohne Daten) — Teilstand bleibt");
            return false;
        }
        catch (Exception ex)
        {
            ValhallaDiag.Log($"Valhalla pack: Download-Fehler '{region.Id}' {ex.GetType().Name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Invoked with the region id just before the installed file is replaced; a throwing hook is
    /// logged and the move still goes ahead.
    /// </summary>
    public static System.Action<string> BeforeReplaceInstalledFile { get; set; }

    /// <summary>
    /// True when nothing is stored or the server sends neither header; otherwise the stored value
    /// must equal the ETag or the Last-Modified string exactly.
    /// </summary>
    public static bool ValidatorMatches(string metaValidator, HttpResponseMessage resp)
    {
        if (metaValidator is null) return true;
        var etag = resp.Headers.ETag?.Tag;
        var lastMod = resp.Content.Headers.LastModified?.ToString("R", CultureInfo.InvariantCulture);
        if (etag is null && lastMod is null) return true;
        return string.Equals(metaValidator, etag, StringComparison.Ordinal)
            || string.Equals(metaValidator, lastMod, StringComparison.Ordinal);
    }

    /// <summary>
    /// If the move fails, the complete part file stays. The next download then gets 416 with a
    /// matching length and only retries this install.
    /// </summary>
    bool FinishInstall(ValhallaRegion region, string tmp, string target, string meta)
    {
        if (!SafeFileMove.MoveReplacingWithRetry(tmp, target, () =>
        {
            try { BeforeReplaceInstalledFile?.Invoke(region.Id); }
            catch (Exception ex) { ValhallaDiag.Log("Valhalla pack: Freigabe vor dem Einbau fehlgeschlagen (" + ex.GetType().Name + ")"); }
        }, out var moveError, 5))
        {
            ValhallaDiag.Log($"Valhalla pack: '{region.Id}' vollständig geladen, aber nicht einbaubar ({moveError}) - " +
                             "Teilstand bleibt, der nächste Versuch baut nur noch ein");
            OfflineSharingEvents.RaiseFileInUse(region.Id);
            return false;
        }

        // The side file is removed only after a successful move, so a failed install can still be
        // resumed and validated.
        TryDelete(meta);
        long size = 0;
        try { size = new FileInfo(target).Length; } catch { }
        ValhallaDiag.Log($"Valhalla pack: '{region.Id}' installiert ({size / 1048576} MB)");
        // The first region installed while none is active becomes active.
        if (string.IsNullOrEmpty(ActiveRegionId))
            ActiveRegionId = region.Id;
        return true;
    }

    /// <summary>
    /// Line one holds the validator; line two, present only when known, holds the total in
    /// invariant digits.
    /// </summary>
    internal static void WriteMeta(string metaPath, string validator, long? expectedTotal) =>
        File.WriteAllText(metaPath, expectedTotal is null
            ? validator
            : validator + "\n" + expectedTotal.Value.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// The total must be a positive unsigned integer, or it is null; an unreadable file yields
    /// (null, null), which DownloadCoreAsync treats as no stored state.
    /// </summary>
    internal static (string Validator, long? Total) ReadMeta(string metaPath)
    {
        try
        {
            var lines = File.ReadAllLines(metaPath);
            var v = lines.Length > 0 ? lines[0].Trim() : null;
            long? total = null;
            if (lines.Length > 1 && long.TryParse(lines[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var t) && t > 0)
                total = t;
            return (string.IsNullOrEmpty(v) ? null : v, total);
        }
        catch { return (null, null); }
    }

    public void Delete(string regionId) => TryDeleteRegion(regionId);

    public bool TryDeleteRegion(string regionId)
    {
        try
        {
            // On failure the active marker stays unchanged and listeners get a file-in-use event.
            if (!OfflinePackFiles.DeletePack(Path.Combine(_root, regionId), "tiles.tar", out var reason))
            {
                ValhallaDiag.Log("Valhalla pack: Löschen '" + regionId + "' fehlgeschlagen: " + reason);
                OfflineSharingEvents.RaiseFileInUse(regionId);
                return false;
            }
            // Deleting the active region moves the marker to the first remaining installed region,
            // or clears it when none remains.
            if (ActiveRegionId == regionId)
                ActiveRegionId = InstalledRegionIds().FirstOrDefault();
            ValhallaDiag.Log("Valhalla pack: '" + regionId + "' gelöscht");
            return true;
        }
        catch (Exception ex)
        {
            ValhallaDiag.Log("Valhalla pack: Löschen '" + regionId + "' fehlgeschlagen: " + ex.Message);
            return false;
        }
    }

    static void TryDelete(string path) { try { if (File.Exists(path)) File.Delete(path); } catch { } }

    /// <summary>
    /// Time allowed between two reads of the body before the transfer is treated as dropped.
    /// </summary>
    private static readonly TimeSpan ReadIdleTimeout = TimeSpan.FromSeconds(90);
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Upper bound on how long a takeover waits for the cancelled older download to finish.
    /// </summary>
    static readonly TimeSpan TakeoverWait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Sent as a request header on every download.
    /// </summary>
    public const string AzureBlobVersionHeader = "x-ms-version";
    public const string AzureBlobVersion = "2020-04-08";

    /// <summary>
    /// Fallback catalog; each size is only an estimate shown as the progress total when the server
    /// reports no length.
    /// </summary>
    private static readonly (string Id, string Name, long Approx)[] DefaultRegionSeeds =
    {
        ("germany",        "Deutschland",       3_700_000_000L),
        ("austria",        "Österreich",          650_000_000L),
        ("switzerland",    "Schweiz",             600_000_000L),
        ("slovenia",       "Slowenien",           200_000_000L),
        ("belgium",        "Belgien",             600_000_000L),
        ("netherlands",    "Niederlande",         800_000_000L),
        ("france",         "Frankreich",        3_800_000_000L),
        ("italy",          "Italien",           1_700_000_000L),
        ("spain",          "Spanien",           1_200_000_000L),
        ("corsica",        "Korsika",              90_000_000L),
        ("sardinia",       "Sardinien",           160_000_000L),
        ("sicily",         "Sizilien",            230_000_000L),
        ("elba",           "Elba",                 15_000_000L),
        ("balearics",      "Balearen",             90_000_000L),
        ("canary-islands", "Kanarische Inseln",    90_000_000L),
        ("madeira",        "Madeira",              25_000_000L),
        ("azores",         "Azoren",               35_000_000L),
    };
}
