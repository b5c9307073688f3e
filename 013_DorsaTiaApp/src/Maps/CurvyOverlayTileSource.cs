using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Platform;
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using SkiaSharp;
using DorsaTia.App.Services;
using DorsaTia.Core.Maps;
using DorsaTia.Core.OfflineMaps;
using VexTile.Renderer.Mvt.AliFlux;
using VexTile.Renderer.Mvt.AliFlux.Sources;

#pragma warning disable CS0618

namespace DorsaTia.App.Maps;

/// <summary>
/// Layer source for the online landing page: renders the CurvySubset into
/// the tile backdrop (current map colors); zooms past the archive's maxzoom
/// overzoom-crop the deepest archive tile. Tiles are rendered locally from
/// the on-demand downloaded PMTiles archive (SkiaCanvas + VEX
/// TileRendererFactory), so the overlay works offline too.
/// </summary>
public sealed class CurvyOverlayTileSource : ILocalTileSource, IDisposable
{
    /// <summary>Schema maxzoom; zooms past the archive's maxzoom
    /// overzoom-crop the archive's deepest tile - the Curvy tracks are
    /// already colored.</summary>
    private const int MaxZoom = 16;
    /// <summary>
    /// Tile edge in pixels for both rendered tiles and the transparent placeholder, so every tile
    /// handed to the map has the same size.
    /// </summary>
    private const int TileSize = 512;

    public const string StyleAsset = "CurvyOverlay.json";

    /// <summary>Cache invalidation version; bump whenever StyleAsset's layer
    /// definitions change so an already-cached blank/wrong tile set gets
    /// regenerated instead of being served forever. v6: stabile Farben.</summary>
    private const int StyleCacheVersion = 6;

    private readonly object _stateLock = new();
    private readonly string _pmtilesPath;
    private readonly string? _cacheRoot;
    private readonly CurvyTierSelection _tiers;
    private PmTilesArchive? _archive;
    private VectorStyle? _style;
    private FileCache? _cache;
    private bool _loadFailed;
    private bool _disposed;
    /// <summary>
    /// Shared by all instances; the asset is read once per process, and the fallback style sticks
    /// once loaded.
    /// </summary>
    private static string? _styleJson;

    public CurvyOverlayTileSource(string pmtilesPath, string? tileCacheRoot,
        CurvyTierSelection? tiers = null)
    {
        _pmtilesPath = pmtilesPath ?? throw new ArgumentNullException(nameof(pmtilesPath));
        _cacheRoot = tileCacheRoot;
        _tiers = tiers ?? CurvyTierSelection.All;
        Schema = new GlobalSphericalMercator(YAxis.OSM, 0, MaxZoom, "png");
        Attribution = new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright");
    }

    public ITileSchema Schema { get; }
    public string Name => "CurvyOverlay";
    public Attribution Attribution { get; }

    public async Task<byte[]?> GetTileAsync(BruTile.TileInfo tileInfo)
    {
        var (archive, style, cache) = EnsureState();
        if (archive == null || style == null)
            return TransparentTile;

        int z = tileInfo.Index.Level;
        int x = tileInfo.Index.Col;
        int y = tileInfo.Index.Row;

        // Zoom past maxzoom: fetch the ancestor archive tile and crop it - the
        // single archive zoom is the backdrop's whole detail range; no gating,
        // no per-level archives.
        int renderZ = z, renderX = x, renderY = y, overzoom = 0;
        // Overzoom example: archive maxzoom 14, request z16 x=40000 → overzoom 2, render tile z14
        // x=10000 (40000 >> 2), then crop the matching quarter-by-quarter part.
        if (z > archive.MaxZoom)
        {
            overzoom = z - archive.MaxZoom;
            renderZ = archive.MaxZoom;
            renderX = x >> overzoom;
            renderY = y >> overzoom;
        }

        if (cache != null)
        {
            // The disk cache is keyed by the requested tile index, not the ancestor, so each
            // overzoomed crop is stored separately and skips both render and crop on a hit.
            var hit = cache.Find(tileInfo.Index);
            if (hit != null) return hit;
        }

        byte[]? data;
        try
        {
            // Tiles missing from the archive short-circuit to the transparent tile before taking
            // the render gate, so empty areas never queue behind real renders.
            if (archive.GetTile(renderZ, renderX, renderY) == null)
                return TransparentTile;
            data = await GetOrRenderAsync(archive, style, renderZ, renderX, renderY).ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            return null;
        }
        if (data == null || data.Length == 0) return TransparentTile;
        if (overzoom > 0)
        {
            data = PmTilesVectorTileSource.CropOverzoomTile(data, x, y, overzoom);
            if (data == null || data.Length == 0) return TransparentTile;
        }
        if (cache != null)
        {
            // Cache write failures are ignored; the tile is still returned and will simply be
            // rendered again next time.
            try { cache.Add(tileInfo.Index, data); } catch { }
        }
        return data;
    }

    // A full archive render needs its own VectorStyle state (VEX mutates per
    // TileInfo), so renders must not overlap - the RenderedTileTaskCache
    // single-flights and a gate sizes concurrent renders against the view
    // burst; cache hits and transparent short-circuits stay outside both.
    private Task<byte[]?> GetOrRenderAsync(PmTilesArchive archive, VectorStyle style, int z, int x, int y)
    {
        return _renderCache.GetOrRender(z, x, y, async () =>
        {
            var dataSource = new PmTilesArchiveDataSource(archive);
            // The wait comes after creating the data source but before touching the shared style,
            // so SetSourceProvider and the render run only while the gate is held.
            await VexTileRenderGate.Global.WaitAsync().ConfigureAwait(false);
            try
            {
                // The source provider is reattached to the shared style for every render because
                // the style is reused across tiles.
                style.SetSourceProvider("curvy", new VectorTilesSource(dataSource));
                var canvas = new SkiaCanvas();
                var info = new VexTile.Renderer.Mvt.AliFlux.TileInfo(x, y, z, TileSize, TileSize, 1.0, null);
                return await TileRendererFactory.RenderAsync(style, canvas, info, null).ConfigureAwait(false);
            }
            finally
            {
                VexTileRenderGate.Global.Release();
            }
        });
    }

    /// <summary>
    /// Loads the archive, style and disk cache once, under the lock. A load failure is remembered,
    /// so later calls return nulls without retrying until a new instance is created; after Dispose
    /// it always returns nulls.
    /// </summary>
    private (PmTilesArchive?, VectorStyle?, FileCache?) EnsureState()
    {
        lock (_stateLock)
        {
            if (_disposed) return (null, null, null);
            if (_archive != null && _style != null) return (_archive, _style, _cache);
            if (_loadFailed) return (null, null, null);
            try
            {
                _archive = new PmTilesArchive(_pmtilesPath);
                _style = new VectorStyle(VexTile.Common.Enums.VectorStyleKind.Custom, 1.0,
                    CurvyOverlayStyleFilter.Apply(GetStyleJson(), _tiers));
                if (!string.IsNullOrEmpty(_cacheRoot))
                {
                    var fi = new FileInfo(_pmtilesPath);
                    // The folder key includes the archive size and write time, so a re-downloaded
                    // archive gets a fresh cache folder instead of serving tiles from the old one.
                    string packStamp = CurvyOverlayCacheKey.PackStamp(fi.Length, fi.LastWriteTimeUtc);
                    string path = Path.Combine(_cacheRoot, CurvyOverlayCacheKey.FolderName(StyleCacheVersion, packStamp, _tiers));
                    // Drop stale versions/packs of this cache (one per archive
                    // download) so re-downloads do not pile up dead tile dirs.
                    foreach (var dir in Directory.Exists(_cacheRoot)
                                 ? Directory.GetDirectories(_cacheRoot, "curvy-*")
                                 : Array.Empty<string>())
                    {
                        var name = Path.GetFileName(dir);
                        // Only folders matching "curvy-*" that the key helper marks obsolete are
                        // deleted; a failed delete (e.g. a locked file) is ignored so loading
                        // still goes ahead.
                        if (CurvyOverlayCacheKey.IsObsolete(name, StyleCacheVersion, packStamp))
                        {
                            try { Directory.Delete(dir, recursive: true); } catch { }
                        }
                    }
                    Directory.CreateDirectory(path);
                    _cache = new FileCache(path, "png");
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[CurvyOverlay] PMTiles laden fehlgeschlagen: {ex.Message}");
                // Partial state is rolled back so a half-opened archive is not left holding a file
                // handle.
                _archive?.Dispose();
                _archive = null;
                _style = null;
                _cache = null;
                _loadFailed = true;
            }
            return (_archive, _style, _cache);
        }
    }

    public void Dispose()
    {
        lock (_stateLock)
        {
            _disposed = true;
            _archive?.Dispose();
            _archive = null;
            _style = null;
            _cache = null;
        }
        // Cleared outside the lock; renders still running afterwards fail with
        // ObjectDisposedException, which GetTileAsync maps to null.
        _renderCache.Clear();
    }

    private static string GetStyleJson()
    {
        if (_styleJson != null) return _styleJson;
        try
        {
            using var stream = AssetLoader.Open(new Uri($"avares://DorsaTia.App/Assets/MapModeDefaults/{StyleAsset}"));
            using var sr = new StreamReader(stream);
            _styleJson = sr.ReadToEnd();
        }
        catch (Exception ex)
        {
            // Minimal fallback style so a stripped/missing asset still renders
            // the curvy route in the accent color instead of nothing at all.
            DebugLog.Write($"[CurvyOverlay] Style '{StyleAsset}' nicht ladbar: {ex.Message}");
            // The fallback draws only the "curvy" source-layer, tiers 1 to 3, and ignores the
            // user's tier selection beyond what CurvyOverlayStyleFilter applies.
            _styleJson = "{\"version\":8,\"sources\":{\"curvy\":{\"type\":\"vector\"}},\"layers\":[" +
                         "{\"id\":\"curvy-t\",\"type\":\"line\",\"source\":\"curvy\",\"source-layer\":\"curvy\",\"filter\":[\"in\",\"tier\",\"1\",\"2\",\"3\"]," +
                         "\"paint\":{\"line-color\":\"#f4511e\",\"line-width\":2.0}}]}";
        }
        return _styleJson;
    }

    private static readonly byte[] TransparentTile = CreateTransparentTile();
    private static byte[] CreateTransparentTile()
    {
        // Premultiplied RGBA cleared to transparent, encoded once as a PNG and shared by all
        // instances.
        using var bmp = new SKBitmap(TileSize, TileSize, SKColorType.Rgba8888, SKAlphaType.Premul);
        using (var canvas = new SKCanvas(bmp))
        {
            canvas.Clear(SKColors.Transparent);
        }
        using var img = SKImage.FromBitmap(bmp);
        using var data = img.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    /// <summary>Tile DataSource for VEX's VectorTilesSource, backed by the
    /// already-open CurvySubset archive (shared handle).</summary>
    internal sealed class PmTilesArchiveDataSource : VexTile.Common.Sources.ITileDataSource
    {
        private readonly PmTilesArchive _archive;
        private readonly string _name;
        public PmTilesArchiveDataSource(PmTilesArchive archive, string name = "curvy") { _archive = archive; _name = name; }

        public System.Collections.Generic.IEnumerable<VexTile.Common.Data.IMetaData> GetMetaData()
        {
            // Reports the archive's real zoom range so the renderer requests tiles only within it.
            yield return new Meta("minzoom", _archive.MinZoom.ToString());
            yield return new Meta("maxzoom", _archive.MaxZoom.ToString());
            yield return new Meta("name", _name);
            yield return new Meta("format", "pbf");
        }

        public VexTile.Common.Data.ITile? GetTile(int x, int y, int zoom)
        {
            var data = _archive.GetTile(zoom, x, y);
            return data == null ? null : new Tile { X = x, Y = y, Zoom = zoom, TileData = data };
        }

        /// <summary>No-op: the archive is shared and owned by
        /// CurvyOverlayTileSource (see its Dispose).</summary>
        public void Dispose() { }
    }

    private sealed class Tile : VexTile.Common.Data.ITile
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Zoom { get; set; }
        public byte[] TileData { get; set; } = Array.Empty<byte>();
    }

    private sealed class Meta : VexTile.Common.Data.IMetaData
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public Meta(string n, string v) { Name = n; Value = v; }
    }

    // Backdrop render cache: single-flight + LRU (see RenderedTileTaskCache).
    private readonly RenderedTileTaskCache _renderCache = new(16);
}
