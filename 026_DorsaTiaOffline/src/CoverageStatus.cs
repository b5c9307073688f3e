namespace DorsaTia.Offline
{
    /// <summary>
    /// The state of a region on the device, as <see cref="OfflineCoverageBounds.Resolve"/> reports it.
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
}
