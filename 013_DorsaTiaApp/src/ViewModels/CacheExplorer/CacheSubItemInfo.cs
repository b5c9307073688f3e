namespace DorsaTia.App.ViewModels.CacheExplorer;

/// <summary>
/// One Track / Route / WayPoint block that lives inside a single cache XML file.
/// </summary>
public sealed class CacheSubItemInfo
{
    /// <summary>
    /// Routing overlays have no own kind here; they are never listed as sub-items.
    /// </summary>
    public enum TypeEnum { Track, Route, WayPoint }

    public required string FileName     { get; init; }
    public required string FullName     { get; init; }
    public required string Name         { get; init; }
    public required TypeEnum Type       { get; init; }
    public required string TypeDisplayName { get; init; }
    /// <summary>
    /// For the grouped waypoint entry this is the number of waypoints, not a point count.
    /// </summary>
    public int PointCount               { get; init; }

    public bool IsTrack     => Type == TypeEnum.Track;
    public bool IsRoute     => Type == TypeEnum.Route;
    public bool IsWayPoints => Type == TypeEnum.WayPoint;

    public override string ToString() => $"{TypeDisplayName}: {Name}";
}
