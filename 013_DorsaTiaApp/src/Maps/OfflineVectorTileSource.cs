using System;
using System.IO;
using System.Threading.Tasks;
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps;
using VexTile.Renderer.Mvt.AliFlux;
using VexTile.Renderer.Mvt.AliFlux.Sources;

namespace DorsaTia.App.Maps;

/// <summary>
/// Offline-Kartenkacheln: zeichnet die Vektorkacheln der aktiven Display-Map-Region (PMTiles) mit
/// einem MapLibre-Stil über VexTile; wo die Region keine Kachel hat, springt die installierte
/// Weltkarte ein. Zoomstufen über dem höchsten Zoom eines Pakets schneiden die Kachel der höchsten
/// Stufe aus. Gerenderte Kacheln landen im Platten-Cache.
/// </summary>
public class OfflineVectorTileSource : ILocalTileSource, IDisposable
{
    /// <summary>Kantenlänge einer gerenderten Kachel in Pixeln (Stil-Pixel = 2 × Anzeige-Pixel).</summary>
    protected const int TileSize = 512;

    /// <summary>Name der Quelle im Stil (<c>source</c>-Feld).</summary>
    public const string SourceName = "protomaps";

    private readonly object _stateLock = new();
    private readonly DisplayMapCatalog _catalog;
    private readonly string? _cacheDir;
    private readonly string? _styleJson;
    private PmTilesArchive? _region;
    private PmTilesArchive? _world;
    private VectorStyle? _style;
    private FileCache? _cache;
    private bool _loaded;
    private bool _disposed;

    // Single-flight je Archiv: gleiche Archivkachel wird nur einmal gerendert.
    private readonly RenderedTileTaskCache _regionRenders = new(16);
    private readonly RenderedTileTaskCache _worldRenders = new(16);

    /// <param name="catalog">Liefert die Pfade der aktiven Region und der Weltkarte.</param>
    /// <param name="cacheDir">Ordner des Platten-Caches, oder null ohne Cache.</param>
    /// <param name="styleJson">Kartenstil (MapLibre V8) mit der Quelle <see cref="SourceName"/>.</param>
    public OfflineVectorTileSource(DisplayMapCatalog catalog, string? cacheDir, string? styleJson)
    {
        _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        _cacheDir = cacheDir;
        _styleJson = styleJson;
        Schema = new GlobalSphericalMercator(YAxis.OSM, 0, OfflineMapStyle.OfflineMaxZoomLevel, "png");
        Attribution = new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright");
    }

    public ITileSchema Schema { get; }
    public string Name => "OfflineVector";
    public Attribution Attribution { get; }

    public async Task<byte[]?> GetTileAsync(BruTile.TileInfo tileInfo)
    {
        var (region, world, style, cache) = EnsureState();
        if (style == null || (region == null && world == null))
            return null;

        int z = tileInfo.Index.Level;
        int x = tileInfo.Index.Col;
        int y = tileInfo.Index.Row;

        if (cache != null)
        {
            var hit = cache.Find(tileInfo.Index);
            if (hit != null) return hit;
        }

        byte[]? data = null;
        try
        {
            // Erst die Region, dann die Weltkarte als Rückfall.
            if (region != null)
                data = await RenderFromArchiveAsync(region, _regionRenders, style, z, x, y).ConfigureAwait(false);
            if (data == null && world != null)
                data = await RenderFromArchiveAsync(world, _worldRenders, style, z, x, y).ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            return null;
        }
        if (data == null || data.Length == 0) return null;

        if (cache != null)
        {
            // Schreibfehler im Cache werden ignoriert; die Kachel wird dann beim nächsten Mal neu gerendert.
            try { cache.Add(tileInfo.Index, data); } catch { }
        }
        return data;
    }

    /// <summary>
    /// Rendert die Kachel aus einem Archiv; über dessen höchstem Zoom wird die Vorfahren-Kachel
    /// gerendert und ausgeschnitten. Null, wenn das Archiv dort keine Rohdaten hat.
    /// </summary>
    private async Task<byte[]?> RenderFromArchiveAsync(PmTilesArchive archive, RenderedTileTaskCache renders,
        VectorStyle style, int z, int x, int y)
    {
        int renderZ = z, renderX = x, renderY = y, overzoom = 0;
        if (z > archive.MaxZoom)
        {
            overzoom = z - archive.MaxZoom;
            renderZ = archive.MaxZoom;
            renderX = x >> overzoom;
            renderY = y >> overzoom;
        }
        if (renderZ < archive.MinZoom) return null;

        var raw = archive.GetTile(renderZ, renderX, renderY);
        if (raw == null || raw.Length == 0) return null;

        var png = await renders.GetOrRender(renderZ, renderX, renderY,
            () => RenderAsync(archive, style, renderZ, renderX, renderY)).ConfigureAwait(false);
        if (png == null || png.Length == 0) return null;
        return overzoom > 0 ? PmTilesVectorTileSource.CropOverzoomTile(png, x, y, overzoom) : png;
    }

    // VexTile verändert den Stil je Lauf; Renders laufen deshalb nacheinander durch das globale Tor.
    private static async Task<byte[]?> RenderAsync(PmTilesArchive archive, VectorStyle style, int z, int x, int y)
    {
        // The archive stays this source's own (see Dispose); the curvy overlay's data source serves its raw tiles.
        var dataSource = new CurvyOverlayTileSource.PmTilesArchiveDataSource(archive, SourceName);
        await VexTileRenderGate.Global.WaitAsync().ConfigureAwait(false);
        try
        {
            style.SetSourceProvider(SourceName, new VectorTilesSource(dataSource));
            var canvas = new SkiaCanvas();
            var info = new VexTile.Renderer.Mvt.AliFlux.TileInfo(x, y, z, TileSize, TileSize, 1.0, null);
            return await TileRendererFactory.RenderAsync(style, canvas, info, null).ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            throw;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[OfflineVector] z{z}/{x}/{y} nicht gerendert: {ex.Message}");
            return null;
        }
        finally
        {
            VexTileRenderGate.Global.Release();
        }
    }

    /// <summary>
    /// Öffnet Region, Weltkarte, Stil und Platten-Cache einmal. Der Cache liegt in einem Unterordner
    /// je Paketstand, damit nach dem Wechsel oder Neuladen einer Karte keine alten Kacheln erscheinen.
    /// </summary>
    private (PmTilesArchive?, PmTilesArchive?, VectorStyle?, FileCache?) EnsureState()
    {
        lock (_stateLock)
        {
            if (_disposed) return (null, null, null, null);
            if (_loaded) return (_region, _world, _style, _cache);
            _loaded = true;

            string? regionPath = null, worldPath = null;
            try
            {
                regionPath = _catalog.ActivePmtilesPath();
                worldPath = _catalog.WorldPmtilesPath();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[OfflineVector] Kartenpfade nicht lesbar: {ex.Message}");
            }
            // Ist die Weltkarte zugleich die aktive Karte, wird sie nur einmal geöffnet.
            if (worldPath != null && string.Equals(worldPath, regionPath, StringComparison.OrdinalIgnoreCase))
                worldPath = null;

            _region = Open(regionPath);
            _world = Open(worldPath);
            if (_region == null && _world == null) return (null, null, null, null);

            if (!string.IsNullOrEmpty(_styleJson))
            {
                try
                {
                    _style = new VectorStyle(VexTile.Common.Enums.VectorStyleKind.Custom, 1.0, _styleJson);
                }
                catch (Exception ex)
                {
                    DebugLog.Write($"[OfflineVector] Kartenstil nicht ladbar: {ex.Message}");
                }
            }

            if (!string.IsNullOrEmpty(_cacheDir))
            {
                try
                {
                    string stamp = "r" + Stamp(regionPath) + "-w" + Stamp(worldPath);
                    // Ältere Paketstände dieses Caches aufräumen.
                    if (Directory.Exists(_cacheDir))
                    {
                        foreach (var dir in Directory.GetDirectories(_cacheDir, "r*-w*"))
                        {
                            if (!string.Equals(Path.GetFileName(dir), stamp, StringComparison.Ordinal))
                            {
                                try { Directory.Delete(dir, recursive: true); } catch { }
                            }
                        }
                    }
                    string path = Path.Combine(_cacheDir, stamp);
                    Directory.CreateDirectory(path);
                    _cache = new FileCache(path, "png");
                }
                catch (Exception ex)
                {
                    DebugLog.Write($"[OfflineVector] Kachel-Cache nicht nutzbar: {ex.Message}");
                    _cache = null;
                }
            }
            return (_region, _world, _style, _cache);
        }
    }

    private static PmTilesArchive? Open(string? path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
        try
        {
            return new PmTilesArchive(path);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[OfflineVector] PMTiles nicht lesbar ({path}): {ex.Message}");
            return null;
        }
    }

    private static string Stamp(string? path)
    {
        if (string.IsNullOrEmpty(path)) return "0";
        var fi = new FileInfo(path);
        return fi.Exists ? CurvyOverlayCacheKey.PackStamp(fi.Length, fi.LastWriteTimeUtc) : "0";
    }

    public void Dispose()
    {
        lock (_stateLock)
        {
            _disposed = true;
            _region?.Dispose();
            _region = null;
            _world?.Dispose();
            _world = null;
            _style = null;
            _cache = null;
        }
        _regionRenders.Clear();
        _worldRenders.Clear();
    }
}
