/*
 * Reads 16-bit elevation samples from a little-endian, strip-organised TIFF laid out as a global
 * grid of 1/60 degree per pixel, starting at 90° north and 180° west. The constructor parses the
 * first directory for size, rows per strip and the strip offset table; GetElevation turns latitude
 * and longitude into pixel coordinates and interpolates four neighbours bilinearly.
 * GetElevationSmart returns the highest pixel of the surrounding 3×3 block when that block spans
 * more than 150. Every pixel read seeks the one shared stream, so one instance cannot serve
 * several threads at once.
 */
using System.IO;

namespace DorsaTia.Elevation;

public class TiffElevationReader : IDisposable
{
    private readonly FileStream _stream;
    private readonly BinaryReader _reader;
    private readonly int _width;
    private readonly int _height;
    private readonly ulong[] _stripOffsets;
    private readonly ulong[] _stripByteCounts;
    private readonly int _rowsPerStrip;

    private const double PixelSizeDeg = 1.0 / 60.0;
    private const double OriginLon = -180;
    private const double OriginLat = 90;

    public TiffElevationReader(string path)
    {
        // Other readers can open the file, and it can be deleted, while this reader holds it.
        _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
        _reader = new BinaryReader(_stream, System.Text.Encoding.UTF8);

        var byteOrder = _reader.ReadUInt16();
        // 0x4949 is the TIFF "II" marker for little-endian byte order.
        if (byteOrder != 0x4949) throw new NotSupportedException("Nur little-endian TIFF wird unterstützt.");
        var magic = _reader.ReadUInt16();
        if (magic != 42) throw new InvalidDataException("Keine gültige TIFF-Datei.");

        var ifdOffset = _reader.ReadUInt32();
        _stream.Seek(ifdOffset, SeekOrigin.Begin);
        var entries = _reader.ReadUInt16();

        uint stripOffsetsTag = 0, stripByteCountsTag = 0;
        uint width = 0, height = 0, rowsPerStrip = 0;

        for (var i = 0; i < entries; i++)
        {
            var tag = _reader.ReadUInt16();
            _reader.ReadUInt16(); // type
            _reader.ReadUInt32(); // count
            // The value field is read as a 32-bit number whatever its type; for the strip tags it
            // is the file offset of their tables.
            var raw = _reader.ReadUInt32();

            switch (tag)
            {
                case 256: width = raw; break;
                case 257: height = raw; break;
                case 273: stripOffsetsTag = raw; break;
                case 278: rowsPerStrip = raw; break;
                case 279: stripByteCountsTag = raw; break;
            }
        }

        _width = (int)width;
        _height = (int)height;
        _rowsPerStrip = (int)rowsPerStrip;

        _stream.Seek(stripOffsetsTag, SeekOrigin.Begin);
        // Rounds the division up; for example, height 10 with 4 rows per strip gives 3 strips.
        var stripCount = (_height + _rowsPerStrip - 1) / _rowsPerStrip;
        _stripOffsets = new ulong[stripCount];
        for (var i = 0; i < stripCount; i++) _stripOffsets[i] = _reader.ReadUInt32();

        _stream.Seek(stripByteCountsTag, SeekOrigin.Begin);
        _stripByteCounts = new ulong[stripCount];
        for (var i = 0; i < stripCount; i++) _stripByteCounts[i] = _reader.ReadUInt32();
    }

    public double? GetElevation(double lat, double lon)
    {
        if (lat < -90 || lat > OriginLat) return null;
        if (lon < OriginLon || lon > 180) return null;

        // Example: lon 10.5 gives x = 190.5 × 60 = 11430, and lat 47.25 gives y = 42.75 × 60 =
        // 2565.
        var x = (lon - OriginLon) / PixelSizeDeg;
        var y = (OriginLat - lat) / PixelSizeDeg;

        var x0 = (int)Math.Floor(x);
        var y0 = (int)Math.Floor(y);
        var x1 = x0 + 1;
        var y1 = y0 + 1;

        // The right and lower neighbours are needed too, so points in the last column or row
        // return null.
        if (x0 < 0 || y0 < 0 || x1 >= _width || y1 >= _height) return null;

        var q11 = ReadPixel(x0, y0);
        var q21 = ReadPixel(x1, y0);
        var q12 = ReadPixel(x0, y1);
        var q22 = ReadPixel(x1, y1);

        var fx = x - x0;
        var fy = y - y0;

        // Interpolates along x in the upper and the lower row, then blends those two results by
        // fy.
        var elevation = q11 + fx * (q21 - q11) + fy * (
            q12 + fx * (q22 - q12) - (q11 + fx * (q21 - q11)));

        return Math.Round(elevation, 1);
    }

    public double? GetElevationSmart(double lat, double lon)
    {
        var baseEl = GetElevation(lat, lon);
        if (baseEl is null) return null;

        // Rounding picks the nearest pixel centre, unlike the floor used for interpolation.
        var offX = (lon - OriginLon) / PixelSizeDeg;
        var offY = (OriginLat - lat) / PixelSizeDeg;
        var pixX = (int)Math.Round(offX);
        var pixY = (int)Math.Round(offY);

        short minEl = 32767;
        short maxEl = -32768;
        for (var dy = -1; dy <= 1; dy++)
        for (var dx = -1; dx <= 1; dx++)
        {
            var nx = pixX + dx;
            var ny = pixY + dy;
            if (nx < 0 || ny < 0 || nx >= _width || ny >= _height) continue;
            var e = ReadPixel(nx, ny);
            if (e < minEl) minEl = e;
            if (e > maxEl) maxEl = e;
        }

        // Example: neighbours ranging from 1200 to 1400 differ by 200, so 1400 is returned.
        if (maxEl - minEl > 150) return maxEl;

        return baseEl;
    }

    private short ReadPixel(int x, int y)
    {
        // Example: with 4 rows per strip, y = 9 lies in strip 2, row 1.
        var stripIndex = y / _rowsPerStrip;
        var yInStrip = y % _rowsPerStrip;
        // Each sample is two bytes and rows are stored back to back within a strip, so the data is
        // read as uncompressed.
        var offset = (ulong)_stripOffsets[stripIndex] + ((ulong)yInStrip * (ulong)_width + (ulong)x) * 2UL;
        _stream.Seek((long)offset, SeekOrigin.Begin);
        return _reader.ReadInt16();
    }

    public void Dispose()
    {
        _reader?.Dispose();
        _stream?.Dispose();
    }
}
