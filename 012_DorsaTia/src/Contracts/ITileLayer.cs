/*
 * Contract for a layer holding a tile URI format and an optional cache host.
 */
namespace DorsaTia.Contracts;

public interface ITileLayer
{
    string UriFormat { get; set; }
    ITileCacheHost? TileSource { get; }
}
