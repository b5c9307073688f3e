namespace DorsaTia.Core.Licensing;

/// <summary>
/// Convenience wrapper for license checks in core code.
/// Lets core code ask "is the user licensed?" and "what edition are they using?"
/// without directly referencing the concrete <see cref="LicenseManager"/> class.
/// </summary>
public static class LicenseGate
{
    private static LicenseManager _current;

    /// <summary>
    /// Host must call this once at startup (after constructing the manager) so the
    /// rest of core can query the current license state.
    ///
    /// Also wires <see cref="LicenseManager.StateChanged"/> through to
    /// <see cref="ProFeatures.RaiseProStateChanged"/> so the ProStateChanged event
    /// is the single funnel for license state transitions.
    /// </summary>
    public static void Initialize(LicenseManager manager)
    {
        // Unhook the old manager before replacing it, so that calling Initialize again never
        // leaves two handlers attached. Passing null clears the manager.
        if (_current != null) _current.StateChanged -= OnStateChanged;
        _current = manager;
        if (_current != null) _current.StateChanged += OnStateChanged;

        // Raised even when nothing changed, so listeners re-read state after the swap. Any manager
        // value, null included, raises exactly one event here.
        ProFeatures.RaiseProStateChanged();
    }

    private static void OnStateChanged() => ProFeatures.RaiseProStateChanged();

    /// <summary>
    /// The active license manager, or null if the host hasn't initialised one yet.
    /// When null, the convenience getters below return conservative defaults
    /// (no license, free edition).
    /// </summary>
    public static LicenseManager Current => _current;

    /// <summary>
    /// True when the user does NOT hold a licence.
    /// </summary>
    public static bool IsFreeEdition => _current?.IsFreeEdition ?? true;

    /// <summary>
    /// With no manager set this is false, because IsFreeEdition defaults to true.
    /// </summary>
    public static bool IsProEdition => !IsFreeEdition;

    /// <summary>
    /// Per-user authentication token for the server-side TileService, as provided
    /// by the active license manager. Null when no license manager is set.
    /// </summary>
    public static string TileServiceAuthToken => _current?.GetTileServiceAuthToken();
}
