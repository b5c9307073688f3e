namespace DorsaTia.App.Helpers;

/// <summary>
/// Result of a dialog with up to three buttons.
/// </summary>
public enum MessageBoxChoice
{
    /// <summary>
    /// Buttons map to 0, 1 and 2 in order, so reordering changes which button each value means.
    /// </summary>
    Button0,
    Button1,
    Button2,
    /// <summary>
    /// Closed is -1 so it never matches a button index.
    /// </summary>
    Closed = -1,
}

/// <summary>
/// Icon of the dialogs.
/// </summary>
public enum MessageBoxIcon
{
    None,
    Information,
    Warning,
    Error,
    Question,
}
