using BruTile;
using BruTile.Cache;
using BruTile.Web;

namespace DorsaTia.App.Maps;

/// <summary>
/// Raster tile source of the OpenStreetMap proxy (standard XYZ scheme, see
/// <see cref="OsmProxyTileLayer"/>); its own type lets the map find and replace the proxy layer
/// whatever the layer is called.
/// </summary>
public sealed class OsmProxyTileSource : HttpTileSource
{
    public OsmProxyTileSource(ITileSchema tileSchema, string urlFormatter, string? name = null,
        IPersistentCache<byte[]>? persistentCache = null, Attribution? attribution = null)
        : base(tileSchema, urlFormatter, name: name, persistentCache: persistentCache, attribution: attribution)
    {
    }
}
