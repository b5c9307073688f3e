using System;
using System.Collections.Concurrent;

using SkiaSharp;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Zeichnet die Karten-Nadeln (Via-, Shaping-, Start-, Ziel-, Warn-, Heim- und POI-Marker)
/// als PNG und liefert sie als base64-content://-Quelle fuer Mapsui-SymbolStyles.
/// Alle Nadeln mit Spitze sind 28 px hoch und stehen mit der Spitze auf dem unteren Rand
/// (die Aufrufer versetzen sie um 14 px nach oben).
/// </summary>
public static class PushpinRenderer
{
    /// <summary>Groesse der Shaping-Punkte; der Wert wird als Zahl 0-3 gespeichert.</summary>
    public enum ShapingSize
    {
        Thin = 0,
        Medium = 1,
        Bold = 2,
        Full = 3,
    }

    private const int PinHeight = 28;

    private static readonly ConcurrentDictionary<string, string> _cache = new(StringComparer.Ordinal);

    /// <summary>Via-Punkt: Tropfen in der Routenfarbe mit der Nummer im Kopf.</summary>
    public static string GetViaPoint(int r, int g, int b, string? label = null)
        => GetOrCreate($"via_{r}_{g}_{b}_{label}", 28, PinHeight,
            canvas => DrawDrop(canvas, 28, Color(r, g, b), SKColors.White, 2f, label));

    /// <summary>Gewaehlter Via-Punkt: wie GetViaPoint, mit gelbem Rand.</summary>
    public static string GetSelectedViaPoint(int r, int g, int b, string? label = null)
        => GetOrCreate($"viasel_{r}_{g}_{b}_{label}", 28, PinHeight,
            canvas => DrawDrop(canvas, 28, Color(r, g, b), SKColors.Yellow, 3f, label));

    /// <summary>Shaping-Punkt: kleinerer Tropfen, je nach Groesse.</summary>
    public static string GetShapingPoint(int r, int g, int b, string? label = null, ShapingSize size = ShapingSize.Full)
        => GetOrCreate($"shape_{r}_{g}_{b}_{label}_{size}", 28, PinHeight,
            canvas => DrawDrop(canvas, ShapingWidth(size), Color(r, g, b).WithAlpha(220), SKColors.White, 1.5f,
                size == ShapingSize.Full || size == ShapingSize.Bold ? label : null));

    /// <summary>Gewaehlter Shaping-Punkt: wie GetShapingPoint, mit gelbem Rand.</summary>
    public static string GetSelectedShapingPoint(int r, int g, int b, string? label = null, ShapingSize size = ShapingSize.Full)
        => GetOrCreate($"shapesel_{r}_{g}_{b}_{label}_{size}", 28, PinHeight,
            canvas => DrawDrop(canvas, ShapingWidth(size), Color(r, g, b), SKColors.Yellow, 2.5f,
                size == ShapingSize.Full || size == ShapingSize.Bold ? label : null));

    /// <summary>Start-Fahne (gruen), Mast am linken Rand.</summary>
    public static string GetStartPushpin(string? label = null)
        => GetStartPushpin(0, 160, 60, label);

    /// <summary>Start-Fahne in der Routenfarbe, Mast am linken Rand.</summary>
    public static string GetStartPushpin(int r, int g, int b, string? label = null)
        => GetOrCreate($"start_{r}_{g}_{b}_{label}", 32, PinHeight,
            canvas => DrawFlag(canvas, Color(r, g, b), label, poleLeft: true));

    /// <summary>Ziel-Fahne (rot), Mast am rechten Rand.</summary>
    public static string GetStopPushpin(string? label = null)
        => GetStopPushpin(200, 30, 30, label);

    /// <summary>Ziel-Fahne in der Routenfarbe, Mast am rechten Rand.</summary>
    public static string GetStopPushpin(int r, int g, int b, string? label = null)
        => GetOrCreate($"stop_{r}_{g}_{b}_{label}", 32, PinHeight,
            canvas => DrawFlag(canvas, Color(r, g, b), label, poleLeft: false));

    /// <summary>Warnung am Ausgangspunkt: oranges Dreieck, mittig.</summary>
    public static string GetWarningOriginPushpin()
        => GetOrCreate("warn_origin", 24, 24, canvas => DrawWarning(canvas, new SKColor(240, 140, 0)));

    /// <summary>Warnung am Zielpunkt: rotes Dreieck, mittig.</summary>
    public static string GetWarningToPushpin()
        => GetOrCreate("warn_to", 24, 24, canvas => DrawWarning(canvas, new SKColor(210, 30, 30)));

    /// <summary>Heim-Symbol, gross gezeichnet (die Aufrufer skalieren es klein).</summary>
    public static string GetHomePushpin()
        => GetOrCreate("home", 512, 512, DrawHome);

    /// <summary>Runder Hintergrund eines POI-Symbols (64 px).</summary>
    public static string GetPoiHintergrund()
        => GetOrCreate("poi_bg", 64, 64, canvas => DrawPoiBackground(canvas, new SKColor(90, 90, 90)));

    /// <summary>Runder Hintergrund eines gewaehlten POI-Symbols (64 px).</summary>
    public static string GetPoiHintergrundGewaehlt()
        => GetOrCreate("poi_bg_sel", 64, 64, canvas => DrawPoiBackground(canvas, new SKColor(230, 120, 0)));

    /// <summary>Treffer der Power-Suche: blaue Nadel, Ersatztreffer grau.</summary>
    public static string GetPowerSearchPoi(bool isFallbackItem)
        => GetOrCreate(isFallbackItem ? "power_fallback" : "power", 28, PinHeight,
            canvas => DrawDrop(canvas, 28, isFallbackItem ? new SKColor(140, 140, 140) : new SKColor(30, 110, 220),
                SKColors.White, 2f, null));

    private static int ShapingWidth(ShapingSize size) => size switch
    {
        ShapingSize.Thin => 12,
        ShapingSize.Medium => 16,
        ShapingSize.Bold => 22,
        _ => 28,
    };

    private static SKColor Color(int r, int g, int b)
        => new((byte)Math.Clamp(r, 0, 255), (byte)Math.Clamp(g, 0, 255), (byte)Math.Clamp(b, 0, 255));

    /// <summary>
    /// Tropfen mit Spitze unten in der Bildmitte; die Breite bestimmt den Kopf, die Hoehe
    /// reicht von der Spitze bis zur Kopfoberkante.
    /// </summary>
    private static void DrawDrop(SKCanvas canvas, int width, SKColor fill, SKColor edge, float edgeWidth, string? label)
    {
        float cx = 14f;
        float r = width * 0.36f - edgeWidth / 2f;
        float tipY = PinHeight - 1f;
        // The tip lies 1.6 radii below the centre; the sides touch the head at ±51.3° from the tip.
        float cy = tipY - r * 1.6f;
        const float side = 51.3f;

        using var path = new SKPath();
        path.MoveTo(cx, tipY);
        path.ArcTo(new SKRect(cx - r, cy - r, cx + r, cy + r), 90f + side, 360f - 2 * side, false);
        path.Close();

        using var fillPaint = new SKPaint { Color = fill, IsAntialias = true, Style = SKPaintStyle.Fill };
        using var edgePaint = new SKPaint { Color = edge, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = edgeWidth };
        canvas.DrawPath(path, fillPaint);
        canvas.DrawPath(path, edgePaint);

        if (!string.IsNullOrEmpty(label))
            DrawLabel(canvas, label, cx, cy, r * (label.Length > 2 ? 0.85f : 1.1f), SKColors.White);
    }

    private static void DrawFlag(SKCanvas canvas, SKColor color, string? label, bool poleLeft)
    {
        float pole = poleLeft ? 1.5f : 30.5f;
        float far = poleLeft ? 31f : 1f;
        using var polePaint = new SKPaint { Color = new SKColor(60, 60, 60), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 3f };
        canvas.DrawLine(pole, 1f, pole, PinHeight, polePaint);

        using var path = new SKPath();
        path.MoveTo(pole, 1f);
        path.LineTo(far, 1f);
        path.LineTo(far - (poleLeft ? 4f : -4f), 9f);
        path.LineTo(far, 17f);
        path.LineTo(pole, 17f);
        path.Close();
        using var fill = new SKPaint { Color = color, IsAntialias = true, Style = SKPaintStyle.Fill };
        using var edge = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f };
        canvas.DrawPath(path, fill);
        canvas.DrawPath(path, edge);

        if (!string.IsNullOrEmpty(label))
            DrawLabel(canvas, label, (pole + far) / 2f, 9f, 6.5f, SKColors.White);
    }

    private static void DrawWarning(SKCanvas canvas, SKColor color)
    {
        using var path = new SKPath();
        path.MoveTo(12f, 2f);
        path.LineTo(22.5f, 21f);
        path.LineTo(1.5f, 21f);
        path.Close();
        using var fill = new SKPaint { Color = color, IsAntialias = true, Style = SKPaintStyle.Fill };
        using var edge = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, StrokeJoin = SKStrokeJoin.Round };
        canvas.DrawPath(path, fill);
        canvas.DrawPath(path, edge);
        DrawLabel(canvas, "!", 12f, 14f, 6f, SKColors.White);
    }

    private static void DrawHome(SKCanvas canvas)
    {
        using var path = new SKPath();
        path.MoveTo(256f, 40f);
        path.LineTo(480f, 250f);
        path.LineTo(420f, 250f);
        path.LineTo(420f, 470f);
        path.LineTo(300f, 470f);
        path.LineTo(300f, 340f);
        path.LineTo(212f, 340f);
        path.LineTo(212f, 470f);
        path.LineTo(92f, 470f);
        path.LineTo(92f, 250f);
        path.LineTo(32f, 250f);
        path.Close();
        using var fill = new SKPaint { Color = new SKColor(30, 110, 220), IsAntialias = true, Style = SKPaintStyle.Fill };
        using var edge = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 24f, StrokeJoin = SKStrokeJoin.Round };
        canvas.DrawPath(path, edge);
        canvas.DrawPath(path, fill);
    }

    private static void DrawPoiBackground(SKCanvas canvas, SKColor ring)
    {
        using var fill = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Fill };
        using var edge = new SKPaint { Color = ring, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 4f };
        canvas.DrawCircle(32f, 32f, 29f, fill);
        canvas.DrawCircle(32f, 32f, 29f, edge);
    }

    /// <summary>Zentrierter Text mit dunklem Saum.</summary>
    private static void DrawLabel(SKCanvas canvas, string label, float cx, float cy, float size, SKColor color)
    {
        using var font = new SKFont(SKTypeface.Default, size * 1.1f) { Embolden = true };
        using var text = new SKPaint { Color = color, IsAntialias = true };
        using var halo = new SKPaint { Color = new SKColor(0, 0, 0, 140), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2f };
        font.GetFontMetrics(out var metrics);
        // Ascent is negative, so this places the text's vertical centre at cy.
        float baseline = cy - (metrics.Ascent + metrics.Descent) / 2f;
        canvas.DrawText(label, cx, baseline, SKTextAlign.Center, font, halo);
        canvas.DrawText(label, cx, baseline, SKTextAlign.Center, font, text);
    }

    private static string GetOrCreate(string key, int width, int height, Action<SKCanvas> draw)
        => _cache.GetOrAdd(key, _ =>
        {
            using var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                draw(canvas);
            }
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return "base64-content://" + Convert.ToBase64String(data.ToArray());
        });
}
