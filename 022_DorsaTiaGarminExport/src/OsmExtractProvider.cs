/*
 * Keeps Geofabrik PBF extracts in a local cache directory and decides when they must be fetched
 * again. EnsureAsync walks the selected paths and reuses files that IsFresh accepts, meaning a
 * recent write time and a complete blob envelope. Other paths are downloaded, under an optional
 * per-file work lock, and then rejected and deleted if they fail IsCompletePbf. The PBF checks
 * read only the 4-byte length prefixes and the datasize varint of each BlobHeader, so no OSM data
 * is decoded. RemoteSizeAsync sums sizes from cached files, a process-wide size table or HEAD
 * requests, while PurgeOlderThan and CacheSize inspect the directory.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace DorsaTia.GarminExport;

/// <summary>
/// Geofabrik-PBF-Auszuege im Cache halten.
/// </summary>
public sealed class OsmExtractProvider
{
    private readonly string _cacheDir;
    private readonly HttpClient _http;

    /// <summary>Ab diesem Alter gilt der Cache-Stand als veraltet.</summary>
    public TimeSpan MaxAge { get; set; } = TimeSpan.FromDays(30);

    /// <summary>
    /// Settable clock that IsFresh and PurgeOlderThan read instead of calling DateTime.UtcNow
    /// directly.
    /// </summary>
    internal Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

    public OsmExtractProvider(string cacheDir, HttpClient http)
    {
        _cacheDir = cacheDir;
        _http = http;
    }

    public string CacheDir => _cacheDir;

    /// <summary>
    /// The cache file name from GarminRegionCatalog.CacheFileNameFor also names the download lock
    /// in EnsureAsync.
    /// </summary>
    public string CachePathFor(string geofabrikPath)
        => Path.Combine(_cacheDir, GarminRegionCatalog.CacheFileNameFor(geofabrikPath));

    /// <summary>
    /// The file's last write time stands in for the download time; null when nothing is cached.
    /// </summary>
    public DateTime? CachedAtUtc(string geofabrikPath)
    {
        var path = CachePathFor(geofabrikPath);
        return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null;
    }

    public bool IsFresh(string geofabrikPath)
    {
        var at = CachedAtUtc(geofabrikPath);
        // Fresh needs all three: a cached file, an age strictly below MaxAge (with 30 days, a file
        // 29.5 days old passes and one exactly 30 days old fails), and a complete PBF envelope, so
        // a truncated file is never taken as fresh.
        return at.HasValue && UtcNow() - at.Value < MaxAge && IsCompletePbf(CachePathFor(geofabrikPath));
    }

    /// <summary>
    /// Stellt die Auszuege der Auswahl im Cache bereit: aktuell ist, was frisch
    /// genug ist; sonst wird neu von Geofabrik geholt. Gibt die lokalen Pfade in
    /// Reihenfolge der Auswahl zurueck.
    /// </summary>
    public async Task<IReadOnlyList<string>> EnsureAsync(
        GarminRegionSource source, bool forceRefresh, IProgress<GarminExportProgress>? progress,
        CancellationToken ct, string? lockRoot = null)
    {
        Directory.CreateDirectory(_cacheDir);
        var result = new List<string>();
        for (var i = 0; i < source.GeofabrikPaths.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var path = source.GeofabrikPaths[i];
            var target = CachePathFor(path);
            // The path is added before the freshness check, so the result has one entry per
            // selected path, in selection order, whether or not anything is downloaded.
            result.Add(target);
            if (!forceRefresh && IsFresh(path))
            {
                // The percentage counts finished paths: with 4 paths, finishing the second reports
                // 50.
                progress?.Report(new GarminExportProgress(GarminExportStage.Download,
                    100.0 * (i + 1) / source.GeofabrikPaths.Count, path, 0, 0) { RegionKey = source.RegionKey });
                continue;
            }
            // Per-file progress carries no percentage, only the byte count reported for the
            // running download.
            var fileProgress = new Progress<long>(b =>
                progress?.Report(new GarminExportProgress(GarminExportStage.Download, null, path, b, 0)
                { RegionKey = source.RegionKey }));
            // With a lockRoot, the download runs under a lock named "osm-" plus the cache file
            // name; without one, the using statement gets null and simply disposes nothing.
            using (lockRoot is null ? null
                : GarminWorkLock.Acquire(lockRoot, "osm-" + GarminRegionCatalog.CacheFileNameFor(path)))
            {
                await GarminDownload.DownloadAsync(_http, GarminRegionCatalog.UrlFor(path),
                    target, fileProgress, ct, -1L, GarminExportError.OsmDownloadFailed)
                    .ConfigureAwait(false);
            }
            // Checked after the lock is released. An invalid file is deleted and reported as
            // OsmDataInvalid, not as a download error.
            if (!IsCompletePbf(target))
            {
                GarminToolsProvider.TryDelete(target);
                throw new GarminExportException(GarminExportError.OsmDataInvalid,
                    "Kein gueltiger OSM-Auszug: " + path);
            }
            progress?.Report(new GarminExportProgress(GarminExportStage.Download,
                100.0 * (i + 1) / source.GeofabrikPaths.Count, path, 0, 0) { RegionKey = source.RegionKey });
        }
        return result;
    }

    /// <summary>Kopf-Pruefung: OSM-PBF beginnt mit einem Header-Block
    /// "OSMHeader" (BlobHeader-Typ). Reicht fuer "da und nicht HTML/leer"; die
    /// vollstaendige Huellenstruktur prueft <see cref="IsCompletePbf"/>.</summary>
    public static bool IsPlausiblePbf(string path)
    {
        try
        {
            var fi = new FileInfo(path);
            // Files under 1 KiB, or with fewer than 20 readable bytes, are rejected before any
            // parsing.
            if (!fi.Exists || fi.Length < 1024) return false;
            var head = new byte[64];
            using (var stream = File.OpenRead(path))
            {
                if (stream.Read(head, 0, head.Length) < 20) return false;
            }
            // Erster Block: 4-Byte-Laenge + BlobHeader mit Typ-String "OSMHeader".
            var blobHeaderSize = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            // The first four bytes are a big-endian header length: bytes 00 00 00 0D give 13. Only
            // 1 to 65536 is accepted.
            if (blobHeaderSize <= 0 || blobHeaderSize > 65536) return false;
            // Only bytes 4 to 63 are searched, so the type string must appear near the start of
            // the header.
            var probe = System.Text.Encoding.ASCII.GetString(head, 4, 60);
            return probe.Contains("OSMHeader");
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Prueft, ob die Datei eine vollstaendige PBF-Folge aus Blob-Huellen ist.
    /// Der Lauf ueber die Blob-Grenzen dekodiert nichts.
    /// </summary>
    public static bool IsCompletePbf(string path)
    {
        if (!IsPlausiblePbf(path)) return false;
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096);
            var length = stream.Length;
            long offset = 0;
            var header = new byte[4];
            var blobs = 0;
            // Walks blob by blob. Each step reads the length prefix and the BlobHeader, takes its
            // datasize, and jumps over the blob body without reading it.
            while (offset < length)
            {
                stream.Position = offset;
                if (stream.Read(header, 0, 4) != 4) return false;
                var headerSize = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                if (headerSize <= 0 || headerSize > 65_536 || offset + 4 + headerSize > length) return false;
                var blobHeader = new byte[headerSize];
                if (stream.Read(blobHeader, 0, headerSize) != headerSize) return false;
                // datasize: letzter Protobuf-Eintrag der BlobHeader-Nachricht.
                var dataSize = ReadBlobHeaderDataSize(blobHeader);
                if (dataSize < 0 || dataSize > 64L * 1024 * 1024) return false;
                // Example: a header length of 13 and a datasize of 100 at offset 0 move the offset
                // to 117, where the next length prefix must begin.
                offset += 4 + headerSize + dataSize;
                if (offset > length) return false; // Blob ragt ueber das Dateiende
                blobs++;
            }
            // The last blob must end exactly at the file end. If fewer than 4 bytes remain, the
            // prefix read fails.
            return blobs > 0 && offset == length;
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>datasize (Feld 3) aus der serialisierten BlobHeader-Nachricht.</summary>
    internal static long ReadBlobHeaderDataSize(byte[] h)
    {
        // Scans protobuf tag/value pairs. Varint fields (wire type 0) are read and field 3 is
        // returned, length-delimited fields (wire type 2) are skipped, and any other wire type or
        // a missing field 3 gives -1.
        int i = 0;
        while (i < h.Length)
        {
            var tag = ReadVarint(h, ref i);
            var field = (int)(tag >> 3);
            var wire = (int)(tag & 7);
            if (wire == 0)
            {
                var value = ReadVarint(h, ref i);
                // A truncated varint comes back as ulong.MaxValue, which casts to -1, so the
                // caller's dataSize < 0 check rejects it.
                if (field == 3) return (long)value;
            }
            else if (wire == 2)
            {
                // A broken length varint also casts to -1 here, and a length that skips past the
                // end leaves the loop with -1.
                var len = (int)ReadVarint(h, ref i);
                if (len < 0) return -1;
                i += len;
            }
            else return -1;
        }
        return -1;
    }

    /// <summary>
    /// Base-128 with the low group first: each byte adds its low 7 bits, and the high bit means
    /// another byte follows, so 0x96 0x01 gives 22 + 1*128 = 150. Running out of bytes, or a tenth
    /// byte that still has the high bit set, returns ulong.MaxValue.
    /// </summary>
    private static ulong ReadVarint(byte[] b, ref int i)
    {
        ulong value = 0;
        int shift = 0;
        while (i < b.Length)
        {
            var c = b[i++];
            value |= (ulong)(c & 0x7F) << shift;
            if ((c & 0x80) == 0) return value;
            shift += 7;
            if (shift > 63) break;
        }
        return ulong.MaxValue;
    }

    public int PurgeOlderThan(TimeSpan olderThan)
    {
        if (!Directory.Exists(_cacheDir)) return 0;
        var removed = 0;
        // Only *.osm.pbf files are considered. Each one older than the given span is passed to
        // TryDelete and counted as removed.
        foreach (var file in Directory.GetFiles(_cacheDir, "*.osm.pbf"))
        {
            if (UtcNow() - File.GetLastWriteTimeUtc(file) > olderThan)
            {
                GarminToolsProvider.TryDelete(file);
                removed++;
            }
        }
        return removed;
    }

    /// <summary>
    /// Static, so HEAD results are shared by every provider instance. The shown code never removes
    /// entries; keys are Geofabrik paths compared ordinally.
    /// </summary>
    private static readonly ConcurrentDictionary<string, long> RemoteSizes = new(StringComparer.Ordinal);

    /// <summary>Gesamt-Groesse aller Auszuege der Auswahl: lokal vorhanden, sonst
    /// per Kopf-Probe; <c>null</c> ohne Netz.</summary>
    public async Task<long?> RemoteSizeAsync(GarminRegionSource source, CancellationToken ct)
    {
        long sum = 0;
        foreach (var path in source.GeofabrikPaths)
        {
            var local = CachePathFor(path);
            // A cached file's real length takes priority over any remote figure.
            if (File.Exists(local)) { sum += new FileInfo(local).Length; continue; }
            if (RemoteSizes.TryGetValue(path, out var cached)) { sum += cached; continue; }
            // If the linked 15-second limit fires, the method returns null. Cancellation of the
            // caller's own token propagates.
            try
            {
                using var req = new HttpRequestMessage(HttpMethod.Head, GarminRegionCatalog.UrlFor(path));
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                cts.CancelAfter(TimeSpan.FromSeconds(15));
                using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                    .ConfigureAwait(false);
                var len = resp.Content?.Headers.ContentLength;
                // Any unusable answer makes the whole total unknown instead of returning a partial
                // sum.
                if (!resp.IsSuccessStatusCode || !len.HasValue || len.Value <= 0) return null;
                RemoteSizes[path] = len.Value; // pro Ausschnitt cachen
                sum += len.Value;
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { return null; }
            catch (HttpRequestException) { return null; }
        }
        return sum;
    }

    /// <summary>
    /// Unlike PurgeOlderThan, this counts every file in the directory, not only *.osm.pbf.
    /// </summary>
    public long CacheSize()
        => Directory.Exists(_cacheDir)
            ? Directory.GetFiles(_cacheDir).Sum(f => new FileInfo(f).Length)
            : 0;
}
