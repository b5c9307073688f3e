namespace DorsaTia.Core.Gpx
{
    /// <summary>
    /// Distanz-Einheit des GPX-Codes.
    /// </summary>
    public enum GpxDistanceUnit
    {
        /// <summary>
        /// Kilometres is 0 and so the default unit.
        /// </summary>
        Kilometres,
        Miles,
    }
}
