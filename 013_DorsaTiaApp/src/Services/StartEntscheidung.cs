namespace DorsaTia.App.Services;

/// <summary>
/// Decision at startup when the workspace lock is occupied.
/// </summary>
public enum StartEntscheidung
{
    /// <summary>
    /// Weiter has value zero, so an unset decision continues the start.
    /// </summary>
    Weiter,
    Beenden
}
