namespace DorsaTia.Extensions
{
    /// <summary>
    /// The DPI kinds of GetDpiForMonitor (MONITOR_DPI_TYPE).
    /// </summary>
    public enum DpiType
    {
        Effective,
        Angular,
        Raw
    }
}
