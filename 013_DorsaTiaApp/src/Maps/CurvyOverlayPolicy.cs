using DorsaTia.Core.Maps;

namespace DorsaTia.App.Maps;

/// <summary>
/// App-side decision rules for the Curvy Roads overlay: how the two overlay switches and the
/// tier filters combine into the effective tiers, and when the overlay shows at all. Pure
/// functions so both rules are unit-testable without a window, a view-model, or any rendering.
/// </summary>
/// <remarks>
/// The overlay switches are authoritative: a disabled overlay forces its tiers off without
/// mutating the persisted tier state, so flipping back on restores the profile.
/// </remarks>
public static class CurvyOverlayPolicy
{
    /// <summary>
    /// The tiers the renderer actually receives. Curvy Roads off suppresses the curvy tiers;
    /// Scenic off suppresses both scenic ranks.
    /// </summary>
    public static CurvyTierSelection EffectiveSelection(bool curvyEnabled, bool scenicEnabled, CurvyTierSelection tiers)
    {
        // Only copies are changed through `with`, so the caller's persisted tiers stay intact and
        // switching back on restores them.
        var selection = curvyEnabled
            ? tiers
            : tiers with { Tier1 = false, Tier2 = false, Tier3 = false };
        // The two switches act independently; with both off every curvy and scenic tier is
        // cleared.
        selection = scenicEnabled
            ? selection
            : selection with { ScenicTop = false, ScenicGood = false };
        return selection;
    }

    /// <summary>
    /// The overlay is visible exactly when the pack is installed and at least one tier is
    /// effectively enabled.
    /// </summary>
    public static bool ShouldShowOverlay(bool dataInstalled, CurvyTierSelection effective)
        => dataInstalled && effective.IsAnyDisplayEnabled;
}
