namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Owner of a <see cref="DatabaseViewerViewModel"/>: closes the viewer when the view model asks
/// for it, by the close action its window attached (<see cref="DatabaseViewerViewModel.CloseRequested"/>).
/// </summary>
public sealed class DatabaseViewerHost
{
    public void CloseViewer(DatabaseViewerViewModel viewer) => viewer.CloseRequested?.Invoke();
}
