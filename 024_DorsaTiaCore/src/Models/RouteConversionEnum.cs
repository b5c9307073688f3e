namespace DorsaTia.Core.Models
{
    /// <summary>
    /// Two choices: 0 skips calculation before conversion, 1 runs it.
    /// </summary>
    public enum RouteConversionEnum
    {
        DoNotCalculateBeforeConversion = 0,
        CalculateBeforeConversion = 1
    }
}
