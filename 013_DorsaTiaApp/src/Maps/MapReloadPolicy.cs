using DorsaTia.Core.Maps;

namespace DorsaTia.App.Maps;

/// <summary>
/// Policy for the map-mode dialog's "Reload" button. An online mode reloads by dropping its
/// tile cache folder, an offline mode by managing the offline maps. Deleting the tile cache
/// is only offered for a user-defined (custom) mode that is not an offline mode.
/// </summary>
public static class MapReloadPolicy
{
    /// <summary>
    /// Only two outcomes exist. Every mode that OfflineMapStyle does not class as offline is
    /// handled by deleting its tile cache.
    /// </summary>
    public static MapReloadAction ActionFor(MapModeEnum mode)
        => OfflineMapStyle.IsOffline(mode) ? MapReloadAction.ManageOfflineMaps : MapReloadAction.DeleteTileCache;

    /// <summary>
    /// Both conditions must hold: the mode must be custom and also online. Offline custom modes
    /// never get cache deletion.
    /// </summary>
    public static bool CanDeleteTileCache(MapModeEnum mode, bool isCustomMode)
        => isCustomMode && ActionFor(mode) == MapReloadAction.DeleteTileCache;
}
