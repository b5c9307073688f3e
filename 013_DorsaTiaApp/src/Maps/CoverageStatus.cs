namespace DorsaTia.App.Maps;

/// <summary>
/// The state of a region (or the coverage of a route) on the device.
/// </summary>
public enum CoverageStatus
{
    /// <summary>
    /// Neither map data nor navigation data is installed.
    /// </summary>
    NotInstalled,

    /// <summary>A download is running or queued.</summary>
    Downloading,

    /// <summary>Installed, but not being displayed (outside the active scopes).</summary>
    InstalledInactive,

    /// <summary>Installed and currently being displayed as the map.</summary>
    Active,
}

/// <summary>
/// Outcome of checking a route against the device coverage.
/// </summary>
public enum RouteCoverage
{
    /// <summary>Inside the union of the active scopes — works offline right away.</summary>
    CoveredByActive,

    /// <summary>Installed, but not active — would need a reload.</summary>
    CoveredByInstalled,

    /// <summary>Region known, but not installed — download needed.</summary>
    DownloadRequired,

    /// <summary>Outside the catalog coverage — stays online.</summary>
    NotCoverable,
}
