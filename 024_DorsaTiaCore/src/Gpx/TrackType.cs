namespace DorsaTia.Core.Gpx
{
    /// <summary>
    /// Track-Darstellung.
    /// </summary>
    public enum TrackType
    {
        /// <summary>
        /// Hin und zurück.
        /// </summary>
        RoundTrip,

        /// <summary>
        /// Rundkurs.
        /// </summary>
        Loop,

        /// <summary>
        /// Einmal durch.
        /// </summary>
        Across,
    }
}
