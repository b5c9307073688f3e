namespace DorsaTia.App.Services.Database;

/// <summary>
/// Abstraction of the progress dialog for longer-running workflows.
/// </summary>
public interface IDatabaseProgress
{
    /// <summary>
    /// Opens the progress dialog.
    /// </summary>
    void Open(string text, int maximum);

    /// <summary>
    /// Updates the progress dialog.
    /// </summary>
    void Report(string text, int value);

    /// <summary>
    /// <c>true</c> as soon as the user clicks Cancel in the progress dialog.
    /// </summary>
    bool IsCancellationRequested { get; }
}
