namespace DorsaTia.App.ViewModels;

/// <summary>
/// Kind of an <see cref="ArchiveItemViewModel"/>.
/// </summary>
public enum ArchiveItemKind
{
    /// <summary>
    /// Folder has value zero, so an unset kind reads as a folder.
    /// </summary>
    Folder,
    GpxFile,
    Track,
    Route
}
