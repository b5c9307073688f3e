/*
 * Decodes a Mapbox Vector Tile protobuf, gzip-compressed or not, and extracts the line-string
 * features of one named layer as latitude/longitude point lists. ReadLineStrings walks the
 * top-level tile message and hands each layer message to ParseLayer. ParseLayer gathers the
 * layer's name, its key and value tables and its feature byte ranges, then passes the features of
 * a matching layer to ParseFeature. ParseFeature resolves tag index pairs against those tables,
 * decodes the MoveTo/LineTo command stream into tile-local coordinates and projects every point
 * with ToLatLon using the tile's z/x/y. The wire helpers advance a position passed by ref and
 * throw InvalidDataException on truncated or oversized input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.OfflineMaps;

public static class MvtReader
{
    /// <summary>
    /// Geometry type value the MVT format gives line strings; ParseFeature drops features of any
    /// other type.
    /// </summary>
    private const int GeomTypeLineString = 2;

    /// <summary>
    /// One decoded line with at least two points, since Flush discards shorter runs, plus its
    /// feature's attributes, which several lines cut from one feature may share.
    /// </summary>
    public sealed class MvtLineString(IReadOnlyList<GeoLocation> points, IReadOnlyDictionary<string, object> properties)
    {
        public IReadOnlyList<GeoLocation> Points { get; } = points;
        public IReadOnlyDictionary<string, object> Properties { get; } = properties;
    }

    /// <summary>
    /// x and y are the tile column and row at zoom z; they are needed to turn tile-local
    /// coordinates into lat/lon. An empty list means the layer was absent or held no line features.
    /// </summary>
    public static List<MvtLineString> ReadLineStrings(byte[] tileData, string layerName, int z, int x, int y)
    {
        if (tileData == null) throw new ArgumentNullException(nameof(tileData));
        if (string.IsNullOrEmpty(layerName)) throw new ArgumentException("layerName required", nameof(layerName));

        var data = MaybeGunzip(tileData);
        var result = new List<MvtLineString>();

        int pos = 0;
        while (pos < data.Length)
        {
            // Tag 0x1A, that is field 3 with wire type 2, marks a layer message; anything else at
            // this level is skipped by its wire type.
            var (field, wire) = ReadTag(data, ref pos);
            if (field == 3 && wire == 2)
            {
                int len = ReadLength(data, ref pos, data.Length);
                ParseLayer(data, pos, pos + len, layerName, z, x, y, result);
                // ParseLayer works on its own copy of the range and does not move pos, so the skip
                // past the layer happens here.
                pos += len;
            }
            else
            {
                SkipField(data, ref pos, wire);
            }
        }
        return result;
    }

    /// <summary>
    /// Shared empty attribute map for features without tags, so such features don't each allocate a
    /// dictionary.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, object> EmptyProps =
        new Dictionary<string, object>(StringComparer.Ordinal);

    /// <summary>
    /// Features are first recorded only as byte ranges, because they refer to keys and values by
    /// index, and the name, keys and values may come after them in the layer message. Decoding
    /// starts once the whole layer has been read and its name matches.
    /// </summary>
    private static void ParseLayer(byte[] data, int start, int end, string wantedName,
        int z, int x, int y, List<MvtLineString> sink)
    {
        string? name = null;
        var keys = new List<string>();
        var values = new List<object>();
        // 4096 applies when the layer states no extent; a zero or negative value is reset to it
        // below, so ToLatLon never divides by zero.
        long extent = 4096;
        var featureRanges = new List<(int Start, int End)>();

        int pos = start;
        while (pos < end)
        {
            var (field, wire) = ReadTag(data, ref pos);
            switch (field)
            {
                case 1 when wire == 2: name = ReadString(data, ref pos); break;
                case 2 when wire == 2:
                    int fl = ReadLength(data, ref pos, end);
                    featureRanges.Add((pos, pos + fl));
                    pos += fl;
                    break;
                case 3 when wire == 2: keys.Add(ReadString(data, ref pos)); break;
                case 4 when wire == 2:
                    int vl = ReadLength(data, ref pos, end);
                    values.Add(ParseValue(data, pos, pos + vl));
                    pos += vl;
                    break;
                case 5 when wire == 0: extent = (long)ReadVarint(data, ref pos); break;
                default: SkipField(data, ref pos, wire); break;
            }
        }

        // A layer without a name field never matches, because layerName must be non-empty.
        if (!string.Equals(name, wantedName, StringComparison.Ordinal)) return;
        if (extent <= 0) extent = 4096;

        foreach (var (fs, fe) in featureRanges)
            ParseFeature(data, fs, fe, keys, values, extent, z, x, y, sink);
    }

    private static void ParseFeature(byte[] data, int start, int end,
        List<string> keys, List<object> values, long extent, int z, int x, int y,
        List<MvtLineString> sink)
    {
        int geomType = 0;
        (int Start, int End)? geomRange = null;
        var props = new Dictionary<string, object>(StringComparer.Ordinal);

        int pos = start;
        while (pos < end)
        {
            var (field, wire) = ReadTag(data, ref pos);
            switch (field)
            {
                // Packed list of alternating key and value indices; 0,2,1,0 sets keys[0]=values[2]
                // and keys[1]=values[0]. Out-of-range pairs are ignored, a key left without a
                // value is dropped, and a repeated key keeps its last value.
                case 2 when wire == 2:
                    int tl = ReadLength(data, ref pos, end);
                    int tagEnd = pos + tl;
                    while (pos < tagEnd)
                    {
                        int keyIdx = (int)ReadVarint(data, ref pos);
                        if (pos >= tagEnd) break;
                        int valIdx = (int)ReadVarint(data, ref pos);
                        if (keyIdx >= 0 && keyIdx < keys.Count && valIdx >= 0 && valIdx < values.Count)
                            props[keys[keyIdx]] = values[valIdx];
                    }
                    // Realigns to the declared end of the packed field even if the last varint was
                    // cut short or ran past it.
                    pos = tagEnd;
                    break;
                case 3 when wire == 0: geomType = (int)ReadVarint(data, ref pos); break;
                case 4 when wire == 2:
                    int gl = ReadLength(data, ref pos, end);
                    geomRange = (pos, pos + gl);
                    pos += gl;
                    break;
                default: SkipField(data, ref pos, wire); break;
            }
        }

        // A feature without a type field keeps geomType 0 and is skipped like any feature that
        // isn't a line.
        if (geomType != GeomTypeLineString || geomRange == null)
            return;

        IReadOnlyDictionary<string, object> propsView = props.Count > 0
            ? new Dictionary<string, object>(props, StringComparer.Ordinal)   // defensive copy so callers can't mutate
            : EmptyProps;

        // Decode command/parameter stream.
        long cx = 0, cy = 0;
        List<GeoLocation>? cur = null;
        int gp = geomRange.Value.Start;
        int gpEnd = geomRange.Value.End;
        while (gp < gpEnd)
        {
            // The low 3 bits hold the command id and the rest the repeat count: 9 is one MoveTo,
            // 18 is two LineTos. Coordinates are zigzag deltas carried across the whole feature,
            // so cx and cy are never reset between parts. Any other command id consumes only this
            // header varint.
            ulong cmdInt = ReadVarint(data, ref gp);
            int cmd = (int)(cmdInt & 0x7);
            int count = (int)(cmdInt >> 3);
            switch (cmd)
            {
                case 1: // MoveTo
                    for (int i = 0; i < count && gp < gpEnd; i++)
                    {
                        cx += ZigZag(ReadVarint(data, ref gp));
                        cy += ZigZag(ReadVarint(data, ref gp));
                        // Each MoveTo closes the line in progress and opens a new one, so a
                        // multi-part feature yields several MvtLineString objects that share one
                        // attribute map.
                        Flush(sink, ref cur, propsView);
                        cur = new List<GeoLocation> { ToLatLon(cx, cy, extent, z, x, y) };
                    }
                    break;
                case 2: // LineTo
                    for (int i = 0; i < count && gp < gpEnd; i++)
                    {
                        cx += ZigZag(ReadVarint(data, ref gp));
                        cy += ZigZag(ReadVarint(data, ref gp));
                        // A LineTo before any MoveTo has no line to extend and is dropped.
                        cur?.Add(ToLatLon(cx, cy, extent, z, x, y));
                    }
                    break;
            }
        }
        // Emits the last open line, which no later MoveTo will flush.
        Flush(sink, ref cur, propsView);
    }

    private static void Flush(List<MvtLineString> sink, ref List<GeoLocation>? current,
        IReadOnlyDictionary<string, object> props)
    {
        // A lone MoveTo point therefore produces nothing.
        if (current != null && current.Count >= 2) sink.Add(new MvtLineString(current, props));
        current = null;
    }

    // Web Mercator tile→lat/lon.
    private static GeoLocation ToLatLon(long px, long py, long extent, int z, int x, int y)
    {
        // n tiles span each axis at zoom z, and fx, fy give the point's position in tile units.
        // For z=0, x=y=0, px=py=2048 and extent 4096, fx=fy=0.5, which gives lon 0 and lat
        // atan(sinh(0)) = 0.
        double n = 1 << z;
        double fx = x + (double)px / extent;
        double fy = y + (double)py / extent;
        double lon = fx / n * 360.0 - 180.0;
        double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * fy / n))) * 180.0 / Math.PI;
        return new GeoLocation(lat, lon);
    }

    // ---------------- value decoding ----------------

    private static object ParseValue(byte[] data, int start, int end)
    {
        // A value message with no recognised field decodes as an empty string; if it holds several
        // fields, the last one wins.
        object val = string.Empty;
        int pos = start;
        while (pos < end)
        {
            var (field, wire) = ReadTag(data, ref pos);
            switch (field)
            {
                case 1 when wire == 2: val = ReadString(data, ref pos); break;
                // Fields follow the MVT value message: 1 string, 2 float widened to double, 3
                // double, 4 and 5 int and uint kept as long, 6 zigzag sint, 7 bool.
                case 2 when wire == 5: val = (double)ReadFloat(data, ref pos); break;
                case 3 when wire == 1: val = ReadDouble(data, ref pos); break;
                case 4 when wire == 0: val = (long)ReadVarint(data, ref pos); break;
                case 5 when wire == 0: val = (long)ReadVarint(data, ref pos); break;
                case 6 when wire == 0: val = ZigZag(ReadVarint(data, ref pos)); break;
                case 7 when wire == 0: val = ReadVarint(data, ref pos) != 0; break;
                default: SkipField(data, ref pos, wire); break;
            }
        }
        return val;
    }

    // ---------------- wire primitives ----------------

    private static (int Field, int Wire) ReadTag(byte[] data, ref int pos)
    {
        ulong tag = ReadVarint(data, ref pos);
        return ((int)(tag >> 3), (int)(tag & 0x7));
    }

    private static int ReadLength(byte[] data, ref int pos, int limit)
    {
        int len = (int)ReadVarint(data, ref pos);
        // limit is the end of the enclosing message, so a field cannot extend past its parent.
        if (len < 0 || (long)pos + len > limit)
            throw new InvalidDataException("MVT: invalid field length");
        return len;
    }

    /// <summary>
    /// Little-endian base-128: each byte carries 7 payload bits, and a set high bit means more
    /// bytes follow. Bytes 0xAC 0x02 give 0x2C + (2 &lt;&lt; 7) = 300. A tenth byte that still
    /// signals continuation throws.
    /// </summary>
    private static ulong ReadVarint(byte[] data, ref int pos)
    {
        ulong result = 0;
        int shift = 0;
        while (true)
        {
            if (pos >= data.Length) throw new InvalidDataException("MVT: truncated varint");
            byte b = data[pos++];
            result |= (ulong)(b & 0x7F) << shift;
            if ((b & 0x80) == 0) return result;
            shift += 7;
            if (shift > 63) throw new InvalidDataException("MVT: varint too long");
        }
    }

    /// <summary>
    /// Maps zigzag values back to signed: 0→0, 1→-1, 2→1, 3→-2, 4→2.
    /// </summary>
    private static long ZigZag(ulong v) => (long)(v >> 1) ^ -(long)(v & 1);

    private static string ReadString(byte[] data, ref int pos)
    {
        int len = (int)ReadVarint(data, ref pos);
        if (len < 0 || pos + len > data.Length) throw new InvalidDataException("MVT: truncated string");
        string s = Encoding.UTF8.GetString(data, pos, len);
        pos += len;
        return s;
    }

    private static float ReadFloat(byte[] data, ref int pos)
    {
        if (pos + 4 > data.Length) throw new InvalidDataException("MVT: truncated float");
        float f = BitConverter.ToSingle(data, pos);
        pos += 4;
        return f;
    }

    private static double ReadDouble(byte[] data, ref int pos)
    {
        if (pos + 8 > data.Length) throw new InvalidDataException("MVT: truncated double");
        double f = BitConverter.ToDouble(data, pos);
        pos += 8;
        return f;
    }

    private static void SkipField(byte[] data, ref int pos, int wireType)
    {
        // Handles varint, 8-byte fixed, length-delimited and 4-byte fixed fields; the group wire
        // types 3 and 4 throw.
        switch (wireType)
        {
            case 0: ReadVarint(data, ref pos); break;
            case 1: pos += 8; break;
            case 2: pos += ReadLength(data, ref pos, data.Length); break;
            case 5: pos += 4; break;
            default: throw new InvalidDataException($"MVT: unsupported wire type {wireType}");
        }
        if (pos > data.Length) throw new InvalidDataException("MVT: field exceeds buffer");
    }

    private static byte[] MaybeGunzip(byte[] data)
    {
        // Input starting with the gzip magic bytes 0x1F 0x8B is inflated; anything else is treated
        // as raw protobuf and returned unchanged.
        if (data.Length >= 2 && data[0] == 0x1F && data[1] == 0x8B)
        {
            using var src = new MemoryStream(data);
            using var gz = new GZipStream(src, CompressionMode.Decompress);
            using var dst = new MemoryStream();
            gz.CopyTo(dst);
            return dst.ToArray();
        }
        return data;
    }
}
