/*
 * Contract for a tile source whose caching can be queried, set by mode, enabled and stopped.
 */
using DorsaTia.Models;

namespace DorsaTia.Contracts;

public interface ITileCacheHost
{
    bool IsCachingSupported { get; }
    MapCachingModeEnum CachingMode { get; set; }

    void EnableTileCaching();
    void StopTileCaching();

    string CacheFolderPath { get; }
    CustomMapSettings Settings { get; }
}
