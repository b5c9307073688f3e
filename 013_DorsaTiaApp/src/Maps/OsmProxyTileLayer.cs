using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using BruTile.Web;
using Mapsui.Tiling;
using Mapsui.Tiling.Layers;
using System;
using System.IO;

namespace DorsaTia.App.Maps;

/// <summary>
/// Online OpenStreetMap display through an OpenStreetMap tile proxy that
/// serves tiles in the standard XYZ scheme.
///
/// Layers created by <see cref="Create"/> share one process-wide file cache
/// in <see cref="CacheDirectory"/>.
/// </summary>
public static class OsmProxyTileLayer
{
    /// <summary>Name of the tile cache folder.</summary>
    public const string CacheFolderName = "OpenStreetMap";

    /// <summary>Location of the shared online tile cache.</summary>
    public static string CacheDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DorsaTia-Mac", "TileCache", CacheFolderName);

    /// <summary>Process-wide tile cache, created on first use.</summary>
    private static readonly Lazy<FileCache> SharedCache = new(() =>
    {
        // Creates the folder before FileCache uses it; runs once per process through Lazy.
        Directory.CreateDirectory(CacheDirectory);
        // Tiles are stored with a png extension regardless of the format the proxy returns.
        return new FileCache(CacheDirectory, "png");
    });

    /// <summary>Whether the url is the OpenStreetMap proxy XYZ URL.</summary>
    public static bool IsOsmProxyUrl(string url) =>
        string.Equals(url, "https://tiles.example/open/osm/{z}/{x}/{y}",
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Create an online raster tile source over the OpenStreetMap proxy.
    /// </summary>
    internal static HttpTileSource CreateSource(
        IPersistentCache<byte[]>? cache,
        string name = "OpenStreetMap")
        => new OsmProxyTileSource(new GlobalSphericalMercator(),
            "https://tiles.example/open/osm/{z}/{x}/{y}",
            name: name,
            persistentCache: cache,
            attribution: new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright"));

    /// <param name="name">Layer and tile source name. Default "OpenStreetMap".</param>
    /// <param name="opacity">Layer opacity 0..1.</param>
    public static TileLayer Create(string name = "OpenStreetMap", double opacity = 1.0)
        => new TileLayer(CreateSource(SharedCache.Value, name))
        {
            Name = name,
            Opacity = opacity
        };
}
