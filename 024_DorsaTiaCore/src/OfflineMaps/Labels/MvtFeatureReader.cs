// Reads features out of a Mapbox Vector Tile protobuf: an unframed Tile
// message of repeated Layer{name(1), features(2), keys(3), values(4),
// extent(5)}, each Feature{id(1), tags(2) packed uint32 pairs into
// keys/values, type(3), geometry(4) zigzag command stream with
// MoveTo/LineTo/ClosePath}. Coordinates are dequantised to the 0..1
// Mercator world square. Gzipped bodies (magic 1f 8b) are inflated first.

using System.IO;
using System.IO.Compression;
using System.Text;

namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// Every parsing step walks a byte range with a cursor passed by ref. Each loop reads a tag varint
/// and splits it into a field number (key &gt;&gt; 3) and a wire type (key &amp; 7). It handles the
/// field and wire-type pairs it knows and passes every other pair to SkipField, so unknown fields
/// are stepped over rather than rejected.
/// </summary>
public static class MvtFeatureReader
{
  /// <summary>
  /// Reads the features of the requested layers (all layers when
  /// <paramref name="layerNames"/> is null) from one protobuf tile body,
  /// dequantised to 0..1 world Mercator.
  /// Returns an empty list when none of the layers is present; throws
  /// on a malformed tile.
  /// </summary>
  public static List<MvtFeature> Read(byte[] tileData, ICollection<string> layerNames, int z, int x, int y)
  {
    if (tileData == null) throw new ArgumentNullException(nameof(tileData));

    // Inflation happens before any parsing, so every later offset refers to the inflated buffer,
    // never to the array the caller passed.
    byte[] data = MaybeGunzip(tileData);
    var result = new List<MvtFeature>();
    int pos = 0;

    // Tile message: repeated Layer (field 3).
    while (pos < data.Length)
    {
      ulong key = ReadVarint(data, ref pos);
      int field = (int)(key >> 3);
      int wire = (int)(key & 0x7);
      if (field == 3 && wire == 2)
      {
        // ParseLayer gets its own copy of the cursor and the range [pos, pos+len), so the outer
        // cursor jumps past the whole layer no matter how far ParseLayer read.
        int len = ReadLength(data, ref pos, data.Length);
        ParseLayer(data, pos, pos + len, layerNames, z, x, y, result);
        pos += len;
      }
      else
      {
        SkipField(data, ref pos, wire);
      }
    }

    return result;
  }

  // One Layer: name(1), features(2), keys(3), values(4), extent(5).
  private static void ParseLayer(byte[] data, int start, int end, ICollection<string> wanted, int z, int x, int y, List<MvtFeature> sink)
  {
    string? name = null;
    var keys = new List<string>();
    var values = new List<object>();
    // This default applies when field 5 is absent, and it is restored below when the decoded
    // extent is zero or negative.
    long extent = 4096;
    // Feature bodies are only recorded as spans here, because the name, keys, values and extent
    // may come after them in the layer. Decoding waits until the whole layer has been read.
    var featureSpans = new List<(int Start, int End)>();

    int pos = start;
    while (pos < end)
    {
      ulong key = ReadVarint(data, ref pos);
      int field = (int)(key >> 3);
      int wire = (int)(key & 0x7);
      if (field == 1 && wire == 2)
      {
        name = ReadString(data, ref pos);
      }
      else if (field == 2 && wire == 2)
      {
        int len = ReadLength(data, ref pos, end);
        featureSpans.Add((pos, pos + len));
        pos += len;
      }
      else if (field == 3 && wire == 2)
      {
        keys.Add(ReadString(data, ref pos));
      }
      else if (field == 4 && wire == 2)
      {
        int len = ReadLength(data, ref pos, end);
        values.Add(ParseValue(data, pos, pos + len));
        pos += len;
      }
      else if (field == 5 && wire == 0)
      {
        extent = (long)ReadVarint(data, ref pos);
      }
      else
      {
        SkipField(data, ref pos, wire);
      }
    }

    // The name can appear anywhere in the layer, so the filter runs only after the full pass. A
    // layer with no name is dropped even when no filter is given.
    if (name == null || (wanted != null && !wanted.Contains(name))) return;
    if (extent <= 0) extent = 4096;

    // For z=1, extent 4096 and tile x=1, scale is 1/8192 and offX is 0.5. A tile-local x of 2048
    // then maps to 0.5 + 2048/8192 = 0.75.
    double scale = 1d / (extent * (1L << z));
    double offX = (double)x / (1L << z);
    double offY = (double)y / (1L << z);

    foreach (var span in featureSpans)
    {
      MvtFeature? feature = ParseFeature(data, span.Start, span.End, name, keys, values, scale, offX, offY);
      if (feature != null) sink.Add(feature);
    }
  }

  // One Feature: id(1), tags(2) packed uint32, type(3), geometry(4) packed uint32.
  private static MvtFeature? ParseFeature(byte[] data, int start, int end, string layer, List<string> keys, List<object> values, double scale, double offX, double offY)
  {
    // The type stays 0 when field 3 is absent, and the check after the loop drops such features.
    var type = 0;
    int geometryStart = -1;
    int geometryEnd = -1;
    var properties = new Dictionary<string, object?>(StringComparer.Ordinal);

    int pos = start;
    while (pos < end)
    {
      ulong key = ReadVarint(data, ref pos);
      int field = (int)(key >> 3);
      int wire = (int)(key & 0x7);
      if (field == 2 && wire == 2)
      {
        int len = ReadLength(data, ref pos, end);
        int tagEnd = pos + len;
        while (pos < tagEnd)
        {
          // Tags are key and value index pairs. A trailing key index with no value is dropped by
          // the break, and a pair pointing outside either table is ignored. A repeated key
          // overwrites the earlier value.
          int ki = (int)ReadVarint(data, ref pos);
          if (pos >= tagEnd) break;
          int vi = (int)ReadVarint(data, ref pos);
          if (ki >= 0 && ki < keys.Count && vi >= 0 && vi < values.Count)
            properties[keys[ki]] = values[vi];
        }
        // Setting the cursor to tagEnd keeps it aligned with the declared length of the packed
        // block, even if the last varint read past that length.
        pos = tagEnd;
      }
      else if (field == 3 && wire == 0)
      {
        type = (int)ReadVarint(data, ref pos);
      }
      else if (field == 4 && wire == 2)
      {
        int len = ReadLength(data, ref pos, end);
        geometryStart = pos;
        geometryEnd = pos + len;
        pos += len;
      }
      else
      {
        SkipField(data, ref pos, wire);
      }
    }

    if (geometryStart < 0 || type < 1 || type > 3) return null;

    var rings = new List<double[]>();
    var current = new List<double>();
    // Geometry coordinates are deltas from the previous point across the whole feature, not per
    // part, so cx and cy carry over from one part to the next.
    long cx = 0;
    long cy = 0;

    int gp = geometryStart;
    while (gp < geometryEnd)
    {
      ulong cmd = ReadVarint(data, ref gp);
      int id = (int)(cmd & 0x7);
      // The low 3 bits are the command id and the rest is the repeat count. For example, 9 is
      // MoveTo with a count of 1, and 18 is LineTo with a count of 2.
      int count = (int)(cmd >> 3);
      if (id == 1) // MoveTo
      {
        // The loop also stops at the end of the geometry block, so a count larger than the
        // remaining pairs ends early.
        for (int i = 0; i < count && gp < geometryEnd; i++)
        {
          cx += ZigZag(ReadVarint(data, ref gp));
          cy += ZigZag(ReadVarint(data, ref gp));
          if (type == 1) // point: each coordinate is its own part
          {
            rings.Add(new[] { offX + cx * scale, offY + cy * scale });
          }
          else
          {
            // For lines and polygons each MoveTo starts a new part, so the part built so far is
            // stored first.
            Flush(rings, current);
            current.Add(offX + cx * scale);
            current.Add(offY + cy * scale);
          }
        }
      }
      else if (id == 2) // LineTo
      {
        for (int i = 0; i < count && gp < geometryEnd; i++)
        {
          cx += ZigZag(ReadVarint(data, ref gp));
          cy += ZigZag(ReadVarint(data, ref gp));
          current.Add(offX + cx * scale);
          current.Add(offY + cy * scale);
        }
      }
      else if (id == 7 && current.Count >= 2) // ClosePath
      {
        // ClosePath appends the part's first x and y again, which closes the ring explicitly.
        current.Add(current[0]);
        current.Add(current[1]);
      }
    }
    // This flush emits the last open part. Flush discards any part with fewer than two vertices,
    // so a lone MoveTo on a line produces nothing.
    Flush(rings, current);

    // The cast relies on the 1..3 range check above. A feature that yields no usable part returns
    // null instead of an empty feature.
    return rings.Count > 0 ? new MvtFeature(layer, (MvtGeometryType)type, rings, properties) : null;
  }

  private static void Flush(List<double[]> rings, List<double> current)
  {
    if (current.Count >= 4) rings.Add(current.ToArray());
    current.Clear();
  }

  // One Value: string(1), float(2), double(3), int64(4), uint64(5), sint64(6), bool(7).
  private static object? ParseValue(byte[] data, int start, int end)
  {
    // A Value with no recognised field comes back as an empty string. When several recognised
    // fields are present, the last one read wins.
    object? value = "";
    int pos = start;
    while (pos < end)
    {
      ulong key = ReadVarint(data, ref pos);
      int field = (int)(key >> 3);
      int wire = (int)(key & 0x7);
      switch (field)
      {
      case 1 when wire == 2:
        value = ReadString(data, ref pos);
        break;
      case 2 when wire == 5:
        if (pos + 4 > data.Length) throw new InvalidDataException("MVT: truncated float");
        // The float is widened to double, so callers see a single floating-point type.
        value = (double)BitConverter.ToSingle(data, pos);
        pos += 4;
        break;
      case 3 when wire == 1:
        if (pos + 8 > data.Length) throw new InvalidDataException("MVT: truncated double");
        value = BitConverter.ToDouble(data, pos);
        pos += 8;
        break;
      case 4 when wire == 0:
        value = (long)ReadVarint(data, ref pos);
        break;
      case 5 when wire == 0:
        value = (long)ReadVarint(data, ref pos);
        break;
      case 6 when wire == 0:
        value = ZigZag(ReadVarint(data, ref pos));
        break;
      case 7 when wire == 0:
        value = ReadVarint(data, ref pos) != 0;
        break;
      default:
        SkipField(data, ref pos, wire);
        break;
      }
    }
    return value;
  }

  // --- primitive decoding ---

  // A length must be non-negative and stay within the limit, or
  // SkipField could move pos backwards and loop forever.
  private static int ReadLength(byte[] data, ref int pos, int limit)
  {
    // A huge varint can wrap to a negative int when cast, and the check rejects it. Adding as long
    // keeps the bound test from overflowing int.
    int length = (int)ReadVarint(data, ref pos);
    if (length < 0 || pos + (long)length > limit)
      throw new InvalidDataException("MVT: invalid field length");
    return length;
  }

  private static ulong ReadVarint(byte[] data, ref int pos)
  {
    ulong result = 0;
    int shift = 0;
    while (true)
    {
      // Each byte adds its low 7 bits, least significant group first, and a set high bit means
      // another byte follows. For example, bytes AC 02 give 44 | (2 << 7) = 300.
      if (pos >= data.Length) throw new InvalidDataException("MVT: truncated varint");
      byte b = data[pos++];
      result |= (ulong)(b & 0x7f) << shift;
      if ((b & 0x80) == 0) return result;
      shift += 7;
      // The shift passes 63 only when a tenth byte still has its continuation bit set, so a varint
      // is at most ten bytes.
      if (shift > 63) throw new InvalidDataException("MVT: varint too long");
    }
  }

  /// <summary>
  /// ZigZag maps 0, 1, 2, 3, 4 to 0, -1, 1, -2, 2. For example, v=3 gives 1 ^ -1 = -2.
  /// </summary>
  private static long ZigZag(ulong v) => (long)(v >> 1) ^ -((long)(v & 1));

  private static string ReadString(byte[] data, ref int pos)
  {
    int length = ReadLength(data, ref pos, data.Length);
    string s = Encoding.UTF8.GetString(data, pos, length);
    pos += length;
    return s;
  }

  private static void SkipField(byte[] data, ref int pos, int wireType)
  {
    switch (wireType)
    {
    case 0:
      ReadVarint(data, ref pos);
      break;
    case 1:
      // Fixed-width fields advance without being read. The check after the switch rejects a step
      // past the end of the buffer.
      pos += 8;
      break;
    case 2:
      // This length is bounded by the whole buffer, not by the enclosing message.
      pos += ReadLength(data, ref pos, data.Length);
      break;
    case 5:
      pos += 4;
      break;
    default:
      throw new InvalidDataException($"MVT: unsupported wire type {wireType}");
    }
    if (pos > data.Length) throw new InvalidDataException("MVT: field exceeds buffer");
  }

  private static byte[] MaybeGunzip(byte[] data)
  {
    // Only the two-byte gzip magic is tested. Any other body is returned as the same array,
    // without a copy.
    if (data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b) return data;
    using var input = new MemoryStream(data);
    using var gzip = new GZipStream(input, CompressionMode.Decompress);
    using var output = new MemoryStream();
    gzip.CopyTo(output);
    return output.ToArray();
  }
}
