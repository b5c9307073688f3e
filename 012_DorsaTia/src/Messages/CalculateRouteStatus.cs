namespace DorsaTia.Messages
{
    /// <summary>
    /// State of a route calculation.
    /// </summary>
    public enum CalculateRouteStatus
    {
        Undefined,
        Active,
        Success,
        WithErrors,
        Failed
    }
}
