namespace DorsaTia.App.ViewModels;

/// <summary>
/// Decision of the hashtag link dialog.
/// </summary>
public enum HashTagLinkAction
{
    /// <summary>
    /// FilterTracksAndRoutes has value zero, so an unset decision filters tracks and routes.
    /// </summary>
    FilterTracksAndRoutes,
    FilterDatabase,
    FilterSmartFolders
}
