using System.Collections.Generic;
using System.Linq;

using SkiaSharp;

using VexTile.Renderer.Mvt.AliFlux;
using VexTile.Renderer.Mvt.AliFlux.Drawing;

namespace DorsaTia.Offline;

/// <summary>
/// VexTile-Leinwand mit Schrift-Rueckfall: deckt die Stilschrift eine Beschriftung nicht ab, kommt vor dem
/// Zeichnen die Systemschrift aus <see cref="GlyphFallback"/> an die erste Stelle der Schriftliste, die den
/// ganzen Text abdeckt. So kuerzt <see cref="SkiaCanvas"/> gemischte Beschriftungen nicht ab.
/// </summary>
public sealed class FallbackSkiaCanvas : SkiaCanvas, ICanvas
{
    void ICanvas.DrawText(Point geometry, Brush style)
    {
        PreferCoveringFont(style);
        base.DrawText(geometry, style);
    }

    void ICanvas.DrawTextOnPath(List<Point> geometry, Brush style)
    {
        PreferCoveringFont(style);
        base.DrawTextOnPath(geometry, style);
    }

    /// <summary>
    /// Setzt die erste Systemschrift, die den ganzen Text abdeckt, vor die Schriftliste des Stils; deckt die
    /// erste Stilschrift den Text schon ab oder findet sich keine, bleibt die Liste wie sie ist.
    /// </summary>
    private static void PreferCoveringFont(Brush style)
    {
        string text = style?.Text;
        string[] families = style?.Paint?.TextFont;
        if (string.IsNullOrEmpty(text) || families == null || families.Length == 0)
            return;

        SKTypeface primary = SKTypeface.FromFamilyName(families[0]);
        if (primary == null || GlyphFallback.CoversText(primary, text))
            return;

        foreach (GlyphFallback.TextRun run in GlyphFallback.SplitRuns(text, primary))
        {
            SKTypeface face = run.Typeface;
            if (face == null || ReferenceEquals(face, primary) || !GlyphFallback.CoversText(face, text))
                continue;
            style.Paint.TextFont = new[] { face.FamilyName }.Concat(families).ToArray();
            return;
        }
    }
}
