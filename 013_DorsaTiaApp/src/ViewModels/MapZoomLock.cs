/*
 * Remembers one map view (center and resolution) while locked so it can be restored, and Unlock
 * clears it.
 */
namespace DorsaTia.App.ViewModels;

public sealed class MapZoomLock
{
    private Snapshot? _locked;

    public bool IsLocked => _locked.HasValue;

    public void Lock(double centerX, double centerY, double resolution)
        => _locked = new Snapshot(centerX, centerY, resolution);

    public void Unlock() => _locked = null;

    /// <summary>
    /// When unlocked, this returns false and a default all-zero snapshot, so callers must check the
    /// result first.
    /// </summary>
    public bool ShouldRestore(out Snapshot snapshot)
    {
        snapshot = _locked.GetValueOrDefault();
        return _locked.HasValue;
    }

    public readonly record struct Snapshot(double CenterX, double CenterY, double Resolution);
}
