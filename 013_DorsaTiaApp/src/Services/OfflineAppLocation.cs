namespace DorsaTia.App.Services;

/// <summary>
/// Where an app keeps its offline data: its data root, its default offline
/// root, whether the layout is split and its default elevation file.
/// </summary>
public sealed record OfflineAppLocation(
    string AppId,
    string DisplayName,
    string DataRoot,
    string DefaultOfflineRoot,
    bool SplitLayout,
    string DefaultElevationFile);

/// <summary>
/// The regions opened as an app's own offline folder: display maps and routing
/// tiles in separate subfolders of the base folder, or both at a flat base folder.
/// </summary>
public sealed record OwnOfflineLocation(string BaseFolder, bool Flat, string ElevationFile)
{
    public string DisplayRoot => Flat ? BaseFolder : Path.Combine(BaseFolder, "displaymaps");

    public string RoutingRoot => Flat ? BaseFolder : Path.Combine(BaseFolder, "valhalla");

    public string TargetFor(string regionId, string fileName)
    {
        // Only tiles.tar, matched without regard to case, goes under the routing root.
        var root = string.Equals(fileName, "tiles.tar", StringComparison.OrdinalIgnoreCase)
            ? RoutingRoot
            : DisplayRoot;
        return Path.Combine(root, regionId, fileName);
    }
}
