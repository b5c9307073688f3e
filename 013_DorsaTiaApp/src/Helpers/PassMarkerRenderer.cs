using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using SkiaSharp;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Erzeugt kleine Pass-Marker als PNG in einem temporaeren Cache-Ordner
/// und liefert sie als file://-URI.
/// </summary>
public static class PassMarkerRenderer
{
    private static readonly string CacheDir;
    /// <summary>
    /// Keys written during this process; the set starts empty, so the first request for each key
    /// after start renders it again even if its file already exists.
    /// </summary>
    private static readonly HashSet<string> _knownKeys = [];

    static PassMarkerRenderer()
    {
        CacheDir = Path.Combine(Path.GetTempPath(), "DorsaTiaPasses");
        Directory.CreateDirectory(CacheDir);
    }

    /// <summary>Pin-Marker (Kontur-Tropfen) als file://-URI.</summary>
    public static string GetPin(string hexColor)
    {
        SKColor color = ParseHex(hexColor);
        return GetOrCreate($"pin_{hexColor}", 36, canvas => DrawPin(canvas, color));
    }

    public const double PinSymbolOffsetY = 12.0;

    public static string GetCluster(string hexColor, int count)
    {
        SKColor color = ParseHex(hexColor);
        int size = ClusterCanvasSize(count);
        return GetOrCreate($"cluster_{hexColor}_{count}", size, canvas => DrawCluster(canvas, color, count, size));
    }

    /// <summary>Skalierungsfaktor eines Cluster-Kreises gegenueber dem 64er Ausgangsmotiv.</summary>
    public static double ClusterScale(int count) => ClusterCanvasSize(count) / 64.0;

    /// <summary>
    /// Grows with the order of magnitude of the count: 1, and 0 raised to 1, give (13+0)*2+4 = 30,
    /// while 10 gives (13+7)*2+4 = 44. The log term is capped at 11, so no cluster canvas exceeds
    /// (13+11)*2+4 = 52.
    /// </summary>
    private static int ClusterCanvasSize(int count) =>
        (int)Math.Ceiling(((13 + Math.Min(11, Math.Log10(Math.Max(count, 1)) * 7)) * 2 + 4));

    private static void DrawPin(SKCanvas canvas, SKColor color)
    {
        using var fill = new SKPaint { Color = color, IsAntialias = true, Style = SKPaintStyle.Fill };
        using var stroke = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2f };
        using var dot = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Fill };

        // Teardrop on the 36-pixel canvas: a 240-degree arc of radius 12 around (18,14), starting
        // at 150 degrees, joined by lines to the tip at (18,34).
        float r = 12f, cy = 2f + r;
        using var path = new SKPath();
        path.MoveTo(18f, 34f);
        path.LineTo(18f - r, cy + r * 0.55f);
        path.AddArc(new SKRect(18f - r, cy - r, 18f + r, cy + r), 150f, 240f);
        path.LineTo(18f, 34f);
        path.Close();
        // The fill comes before the white 2-pixel stroke so the outline stays on top; a white dot
        // of radius 3.4 then marks the circle's centre.
        canvas.DrawPath(path, fill);
        canvas.DrawPath(path, stroke);
        canvas.DrawCircle(18f, cy, 3.4f, dot);
    }

    /// <summary>
    /// Cluster-Kreis mit halbtransparentem Ring, weisser Kante und der Anzahl in der Mitte.
    /// </summary>
    private static void DrawCluster(SKCanvas canvas, SKColor color, int count, int size)
    {
        float c = size / 2f;
        // For the 30-pixel canvas, outerR is 13 and innerR is 13 - min(3, 2.08) = 10.92; at 52
        // pixels, outerR is 24 and the gap is capped at 3, giving innerR 21.
        float outerR = size / 2f - 2, innerR = (size / 2f - 2) - Math.Min(3f, (size / 2f - 2) * 0.16f);

        using var glow = new SKPaint { Color = color.WithAlpha(235), IsAntialias = true, Style = SKPaintStyle.Fill };
        using var ring = new SKPaint { Color = color.WithAlpha(90), IsAntialias = true, Style = SKPaintStyle.Fill };
        using var edge = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2f };

        canvas.DrawCircle(c, c, outerR, ring);
        canvas.DrawCircle(c, c, innerR, glow);
        canvas.DrawCircle(c, c, innerR, edge);

        // Counts above 999 show as "999+"; the text height is 80 percent of the outer radius.
        string label = count > 999 ? "999+" : count.ToString();
        float textSize = outerR * 0.8f;
        using var text = new SKPaint
        {
            Color = SKColors.White, IsAntialias = true, TextAlign = SKTextAlign.Center,
            FakeBoldText = true, TextSize = textSize,
        };
        using var textHalo = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 140), IsAntialias = true, TextAlign = SKTextAlign.Center,
            FakeBoldText = true, TextSize = textSize, Style = SKPaintStyle.Stroke, StrokeWidth = 2f,
        };
        SKFontMetrics metrics = text.FontMetrics;
        // Ascent is negative and descent positive, so subtracting their mean moves the baseline
        // until the glyphs are vertically centred on c; the dark stroked halo is drawn first so
        // the white text covers its inner half.
        float baseline = c - (metrics.Ascent + metrics.Descent) / 2f;
        canvas.DrawText(label, c, baseline, textHalo);
        canvas.DrawText(label, c, baseline, text);
    }

    private static SKColor ParseHex(string hex)
    {
        if (SKColor.TryParse(hex, out var c)) return c;
        // Colour strings that SKColor.TryParse rejects fall back to a mid grey.
        return new SKColor(0x88, 0x88, 0x88);
    }

    private static string GetOrCreate(string key, int size, Action<SKCanvas> draw)
    {
        // The file name is the first 8 bytes of the key's SHA-256 written as 16 lowercase hex
        // digits, so the colour string never becomes path text.
        string file = Path.Combine(CacheDir, Sha256Short(key) + ".png");
        if (!_knownKeys.Contains(key) || !File.Exists(file))
        {
            using var bitmap = new SKBitmap(size, size, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(bitmap))
            {
                // Clearing to transparent keeps everything outside the marker see-through in the
                // PNG.
                canvas.Clear(SKColors.Transparent);
                draw(canvas);
            }
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            using (var fs = File.OpenWrite(file))
                data.SaveTo(fs);
            _knownKeys.Add(key);
        }
        // Backslashes become forward slashes for the URI form.
        return "file://" + file.Replace('\\', '/');
    }

    private static string Sha256Short(string input)
    {
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(bytes.AsSpan(0, 8)).ToLowerInvariant();
    }
}
