namespace DorsaTia.App.Maps;

/// <summary>
/// Pure rules for the debug coverage-frame overlay: frames draw only in offline mode with the
/// "Show coverage frames" option on.
/// </summary>
public static class CoverageFrameOverlayPolicy
{
    /// <summary>True when coverage frames should be on the map.</summary>
    public static bool ShouldShowFrames(bool isOfflineMode, bool showFrames) => isOfflineMode && showFrames;
}
