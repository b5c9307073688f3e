using SkiaSharp;

namespace DorsaTia.App.Services.Pois;

public static partial class GpiBitmapEncoder
{
    /// <summary>
    /// Schreibt <paramref name="bitmap"/> als unkomprimiertes Windows-BMP mit 24 bpp
    /// (BITMAPFILEHEADER + BITMAPINFOHEADER, Zeilen von unten nach oben, BGR, auf 4 Bytes aufgefuellt).
    /// Der Alphakanal entfaellt; der Hintergrund ist bereits eingezeichnet.
    /// </summary>
    private static byte[] EncodeBmp24(SKBitmap bitmap)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        int stride = (width * 3 + 3) & ~3;
        int pixelSize = stride * height;
        const int pixelOffset = 14 + 40;
        var bmp = new byte[pixelOffset + pixelSize];

        // BITMAPFILEHEADER
        bmp[0] = 0x42;
        bmp[1] = 0x4d;
        BitConverter.TryWriteBytes(bmp.AsSpan(2), bmp.Length);
        BitConverter.TryWriteBytes(bmp.AsSpan(10), pixelOffset);

        // BITMAPINFOHEADER
        BitConverter.TryWriteBytes(bmp.AsSpan(14), 40);
        BitConverter.TryWriteBytes(bmp.AsSpan(18), width);
        BitConverter.TryWriteBytes(bmp.AsSpan(22), height);
        BitConverter.TryWriteBytes(bmp.AsSpan(26), (short)1);
        BitConverter.TryWriteBytes(bmp.AsSpan(28), (short)24);
        BitConverter.TryWriteBytes(bmp.AsSpan(34), pixelSize);
        // 2835 Pixel je Meter = 72 dpi
        BitConverter.TryWriteBytes(bmp.AsSpan(38), 2835);
        BitConverter.TryWriteBytes(bmp.AsSpan(42), 2835);

        for (int y = 0; y < height; y++)
        {
            // BMP-Zeilen laufen von unten nach oben.
            int ziel = pixelOffset + (height - 1 - y) * stride;
            for (int x = 0; x < width; x++)
            {
                var farbe = bitmap.GetPixel(x, y);
                bmp[ziel++] = farbe.Blue;
                bmp[ziel++] = farbe.Green;
                bmp[ziel++] = farbe.Red;
            }
        }
        return bmp;
    }
}
