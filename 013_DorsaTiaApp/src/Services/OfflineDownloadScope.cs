namespace DorsaTia.App.Services;

/// <summary>
/// What the one-click offline download from the start page fetches.
/// </summary>
public enum OfflineDownloadScope
{
    /// <summary>Installs only the catalog entries that are not installed yet.</summary>
    MissingOnly,

    /// <summary>Installs missing and refreshes outdated entries.</summary>
    OutdatedAndMissing,

    /// <summary>Everything of the catalog.</summary>
    Everything,
}
