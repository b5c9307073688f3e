namespace DorsaTia.App.ViewModels;

/// <summary>
/// State of <see cref="OfflineSetupViewModel"/>.
/// </summary>
public enum OfflineSetupState
{
    /// <summary>
    /// Selection has value zero, so it is the default and initial state.
    /// </summary>
    Selection,
    Running,
    Cancelled,
    Finished,
    FinishedWithErrors,
}
