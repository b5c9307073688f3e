namespace DorsaTia.App.Services;

/// <summary>
/// Kind of a GPX item.
/// </summary>
public enum GpxItemType
{
    /// <summary>
    /// Track has value zero, so an unset kind reads as a track.
    /// </summary>
    Track,
    Route
}
