/*
 * Reads tiles and metadata from a PMTiles version 3 archive, held either as a read-only
 * memory-mapped file or as a byte array passed in by the caller. Both constructors parse the
 * 127-byte header and decode the root directory once; every later access goes through ReadBytes,
 * which checks each slice against the archive length. GetTile turns z/x/y into a Hilbert tile id,
 * binary-searches the root directory and follows leaf pointers until it reaches a tile run, then
 * reads the tile bytes from the tile data section. RegionDisplayName separately picks a region's
 * display name from per-language names through a fixed chain of fallbacks.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Reader für PMTiles-Archive (Version 3).
    /// Header (Little-Endian, 127 Bytes):
    ///   ab Offset 8: RootDirOffset, RootDirLength, MetadataOffset, MetadataLength,
    ///                LeafDirOffset, LeafDirLength, TileDataOffset (je UInt64);
    ///   InternalCompression @97, TileCompression @98, TileType @99, MinZoom @100, MaxZoom @101,
    ///   Grenzen ab @102 als Int32 in 1e-7 Grad.
    /// Verzeichnis-Einträge liegen spaltenweise (alle TileIds kumuliert, dann RunLengths, Lengths,
    /// Offsets); Offset 0 bedeutet: direkt nach dem vorigen Eintrag.
    /// Die Tile-IDs sind Hilbert-Indizes (bijektiv zu z/x/y), siehe <see cref="ZxyToTileId"/>.
    /// </summary>
    public sealed class PmTilesArchive : IDisposable
    {
        /// <summary>
        /// Set only by the file constructor and null for an archive built from a byte array, which
        /// is why Dispose uses null-conditional calls.
        /// </summary>
        readonly FileStream _stream;
        readonly MemoryMappedFile _mmf;
        readonly MemoryMappedViewAccessor _accessor;
        /// <summary>Im Speicher geoeffnetes Archiv (Puffer-Konstruktor): statt der Datei wird
        /// dieses Bytefeld gelesen.</summary>
        readonly byte[] _data;
        /// <summary>
        /// Upper bound that ReadBytes checks for both sources.
        /// </summary>
        readonly long _length;
        /// <summary>
        /// Leaf pointers and tile entries hold offsets relative to these two section starts, so
        /// GetTile adds them before reading.
        /// </summary>
        readonly long _leafDirOffset;
        readonly long _tileDataOffset;
        readonly long _jsonMetaOffset;
        readonly long _jsonMetaLength;
        /// <summary>
        /// Tile ids are built from unsigned deltas, so this list never decreases, and FindEntry's
        /// binary search depends on that order.
        /// </summary>
        readonly List<Entry> _rootDir;

        public byte InternalCompression { get; }
        public byte TileCompression { get; }
        public byte TileType { get; }
        public int MinZoom { get; }
        public int MaxZoom { get; }
        public double MinLongitude { get; }
        public double MinLatitude { get; }
        public double MaxLongitude { get; }
        public double MaxLatitude { get; }
        public string FilePath { get; private set; }

        public PmTilesArchive(string path)
        {
            FilePath = path;
            _length = new FileInfo(path).Length;
            // FileShare.Read: mehrere Leser duerfen die Datei gleichzeitig oeffnen.
            // FileOptions.RandomAccess: PMTiles liest gezielt verstreute Adressen.
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.RandomAccess);
            // leaveOpen keeps the stream open when the mapping is disposed, so Dispose must close
            // the stream itself; a failure here is outside the later catch, so the stream is
            // closed on this line.
            try { _mmf = MemoryMappedFile.CreateFromFile(_stream, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, leaveOpen: true); }
            catch { _stream.Dispose(); throw; }
            try
            {
                // Size 0 maps the whole file.
                _accessor = _mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);

                // Header
                byte[] hb = ReadBytes(0, 127);
                // ReadBytes throws InvalidDataException for a file shorter than 127 bytes, so the
                // header is never parsed from a short buffer.
                var (jsonOff, jsonLen, leafOff, tileOff, intC, tileC, tileT, minZ, maxZ, rootOff, rootLen) = ParseHeader(hb);
                _jsonMetaOffset = jsonOff;
                _jsonMetaLength = jsonLen;
                _leafDirOffset = leafOff;
                _tileDataOffset = tileOff;

                InternalCompression = intC;
                TileCompression = tileC;
                TileType = tileT;
                MinZoom = minZ;
                MaxZoom = maxZ;
                var (minLon, minLat, maxLon, maxLat) = ParseBounds(hb);
                MinLongitude = minLon;
                MinLatitude = minLat;
                MaxLongitude = maxLon;
                MaxLatitude = maxLat;

                // Root-Directory laden
                byte[] rootBytes = MaybeDecompress(ReadBytes(rootOff, rootLen), InternalCompression);
                // Directories are packed with the archive's internal compression, not with the
                // tile compression.
                _rootDir = DeserializeDirectory(rootBytes);
            }
            catch
            {
                // Accessor, MemoryMappedFile und FileStream einzeln freigeben, sonst bleibt die Datei offen.
                _accessor?.Dispose();
                _mmf.Dispose();
                _stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Archiv im Speicher: das Archiv liegt einmal in einem Bytefeld, jeder Kachelzugriff
        /// liest daraus statt von der Platte.
        /// </summary>
        public PmTilesArchive(byte[] data)
        {
            // The array is kept as the same reference, so later changes to it show up in later
            // reads.
            _data = data ?? throw new ArgumentNullException("data");
            _length = data.Length;
            byte[] hb = ReadBytes(0, 127);
            var (jsonOff, jsonLen, leafOff, tileOff, intC, tileC, tileT, minZ, maxZ, rootOff, rootLen) = ParseHeader(hb);
            _jsonMetaOffset = jsonOff;
            _jsonMetaLength = jsonLen;
            _leafDirOffset = leafOff;
            _tileDataOffset = tileOff;
            InternalCompression = intC;
            TileCompression = tileC;
            TileType = tileT;
            MinZoom = minZ;
            MaxZoom = maxZ;
            var (minLon, minLat, maxLon, maxLat) = ParseBounds(hb);
            MinLongitude = minLon;
            MinLatitude = minLat;
            MaxLongitude = maxLon;
            MaxLatitude = maxLat;
            // Same steps as the file constructor, but there are no handles to release if parsing
            // throws.
            _rootDir = DeserializeDirectory(MaybeDecompress(ReadBytes(rootOff, rootLen), InternalCompression));
        }

        static (long jsonOff, long jsonLen, long leafOff, long tileOff,
                byte intC, byte tileC, byte tileT,
                int minZ, int maxZ, long rootOff, long rootLen)
            ParseHeader(byte[] hb)
        {
            var hdr = hb.AsSpan();
            if (hdr.Length < 127) throw new InvalidDataException("PMTiles header too short");
            // Compares the first seven header bytes with the ASCII characters of "PMTiles".
            if (hdr[0] != 'P' || hdr[1] != 'M' || hdr[2] != 'T' || hdr[3] != 'i' || hdr[4] != 'l' || hdr[5] != 'e' || hdr[6] != 's')
                throw new InvalidDataException("Not a PMTiles archive");
            byte version = hdr[7];
            if (version != 3) throw new InvalidDataException($"PMTiles version {version} not supported (need v3)");

            // Casting to long turns a value above long.MaxValue into a negative number, which
            // ReadBytes then rejects as out of range.
            long rootOff = (long)BinaryPrimitives.ReadUInt64LittleEndian(hdr.Slice(8, 8));
            long rootLen = (long)BinaryPrimitives.ReadUInt64LittleEndian(hdr.Slice(16, 8));
            long jsonOff = (long)BinaryPrimitives.ReadUInt64LittleEndian(hdr.Slice(24, 8));
            long jsonLen = (long)BinaryPrimitives.ReadUInt64LittleEndian(hdr.Slice(32, 8));
            long leafOff = (long)BinaryPrimitives.ReadUInt64LittleEndian(hdr.Slice(40, 8));
            // The eight bytes at offset 48 are not read; the tile data offset starts at 56.
            long tileOff = (long)BinaryPrimitives.ReadUInt64LittleEndian(hdr.Slice(56, 8));
            byte intC = hdr[97];
            byte tileC = hdr[98];
            byte tileT = hdr[99];
            // Zoom levels are single bytes, so each lies in 0..255.
            int minZ = hdr[100];
            int maxZ = hdr[101];
            return (jsonOff, jsonLen, leafOff, tileOff,
                    intC, tileC, tileT, minZ, maxZ,
                    rootOff, rootLen);
        }

        /// <summary>Grenzen aus dem Header; ungueltige Grenzen ergeben die ganze Web-Mercator-Welt.</summary>
        static (double minLon, double minLat, double maxLon, double maxLat) ParseBounds(byte[] hb)
        {
            var hdr = hb.AsSpan();
            // Stored as whole units of 1e-7 degrees: 134000000 becomes 13.4.
            double minLon = BinaryPrimitives.ReadInt32LittleEndian(hdr.Slice(102, 4)) / 1e7;
            double minLat = BinaryPrimitives.ReadInt32LittleEndian(hdr.Slice(106, 4)) / 1e7;
            double maxLon = BinaryPrimitives.ReadInt32LittleEndian(hdr.Slice(110, 4)) / 1e7;
            double maxLat = BinaryPrimitives.ReadInt32LittleEndian(hdr.Slice(114, 4)) / 1e7;
            // Equal or inverted bounds, for example minLon 10 and maxLon 10, fall back to the full
            // world.
            if (maxLon <= minLon || maxLat <= minLat)
                return (-180.0, -85.05112878, 180.0, 85.05112878);
            return (minLon, minLat, maxLon, maxLat);
        }

        /// <summary>
        /// Liest ein Bytesegment aus dem Archiv: beim im Speicher geoeffneten Archiv als Kopie aus
        /// dem Feld, sonst ueber den MMF-Zugriff. Segmente ausserhalb des Archivs werfen
        /// InvalidDataException.
        /// </summary>
        byte[] ReadBytes(long offset, long length)
        {
            // Example: offset 100 and length 50 in a 120-byte archive throw, because 150 > 120.
            if (length < 0 || offset < 0 || offset + length > _length)
                throw new InvalidDataException($"PMTiles slice out of range (off={offset}, len={length}, file={_length})");
            // The array size and the ReadArray count are int, so larger slices cannot be read in
            // one piece.
            if (length > int.MaxValue)
                throw new InvalidDataException($"PMTiles slice too large ({length})");
            var buf = new byte[length];
            // A zero-length slice returns an empty array without touching either source.
            if (length == 0) return buf;
            if (_data != null)
                System.Array.Copy(_data, offset, buf, 0, length);
            else if (_accessor != null)
                _accessor.ReadArray(offset, buf, 0, (int)length);
            else
                throw new InvalidOperationException(
                    "PMTiles: Es ist weder eine Datei noch ein Puffer geoeffnet - das Archiv wurde nicht oder nicht vollstaendig aufgebaut.");
            return buf;
        }

        /// <summary>Liest die JSON-Metadaten (ggf. entpackt) aus dem Archiv.</summary>
        public string GetMetadataJson()
        {
            // A length of zero means the archive stores no metadata, so nothing is read.
            if (_jsonMetaLength <= 0) return string.Empty;
            var bytes = MaybeDecompress(ReadBytes(_jsonMetaOffset, _jsonMetaLength), InternalCompression);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Liest eine Tile roh (z/x/y). Gibt null, wenn die Tile nicht vorhanden ist.</summary>
        public byte[] GetTile(int z, int x, int y)
        {
            if (z < 0 || x < 0 || y < 0) return null;
            // z above 31 makes ZxyToTileId throw ArgumentException, which reaches the caller of
            // GetTile.
            ulong tileId = ZxyToTileId(z, x, y);
            var entry = FindEntry(_rootDir, tileId);
            if (entry == null) return null;
            Entry e = entry.Value;
            // hoechstens vier Leaf-Ebenen
            int safety = 0;
            // RunLength 0 marks a leaf pointer: its Offset and Length locate a leaf directory
            // inside the leaf section instead of tile data.
            while (e.RunLength == 0)
            {
                // After four leaf reads the lookup gives null, so a deep or cyclic chain of
                // pointers cannot loop forever.
                if (++safety > 4) return null;
                long leafOff = _leafDirOffset + (long)e.Offset;
                byte[] leafBytes = MaybeDecompress(ReadBytes(leafOff, e.Length), InternalCompression);
                var leaf = DeserializeDirectory(leafBytes);
                var found = FindEntry(leaf, tileId);
                if (found == null) return null;
                e = found.Value;
            }
            // The bytes are returned as stored; TileCompression is not applied here.
            long tileOff = _tileDataOffset + (long)e.Offset;
            return ReadBytes(tileOff, e.Length);
        }

        /// <summary>Entpackt gzip-gepackte Rohbytes, andere bleiben unveraendert.</summary>
        static byte[] MaybeDecompress(byte[] data, byte compression)
        {
            // Only gzip is unpacked; any other compression value returns the input array
            // unchanged.
            if (compression == (byte)PmCompression.GZip)
            {
                using (var ms = new MemoryStream(data))
                using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                using (var outMs = new MemoryStream())
                {
                    gz.CopyTo(outMs);
                    return outMs.ToArray();
                }
            }
            return data;
        }

        /// <summary>Deserialisiert ein PMTiles-v3-Directory in eine Entry-Liste.</summary>
        static List<Entry> DeserializeDirectory(byte[] dir)
        {
            int pos = 0;
            // Each byte carries seven bits, lowest group first, and a set high bit means another
            // byte follows: 0xAC 0x02 gives 44 + 2·128 = 300.
            ulong ReadVarint()
            {
                ulong x = 0;
                int shift = 0;
                for (;;)
                {
                    // shift above 63 stops an overlong varint that could not fit in 64 bits.
                    if (pos >= dir.Length || shift > 63)
                        throw new InvalidDataException("PMTiles directory truncated or malformed");
                    byte B = dir[pos++];
                    x |= (ulong)(B & 0x7F) << shift;
                    if ((B & 0x80) == 0) break;
                    shift += 7;
                }
                return x;
            }
            ulong count = ReadVarint();
            // jeder Eintrag belegt mindestens ein Byte in jeder der vier Spalten
            if (count > (ulong)(dir.Length - pos) / 4)
                throw new InvalidDataException($"PMTiles directory entry count {count} exceeds directory size ({dir.Length})");
            int n = (int)count;
            var tileIds = new ulong[n];
            ulong last = 0;
            // Ids are stored as deltas from the previous id: 5, 1, 3 become 5, 6, 9.
            for (int i = 0; i < n; i++) { last += ReadVarint(); tileIds[i] = last; }
            var runLengths = new uint[n];
            for (int i = 0; i < n; i++) runLengths[i] = (uint)ReadVarint();
            var lengths = new uint[n];
            for (int i = 0; i < n; i++) lengths[i] = (uint)ReadVarint();
            var offsets = new ulong[n];
            for (int i = 0; i < n; i++)
            {
                ulong read = ReadVarint();
                // A zero after the first entry means the data follows the previous entry directly
                // (offset 100, length 20 gives 120); otherwise the stored value is offset plus
                // one.
                if (read == 0 && i > 0) offsets[i] = offsets[i - 1] + (ulong)lengths[i - 1];
                else offsets[i] = read - 1;
            }
            var result = new List<Entry>(n);
            for (int i = 0; i < n; i++) result.Add(new Entry(tileIds[i], offsets[i], lengths[i], runLengths[i]));
            return result;
        }

        /// <summary>Binäre Suche im Verzeichnis nach dem größten TileId &lt;= gesuchter.</summary>
        static Entry? FindEntry(List<Entry> entries, ulong tileId)
        {
            // result stays -1 when every id is greater than the one searched for.
            int lo = 0, hi = entries.Count - 1, result = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (entries[mid].TileId <= tileId) { result = mid; lo = mid + 1; }
                else hi = mid - 1;
            }
            if (result < 0) return null;
            var entry = entries[result];
            // A leaf pointer is returned even though the tile may not be in that leaf; GetTile
            // descends into it and searches again.
            if (entry.RunLength == 0) return entry;       // Leaf-Pointer
            // A run covers TileId up to TileId + RunLength - 1: id 40 with run 3 matches 40, 41
            // and 42, but 43 gives null. The subtraction cannot underflow because the search
            // ensured entry.TileId <= tileId.
            if (tileId - entry.TileId < entry.RunLength) return entry; // verifiziere Run
            return null;
        }

        /// <summary>Konvertiert z/x/y in die PMTiles-Tile-ID (Hilbert).</summary>
        public static ulong ZxyToTileId(int z, int x, int y)
        {
            if (z > 31) throw new ArgumentException("z too large", nameof(z));
            ulong acc = 0;
            // Counts the tiles of every lower zoom, the sum of 4^t: for z = 2 that is 1 + 4 = 5.
            for (int t = 0; t < z; t++) acc += (1UL << t) * (1UL << t);
            long n = 1L << z;
            long rx, ry, d = 0;
            long tx = x, ty = y;
            // Walks the Hilbert curve from the largest quadrant down; each step adds s·s times the
            // index of the quadrant that holds the point.
            for (long s = n / 2; s > 0; s /= 2)
            {
                rx = (tx & s) > 0 ? 1 : 0;
                ry = (ty & s) > 0 ? 1 : 0;
                d += s * s * ((3 * rx) ^ ry);
                // Rotate
                if (ry == 0)
                {
                    // Flips and swaps the coordinates so that the next, smaller square has the
                    // curve's orientation.
                    if (rx == 1) { tx = s - 1 - tx; ty = s - 1 - ty; }
                    long swap = ty; ty = tx; tx = swap;
                }
            }
            // Example: z = 1, x = 1, y = 0 gives acc = 1, rx = 1, ry = 0, d = 3, so the id is 4; z
            // = 0 always gives 0.
            return acc + (ulong)d;
        }

        public void Dispose()
        {
            // Releases the view first, then the mapping, then the file; an archive built from an
            // array has none of these, so nothing is done.
            _accessor?.Dispose();
            _mmf?.Dispose();
            _stream?.Dispose();
        }

        /// <summary>
        /// TileId is the first id of the entry; with RunLength above zero, Offset and Length locate
        /// tile data that the run's ids share, and with RunLength zero they locate a leaf
        /// directory.
        /// </summary>
        readonly struct Entry
        {
            public readonly ulong TileId;
            public readonly ulong Offset;
            public readonly uint Length;
            public readonly uint RunLength;
            public Entry(ulong id, ulong off, uint len, uint run) { TileId = id; Offset = off; Length = len; RunLength = run; }
        }
    }

    /// <summary>Anzeigename einer Region aus den mitgelieferten Namen je Sprache.</summary>
    public static class RegionDisplayName
    {
        /// <summary>
        /// The catalog names are German, so a German UI prefers them over the bridge-language name.
        /// </summary>
        const string CatalogNameLanguage = "de";
        const string BridgeLanguage = "en";

        /// <summary>
        /// Zweibuchstabiger Sprachcode in Kleinbuchstaben: "de-DE" ergibt "de"; alles andere
        /// ergibt einen leeren Text.
        /// </summary>
        public static string LanguageOf(string isoCode)
        {
            if (isoCode == null || isoCode.Length == 0) return string.Empty;
            // "de-DE" gives "de", while "deu" or "-de" fail the two-letter check and give an empty
            // string.
            int rangeInset = isoCode.IndexOf('-');
            string code = rangeInset > 0 ? isoCode.Substring(0, rangeInset) : isoCode;
            if (code.Length != 2) return string.Empty;
            return code.ToLowerInvariant();
        }

        /// <summary>
        /// Reihenfolge: Name in der UI-Sprache, bei deutscher UI der Katalogname, Name in der
        /// Brückensprache <see cref="BridgeLanguage"/>, Katalogname, aufbereiteter Regionsschlüssel.
        /// </summary>
        public static string Pick(IReadOnlyDictionary<string, string> names,
            string catalogName, string regionId, string uiLanguage)
        {
            // A null or unusable UI language gives an empty code, and Lookup returns null for it.
            string code = LanguageOf(uiLanguage);
            // Name in der UI-Sprache
            string hit = Lookup(names, code);
            if (hit != null) return hit;
            // bei deutscher UI der bisherige Anzeigename vor der Brücke
            if (code == CatalogNameLanguage && catalogName != null && catalogName.Trim().Length > 0)
                return catalogName;
            // Brückensprache
            hit = Lookup(names, BridgeLanguage);
            if (hit != null) return hit;
            if (catalogName != null && catalogName.Trim().Length > 0) return catalogName;
            // Last fallback; a null region id is passed on as an empty string.
            return OfflineCoverageBounds.PrettyId(regionId ?? string.Empty);
        }

        /// <summary>
        /// Name zur Sprache, erst mit klein, dann mit groß geschriebenem Sprachcode; leere Namen
        /// zählen nicht.
        /// </summary>
        static string Lookup(IReadOnlyDictionary<string, string> names, string language)
        {
            if (names == null || language.Length == 0) return null;
            // The upper-case retry also finds names stored under keys such as "DE".
            if (names.TryGetValue(language, out string value) && !string.IsNullOrWhiteSpace(value))
                return value;
            if (names.TryGetValue(language.ToUpperInvariant(), out value) && !string.IsNullOrWhiteSpace(value))
                return value;
            return null;
        }
    }
}
