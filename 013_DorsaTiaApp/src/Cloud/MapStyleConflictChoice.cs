namespace DorsaTia.App.Cloud;

/// <summary>
/// How to resolve a conflict: Azure was changed since the last sync while the own style changed, too.
/// </summary>
public enum MapStyleConflictChoice
{
    /// <summary>
    /// Cancel has value zero, so an unset or default choice means cancel.
    /// </summary>
    Cancel,
    KeepMine,
    TakeServer,
}
