/*
 * Builds an overzoomed tile by cutting a child's square out of an ancestor tile's PNG and scaling
 * it up to full tile size. GetChildAreaInAncestor computes where the child lies in the ancestor.
 * CropOverzoom decodes the PNG and draws that square, with a small border of neighbouring pixels,
 * scaled up into a larger bitmap. It then cuts the border off and encodes the tile-sized result as
 * PNG. A failure at any step yields null instead of an exception.
 */
using System;
using SkiaSharp;

namespace DorsaTia.Offline
{
    public static class TileCropper
    {
        /// <summary>
        /// Extra source pixels are taken on each side, so high-quality filtering at the crop edges
        /// blends with real neighbours rather than the edge of the drawn area.
        /// </summary>
        private const int FilterMargin = 2;

        public static void GetChildAreaInAncestor(
            int childX, int childY, int overzoom, int tileSize,
            out int left, out int top, out int size)
        {
            int factor = 1 << overzoom;
            // Example: tileSize 256 and overzoom 2 give factor 4 and size 64 source pixels per
            // child side.
            size = tileSize / factor;

            // Bei sehr hohem Overzoom würde size auf 0 fallen.
            // Dann still 1 px nehmen, keine Exception im UI-Thread.
            if (size < 1)
            {
                size = 1;
            }

            // The offset is the child index modulo the factor: childX 13 with overzoom 2 gives 13
            // - 12 = 1, so left = 64.
            left = (childX - ((childX >> overzoom) << overzoom)) * size;
            top = (childY - ((childY >> overzoom) << overzoom)) * size;
        }

        public static byte[] CropOverzoom(
            byte[] ancestorPng,
            int childX,
            int childY,
            int overzoom,
            int tileSize)
        {
            // Empty input and an undecodable PNG both give null, the same result as a caught
            // exception.
            if (ancestorPng == null || ancestorPng.Length == 0)
            {
                return null;
            }

            try
            {
                int left;
                int top;
                int size;

                GetChildAreaInAncestor(
                    childX,
                    childY,
                    overzoom,
                    tileSize,
                    out left,
                    out top,
                    out size);

                using (SKBitmap source = SKBitmap.Decode(ancestorPng))
                {
                    if (source == null)
                    {
                        return null;
                    }

                    // Margins shrink where the ancestor ends: left 0 gets no left margin, and the
                    // clamps below turn negative space into 0.
                    int filterLeft = Math.Min(FilterMargin, left);
                    int filterTop = Math.Min(FilterMargin, top);

                    int filterRight = Math.Min(
                        FilterMargin,
                        source.Width - (left + size));

                    int filterBottom = Math.Min(
                        FilterMargin,
                        source.Height - (top + size));

                    if (filterLeft < 0) filterLeft = 0;
                    if (filterTop < 0) filterTop = 0;
                    if (filterRight < 0) filterRight = 0;
                    if (filterBottom < 0) filterBottom = 0;

                    // Example: size 64 at tileSize 256 gives scale 4. With left 64 in a 256-pixel
                    // source both margins are 2, so renderWidth = (64 + 4) * 4 = 272 and
                    // outputLeft = 8.
                    double renderScale = (double)tileSize / size;

                    int renderWidth = (int)Math.Round(
                        (size + filterLeft + filterRight) * renderScale);

                    int renderHeight = (int)Math.Round(
                        (size + filterTop + filterBottom) * renderScale);

                    int outputLeft = (int)Math.Round(filterLeft * renderScale);
                    int outputTop = (int)Math.Round(filterTop * renderScale);

                    using (SKBitmap expanded = new SKBitmap(
                        renderWidth,
                        renderHeight,
                        source.ColorType,
                        source.AlphaType))
                    {
                        using (SKCanvas expandedCanvas = new SKCanvas(expanded))
                        using (SKPaint paint = new SKPaint
                        {
                            FilterQuality = SKFilterQuality.High,
                            IsAntialias = true
                        })
                        {
                            SKRect sourceRect = new SKRect(
                                left - filterLeft,
                                top - filterTop,
                                left + size + filterRight,
                                top + size + filterBottom);

                            SKRect destinationRect = new SKRect(
                                0,
                                0,
                                renderWidth,
                                renderHeight);

                            expandedCanvas.DrawBitmap(
                                source,
                                sourceRect,
                                destinationRect,
                                paint);
                        }

                        // This pass copies the tileSize window that starts at outputLeft and
                        // outputTop, so the scaled margins are dropped.
                        using (SKBitmap cropped = new SKBitmap(
                            tileSize,
                            tileSize,
                            source.ColorType,
                            source.AlphaType))
                        {
                            using (SKCanvas canvas = new SKCanvas(cropped))
                            {
                                SKRect cropRect = new SKRect(
                                    outputLeft,
                                    outputTop,
                                    outputLeft + tileSize,
                                    outputTop + tileSize);

                                canvas.DrawBitmap(
                                    expanded,
                                    cropRect,
                                    new SKRect(0, 0, tileSize, tileSize),
                                    null);
                            }

                            using (SKImage image = SKImage.FromBitmap(cropped))
                            using (SKData data = image.Encode(
                                SKEncodedImageFormat.Png,
                                100))
                            {
                                return data.ToArray();
                            }
                        }
                    }
                }
            }
            catch
            {
                // Wichtig: UI nie durch Cropper-Fehler stillstehen lassen.
                return null;
            }
        }
    }
}
