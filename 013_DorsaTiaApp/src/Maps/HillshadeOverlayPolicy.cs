namespace DorsaTia.App.Maps;

/// <summary>
/// Hill-shade is an offline-mode feature only: it never renders while an online map provider
/// is active. Pure decision so it is testable independent of the Mapsui layer stack.
/// </summary>
public static class HillshadeOverlayPolicy
{
    /// <summary>
    /// Every condition must hold. Any single false hides the hill-shade.
    /// </summary>
    public static bool ShouldShowHillshade(bool isOfflineMode, bool hasActiveRegion, bool online, bool toggleEnabled)
    {
        return isOfflineMode && hasActiveRegion && !online && toggleEnabled;
    }
}
