/*
 * Draws the placed offline map labels onto a Skia canvas for Mapsui's style rendering, and also
 * acts as the text measurer for the label layout. Draw accepts a layer only if it is an
 * OfflineLabelOverlay. Under a lock, it then works out the visible tile range from the viewport
 * and asks OfflineLabelLayout to place labels from the source's tiles. Each placed label is drawn
 * from cached glyph outlines. Outlines are built once per style and text at a fixed reference size
 * and scaled at draw time, so measuring and drawing share one cache. The placed labels and their
 * keys are written back to the overlay, and the previous keys are handed to the next layout.
 */
using System;
using System.Collections.Generic;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps.Labels;

namespace DorsaTia.App.Maps
{
    public sealed class OfflineLabelRenderer : ISkiaStyleRenderer, ILabelTextMeasurer
    {
        /// <summary>
        /// Half the side of the square projected world in map units; TryGetView divides centre
        /// coordinates by it to get positions normalized to 0..1.
        /// </summary>
        internal const double Half = 20037508.342789244;
        private const double EarthCircumference = 2 * Half;
        /// <summary>
        /// Outlines are built at this text size and scaled by FontSize / ReferenceSize when drawn,
        /// e.g. a 20 px label is drawn at scale 0.5.
        /// </summary>
        private const float ReferenceSize = 40f;
        /// <summary>
        /// Once the shape cache holds more entries than this at the end of a render, it is emptied
        /// completely.
        /// </summary>
        private const int MaxCachedTexts = 6000;

        /// <summary>
        /// Shared instance; the constructor stays public, so other instances can exist, each with
        /// its own cache and lock.
        /// </summary>
        public static readonly OfflineLabelRenderer Instance = new OfflineLabelRenderer();
        public OfflineLabelRenderer() { }

        private readonly object _gate = new object();
        /// <summary>
        /// Keyed by a two-letter style prefix plus the text (see GetShape), compared ordinally.
        /// </summary>
        private readonly Dictionary<string, TextShape> _shapes =
            new Dictionary<string, TextShape>(StringComparer.Ordinal);

        /// <summary>
        /// Returns false for any other layer so Mapsui handles it normally; for the overlay it
        /// returns true even when rendering throws, and the exception is only logged.
        /// </summary>
        public bool Draw(SKCanvas canvas, Viewport viewport, ILayer layer, IFeature feature, IStyle style, RenderService renderService, long iteration)
        {
            var overlay = layer as OfflineLabelOverlay;
            if (overlay == null) return false;

            try
            {
                // Serializes rendering and cache access, since the Dictionary caches are not
                // thread-safe.
                lock (_gate) Render(canvas, viewport, overlay);
            }
            catch (Exception exception)
            {
                DebugLog.Write("[OfflineLabels] Zeichnen fehlgeschlagen: " + exception.Message);
            }
            return true; // belegt - die generische Symbol-Behandlung ueberspringen
        }

        private void Render(SKCanvas canvas, Viewport viewport, OfflineLabelOverlay overlay)
        {
            var s = overlay.CurrentSource();
            // Without data the overlay's placed labels are cleared, while LastPlacedKeys keeps its
            // last value.
            if (s == null || !s.HasData) { overlay.LastPlacedLabels = Array.Empty<PlacedLabel>(); return; }

            var bufW = viewport.Width;
            var bufH = viewport.Height;
            // An empty or degenerate viewport leaves the overlay's results from the previous frame
            // untouched.
            if (bufW <= 0 || bufH <= 0 || viewport.Resolution <= 0) return;

            LabelViewTransform v;
            if (TryGetView(viewport, out v) == false) return; // Kartenausschnitt nicht bestimmbar

            // Converts the view scale to a fractional zoom with 256 px at zoom 0, e.g. a Scale of
            // 1024 gives log2(4) = 2.
            var theoreticZoom = Math.Log(v.Scale / 256, 2);
            if (Double.IsNaN(theoreticZoom) || Double.IsInfinity(theoreticZoom)) return;

            var minTx = Double.MaxValue;
            var minTy = Double.MaxValue;
            var maxTx = Double.MinValue;
            var maxTy = Double.MinValue;

            // Sichtbereich um einen Rand erweitert, damit Beschriftungen am Rand nicht fehlen
            const double margin = 96;
            // The four corners of the screen widened by 96 px on every side. Their inverted
            // bounding box also covers a rotated view.
            var corners = new (double X, double Y)[]
            {
                (-margin, -margin),
                (bufW + margin, -margin),
                (-margin, bufH + margin),
                (bufW + margin, bufH + margin)
            };

            double tx = 0;
            double ty = 0;
            foreach (var corner in corners)
            {
                // If any corner cannot be mapped back to tile coordinates, the whole frame is
                // skipped.
                if (v.TryInvert(corner.X, corner.Y, out tx, out ty) == false) return;

                minTx = Math.Min(minTx, tx);
                minTy = Math.Min(minTy, ty);
                maxTx = Math.Max(maxTx, tx);
                maxTy = Math.Max(maxTy, ty);
            }

            // The small epsilon lets a value like 2.9999999 from rounding error floor to 3 instead
            // of 2.
            var tileZoom = (Int32)Math.Floor(theoreticZoom + 0.000001);

            // Y is clamped to 0..1 and the tile zoom to at least 0, while X is passed unclamped.
            // The previous frame's keys go into the layout.
            var placed = OfflineLabelLayout.Layout(s.GetTiles(minTx, Math.Max(0, minTy),
                                                              maxTx, Math.Min(1, maxTy), Math.Max(0, tileZoom),
                                                              out _),
                                                   theoreticZoom, v, bufW, bufH, this,
                                                   overlay.LastPlacedKeys);
            overlay.LastPlacedLabels = placed;

            // The key set is rebuilt each frame and replaces the previous one on the overlay.
            var keys = new HashSet<String>(StringComparer.Ordinal);
            foreach (var label in placed)
            {
                keys.Add(label.Key);
                DrawLabel(canvas, label);
            }
            overlay.LastPlacedKeys = keys;

            // Before clearing, every cached path is disposed; the next frames rebuild shapes on
            // demand.
            if (_shapes.Count > MaxCachedTexts)
            {
                foreach (var shapedText in _shapes.Values) shapedText.Path?.Dispose();
                _shapes.Clear(); // kein LRU - der Cache wird komplett geleert
            }
        }

        /// <summary>
        /// Maps the viewport centre to normalized coordinates, with x running 0..1 left to right
        /// and y 0..1 top to bottom because Y is flipped. It projects that point and two points
        /// offset by GeoTile in x and y onto the screen, and builds the transform from these three
        /// screen points so rotation is included. For example, CenterX 0 gives cx 0.5, and CenterY
        /// = Half gives cy 0. It fails when the resulting Scale is not positive or is NaN.
        /// </summary>
        public static bool TryGetView(Viewport viewport, out LabelViewTransform view)
        {
            view = default;
            var cx = (viewport.CenterX / Half + 1) / 2;
            var cy = (1 - viewport.CenterY / Half) / 2;

            // 200 screen pixels expressed in normalized world units: Resolution map units per
            // pixel times 200, divided by the full world width.
            var GeoTile = 200d * viewport.Resolution / EarthCircumference;

            var (cs, ts) = viewport.WorldToScreenXY(ToWorldX(cx), ToWorldY(cy));
            var (xs, ys) = viewport.WorldToScreenXY(ToWorldX(cx + GeoTile), ToWorldY(cy));
            var (ss, zs) = viewport.WorldToScreenXY(ToWorldX(cx), ToWorldY(cy + GeoTile));

            view = LabelViewTransform.FromPoints(cx, cy, GeoTile, cs, ts, xs, ys, ss, zs);
            return view.Scale > 0 && !Double.IsNaN(view.Scale);
        }

        /// <summary>
        /// Inverses of the normalization in TryGetView: nx 0 maps to -Half and 1 to +Half, and ny
        /// is flipped.
        /// </summary>
        private static double ToWorldX(double nx) => (2 * nx - 1) * Half;
        private static double ToWorldY(double ny) => (1 - 2 * ny) * Half;

        /// <summary>
        /// The halo stroke width is divided by scale because it is applied in the scaled reference
        /// space. On screen it is therefore 2 * max(1, HaloWidth) px wide, centred on the outline.
        /// A halo is only made when width and colour alpha are both positive.
        /// </summary>
        private void DrawLabel(SKCanvas canvas, PlacedLabel label)
        {
            var rule = label.Rule;
            var scale = (Single)(label.FontSize / ReferenceSize);
            if (scale <= 0) return;

            using (var fill = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Color = ToColor(rule.Color, rule.Opacity) })
            {
                SKPaint halo = null;
                if (rule.HaloWidth > 0 && rule.HaloColor.A > 0)
                    halo = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeJoin = SKStrokeJoin.Round, StrokeCap = SKStrokeCap.Round,
                                         StrokeWidth = (Single)(2 * Math.Max(1, label.HaloWidth) / scale),
                                         Color = ToColor(rule.HaloColor, rule.Opacity) };

                try
                {
                    if (label.Placement == LabelPlacement.Point)
                    {
                        // Mehrzeiliger Text, zeilenweise horizontal um den Ankerpunkt zentriert
                        var lineHeight = label.FontSize * 1.2;
                        // Starts half the block height above the anchor, e.g. two lines at 20 px
                        // give lineHeight 24 and top = Y - 24.
                        var top = label.Y - lineHeight * label.Lines.Count / 2;
                        for (var i = 0; i < label.Lines.Count; i++)
                        {
                            var shape = GetShape(label.Lines[i], rule);
                            double width = shape.Width * scale;
                            double height = shape.Height * scale;
                            var x = label.X - width / 2;
                            // Each shape is centred vertically in its 1.2x line slot; shape
                            // origins sit at their top-left corner.
                            var y = top + i * lineHeight + (lineHeight - height) / 2;
                            DrawShape(canvas, shape, SKMatrix.CreateScaleTranslation(scale, scale, (Single)x, (Single)y), fill, halo);
                        }
                        return;
                    }

                    // Linienbeschriftung: jedes Zeichen einzeln gedreht entlang der Linie
                    foreach (var glyph in label.Glyphs)
                    {
                        // Blank glyphs are not drawn, but their space is kept because positions
                        // come from the layout.
                        if (String.IsNullOrWhiteSpace(glyph.Text)) continue;

                        var shaped = GetShape(glyph.Text, rule);
                        // Centres the glyph on the origin, scales it, rotates it about its own
                        // centre and then moves it to the glyph position; changing this order
                        // would rotate about the wrong point.
                        var matrix = SKMatrix.CreateTranslation(-shaped.Width / 2, -shaped.Height / 2)
                                             .PostConcat(SKMatrix.CreateScale(scale, scale))
                                             .PostConcat(SKMatrix.CreateRotationDegrees((Single)glyph.AngleDegrees))
                                             .PostConcat(SKMatrix.CreateTranslation((Single)glyph.X, (Single)glyph.Y));
                        DrawShape(canvas, shaped, matrix, fill, halo);
                    }
                }
                finally { halo?.Dispose(); }
            }
        }

        /// <summary>
        /// Save and Restore keep the concatenated matrix from affecting later draws. The halo is
        /// drawn first so the fill lies on top, and a null path from failed shaping draws nothing.
        /// </summary>
        private static void DrawShape(SKCanvas canvas, TextShape shape, SKMatrix m,
                                      SKPaint fill, SKPaint halo)
        {
            if (shape.Path == null) return;
            canvas.Save();
            canvas.Concat(ref m);
            if (halo != null) canvas.DrawPath(shape.Path, halo);
            canvas.DrawPath(shape.Path, fill);
            canvas.Restore();
        }

        private static SKColor ToColor(LabelColor c, Double opacity)
        {
            // Opacity of 0.999 or more keeps the colour's alpha; otherwise it is clamped to 0..1
            // and multiplied, e.g. alpha 200 at 0.5 gives 100.
            var alpha = opacity >= 0.999 ? c.A
                                         : (Byte)Math.Round(c.A * Math.Max(0, Math.Min(1, opacity)));
            return new SKColor(c.R, c.G, c.B, alpha);
        }

        // -------- ILabelTextMeasurer --------

        public Double MeasureWidth(String text, Double fontSize, LabelRule rule)
            => GetShape(text, rule).Width * fontSize / ReferenceSize;

        /// <summary>
        /// Bold maps to SemiBold. Typefaces are cached per weight and slant, falling back to a
        /// typeface for a null family name and then to SKTypeface.Default.
        /// </summary>
        private SKTypeface BaseFace(LabelRule rule)
        {
            var style = (rule.Bold ? SKFontStyleWeight.SemiBold : SKFontStyleWeight.Normal,
                         rule.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
            if (_faces.TryGetValue(style, out var face)) return face;

            var skStyle = new SKFontStyle(style.Item1, SKFontStyleWidth.Normal, style.Item2);
            face = SKTypeface.FromFamilyName("Segoe UI", skStyle)
                ?? SKTypeface.FromFamilyName(null, skStyle)
                ?? SKTypeface.Default;
            _faces[style] = face;
            return face;
        }

        // Textform-Cache: Umrisspfad je Schriftschnitt und Text, in ReferenceSize.
        private TextShape GetShape(String text, LabelRule rule)
        {
            // The prefix always has two characters, so keys cannot collide across styles, e.g.
            // bold upright "Ab" becomes "nbAb".
            var key = (rule.Italic ? "i" : "n") + (rule.Bold ? "b" : "r") + text;
            if (_shapes.TryGetValue(key, out var cached)) return cached;

            var baseFace = BaseFace(rule);
            var path = new SKPath();
            float x = 0, top = 0, bottom = 0;
            try
            {
                // Runs from GlyphFallback are laid out side by side; x carries the advance across
                // runs, and a run without its own typeface uses the base face.
                foreach (var run in GlyphFallback.SplitRuns(text, baseFace))
                {
                    var face = run.Typeface ?? baseFace;
                    using (var paint = new SKPaint { Typeface = face, TextSize = ReferenceSize, IsAntialias = true, SubpixelText = true })
                    using (var font = paint.ToFont())
                    {
                        var metrics = paint.FontMetrics;
                        // Collects the most extreme ascent, which is negative above the baseline,
                        // and descent over all runs.
                        top = Math.Min(top, metrics.Ascent);
                        bottom = Math.Max(bottom, metrics.Descent);

                        // Runs needing shaping go through HarfBuzz. The Codepoints of the result
                        // are used as glyph IDs for GetGlyphPath, and each outline is placed at x
                        // plus its shaped offset.
                        if (run.NeedsShaping)
                        {
                            using (var shaper = new SKShaper(face))
                            {
                                var shaped = shaper.Shape(run.Text, paint);
                                for (var i = 0; i < shaped.Codepoints.Length; i++)
                                {
                                    using (var glyph = font.GetGlyphPath((UInt16)shaped.Codepoints[i]))
                                    {
                                        if (glyph == null) continue;
                                        var point = shaped.Points[i];
                                        glyph.Transform(SKMatrix.CreateTranslation(x + point.X, point.Y));
                                        path.AddPath(glyph);
                                    }
                                }
                                x += shaped.Width;
                            }
                        }
                        else
                        {
                            // Plain runs are outlined on baseline 0 at x and advanced by their
                            // measured width.
                            using (var glyph = paint.GetTextPath(run.Text, x, 0))
                            {
                                if (glyph != null) path.AddPath(glyph);
                                x += paint.MeasureText(run.Text);
                            }
                        }
                    }
                }
                // When no run changed the metrics, e.g. for empty text, the base face's metrics
                // are used so the shape still has a line height.
                if (top == 0 && bottom == 0)
                {
                    using (var paint = new SKPaint { Typeface = baseFace, TextSize = ReferenceSize })
                    {
                        top = paint.FontMetrics.Ascent;
                        bottom = paint.FontMetrics.Descent;
                    }
                }
                // Ursprung von der Grundlinie auf die Oberkante verschieben
                path.Transform(SKMatrix.CreateTranslation(0, -top));
            }
            catch (Exception ex)
            {
                // On failure a null path is cached, so this text is not retried until the cache is
                // cleared and draws as nothing.
                DebugLog.Write("[OfflineLabels] '" + text + "' nicht darstellbar: " + ex.Message);
                path.Dispose();
                path = null;
            }

            // Height is the line height, e.g. ascent -37 and descent 9 give 46; Width is the
            // summed advance.
            var shape = new TextShape(path, x, bottom - top);
            _shapes[key] = shape;
            return shape;
        }

        private readonly Dictionary<(SKFontStyleWeight, SKFontStyleSlant), SKTypeface> _faces =
            new Dictionary<(SKFontStyleWeight, SKFontStyleSlant), SKTypeface>();

        /// <summary>
        /// Outline at ReferenceSize with its origin at the top-left of the line box, together with
        /// its advance width and line height.
        /// </summary>
        private sealed class TextShape
        {
            public TextShape(SKPath path, Single width, Single height)
            {
                Path = path;
                Width = width;
                Height = height;
            }

            public SKPath Path { get; }
            public Single Width { get; }
            public Single Height { get; }
        }
    }
}
