namespace DorsaTia.App.Services;

/// <summary>
/// Meldet den Fortschritt eines Offline-Downloads ueber den <see cref="ProgressInfoManager"/>, einschliesslich Abbruchwunsch.
/// </summary>
internal sealed class ProgressInfoDownloadProgress : IOfflineDownloadProgress
{
    private const string Instance = "OfflineDownload";

    /// <summary>
    /// The progress range is fixed at 0 to 100, so Report expects a percentage.
    /// </summary>
    public void Open(string text) => ProgressInfoManager.Current.Open(text, 0, 100, 0, Instance);

    public void Report(string text, int percent) => ProgressInfoManager.Current.Report(text, percent, 100, Instance);

    public void Close() => ProgressInfoManager.Current.Close(Instance);

    /// <summary>
    /// This reads the manager-wide cancellation flag, which is not tied to this instance key.
    /// </summary>
    public bool IsCancellationRequested => ProgressInfoManager.Current.IsCancellationRequested;
}
