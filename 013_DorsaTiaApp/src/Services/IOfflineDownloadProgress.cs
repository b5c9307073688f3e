namespace DorsaTia.App.Services;

/// <summary>
/// Abstraction of the progress view of an offline download.
/// </summary>
public interface IOfflineDownloadProgress
{
    /// <summary>
    /// Opens the progress view.
    /// </summary>
    void Open(string text);

    /// <summary>
    /// Reports the download progress.
    /// </summary>
    void Report(string text, int percent);

    /// <summary>
    /// Closes the progress view.
    /// </summary>
    void Close();

    /// <summary>
    /// <c>true</c> as soon as the user wants to cancel, polled by the download
    /// work.
    /// </summary>
    bool IsCancellationRequested { get; }
}
