/*
 * Read-only holder for a selectable region: key, display name, bounds array and an offline map
 * size that defaults to 0.
 */
namespace DorsaTia.App.Services.Garmin;

public sealed class GarminRegionCandidate(string key, string displayName, double[] bounds, long offlineMapBytes = 0)
{
    public long OfflineMapBytes { get; } = offlineMapBytes;
    public string Key { get; } = key;
    public string DisplayName { get; } = displayName;
    public double[] Bounds { get; } = bounds;
}
