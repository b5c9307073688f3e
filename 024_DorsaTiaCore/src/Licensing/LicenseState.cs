namespace DorsaTia.Core.Licensing
{
    /// <summary>
    /// Zustand der Lizenz.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>
        /// Unknown is 0, so a new or unset field starts as Unknown.
        /// </summary>
        Unknown,
        None,
        Invalid,
        Expired,
        Valid,
        OfflineFallback,
        RejectedByCloud,
    }
}
