namespace DorsaTia.App.Services;

/// <summary>
/// Target platform of the offline data.
/// </summary>
public enum OfflinePlatform
{
    /// <summary>
    /// Windows has value zero, so an unset platform reads as Windows.
    /// </summary>
    Windows,
    MacOS,
    Linux,
}
