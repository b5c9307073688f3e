/*
 * Reads tiles from a PMTiles v3 archive held either in a memory-mapped file or in a byte array.
 * Both constructors parse the 127-byte header and decode the root directory up front. GetTile
 * converts z/x/y to a tile id along a Hilbert curve, searches the root directory, follows leaf
 * directories when an entry points to one, and returns the tile bytes as stored. All slices go
 * through ReadBytes, which checks them against the archive length. Lookups run under a shared read
 * lock and Dispose under the write lock, so once disposed the archive answers with null or an
 * empty string instead of touching released mappings.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace DorsaTia.Core.OfflineMaps;

public sealed class PmTilesArchive : IDisposable
{
    /// <summary>
    /// Size of the fixed v3 header; ParseHeader reads offsets 8 through 101 from it.
    /// </summary>
    private const int HeaderBytes = 127;
    private const byte CompressionGzip = 2;

    private readonly FileStream? _stream;
    private readonly MemoryMappedFile? _mmf;
    private readonly MemoryMappedViewAccessor? _accessor;
    /// <summary>
    /// Only the byte-array constructor sets _data, and only the file constructor sets the stream,
    /// mapping and accessor; ReadBytes picks its source by whether _data is null.
    /// </summary>
    private readonly byte[]? _data;
    private readonly long _length;

    /// <summary>
    /// Section starts taken from the header; leaf entry offsets are relative to _leafDirOffset and
    /// tile entry offsets to _tileDataOffset.
    /// </summary>
    private readonly long _leafDirOffset, _tileDataOffset, _jsonMetaOffset, _jsonMetaLength;
    private readonly List<Entry> _rootDir;

    public byte InternalCompression { get; }
    public byte TileCompression { get; }
    public byte TileType { get; }
    public int MinZoom { get; }
    public int MaxZoom { get; }

    /// <summary>
    /// With RunLength 0, Offset and Length point at a leaf directory; otherwise the same tile bytes
    /// serve RunLength consecutive ids starting at TileId.
    /// </summary>
    private readonly struct Entry
    {
        public readonly ulong TileId;
        public readonly ulong Offset;
        public readonly uint Length;
        public readonly uint RunLength;
        public Entry(ulong id, ulong off, uint len, uint run) { TileId = id; Offset = off; Length = len; RunLength = run; }
    }

    public PmTilesArchive(string path)
    {
        // FileShare.Delete lets the file be deleted while it is open; if the mapping cannot be
        // created, the stream is closed before rethrowing.
        _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
        try
        {
            _length = _stream.Length;
            _mmf = MemoryMappedFile.CreateFromFile(
                _stream, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, leaveOpen: true);
        }
        catch { _stream.Dispose(); throw; }

        try
        {
            // Size 0 maps the whole file. Any failure while parsing releases the accessor, the
            // mapping and the stream before rethrowing.
            _accessor = _mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            var (jm, jml, ld, td, ic, tc, tt, rest) = ParseHeader(ReadBytes(0, HeaderBytes));
            _jsonMetaOffset = jm; _jsonMetaLength = jml;
            _leafDirOffset = ld; _tileDataOffset = td;
            InternalCompression = ic; TileCompression = tc; TileType = tt;
            MinZoom = rest.MinZoom; MaxZoom = rest.MaxZoom;
            long rootOff = rest.RootOff, rootLen = rest.RootLen;
            _rootDir = DeserializeDirectory(MaybeDecompress(ReadBytes(rootOff, rootLen), InternalCompression));
        }
        catch
        {
            _accessor?.Dispose();
            _mmf.Dispose();
            _stream.Dispose();
            throw;
        }
    }

    public PmTilesArchive(byte[] data)
    {
        // The caller's array is kept in the field and read by all later lookups.
        _data = data ?? throw new ArgumentNullException(nameof(data));
        _length = data.Length;

        var (jm, jml, ld, td, ic, tc, tt, rest) = ParseHeader(ReadBytes(0, HeaderBytes));
        _jsonMetaOffset = jm; _jsonMetaLength = jml;
        _leafDirOffset = ld; _tileDataOffset = td;
        InternalCompression = ic; TileCompression = tc; TileType = tt;
        MinZoom = rest.MinZoom; MaxZoom = rest.MaxZoom;
        long rootOff = rest.RootOff, rootLen = rest.RootLen;
        _rootDir = DeserializeDirectory(MaybeDecompress(ReadBytes(rootOff, rootLen), InternalCompression));
    }

    private static (long JsonMetaOffset, long JsonMetaLength, long LeafDirOffset,
                    long TileDataOffset, byte InternalCompression, byte TileCompression, byte TileType,
                    (int MinZoom, int MaxZoom, long RootOff, long RootLen) rest) ParseHeader(byte[] hb)
    {
        // Multi-byte fields are little-endian unsigned 64-bit values: root directory at 8/16, JSON
        // metadata at 24/32, leaf directories at 40, tile data at 56. Bytes 97 to 101 hold the two
        // compression codes, the tile type and the min/max zoom.
        ReadOnlySpan<byte> h = hb;
        if (h.Length < HeaderBytes) throw new InvalidDataException("PMTiles header too short");
        if (h[0] != (byte)'P' || h[1] != (byte)'M' || h[2] != (byte)'T' ||
            h[3] != (byte)'i'  || h[4] != (byte)'l' || h[5] != (byte)'e' || h[6] != (byte)'s')
            throw new InvalidDataException("Not a PMTiles archive");
        // Only layout version 3 is accepted, checked after the seven-byte magic.
        if (h[7] != 3) throw new InvalidDataException($"PMTiles version {h[7]} not supported (need v3)");

        long rootOff      = (long)BinaryPrimitives.ReadUInt64LittleEndian(h.Slice(8,  8));
        long rootLen      = (long)BinaryPrimitives.ReadUInt64LittleEndian(h.Slice(16, 8));
        long jsonMetaOff  = (long)BinaryPrimitives.ReadUInt64LittleEndian(h.Slice(24, 8));
        long jsonMetaLen  = (long)BinaryPrimitives.ReadUInt64LittleEndian(h.Slice(32, 8));
        long leafDirOff   = (long)BinaryPrimitives.ReadUInt64LittleEndian(h.Slice(40, 8));
        long tileDataOff  = (long)BinaryPrimitives.ReadUInt64LittleEndian(h.Slice(56, 8));

        return (jsonMetaOff, jsonMetaLen, leafDirOff, tileDataOff, h[97], h[98], h[99],
                ((int)h[100], (int)h[101], rootOff, rootLen));
    }

    private byte[] ReadBytes(long offset, long length)
    {
        // Negative or out-of-file slices throw; for example, offset 100 with length 50 throws on a
        // 120-byte archive. Slices above int.MaxValue throw because the result must fit in one
        // array.
        if (length < 0 || offset < 0 || offset + length > _length)
            throw new InvalidDataException($"PMTiles slice out of range (off={offset}, len={length}, file={_length})");
        if (length > int.MaxValue)
            throw new InvalidDataException($"PMTiles slice too large ({length})");

        byte[] bytes = new byte[length];
        // A zero-length slice returns an empty array without touching either source.
        if (length == 0) return bytes;

        if (_data != null)
          Array.Copy(_data, offset, bytes, 0, length);
        else
          _accessor!.ReadArray(offset, bytes, 0, (int)length);
        return bytes;
    }

    public string GetMetadataJson()
    {
        // Zero length means there is no metadata; only the constructors set this field, so it can
        // be read before taking the lock.
        if (_jsonMetaLength <= 0) return string.Empty;

        _lesesperre.EnterReadLock();
        try
        {
            // Dispose may have run before this thread took the lock.
            if (_freigegeben) return string.Empty;
            byte[] raw = ReadBytes(_jsonMetaOffset, _jsonMetaLength);
            byte[] json = MaybeDecompress(raw, InternalCompression);
            return Encoding.UTF8.GetString(json);
        }
        finally { _lesesperre.ExitReadLock(); }
    }

    public byte[]? GetTile(int z, int x, int y)
    {
        // Negative coordinates give null; a z above 31 throws from ZxyToTileId.
        if (z < 0 || x < 0 || y < 0) return null;

        _lesesperre.EnterReadLock();
        try
        {
            if (_freigegeben) return null;

            ulong tileId = ZxyToTileId(z, x, y);
            var entry = FindEntry(_rootDir, tileId);
            if (entry == null) return null;

            var e = entry.Value;
            int hops = 0;
            // Each redirect fetches a leaf directory, decompresses it with the internal
            // compression and searches it again for the same id. Beyond MaxLeafHops redirects, the
            // result is null.
            while (e.RunLength == 0)
            {
                if (++hops > MaxLeafHops) return null;
                long leafOff = _leafDirOffset + (long)e.Offset;
                byte[] ldBytes = MaybeDecompress(ReadBytes(leafOff, e.Length), InternalCompression);
                var leaf = DeserializeDirectory(ldBytes);
                var inner = FindEntry(leaf, tileId);
                if (inner == null) return null;
                e = inner.Value;
            }

            long off = _tileDataOffset + (long)e.Offset;
            // The bytes come back as stored; decompressing them according to TileCompression is
            // left to the caller.
            return ReadBytes(off, e.Length);
        }
        finally { _lesesperre.ExitReadLock(); }
    }

    private static byte[] MaybeDecompress(byte[] data, byte compression)
    {
        // Only gzip (code 2) is inflated; every other code returns the input unchanged.
        if (compression == CompressionGzip)
        {
            using var src = new MemoryStream(data);
            using var gz = new GZipStream(src, CompressionMode.Decompress);
            using var dst = new MemoryStream();
            gz.CopyTo(dst);
            return dst.ToArray();
        }
        return data;
    }

    // Cap prevents runaway recursion on malformed archives.
    private const int MaxLeafHops = 4;

    /// <summary>
    /// The layout is column by column: the entry count, then all id deltas, all run lengths, all
    /// lengths and all offsets, each as a varint.
    /// </summary>
    private static List<Entry> DeserializeDirectory(byte[] dir)
    {
        int pos = 0;

        ulong ReadVarint()
        {
            ulong result = 0;
            int shift = 0;
            while (true)
            {
                if (pos >= dir.Length) throw new InvalidDataException("PMTiles directory truncated");
                byte b = dir[pos++];
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) break;
                shift += 7;
                if (shift > 63) throw new InvalidDataException("PMTiles directory varint too long");
            }
            return result;
        }

        // Every entry takes at least four bytes (one varint each for id, run, length, offset).
        ulong count = ReadVarint();
        // The count is bounded by the remaining bytes before four arrays of that size are
        // allocated.
        if (count > (ulong)(dir.Length - pos) / 4)
            throw new InvalidDataException($"PMTiles directory entry count {count} exceeds directory size");
        int n = (int)count;

        // IDs (deltas)
        ulong acc = 0;
        var ids = new ulong[n];
        for (int i = 0; i < n; i++)
        {
            // Ids accumulate: deltas 5, 1, 3 give ids 5, 6, 9.
            acc += ReadVarint();
            ids[i] = acc;
        }

        var runs = new uint[n];
        for (int i = 0; i < n; i++) runs[i] = (uint)ReadVarint();

        var lens = new uint[n];
        for (int i = 0; i < n; i++) lens[i] = (uint)ReadVarint();

        var offs = new ulong[n];
        for (int i = 0; i < n; i++)
        {
            ulong v = ReadVarint();
            // The spec encodes "offset = previous_offset + previous_length" as 0
            // for sequential tiles (the common case). All other values are +1
            // biased so 0 is reserved for that shortcut.
            if (v == 0 && i > 0)
                offs[i] = offs[i - 1] + lens[i - 1];
            else
                offs[i] = v - 1;
        }

        var entries = new List<Entry>(n);
        for (int i = 0; i < n; i++)
            entries.Add(new Entry(ids[i], offs[i], lens[i], runs[i]));
        return entries;
    }

    private static Entry? FindEntry(List<Entry> entries, ulong tileId)
    {
        // Binary search for the last entry whose TileId is not above tileId, which needs ascending
        // ids. A run entry with TileId 10 and RunLength 3 matches 10, 11 and 12 but not 13; a leaf
        // entry matches any id from its TileId on.
        int lo = 0, hi = entries.Count - 1, pred = -1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >> 1;
            if (entries[mid].TileId <= tileId) { pred = mid; lo = mid + 1; }
            else hi = mid - 1;
        }
        if (pred < 0) return null;

        var e = entries[pred];
        if (e.RunLength == 0) return e;                  // leaf dir redirect
        if (tileId - e.TileId < e.RunLength) return e;   // run covers this id
        return null;
    }

    /// <summary>
    /// Ids number all tiles of lower zooms first, then the tiles of zoom z in Hilbert-curve order.
    /// </summary>
    public static ulong ZxyToTileId(int z, int x, int y)
    {
        // Tile ids are only computed for z ≤ 31; larger zooms are rejected
        // instead of silently overflowing.
        if (z > 31) throw new ArgumentException("z too large", nameof(z));

        ulong acc = 0;
        // acc counts the tiles at zooms 0 to z-1 as the sum of 4^i: 0 for z=0, 1 for z=1, 5 for
        // z=2.
        for (int i = 0; i < z; i++) acc += (1UL << i) * (1UL << i);

        long side = 1L << z;
        long d = 0, xx = x, yy = y;
        // Hilbert xy-to-distance walk from the largest quadrant down, flipping and swapping the
        // frame in the lower quadrants. At z=1, (0,0), (0,1), (1,1) and (1,0) give d = 0, 1, 2, 3
        // and so ids 1 to 4.
        for (long s = side / 2; s > 0; s >>= 1)
        {
            long rx = (xx & s) > 0 ? 1 : 0;
            long ry = (yy & s) > 0 ? 1 : 0;
            d += s * s * ((3 * rx) ^ ry);
            if (ry == 0)
            {
                if (rx == 1)
                {
                    xx = s - 1 - xx;
                    yy = s - 1 - yy;
                }
                (xx, yy) = (yy, xx);
            }
        }
        return acc + (ulong)d;
    }

    /// <summary>
    /// Many lookups can hold the read lock at once, and Dispose waits for them through the write
    /// lock. With NoRecursion, calling Dispose on a thread that holds the read lock throws.
    /// </summary>
    private readonly ReaderWriterLockSlim _lesesperre = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

    public void Dispose()
    {
        _lesesperre.EnterWriteLock();
        try
        {
            // The second and later Dispose calls return without releasing anything again.
            if (_freigegeben) return;
            _freigegeben = true;

            _accessor?.Dispose();
            _mmf?.Dispose();
            _stream?.Dispose();
        }
        finally { _lesesperre.ExitWriteLock(); }
    }

    /// <summary>
    /// Set once under the write lock; readers test it under the read lock before touching the
    /// mapping.
    /// </summary>
    private bool _freigegeben;
}
