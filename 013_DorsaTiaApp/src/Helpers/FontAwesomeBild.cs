using System;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Zeichnet ein einzelnes Zeichen der mitgelieferten FontAwesome-Schrift als
/// 128-px-PNG.
/// </summary>
public static class FontAwesomeBild
{
    public const int Kantenlaenge = 128;

    /// <summary>
    /// Schreibt <paramref name="glyph"/> in <paramref name="farbe"/> als PNG nach
    /// <paramref name="pfad"/>, ohne den Hintergrund zu berühren.
    /// </summary>
    public static void SchreibePng(string glyph, IBrush farbe, string pfad)
    {
        Geometry geo = Umriss(glyph)
            ?? throw new InvalidOperationException($"Das Zeichen '{glyph}' hat keinen Umriss.");
        Rect box = geo.Bounds;
        // A glyph without area, such as a space, is rejected here because a zero width or height
        // would make the scale below divide by zero.
        if (box.Width <= 0 || box.Height <= 0)
            throw new InvalidOperationException($"Das Zeichen '{glyph}' ist leer.");

        using var bmp = new RenderTargetBitmap(new PixelSize(Kantenlaenge, Kantenlaenge));
        using (DrawingContext ctx = bmp.CreateDrawingContext())
        {
            // Die Umrissbox nichtuniform auf das ganze Kantenlaenge*Kantenlaenge-Feld strecken.
            Matrix matrix = Matrix.CreateTranslation(-box.X, -box.Y)
                        * Matrix.CreateScale(Kantenlaenge / box.Width, Kantenlaenge / box.Height);
            // The translation applies before the scale. For example, a box of 100×80 at (5,20) is
            // moved to the origin and scaled by 1.28 and 1.6, so the aspect ratio is not kept.
            using (ctx.PushTransform(matrix))
                ctx.DrawGeometry(farbe, null, geo);
        }
        using FileStream fs = File.Create(pfad);
        bmp.Save(fs);
    }

    /// <summary>
    /// Umriss eines Einzelzeichens in der mitgelieferten FontAwesome-Schrift.
    /// </summary>
    internal static Geometry? Umriss(string glyph)
    {
        var typeface = new Typeface(
            new FontFamily("avares://DorsaTia.App/Assets/Fonts/FontAwesome.otf#FontAwesome"));
        // The font size only sets the resolution of the outline, because the final size comes from
        // stretching.
        var text = new FormattedText(glyph, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            typeface, Kantenlaenge, Brushes.Black);
        // The outline is built from origin (0,0), but its bounds can be offset, which is why the
        // caller translates by box.X and box.Y.
        return text.BuildGeometry(new Point(0, 0));
    }
}
