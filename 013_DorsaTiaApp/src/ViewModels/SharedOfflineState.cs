namespace DorsaTia.App.ViewModels;

/// <summary>
/// State of <see cref="SharedOfflineDownloadViewModel"/>.
/// </summary>
public enum SharedOfflineState
{
    /// <summary>
    /// Selecting has value zero, so it is the default and initial state.
    /// </summary>
    Selecting,
    Running,
    Done,
    Failed,
    Cancelled,
}
