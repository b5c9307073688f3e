/*
 * Turns the bytes of one vector tile into WGS84 polylines with their properties, for a single
 * named layer. ReadLineStrings inflates gzip input if present, walks the top-level messages and
 * hands each layer slice to ParseLayer. ParseLayer gathers the layer name, the key and value
 * tables and the feature slices, then passes matching features to ParseFeature. ParseFeature
 * resolves tag indices into properties and hands line geometry to DecodeLineStringCommands, which
 * projects tile coordinates through ToLatLon and emits lines through Flush. A read position is
 * passed by ref through every step, one results list is shared as the sink, and bad input surfaces
 * as InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DorsaTia.Core.Models;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Minimal Mapbox Vector Tile (MVT v2) reader — LineString features only,
    /// no SkiaSharp dependency. Protobuf is decoded field-by-field off a raw
    /// byte[] with a small varint/zigzag cursor. Features of other geometry
    /// types are skipped.
    /// </summary>
    public static class MvtReader
    {
        /// <summary>Geometry type per the MVT v2 spec (GeomType).</summary>
        private const int GeomTypeLineString = 2;

        /// <summary>
        /// Reads LineString features from the named layer of an MVT v2 tile.
        /// Returns an empty list — never null — when the layer or its
        /// geometry is absent. Throws <see cref="InvalidDataException"/> on
        /// truncated or malformed input (caller decides whether to skip).
        /// </summary>
        public static List<MvtLineString> ReadLineStrings(
            byte[] tileData, string layerName, int z, int x, int y)
        {
            // A non-empty layerName also means a layer with no name field (name left null) can
            // never match in ParseLayer.
            if (tileData == null) throw new ArgumentNullException(nameof(tileData));
            if (string.IsNullOrEmpty(layerName))
                throw new ArgumentException("layerName required", nameof(layerName));

            // Some distributors gzip the whole tile. Detect + inflate;
            // plain MVT bytes pass through unchanged.
            var data = MaybeGunzip(tileData);
            // The single sink every ParseLayer and ParseFeature call appends to, in the order
            // features appear in the tile.
            var results = new List<MvtLineString>();

            int pos = 0;
            // Top-level Tile fields: only field 3 with wire type 2 (a layer) is read, everything
            // else is skipped by its wire type. Example: tag byte 0x1A is 26, which splits into
            // field 3, wire 2.
            while (pos < data.Length)
            {
                var (field, wire) = ReadTag(data, ref pos);
                if (field == 3 /* layers */ && wire == 2)
                {
                    int len = ReadLength(data, ref pos, data.Length);
                    // The layer is parsed in place as a slice of the same buffer; every layer with
                    // the wanted name adds to results, so layers sharing a name are merged.
                    ParseLayer(data, pos, pos + len, layerName, z, x, y, results);
                    // Advances by the declared length no matter how far ParseLayer read inside the
                    // slice.
                    pos += len;
                }
                else SkipField(data, ref pos, wire);
            }
            return results;
        }

        /// <summary>
        /// Reads a layer in two phases: first every field is scanned and feature bounds are only
        /// recorded, then features are decoded once the name, extent and key/value tables are all
        /// known.
        /// </summary>
        private static void ParseLayer(byte[] data, int start, int end,
            string wantedName, int z, int x, int y, List<MvtLineString> sink)
        {
            string name = null;
            var keys = new List<string>();
            var values = new List<object?>();
            // Default tile extent when the layer has no field 5.
            long extent = 4096;
            // (featureStart,featureEnd) slices decoded after the layer's
            // header fields are known (tables can precede or follow features)
            var featureSlices = new List<(int Start, int End)>();

            int pos = start;
            while (pos < end)
            {
                var (field, wire) = ReadTag(data, ref pos);
                switch (field)
                {
                    case 1 /* name */ when wire == 2:
                        name = ReadString(data, ref pos);
                        break;
                    case 2 /* features */ when wire == 2:
                        int fLen = ReadLength(data, ref pos, end);
                        featureSlices.Add((pos, pos + fLen));
                        pos += fLen;
                        break;
                    case 3 /* keys */ when wire == 2:
                        // Keys and values are stored in arrival order; a feature's tag indices
                        // point into these lists.
                        keys.Add(ReadString(data, ref pos));
                        break;
                    case 4 /* values */ when wire == 2:
                        int vLen = ReadLength(data, ref pos, end);
                        values.Add(ParseValue(data, pos, pos + vLen));
                        pos += vLen;
                        break;
                    case 5 /* extent */ when wire == 0:
                        extent = (long)ReadVarint(data, ref pos);
                        break;
                    default:
                        SkipField(data, ref pos, wire);
                        break;
                }
            }

            // The name check runs only after the whole layer has been scanned, so a layer with
            // another name is still fully walked and can still throw on malformed bytes.
            if (!string.Equals(name, wantedName, StringComparison.Ordinal)) return;
            // A zero extent, or a varint so large the cast to long makes it negative, falls back
            // to 4096 so ToLatLon never divides by zero or flips the tile.
            if (extent <= 0) extent = 4096;

            foreach (var (fs, fe) in featureSlices)
                ParseFeature(data, fs, fe, keys, values, extent, z, x, y, sink);
        }

        /// <summary>
        /// Decodes one feature: collects properties and geometry type in any field order, then
        /// decodes geometry only for LineString features.
        /// </summary>
        private static void ParseFeature(byte[] data, int start, int end,
            List<string> keys, List<object?> values, long extent, int z, int x, int y,
            List<MvtLineString> sink)
        {
            int geomType = 0;
            (int Start, int End)? geomSlice = null;
            // Ordinal keys; when a later tag pair repeats a key, its value overwrites the earlier
            // one.
            var props = new Dictionary<string, object?>(StringComparer.Ordinal);

            int pos = start;
            while (pos < end)
            {
                var (field, wire) = ReadTag(data, ref pos);
                switch (field)
                {
                    case 2 /* tags */ when wire == 2:
                        int len = ReadLength(data, ref pos, end);
                        var sliceEnd = pos + len;
                        // Tags are a packed run of key-index, value-index pairs into the layer
                        // tables.
                        while (pos < sliceEnd)
                        {
                            int keyIdx = (int)ReadVarint(data, ref pos);
                            // With an odd number of varints the trailing key has no value and is
                            // ignored.
                            if (pos >= sliceEnd) break; // odd tag pair — drop, keep parsing
                            int valIdx = (int)ReadVarint(data, ref pos);
                            // Out-of-range indices are skipped rather than raising an error.
                            if (keyIdx >= 0 && keyIdx < keys.Count &&
                                valIdx >= 0 && valIdx < values.Count)
                                props[keys[keyIdx]] = values[valIdx];
                        }
                        // Puts the cursor at the end of the packed slice whichever way the loop
                        // ended.
                        pos = sliceEnd;
                        break;
                    case 3 /* type */ when wire == 0:
                        geomType = (int)ReadVarint(data, ref pos);
                        break;
                    case 4 /* geometry */ when wire == 2:
                        int gLen = ReadLength(data, ref pos, end);
                        // Only the slice bounds are kept; if a feature has several geometry
                        // fields, the last one is used.
                        geomSlice = (pos, pos + gLen);
                        pos += gLen;
                        break;
                    default:
                        SkipField(data, ref pos, wire);
                        break;
                }
            }

            // Checked after the loop because type and geometry may arrive in either order; a
            // missing type (left 0), any other type or missing geometry drops the feature.
            if (geomType != GeomTypeLineString || geomSlice is null) return;
            // Non-empty properties are copied into a new dictionary, empty ones share EmptyProps;
            // either way every line string produced from this feature gets the same instance.
            IReadOnlyDictionary<string, object?> featureProps = props.Count != 0
                ? new Dictionary<string, object?>(props, StringComparer.Ordinal)
                : EmptyProps;
            DecodeLineStringCommands(data, geomSlice.Value.Start,
                                    geomSlice.Value.End, extent, z, x, y, featureProps, sink);
        }

        /// <summary>
        /// Runs the geometry command stream and builds one point list per MoveTo, emitting each
        /// finished list through Flush.
        /// </summary>
        private static void DecodeLineStringCommands(byte[] data, int start, int end,
            long extent, int z, int x, int y,
            IReadOnlyDictionary<string, object?> props, List<MvtLineString> sink)
        {
            // MVT command encoding: id = (count << 3) | cmd; coords are
            // zigzag-varint deltas.
            long px = 0, py = 0;
            // Stays null until the first MoveTo, so LineTo points read before it are not kept.
            List<GeoLocation>? current = null;

            int pos = start;
            while (pos < end)
            {
                var header = ReadVarint(data, ref pos);
                int cmd = (int)(header & 0x7);
                // Example: header 9 is (1 << 3) | 1, a MoveTo with one point; header 18 is (2 <<
                // 3) | 2, a LineTo with two points. Any other command id matches no case and
                // consumes no bytes.
                int count = (int)(header >> 3);
                switch (cmd)
                {
                    case 1: // MoveTo: begins a new line string
                        // The px and py cursor is never reset, so deltas carry across commands and
                        // across line strings. Example: MoveTo(+10,+20) then LineTo(+5,-3) gives
                        // tile points (10,20) and (15,17). The pos < end test stops early when
                        // count is larger than the data that is left.
                        for (int i = 0; i < count && pos < end; i++)
                        {
                            px += ZigZag(ReadVarint(data, ref pos));
                            py += ZigZag(ReadVarint(data, ref pos));
                            // Each MoveTo point closes the line being built before it starts a new
                            // one.
                            Flush(sink, ref current, props);
                            current = new List<GeoLocation> { ToLatLon(px, py, extent, z, x, y) };
                        }
                        break;
                    case 2: // LineTo: extends the open line string
                        for (int i = 0; i < count && pos < end; i++)
                        {
                            px += ZigZag(ReadVarint(data, ref pos));
                            py += ZigZag(ReadVarint(data, ref pos));
                            // Without an open line the point is dropped, but the cursor has
                            // already moved, so later deltas stay correct.
                            current?.Add(ToLatLon(px, py, extent, z, x, y));
                        }
                        break;
                    // cmd 7 (ClosePath) carries no coordinates.
                }
            }
            // Emits the line still open when the commands run out.
            Flush(sink, ref current, props);
        }

        /// <summary>
        /// Keeps only lines of at least two points, so a lone MoveTo yields nothing; current is
        /// always cleared.
        /// </summary>
        private static void Flush(List<MvtLineString> sink, ref List<GeoLocation>? current,
                                  IReadOnlyDictionary<string, object?> props)
        {
            if (current != null && current.Count >= 2)
                sink.Add(new MvtLineString(current, props));
            current = null;
        }

        /// <summary>
        /// Maps a tile-local point to WGS84 with the Web Mercator tile formulas: the tile offset
        /// plus px/extent over n tiles per axis gives the fraction of the world's width.
        /// </summary>
        private static GeoLocation ToLatLon(long px, long py, long extent, int z, int x, int y)
        {
            double n = 1 << z;
            double lon = (x + (double)px / extent) / n * 360.0 - 180.0;
            // Example at z 0, tile 0/0, extent 4096: px = py = 2048 gives lon 0, lat 0; py = 0
            // gives atan(sinh(pi)), about 85.05 degrees north.
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * ((y + (double)py / extent) / n)))) * 180.0 / Math.PI;
            return new GeoLocation(lat, lon);
        }

        // ---------- protobuf wire primitives ----------

        /// <summary>Splits a tag varint — tag = field&lt;&lt;3 | wire.</summary>
        private static (int Field, int Wire) ReadTag(byte[] data, ref int pos)
        {
            var tag = ReadVarint(data, ref pos);
            // The low three bits are the wire type and the rest is the field number.
            return ((int)(tag >> 3), (int)(tag & 0x7));
        }
        private static int ReadLength(byte[] data, ref int pos, int limit)
        {
            var len = (int)ReadVarint(data, ref pos);
            // The cast can make a huge varint negative, and the long sum avoids int overflow;
            // limit is the end of the enclosing message, so a child cannot run past its parent.
            if (len < 0 || (long)pos + len > limit)
                throw new InvalidDataException("MVT: invalid field length");
            return len;
        }
        private static ulong ReadVarint(byte[] data, ref int pos)
        {
            ulong result = 0;
            // Seven payload bits per byte, low group first, at most ten bytes. Example: 0x96 0x01
            // gives 0x16 | (1 << 7) = 150.
            for (int shift = 0; shift <= 63; shift += 7)
            {
                if (pos >= data.Length) throw new InvalidDataException("MVT: truncated varint");
                byte b = data[pos++];
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return result;
            }
            throw new InvalidDataException("MVT: varint too long");
        }
        /// <summary>
        /// Maps 0, 1, 2, 3 to 0, -1, 1, -2; example v = 3: (3 &gt;&gt; 1) ^ -(1) = 1 ^ -1 = -2.
        /// </summary>
        private static long ZigZag(ulong v) => (long)(v >> 1) ^ -((long)(v & 1));
        private static string ReadString(byte[] data, ref int pos)
        {
            // The length is checked against the whole buffer, and the bytes are decoded as UTF-8.
            int len = (int)ReadVarint(data, ref pos);
            if (len < 0 || pos + len > data.Length) throw new InvalidDataException("MVT: truncated string");
            var s = Encoding.UTF8.GetString(data, pos, len);
            pos += len;
            return s;
        }
        private static float ReadFloat(byte[] data, ref int pos)
        {
            if (pos + 4 > data.Length) throw new InvalidDataException("MVT: truncated float");
            var f = BitConverter.ToSingle(data, pos);
            pos += 4;
            return f;
        }
        private static double ReadDouble(byte[] data, ref int pos)
        {
            if (pos + 8 > data.Length) throw new InvalidDataException("MVT: truncated double");
            var d = BitConverter.ToDouble(data, pos);
            pos += 8;
            return d;
        }
        /// <summary>
        /// Skips one field by protobuf wire type; any wire type outside 0, 1, 2 and 5 throws.
        /// </summary>
        private static void SkipField(byte[] data, ref int pos, int wireType)
        {
            switch (wireType)
            {
                case 0: ReadVarint(data, ref pos); break;                    // varint
                case 1: pos += 8; break;                                     // fixed64
                case 2: pos += ReadLength(data, ref pos, data.Length); break; // len-delimited
                case 5: pos += 4; break;                                     // fixed32
                default: throw new InvalidDataException($"MVT: unsupported wire type {wireType}");
            }
            // Fixed-width skips only move pos, so overrun is detected here after the move.
            if (pos > data.Length) throw new InvalidDataException("MVT: field exceeds buffer");
        }

        // --------- Value oneof decode ---------
        // 1 string(2), 2 float(5), 3 double(1), 4 int64(0), 5 uint64(0),
        // 6 sint64/zigzag(0), 7 bool(0)
        private static object? ParseValue(byte[] data, int start, int end)
        {
            // A value message with no recognised field yields an empty string; when several fields
            // are present, the last one wins.
            object? result = string.Empty;
            int pos = start;
            while (pos < end)
            {
                var (field, wire) = ReadTag(data, ref pos);
                switch (field)
                {
                    case 1 when wire == 2: result = ReadString(data, ref pos); break;
                    // Floats are widened to double and both unsigned and signed integers are
                    // stored as long, so properties only hold string, double, long or bool.
                    case 2 when wire == 5: result = (double)ReadFloat(data, ref pos); break;
                    case 3 when wire == 1: result = ReadDouble(data, ref pos); break;
                    case 4 when wire == 0: result = (long)ReadVarint(data, ref pos); break;
                    case 5 when wire == 0: result = (long)ReadVarint(data, ref pos); break;
                    case 6 when wire == 0: result = ZigZag(ReadVarint(data, ref pos)); break;
                    case 7 when wire == 0: result = ReadVarint(data, ref pos) != 0; break;
                    default: SkipField(data, ref pos, wire); break;
                }
            }
            return result;
        }

        private static readonly IReadOnlyDictionary<string, object?> EmptyProps =
            new Dictionary<string, object?>(StringComparer.Ordinal);

        /// <summary>Detect gzip magic and inflate once; cheap no-op otherwise.</summary>
        private static byte[] MaybeGunzip(byte[] data)
        {
            // Only input starting with the gzip magic bytes 0x1F 0x8B is inflated; anything else
            // is returned as the same array.
            if (data.Length < 2 || data[0] != 0x1F || data[1] != 0x8B) return data;
            using var src = new MemoryStream(data);
            using var gz = new System.IO.Compression.GZipStream(
                src, System.IO.Compression.CompressionMode.Decompress);
            using var dst = new MemoryStream();
            // The whole tile is decompressed into memory before parsing begins.
            gz.CopyTo(dst);
            return dst.ToArray();
        }

        /// <summary>One decoded feature: an ordered WGS84 polyline plus its properties.</summary>
        public sealed class MvtLineString
        {
            /// <summary>
            /// Stores the given list and dictionary as passed.
            /// </summary>
            public MvtLineString(IReadOnlyList<GeoLocation> points,
                                 IReadOnlyDictionary<string, object?> properties)
            {
                Points = points;
                Properties = properties;
            }

            /// <summary>Vertices in draw order, WGS84 (already converted from tile space).</summary>
            public IReadOnlyList<GeoLocation> Points { get; }

            /// <summary>Raw MVT property values (string/double/long/bool).</summary>
            public IReadOnlyDictionary<string, object?> Properties { get; }
        }
    }
}
