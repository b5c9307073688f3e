/*
 * Builds a PMTiles v3 archive byte by byte, with a hand-encoded vector tile inside, and checks
 * that PmTilesArchive and MvtReader read it back. RoadTile builds the protobuf tile through Field,
 * Packed, Varint and Zig. Gzip compresses it, and Archive wraps it behind a 127-byte header, a
 * gzipped one-entry root directory and gzipped JSON metadata. The tests then look up tiles by
 * z/x/y, project the decoded line to latitude and longitude, and feed the reader damaged input.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using DorsaTia.Core.OfflineMaps;
using Xunit;

namespace DorsaTia.Tests.OfflineMaps;

public class PmTilesTests
{
    // Protocol-buffer writing for the test's own vector tile and PMTiles directory.
    private static void Varint(List<byte> b, ulong v)
    {
        // Base-128 varint, low seven bits first, with the high bit set on every byte but the last:
        // 300 becomes 0xAC 0x02, and 4096 becomes 0x80 0x20.
        while (v >= 0x80) { b.Add((byte)(v | 0x80)); v >>= 7; }
        b.Add((byte)v);
    }

    private static void Field(List<byte> b, int field, byte[] bytes)
    {
        // The key is the field number shifted left by three, or-ed with wire type 2
        // (length-delimited), followed by the byte length; field 3 gives key 26.
        Varint(b, (ulong)(field << 3 | 2));
        Varint(b, (ulong)bytes.Length);
        b.AddRange(bytes);
    }

    /// <summary>
    /// Values follow each other with no key or length, as in a packed repeated field; Field adds
    /// both around the result.
    /// </summary>
    private static byte[] Packed(params uint[] values)
    {
        var b = new List<byte>();
        foreach (uint v in values) Varint(b, v);
        return b.ToArray();
    }

    /// <summary>
    /// Zigzag maps signed to unsigned so small negatives stay short: 0→0, -1→1, 1→2, 2048→4096.
    /// </summary>
    private static uint Zig(int v) => (uint)((v << 1) ^ (v >> 31));

    /// <summary>Layer "roads" (extent 4096) with one line (0,0)→(2048,2048)→(4096,4096) named A1.</summary>
    internal static byte[] RoadTile()
    {
        var feature = new List<byte>();
        Field(feature, 2, Packed(0, 0));                       // tags: key 0 = value 0
        feature.AddRange(new byte[] { 3 << 3, 2 });            // type LineString
        // Geometry commands: 9 is MoveTo (id 1) with count 1, then the delta (0,0); 18 is LineTo
        // (id 2) with count 2, then two zigzagged deltas of (2048,2048), reaching (2048,2048) and
        // (4096,4096).
        Field(feature, 4, Packed(9, 0, 0, 18, Zig(2048), Zig(2048), Zig(2048), Zig(2048)));
        var value = new List<byte>();
        Field(value, 1, Encoding.UTF8.GetBytes("A1"));
        var layer = new List<byte>();
        layer.AddRange(new byte[] { 15 << 3, 2 });              // version 2
        Field(layer, 1, Encoding.UTF8.GetBytes("roads"));
        Field(layer, 2, feature.ToArray());
        Field(layer, 3, Encoding.UTF8.GetBytes("name"));
        Field(layer, 4, value.ToArray());
        // Field 5 with wire type 0 takes a plain varint key and no length; 4096 takes two bytes.
        Varint(layer, 5 << 3); Varint(layer, 4096);             // extent
        var tile = new List<byte>();
        // Field 3 of the tile message holds one layer; a tile may repeat it, and this one has a
        // single layer.
        Field(tile, 3, layer.ToArray());
        return tile.ToArray();
    }

    internal static byte[] Gzip(byte[] data)
    {
        var ms = new MemoryStream();
        // Disposing the GZipStream writes the gzip trailer before ToArray runs; leaveOpen keeps
        // the MemoryStream open for that call.
        using (var gz = new GZipStream(ms, CompressionLevel.Fastest, true)) gz.Write(data);
        return ms.ToArray();
    }

    /// <summary>A PMTiles v3 archive (zoom 0 to <paramref name="maxZoom"/>) with one gzipped tile, by default at z1/x1/y0.</summary>
    internal static byte[] Archive(byte[] tile, int z = 1, int x = 1, int y = 0, byte maxZoom = 14)
    {
        var dir = new List<byte>();
        Varint(dir, 1);                                          // one entry
        // The first entry's id is a delta from zero, so the full tile id is written.
        Varint(dir, PmTilesArchive.ZxyToTileId(z, x, y));        // tile id delta
        Varint(dir, 1);                                          // run length
        Varint(dir, (ulong)tile.Length);                         // length
        // A stored 0 would mean the tile follows the previous entry, so 1 encodes offset 0 at the
        // start of the tile data.
        Varint(dir, 1);                                          // offset + 1
        byte[] root = Gzip(dir.ToArray());
        byte[] meta = Gzip(Encoding.UTF8.GetBytes("{\"name\":\"test\"}"));
        var h = new byte[127];
        Encoding.ASCII.GetBytes("PMTiles").CopyTo(h, 0);
        h[7] = 3;
        // Header, root directory, metadata and tile data sit back to back, so each offset is the
        // previous offset plus its length.
        long rootOff = 127, metaOff = rootOff + root.Length, dataOff = metaOff + meta.Length;
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(8), (ulong)rootOff);
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(16), (ulong)root.Length);
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(24), (ulong)metaOff);
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(32), (ulong)meta.Length);
        // Leaf directories start where the tile data does and keep length 0, so there are none.
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(40), (ulong)dataOff);
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(56), (ulong)dataOff);
        BinaryPrimitives.WriteUInt64LittleEndian(h.AsSpan(64), (ulong)tile.Length);
        // Internal and tile compression are gzip (2), the tile type is vector (1), and zooms run
        // from 0 to maxZoom.
        h[97] = 2; h[98] = 2; h[99] = 1; h[100] = 0; h[101] = maxZoom;
        // The concatenation order must match the offsets written into the header.
        return h.Concat(root).Concat(meta).Concat(tile).ToArray();
    }

    [Fact]
    public void ReadsTileFromArchiveAndDecodesItsRoad()
    {
        // The tile is gzipped here; Archive gzips only the directory and the metadata.
        using var archive = new PmTilesArchive(Archive(Gzip(RoadTile())));

        Assert.Equal("{\"name\":\"test\"}", archive.GetMetadataJson());
        // Only z1/x1/y0 is in the directory, so its neighbour x0 is absent.
        Assert.Null(archive.GetTile(1, 0, 0));
        byte[] tile = archive.GetTile(1, 1, 0)!;
        // Tile 1/1/0 covers longitudes 0 to 180 and latitudes 0 to 85.0511, so pixel x 2048 of
        // 4096 maps to (1 + 0.5) / 2 × 360 − 180 = 90°.
        var lines = MvtReader.ReadLineStrings(tile, "roads", 1, 1, 0);

        var road = Assert.Single(lines);
        Assert.Equal("A1", road.Properties["name"]);
        Assert.Equal(3, road.Points.Count);
        Assert.Equal(85.0511, road.Points[0].Latitude, 3);
        Assert.Equal(0, road.Points[0].Longitude, 3);
        Assert.Equal(90, road.Points[1].Longitude, 3);
        Assert.Equal(0, road.Points[2].Latitude, 3);
        Assert.Equal(180, road.Points[2].Longitude, 3);
        // A layer name not in the tile gives an empty result, not an exception.
        Assert.Empty(MvtReader.ReadLineStrings(tile, "water", 1, 1, 0));
    }

    [Fact]
    public void RejectsWhatIsNoPmTilesV3Archive()
    {
        byte[] archive = Archive(Gzip(RoadTile()));
        // Version byte 2 must be rejected even when the rest of the archive is valid.
        archive[7] = 2;
        Assert.Throws<InvalidDataException>(() => new PmTilesArchive(archive));
        // A buffer shorter than the 127-byte header is rejected as well.
        Assert.Throws<InvalidDataException>(() => new PmTilesArchive(new byte[20]));
    }
}
