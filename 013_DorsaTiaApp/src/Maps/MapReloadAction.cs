namespace DorsaTia.App.Maps;

/// <summary>
/// The user's choice after changing the offline coverage.
/// </summary>
public enum MapReloadAction
{
    /// <summary>
    /// DeleteTileCache has value zero, so an unset action reads as a cache delete.
    /// </summary>
    DeleteTileCache,
    ManageOfflineMaps,
}
