/*
 * Renders hillshading for map tiles from bundled terrain packages, with no network access.
 * GetTileAsync opens the packages lazily through EnsureArchives and asks them in order for an
 * elevation tile. Above a package's highest level it fetches the covering tile of that level
 * instead. Shade turns that elevation PNG into a PNG of one fixed colour whose alpha follows slope
 * and light, and overzoomed results are then cropped to the requested tile. The archives and the
 * disposed flag are shared state behind one lock.
 */
using System.Runtime.InteropServices;
using BruTile;
using BruTile.Predefined;
using SkiaSharp;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.Maps;

/// <summary>
/// Schummerung aus gebündelten Geländekacheln (mitausgeliefert, kein Netz). Über dem höchsten Zoom
/// eines Pakets wird die Kachel der höchsten Stufe berechnet und ausgeschnitten.
/// </summary>
public sealed class OfflineHillshadeTileSource : ILocalTileSource, IDisposable
{
    public const string RegionId = "hillshade";
    public const string DetailRegionId = "hillshade-detail";

    /// <summary>Höchster Zoom des Kachelschemas.</summary>
    const int MaxZoom = 16;

    private readonly string[] _paths;

    private readonly object _gate = new();
    /// <summary>
    /// Stays null until the first tile request; a slot stays null when its package could not be
    /// opened.
    /// </summary>
    private PmTilesArchive?[]? _archives;
    private bool _disposed;

    /// <summary>Gewicht des Rot-Kanals bei der Höhendekodierung.</summary>
    private const double RedFactor = 512.0;

    /// <summary>Gewicht des Grün-Kanals bei der Höhendekodierung.</summary>
    private const double GreenFactor = 2.0;

    /// <summary>Abzug bei der Höhendekodierung.</summary>
    private const double BaseShift = 500.0;

    /// <param name="pmtilesPath">Ein Relief-Paket.</param>
    public OfflineHillshadeTileSource(string pmtilesPath)
        : this([pmtilesPath]) { }

    /// <param name="pmtilesPaths">Relief-Pakete; je Kachel gilt das erste Paket, das sie enthält.</param>
    public OfflineHillshadeTileSource(IEnumerable<string> pmtilesPaths)
    {
        // Copied once, so the package order stays fixed; an earlier package wins when several hold
        // the same tile.
        _paths = [.. pmtilesPaths];
        // Tile rows count from the top, and levels 0 to 16 are offered whatever levels the
        // packages themselves hold.
        Schema = new GlobalSphericalMercator(YAxis.OSM, 0, MaxZoom, "png");
        Attribution = new Attribution("Terrain © Mapzen/AWS", "");
    }

    public ITileSchema Schema { get; }

    public string Name => "OfflineHillshade";

    public Attribution Attribution { get; }

    /// <summary>Pfad des installierten Reliefs (Detail vor Gesamt), oder null.</summary>
    public static string? InstalledPath(DisplayMapCatalog catalog)
    {
        foreach (string id in new[] { DetailRegionId, RegionId })
        {
            string p = Path.Combine(catalog.Root, id, "map.pmtiles");
            if (File.Exists(p)) return p;
        }
        return null;
    }

    /// <summary>Alle installierten Reliefpakete (Detail vor Gesamt).</summary>
    public static IReadOnlyList<string> InstalledPaths(DisplayMapCatalog catalog)
    {
        var paths = new List<string>(2);
        foreach (string id in new[] { DetailRegionId, RegionId })
        {
            string p = Path.Combine(catalog.Root, id, "map.pmtiles");
            if (File.Exists(p)) paths.Add(p);
        }
        return paths;
    }

    public async Task<byte[]> GetTileAsync(TileInfo tileInfo)
    {
        PmTilesArchive?[]? archives = EnsureArchives();
        if (archives is null) return null;

        int z = tileInfo.Index.Level;
        int x = tileInfo.Index.Col;
        int y = tileInfo.Index.Row;

        // Das erste Paket, das die Kachel liefert, gewinnt.
        byte[] dem = null;
        // After the loop these hold the level and indices used for the winning package, which
        // Shade and the crop below rely on.
        int srcZ = z, srcX = x, srcY = y, overzoom = 0;
        foreach (PmTilesArchive? archive in archives)
        {
            if (archive is null) continue;
            srcZ = z; srcX = x; srcY = y; overzoom = 0;
            // The parent tile is addressed by shifting out the extra bits: z 14 with MaxZoom 12
            // gives overzoom 2, so x 1000 becomes 250.
            if (z > archive.MaxZoom)
            {
                overzoom = z - archive.MaxZoom;
                srcZ = archive.MaxZoom;
                srcX = x >> overzoom;
                srcY = y >> overzoom;
            }
            // Dispose can close an archive while a request outside the lock still uses it.
            try { dem = archive.GetTile(srcZ, srcX, srcY); }
            catch (ObjectDisposedException) { return null; } // Quelle wurde inzwischen freigegeben.
            if (dem is { Length: > 0 }) break;
            dem = null;
        }
        if (dem is null) return null;

        // Shading runs on the thread pool; it needs only the source level and row, since the
        // latitude comes from the row.
        byte[]? png = await Task.Run(() => Shade(dem, srcZ, srcY)).ConfigureAwait(false);
        if (png is null) return null;
        if (overzoom > 0)
            png = PmTilesVectorTileSource.CropOverzoomTile(png, x, y, overzoom); // Ausschnitt der Kachel der höheren Stufe.
        return png;
    }

    private PmTilesArchive?[]? EnsureArchives()
    {
        lock (_gate)
        {
            if (_disposed) return null;
            if (_archives is not null) return _archives;
            var archives = new PmTilesArchive?[_paths.Length];
            for (int i = 0; i < _paths.Length; i++)
            {
                try { archives[i] = new PmTilesArchive(_paths[i]); }
                catch (Exception ex)
                {
                    DisplayMapDiag.Log($"Relief-Paket nicht lesbar ({_paths[i]}): {ex.Message}");
                }
            }
            // If no package opened, the source marks itself disposed, so later calls return null
            // at once instead of retrying on every tile.
            if (archives.All(static a => a is null)) { _disposed = true; return null; }
            return _archives = archives;
        }
    }

    /// <summary>RGB → Höhe in Metern.</summary>
    internal static double DecodeElevation(byte r, byte g)
        => r * RedFactor + g * GreenFactor - BaseShift;

    /// <summary>DEM-PNG → Schummerung. Licht aus Nordwest, 45° Höhe; Randpixel nutzen ihre eigenen Werte als Nachbarn.</summary>
    internal static byte[]? Shade(byte[] demPng, int zoom, int tileY)
    {
        // Flat ground ends fully transparent, and the strongest shade reaches an alpha of 215 in a
        // fixed dark colour.
        const double HillshadeExaggeration = 1.0;
        const double Elevation = Math.PI / 4;
        const double Azimuth = 3 * Math.PI / 4;
        const double ShadeMaxAlpha = 215.0;
        const byte ShadeColorR = 60, ShadeColorG = 55, ShadeColorB = 45;

        SKBitmap src;
        try { src = SKBitmap.Decode(demPng); } catch { return null; }
        if (src is null) return null;
        using (src)
        {
            int w = src.Width, h = src.Height;
            if (w < 3 || h < 3) return null;

            double[] elev = new double[w * h];
            // Only red and green feed the height: r 1, g 0 gives 1·512 + 0 − 500 = 12 m.
            for (int py = 0; py < h; py++)
                for (int px = 0; px < w; px++)
                {
                    var c = src.GetPixel(px, py);
                    elev[py * w + px] = DecodeElevation(c.Red, c.Green);
                }

            // Meter je Pixel in der Breite der Kachelmitte.
            double latMid = Math.Atan(Math.Sinh(Math.PI * (1 - 2.0 * (tileY + 0.5) / Math.Pow(2, zoom))));
            // The scale shrinks with the cosine of the latitude, halves per zoom level, and is
            // scaled by 256/w for tiles of other widths; at zoom 0, row 0 the centre latitude is
            // 0.
            double mPerPx = 156543.03392 * Math.Cos(latMid) / Math.Pow(2, zoom) * (256.0 / w);
            // Keeps the gradient division away from a zero or NaN scale by using a fixed 150 m.
            if (mPerPx <= 0 || double.IsNaN(mPerPx)) mPerPx = 150.0;

            var pixels = new byte[w * h * 4];
            for (int py = 0; py < h; py++)
                for (int px = 0; px < w; px++)
                {
                    // At a border the neighbour is the pixel itself, so the difference there spans
                    // one pixel instead of two and the gradient comes out halved.
                    int xm = px > 0 ? px - 1 : px, xp = px < w - 1 ? px + 1 : px;
                    int ym = py > 0 ? py - 1 : py, yp = py < h - 1 ? py + 1 : py;

                    double a = elev[ym * w + xm], b = elev[ym * w + px], c = elev[ym * w + xp];
                    double d = elev[py * w + xm], f = elev[py * w + xp];
                    double g = elev[yp * w + xm], hh = elev[yp * w + px], i = elev[yp * w + xp];

                    // The weighted 3×3 differences of the Horn kernel give the gradients in metres
                    // per metre; dzdy grows southward because rows run downward.
                    double dzdx = ((c + 2 * f + i) - (a + 2 * d + g)) / (8.0 * mPerPx) * HillshadeExaggeration;
                    double dzdy = ((g + 2 * hh + i) - (a + 2 * b + c)) / (8.0 * mPerPx) * HillshadeExaggeration;

                    // Neigung und Ausrichtung gegen die Lichtrichtung.
                    double slope = Math.Atan(Math.Sqrt(dzdx * dzdx + dzdy * dzdy));
                    double aspect = Math.Atan2(dzdy, -dzdx);
                    double h0 = Math.Cos(Elevation) * Math.Cos(slope)
                              + Math.Sin(Elevation) * Math.Sin(slope) * Math.Cos(Azimuth - aspect);
                    // Ebene Flächen bleiben damit ohne Schatten.
                    h0 /= Math.Cos(Elevation);
                    // Values above 1 come from slopes facing the light and are capped, so they get
                    // no shade rather than a highlight.
                    if (h0 < 0) h0 = 0;
                    if (h0 > 1) h0 = 1;
                    // Example: h0 0.5 gives (1 − 0.5)·215 = 107.5, which Math.Round rounds to the
                    // even 108.
                    byte alpha = (byte)Math.Round((1.0 - h0) * ShadeMaxAlpha);

                    int o = (py * w + px) * 4;
                    pixels[o] = ShadeColorR; pixels[o + 1] = ShadeColorG; pixels[o + 2] = ShadeColorB; pixels[o + 3] = alpha;
                }

            using var outBitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            Marshal.Copy(pixels, 0, outBitmap.GetPixels(), pixels.Length);
            using var image = SKImage.FromBitmap(outBitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 90);
            return data?.ToArray();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // With the flag set, EnsureArchives returns null from now on, and requests still
            // holding an archive end in ObjectDisposedException.
            _disposed = true;
            if (_archives is not null)
                foreach (PmTilesArchive? a in _archives) a?.Dispose();
            _archives = null;
        }
    }
}
