using System.Security.Cryptography;
using SkiaSharp;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Kodiert Icons als 24bpp-BMP fuer GPI-Punktsymbole mit SkiaSharp. Die Bildgroesse wird auf hoechstens
/// 24 Pixel beschraenkt.
/// </summary>
public static partial class GpiBitmapEncoder
{
    /// <summary>Hintergrundfarbe, auf die das Icon gezeichnet wird (das BMP ist 24bpp ohne Alphakanal;
    /// transparente Quellbereiche nehmen diesen Farbton an).</summary>
    public static readonly SKColor Background = new(32, 32, 32);

    /// <summary>Bild ab Datei - null, wenn die Datei fehlt oder das Bild nicht lesbar ist.</summary>
    public static byte[]? FromImageFile(string? file, int size = 24)
    {
        // A missing file returns null without logging; only decode exceptions are logged.
        if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
        try
        {
            using var bitmap = SKBitmap.Decode(file);
            return bitmap == null ? null : FromBitmap(bitmap, size);
        }
        catch (Exception ex)
        {
            DebugLog.Write("GpiBitmapEncoder.FromImageFile(" + file + ") failed: " + ex.Message);
            return null;
        }
    }

    /// <summary>PNG-Bytes (oder anderes von SkiaSharp gelesenes Format) ab Speicher.</summary>
    public static byte[]? FromImageBytes(byte[]? png, int size = 24)
    {
        // Unlike FromImageFile, decode errors here are swallowed without logging.
        if (png == null || png.Length == 0) return null;
        try
        {
            using var bitmap = SKBitmap.Decode(png);
            return bitmap == null ? null : FromBitmap(bitmap, size);
        }
        catch { return null; }
    }

    /// <summary>Skaliert <paramref name="src"/> auf size x size (24 bpp BMP).</summary>
    public static byte[] FromBitmap(SKBitmap src, int size = 24)
    {
        // Sizes outside 1..24 are clamped, e.g. 64 becomes 24 and 0 becomes 1.
        size = Math.Clamp(size, 1, 24);
        using var surface = SKSurface.Create(new SKImageInfo(size, size, SKColorType.Bgra8888, SKAlphaType.Premul));
        var canvas = surface.Canvas;
        // The background is cleared first because the 24bpp output drops alpha, and transparent
        // pixels must get this colour.
        canvas.Clear(Background);
        using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true })
        {
            // das Bild vollstaendig, seitenverhaeltnistreu eingepasst und zentriert
            var factor = Math.Min((double)size / src.Width, (double)size / src.Height);
            var w = (float)(src.Width * factor);
            var h = (float)(src.Height * factor);
            var dest = new SKRect((size - w) / 2f, (size - h) / 2f, (size + w) / 2f, (size + h) / 2f);
            canvas.DrawBitmap(src, dest, paint);
        }
        // The canvas is flushed before the snapshot so that all drawing is included.
        canvas.Flush();
        using var image = surface.Snapshot();
        using var argb = SKBitmap.FromImage(image);
        return EncodeBmp24(argb);
    }

    /// <summary>SHA-1-Hexstring der BMP-Bytes.</summary>
    public static string Key(byte[] bytes) => Convert.ToHexString(SHA1.HashData(bytes));
}
