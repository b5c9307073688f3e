using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Rendert die im installierten Hillshade-Paket liegenden Höhenraster zu
    /// schattierten Kacheln — offline, ganz ohne Netz. Gelesen wird aus einer
    /// <see cref="PmTilesArchive"/>; näher herangezoomte Kacheln werden per Overzoom
    /// aus der höchsten vorhandenen Stufe hochskaliert.
    /// </summary>
    public sealed class OfflineHillshadeRenderer : IDisposable
    {
        /// <summary>Stabile Kennung der Hillshade-Region.</summary>
        public const string RegionId = "hillshade";

        private const int HeightTileSize = 256;

        // Höhenkodierung der Rasterkacheln.
        private const double RedFactor = 512.0;
        private const double GreenFactor = 2.0;
        private const double BaseShift = 500.0;

        private readonly object _gate = new object();
        private PmTilesArchive _archive;
        private string _archivePath;
        private bool _isDisposed;

        /// <summary>Maximale Zoomstufe der geladenen Kachel-Pyramide; 0 = kein Paket geladen.</summary>
        public int MaxZoom
        {
            get { lock (_gate) { return _archive?.MaxZoom ?? 0; } }
        }

        public bool HasData
        {
            get { lock (_gate) { return _archive != null; } }
        }

        /// <summary>
        /// Hängt das lokale Hillshade-Paket an (oder löst es; <c>null</c> entfernt die
        /// Unterlage wieder).
        /// </summary>
        public void SetArchive(string pmtilesPath)
        {
            lock (_gate)
            {
                // If the same path is set again, with case ignored, the open archive is kept, so
                // repeated calls do not reopen the file.
                if (string.Equals(_archivePath, pmtilesPath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // The old archive is released before the new path is checked. This means a missing
                // or unreadable file leaves no data at all rather than the previous package.
                _archive?.Dispose();
                _archive = null;
                _archivePath = null;

                if (string.IsNullOrEmpty(pmtilesPath) || !File.Exists(pmtilesPath))
                {
                    return;
                }

                try
                {
                    _archive = new PmTilesArchive(pmtilesPath);
                    _archivePath = pmtilesPath;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"OfflineHillshadeRenderer: Paket nicht lesbar: {ex}", "Error");
                }
            }
        }

        /// <summary>
        /// Schattierte Kachel als PNG-Bytes, oder <c>null</c> wenn die Kachel
        /// im Bund fehlt oder <paramref name="isStillWanted"/> sie nicht mehr will.
        /// Overzoom wird hier aufgelöst: die Höhenquellkachel stammt aus der
        /// höchsten vorhandenen Stufe, nur die gewünschte Unter-Kachel wird ausgeschnitten.
        /// </summary>
        public Task<byte[]> RenderTileAsync(int z, int x, int y, Func<bool> isStillWanted = null)
        {
            // When the caller has stopped wanting the tile, this returns null without touching the
            // archive. A null delegate means the tile is always wanted.
            if (isStillWanted?.Invoke() == false)
            {
                return Task.FromResult<byte[]>(null);
            }

            PmTilesArchive archive;
            lock (_gate)
            {
                if (_isDisposed)
                {
                    return Task.FromResult<byte[]>(null);
                }
                // The reference is taken under the lock, but reading happens outside it.
                // SetArchive or Dispose can therefore close this archive mid-read, which the
                // ObjectDisposedException handler turns into null.
                archive = _archive;
            }

            if (archive == null || z < 0)
            {
                return Task.FromResult<byte[]>(null);
            }

            // Zeilen außerhalb der Welt verwerfen, Spalten umlaufend normalisieren.
            int span = 1 << z;
            if (y < 0 || y >= span)
            {
                return Task.FromResult<byte[]>(null);
            }
            // Double modulo maps negative columns onto 0..span-1 (z=2, x=-1 gives 3), because C# %
            // keeps the sign of the dividend. Rows are not wrapped, since Web Mercator does not
            // repeat vertically.
            int normalizedX = ((x % span) + span) % span;

            int sourceZ = z;
            int sourceX = normalizedX;
            int sourceY = y;
            int overzoom = 0;
            if (z > archive.MaxZoom)
            {
                overzoom = z - archive.MaxZoom;
                sourceZ = archive.MaxZoom;
                // Each overzoom step halves the index: at z=16 with MaxZoom 12, overzoom is 4 and
                // column 1000 reads source column 62. The full normalized x and y are still passed
                // to the cropper so that it can pick the sub-tile.
                sourceX = normalizedX >> overzoom;
                sourceY = y >> overzoom;
            }

            byte[] heightTile;
            try
            {
                heightTile = archive.GetTile(sourceZ, sourceX, sourceY);
            }
            catch (ObjectDisposedException)
            {
                return Task.FromResult<byte[]>(null);
            }
            if (heightTile == null || heightTile.Length == 0)
            {
                return Task.FromResult<byte[]>(null);
            }

            return Task.Run(() =>
            {
                // The check is repeated because the work may start long after the request, and
                // shading plus cropping are the expensive part.
                if (isStillWanted?.Invoke() == false)
                {
                    return (byte[])null;
                }

                double strength = StrengthForOverzoom(overzoom);
                // Shading uses the source zoom and row, not the requested ones, because the slope
                // must be measured at the ground resolution of the height raster that was actually
                // decoded.
                byte[] shaded = Shade(heightTile, sourceZ, sourceY, strength);
                if (shaded != null && overzoom > 0)
                {
                    shaded = TileCropper.CropOverzoom(shaded, normalizedX, y, overzoom, HeightTileSize);
                }
                return shaded;
            });
        }

        /// <summary>
        /// Höhe eines RGB-Pixels in Metern: h = R·512 + G·2 − 500.
        /// </summary>
        public static double DecodeElevation(byte red, byte green)
        {
            return red * RedFactor + green * GreenFactor - BaseShift;
        }

        /// <summary>
        /// Deckkraft der Schattierung je Overzoomstufe: voll bis Stufe 3,
        /// danach zunehmend gedämpft, ab Stufe 7 ausgeblendet.
        /// </summary>
        public static double StrengthForOverzoom(int overzoom)
        {
            // Up to three steps each source pixel covers at most 8×8 output pixels, so full
            // shading still looks acceptable. Beyond that the blocky enlargement is faded out.
            if (overzoom <= 3) return 1.0;
            if (overzoom == 4) return 0.75;
            if (overzoom == 5) return 0.55;
            if (overzoom == 6) return 0.35;
            return 0.0;
        }

        /// <summary>
        /// Schattierung des DEM nach Horn als halbtransparente PNG-Kachel.
        /// </summary>
        public static byte[] Shade(byte[] heightPng, int zoom, int tileY, double strength = 1.0)
        {
            SKBitmap src;
            try
            {
                src = SKBitmap.Decode(heightPng);
            }
            catch
            {
                return null;
            }
            if (src == null)
            {
                return null;
            }

            using (src)
            {
                int w = src.Width;
                int h = src.Height;
                if (w < 3 || h < 3)
                {
                    return null;
                }

                // Rasterwert → Meter je Pixel.
                double[] elev = new double[w * h];
                for (int yy = 0; yy < h; yy++)
                {
                    for (int xx = 0; xx < w; xx++)
                    {
                        var c = src.GetPixel(xx, yy);
                        elev[yy * w + xx] = DecodeElevation(c.Red, c.Green);
                    }
                }

                // Bodenauflösung dieser Höhenkachel am Kachel-Mittelbreitengrad
                // (Web-Mercator, zoom/tileY kommen vom Aufrufer).
                double latRad = Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * (tileY + 0.5) / Math.Pow(2.0, zoom))));
                // The ground resolution is 156543.03392 m per pixel at zoom 0 on the equator,
                // scaled by cos(latitude) and halved per zoom. The factor 256/w adjusts it for
                // rasters that are not 256 pixels wide. Example: zoom 12 at the equator with w=256
                // gives about 38.2 m.
                double resolutionMeters = 156543.03392 * Math.Cos(latRad) / Math.Pow(2.0, zoom) * (256.0 / w);
                if (resolutionMeters <= 0 || double.IsNaN(resolutionMeters))
                {
                    // This fallback keeps the later division by 8·resolution finite.
                    resolutionMeters = 150.0;
                }

                const double azimuth = 315.0 * Math.PI / 180.0;   // Licht aus NW
                const double elevationAngle = 45.0 * Math.PI / 180.0;
                const double zFactor = 1.0;

                var pixels = new byte[w * h * 4];

                for (int yy = 0; yy < h; yy++)
                {
                    for (int xx = 0; xx < w; xx++)
                    {
                        // At the edges the missing neighbour is replaced by the pixel itself, so
                        // border pixels get a one-sided gradient rather than an out-of-range
                        // index.
                        int xLeft = xx > 0 ? xx - 1 : xx;
                        int xRight = xx < w - 1 ? xx + 1 : xx;
                        int yTop = yy > 0 ? yy - 1 : yy;
                        int yBottom = yy < h - 1 ? yy + 1 : yy;

                        double zTL = elev[yTop * w + xLeft];
                        double zT = elev[yTop * w + xx];
                        double zTR = elev[yTop * w + xRight];
                        double zL = elev[yy * w + xLeft];
                        double zR = elev[yy * w + xRight];
                        double zBL = elev[yBottom * w + xLeft];
                        double zB = elev[yBottom * w + xx];
                        double zBR = elev[yBottom * w + xRight];

                        // Horn 3x3, /(8 * resolution).
                        double dx = ((zTR + 2.0 * zR + zBR) - (zTL + 2.0 * zL + zBL)) / (8.0 * resolutionMeters) * zFactor;
                        double dy = ((zBL + 2.0 * zB + zBR) - (zTL + 2.0 * zT + zTR)) / (8.0 * resolutionMeters) * zFactor;

                        double slope = Math.Atan(Math.Sqrt(dx * dx + dy * dy));
                        // The x gradient is negated so the aspect follows the usual hillshade
                        // convention, matching the azimuth term below. If either sign is flipped,
                        // the light appears to come from the wrong side.
                        double aspect = Math.Atan2(dy, -dx);

                        double hillshade = (Math.Cos(elevationAngle) * Math.Cos(slope)) +
                                           (Math.Sin(elevationAngle) * Math.Sin(slope) * Math.Cos((2.0 * Math.PI - azimuth + Math.PI / 2.0) - aspect));

                        // Normalize against flat plane (cos(45deg)) for consistency across latitudes
                        hillshade = hillshade / Math.Cos(elevationAngle);

                        // After dividing by cos(45°), flat ground comes to exactly 1 and therefore
                        // becomes fully transparent. Slopes facing the light exceed 1 and are
                        // clamped here, so they look no brighter than a plain.
                        if (hillshade < 0) hillshade = 0;
                        if (hillshade > 1) hillshade = 1;

                        // Leitfarbe Graphit (60,55,45) mit invertierter Deckkraft: Hillshade 1.0 (voll beleuchtet) -> A=0 (Transparent). Strength dämpft im Overzoom.
                        byte alpha = (byte)Math.Round((1.0 - hillshade) * 215.0 * strength);

                        int idx = (yy * w + xx) * 4;
                        pixels[idx] = 60;     // R
                        pixels[idx + 1] = 55; // G
                        pixels[idx + 2] = 45; // B
                        pixels[idx + 3] = alpha;  // A
                    }
                }

                // Unpremul is required because the raw colour bytes are written unmultiplied. A
                // premultiplied layout would expect R, G and B to be scaled by alpha.
                using (SKBitmap resultBmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
                {
                    // Pixel aus dem Byte-Array in die Bitmap kopieren
                    System.Runtime.InteropServices.Marshal.Copy(pixels, 0, resultBmp.GetPixels(), pixels.Length);

                    using (var image = SKImage.FromBitmap(resultBmp))
                    using (var data = image.Encode(SKEncodedImageFormat.Png, 90))
                    {
                        return data?.ToArray();
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _isDisposed = true;
                _archive?.Dispose();
                _archive = null;
                _archivePath = null;
            }
        }
    }
}
