namespace DorsaTia.App.Services;

/// <summary>
/// Decision of the running version when another workspace instance is found.
/// </summary>
public enum InstanzAntwort
{
    /// <summary>Close your own workspace, switch to the other one.</summary>
    Wechseln,

    /// <summary>Keep the current one operational, send exit to the other one.</summary>
    AndereBeenden,

    /// <summary>Abort the startup.</summary>
    Abbrechen
}
