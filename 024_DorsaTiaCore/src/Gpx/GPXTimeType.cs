/*
 * Kind of time, with Undefined as the default 0 value.
 */
namespace DorsaTia.Core.Gpx
{
    /// <summary>
    /// Zeitart.
    /// </summary>
    public enum GpxTimeType
    {
        Undefined,
        Arrival,
        Departure,
    }
}
